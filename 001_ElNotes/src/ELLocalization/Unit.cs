/*
 * Pairs an Mms value with a name that only the constructor can set.
 */
namespace ELLocalization
{
    public class Unit
    {
        public double Mms { get; set; }

        public string Engname { get; private set; }


        public Unit(double mms, string name)
        {
            Mms = mms;
            Engname = name;
        }
    }
}
