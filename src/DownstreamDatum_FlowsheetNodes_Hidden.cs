
/*
 * Declares flowsheet delegates and enums and the Values class of numeric bounds.
 * FlowsheetEquipmentDelegate receives a node and an error callback and returns a MessageType.
 * EquipmentNodeErrorDelegate reports a message type, text and node.
 */
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Downstream
{
	public delegate void CloseCalled();
	public enum CompositionType {MassFlow, Percent};

	public enum DrawMode {Normal, Plain, Orion};

	public delegate void EquipmentNodeErrorDelegate (MessageType type, string message, EquipmentNodeBase node);
	public delegate MessageType FlowsheetEquipmentDelegate(EquipmentNodeBase node, EquipmentNodeErrorDelegate error);

#region Constants

	/// <summary>
	/// Most quantities have a Minimum, Maximum and Typical constant, and the typical value lies
	/// between the two bounds.
	/// </summary>
	internal static class Values
	{
		public const double CokeThicknessMinimum =  0;
		public const double CokeThicknessMaximum =  0.05;
		public const double CokeThicknessTypical =  0.0001;

		/// <summary>
		/// The coking rate range reaches further below zero than above it.
		/// </summary>
		public const double CokingRateMinimum =  -0.001;
		public const double CokingRateMaximum =  0.000001;
		public const double CokingRateTypical =  0.00000001;

		public const double CostTypical = 100;

		public const double DutyMinimum =  -1000.0;
		public const double DutyMaximum =  1E8;
		public const double DutyTypical =  0.4E6;

		public const double EfficiencyTypical = 1.0;

		/// <summary>
		/// The bounds reach a little past 0 and 1, to -0.05 and 1.1. The percentage bounds below
		/// are the same range times 100.
		/// </summary>
		public const double FractionalCompositionMinimum =  -0.05;
		public const double FractionalCompositionMaximum =  1.1;
		public const double FractionalCompositionTypical =  0.1;

		public const double PercentageCompositionMinimum =  -5;
		public const double PercentageCompositionMaximum =  110;
		public const double PercentageCompositionTypical =  10;

		public const double PropyleneEthyleneRatioMinimum =  0.01;
		public const double PropyleneEthyleneRatioMaximum =  100.0;
		public const double PropyleneEthyleneRatioTypical =  1.0;

		public const double PressureMinimum =  -1000;
		public const double PressureMaximum =  1E7;
		public const double PressureTypical =  200000;

		/// <summary>
		/// Very wide bounds of plus or minus 1e20, with a typical value of 1, not tied to any named
		/// quantity.
		/// </summary>
		public const double Minimum =  -1e20;
		public const double Maximum =  1e20;
		public const double Typical =  1;

		public const double MassFlowMinimum =  -1;
		public const double MassFlowMaximum =  500;
		public const double MassFlowTypical =  1;
		/// <summary>
		/// MassFlowRange is a single value with no minimum or maximum of its own.
		/// </summary>
		public const double MassFlowRange = 10;

		/// <summary>
		/// The maximum is listed before the minimum here. The typical value of 50 still lies
		/// between the two.
		/// </summary>
		public const double MolecularWeightMaximum =  1000;
		public const double MolecularWeightMinimum =  2;
		public const double MolecularWeightTypical =  50;

		public const double ResidenceTimeMinimum =  -1;
		public const double ResidenceTimeMaximum =  1E6;
		public const double ResidenceTimeTypical =  1;

		public const double SteamHydrocarbonMinimum =  0.2;
		public const double SteamHydrocarbonMaximum =  0.9;
		public const double SteamHydrocarbonTypical =  0.5;
		public const double TemperatureMinimum =  700;
		public const double TemperatureMaximum =  2000;
		public const double TemperatureTypical =  1100;
	}
#endregion




}
