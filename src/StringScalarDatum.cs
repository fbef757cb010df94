/*
 * Holds a text value per flowsheet key with no numeric bounds: reading or setting the error limits
 * throws. Values are persisted as one XML attribute per key and read back the same way. A key
 * whose attribute is absent gets null, which makes it unknown and flags it as an error in
 * GetDatumState. Equality across keys is tested case-insensitively.
 */
using System;
using System.Xml;

using BelneLia.Common.Library;
using BelneLia.Ethylene.Downstream.Properties;

namespace BelneLia.Ethylene.Downstream
{
    public class StringScalarDatum : ParameterDatum<string>
    {
        /// <summary>
        /// The data model default becomes the datum's default, or string.Empty when the model has
        /// none.
        /// </summary>
        public static StringScalarDatum Create(BelneLia.Common.Library.DataModel dataModel, string modelId, DatumBehaviour behaviour, EquipmentNodeBase node,
            bool userEditable, bool multiValue)
        {
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }

            DataModelDatum dmd = dataModel.GetDatum(modelId);
            return new StringScalarDatum(modelId, dmd.Prompt, dmd.Description, behaviour, node, userEditable, multiValue,
                dmd.Default != null ? (string)dmd.Default : string.Empty);
        }

        public StringScalarDatum(string id, string name, string description, DatumBehaviour behaviour,
            EquipmentNodeBase node, bool userEditable, bool multiValue, string defaultValue)
            : base(id, name, description, DatumType.Double | DatumType.Integer | DatumType.Scalar, behaviour,
                node, null, userEditable, multiValue, defaultValue)
        {

        }

        /// <summary>
        /// String datums have no numeric limits, so both accessors of both error bounds throw.
        /// </summary>
        public override double MaxErrorValue
        {
            get
            {
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.NotApplicableToStringDatums, "MaxErrorValue", "String"));
            }
            set
            {
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.NotApplicableToStringDatums, "MaxErrorValue", "String"));
            }
        }
        public override double MinErrorValue
        {
            get
            {
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.NotApplicableToStringDatums, "MinErrorValue", "String"));
            }
            set
            {
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.NotApplicableToStringDatums, "MinErrorValue", "String"));
            }
        }

        /// <summary>
        /// New key values start at the shared DefaultValue string.
        /// </summary>
        protected override string GetNew()
        {
            return this.DefaultValue;
        }

        public override void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentOutOfRangeException("writer");
            }

            writer.WriteStartElement(this.DatumId);

            KeyCollection keys = this.Node.FlowsheetModel.Keys;
            for (int i = 0; i < keys.Count; i++)
            {
                KeyBase key = keys[i] as KeyBase;

                if (key != null && !string.IsNullOrEmpty(key.ReadWriteKey))
                {
                    writer.WriteAttributeString(key.ReadWriteKey,
                        this.DatumValues[key]);
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Accepts either this datum's element or its parent, and returns quietly if the element is
        /// absent.
        /// </summary>
        public override void ReadXml(System.Xml.XPath.XPathNavigator reader)
        {
            if (reader == null)
            {
                throw new ArgumentOutOfRangeException("reader");
            }

            System.Xml.XPath.XPathNavigator parentReader = reader.Name == this.DatumId ? reader :
                reader.SelectSingleNode(this.DatumId);
            if (parentReader == null) { return; }

            KeyCollection keys = this.Node.FlowsheetModel.Keys;
            for (int i = 0; i < keys.Count; i++)
            {
                KeyBase key = keys[i] as KeyBase;

                if (key != null && !string.IsNullOrEmpty(key.ReadWriteKey))
                {
                    // The clone is moved onto the attribute so that parentReader stays on the
                    // element for the next key.
                    System.Xml.XPath.XPathNavigator attributeReader = parentReader.Clone();
                    // An absent attribute stores null. IsKnown then reports false and
                    // GetDatumState adds Unknown|Error.
                    this.SetKeyValue(key, attributeReader.MoveToAttribute(key.ReadWriteKey, "") ? attributeReader.Value : null, true);
                }
            }
        }
        public override string GetFormattedEditText(object key)
        {
            string v = this.GetKeyValue(key);
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}", v);
        }

        /// <summary>
        /// Compares each key's text with the first key's using an invariant, case-insensitive
        /// comparison, so "Abc" and "ABC" count as identical. Fewer than two stored values returns
        /// false.
        /// </summary>
        public override bool HasIdenticalKeyValues(double tolerance, KeyCollection keys)
        {
            if (DatumValues.Values.Count < 2)
            {
                return false;
            }

            string first = "";
            int cnt = 0;

            if (keys == null || keys.Count == 0)
            {
                keys = Node.FlowsheetModel.Keys;
            }

            foreach (object key in keys)
            {
                if (cnt == 0)
                {
                    first = this.GetKeyValue(key);
                }
                else if (string.Compare(this.GetKeyValue(key), first, ignoreCase: true, culture: System.Globalization.CultureInfo.InvariantCulture) != 0)
                {
                    return false;
                }

                ++cnt;
            }
            return true;
        }

        /// <summary>
        /// A null value is both unknown and an error here.
        /// </summary>
        public override DatumState GetDatumState(object key)
        {
            DatumState state = base.GetDatumState(key);
            if (HasState(state, DatumState.ErrorKeyNotPresent)) { return state; }

            if (!IsKnown(key))
            {
                return Datum.CombineStates(state, DatumState.Unknown | DatumState.Error);
            }

            return state;
        }

        public override bool IsKnown(object key)
        {
            return base.IsKnown(key) && this.GetKeyValue(key) != null;
        }
    }
}
