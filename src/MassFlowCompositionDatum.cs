/*
 * Keeps a full-component mass-flow list and a lumped one in step, and presents whichever matches
 * the flowsheet's composition mode. A value change in one view is mapped into the other by a
 * shared callback: full to lumped by summing each lump's child flows, and lumped to full by
 * splitting each lump by its children's component fractions. A third datum works out lumped
 * molecular weights on read from the full flows. The _inDatumChanged flag stops the callback from
 * reacting to the writes this class makes into its own views.
 */
using System;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Downstream.Properties;

namespace BelneLia.Ethylene.Downstream {
	public class MassFlowCompositionDatum : MassFlowListDatum {
		private MassFlowListDatum _fullCompositionDatum;
		private MassFlowListDatum _lumpedCompositionDatum;
		private CompositionListDatum _lumpedMolWtDatum;
		/// <summary>
		/// Set while this class writes into its views, so the callback ignores the events those
		/// writes raise. It is always reset in a finally block.
		/// </summary>
		private bool _inDatumChanged;

		public MassFlowCompositionDatum(String id, string name, string description,
			DatumBehaviour behaviour, EquipmentNodeBase node, UnitSet units, bool userEditable, bool multiValue)
			: base(id, name, description, behaviour, node, units, userEditable, multiValue, false, null) {
		}

		/// <summary>
		/// Copies both views directly with the guard set, so neither copy is converted into the
		/// other.
		/// </summary>
		public override void CopyKeyData(object fromKey, object toKey, bool forceDeepCopy) {
			try {
				_inDatumChanged = true;
				FullCompositionDatum.CopyKeyData(fromKey, toKey, forceDeepCopy);
				LumpedCompositionDatum.CopyKeyData(fromKey, toKey, forceDeepCopy);
			} finally { _inDatumChanged = false; }
		}

		/// <summary>
		/// Writes go only to the view for the current mode; the callback then updates the other
		/// view.
		/// </summary>
		public override void SetKeyValue(object key, MassFlowCollection value, bool addNew) {
			if (IsLumped) { LumpedCompositionDatum.SetKeyValue(key, value, addNew); }
			else { FullCompositionDatum.SetKeyValue(key, value, addNew); }
		}

		private void _Datum_ValueChangedCallback(Datum datum, DatumChangedEventArgs e) {
			if (_inDatumChanged) { return; }
			// Only value-change events are mapped. Begin-update, key-added and key-removed events,
			// and events without the ValueChanged flag, are ignored.
			if ((DatumEventType.BeginUpdate & e.EventType) == DatumEventType.BeginUpdate ||
				(DatumEventType.KeyAdded & e.EventType) == DatumEventType.KeyAdded ||
				(DatumEventType.KeyRemoved & e.EventType) == DatumEventType.KeyRemoved ||
				(DatumEventType.ValueChanged & e.EventType) != DatumEventType.ValueChanged)
			{ return; }

			try {
				_inDatumChanged = true;
				if (datum == FullCompositionDatum) {
					MassFlowCollection full = (MassFlowCollection)e.ChangedValue;
					MassFlowCollection lump = LumpedCompositionDatum.GetKeyValue(e.ChangedKey);
					try {
						lump.BeginUpdate();
						lump.Clear();
						int cidx = 0;
						// cidx is the position in the lumped list, and CompositionIndex is a
						// 1-based position in the full list. For example, a lump whose children
						// have full flows of 2.0 and 1.5 gets 3.5.
						foreach (ComponentEntry entry in ComponentList.LumpingList.Components) {
							if (entry.IsALump) {
								lump.Add(0);
								foreach (ComponentEntry child in entry.ChildComponents) {
									lump[cidx] += full[child.CompositionIndex - 1];
								}
							} else {
								lump.Add(full[entry.CompositionIndex - 1]);
							}
							cidx++;
						}
						for (int i = cidx; i < lump.Count; ++i) { lump[i] = double.NaN; }
						lump.TrimExcess();
					} finally { lump.EndUpdate(); }
					// Raises this datum's change with the value that was edited, after the other
					// view has been brought into step.
					ValueChanged(e.ChangedKey, full);
				} else if (datum == LumpedCompositionDatum) {
					MassFlowCollection lump = (MassFlowCollection)e.ChangedValue;
					MassFlowCollection full = FullCompositionDatum.GetKeyValue(e.ChangedKey);
					try {
						full.BeginUpdate();
						int cidx = 0;
						foreach (ComponentEntry entry in ComponentList.LumpingList.Components) {
							if (entry.IsALump) {
								double total = 0;
								// Each child's full flow is the lump flow times its fraction
								// divided by the total of the lump's fractions. For example, a
								// lump of 10 with fractions 0.2 and 0.6 gives a total of 0.8, so
								// the children get 2.5 and 7.5. If the total is not positive, the
								// children are set to 0.
								foreach (ComponentEntry child in entry.ChildComponents) { total += child.ComponentFraction; }
								foreach (ComponentEntry child in entry.ChildComponents) {
									if (0 < total) {
										full[child.CompositionIndex - 1] = lump[cidx] * child.ComponentFraction / total;
									} else {
										full[child.CompositionIndex - 1] = 0;
									}
								}
							} else {
								full[entry.CompositionIndex - 1] = lump[cidx];
							}
							cidx++;
						}
					} finally { full.EndUpdate(); }
					ValueChanged(e.ChangedKey, lump);
				}
			} finally { _inDatumChanged = false; }
		}

