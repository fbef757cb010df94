using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// The data model definition: every datum group and datum that can be created by id, read
	/// from an XML file of &lt;group&gt; and &lt;datum&gt; elements (a datum may sit inside a group).
	/// </summary>
	public class DataModel
	{
		private readonly Dictionary<string, DataModelGroup> _groups = new Dictionary<string, DataModelGroup>();
		private readonly Dictionary<string, DataModelDatum> _datums = new Dictionary<string, DataModelDatum>();

		public DataModel(string fileName)
		{
			XElement root = XDocument.Load(fileName).Root;
			foreach (XElement element in root.Descendants("group"))
			{
				DataModelGroup group = new DataModelGroup(element);
				_groups.Add(group.Id, group);
			}
			foreach (XElement element in root.Descendants("datum"))
			{
				DataModelDatum datum = new DataModelDatum(element);
				_datums.Add(datum.Id, datum);
			}
		}

		/// <summary>
		/// Throws when the model has no datum with this id.
		/// </summary>
		public DataModelDatum GetDatum(string id)
		{
			DataModelDatum datum;
			if (!_datums.TryGetValue(id, out datum))
			{
				throw new KeyNotFoundException(string.Format(CultureInfo.InvariantCulture, "The data model has no datum '{0}'.", id));
			}
			return datum;
		}

		/// <summary>
		/// Returns null when the model has no group with this id.
		/// </summary>
		public DataModelGroup GetGroup(string id)
		{
			DataModelGroup group;
			_groups.TryGetValue(id, out group);
			return group;
		}
	}
}
