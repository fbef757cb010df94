using System;
using System.Xml.XPath;
using BelneLia.Common.Library;

namespace BelneLia.Ethylene.Downstream {
	/// <summary>
	/// A collection of datums that are all from the same model, and are understood to have the
	/// same units, etc.  They are used primarily as parameters to the dictionary/query calls.
	/// </summary>
	public class DatumSet : DatumCollection {

		#region Static Create
		/// <summary>
		/// Returns null, not an exception, when the data model has no group with this id.
		/// </summary>
		public static DatumSet Create(EquipmentNodeBase node, String modelId) {
			if (null == node) { throw new ArgumentNullException("node"); }
			FlowsheetModel model = node.FlowsheetModel;
			DataModelGroup modelGroup = model.DataModel.GetGroup(modelId);
			if(null == modelGroup) { return null; }
			return new DatumSet(modelGroup.Id, modelGroup.Prompt, modelGroup.Description, node, model);
		}
		#endregion		

		#region Constructor
		public DatumSet(String id, String name, String description, EquipmentNodeBase node, FlowsheetModel flowsheetModel)
			: base(id, name, description, node, flowsheetModel, DatumType.Collection) {
		}
		#endregion		

		#region Methods
		#region AddDatum
		/// <summary>
		/// Adds a datum to the list, but requires that all datums added have the same id so that
		/// their scalar values map to the same value in the data model.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public override Datum AddDatum(Datum value) {
			// All members must share the first datum's Id, so their scalar values map to the same
			// data model value.
			if (DatumList.Count > 0) {
				if (value.Id != DatumList[0].Id) { throw new ArgumentException(Properties.Resources.CannotAddDatumWithDifferentIDToSet, "value"); }
			}
			return base.AddDatum(value);
		}
		#endregion

		#region ReadXml
		public override void ReadXml(XPathNavigator reader) {
			// An empty set has no DatumId to select on, so nothing is read.
			if (DatumList.Count == 0) { return; }
			try {
				BeginUpdate(null);
				// Nodes named after the first datum are assigned to members in document order.
				// Reading stops when the nodes run out, which leaves the remaining members
				// unchanged.
				XPathNodeIterator iter = reader.Select(DatumList[0].DatumId);
				foreach (Datum d in DatumList) {
					if (!iter.MoveNext()) { break; }
					d.ReadXml(iter.Current);
				}
			} finally { EndUpdate(null, null); }
		}
		#endregion		
		#endregion		
	}
}
