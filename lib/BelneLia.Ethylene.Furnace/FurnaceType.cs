using System.Collections;
using System.Collections.Generic;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// A furnace type: its operating limits and defaults, the regression sets fitted for it and
	/// the simulation cases behind them. Values are in internal units.
	/// </summary>
	public class FurnaceType
	{
		private readonly List<RegressionDataSet> _regressedRegressionSets = new List<RegressionDataSet>();
		private readonly List<object> _simulationCases = new List<object>();

		internal FurnaceType(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		/// <summary>Hydrocarbon feed limits of a furnace.</summary>
		public double MinFlowrate { get; internal set; }

		public double MaxFlowrate { get; internal set; }

		/// <summary>Maximum hydrocarbon feed at the end of the run.</summary>
		public double EndOfLifeFlowrate { get; internal set; }

		public double MinSteamHC { get; internal set; }

		public double MaxSteamHC { get; internal set; }

		/// <summary>Crossover (coil inlet) temperature used when none is given.</summary>
		public double DefaultCITemp { get; internal set; }

		public IList<RegressionDataSet> RegressedRegressionSets
		{
			get { return _regressedRegressionSets; }
		}

		/// <summary>The simulation cases of this type, filled by the database.</summary>
		public IList SimulationCases
		{
			get { return _simulationCases; }
		}
	}
}