		/// <summary>
		/// Supplies the molecular weight datum's value from the full flows. A passed-in
		/// CompositionDataCollection is reused; otherwise a new one is made only when createNew is
		/// true, and null is returned if it is not. Values for any other datum pass through
		/// unchanged.
		/// </summary>
		protected object GetDatumValue(Datum datum, object key, object value, bool createNew) {
			if (datum == LumpedMolWeightDatum) {
				CompositionDataCollection result = null;
				if (null != value) { result = value as CompositionDataCollection; }
				if (null == result) {
					if (createNew) { result = new CompositionDataCollection(); }
					else { return null; }
				}
				try {
					result.BeginUpdate();
					result.Clear();
					MassFlowCollection fullValue = FullCompositionDatum.GetKeyList(key);
					int cidx = 0;
					foreach (ComponentEntry entry in ComponentList.LumpingList.Components) {
						if (entry.IsALump) {
							double m = 0;
							result.Add(0);
							foreach (ComponentEntry child in entry.ChildComponents) {
								result[cidx] += fullValue[child.CompositionIndex - 1];
								// A lump's weight is its total mass divided by its total moles.
								// For example, flows of 28 and 30 with weights 28 and 30 give 2
								// moles, and 58 divided by 2 is 29. With no flow, the component
								// fractions are used in the same way. Entries that are not lumps
								// use their own weight.
								m += fullValue[child.CompositionIndex - 1] / child.MolecularWeight;
							}
							if (0 < m) { result[cidx] /= m; } else {
								m = 0;
								foreach (ComponentEntry child in entry.ChildComponents) {
									result[cidx] += child.ComponentFraction;
									m += child.ComponentFraction / child.MolecularWeight;
								}
								result[cidx] /= m;
							}
						} else {
							result.Add(entry.MolecularWeight);
						}
						cidx++;
					}
					for (int i = cidx; i < result.Count; ++i) { result[i] = double.NaN; }
					result.TrimExcess();
				} finally { result.EndUpdate(); }
				return result;
			} else {
				return value;
			}
		}

		/// <summary>
		/// Picks the view by the flowsheet's composition mode each time it is read.
		/// </summary>
		public override DatumValues<MassFlowCollection> DatumValues {
			get {
				CompositionMode mode = Node.FlowsheetModel.CompositionMode;
				if (CompositionMode.Lumped == mode) { return LumpedCompositionDatum.DatumValues; }
				else { return FullCompositionDatum.DatumValues; }
			}
		}

		/// <summary>
		/// The view for the current mode is added last, with the guard set so that its key-added
		/// values are not converted. This datum's key-added and value-changed events are raised
		/// afterwards, and the update ends with the current value.
		/// </summary>
		public override void AddKey(object key) {
			try {
				BeginUpdate(key);
				_inDatumChanged = true;
				if (IsLumped) {
					FullCompositionDatum.AddKey(key);
					LumpedCompositionDatum.AddKey(key);
				} else {
					LumpedCompositionDatum.AddKey(key);
					FullCompositionDatum.AddKey(key);
				}
				LumpedMolWeightDatum.AddKey(key);
				OnDatumEvent(this, new DatumChangedEventArgs(key, null, DatumEventType.KeyAdded, Behaviour));
				OnDatumEvent(this, new DatumChangedEventArgs(key, DatumValues[key], DatumEventType.ValueChanged, Behaviour));
			} finally {
				_inDatumChanged = false;
				EndUpdate(key, DatumValues[key]);
			}
		}

		/// <summary>
		/// Removes the key from all three views and then raises this datum's key-removed event.
		/// </summary>
		public override void DeleteKey(object key) {
			FullCompositionDatum.DeleteKey(key);
			LumpedCompositionDatum.DeleteKey(key);
			LumpedMolWeightDatum.DeleteKey(key);
			OnDatumEvent(this, new DatumChangedEventArgs(key, null, DatumEventType.KeyRemoved, Behaviour));
		}

