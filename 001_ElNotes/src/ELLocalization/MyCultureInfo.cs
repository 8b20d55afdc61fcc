using System.Globalization;

namespace ELLocalization
{
    /// <summary>
    /// A culture offered in the language list, shown by its native name with a capital first letter.
    /// </summary>
    public class MyCultureInfo : CultureInfo
    {
        public MyCultureInfo(int culture) : base(culture)
        {
        }

        public string MyNativeName
        {
            get
            {
                if (string.IsNullOrEmpty(NativeName))
                    return NativeName;
                return char.ToUpper(NativeName[0], this) + NativeName.Substring(1);
            }
        }
    }
}
