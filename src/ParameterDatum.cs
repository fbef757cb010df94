/*
 * Stores one value of type T per flowsheet key, with a marker value, ValueForDefault, that reads
 * back as a per-key default. Reads go through GetKeyValue, which lets an optional callback replace
 * the value, can create a missing key, and swaps the marker for the default. Writes go through
 * SetKeyValue, which raises a value-changed event only when the stored value actually changes. A
 * single-value datum holds one key and refuses others. A multi-value design-time datum also copies
 * a new design value to configuration keys that still held the old one. AddKey seeds a new key,
 * copies the design key's value into it, and adds the key to the linked default and limit datums.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Holds the values of a datum, one per process key.
    /// </summary>
    /// <typeparam name="T">The type of the values.</typeparam>
    public class DatumValues<T> : Dictionary<object, T>
    { }

    /// <summary>
    /// Encapsulates a particular model attribute of a particular type, expressible in different scopes for each unique process key.
    /// </summary>
    /// <typeparam name="T">The base type that this datum expresses (such as Int32 or String).</typeparam>
    public abstract class ParameterDatum<T> : BaseParameterDatum
    {
        #region Fields
        /// <summary>
        /// Created lazily by the DatumValues property; turning MultiValue off resets it to null.
        /// </summary>
        private DatumValues<T> _datumValues;
        private T _defaultValue;
        /// <summary>
        /// The stored value that means "use the default"; it is default(T) until a subclass sets
        /// it.
        /// </summary>
        private T _valueForDefault;
        /// <summary>
        /// When set, this datum supplies the per-key default in place of _defaultValue.
        /// </summary>
        private ParameterDatum<T> _defaultValueDatum;
        #endregion

        #region Construction
        protected ParameterDatum(string id, string name, string description, DatumType datumType, DatumBehaviour behaviour, EquipmentNodeBase node, object units, bool userEditable, bool multiValue, T defaultValue)
            : base(id, name, description, datumType, behaviour, node, units, userEditable, multiValue)
        {
            // This runs after the base constructor has already added keys, so those keys were
            // seeded by GetNew before this default was assigned.
            _defaultValue = defaultValue;
        }
        #endregion

        #region MultiValue Implementation
        /// <summary>
        /// Creates the value given to a newly added key.
        /// </summary>
        protected abstract T GetNew();
        #endregion

        public abstract override void WriteXml(XmlWriter writer);

        public abstract override void ReadXml(XPathNavigator reader);

        public abstract override bool HasIdenticalKeyValues(double tolerance, KeyCollection keys);

        /// <summary>
        /// Gets or sets the datum that supplies the default value per key.
        /// </summary>
        public ParameterDatum<T> DefaultValueDatum
        {
            get { return _defaultValueDatum; }
            set { _defaultValueDatum = value; }
        }

        /// <summary>
        /// A linked default datum takes priority over the fixed default; its own read may in turn
        /// substitute its default.
        /// </summary>
        internal T GetDefaultValue(object key)
        {
            if (_defaultValueDatum != null)
            {
                return _defaultValueDatum.GetKeyValue(key);
            }
            return _defaultValue;
        }

        /// <summary>
        /// Gets or sets the default value, which uses the current key.
        /// </summary>
        public T DefaultValue
        {
            get { return GetDefaultValue(CurrentKey); }
            set { _defaultValue = value; }
        }

        /// <summary>
        /// Returns the fixed default field, not the per-key value from DefaultValueDatum.
        /// </summary>
        public override object GetDefaultAsObject()
        {
            return _defaultValue;
        }

        public override object GetKeyValueAsObject(object key)
        {
            return GetKeyValue(key);
        }

        public override void SetKeyValueAsObject(object key, object value)
        {
            // A null value fails the type test and throws, even when T is a reference or nullable
            // type.
            if (!(value is T))
            {
                throw new ArgumentException(Properties.Resources.InvalidObjectType, "value");
            }
            SetKeyValue(key, (T)value);
        }

        /// <summary>
        /// Gets or sets the stored value that stands for "use the default value".
        /// </summary>
        public T ValueForDefault
        {
            get { return _valueForDefault; }
            set
            {
                // Changing the marker rewrites each stored value equal to the old marker, so
                // defaulted keys stay defaulted. For example, stored zeros become NaN when
                // DoubleScalarDatum sets NaN.
                if (!ValuesAreEqual(_valueForDefault, value))
                {
                    // EndUpdate runs even if the rewrite throws. Through the override below, its
                    // null arguments resolve to the current key and that key's stored value.
                    BeginUpdate(null);
                    try
                    {
                        // The keys are copied to a list first so the dictionary can be written to
                        // inside the loop.
                        foreach (object key in new List<object>(DatumValues.Keys))
                        {
                            if (ValuesAreEqual(_valueForDefault, DatumValues[key]))
                            {
                                DatumValues[key] = value;
                            }
                        }
                        // The field is updated only after the loop, because the loop compares
                        // stored values against the old marker.
                        _valueForDefault = value;
                    }
                    finally
                    {
                        EndUpdate(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the value changed event for the given key.
        /// </summary>
        public void ValueChanged(object changedKey, T newValue)
        {
            OnDatumEvent(this, new DatumChangedEventArgs(changedKey, newValue, DatumEventType.ValueChanged, Behaviour));
        }

        public override void EndUpdate(object key, object newValue)
        {
            // A null key means the current key, and a null value means that key's stored value,
            // which must exist for the dictionary indexer to succeed.
            key = key ?? CurrentKey;
            base.EndUpdate(key, newValue ?? (object)DatumValues[key]);
        }

        public override bool MultiValue
        {
            get { return BaseMultiValue; }
            set
            {
                if (value != BaseMultiValue)
                {
                    // The flag is cleared before deleting keys, so DeleteKey does not refuse the
                    // design key.
                    BaseMultiValue = value;
                    if (!BaseMultiValue)
                    {
                        if (_datumValues != null)
                        {
                            // The keys are copied first because DeleteKey removes entries from
                            // this dictionary.
                            object[] keys = new object[_datumValues.Keys.Count];
                            _datumValues.Keys.CopyTo(keys, 0);
                            foreach (object key in keys)
                            {
                                DeleteKey(key);
                            }
                        }
                        _datumValues = null;
                        // addNew must be true: the new dictionary is empty, and a single-value
                        // SetKeyValue stores a key only when the dictionary is empty and addNew is
                        // set.
                        SetKeyValue(CurrentKey, GetNew(), true);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the values held per key.
        /// </summary>
        public virtual DatumValues<T> DatumValues
        {
            get
            {
                if (_datumValues == null)
                {
                    _datumValues = new DatumValues<T>();
                }
                return _datumValues;
            }
        }

        /// <summary>
        /// Gets or sets the value for the current key.
        /// </summary>
        public T CurrentValue
        {
            // Reads never create the current key.
            get { return GetKeyValue(CurrentKey, false); }
            set { SetKeyValue(CurrentKey, value); }
        }

        public T GetKeyValue(object key)
        {
            return GetKeyValue(key, false);
        }

        public virtual T GetKeyValue(object key, bool createNew)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            T value = default(T);
            DatumValues<T> values = DatumValues;
            if (values.ContainsKey(key))
            {
                value = values[key];
            }

            // The callback receives the stored value, or default(T) when the key is missing, and
            // may replace it. A changed result is written back with the same createNew flag.
            if (OnGetDatumValueCallback != null)
            {
                T oldValue = value;
                value = (T)OnGetDatumValueCallback(this, key, oldValue, createNew);
                if (!ValuesAreEqual(oldValue, value))
                {
                    SetKeyValue(key, value, createNew);
                }
            }

            // Only a key that is still missing is created here, seeded from GetNew; the callback's
            // write-back may already have added it.
            if (!values.ContainsKey(key) && createNew)
            {
                value = GetNew();
                SetKeyValue(key, value, true);
            }

            // The marker is swapped for the key's default, so callers of this method get the
            // marker back only when the default itself equals it. For example, a stored NaN in
            // DoubleScalarDatum reads back as the default.
            if (ValuesAreEqual(_valueForDefault, value))
            {
                value = GetDefaultValue(key);
            }
            return value;
        }

        public void SetKeyValue(object key, T value)
        {
            SetKeyValue(key, value, false);
        }

        public virtual void SetKeyValue(object key, T value, bool addNew)
        {
            DatumValues<T> values = DatumValues;
            // A null key is ignored and nothing is stored.
            if (key == null)
            {
                return;
            }

            // In single-value mode, the first key is stored only when the dictionary is empty and
            // addNew is set. After that, only the existing key can change, and any other key
            // throws. An empty dictionary without addNew stores nothing.
            if (!BaseMultiValue)
            {
                if (values.Keys.Count == 0 && addNew)
                {
                    values.Add(key, value);
                    ValueChanged(key, value);
                    return;
                }

                if (values.ContainsKey(key))
                {
                    if (!ValuesAreEqual(values[key], value))
                    {
                        values[key] = value;
                        ValueChanged(key, value);
                    }
                }
                else if (values.Keys.Count > 0)
                {
                    throw new ArgumentException(Properties.Resources.CannotAddKeyToNonMultivalueDatum);
                }
            }
            else
            {
                // addNew has no effect on keys already present, and a missing key without addNew
                // is not stored.
                addNew = addNew && !values.ContainsKey(key);
                if (addNew || (values.ContainsKey(key) && !ValuesAreEqual(values[key], value)))
                {
                    T oldValue = default(T);
                    if (values.ContainsKey(key))
                    {
                        oldValue = values[key];
                    }
                    values[key] = value;
                    ValueChanged(key, value);

                    // The key must be the same object as the model's DesignKey, since == on object
                    // compares references, and the behaviour must include DesignTime. For example,
                    // a design change from 5 to 7 moves configuration keys holding 5 to 7 and
                    // leaves keys holding 3 alone. When the design key is new, oldValue is
                    // default(T).
                    if (key == FlowsheetModel.DesignKey && (Behaviour & DatumBehaviour.DesignTime) == DatumBehaviour.DesignTime)
                    {
                        ReplicateDefaultValue(oldValue, value);
                    }
                }
            }
        }

        /// <summary>
        /// Copies a new design value to the configuration keys that still held the old one.
        /// </summary>
        protected virtual void ReplicateDefaultValue(T oldValue, T newValue)
        {
            // Writes the dictionary directly rather than through SetKeyValue, so no further
            // replication happens; a value-changed event is still raised for each updated key.
            DatumValues<T> values = DatumValues;
            foreach (object key in Node.FlowsheetModel.Keys)
            {
                if (key is ConfigKey && values.ContainsKey(key) && ValuesAreEqual(values[key], oldValue))
                {
                    values[key] = newValue;
                    ValueChanged(key, newValue);
                }
            }
        }

        /// <summary>
        /// Gets the first key holding the given value.
        /// </summary>
        /// <returns>The key; or NULL if no key holds the value.</returns>
        public object GetKeyOfValue(T value)
        {
            DatumValues<T> values = DatumValues;
            // ContainsValue uses the dictionary's default comparer as a quick pre-check, and the
            // loop then matches with ValuesAreEqual. "First" follows the dictionary's enumeration
            // order.
            if (values.ContainsValue(value))
            {
                foreach (object key in values.Keys)
                {
                    if (ValuesAreEqual(values[key], value))
                    {
                        return key;
                    }
                }
            }
            return null;
        }

        public int KeyCount
        {
            get { return DatumValues.Count; }
        }

        public override void AddKey(object key)
        {
            // A key that is already stored is left unchanged, and linked datums are not touched.
            if (!DatumValues.ContainsKey(key))
            {
                try
                {
                    // The new key gets GetNew's value. For any key other than the design key, the
                    // design key's stored value is then copied over it when that value exists,
                    // including a stored marker.
                    T value = GetNew();
                    BeginUpdate(key);
                    base.AddKey(key);
                    SetKeyValue(key, value, true);
                    if (key != FlowsheetModel.DesignKey && DatumValues.ContainsKey(FlowsheetModel.DesignKey))
                    {
                        CopyKeyData(FlowsheetModel.DesignKey, key, false);
                    }
                }
                finally
                {
                    // EndUpdate reports the key's stored value whether or not the body completed.
                    EndUpdate(key, DatumValues[key]);
                }

                // The linked default and limit datums get the same key, so their per-key lookups
                // can find it; each skips keys it already holds.
                if (_defaultValueDatum != null)
                {
                    _defaultValueDatum.AddKey(key);
                }
                if (MinErrorDatum != null)
                {
                    MinErrorDatum.AddKey(key);
                }
                if (MaxErrorDatum != null)
                {
                    MaxErrorDatum.AddKey(key);
                }
                if (MinWarningDatum != null)
                {
                    MinWarningDatum.AddKey(key);
                }
                if (MaxWarningDatum != null)
                {
                    MaxWarningDatum.AddKey(key);
                }
            }
        }

        public override void DeleteKey(object key)
        {
            // In multi-value mode, any DesignKey instance is refused. Once MultiValue has been
            // turned off, the design key can be removed.
            if (BaseMultiValue && key is DesignKey)
            {
                throw new InvalidOperationException(Properties.Resources.CannotRemoveRootKey);
            }

            if (DatumValues.ContainsKey(key))
            {
                DatumValues.Remove(key);
                base.DeleteKey(key);
            }
        }

        /// <summary>
        /// Equals is tried in both directions, and two nulls count as equal. For double, Equals
        /// treats NaN as equal to NaN, which the NaN marker in DoubleScalarDatum depends on.
        /// </summary>
        protected virtual bool ValuesAreEqual(T value1, T value2)
        {
            if (value1 != null && value1.Equals(value2))
            {
                return true;
            }
            if (value2 != null && value2.Equals(value1))
            {
                return true;
            }
            return value1 == null && value2 == null;
        }

        public override void Clear(object key)
        {
            // Only keys already present are reset, to GetNew's value, which is the marker for
            // DoubleScalarDatum.
            if (DatumValues.ContainsKey(key))
            {
                SetKeyValue(key, GetNew());
            }
        }

        public override DatumState GetDatumState(object key)
        {
            DatumState state = base.GetDatumState(key);

            // A missing key is flagged as Error plus ErrorKeyNotPresent; DoubleScalarDatum tests
            // for this flag to skip its range checks.
            if (!DatumValues.ContainsKey(key))
            {
                return CombineStates(state, DatumState.Error | DatumState.ErrorKeyNotPresent);
            }

            // A value still equal to the marker adds the Default state.
            if (ValuesAreEqual(_valueForDefault, DatumValues[key]))
            {
                return CombineStates(state, DatumState.Default);
            }
            return state;
        }

        public override void CopyKeyData(object fromKey, object toKey, bool forceDeepCopy)
        {
            // The raw stored value is copied, marker included, so a defaulted source leaves the
            // target defaulted. Because addNew is false, a multi-value datum stores nothing when
            // toKey is not already present.
            SetKeyValue(toKey, DatumValues[fromKey]);
        }
    }
}
