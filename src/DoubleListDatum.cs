/*
 * Stores one list of doubles per flowsheet key, such as component compositions or mass flows, and
 * keeps each key's list wired to this datum. When a list is stored through SetKeyValue, this datum
 * subscribes to the list's DataListChanged event so that edits inside the list are reported as a
 * value change for the key that owns it. Index-based accessors work on the current key's list and
 * convert to or from display or Orion units on the way. XML persistence writes one element per
 * key, with one attribute per nonzero component value. The two concrete classes differ only in
 * collection type and in how a fresh list is built, zero-filled to the lumping component count
 * when lumped.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Base for list-valued datums whose per-key value is a collection that can be used as
    /// IList&lt;double&gt;. Most list operations go through the `as IList&lt;double&gt;` cast, so a
    /// value of any other shape reads as null there.
    /// </summary>
    public abstract class DoubleListDatum<T> : ParameterDatum<T>
    {
        protected abstract override T GetNew();
        private EventHandler<DataListChangedEventArgs> _dataListChanged;

        protected DoubleListDatum(string id, string name, string description, DatumBehaviour behaviour, 
            EquipmentNodeBase node, object units, bool userEditable, bool multiValue, T defaultValue)
            : base(id, name, description, DatumType.Double | DatumType.List, behaviour, node,
                units, userEditable, multiValue, defaultValue)
        {}
        /// <summary>
        /// Resets each entry of the key's list to 0 in place, so the list keeps its length and
        /// identity. A key with no stored value, or a value that is not an IList&lt;double&gt;, is
        /// left alone.
        /// </summary>
        public override void Clear(object key){
            if (DatumValues.ContainsKey(key)){
                IList<double> doubleList = GetKeyValue(key) as IList<double>;
                if (doubleList != null)
                {
                    CompositionDataCollection unitsList = doubleList as CompositionDataCollection;
                    
                    if (unitsList != null)
                    {
                        // The writes are bracketed by BeginUpdate/EndUpdate only when the list is
                        // a CompositionDataCollection. EndUpdate sits in finally so the collection
                        // is not left mid-update if a write throws.
                        unitsList.BeginUpdate();
                    }

                    try {
                        for (int i = 0; i < doubleList.Count; ++i)
                        {
                            doubleList[i] = 0d;
                        }
                    }
                    finally{
                        if (unitsList != null)
                        {
                            unitsList.EndUpdate();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the value for a key and moves the change subscription from the old list to the
        /// one now held.
        /// </summary>
        public override void SetKeyValue(object key, T value, bool addNew)
        {
            T oldValue = default(T);
            CompositionDataCollection currentCollection;

            if (DatumValues.ContainsKey(key))
            {
                oldValue = DatumValues[key];
                currentCollection = oldValue as CompositionDataCollection;
                // The handler is removed from the outgoing list so that later edits to that list
                // no longer raise changes against this datum.
                if (oldValue != null && currentCollection != null && _dataListChanged != null)
                {
                    currentCollection.DataListChanged -= _dataListChanged;
                }

            }

            base.SetKeyValue(key, value, addNew);

            // Hooks the list now held for the key: the new one, or the old one, unhooked above, that
            // an equal new list left in place.
            currentCollection = (DatumValues.ContainsKey(key) ? DatumValues[key] : default(T)) as CompositionDataCollection;
            if (currentCollection != null)
            {
                // One delegate instance is created on first use and reused. Removing it in the -=
                // above therefore removes exactly the same instance that was added here.
                if (_dataListChanged == null){
                    _dataListChanged += new EventHandler<DataListChangedEventArgs>(ParameterDatum_DataListChanged);
                }
                currentCollection.DataListChanged += _dataListChanged;
            }
        }

        /// <summary>
        /// Maps the list that raised the event back to the key holding it, then reports a value
        /// change for that key.
        /// </summary>
        private void ParameterDatum_DataListChanged(object sender, DataListChangedEventArgs e) {
            object key = GetKeyOfValue((T)sender);
            ValueChanged(key, (T)sender);
        }

        /// <summary>
        /// Null when the current value is not an IList&lt;double&gt;. Count and the index accessors
        /// below then fail on the null.
        /// </summary>
        private IList<double> CurrentDoubleList
        {
            get { return CurrentValue as IList<double>; }
        }

        public T CurrentList
        {
            get { return CurrentValue; }
            set { CurrentValue = value; }
        }

        public T GetKeyList(object key)
        {
            return GetKeyValue(key);
        }

        /// <summary>
        /// Length of the current key's list only, not of any other key's list.
        /// </summary>
        public int Count
        {
            get { return CurrentDoubleList.Count; }
        }

        public double GetValue(int index)
        {
            if (index < 0 || index >= this.Count)
            {
                throw new ArgumentOutOfRangeException(Resources.IndexOutOfRange);
            }
            return CurrentDoubleList[index];
        }

        /// <summary>
        /// A change is reported only when the new value differs from the stored one by exact
        /// comparison, so writing an identical value raises nothing.
        /// </summary>
        public void SetValue(int index, double value)
        {
            if (index < 0 || index >= this.Count)
            {
                throw new ArgumentOutOfRangeException(Resources.IndexOutOfRange);
            }
            if (CurrentDoubleList[index] != value)
            {
                CurrentDoubleList[index] = value;
                ValueChanged(CurrentKey, CurrentList);
            }
        }

        /// <summary>
        /// Appends to the current key's list and always reports a change.
        /// </summary>
        public void AddValue(double value)
        {
            CurrentDoubleList.Add(value);
            ValueChanged(CurrentKey, CurrentList);
        }

        /// <summary>
        /// An index equal to Count is rejected, so a value can only be inserted before an existing
        /// entry. Appending goes through AddValue.
        /// </summary>
        public void InsertValue(int index, double value)
        {
            if (index < 0 || index >= this.Count)
            {
                throw new ArgumentOutOfRangeException(Resources.IndexOutOfRange);
            }
            CurrentDoubleList.Insert(index, value);
            ValueChanged(CurrentKey, CurrentList);
        }

        #region Unitted access

        /// <summary>
        /// Reads the stored internal value and converts it outward. A null converter means the
        /// stored value is returned unchanged.
        /// </summary>
        private double GetUnittedValue(int index, UnitConverter units)
        {
            if (units == null)
            {
                return GetValue(index);
            }
            
            return units.External(GetValue(index));
        }

        /// <summary>
        /// Converts the caller's value to internal units before storing it. A null converter stores
        /// the value as given.
        /// </summary>
        private void SetUnittedValue(int index, double unittedValue, UnitConverter units)
        {
            if (units == null)
            {
                SetValue(index, unittedValue);
                return;
            }
            SetValue(index, units.Internal(unittedValue));
        }

        /// <summary>
        /// The Display and Orion variants differ only in which converter they pass. Each is
        /// null-tolerant through the helper.
        /// </summary>
        public double GetDisplayValue(int index)
        {
            return GetUnittedValue(index, this.DisplayUnits);
        }

        public double GetOrionValue(int index)
        {
            return GetUnittedValue(index, this.OrionUnits);
        }

        public void SetDisplayValue(int index, double displayValue)
        {
            SetUnittedValue(index, displayValue, this.DisplayUnits);
        }

        public void SetOrionValue(int index, double orionValue)
        {
            SetUnittedValue(index, orionValue, this.OrionUnits);
        }

        /// <summary>
        /// The add and insert helpers follow the same null-converter rule as SetUnittedValue and
        /// end in the unit-free methods, so change notification still happens.
        /// </summary>
        private void AddUnittedValue(double unittedValue, UnitConverter units)
        {
            if (units == null)
            {
                AddValue(unittedValue);
                return;
            }
            AddValue(units.Internal(unittedValue));
        }

        public void AddDisplayValue(double displayValue)
        {
            AddUnittedValue(displayValue, this.DisplayUnits);
        }

        public void AddOrionValue(double orionValue)
        {
            AddUnittedValue(orionValue, this.OrionUnits);
        }

        private void InsertUnittedValue(int index, double unittedValue, UnitConverter units)
        {
            if (units == null)
            {
                InsertValue(index, unittedValue);
                return;
            }
            InsertValue(index, units.Internal(unittedValue));
        }

        public void InsertDisplayValue(int index, double displayValue)
        {
            InsertUnittedValue(index, displayValue, this.DisplayUnits);
        }

        public void InsertOrionValue(int index, double orionValue)
        {
            InsertUnittedValue(index, orionValue, this.OrionUnits);
        }

        #endregion

        /// <summary>
        /// Writes one child element per key that has a ReadWriteKey, named by that key. Each
        /// element carries one attribute per component.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(this.DatumId);

            KeyCollection keys = this.Node.FlowsheetModel.Keys;
            for (int i = 0; i < keys.Count; i++)
            {
                KeyBase key = keys[i] as KeyBase;

                if (key != null && !string.IsNullOrEmpty(key.ReadWriteKey))
                {
                    writer.WriteStartElement(key.ReadWriteKey);

                    IList<double> keyValues = this.DatumValues[key] as IList<double>;
                    // The loop stops at the shorter of the component list and the stored list.
                    // Zero entries are skipped, so a list [0, 0.5] writes only the second
                    // component's attribute.
                    for (int j = 0; j < CompositionDataCollection.Components.Count && j < keyValues.Count; j++)
                    {
                        if (keyValues[j] != 0)
                        {
                            writer.WriteAttributeString(CompositionDataCollection.Components[j].Component, 
                                XmlConvert.ToString(keyValues[j]));
                        }
                    }

                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Accepts either a navigator already on this datum's element or its parent. If no element
        /// is found, nothing is read and the stored values stay as they are.
        /// </summary>
        public override void ReadXml(XPathNavigator reader)
        {
            XPathNavigator parentReader = reader.Name == this.DatumId ? reader : reader.SelectSingleNode(this.DatumId);
            if (parentReader == null) { return; }

            KeyCollection keys = this.Node.FlowsheetModel.Keys;
            for (int i = 0; i < keys.Count; i++)
            {
                KeyBase key = keys[i] as KeyBase;

                if (key != null && !string.IsNullOrEmpty(key.ReadWriteKey))
                {
                    try
                    {
                        this.BeginUpdate(key);
                        IList<double> keyValues = this.DatumValues[key] as IList<double>;
                        XPathNavigator parentNav = parentReader.SelectSingleNode(key.ReadWriteKey);
                        // Every component index is written. Any component without an attribute
                        // gets 0, which restores the zeros skipped by WriteXml. The key's list
                        // must therefore hold at least as many entries as there are components.
                        for (int j = 0; j < CompositionDataCollection.Components.Count; ++j)
                        {
                            keyValues[j] = ParameterHelper.XmlAttributeValue(parentNav, CompositionDataCollection.Components[j].Component,
                                CompositionDataCollection.Components[j].ShortName, 0d);
                        }
                    }
                    finally
                    {
                        // Runs in finally, so the change notification and the closing EndUpdate
                        // happen even when reading a component throws.
                        this.ValueChanged(key, this.DatumValues[key]);
                        this.EndUpdate(key, this.DatumValues[key]);
                    }
                }
            }
        }

        /// <summary>
        /// Copies one key's list into another, either by filling the target's own collection or by
        /// making both keys share the source instance.
        /// </summary>
        public override void CopyKeyData(object fromKey, object toKey, bool forceDeepCopy)
        {
            forceDeepCopy = forceDeepCopy
                            // Don't copy the reference from solve key to another key or from an intermediate key
                            || toKey is SolveKey || (Behaviour & DatumBehaviour.Intermediate) == DatumBehaviour.Intermediate
                            // Don't copy the reference except if designKey unit is the same as the others
                            || ((fromKey is ConfigKey) && !ValuesAreEqual(GetKeyValue(Node.FlowsheetModel.DesignKey), GetKeyValue(fromKey)));

            // A deep copy writes into the target's existing collection, so the target keeps its
            // own instance and its event subscription. Otherwise the target key is given the very
            // same list object as the source.
            if (forceDeepCopy)
            {
                (GetKeyValue(fromKey) as CompositionDataCollection).CopyTo(GetKeyValue(toKey) as CompositionDataCollection);
            }
            else
            {
                SetKeyValue(toKey, GetKeyValue(fromKey));
            }
        }

        /// <summary>
        /// Compares every pair of keys element by element within the tolerance; a length mismatch
        /// counts as different. The outer loop stops at stored-count minus 1, so with 3 stored
        /// values it stops after the second key.
        /// </summary>
        public override bool HasIdenticalKeyValues(double tolerance, KeyCollection keys)
        {
            // Fewer than two stored values counts as not identical.
            if (this.DatumValues.Values.Count < 2)
            {
                return false;
            }
            IList<double> keyValues;
            IList<double> checkKeyValues;

            int cnt = 0;

            if (keys == null || keys.Count == 0)
            {
                keys = Node.FlowsheetModel.Keys;
            }

            foreach (object key in keys)
            {
                // With keys A, B, C and three stored values, the pairs checked are (A,B), (A,C)
                // and (B,C). The loop then breaks before C becomes the outer key.
                if (cnt == this.DatumValues.Keys.Count - 1)
                    break;
                int cnt2 = -1;
                foreach (object checkKey in keys)
                {
                    ++cnt2;
                    // Skips the key itself and every key already used as the outer key, so each
                    // unordered pair is compared once.
                    if (cnt2 <= cnt)
                    {
                        continue;
                    }

                    keyValues = GetKeyValue(key) as IList<double>;
                    checkKeyValues = GetKeyValue(checkKey) as IList<double>;
                    if (keyValues.Count != checkKeyValues.Count)
                    {
                        return false;
                    }

                    for (int i = 0; i < keyValues.Count; ++i)
                    {
                        if (Math.Abs(keyValues[i] - checkKeyValues[i]) > tolerance)
                        {
                            return false;
                        }
                    }
                }

                ++cnt;
            }
            return true;
        }

        /// <summary>
        /// Adds state flags derived from the key's list on top of the base state. A missing key
        /// returns at once with the base state.
        /// </summary>
        public override DatumState GetDatumState(object key)
        {
            DatumState state = base.GetDatumState(key);
            if (HasState(state, DatumState.ErrorKeyNotPresent)) { return state; }

            if (!IsKnown(key))
            {
                return Datum.CombineStates(state, DatumState.Unknown);
            }

            // Every entry is checked: NaN and out-of-range entries add error states and the loop
            // goes on. Warning entries add warning states and the loop goes on too.
            foreach (double keyValue in GetKeyValue(key) as IList<double>)
            {
                if (double.IsNaN(keyValue))
                {
                    state = Datum.CombineStates(state, DatumState.Unknown | DatumState.Error);
                }
                else if (keyValue < GetMinErrorValue(key, true))
                {
                    state = Datum.CombineStates(state, DatumState.Low | DatumState.Error);
                }
                else if (keyValue > GetMaxErrorValue(key, true))
                {
                    state = Datum.CombineStates(state, DatumState.High | DatumState.Error);
                }
                else
                {
                    if (keyValue < GetMinWarningValue(key, true))
                    {
                        state = Datum.CombineStates(state, DatumState.Low | DatumState.Warning);
                    }
                    else if (keyValue > GetMaxWarningValue(key, true))
                    {
                        state = Datum.CombineStates(state, DatumState.High | DatumState.Warning);
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// A key also counts as unknown when its stored list is null.
        /// </summary>
        public override bool IsKnown(object key)
        {
            return base.IsKnown(key) && GetKeyValue(key) != null;
        }
    }

    /// <summary>
    /// Composition-valued list datum. It can be lumped, with one slot per component of the lumping
    /// list.
    /// </summary>
    public class CompositionListDatum : DoubleListDatum<CompositionDataCollection>
    {
        private readonly bool _isLumped;

        public override bool IsLumped
        {
            get { return _isLumped; }
        }

        public CompositionListDatum(string id, string name, string description,
            DatumBehaviour behaviour, EquipmentNodeBase node, UnitSet units,
            bool userEditable, bool multiValue, bool isLumped, CompositionDataCollection defaultValue)
            : base(id, name, description, behaviour, node, units, userEditable, multiValue, defaultValue)
        {
            _isLumped = isLumped;
            // For a lumped datum, every flowsheet key is given its own zero-filled list at
            // construction, replacing whatever the base stored.
            if (_isLumped)
            {
                foreach (object key in FlowsheetModel.Keys)
                {
                    SetKeyValue(key, GetLumpedNew());
                }
            }
        }

        /// <summary>
        /// Builds a list of zeros, one per lumping component. TrimExcess drops the extra capacity.
        /// </summary>
        private static CompositionDataCollection GetLumpedNew()
        {
            CompositionDataCollection defaultValue = new CompositionDataCollection();
            defaultValue.Clear();
            for (int i = 0; i < ComponentList.LumpingList.Components.Count; ++i)
            {
                defaultValue.Add(0d);
            }
            defaultValue.TrimExcess();
            return defaultValue;
        }

        /// <summary>
        /// Precedence: a clone of DefaultValue when there is one, even for a lumped datum;
        /// otherwise the zero-filled lumped list; otherwise an empty collection.
        /// </summary>
        protected override CompositionDataCollection GetNew()
        {
            if (this.DefaultValue != null)
            {
                return DefaultValue.CloneList();
            }
            if (_isLumped)
            {
                return GetLumpedNew();
            }
            return new CompositionDataCollection();
        }
    }

    /// <summary>
    /// Mass-flow list datum, with the same lumping and new-value rules as the composition datum.
    /// </summary>
    public class MassFlowListDatum : DoubleListDatum<MassFlowCollection>
    {
        private readonly bool _isLumped;

        /// <summary>
        /// Builds the datum from a data model entry, deriving its unit set from the entry's type
        /// and Options.
        /// </summary>
        public static MassFlowListDatum Create(BelneLia.Common.Library.DataModel dataModel, string modelId, DatumBehaviour behaviour, 
            EquipmentNodeBase node, bool userEditable, bool multiValue, bool isLumped, MassFlowCollection defaultValue)
        {
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }

            DataModelDatum dmd = dataModel.GetDatum(modelId);

            UnitSet units;
            switch (dmd.Type)
            {
                case DataModelDatumType.Plain:
                    units = null;
                    break;
                case DataModelDatumType.Existing:
                    // Options with no comma name a single unit set by id. Otherwise Options takes
                    // the form "kind,idA,idB": for example "fromExistingProduct,idA,idB" builds
                    // the product of the two unit sets looked up by idA and idB. An unrecognised
                    // kind gives no units.
                    if (dmd.Options.IndexOf(',') < 0)
                    {
                        units = BelneLia.Ethylene.Common.Units.GetUnitSetById(dmd.Options);
                    }
                    else
                    {
                        string[] options = dmd.Options.Split(',');
                        switch (options[0])
                        {
                            case "fromExistingProduct":
                                units = UnitSet.FromExistingProduct
                                    (BelneLia.Ethylene.Common.Units.GetUnitSetById(options[1]), 
                                    BelneLia.Ethylene.Common.Units.GetUnitSetById(options[2]));
                                break;
                            case "fromExistingInverse":
                                units = UnitSet.FromExistingInverse
                                    (BelneLia.Ethylene.Common.Units.GetUnitSetById(options[1]), 
                                    BelneLia.Ethylene.Common.Units.GetUnitSetById(options[2]));
                                break;
                            case "fromExistingInverseSquare":
                                units = UnitSet.FromExistingInverseSquare
                                    (BelneLia.Ethylene.Common.Units.GetUnitSetById(options[1]), 
                                    BelneLia.Ethylene.Common.Units.GetUnitSetById(options[2]));
                                break;
                            default:
                                units = null;
                                break;
                        }
                    }
                    break;
                // Only Plain and Existing entries are accepted; any other type throws.
                default:
                    throw new InvalidOperationException(Resources.IncompatibleDatumType);
            }

            return new MassFlowListDatum(modelId, dmd.Prompt, dmd.Description, behaviour, node, units, 
                userEditable, multiValue, isLumped, defaultValue);
        }

        public override bool IsLumped
        {
            get { return _isLumped; }
        }

        public MassFlowListDatum(string id, string name, string description,
            DatumBehaviour behaviour, EquipmentNodeBase node, UnitSet units,
            bool userEditable, bool multiValue, bool isLumped, MassFlowCollection defaultValue)
            : base(id, name, description, behaviour, node, units, userEditable, multiValue, defaultValue)
        {
            _isLumped = isLumped;
            if (_isLumped)
            {
                foreach (object key in FlowsheetModel.Keys)
                {
                    SetKeyValue(key, GetLumpedNew());
                }
            }
        }

        private static MassFlowCollection GetLumpedNew()
        {
            var defaultValue = new MassFlowCollection();
            defaultValue.Clear();
            for (int i = 0; i < ComponentList.LumpingList.Components.Count; ++i)
            {
                defaultValue.Add(0d);
            }
            defaultValue.TrimExcess();
            return defaultValue;
        }

        /// <summary>
        /// Same precedence as the composition datum's GetNew. The clone is cast back to
        /// MassFlowCollection.
        /// </summary>
        protected override MassFlowCollection GetNew()
        {
            if (this.DefaultValue != null)
            {
                return DefaultValue.CloneList() as MassFlowCollection;
            }
            if (_isLumped)
            {
                return GetLumpedNew();
            }
            return new MassFlowCollection();
        }
    }
}
