/*
 * Groups datums into a tree that also acts as a single datum. Each added child is hooked to a
 * shared callback, so child change events are gathered into a list that this collection reports
 * when it raises its own change. Key operations, update brackets and XML reading and writing are
 * passed down to every child in list order. Reads and writes wrap each nested collection in an
 * element named by that collection's DatumId.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Xml.XPath;

namespace BelneLia.Ethylene.Downstream {
	/// <summary>
	/// A collection of datum objects that can act as a datum itself.
	/// </summary>
	public class DatumCollection : Datum, ICollection, ICollection<Datum> {

		#region Static methods
		/// <summary>
		/// Returns null rather than throwing when the data model has no group with this id.
		/// </summary>
		public static DatumCollection Create(EquipmentNodeBase node, String modelId) {
			if (null == node) { throw new ArgumentNullException("node"); }
			FlowsheetModel model = node.FlowsheetModel;
			BelneLia.Common.Library.DataModelGroup modelGroup = model.DataModel.GetGroup(modelId);
			if (null == modelGroup) { return null; }
			return new DatumCollection(modelGroup.Id, modelGroup.Prompt, modelGroup.Description, node, model);
		}
		#endregion		

		#region Constructors
		public DatumCollection(String id, String name, String description, EquipmentNodeBase node, FlowsheetModel flowsheetModel)
			: this(id, name, description, node, flowsheetModel, DatumType.Collection) {
		}

		public DatumCollection(String id, String name, String description, EquipmentNodeBase node, FlowsheetModel flowsheetModel, DatumType type)
			: base(id, name, description, type, node) {
			FlowsheetModel = flowsheetModel;
		}
		#endregion

		#region Properties
		#region DatumList
		private List<Datum> _datumList = new List<Datum>();
		public List<Datum> DatumList {
			get {
				// Recreates the list if the field has been cleared, so callers never get null.
				if (null == _datumList) { _datumList = new List<Datum>(); }
				return _datumList;
			}
		}
		#endregion		

		#region Count
		public int Count {
			get { return DatumList.Count; }
		}
		#endregion		
		#endregion		

		#region Methods

		#region GetDatum
		/// <summary>
		/// Returns the datum at and index in the collection.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public Datum GetDatum(int index) {
			if ((0 > index) || (Count <= index)) { throw new ArgumentOutOfRangeException(Properties.Resources.IndexOutOfRange); }
			return DatumList[index];
		}
		#endregion		

		#region SetDatum
		/// <summary>
		/// Sets the datum at an index in the collection.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public void SetDatum(int index, Datum value) {
			if ((0 > index) || (Count <= index)) { throw new ArgumentOutOfRangeException(Properties.Resources.IndexOutOfRange); }
			DatumList[index] = value;
			// Hooks the new datum's change events into this collection.
			value.DatumChangedCallback += new DatumChangedHandler(value_ValueChangedCallback);
		}
		#endregion		

		#region AddDatum
		/// <summary>
		/// Adds a datum to the collection, marks it as already having a value, and hooks into its ValueChanged event.  Returns
		/// the datum back to the caller to allow for chaining the same value.
		/// </summary>
		/// <param name="value"></param>
		public virtual Datum AddDatum(Datum value) {
			// Null values and datums already in the list are ignored, so adding the same datum
			// twice subscribes its handler only once.
			if (null != value && !DatumList.Contains(value)) {
				DatumList.Add(value);
				// A single cached delegate is kept so that RemoveDatum can unsubscribe with the
				// same handler it added.
				if (null == _datumChangedHandler) { _datumChangedHandler = value_ValueChangedCallback; }
				value.DatumChangedCallback += _datumChangedHandler;
			}
			return value;
		}
		private DatumChangedHandler _datumChangedHandler;

		private void value_ValueChangedCallback(Datum datum, DatumChangedEventArgs e) {
			OnDatumEvent(datum, e);
		}
		#endregion

		#region OnDatumEvent
		private List<Datum> _eventDatums;
		/// <summary>
		/// Collects the datums that changed since the last report, skipping this collection's own
		/// events and begin/end update markers. When a nested collection reports, its ChangedValue
		/// is its own list of changed datums, which is merged here without duplicates. Parents
		/// therefore see the leaf datums rather than the nested collection.
		/// </summary>
		protected override void OnDatumEvent(Datum sender, DatumChangedEventArgs e) {
			if ((sender != this) && (e.EventType != DatumEventType.BeginUpdate) && (e.EventType != DatumEventType.EndUpdate)) {
				if (null == _eventDatums) { _eventDatums = new List<Datum>(); }
				if ((sender is DatumCollection) && (e.ChangedValue is List<Datum>)) {
					foreach (Datum m in e.ChangedValue as List<Datum>) { if (!_eventDatums.Contains(m)) { _eventDatums.Add(m); }; }
				} else if (!_eventDatums.Contains(sender)) {
					_eventDatums.Add(sender);
				}
			}
			base.OnDatumEvent(sender, e);
		}

		protected override void OnDatumChanged(Datum sender, DatumChangedEventArgs e) {
			// Only a change raised by this collection itself carries the gathered list. The list
			// is then reset, so each report covers only the changes since the previous one.
			if (sender == this && null != _eventDatums) { e.ChangedValue = _eventDatums; } else { e.ChangedValue = null; }
			_eventDatums = null;
			base.OnDatumChanged(sender, e);
		}
		#endregion		

		#region RemoveDatum
		/// <summary>
		/// Removes the specified datum from the collection and unhooks its ValueChanged event handler.
		/// </summary>
		/// <param name="value"></param>
		public void RemoveDatum(Datum value) {
			// Removing a datum that is not in the list does nothing.
			if (DatumList.Contains(value)) {
				DatumList.Remove(value);
				if (null != _datumChangedHandler) { value.DatumChangedCallback -= _datumChangedHandler; }
			}
		}
		#endregion		

		#region RemoveDatumAt
		/// <summary>
		/// Removes the datum at the specified index from the collection and unhooks its ValueChanged event handler.
		/// </summary>
		/// <param name="index"></param>
		public void RemoveDatumAt(int index) {
			if ((0 > index) || (Count <= index)) { throw new ArgumentOutOfRangeException(Properties.Resources.IndexOutOfRange); }
			Datum datum = DatumList[index];
			RemoveDatum(datum);
		}
		#endregion		

		#region InsertDatum
		/// <summary>
		/// Inserts a datum value at the given index.  If the value already exists in the collection, then
		/// it will simply be shifted into the position indicated.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		public void InsertDatum(int index, Datum value) {
			// The index may equal Count, which appends to the end.
			if ((0 > index) || (Count < index)) { throw new ArgumentOutOfRangeException(Properties.Resources.IndexOutOfRange); }
			if (DatumList.Contains(value)) {
				// Moving an existing datum removes it first, which shrinks the list, so the index
				// is clamped to the new Count. For example, in a list of three, moving the item at
				// 0 to index 3 removes it, leaving a Count of 2, so it is inserted at 2, the end.
				// A datum already at that index is left alone.
				if (index != _datumList.IndexOf(value)) { RemoveDatum(value); if (index > Count) { index = Count; } } else { return; }
			}
			DatumList.Insert(index, value);
			value.DatumChangedCallback += new DatumChangedHandler(value_ValueChangedCallback);
		}
		#endregion		

		#region ClearAllDatums
		public void ClearAllDatums() {
			// Removes from the end so that the remaining indices stay valid, and each datum's
			// handler is unhooked through RemoveDatum.
			while (Count > 0) { RemoveDatumAt(Count - 1); }
		}
		#endregion		

		#region FindParameterDatum
		public Datum FindParameterDatum(String parameterId, bool recurse) {
			Datum d = null;
			// An id containing a dot is compared with Id; otherwise it is compared with DatumId.
			// Matching ignores case and uses the current culture.
			bool byId = parameterId.Contains(".");
			foreach (Datum m in DatumList) {
				// The search is depth-first and stops at the first match, whether that match is
				// direct or found inside a nested collection.
				if (0 == String.Compare(byId ? m.Id : m.DatumId, parameterId, true, System.Globalization.CultureInfo.CurrentCulture)) { d = m; }
				else if (recurse && (m is DatumCollection)) { d = (m as DatumCollection).FindParameterDatum(parameterId, recurse); }
				if (null != d) { break; }
			}
			return d;
		}
		#endregion		

		#region FindParameterDatumByName
		public Datum FindParameterDatumByName(String name, bool recurse) {
			Datum d = null;
			foreach (Datum m in DatumList) {
				if (0 == String.Compare(m.Name, name, true, System.Globalization.CultureInfo.CurrentCulture)) { d = m; }
				else if (recurse && (m is DatumCollection)) { d = (m as DatumCollection).FindParameterDatumByName(name, recurse); }
				if (null != d) { break; }
			}
			return d;
		}
		#endregion		

		#region FindParameterDatumByInstanceId
		public Datum FindParameterDatumByInstanceId(String instanceId, bool recurse) {
			Datum d = null;
			foreach (Datum m in DatumList) {
				if (0 == String.Compare(m.InstanceId, instanceId, true, System.Globalization.CultureInfo.CurrentCulture)) { d = m; }
				else if (recurse && (m is DatumCollection)) { d = (m as DatumCollection).FindParameterDatumByInstanceId(instanceId, recurse); }
				if (null != d) { break; }
			}
			return d;
		}
		#endregion		

		#region AddKey
		/// <summary>
		/// Bracketing the children in BeginUpdate and EndUpdate groups their key-added events, and
		/// the finally block ends the update even if a child throws.
		/// </summary>
		public override void AddKey(object key) {
			BeginUpdate(key);
			try {
				foreach (Datum d in DatumList) { d.AddKey(key); }
			} finally { EndUpdate(key, null); }
		}
		#endregion		

		#region BeginUpdate
		/// <summary>
		/// Updates open on this collection first and then on the children; EndUpdate closes them in
		/// the reverse order.
		/// </summary>
		public override void BeginUpdate(object key) {
			base.BeginUpdate(key);
			foreach (Datum d in DatumList) { d.BeginUpdate(key); }
		}
		#endregion		

		#region EndUpdate
		public override void EndUpdate(object key, object newValue) {
			// The newValue argument is not passed on; children and the base always receive null.
			foreach (Datum d in DatumList) { d.EndUpdate(key, null); }
			base.EndUpdate(key, null);
		}
		#endregion		

		#region CopyKeyData
		/// <summary>
		/// Only nested collections and BaseParameterDatum children copy key data; other kinds of
		/// datum are skipped.
		/// </summary>
		public override void CopyKeyData(object fromKey, object toKey, bool forceDeepCopy) {
			BeginUpdate(toKey);
			try {
				foreach (Datum d in DatumList) {
					if (d is DatumCollection) {
						(d as DatumCollection).CopyKeyData(fromKey, toKey, forceDeepCopy);
					} else if (d is BaseParameterDatum) {
						(d as BaseParameterDatum).CopyKeyData(fromKey, toKey, forceDeepCopy);
					}
				}
			} finally { EndUpdate(toKey, null); }
		}
		#endregion		

		#region HasIdenticalKeyValues
		public override bool HasIdenticalKeyValues(double tolerance, KeyCollection keys) {
			// Stops at the first child whose values differ. An empty collection returns true.
			foreach (Datum d in DatumList) { if (!d.HasIdenticalKeyValues(tolerance, keys)) { return false; } }
			return true;
		}
		#endregion		

		#region DeleteKey
		public override void DeleteKey(object key) {
			// The design key is rejected before any child is touched, so no child loses it.
			if (key is DesignKey) { throw new InvalidOperationException(Properties.Resources.CannotRemoveRootKey); }
			foreach (Datum d in DatumList) { d.DeleteKey(key); }
		}
		#endregion		

		#region WriteXml
		public override void WriteXml(XmlWriter writer) {
			WriteXml(writer, true, false);
		}
		/// <summary>
		/// When nested is true, the children are wrapped in an element named by DatumId. Nested
		/// collections are written only when recurse is true, each inside its own element. Their
		/// own WriteXml(writer) call always recurses without adding a wrapper, so deeper levels are
		/// always written.
		/// </summary>
		public void WriteXml(XmlWriter writer, bool recurse, bool nested) {
			try {
				if (nested) {
					writer.WriteStartElement(DatumId);
					writer.WriteAttributeString("name", Name);
					writer.WriteAttributeString("description", Description);
				}
				foreach (Datum d in DatumList) {
					if (d is DatumCollection) {
						if (recurse) {
							writer.WriteStartElement(d.DatumId);
							writer.WriteAttributeString("name", d.Name);
							writer.WriteAttributeString("description", d.Description);
							d.WriteXml(writer);
							writer.WriteEndElement();
						}
					} else {
						d.WriteXml(writer);
					}
				}				
			} finally {
				// Closes the wrapper element even if writing a child throws.
				if (nested) {
					writer.WriteEndElement();
				}
			}
		}
		#endregion		

		#region ReadXml
		public override void ReadXml(XPathNavigator reader) {
			try {
				BeginUpdate(null);
				foreach (Datum d in DatumList) {
					if (d is DatumCollection) {
						// A nested collection reads from its own child element when one exists;
						// otherwise it reads from the current node. Plain datums always read from
						// the current node.
						XPathNavigator subReader = reader.SelectSingleNode(d.DatumId);
						d.ReadXml(subReader ?? reader);
					} else {
						d.ReadXml(reader);
					}
				}
			} finally { EndUpdate(null, null); }
		}
		#endregion		
		#endregion		

		#region ICollection exterior methods
		public void CopyTo(Array array, int index) {
			throw new NotImplementedException(Properties.Resources.TheMethodOrOperationIsNotImplemented);
		}

		public void CopyTo(DatumCollection array, int index){
			throw new NotImplementedException(Properties.Resources.TheMethodOrOperationIsNotImplemented);
		}

		public bool IsSynchronized {
			get { return (DatumList as ICollection).IsSynchronized; }
		}

		public object SyncRoot {
			get { return (DatumList as ICollection).SyncRoot; }
		}

		public IEnumerator GetEnumerator() {
			return (DatumList as ICollection).GetEnumerator();
		}
		#endregion		

		#region ICollection<Datum> Members

		/// <summary>
		/// The explicit interface members route through AddDatum, ClearAllDatums and RemoveDatum,
		/// so event hooks are kept the same way as with direct calls.
		/// </summary>
		void ICollection<Datum>.Add(Datum item) {
			AddDatum(item);
		}

		void ICollection<Datum>.Clear() {
			ClearAllDatums();
		}

		public bool Contains(Datum item) {
			return DatumList.Contains(item);
		}

		void ICollection<Datum>.CopyTo(Datum[] array, int arrayIndex) {
			throw new Exception(Properties.Resources.TheMethodOrOperationIsNotImplemented); 
		}

		bool ICollection<Datum>.IsReadOnly {
			get { return false; }
		}

		/// <summary>
		/// Reports whether the item was present before removal.
		/// </summary>
		bool ICollection<Datum>.Remove(Datum item) {
			if (Contains(item)) {
				RemoveDatum(item);
				return true;
			}
			return false;
		}

		#endregion

		#region IEnumerable<Datum> Members

		IEnumerator<Datum> IEnumerable<Datum>.GetEnumerator() {
			return DatumList.GetEnumerator();
		}

		#endregion

	}
}
