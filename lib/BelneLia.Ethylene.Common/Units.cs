using System;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// The unit sets of the plant model. Values are held internally in: t/h (mass flow), K
    /// (temperature), bar (pressure and pressure drop), kW (duty), m (coke thickness), m/s
    /// (coking rate), s (time to decoke), $/h (rate of money), $/t (money per mass), $/kWh (money
    /// per duty), kg/kmol (molecular weight), mass fraction (fractions shown as percent).
    /// A unit set's Id is its property name; the data model and saved files refer to it by Id.
    /// </summary>
    public static class Units
    {
        private const double CelsiusOffset = -273.15;

        public static UnitSet Unity { get; } = Create("Unity", "", 1, "", 1);
        public static UnitSet FractionPercent { get; } = Create("FractionPercent", "%", 100, "%", 100);
        public static UnitSet MassFlowrate { get; } = Create("MassFlowrate", "t/h", 1, "kg/h", 1000);
        public static UnitSet MolecularWeight { get; } = Create("MolecularWeight", "kg/kmol", 1, "kg/kmol", 1);
        public static UnitSet Temperature { get; } = new UnitSet("Temperature",
            new UnitConverter("°C", 1, CelsiusOffset), new UnitConverter("°C", 1, CelsiusOffset));
        public static UnitSet Pressure { get; } = Create("Pressure", "bar", 1, "kPa", 100);
        public static UnitSet PressureDrop { get; } = Create("PressureDrop", "bar", 1, "kPa", 100);
        public static UnitSet Duty { get; } = Create("Duty", "MW", 0.001, "MW", 0.001);
        public static UnitSet CokeThickness { get; } = Create("CokeThickness", "mm", 1000, "mm", 1000);
        public static UnitSet CokingRate { get; } = Create("CokingRate", "mm/d", 1000 * 86400, "mm/d", 1000 * 86400);
        public static UnitSet DecokeTime { get; } = Create("DecokeTime", "d", 1.0 / 86400, "d", 1.0 / 86400);
        public static UnitSet Rate { get; } = Create("Rate", "$/h", 1, "$/h", 1);
        public static UnitSet PerMass { get; } = Create("PerMass", "$/t", 1, "$/t", 1);
        public static UnitSet RatePerDuty { get; } = Create("RatePerDuty", "$/MWh", 1000, "$/MWh", 1000);

        private static readonly UnitSet[] All =
        {
            Unity, FractionPercent, MassFlowrate, MolecularWeight, Temperature, Pressure, PressureDrop,
            Duty, CokeThickness, CokingRate, DecokeTime, Rate, PerMass, RatePerDuty
        };

        private static UnitSet Create(string id, string displayUnit, double displayFactor, string orionUnit, double orionFactor)
        {
            return new UnitSet(id, new UnitConverter(displayUnit, displayFactor, 0), new UnitConverter(orionUnit, orionFactor, 0));
        }

        /// <summary>
        /// Finds a unit set by its Id. An Id of the form "method,first id,second id" (method
        /// fromExistingProduct, fromExistingInverse or fromExistingInverseSquare) gives the combined
        /// set. A null or empty Id gives null (no units); an unknown Id throws.
        /// </summary>
        public static UnitSet GetUnitSetById(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            string[] parts = id.Split(',');
            if (parts.Length == 3)
            {
                switch (parts[0])
                {
                    case "fromExistingProduct":
                        return UnitSet.FromExistingProduct(GetUnitSetById(parts[1]), GetUnitSetById(parts[2]));
                    case "fromExistingInverse":
                        return UnitSet.FromExistingInverse(GetUnitSetById(parts[1]), GetUnitSetById(parts[2]));
                    case "fromExistingInverseSquare":
                        return UnitSet.FromExistingInverseSquare(GetUnitSetById(parts[1]), GetUnitSetById(parts[2]));
                }
            }

            foreach (UnitSet unitSet in All)
            {
                if (string.Equals(unitSet.Id, id.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return unitSet;
                }
            }
            throw new ArgumentException("Unknown unit set id: " + id, "id");
        }
    }
}
