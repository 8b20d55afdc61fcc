// Stand-in for the outside licensing library: it always refuses. No licence is granted,
// no key values are held and no evaluation days are given.
using System;
using System.Collections;
using System.ComponentModel;

namespace oPJQ4nX5PReHCgL2Eaf
{
    public class LicenseKeyProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return null;
        }
    }
}

namespace AVisS1Xang44XurT5KG
{
    public static class LicenseState
    {
        public static bool IsLicensed() => false;

        public static SortedList GetKeyValueList() => new SortedList();

        public static int GetEvaluationTime() => 0;

        public static int GetEvaluationTimeCurrent() => 0;
    }
}
