// Stand-in for the catalogue that the plant database server and the furnace simulator give the
// program (BelneLia.Ethylene.Common): the furnace banks, their line-ups and furnace types (with their
// simulation cases) and the feedstock library, read once from the database (see OrionUIDatabase.cs)
// and kept for the session; and the simulator's input and output parameters and the names of its
// library and feedstock editor (here the stand-in editor of SRFeedstock in this program).
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.Ethylene.Database;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Common
{
	/// <summary>
	/// Furnace banks, feedstocks and furnace simulator parameters.
	/// </summary>
	public static class ECSupport
	{
		private static List<FurnaceBank> _furnaceBanks;
		private static List<FeedstockType> _feedstockTypes;

		private static readonly IList<SpyroIOParam> _spyroInputs = Parameters(
			"Constant:Unity", "TubeFlow:MassFlowrate", "SteamHC:Unity", "CrossoverTemp:Temperature", "CokeThickness:CokeThickness",
			"HCRatio:Unity", "COP:Pressure", "TotalTubeFlow:MassFlowrate", "Residence:fromExistingInverse,Unity,MassFlowrate");

		private static readonly IList<SpyroIOParam> _spyroOutputs = Parameters(
			"COT:Temperature", "MaxTMT:Temperature", "PerCoilDuty:Duty", "TLEOutletTemp:Temperature", "TLEInletTemp:Temperature",
			"CoilDeltaP:PressureDrop", "CoilInletPressure:Pressure", "CrossoverOutletTemp:Temperature", "CokingRate:CokingRate",
			"KineticSeverity:Unity", "TLEDeltaP:PressureDrop", "TLEOutletPressure:Pressure");

		private static IList<SpyroIOParam> Parameters(params string[] keyUnits)
		{
			return keyUnits.Select(k => new SpyroIOParam(k.Substring(0, k.IndexOf(':')), Units.GetUnitSetById(k.Substring(k.IndexOf(':') + 1)))).ToList();
		}

		/// <summary>
		/// The furnace banks of the database, read on first use; each furnace type gets its
		/// simulation cases.
		/// </summary>
		internal static List<FurnaceBank> FurnaceBanks
		{
			get
			{
				if (_furnaceBanks == null)
				{
					_furnaceBanks = new List<FurnaceBank>();
					if (DBSupport.DBIsConnected)
					{
						OrionUIDatabase db = Connect();
						_furnaceBanks.AddRange(db.DownloadFurnaceBanks());
						foreach (FurnaceType type in _furnaceBanks.SelectMany(b => b.Furnaces).Select(f => f.Type).Distinct())
						{
							db.DownloadSimulationCases(type);
						}
					}
				}
				return _furnaceBanks;
			}
		}

		/// <summary>
		/// Names of the furnace banks, for choosing one.
		/// </summary>
		public static IList<string> FurnaceBankNames
		{
			get { return FurnaceBanks.Select(b => b.Name).ToList(); }
		}

		/// <summary>
		/// The named furnace bank, or null when there is none.
		/// </summary>
		public static FurnaceBank GetFurnaceBankByName(string name)
		{
			return FurnaceBanks.Find(b => String.Compare(b.Name, name, StringComparison.OrdinalIgnoreCase) == 0);
		}

		/// <summary>
		/// The line-up of the given database sequence, or null when there is none.
		/// </summary>
		public static LineUp GetLineupByDBSeq(int dbSeq)
		{
			return FurnaceBanks.SelectMany(b => b.LineUps).FirstOrDefault(l => l.DBSeq == dbSeq);
		}

		/// <summary>
		/// The furnace types of the banks (one of each name), with their simulation cases.
		/// </summary>
		public static IList<FurnaceType> SimFurnaceTypeList
		{
			get { return FurnaceBanks.SelectMany(b => b.Furnaces).Select(f => f.Type).GroupBy(t => t.Name).Select(g => g.First()).ToList(); }
		}

		/// <summary>
		/// The feedstock library, read on first use.
		/// </summary>
		public static IEnumerable<FeedstockType> FeedstockTypeList
		{
			get
			{
				if (_feedstockTypes == null)
				{
					_feedstockTypes = DBSupport.DBIsConnected ? Connect().DownloadFeedstockTypes() : new List<FeedstockType>();
				}
				return _feedstockTypes;
			}
		}

		/// <summary>The simulator's operating inputs (the standard furnace inputs) and their units.</summary>
		public static IList<SpyroIOParam> SpyroInputs
		{
			get { return _spyroInputs; }
		}

		/// <summary>The simulator's operating outputs (the standard furnace outputs) and their units.</summary>
		public static IList<SpyroIOParam> SpyroOutputs
		{
			get { return _spyroOutputs; }
		}

		/// <summary>
		/// The parameter of the given key in a list, or null when there is none.
		/// </summary>
		public static SpyroIOParam GetSpyroIOEntryByKey(IList<SpyroIOParam> parameters, string key)
		{
			return parameters.FirstOrDefault(p => String.Compare(p.Key, key, StringComparison.OrdinalIgnoreCase) == 0);
		}

		/// <summary>The library of the furnace simulator: here this program, which holds the stand-in feedstock editor.</summary>
		public static string SpyroDllName
		{
			get { return typeof(SRFeedstock).Assembly.Location; }
		}

		/// <summary>The entry point of the simulator's feedstock editor.</summary>
		public static string SpyroEntryName
		{
			get { return typeof(SRFeedstock).FullName + ".EditFeedstock"; }
		}

		private static OrionUIDatabase Connect()
		{
			OrionUIDatabase db = new OrionUIDatabase();
			db.Connect(DBSupport.OrionDB);
			return db;
		}
	}
}
