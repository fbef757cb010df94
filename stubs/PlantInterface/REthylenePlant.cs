// Stand-in for the data structures of the planning program's plant contract
// (IEthylenePlantInterface): what the host and the plant pass each other, by reference, about the
// plant, its feeds, furnaces, streams and internal units. The host sets Name (and the inputs in
// the *Info structures); the plant fills the configuration, defaults and results. Public fields,
// as the adaptor fills arrays through ref and reports the structures by their fields.
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Database.DTO
{
	/// <summary>Kind of an internal unit item (REthylenePlantInternalUnitItemConfiguration.ItemType).</summary>
	public enum ItemType { Simple, Customisable, Schedulable, Measured, Result, Intermediate }

	/// <summary>Names in the plant; each *Names field is a comma-separated list.</summary>
	public struct REthylenePlantConfiguration
	{
		public string PlantName;
		public string ConfigurationNames;
		public string FurnaceNames;
		public string FurnaceBankFeedStreamNames;
		public string DownstreamFeedStreamNames;
		public string ProductStreamNames;
		public string RecycleStreamNames;
		public string InternalStreamNames;
		public string InternalUnitNames;
	}

	/// <summary>Plant inputs of a run.</summary>
	public struct REthylenePlantInfo
	{
		public double FurnaceOutletPressure;
		public string LineupName;
		public EthylenePlantSolveOption SolveOptions;
	}

	public struct REthylenePlantResults
	{
		public double NettValue;
	}

	public struct REthylenePlantFeedStreamConfiguration
	{
		public string Name;
		public string Description;
		public StreamType StreamType;
	}

	/// <summary>Inputs of a furnace feed; Composition is lumped (valid lumps only) or full as IsCompositionLumped says.</summary>
	public struct REthylenePlantFeedStreamInfo
	{
		public string Name;
		public double MaximumMassFlow;
		public double MinimumMassFlow;
		public double OverrideMassFlow;
		public double CostFactor;
		public bool IsCompositionLumped;
		public double[] Composition;
	}

	public struct REthylenePlantFeedStreamResults
	{
		public string Name;
		public double MassFlow;
	}

	public struct REthylenePlantFurnaceConfiguration
	{
		public string Name;
		public string Description;
		public string DefaultRegressionName;
		public string Equivalence;
		public string AvailableRegressionNames;
	}

	/// <summary>The feed headers of a furnace (comma-separated) and its allocation from each.</summary>
	public struct REthylenePlantFurnaceConnection
	{
		public string FurnaceName;
		public double[] FurnaceHeaderAllocations;
		public string HeaderNames;
		public string HeaderDBSeqs;
	}

	/// <summary>Inputs of a furnace; a zero override means none.</summary>
	public struct REthylenePlantFurnaceInfo
	{
		public string Name;
		public double ControlParameterOverride;
		public double ControlParameterMinimumOverride;
		public double ControlParameterMaximumOverride;
		public double MassFlowRateOverride;
		public double MassFlowRateMinimumOverride;
		public double MassFlowRateMaximumOverride;
		public double SteamHydrocarbonRatioOverride;
		public double SteamHydrocarbonRatioMinimumOverride;
		public double SteamHydrocarbonRatioMaximumOverride;
		public double CurrentCokeThickness;
		public double DutyCostFactor;
		public double FiringEfficiencyOverride;
		public double InletTemperature;
		public double TubeMetalTemperature;
		public FurnaceState FurnaceState;
		public KeyComponentProtection NormalisationProtection;
	}

	/// <summary>Furnace results; the lumped composition is the outlet mass flow of each valid lump.</summary>
	public struct REthylenePlantFurnaceResults
	{
		public string Name;
		public double Control;
		public double SteamHydrocarbonRatio;
		public double OutputMassFlow;
		public double CoilOutletTemperature;
		public double TransferLineOutletTemperature;
		public double PressureDropAcrossCoil;
		public double PressureDropInTransferLine;
		public double Severity;
		public double TotalDuty;
		public double MaximumTubeMetalTemperature;
		public double MaximumCokingRate;
		public double InitialCokeThickness;
		public double EstimatedTimeToNextDecokeRate;
		public double[] LumpedComposition;
		public double[] LumpedMolecularWeights;
	}

	/// <summary>Which inputs a downstream feed (mixer or reactor feed) takes.</summary>
	public struct REthylenePlantDownstreamFeedStreamConfiguration
	{
		public string Name;
		public string Description;
		public bool NeedComposition;
		public bool NeedMassFlowRate;
		public bool NeedMassFlowRatio;
	}

	public struct REthylenePlantDownstreamFeedStreamInfo
	{
		public string Name;
		public double MassFlowRate;
		public double MassFlowRatio;
		public double CostFactor;
		public bool IsCompositionLumped;
		public double[] Composition;
	}

	public struct REthylenePlantDownstreamFeedStreamResults
	{
		public string Name;
		public double MassFlowRate;
	}

	/// <summary>A product, recycle or internal stream.</summary>
	public struct REthylenePlantStreamConfiguration
	{
		public string Name;
		public string Description;
	}

	public struct REthylenePlantProductStreamInfo
	{
		public string Name;
		public double ValueFactor;
	}

	/// <summary>Stream results; the lumped composition is the mass flow of each valid lump.</summary>
	public struct REthylenePlantStreamResults
	{
		public string Name;
		public double MassFlowRate;
		public double[] LumpedComposition;
		public double[] LumpedMolecularWeights;
	}

	/// <summary>An internal unit and its items (comma-separated names).</summary>
	public struct REthylenePlantInternalUnitConfiguration
	{
		public string Name;
		public string Description;
		public string Items;
	}

	public struct REthylenePlantInternalUnitItemConfiguration
	{
		public string Name;
		public string Description;
		public string Type;
		public string NodeUniqueType;
		public string UnitsOfMeasure;
		public ItemType ItemType;
		public bool IsSchedulable;
		public bool IsCalculatedInput;
		public bool IsResult;
		public double MinimumValue;
		public double MaximumValue;
	}

	public struct REthylenePlantInternalUnitItemInfo
	{
		public string Name;
		public double Value;
	}

	public struct REthylenePlantInternalUnitItemResults
	{
		public string Name;
		public double Value;
	}
}
