using System.Collections.Generic;
using System.Collections.ObjectModel;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// The standard inputs and outputs of the furnace correlations. The inputs are ten operating
	/// values followed by the feed percentage of each component of the full characterisation; the
	/// outputs are twelve operating results followed by the yield (percent of feed) of each
	/// component. Components are named and ordered as in ComponentList.SpyroList.
	/// </summary>
	public static class FurnaceSupport
	{
		/// <summary>
		/// Indices of the operating results among the standard outputs.
		/// </summary>
		public enum OutputIndex
		{
			COT = 0,
			MaxTMT = 1,
			PerCoilFurnaceDuty = 2,
			TransferLineExchangerOutletBulkTemp = 3,
			FurnaceDeltaP = 5,
			CokingRate = 8,
			TransferLineExchangerDeltaP = 10
		}

		/// <summary>
		/// Constant (1), hydrocarbon flow per coil, steam/hydrocarbon ratio, crossover (coil inlet)
		/// temperature, coke thickness, H/C molar ratio, coil outlet pressure, control value, total
		/// flow per coil and its reciprocal (residence).
		/// </summary>
		private static readonly string[] OperatingInputs =
		{
			"Constant", "TubeFlow", "SteamHC", "CrossoverTemp", "CokeThickness",
			"HCRatio", "COP", "Control", "TotalTubeFlow", "Residence"
		};

		private static readonly string[] OperatingOutputs =
		{
			"COT", "MaxTMT", "PerCoilDuty", "TLEOutletTemp", "TLEInletTemp", "CoilDeltaP",
			"CoilInletPressure", "CrossoverOutletTemp", "CokingRate", "KineticSeverity", "TLEDeltaP", "TLEOutletPressure"
		};

		private static readonly ReadOnlyCollection<string> _compositionNames = Names(new string[0]);
		private static readonly ReadOnlyCollection<string> _inputs = Names(OperatingInputs);
		private static readonly ReadOnlyCollection<string> _outputs = Names(OperatingOutputs);
		private static readonly ReadOnlyCollection<string> _keyComponents = new ReadOnlyCollection<string>(new string[] { "H2", "CH4", "C2H4", "C3H6" });

		private static ReadOnlyCollection<string> Names(string[] first)
		{
			List<string> names = new List<string>(first);
			foreach (ComponentEntry component in ComponentList.SpyroList.Components)
			{
				names.Add(component.Component);
			}
			return new ReadOnlyCollection<string>(names);
		}

		/// <summary>Names of the components, in composition order.</summary>
		public static IList<string> CompositionNames
		{
			get { return _compositionNames; }
		}

		/// <summary>
		/// Upper-case names of the components whose correlated yields are kept when the yields are
		/// normalised (key component protection).
		/// </summary>
		public static IList<string> KeyComponents
		{
			get { return _keyComponents; }
		}

		public static IList<string> StandardFurnaceInputs
		{
			get { return _inputs; }
		}

		public static IList<string> StandardFurnaceOutputs
		{
			get { return _outputs; }
		}
	}
}
