/*
 * Builds double parameters from data model entries, converts between stored internal values and
 * display units, and classes each key's value against error and warning limits. Create reads an
 * entry's type and options to choose a unit set, then applies any limit values the entry carries.
 * NaN is the stored marker for "use the default": the constructor sets it through ValueForDefault,
 * and GetNew returns it for new keys. A key that stores NaN therefore reads back as its default.
 * XML persistence writes one attribute per key that has a read/write name and reads them back the
 * same way.
 */
using System;
using BelneLia.Ethylene.Common;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Common.Library;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// A parameter that is a double precision number.
    /// </summary>
    public class DoubleScalarDatum : ParameterDatum<double>
    {
        #region Construction
        /// <summary>
        /// Options hold either one unit set id or a comma list. In the list, the first item names a
        /// derivation and the next two are unit set ids; for example, "fromExistingInverse,a,b"
        /// builds the inverse unit set from ids a and b. An unrecognised first item leaves the
        /// datum without units.
        /// </summary>
        public static DoubleScalarDatum Create(DataModel dataModel, string modelId, DatumBehaviour behaviour, EquipmentNodeBase node, bool userEditable, bool multiValue)
        {
            DataModelDatum datum = dataModel.GetDatum(modelId);

            UnitSet unitSet;
            // Only Double and DoubleWithUnits entries are accepted; any other type throws
            // InvalidOperationException.
            switch (datum.Type)
            {
                case DataModelDatumType.Double:
                    unitSet = null;
                    break;
                case DataModelDatumType.DoubleWithUnits:
                    if (datum.Options.IndexOf(',') >= 0)
                    {
                        string[] strings = datum.Options.Split(',');
                        switch (strings[0])
                        {
                            case "fromExistingProduct":
                                unitSet = UnitSet.FromExistingProduct(BelneLia.Ethylene.Common.Units.GetUnitSetById(strings[1]), BelneLia.Ethylene.Common.Units.GetUnitSetById(strings[2]));
                                break;
                            case "fromExistingInverse":
                                unitSet = UnitSet.FromExistingInverse(BelneLia.Ethylene.Common.Units.GetUnitSetById(strings[1]), BelneLia.Ethylene.Common.Units.GetUnitSetById(strings[2]));
                                break;
                            case "fromExistingInverseSquare":
                                unitSet = UnitSet.FromExistingInverseSquare(BelneLia.Ethylene.Common.Units.GetUnitSetById(strings[1]), BelneLia.Ethylene.Common.Units.GetUnitSetById(strings[2]));
                                break;
                            default:
                                unitSet = null;
                                break;
                        }
                    }
                    else
                    {
                        unitSet = BelneLia.Ethylene.Common.Units.GetUnitSetById(datum.Options);
                    }
                    break;
                default:
                    throw new InvalidOperationException(Properties.Resources.IncompatibleDatumType);
            }

            // A null default in the entry becomes 0.0.
            DoubleScalarDatum doubleDatum = new DoubleScalarDatum(modelId, datum.Prompt, datum.Description, behaviour, node, unitSet, userEditable, multiValue, (double)(datum.Default ?? default(double)));

            // The limits go through the value setters, so each can drag its partner, and the
            // min-then-max order decides the result. For example, an error minimum of 10 and then
            // an error maximum of 5 ends as 5..5.
            if (datum.ErrorMinimum.HasValue) { doubleDatum.MinErrorValue = (double)datum.ErrorMinimum; }
            if (datum.ErrorMaximum.HasValue) { doubleDatum.MaxErrorValue = (double)datum.ErrorMaximum; }
            if (datum.WarningMinimum.HasValue) { doubleDatum.MinWarningValue = (double)datum.WarningMinimum; }
            if (datum.WarningMaximum.HasValue) { doubleDatum.MaxWarningValue = (double)datum.WarningMaximum; }
            return doubleDatum;
        }

        
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public DoubleScalarDatum(string id, string name, string description, DatumBehaviour behaviour, EquipmentNodeBase node, Object units, bool userEditable, bool multiValue, double defaultValue)
            : base(id, name, description, DatumType.Double | DatumType.Scalar, behaviour, node, units, userEditable, multiValue, defaultValue)
		{
            // Keys created during base construction hold 0.0, which was the marker at that point.
            // The ValueForDefault setter rewrites those stored zeros to NaN.
            ValueForDefault = double.NaN;
        }
        #endregion
        #region MultiValue Implementation

        /// <summary>
        /// New keys start at the marker, so they read back as the default until they are given a
        /// value.
        /// </summary>
        protected override double GetNew()
        {
            return ValueForDefault;
        }
        #endregion
        /// <summary>
        /// Gets or sets the value in the display (user-visible) units.
        /// </summary>
        public double DisplayValue
        {
			get
			{
				// With no display units, the stored value is returned unconverted.
				return GetUnittedValue(DisplayUnits);
			}
			set
			{
				SetUnittedValue(value, DisplayUnits);
			}
		}

        /// <summary>
        /// Gets or sets the value in the Orion (internal) units.
        /// </summary>
        public double OrionValue
        {
			get
			{
                return GetUnittedValue(OrionUnits);
			}
			set
			{
                SetUnittedValue(value, OrionUnits);
			}
		}

        /// <summary>
        /// Converts a internal value to a display value using the appropriate conversions.
        /// </summary>
        /// <param name="units">The UnitConverter to use as a conversion reference.</param>
        /// <returns>The value expressed in the new unit set.</returns>
        private double GetUnittedValue(UnitConverter units)
        {
            // CurrentValue has already had the default substituted, so a defaulted key converts
            // its default.
            if (units==null) return CurrentValue;
            return units.External(CurrentValue);
        }

        /// <summary>
        /// Sets a display value using the read units conversions.
        /// </summary>
        /// <param name="unittedValue">The double precision value to read from.</param>
        /// <param name="units">The UnitConverter to read from.</param>
        private void SetUnittedValue(double unittedValue, UnitConverter units)
        {
            // The marker is stored unconverted so it still matches ValueForDefault.
            // NaN.Equals(NaN) is true, unlike ==, which lets a NaN input count as the marker.
            if (unittedValue.Equals(ValueForDefault) || units == null)
            {
                CurrentValue = unittedValue;
            }
            else
            {
                CurrentValue = units.Internal(unittedValue);
            }
        }

        /// <summary>
        /// Takes a value in internal units and formats it in display units with two decimals and
        /// the unit label. In an en-US culture, 1234.5 formats as 1,234.50 before the label.
        /// </summary>
        public string GetFormattedString(double value)
        {
            if (DisplayUnits != null)
            {
                return string.Format(CultureInfo.CurrentCulture, "{0:N2} {1}", DisplayUnits.External(value), DisplayUnits.ExternalUnit);
            }
            else
            {
                return string.Format(CultureInfo.CurrentCulture, "{0:N2}", value);
            }
        }

        #region IExternalizeable Members
        /// <summary>
        /// Writes the <see cref="DoubleScalarDatum"/> to a DOM <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="writer">A DOM <see cref="XmlWriter"/> to write to.</param>
        public override void WriteXml(XmlWriter writer)
        {
            #region State Checks
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            #endregion

            // Writes one element named by DatumId with an attribute per key. Keys that are not
            // KeyBase or have no ReadWriteKey are skipped. Raw stored values are written, so a NaN
            // marker is written as XmlConvert's NaN text.
            writer.WriteStartElement(DatumId);

            KeyCollection keys = Node.FlowsheetModel.Keys;
            for (int i = 0; i < keys.Count; i++)
            {
                KeyBase key = keys[i] as KeyBase;
                if (key != null && !string.IsNullOrEmpty(key.ReadWriteKey))
                {
                    writer.WriteAttributeString(key.ReadWriteKey, XmlConvert.ToString(DatumValues[key]));
                }
            }
            writer.WriteEndElement();
        }
        /// <summary>
        /// Reads the <see cref="DoubleScalarDatum"/> from a DOM <see cref="XPathNavigator"/>.
        /// </summary>
        /// <param name="reader">A DOM <see cref="XPathNavigator"/> to read from.</param>
        public override void ReadXml(XPathNavigator reader)
        {
            #region State Checks
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            #endregion

            // The navigator may be positioned on the datum's element or on its parent; in the
            // second case, the child with that name is selected.
            XPathNavigator datumNavigator = (reader.Name == DatumId) ? reader : reader.SelectSingleNode(DatumId);

                KeyCollection keys = Node.FlowsheetModel.Keys;
                for (int i = 0; i < keys.Count; i++)
                {
                    KeyBase key = keys[i] as KeyBase;
                    if (key != null && !string.IsNullOrEmpty(key.ReadWriteKey))
                    {
                        // DefaultValue is resolved through the current key, not the key being
                        // read. With addNew true, a multi-value datum adds keys it does not yet
                        // hold, while a single-value datum that already holds another key throws.
                        SetKeyValue(key, ParameterHelper.XmlAttributeValue(datumNavigator, key.ReadWriteKey, DefaultValue), true);
                    }
                }
        }
        #endregion IExternalizeable Members


		#region IEditable Members

		/// <summary>
		/// Gets the keyed value of the datum as an editable string.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>The value of the datum for the given key.</returns>
		public override string GetFormattedEditText(object key)
		{
			// The value, after default substitution, is shown in display units with five
			// significant digits, so 3.14159265 becomes 3.1416.
			double value = GetKeyValue(key);
			if (DisplayUnits != null)
			{
				value = DisplayUnits.External(value);
			}
			return string.Format(CultureInfo.CurrentCulture, "{0:G5}", value);
		}

		#endregion
        #region Datum Implementation
		public override bool HasIdenticalKeyValues(double tolerance, KeyCollection keys)
        {
			// Fewer than two stored values never count as identical. Null or empty keys fall back
			// to all flowsheet keys.
			if (this.DatumValues.Values.Count < 2)
            {
                return false;
            }
            double currentValue;
            double firstValue = double.NaN;
            int index = 0;
            if (keys == null || keys.Count == 0)
            {
                keys = Node.FlowsheetModel.Keys;
            }
            foreach (object key in keys)
            {
                currentValue = GetKeyValue(key);

                if (index == 0)
                {
                    firstValue = currentValue;
                }
                else
                {
                    // Each value is compared only with the first key's value, so 1.0, 1.4 and 0.6
                    // pass with tolerance 0.5 even though 1.4 and 0.6 differ by 0.8. A NaN on
                    // either side makes this test false, so a NaN does not end the loop.
                    if (Math.Abs(currentValue - firstValue) > tolerance)
                    {
                        return false;
                    }

                    if (currentValue < firstValue)
                    {
                        currentValue = firstValue;
                    }
                }

                index++;
            }
            return true;
        }

        /// <summary>
        /// Gets the state of the datum for the given key.
        /// </summary>
        /// <param name="key">The key to check state for.</param>
        /// <returns>The state of the datum.</returns>
        public override DatumState GetDatumState(object key)
        {
            DatumState state = base.GetDatumState(key);

            // A key missing from the stored values stops here with the error state set by
            // ParameterDatum.
            if (HasState(state, DatumState.ErrorKeyNotPresent))
            {
                return state;
            }

            // A value that reads as NaN after default substitution is reported as Warning plus
            // Unknown before any range check.
            if (IsKnown(key) == false)
            {
                return CombineStates(state, DatumState.Warning | DatumState.Unknown);
            }

            double value = GetKeyValue(key);
            // Error limits are checked before warning limits and low before high, each against a
            // widened limit. For example, with a minimum error of 100 and a minimum warning of
            // 120, 99.995 passes the error check (limit 99.99) but is flagged low-warning.
            if (value < GetMinErrorValue(key, true))
            {
                return CombineStates(state, DatumState.Low | DatumState.Error);
            }
            if (value > GetMaxErrorValue(key, true))
            {
                return CombineStates(state, DatumState.High | DatumState.Error);
            }
            if (value < GetMinWarningValue(key,true))
            {
                return CombineStates(state, DatumState.Low | DatumState.Warning);
            }
            if (value > GetMaxWarningValue(key,true))
            {
                return CombineStates(state, DatumState.High | DatumState.Warning);
            }
            return state;
        }

        public override bool IsKnown(object key)
        {
            // Because reads substitute the default, a stored marker counts as known whenever the
            // default is a number.
            return base.IsKnown(key) && !double.IsNaN(GetKeyValue(key));
        }
        #endregion
    }
}
