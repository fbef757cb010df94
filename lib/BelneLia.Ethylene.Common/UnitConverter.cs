using System.Globalization;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Converts values between the internal units and one external unit, linearly:
    /// external = internal * factor + offset.
    /// </summary>
    public class UnitConverter
    {
        private readonly string _unit;
        private readonly double _factor;
        private readonly double _offset;

        internal UnitConverter(string unit, double factor, double offset)
        {
            _unit = unit;
            _factor = factor;
            _offset = offset;
        }

        /// <summary>
        /// The label of the external unit; empty for dimensionless values.
        /// </summary>
        public string ExternalUnit
        {
            get { return _unit; }
        }

        internal double Factor
        {
            get { return _factor; }
        }

        /// <summary>
        /// Converts an internal value to the external unit.
        /// </summary>
        public double External(double internalValue)
        {
            return internalValue * _factor + _offset;
        }

        /// <summary>
        /// Converts a value in the external unit to the internal unit.
        /// </summary>
        public double Internal(double externalValue)
        {
            return (externalValue - _offset) / _factor;
        }

        /// <summary>
        /// Formats an internal value in the external unit with its label, e.g. "45.20 t/h".
        /// </summary>
        public string ExternalPretty(double internalValue)
        {
            string value = External(internalValue).ToString("N2", CultureInfo.CurrentCulture);
            return string.IsNullOrEmpty(_unit) ? value : value + " " + _unit;
        }
    }
}
