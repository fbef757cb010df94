namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// A regression set of a furnace type: the correlations fitted over a range of its control
    /// value, with that range and the default operating point. Values are in internal units.
    /// </summary>
    public class RegressionDataSet
    {
        internal RegressionDataSet(string name, ControlFunction controlFunction, string correlationsXml)
        {
            Name = name;
            ControlFunction = controlFunction;
            CorrelationsXml = correlationsXml;
        }

        public string Name { get; private set; }

        public int? DBSeq { get; internal set; }

        /// <summary>The quantity that the furnaces running on this set are controlled by.</summary>
        public ControlFunction ControlFunction { get; private set; }

        public double ControlMin { get; internal set; }

        public double ControlMax { get; internal set; }

        public double DefaultControlValue { get; internal set; }

        public double DefaultSteamHCRatio { get; internal set; }

        /// <summary>The correlations, in the XML that CorrelationFormulaSet.ReadRegressionSet reads.</summary>
        public string CorrelationsXml { get; private set; }
    }

    /// <summary>
    /// A furnace control function: its name (also the key of its bias), the equation shown for
    /// it and its units (null for none).
    /// </summary>
    public class ControlFunction
    {
        internal ControlFunction(string name, string equation, UnitSet unitSet)
        {
            Name = name;
            Equation = equation;
            UnitSet = unitSet;
        }

        public string Name { get; private set; }

        public string Equation { get; private set; }

        public UnitSet UnitSet { get; private set; }
    }
}
