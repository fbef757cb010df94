/*
 * Holds per-key parameter values for a flowsheet node and adds units, editability, a behaviour
 * flag and error and warning limits on top of Datum. The constructor registers either every key of
 * the node's flowsheet model or only the current key, through the AddKey override of a subclass.
 * Each limit comes from a linked DoubleScalarDatum when that datum knows a value for the key, and
 * otherwise from a fixed double. The protected overloads can widen a limit by a small relative
 * tolerance before a check. Units are either a fixed UnitSet or a UnitSetDatum resolved per key,
 * and CurrentKey always reads the flowsheet model's current key.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
	/// Represents a base implementation of a datum encapsulated in the solution model.
	/// </summary>
	public abstract class BaseParameterDatum : Datum
    {
        #region Fields
        /// <summary>
        /// Holds a UnitSet, a UnitSetDatum or null; the Units setter rejects any other type.
        /// </summary>
        private object _units;

        private bool _userEditable;
        private bool _multiValue = true;

        /// <summary>
        /// ParameterDatum.GetKeyValue invokes this callback so outside code can replace a value as
        /// it is read; a changed result is written back to the key.
        /// </summary>
        private GetDatumValue _onGetDatumValueCallback;

		private DatumBehaviour _behaviour;

        /// <summary>
        /// Fixed limits, used when the matching limit datum is absent or has no known value for a
        /// key; the defaults leave the range open.
        /// </summary>
        private double _minErrorValue = double.MinValue;
        private double _maxErrorValue = double.MaxValue;
        private double _minWarningValue = double.MinValue;
        private double _maxWarningValue = double.MaxValue;

        /// <summary>
        /// Optional per-key limit sources; a known value in one of these overrides the matching
        /// fixed limit for that key.
        /// </summary>
        private DoubleScalarDatum _minWarningDatum;
        private DoubleScalarDatum _maxWarningDatum;
        private DoubleScalarDatum _minErrorDatum;
        private DoubleScalarDatum _maxErrorDatum;

		/// <summary>
		/// A relative widening factor: 0.0001 is 0.01 percent of the limit's magnitude.
		/// </summary>
		private static double LimitTolerance { get { return 0.0001; } }
        #endregion

        #region Construction
        /// <summary>
        /// DatumType.Parameter is always added to the given type. Units are assigned through the
        /// property setter, so an invalid units object throws during construction.
        /// </summary>
        protected BaseParameterDatum(string id, string name, string description, DatumType datumType, DatumBehaviour behaviour, EquipmentNodeBase node, object units, bool userEditable, bool multiValue)
            : base(id, name, description, DatumType.Parameter | datumType, node)
        {
			_behaviour = behaviour;
            Units = units;
            _userEditable = userEditable;

            _multiValue = multiValue;

            // A multi-value datum gets a slot for each key the flowsheet model already has; a
            // single-value datum gets only the current key.
            if (_multiValue)
            {
                foreach (object key in node.FlowsheetModel.Keys)
                {
                    // AddKey is overridden and runs here, before the derived constructors' bodies.
                    // Anything those bodies set, such as the default value or ValueForDefault, is
                    // not yet in place when these first values are created.
                    AddKey(key);
                }
            }
            else
            {
                AddKey(CurrentKey);
            }
        }
        #endregion

        public abstract override bool HasIdenticalKeyValues(double tolerance, KeyCollection keys);

        /// <summary>
        /// Resets the value for the given key.
        /// </summary>
        public abstract void Clear(object key);

        /// <summary>
        /// These object-typed accessors let callers read and write values without knowing the
        /// generic value type.
        /// </summary>
        public abstract object GetDefaultAsObject();

        public abstract object GetKeyValueAsObject(object key);

        public abstract void SetKeyValueAsObject(object key, object value);

        public abstract override void WriteXml(XmlWriter writer);

        public abstract override void ReadXml(XPathNavigator reader);

        /// <summary>
        /// Lets subclasses read and set the flag directly, bypassing any override of the virtual
        /// MultiValue property.
        /// </summary>
        protected bool BaseMultiValue
        {
            get { return _multiValue; }
            set { _multiValue = value; }
        }

        public DoubleScalarDatum MinWarningDatum
        {
            get
            {
                return _minWarningDatum;
            }
            set
            {
                // Assigning the same object again does nothing, so existing links are left
                // untouched.
                if (_minWarningDatum != value)
                {
                    // If the max warning datum's lower error link pointed at the old min warning
                    // datum, it is repointed to the new one so the pair stays cross-linked.
                    if (_maxWarningDatum != null && _maxWarningDatum.MinErrorDatum == _minWarningDatum)
                    {
                        _maxWarningDatum.MinErrorDatum = value;
                    }

                    _minWarningDatum = value;

                    // The new datum takes the max warning datum as its upper error limit only if
                    // it has none yet; an existing link is never overwritten.
                    if (_minWarningDatum != null && _minWarningDatum.MaxErrorDatum == null)
                    {
                        _minWarningDatum.MaxErrorDatum = _maxWarningDatum;
                    }
                }
            }
        }

        public DoubleScalarDatum MaxWarningDatum
        {
            get
            {
                return _maxWarningDatum;
            }
            set
            {
                if (_maxWarningDatum != value)
                {
                    // This mirrors MinWarningDatum: the min datum's upper link follows the
                    // replacement, and the new max datum's lower link is filled only when empty.
                    if (_minWarningDatum != null && _minWarningDatum.MaxErrorDatum == _maxWarningDatum)
                    {
                        _minWarningDatum.MaxErrorDatum = value;
                    }
                    
                    _maxWarningDatum = value;

                    if (_maxWarningDatum != null && (_maxWarningDatum.MinErrorDatum == null))
                    {
                        _maxWarningDatum.MinErrorDatum = _minWarningDatum;
                    }
                }
            }
        }

        public DoubleScalarDatum MinErrorDatum
        {
            get
            {
                return _minErrorDatum;
            }
            set
            {
                if (_minErrorDatum != value)
                {
                    // The same cross-linking scheme as the warning pair, applied to the
                    // error-limit datums.
                    if (_maxErrorDatum != null && _maxErrorDatum.MinErrorDatum == _minErrorDatum)
                    {
                        _maxErrorDatum.MinErrorDatum = value;
                    }

                    _minErrorDatum = value;

                    if (_minErrorDatum != null && _minErrorDatum.MaxErrorDatum == null)
                    {
                        _minErrorDatum.MaxErrorDatum = _maxErrorDatum;
                    }
                }
            }
        }

        public DoubleScalarDatum MaxErrorDatum
        {
            get
            {
                return _maxErrorDatum;
            }
            set
            {
                if (_maxErrorDatum != value)
                {
                    // This mirrors MinErrorDatum for the upper error datum.
                    if (_minErrorDatum != null && _minErrorDatum.MaxErrorDatum == _maxErrorDatum)
                    {
                        _minErrorDatum.MaxErrorDatum = value;
                    }
                    
                    _maxErrorDatum = value;

                    if (_maxErrorDatum != null && (_maxErrorDatum.MinErrorDatum == null))
                    {
                        _maxErrorDatum.MinErrorDatum = _minErrorDatum;
                    }
                }
            }
        }
    
        /// <summary>
        /// Gets or sets the way this datum behaves in steady state and other solution conditions.
        /// </summary>
        public DatumBehaviour Behaviour
        {
            get { return _behaviour; }
            set { _behaviour = value; }
        }

        /// <summary>
        /// Widens the lower limit downward by 0.0001 of its magnitude, so a value a hair below the
        /// limit is not flagged. For example, 50 becomes 49.995, -50 becomes -50.005, and 0 stays
        /// 0.
        /// </summary>
        protected double GetMinErrorValue(object key, bool applyTolerance)
        {
            double result = GetMinErrorValue(key);

            if (applyTolerance)
            {
                result -= Math.Abs(result) * LimitTolerance;
            }
            return result;
        }

        /// <summary>
        /// The linked datum's value is used only when that datum reports the key as known. For a
        /// DoubleScalarDatum this also requires the value not to be NaN. Otherwise the fixed limit
        /// is returned.
        /// </summary>
        internal virtual double GetMinErrorValue(object key)
        {
            if (_minErrorDatum != null && _minErrorDatum.IsKnown(key))
            {
                return _minErrorDatum.GetKeyValue(key);
            }

            return _minErrorValue;
        }

        /// <summary>
        /// Widens upward, so 200 becomes 200.02. Widening the default double.MaxValue overflows to
        /// positive infinity, which still leaves the range open.
        /// </summary>
        protected double GetMaxErrorValue(object key, bool applyTolerance)
        {
            double result = GetMaxErrorValue(key);
            if (applyTolerance)
            {
                result += Math.Abs(result) * LimitTolerance;
            }
            return result;
        }

        internal virtual double GetMaxErrorValue(object key)
        {
            if (_maxErrorDatum != null && _maxErrorDatum.IsKnown(key))
            {
                return _maxErrorDatum.GetKeyValue(key);
            }

            return _maxErrorValue;
        }

        /// <summary>
        /// Gets or sets the minimum allowable value for error checking, which uses the current key.
        /// </summary>
        public virtual double MinErrorValue
        {
            // The getter resolves through the linked datum for the current key, but the setter
            // changes only the fixed fallback. A value just set may therefore differ from the
            // value read back when a linked datum is known.
            get { return GetMinErrorValue(CurrentKey); }
            set
            {
                // A minimum above the current fixed maximum drags the maximum up to match. For
                // example, with 0..10, setting the minimum to 15 gives 15..15. Linked datums are
                // not adjusted.
                if (value != _minErrorValue)
                {
                    _minErrorValue = value;
                    if (_maxErrorValue < _minErrorValue)
                    {
                        _maxErrorValue = _minErrorValue;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum allowable value for error checking, which uses the current key.
        /// </summary>
        public virtual double MaxErrorValue
        {
            get { return GetMaxErrorValue(CurrentKey); }
            set
            {
                if (value != _maxErrorValue)
                {
                    _maxErrorValue = value;
                    // A maximum below the current fixed minimum drags the minimum down to match.
                    // For example, with 0..10, setting the maximum to -5 gives -5..-5.
                    if (_maxErrorValue < _minErrorValue)
                    {
                        _minErrorValue = _maxErrorValue;
                    }
                }
            }
        }

        protected double GetMinWarningValue(object key, bool applyTolerance)
        {
            double result = GetMinWarningValue(key);

            if (applyTolerance)
            {
                result -= Math.Abs(result) * LimitTolerance;
            }
            return result;
        }

        internal virtual double GetMinWarningValue(object key)
        {
            if (_minWarningDatum != null && _minWarningDatum.IsKnown(key))
            {
                return _minWarningDatum.GetKeyValue(key);
            }

            return _minWarningValue;
        }

        protected double GetMaxWarningValue(object key, bool applyTolerance)
        {
            double result = GetMaxWarningValue(key);
            if (applyTolerance)
            {
                result += Math.Abs(result) * LimitTolerance;
            }
            return result;
        }

        internal virtual double GetMaxWarningValue(object key)
        {
            if (_maxWarningDatum != null && _maxWarningDatum.IsKnown(key))
            {
                return _maxWarningDatum.GetKeyValue(key);
            }

            return _maxWarningValue;
        }

        /// <summary>
        /// Gets or sets the minimum allowable value for warning checking, which uses the current key.
        /// </summary>
        public virtual double MinWarningValue
        {
            // The same split as the error values: reads resolve per key through the linked datum,
            // and writes change only the fixed fallback.
            get { return GetMinWarningValue(CurrentKey); }
            set
            {
                // Keeps the fixed warning minimum no greater than the fixed warning maximum by
                // raising the maximum when needed.
                if (value != _minWarningValue)
                {
                    _minWarningValue = value;
                    if (_maxWarningValue < _minWarningValue)
                    {
                        _maxWarningValue = _minWarningValue;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum allowable value for warning checking, which uses the current key.
        /// </summary>
        public virtual double MaxWarningValue
        {
            get { return GetMaxWarningValue(CurrentKey); }
            set
            {
                // Keeps the fixed warning maximum no smaller than the fixed warning minimum by
                // lowering the minimum when needed.
                if (value != _maxWarningValue)
                {
                    _maxWarningValue = value;
                    if (_maxWarningValue < _minWarningValue)
                    {
                        _minWarningValue = _maxWarningValue;
                    }
                }
            }
        }

        public virtual bool IsLumped
        {
            // Always false at this level.
            get { return false; }
        }

        /// <summary>
        /// Gets or sets the callback to invoke on a get.
        /// </summary>
        public GetDatumValue OnGetDatumValueCallback
        {
            get { return _onGetDatumValueCallback; }
            set { _onGetDatumValueCallback = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this
        /// <see cref="ParameterDatum&lt;T&gt;"/> is editable.
        /// </summary>
        /// <value><c>True</c> if editable; otherwise, <c>False</c>.</value>
        public virtual bool UserEditable
        {
            get { return _userEditable; }
            set { _userEditable = value; }
        }

        public object CurrentKey
        {
            get { return Node.FlowsheetModel.CurrentKey; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this
        /// <see cref="ParameterDatum&lt;T&gt;"/> is multi value.
        /// </summary>
        /// <value><c>True</c> if multi value; otherwise, <c>False</c>.</value>
        public virtual bool MultiValue
        {
            get { return _multiValue; }
            set { _multiValue = value; }
        }

        /// <summary>
        /// Gets or sets the units as a UnitSet or a UnitSetDatum.
        /// </summary>
        public object Units
        {
            get { return _units; }
            set
            {
                // Null is allowed and means no units; GetKeyUnits then returns null, and the unit
                // converter properties return null too.
                if (value!=null && !(value is UnitSet) && !(value is UnitSetDatum))
                {
                    throw new ArgumentException(Properties.Resources.InvalidUnitObjectType);
                }
                _units = value;
            }
        }

        /// <summary>
        /// Gets the current unit set.
        /// </summary>
        public UnitSet CurrentUnits
        {
            get { return GetKeyUnits(CurrentKey); }
        }

        /// <summary>
        /// Gets the unit set appropriate for the provided key.
        /// </summary>
        /// <param name="key">The key to use.</param>
        /// <returns>The unit set; or NULL if none exist.</returns>
        public UnitSet GetKeyUnits(object key)
        {
            if (_units is UnitSet)
            {
                return _units as UnitSet;
            }

            // A UnitSetDatum picks the unit set per key, so different keys can resolve to
            // different units.
            if (_units is UnitSetDatum)
            {
                return (_units as UnitSetDatum).GetKeyValue(key);
            }

            return null;
        }

        /// <summary>
        /// Gets the current unit set as an Orion unit converter.
        /// </summary>
        public UnitConverter OrionUnits
        {
            get
            {
                // Returns null when there are no units; DoubleScalarDatum takes a null converter
                // to mean that no conversion is done.
                if (CurrentUnits != null)
                {
                    return CurrentUnits.Orion;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the current unit set as a display unit converter.
        /// </summary>
        public UnitConverter DisplayUnits
        {
            get
            {
                if (CurrentUnits != null)
                {
                    return CurrentUnits.Display;
                }
                return null;
            }
        }

        /// <summary>
        /// The long form prefixes the owning node's name and a space to the base text.
        /// </summary>
        public virtual string ToString(bool shortName)
        {
            if (shortName)
            {
                return base.ToString();
            }
            else
            {
                return Node.Name + " " + base.ToString();
            }
        }

        /// <summary>
        /// Defaults to the long form, which includes the node name.
        /// </summary>
        public override string ToString()
        {
            return this.ToString(false);
        }
    }
}