		/// <summary>
		/// One delegate instance is shared by both views, so either setter can unsubscribe it.
		/// </summary>
		private DatumChangedHandler _datumChangedHandler;
		public MassFlowListDatum FullCompositionDatum {
			get {
				// Created through the setter so that the change handler is attached.
				if (null == _fullCompositionDatum) { FullCompositionDatum = new MassFlowListDatum(Id + "Full", "Full composition", "Full 128-component composition", Behaviour, Node, BelneLia.Ethylene.Common.Units.MassFlowrate, UserEditable, MultiValue, false, null); }
				return _fullCompositionDatum;
			}
			set {
				if (_fullCompositionDatum != value) {
					if (null != _fullCompositionDatum && null != _datumChangedHandler) { _fullCompositionDatum.DatumChangedCallback -= _datumChangedHandler; }
					_fullCompositionDatum = value;
					if (null != _fullCompositionDatum) {
						if (null == _datumChangedHandler) { _datumChangedHandler = _Datum_ValueChangedCallback; }
						_fullCompositionDatum.DatumChangedCallback += _datumChangedHandler;
					}
				}
			}
		}

		public MassFlowListDatum LumpedCompositionDatum {
			get {
				if (null == _lumpedCompositionDatum) { LumpedCompositionDatum = new MassFlowListDatum(Id + "Lumped", "Lumped composition", "Lumped composition", Behaviour, Node, BelneLia.Ethylene.Common.Units.MassFlowrate, UserEditable, MultiValue, true, null); }
				return _lumpedCompositionDatum;
			}
			set {
				if (_lumpedCompositionDatum != value) {
					if (null != _lumpedCompositionDatum && null != _datumChangedHandler) { _lumpedCompositionDatum.DatumChangedCallback -= _datumChangedHandler; }
					_lumpedCompositionDatum = value;
					if (null != _lumpedCompositionDatum) {
						if (null == _datumChangedHandler) { _datumChangedHandler = _Datum_ValueChangedCallback; }
						_lumpedCompositionDatum.DatumChangedCallback += _datumChangedHandler;
					}
				}
			}
		}

		public CompositionListDatum LumpedMolWeightDatum {
			get {
				if (null == _lumpedMolWtDatum) {
					// The weight datum is not user-editable; its values come from GetDatumValue
					// when read.
					_lumpedMolWtDatum = new CompositionListDatum(Id + "MolWt", Resources.MolWt, Resources.LumpedMolecularWeight, Behaviour, Node, BelneLia.Ethylene.Common.Units.MolecularWeight, false, MultiValue, true, null);
					_lumpedMolWtDatum.OnGetDatumValueCallback = GetDatumValue;
				}
				return _lumpedMolWtDatum;
			}
		}

		public override bool IsLumped {
			// Follows the flowsheet's mode on every read rather than storing a flag.
			get { return Node.FlowsheetModel.CompositionMode == CompositionMode.Lumped; }
		}

		public override bool UserEditable {
			get { return base.UserEditable; }
			set {
				// This reads the properties, so the views are created on first use if needed.
				base.UserEditable = FullCompositionDatum.UserEditable = LumpedCompositionDatum.UserEditable = value;
			}
		}

		/// <summary>
		/// Builds a scalar view of one component, named from the LumpingList or SpyroList depending
		/// on the current mode. Tag stores the index so that GetItemDatumValue can read that
		/// element of this datum's value for any key.
		/// </summary>
		public DoubleScalarDatum GetItemDatum(int index) {
			if (0 > index || Count <= index) { throw new ArgumentOutOfRangeException("index"); }
			ComponentList list;
			if (IsLumped) { list = ComponentList.LumpingList; } else { list = ComponentList.SpyroList; }
			String lid = list.Components[index].Component;
			String ldesc = list.Components[index].Description;
			DoubleScalarDatum result = new DoubleScalarDatum(Id + "Item" + index.ToString(System.Globalization.CultureInfo.InvariantCulture), lid, ldesc, DatumBehaviour.Intermediate, Node, Units, false, true, 0);
			result.Tag = index;
			result.OnGetDatumValueCallback = GetItemDatumValue;
			return result;
		}

		private object GetItemDatumValue(Datum datum, object key, object value, bool createNew) {
			if ((datum is DoubleScalarDatum) && (datum.Tag is int)) {
				return GetKeyValue(key)[(int)datum.Tag];
			} else {
				// Anything other than a DoubleScalarDatum tagged with an int index reads as NaN.
				return double.NaN;
			}
		}
	}
}
