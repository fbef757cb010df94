/*
 * Holds a unit-set selection per flowsheet key, defaulting to the Unity unit set, and persists
 * each selection by its Id. Reading looks each Id back up through Units.GetUnitSetById, so a value
 * survives a round trip only through that Id. Numeric error limits do not apply and throw when
 * accessed.
 */
using System;
using System.Xml;

using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Downstream.Properties;

namespace BelneLia.Ethylene.Downstream
{
    public class UnitSetDatum : ParameterDatum<UnitSet>
    {
        /// <summary>
        /// Builds the datum from a data model entry, using only its prompt and description.
        /// </summary>
        public static UnitSetDatum Create(BelneLia.Common.Library.DataModel dataModel, string modelId, DatumBehaviour behaviour, EquipmentNodeBase node)
        {
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }

            DataModelDatum dmd = dataModel.GetDatum(modelId);
            return new UnitSetDatum(modelId, dmd.Prompt, dmd.Description, behaviour, node);
        }

        /// <summary>
        /// Created as not user-editable and multi-valued, with Unity as the default for every key.
        /// </summary>
        public UnitSetDatum(string id, string name, string description, DatumBehaviour behaviour, EquipmentNodeBase node)
            : base(id, name, description, DatumType.Double | DatumType.Enum | DatumType.Scalar, behaviour, node, null, false, true, BelneLia.Ethylene.Common.Units.Unity)
        { }

        /// <summary>
        /// Unit sets have no numeric limits, so both accessors of both error bounds throw.
        /// </summary>
        public override double MaxErrorValue
        {
            get
            {
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.NotApplicableToStringDatums, "MaxErrorValue", "UnitSet"));
            }
            set
            {
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.NotApplicableToStringDatums, "MaxErrorValue", "UnitSet"));
            }
        }
        public override double MinErrorValue
        {
            get
            {
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.NotApplicableToStringDatums, "MinErrorValue", "UnitSet"));
            }
            set
            {
                throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.NotApplicableToStringDatums, "MinErrorValue", "UnitSet"));
            }
        }

        protected override UnitSet GetNew()
        {
            return this.DefaultValue;
        }

        /// <summary>
        /// Each key with a ReadWriteKey is written as an attribute holding its unit set's Id.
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
                    writer.WriteAttributeString(key.ReadWriteKey,
                        this.DatumValues[key].Id);
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// A null reader or a missing element returns without changing any key.
        /// </summary>
        public override void ReadXml(System.Xml.XPath.XPathNavigator reader)
        {
            if (reader == null) { return; }

            System.Xml.XPath.XPathNavigator parentReader = reader.Name == this.DatumId ? reader :
                reader.SelectSingleNode(this.DatumId);
            if (parentReader == null) { return; }

            KeyCollection keys = this.Node.FlowsheetModel.Keys;
            for (int i = 0; i < keys.Count; i++)
            {
                KeyBase key = keys[i] as KeyBase;

                if (key != null && !string.IsNullOrEmpty(key.ReadWriteKey))
                {
                    SetKeyValue(key, BelneLia.Ethylene.Common.Units.GetUnitSetById(parentReader.GetAttribute(key.ReadWriteKey, "")), true);
                }
            }
        }
        /// <summary>
        /// Shows the external unit text of the key's display converter.
        /// </summary>
        public override string GetFormattedEditText(object key)
        {
            string v = this.GetKeyValue(key).Display.ExternalUnit;
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}", v);
        }

        /// <summary>
        /// Compares each key's unit set with the first key's using the != operator. Fewer than two
        /// stored values returns false.
        /// </summary>
        public override bool HasIdenticalKeyValues(double tolerance, KeyCollection keys)
        {
            if (DatumValues.Values.Count < 2)
            {
                return false;
            }

            UnitSet firstunit = null;
            int cnt = 0;

            if (keys == null || keys.Count == 0)
            {
                keys = Node.FlowsheetModel.Keys;
            }

            foreach (object key in keys)
            {
                if (cnt == 0)
                {
                    firstunit = this.GetKeyValue(key);
                }
                else if (this.GetKeyValue(key) != firstunit)
                {
                    return false;
                }

                ++cnt;
            }
            return true;
        }
    }
}
