// Stand-in for the simulation results of the furnace simulator as the plant database serves them
// (BelneLia.Ethylene.Database): a case of a furnace type, its result for each feedstock, and each
// run of the simulator, read from the elements of Simulations.xml (see OrionUIDatabase.cs).
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace BelneLia.Ethylene.Database
{
	/// <summary>
	/// A simulation case of a furnace type; its results are read on demand
	/// (OrionUIDatabase.DownloadSimulationResults).
	/// </summary>
	public class SimulationCase
	{
		internal SimulationCase(string furnaceTypeName, string name)
		{
			FurnaceTypeName = furnaceTypeName;
			Name = name;
		}

		public string Name { get; private set; }

		internal string FurnaceTypeName { get; private set; }

		/// <summary>The result for each feedstock; null until downloaded.</summary>
		public IList<SimulationResult> SimulationResults { get; internal set; }
	}

	/// <summary>
	/// The simulation of one feedstock: its attributes (feedstockName, feedstockProcessed) and runs.
	/// </summary>
	public class SimulationResult
	{
		private readonly XElement _element;

		internal SimulationResult(XElement element)
		{
			_element = element;
		}

		/// <summary>The value of an attribute, or null when there is none.</summary>
		public string GetAttributeValue(string name)
		{
			return (string)_element.Attribute(name);
		}

		public IEnumerable<SimulationRun> Runs
		{
			get { return _element.Elements("spyroRun").Select(r => new SimulationRun(r)); }
		}
	}

	/// <summary>
	/// One run of the furnace simulator: its result ("OK" when it converged), operating
	/// parameters and output composition (mass percent of hydrocarbon feed).
	/// </summary>
	public class SimulationRun
	{
		private readonly XElement _element;

		internal SimulationRun(XElement element)
		{
			_element = element;
		}

		public string Result
		{
			get { return (string)_element.Attribute("result"); }
		}

		public double GetOperatingParam(string name)
		{
			return XmlConvert.ToDouble((string)_element.Element("inputs").Attribute(name));
		}

		public double GetOutputComposition(string component)
		{
			return XmlConvert.ToDouble((string)_element.Element("outputs").Element("fullAnalysis").Attribute(component));
		}
	}
}
