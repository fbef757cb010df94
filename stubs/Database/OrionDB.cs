// Stand-in for the direct reader of the plant database (BelneLia.Ethylene.Database): the simulation
// results behind a regression set, read from the database folder (see OrionUIDatabase.cs).
using System.Xml.XPath;

namespace BelneLia.Ethylene.Database
{
	/// <summary>
	/// Direct reads from the plant database.
	/// </summary>
	public static class OrionDB
	{
		/// <summary>
		/// The simulation cases fitted by the regression set of the given sequence: a document of
		/// simulationCase elements holding simulationResult / spyroRun elements.
		/// </summary>
		public static XPathNavigator ReadSimulationXml(int? regressionSet)
		{
			OrionUIDatabase db = new OrionUIDatabase();
			db.Connect(DBSupport.OrionDB);
			return db.ReadSimulationXml(regressionSet);
		}
	}
}
