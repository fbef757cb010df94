using System;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// A parameter that is an integer.
    /// </summary>
    public class IntegerScalarDatum : ParameterDatum<int>
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public IntegerScalarDatum(string id, string name, string description, DatumBehaviour behaviour, EquipmentNodeBase node, bool userEditable, bool multiValue, int defaultValue)
            : base(id, name, description, DatumType.Integer | DatumType.Scalar, behaviour, node, null, userEditable, multiValue, defaultValue)
		{}
        #endregion
        #region MultiValue Implementation

        /// <summary>
        /// New keys take the default value at the time they are added, not a marker, because the
        /// default marker here is the int default of zero.
        /// </summary>
        protected override int GetNew()
        {
            return DefaultValue;
        }
        #endregion

        #region IExternalizeable Members
        /// <summary>
        /// Writes the <see cref="IntegerScalarDatum"/> to a DOM <see cref="XmlWriter"/>.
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

            writer.WriteStartElement(DatumId);

            KeyCollection keys = Node.FlowsheetModel.Keys;
            for (int i = 0; i < keys.Count; i++)
            {
                KeyBase key = keys[i] as KeyBase;
                if (key != null && !string.IsNullOrEmpty(key.ReadWriteKey))
                {
                    // Throws if this datum holds no value for a saved key.
                    writer.WriteAttributeString(key.ReadWriteKey, XmlConvert.ToString(DatumValues[key]));
                }
            }
            writer.WriteEndElement();
        }
        /// <summary>
        /// Reads the <see cref="IntegerScalarDatum"/> from a DOM <see cref="XPathNavigator"/>.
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

            // This reads even when the datum is single-value.
            XPathNavigator datumNavigator = (reader.Name == DatumId) ? reader : reader.SelectSingleNode(DatumId);
                KeyCollection keys = Node.FlowsheetModel.Keys;
                for (int i = 0; i < keys.Count; i++)
                {
                    KeyBase key = keys[i] as KeyBase;
                    if (key != null && !string.IsNullOrEmpty(key.ReadWriteKey))
                    {
                        // Values are read as double and cast to int, so fractions are truncated
                        // toward zero, for example 2.9 becomes 2.
                        SetKeyValue(key, (int)ParameterHelper.XmlAttributeValue(datumNavigator, key.ReadWriteKey, (double)DefaultValue), true);
                    }
                }
        }

		#endregion

		#region IEditable Members

		/// <summary>
		/// Gets the keyed value of the datum as an editable string.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>The value of the datum for the given key.</returns>
		public override string GetFormattedEditText(object key)
		{
			int value = GetKeyValue(key);
			return string.Format(CultureInfo.CurrentCulture, "{0}", value);
		}

		#endregion

        #region Datum Implementation
		/// <summary>
		/// Tolerance is ignored; integer values must match exactly.
		/// </summary>
		public override bool HasIdenticalKeyValues(double tolerance, KeyCollection keys)
        {
			if (this.DatumValues.Values.Count < 2)
            {
                return false;
            }
            int currentValue;
            int firstValue = 0;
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
                    if (Math.Abs(currentValue - firstValue) > 0)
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

            if (HasState(state, DatumState.ErrorKeyNotPresent))
            {
                return state;
            }

            int value = GetKeyValue(key);

            // Limits are compared without tolerance and only through the current-key properties,
            // so the key passed in does not pick a per-key limit.
            if (value < MinErrorValue)
            {
                return CombineStates(state, DatumState.Low | DatumState.Error);
            }
            if (value > MaxErrorValue)
            {
                return CombineStates(state, DatumState.High | DatumState.Error);
            }
            if (value < MinWarningValue)
            {
                return CombineStates(state, DatumState.Low | DatumState.Warning);
            }
            if (value > MaxWarningValue)
            {
                return CombineStates(state, DatumState.High | DatumState.Warning);
            }
            return state;
        }

        #endregion

    }
}
