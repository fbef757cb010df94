using System;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// A quantity's conversions from its internal unit to the units shown to the user (Display)
    /// and to the units of the host planning program (Orion).
    /// </summary>
    public class UnitSet
    {
        private readonly string _id;
        private readonly UnitConverter _display;
        private readonly UnitConverter _orion;

        internal UnitSet(string id, UnitConverter display, UnitConverter orion)
        {
            _id = id;
            _display = display;
            _orion = orion;
        }

        /// <summary>
        /// The id that <see cref="Units.GetUnitSetById"/> gives this set back for.
        /// </summary>
        public string Id
        {
            get { return _id; }
        }

        public UnitConverter Display
        {
            get { return _display; }
        }

        public UnitConverter Orion
        {
            get { return _orion; }
        }

        /// <summary>
        /// The product of two quantities, e.g. a cost per mass times a mass flow.
        /// </summary>
        public static UnitSet FromExistingProduct(UnitSet first, UnitSet second)
        {
            return Combine("fromExistingProduct", first, second, 1);
        }

        /// <summary>
        /// The first quantity per the second, e.g. a cost rate per mass flow.
        /// </summary>
        public static UnitSet FromExistingInverse(UnitSet first, UnitSet second)
        {
            return Combine("fromExistingInverse", first, second, -1);
        }

        /// <summary>
        /// The first quantity per the square of the second.
        /// </summary>
        public static UnitSet FromExistingInverseSquare(UnitSet first, UnitSet second)
        {
            return Combine("fromExistingInverseSquare", first, second, -2);
        }

        private static UnitSet Combine(string method, UnitSet first, UnitSet second, int power)
        {
            return new UnitSet(method + "," + first.Id + "," + second.Id,
                Combine(first.Display, second.Display, power), Combine(first.Orion, second.Orion, power));
        }

        /// <summary>
        /// Combined units scale only: an offset (as of a temperature scale) does not carry into a
        /// product or a ratio.
        /// </summary>
        private static UnitConverter Combine(UnitConverter first, UnitConverter second, int power)
        {
            string a = first.ExternalUnit;
            string b = second.ExternalUnit;
            if (b.IndexOfAny(new char[] { '/', ' ', '.' }) >= 0) { b = "(" + b + ")"; }
            string unit;
            if (string.IsNullOrEmpty(second.ExternalUnit)) { unit = a; }
            else if (power == 1) { unit = string.IsNullOrEmpty(a) ? second.ExternalUnit : a + "." + b; }
            else { unit = (string.IsNullOrEmpty(a) ? "1" : a) + "/" + b + (power == -2 ? "²" : ""); }
            return new UnitConverter(unit, first.Factor * Math.Pow(second.Factor, power), 0);
        }
    }
}
