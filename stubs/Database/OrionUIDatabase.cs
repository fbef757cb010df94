// Stand-in for the client of the plant database server (BelneLia.Ethylene.Database), which can't be
// had here. The database is a folder of XML files (DBSupport.OrionDB):
//   Plants.xml        <plants><plant name description dbSeq furnaceCase/></plants>; the flowsheet of
//                     each plant is kept byte for byte in Plant<dbSeq>.xml
//   FurnaceBanks.xml  <furnaceBanks> of furnaceBank elements as FurnaceBank.WriteXml writes them
//   Feedstocks.xml    <feedstockTypes><feedstockType name><feedstock name><fullAnalysis COMPONENT="mass %"/>
//   Simulations.xml   <simulationCases><simulationCase furnaceType name regressionSet> of simulationResult
//                     (feedstockName, feedstockProcessed) / spyroRun (result) / inputs (operating
//                     parameters as attributes, fullAnalysis) and outputs (fullAnalysis of yields)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Database
{
	/// <summary>
	/// A connection to the plant database: plants, furnace banks, feedstocks and simulation results.
	/// </summary>
	public class OrionUIDatabase
	{
		private string _folder;

		/// <summary>
		/// Connects to the database (see DBSupport.OrionDB).
		/// </summary>
		public void Connect(string database)
		{
			if (!Directory.Exists(database))
			{
				throw new DirectoryNotFoundException(String.Format(CultureInfo.CurrentCulture, "The plant database {0} can't be reached.", database));
			}
			_folder = database;
		}

		#region Plants

		/// <summary>
		/// Reads the named plant: its description, the database sequence of its furnace bank and its
		/// flowsheet; returns the plant's sequence, or null (and nulls) when there is no such plant.
		/// </summary>
		public int? DownloadPlantData(string name, out string description, out int? furnaceCase, out XPathNavigator document)
		{
			XElement plant = Load("Plants.xml", "plants").Root.Elements("plant").FirstOrDefault(p => SameName(p, name));
			description = null;
			furnaceCase = null;
			document = null;
			if (plant == null)
			{
				return null;
			}
			int dbSeq = (int)plant.Attribute("dbSeq");
			description = (string)plant.Attribute("description");
			furnaceCase = (int?)plant.Attribute("furnaceCase");
			using (Stream stream = File.OpenRead(PlantFile(dbSeq)))
			{
				document = new XPathDocument(stream).CreateNavigator();
			}
			return dbSeq;
		}

		/// <summary>
		/// Stores a plant and its flowsheet (the bytes as given), replacing the plant of that
		/// sequence, else of that name; returns the plant's sequence.
		/// </summary>
		public int? UploadPlantData(string name, string description, int? dbSeq, int? furnaceCase, byte[] flowsheet)
		{
			XDocument plants = Load("Plants.xml", "plants");
			XElement plant = plants.Root.Elements("plant").FirstOrDefault(p => dbSeq.HasValue && (int)p.Attribute("dbSeq") == dbSeq.Value)
				?? plants.Root.Elements("plant").FirstOrDefault(p => SameName(p, name));
			if (plant == null)
			{
				plant = new XElement("plant", new XAttribute("dbSeq", NextSequence(plants.Root.Elements("plant"))));
				plants.Root.Add(plant);
			}
			plant.SetAttributeValue("name", name);
			plant.SetAttributeValue("description", description);
			plant.SetAttributeValue("furnaceCase", furnaceCase);
			int sequence = (int)plant.Attribute("dbSeq");
			File.WriteAllBytes(PlantFile(sequence), flowsheet);
			plants.Save(PathOf("Plants.xml"));
			return sequence;
		}

		private string PlantFile(int dbSeq)
		{
			return PathOf(String.Format(CultureInfo.InvariantCulture, "Plant{0}.xml", dbSeq));
		}

		#endregion

		#region Furnace banks

		/// <summary>
		/// Stores a furnace bank, replacing the one of that sequence or name; the bank and its
		/// line-ups get sequences when they have none, and the bank is no longer dirty.
		/// </summary>
		public void UploadFurnaceBank(FurnaceBank bank)
		{
			XDocument banks = Load("FurnaceBanks.xml", "furnaceBanks");
			if (!bank.DBSeq.HasValue)
			{
				bank.DBSeq = NextSequence(banks.Root.Elements("furnaceBank"));
			}
			int next = Math.Max(NextSequence(banks.Root.Descendants("lineUp")), bank.LineUps.Select(l => l.DBSeq ?? 0).DefaultIfEmpty(0).Max() + 1);
			foreach (LineUp lineUp in bank.LineUps.Where(l => !l.DBSeq.HasValue))
			{
				lineUp.DBSeq = next++;
			}
			banks.Root.Elements("furnaceBank").Where(b => (int?)b.Attribute("dbSeq") == bank.DBSeq || SameName(b, bank.Name)).Remove();
			XDocument element = new XDocument();
			using (XmlWriter writer = element.CreateWriter())
			{
				bank.WriteXml(writer);
			}
			banks.Root.Add(element.Root);
			banks.Save(PathOf("FurnaceBanks.xml"));
			bank.IsDirty = bank.LineupsAreDirty = false;
		}

		/// <summary>
		/// Stores the furnace banks in use (see ECSupport), or only those that changed.
		/// </summary>
		public void UploadFurnaceBanks(bool onlyChanged)
		{
			foreach (FurnaceBank bank in ECSupport.FurnaceBanks.Where(b => !onlyChanged || b.IsDirty))
			{
				UploadFurnaceBank(bank);
			}
		}

		internal List<FurnaceBank> DownloadFurnaceBanks()
		{
			List<FurnaceBank> banks = new List<FurnaceBank>();
			foreach (XElement bank in Load("FurnaceBanks.xml", "furnaceBanks").Root.Elements("furnaceBank"))
			{
				banks.Add(FurnaceBank.ReadXml(bank.CreateNavigator()));
			}
			return banks;
		}

		#endregion

		#region Feedstocks and simulation results

		internal List<FeedstockType> DownloadFeedstockTypes()
		{
			List<FeedstockType> types = new List<FeedstockType>();
			foreach (XElement type in Load("Feedstocks.xml", "feedstockTypes").Root.Elements("feedstockType"))
			{
				FeedstockType feedstockType = new FeedstockType((string)type.Attribute("name"));
				foreach (XElement feedstock in type.Elements("feedstock"))
				{
					SRFeedstock feed = new SRFeedstock { Name = (string)feedstock.Attribute("name"), CharacterisationType = CharacterisationType.Full };
					XElement analysis = feedstock.Element("fullAnalysis");
					foreach (ComponentEntry component in feed.FullAnalysis.Composition)
					{
						string fraction = (string)analysis.Attribute(component.Component);
						component.ComponentFraction = fraction == null ? 0 : XmlConvert.ToDouble(fraction);
					}
					feedstockType.Feedstocks.Add(feed);
				}
				types.Add(feedstockType);
			}
			return types;
		}

		/// <summary>
		/// Adds the simulation cases of a furnace type (their results are read on demand).
		/// </summary>
		internal void DownloadSimulationCases(FurnaceType furnaceType)
		{
			foreach (XElement simulationCase in SimulationCases(furnaceType.Name, null))
			{
				furnaceType.SimulationCases.Add(new SimulationCase(furnaceType.Name, (string)simulationCase.Attribute("name")));
			}
		}

		/// <summary>
		/// Reads the results of a simulation case.
		/// </summary>
		public void DownloadSimulationResults(SimulationCase simulationCase)
		{
			simulationCase.SimulationResults = SimulationCases(simulationCase.FurnaceTypeName, simulationCase.Name)
				.Elements("simulationResult").Select(r => new SimulationResult(r)).ToList();
		}

		private IEnumerable<XElement> SimulationCases(string furnaceType, string name)
		{
			return Load("Simulations.xml", "simulationCases").Root.Elements("simulationCase")
				.Where(c => (string)c.Attribute("furnaceType") == furnaceType && (name == null || (string)c.Attribute("name") == name));
		}

		#endregion

		/// <summary>
		/// The simulation cases behind a regression set (by its sequence), as one document.
		/// </summary>
		internal XPathNavigator ReadSimulationXml(int? regressionSet)
		{
			XElement cases = Load("Simulations.xml", "simulationCases").Root;
			return new XDocument(new XElement(cases.Name, cases.Elements("simulationCase").Where(c => (int?)c.Attribute("regressionSet") == regressionSet))).CreateNavigator();
		}

		private string PathOf(string name)
		{
			if (_folder == null)
			{
				throw new InvalidOperationException("Not connected to the plant database.");
			}
			return Path.Combine(_folder, name);
		}

		/// <summary>
		/// A file of the database, or an empty document with the given root when there is none yet.
		/// </summary>
		private XDocument Load(string name, string root)
		{
			string file = PathOf(name);
			return File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement(root));
		}

		private static bool SameName(XElement element, string name)
		{
			return String.Compare((string)element.Attribute("name"), name, StringComparison.OrdinalIgnoreCase) == 0;
		}

		private static int NextSequence(IEnumerable<XElement> elements)
		{
			return elements.Select(e => (int?)e.Attribute("dbSeq") ?? 0).DefaultIfEmpty(0).Max() + 1;
		}
	}
}
