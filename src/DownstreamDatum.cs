/*
 * Option enums for the downstream model. DatumType packs a datum's kind, value type and dimension
 * into separate bit groups of one flag value.
 */
using System;


namespace BelneLia.Ethylene.Downstream
{
#region Enums
	public enum ComponentChartNormalisation {StreamComposition, FurnaceOutputFlow, ManifoldFlow}
	public enum CompositionMode {Full, Lumped};
	public enum ConstraintType { TotalMassFlow, WeightedComponentMassFlow};

	public enum EditModes {Design, Configuration, Scenario, Analysis, EquationSolve}

	[Flags]
		public enum EquipmentNodeEditBehaviour {None = 0, CanDelete = 1, CanReplace = 2, CanInsertUpstream = 4};

	public enum GridType {Composition, StreamSplit, ImpuritySplit, Factor, MolecularWeight}
			
	public enum MixingFlowValueType {Fixed, Schedulable, Limited, Calculated};
	public enum MixingType {FlowRate, FlowRatio};
	[System.ComponentModel.TypeConverter (typeof (BelneLia.Common.Library.ResourceEnumConverter))] 
	public enum SolverSetting {Manual, Sequential, SequentialRecycle, LPOptimiser}

	public enum SplitFlowValueType {Fixed, Schedulable, Limited};
	public enum SplitType {FixedFlow, FixedFraction}
	[Flags]
		public enum SupportedSolvers {None = 0, Sequential = 1, LP = 2, SolverMask = 3};

	[Flags]
		public enum VisibleColumns {Formula= 1, Index = 2, MolecularWeight = 4, Lump = 8, Category = 16, MassFlows = 32};

#endregion


	/// <summary>
	/// Bits 0-3 hold the kind, bits 4-7 the value type and bits 8-11 the dimension. Double, Scalar
	/// and Parameter together give 16 + 256 + 1 = 273.
	/// </summary>
	[Flags]
	public enum DatumType
	{	Unknown = 0,
		Parameter = 1 << 0,
		Collection = 1 << 1,
		Set = Collection | Parameter,
		ParamMask = 1 << 0 | 1 << 1 | 1 << 2 | 1 << 3,

		Double = 1 << 4,
		Integer = 1 << 5,
		/// <summary>
		/// String and UnitSet reuse the Double bit, so a type must be tested as (t &amp; TypeMask)
		/// == String, not by checking the Double bit alone.
		/// </summary>
		String = 1 << 4 | 1 << 5,
		Enum = 1 << 6,
		UnitSet = 1 << 4  | 1 << 6,
		TypeMask = 1 << 4 | 1 << 5 | 1 << 6 | 1 << 7,

		Scalar = 1 << 8,
		List = 1 << 9,
		DimensionMask = 1 << 8 | 1 << 9 | 1 << 10 | 1 << 11
	}

}
