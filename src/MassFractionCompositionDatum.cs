using System;
using System.Globalization;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream
{
	/// <summary>A datum whose value is a <see cref="CompositionFraction"/></summary>
	/// <remarks>All allowed units of measure are percentages on a weight basis. <see cref="MassFractionsValue"/></remarks>
	public class MassFractionCompositionDatum : CompositionFractionListDatum
	{
		#region Constructors
		/// <summary>
		/// Initialises a new instance of the <see cref="MassFractionCompositionDatum"/> class.
		/// </summary>
		/// <param name="id">Id for datum</param>
		/// <param name="name">Name for datum</param>
		/// <param name="description">Description</param>
		/// <param name="behaviour">Behaviour type</param>
		/// <param name="node">Equipment</param>
		/// <param name="units">Units of measurement</param>
		/// <param name="userEditable">Is the value user editable</param>
		/// <param name="multiValue">Does this datum have a single value or multiple values</param>
		public MassFractionCompositionDatum(
			string id,
			string name,
			string description,
			DatumBehaviour behaviour,
			EquipmentNodeBase node,
			UnitSet units,
			bool userEditable,
			bool multiValue)
			: base(id, name, description, behaviour, node, units, userEditable, multiValue, false, null)
		{
		}
		#endregion
		
		#region Public overridden functions
		/// <summary>
		/// Copy the key data to the new key
		/// </summary>
		/// <param name="fromKey">Key to copy from</param>
		/// <param name="toKey">Key to copy to</param>
		/// <param name="forceDeepCopy">Copy the value even if the datum is a reference</param>
		public override void CopyKeyData(object fromKey, object toKey, bool forceDeepCopy)
		{
			// The flag stops the change callback from converting between the full and lumped views
			// while both are copied directly.
			try
			{
				_inDatumChanged = true;
				FullCompositionDatum.CopyKeyData(fromKey, toKey, forceDeepCopy);
				LumpedCompositionDatum.CopyKeyData(fromKey, toKey, forceDeepCopy);
			}
			finally
			{
				_inDatumChanged = false;
			}
		}
		
		/// <summary>
		/// Set the value for the datum at the specific key
		/// </summary>
		/// <param name="key">Key</param>
		/// <param name="value">Datum value</param>
		/// <param name="addNew">Add a new datum at the key if need be</param>
		public override void SetKeyValue(object key, CompositionFraction value, bool addNew)
		{
			// Only the view for the current composition mode is written. The change callback then
			// derives the other view from it.
			if (IsLumped)
			{
				LumpedCompositionDatum.SetKeyValue(key, value, addNew);
			}
			else
			{
				FullCompositionDatum.SetKeyValue(key, value, addNew);
			}
		}
		#endregion
		
		#region Private/Protected functions
		/// <summary>
		/// Called when the Datum has changed an item in the collection.
		/// </summary>
		/// <param name="datum">Datum of the event</param>
		/// <param name="e">Host control that received changed event</param>
		private void _Datum_ValueChangedCallback(Datum datum, DatumChangedEventArgs e)
		{
			//No need to run it through this function if it is already being done.
			if (_inDatumChanged)
			{
				return;
			}
			// Only plain value changes are passed on. An event is ignored if it also carries the
			// begin-update, key-added or key-removed bit.
			if ((e.EventType & DatumEventType.BeginUpdate) != DatumEventType.BeginUpdate
				&& (e.EventType & DatumEventType.KeyAdded) != DatumEventType.KeyAdded
				&& (e.EventType & DatumEventType.KeyRemoved) != DatumEventType.KeyRemoved
				&& (e.EventType & DatumEventType.ValueChanged) == DatumEventType.ValueChanged)
			{
				try
				{
					// This is set before the other view is touched, so that view's change event
					// returns early instead of converting back again.
					_inDatumChanged = true;
					if (datum == FullCompositionDatum)  // Passing it up to Lumped
					{
						// Full to lumped: each lump is the sum of its children's fractions, and a
						// non-lump entry is copied across. For example, children at 0.2 and 0.1
						// give a lump of 0.3.
						CompositionFraction full = (CompositionFraction)e.ChangedValue;
						CompositionFraction lumped = LumpedCompositionDatum.GetKeyValue(e.ChangedKey);
						try
						{
							lumped.BeginUpdate();
							lumped.Clear();
							int lumpedIndex = 0;
							foreach (ComponentEntry lump in ComponentList.LumpingList.Components)	// Lumping list contains only lumped
							{
								if (lump.IsALump)
								{
									lumped.Add(0.0);
									foreach (ComponentEntry cmpnd in lump.ChildComponents)
									{
										// CompositionIndex is one-based, so one is subtracted to
										// index the full list.
										lumped[lumpedIndex] += full[cmpnd.CompositionIndex - 1];
									}
								}
								else
								{
									lumped.Add(full[lump.CompositionIndex-1]);
								}
								lumpedIndex += 1;
							}
							for (int i = lumpedIndex;i < lumped.Count;i++)
								lumped[i] = double.NaN;
							lumped.TrimExcess();
						}
						finally
						{
							lumped.EndUpdate();
						}
						// This raises this datum's own change event, carrying the full value for
						// the key.
						ValueChanged(e.ChangedKey, full);
					}
					else if (datum == LumpedCompositionDatum) // Passing it down to Full
					{
						// Lumped to full: each lump is split among its children in proportion to
						// ComponentFraction. For example, a lump of 0.3 with child fractions 2 and
						// 1 gives 0.2 and 0.1. If the child fractions sum to zero, every child is
						// set to zero.
						CompositionFraction lumped = (CompositionFraction)e.ChangedValue;
						CompositionFraction full = FullCompositionDatum.GetKeyValue(e.ChangedKey);
						try
						{
							full.BeginUpdate();
							int lumpedIndex = 0;
							double fraction;
							double total = 0;
							foreach (ComponentEntry lump in ComponentList.LumpingList.Components)
							{
								if (lump.IsALump)
								{
									fraction = 0;
									foreach (ComponentEntry cmpnd in lump.ChildComponents)
									{
										fraction += cmpnd.ComponentFraction;
									}
									foreach (ComponentEntry cmpnd in lump.ChildComponents)
									{
										if (fraction > 0)
											full[cmpnd.CompositionIndex - 1] = lumped[lumpedIndex] * cmpnd.ComponentFraction/fraction;
										else
											full[cmpnd.CompositionIndex - 1] = 0;
										total += full[cmpnd.CompositionIndex - 1];
									}
								}
								else
								{
									full[lump.CompositionIndex-1] = lumped[lumpedIndex];
									total += lumped[lumpedIndex];
								}
								lumpedIndex++;
							}
							// The full composition is rescaled so all its entries sum to one. For
							// example, a total of 0.5 doubles every entry. If the total is zero or
							// less, the values are left as written.
							if (total > 0)
							{
								for (lumpedIndex = 0; lumpedIndex < full.Count; lumpedIndex++)
								{
									full[lumpedIndex] /= total;
								}
							}
						}
						finally
						{
							full.EndUpdate();
						}
						ValueChanged(e.ChangedKey, lumped);
					}
				}
				finally
				{
					_inDatumChanged = false;
				}
			}
		}

		// Calculate lumped molecular weight from full composition - molecular weight is dependent on composition mode
		protected object GetDatumValue(Datum datum, object key, object value, bool createNew)
		{
			// Each lump's molecular weight is the mass-weighted harmonic mean sum(w)/sum(w/M). For
			// example, w 0.5 at M 28 and w 0.5 at M 30 give about 28.97. A non-lump entry uses its
			// own molecular weight.
			if (datum == LumpedMolecularWeightDatum)
			{
				CompositionDataCollection data = null;
				if (value != null)
				{
					data = value as CompositionDataCollection;
				}
				// If no collection is passed in, null is returned unless createNew is set.
				if (data == null)
				{
					if (createNew)
					{
						data = new CompositionDataCollection();
					}
					else
					{
						return null;
					}
				}
				try
				{
					data.BeginUpdate();
					data.Clear();
					CompositionFraction composition = FullCompositionDatum.GetKeyList(key);
					int i = 0;
					foreach (ComponentEntry comp in ComponentList.LumpingList.Components)
					{
						if (comp.IsALump)
						{
							double weightedMolarMass = 0.0;
							data.Add(0.0);
							foreach (ComponentEntry childComp in comp.ChildComponents)
							{
								data[i] += composition[childComp.CompositionIndex -1];
								weightedMolarMass += composition[childComp.CompositionIndex -1]/childComp.MolecularWeight;
							}
							if (weightedMolarMass > 0)
								data[i] /= weightedMolarMass;	// need to convert fraction by weight to mole fraction and weighted average
							else
							{
								// When the weighted sum is not positive, the lump's
								// ComponentFraction values are used as the weights instead of the
								// stream composition.
								weightedMolarMass = 0.0;
								foreach (ComponentEntry childComp in comp.ChildComponents)
								{
									data[i] += childComp.ComponentFraction;
									weightedMolarMass += childComp.ComponentFraction/childComp.MolecularWeight;
								}
								data[i] /= weightedMolarMass;
							}
						}
						else
						{
							data.Add(comp.MolecularWeight);
						}
						i++;
					}
					for (int j = i; j < data.Count; j++)
						data[j] = double.NaN;
					data.TrimExcess();
				}
				finally
				{
					data.EndUpdate();
				}
				return data;
			}
			else
			{
				return value;
			}
		}
		#endregion

		#region Public members
		/// <summary>The value</summary>
		public override DatumValues<CompositionFraction> DatumValues
		{
			get
			{
				// Any mode other than Lumped reads the full view.
				CompositionMode mode = Node.FlowsheetModel.CompositionMode;
				switch (mode)
				{
					case CompositionMode.Lumped:
						return LumpedCompositionDatum.DatumValues;
					default:
						return FullCompositionDatum.DatumValues;
				}
			}
		}

		/// <summary>
		/// Adds a new key to the datum.
		/// </summary>
		/// <param name="key">The key to the datum.</param>
		/// <remarks>All of the self-calculating datums need to override this method to ensure that the value of the datum is calculated once the child datums have been created.</remarks>
		public override void AddKey(object key)
		{
			try
			{
				BeginUpdate(key);
				// Change callbacks are suppressed while both views get the key, and the view for
				// the current mode is added second.
				_inDatumChanged = true;
				if (IsLumped)
				{
					FullCompositionDatum.AddKey(key);
					LumpedCompositionDatum.AddKey(key);
				}
				else
				{
					LumpedCompositionDatum.AddKey(key);
					FullCompositionDatum.AddKey(key);
				}
				// The molecular weight key is added after the full composition key, which it is
				// calculated from.
				LumpedMolecularWeightDatum.AddKey(key);
				OnDatumEvent(this, new DatumChangedEventArgs(key, null, DatumEventType.KeyAdded, Behaviour));
				// Listeners see the key added first, then the value from the current mode's view.
				OnDatumEvent(this, new DatumChangedEventArgs(key, this.DatumValues[key], DatumEventType.ValueChanged, Behaviour));
			}
			finally
			{
				_inDatumChanged = false;
				// The flag is cleared before EndUpdate, so events raised by EndUpdate are handled.
				EndUpdate(key, this.DatumValues[key]);
			}
		}

		/// <summary>
		/// Delete the given key.
		/// </summary>
		/// <param name="key">The key</param>
		public override void DeleteKey(object key)
		{
			FullCompositionDatum.DeleteKey(key);
			LumpedCompositionDatum.DeleteKey(key);
			LumpedMolecularWeightDatum.DeleteKey(key);
			OnDatumEvent(this, new DatumChangedEventArgs(key, null, DatumEventType.KeyRemoved, Behaviour));
		}

		/// <summary>
		/// When accessing the indexer for keys that don't currently exist, a new value is needed. This allows for inherited classes to return different defaults.
		/// </summary>
		/// <returns>The default T used when creating new keys.</returns>
		protected override CompositionFraction GetNew()
		{
			// Values always live in the child datums, so this datum has no default of its own.
			throw new InvalidOperationException("GetNew");
		}
		#endregion

		#region Properties
		/// <summary>Full composition</summary>
		public CompositionFractionListDatum FullCompositionDatum
		{
			get
			{
				// The datum is created on first use. Assigning it through the property hooks up
				// the change handler.
				if (_fullCompositionDatum == null)
				{
					FullCompositionDatum = new CompositionFractionListDatum(
						Id + "Full",
						"Full composition",
						"Full 128-component composition",
						Behaviour,
						Node,
						Common.Units.FractionPercent,
						UserEditable,
						MultiValue,
						false,
						null);
				}
				return _fullCompositionDatum;
			}
			set
			{
				if (_fullCompositionDatum != value)
				{
					// The replaced datum is unhooked so it no longer drives conversions. One
					// handler instance is shared by both views.
					if (_fullCompositionDatum != null && _datumChangedHandler != null)
						_fullCompositionDatum.DatumChangedCallback -= _datumChangedHandler;
					_fullCompositionDatum = value;
					if (_fullCompositionDatum != null)
					{
						if (_datumChangedHandler == null)
							_datumChangedHandler = new DatumChangedHandler(_Datum_ValueChangedCallback);
						_fullCompositionDatum.DatumChangedCallback += _datumChangedHandler;
					}
				}
			}
		}

		/// <summary>Lumped composition
		/// </summary>
		public CompositionFractionListDatum LumpedCompositionDatum
		{
			get
			{
				if (_lumpedCompositionDatum == null)
				{
					LumpedCompositionDatum = new CompositionFractionListDatum(
						Id + "Lumped",
						"Lumped composition",
						"Lumped composition",
						Behaviour,
						Node,
						Common.Units.FractionPercent,
						UserEditable,
						MultiValue,
						true,
						null);
				}
				return _lumpedCompositionDatum;
			}
			set
			{
				if (_lumpedCompositionDatum != value)
				{
					if (_lumpedCompositionDatum != null && _datumChangedHandler != null)
						_lumpedCompositionDatum.DatumChangedCallback -= _datumChangedHandler;
					_lumpedCompositionDatum = value;
					if (_lumpedCompositionDatum != null)
					{
						if (_datumChangedHandler == null)
							_datumChangedHandler = new DatumChangedHandler(_Datum_ValueChangedCallback);
						_lumpedCompositionDatum.DatumChangedCallback += _datumChangedHandler;
					}
				}
			}
		}
		
		/// <summary>Lumped molecular weight</summary>
		public CompositionListDatum LumpedMolecularWeightDatum
		{
			get
			{
				if (_lumpedMolWtDatum == null)
				{
					// Always lumped - not dependent on composition mode
					// But we have to hook this up to the full composition
					_lumpedMolWtDatum = new CompositionListDatum(
						Id+"MolWt",
						Properties.Resources.MolWt,
						Properties.Resources.LumpedMolecularWeight,
						Behaviour,
						Node,
						Common.Units.MolecularWeight,
						false,
						MultiValue,
						true,
						null);
					// We make this a self calculating datum - it is calculated simply from the full composition each time (cheap calcultation)
					_lumpedMolWtDatum.OnGetDatumValueCallback = new GetDatumValue(GetDatumValue);
				}
				return _lumpedMolWtDatum;
			}
		}

		/// <summary> Is the equipment lumped
		/// </summary>
		public override bool IsLumped
		{
			get { return Node.FlowsheetModel.CompositionMode == CompositionMode.Lumped; }
		}

		/// <summary> If true, the user can edit the values in the list
		/// </summary>
		public override bool UserEditable
		{
			get
			{
				return base.UserEditable;
			}
			set
			{
				// This uses the properties, so the child datums are created on first use if needed.
				bool userEditable = FullCompositionDatum.UserEditable = LumpedCompositionDatum.UserEditable = value;
				base.UserEditable = userEditable;
			}
		}

		/// <summary>
		/// Gets (or calculates and creates if not present) an item containing just an individual element
		/// of the composition i.e. a double scalar.
		/// </summary>
		/// <param name="index">Index of the item required [0,Count-1]</param>
		/// <returns>The datum for this item</returns>
		public DoubleScalarDatum GetItemDatum(int index)
		{
			if (index < 0 || index >= Count)
				throw new ArgumentOutOfRangeException("index");
			ComponentList componentList;
			// The component list, and so the meaning of index, depends on the composition mode at
			// the time of the call.
			if (IsLumped)
				componentList = ComponentList.LumpingList;
			else
				componentList = ComponentList.SpyroList;
			string item = componentList.Components[index].Component;
			string description = componentList.Components[index].Description;
			// Create new data (don't worry about exceptions getting thrown here - this should be all fine).
			return new DoubleScalarDatum(
				String.Format(CultureInfo.InvariantCulture, "{0}Item{1}", Id, index),
				item,
				description,
				DatumBehaviour.Intermediate,
				Node,
				Units,
				false,
				true,
				0.0)
			{
				Tag = index,
				OnGetDatumValueCallback = new GetDatumValue(GetItemDatumValue)
			};
		}

		/// <summary>
		/// Returns the value of the item if the datum is a double scalar and the tag is an integer index [0,Count-1]
		/// </summary>
		/// <param name="datum">The datum that needs to be calculated</param>
		/// <param name="key">Key to get the value for</param>
		/// <param name="value">Existing value</param>
		/// <param name="createNew">Whether to create a new instance of the value</param>
		/// <returns>a double containing the value of the datum</returns>
		private object GetItemDatumValue(Datum datum, object key, object value, bool createNew)
		{
			// NaN is returned unless the datum is a scalar whose Tag is an int index.
			DoubleScalarDatum scalarDatum = datum as DoubleScalarDatum;
			if (scalarDatum != null && scalarDatum.Tag is int)
			{
				return this.GetKeyValue(key)[(int)scalarDatum.Tag];
			}
			return double.NaN;
		}
		#endregion

		#region Private data
		private CompositionFractionListDatum _fullCompositionDatum;
		private CompositionFractionListDatum _lumpedCompositionDatum;
		private CompositionListDatum _lumpedMolWtDatum;
		private bool _inDatumChanged = false;
		private DatumChangedHandler _datumChangedHandler;
		#endregion
	}
}
