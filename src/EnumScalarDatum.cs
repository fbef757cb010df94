/*
 * Holds an integer per flowsheet key that must be one of a registered set of string-to-integer
 * enum pairs. The pairs come either from a .NET enum type, converted to strings through its
 * TypeConverter, or from the data model's comma-separated Options, numbered by position. Setters
 * accept either the string or the integer and throw when it is not registered. XML persistence
 * writes one attribute per key, holding either the enum string or the raw integer, according to
 * the persistAsString flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml;
using System.Xml.XPath;

using BelneLia.Common.Library;
using BelneLia.Ethylene.Downstream.Properties;

namespace BelneLia.Ethylene.Downstream
{
    public class EnumScalarDatum : IntegerScalarDatum
    {
        /// <summary>
        /// Builds the datum from a data model entry, which must be of Enum type.
        /// </summary>
        public static EnumScalarDatum Create(BelneLia.Common.Library.DataModel dataModel, string modelId, DatumBehaviour behaviour, EquipmentNodeBase node,
            bool userEditable, bool multiValue, bool persistAsString, Type initialiseFromEnum)
        {
            if (dataModel == null)
            {
                throw new ArgumentNullException("dataModel");
            }

            DataModelDatum dmd = dataModel.GetDatum(modelId);

            if (dmd.Type != DataModelDatumType.Enum)
            {
                throw new InvalidOperationException(Resources.IncompatibleDatumType);
            }

            EnumScalarDatum esd;

            if (initialiseFromEnum != null)
            {
                esd = new EnumScalarDatum(modelId, dmd.Prompt, dmd.Description, behaviour, node, userEditable, multiValue, persistAsString, initialiseFromEnum);
            }
            else
            {
                esd = new EnumScalarDatum(modelId, dmd.Prompt, dmd.Description, behaviour, node, userEditable, multiValue, persistAsString);
                if (!string.IsNullOrEmpty(dmd.Options))
                {
                    // Options "Low,High" registers Low as 0 and High as 1. Duplicate strings make
                    // the dictionary Add throw.
                    var enumDescriptions = dmd.Options.Split(',');
                    for (int i = 0; i < enumDescriptions.Count(); ++i)
                    {
                        esd.AddEnumValue(enumDescriptions[i], i);
                    }
                }
            }

            // The data model default replaces any default set by the constructor.
            esd.DefaultValue = (int)dmd.Default;
            return esd;
        }

        private EnumDatumValues _enumsByString = new EnumDatumValues();

        private bool _persistAsString;

        public EnumScalarDatum(string id, string name, string description, DatumBehaviour behaviour,
            EquipmentNodeBase node, bool userEditable, bool multiValue, bool persistAsString)
            : base(id, name, description, behaviour, node, userEditable, multiValue, 0)
        {
            // Swaps the Integer type flag for Enum while keeping every other flag the base set.
            this.TypeOfDatum = (TypeOfDatum & ~(DatumType.Integer)) | DatumType.Enum;
            this._persistAsString = persistAsString;
        }

        public EnumScalarDatum(string id, string name, string description, DatumBehaviour behaviour,
            EquipmentNodeBase node, bool userEditable, bool multiValue, bool persistAsString, Type initialiseFromEnum)
            : this(id, name, description, behaviour, node, userEditable, multiValue, persistAsString)
        {
            TypeConverter converter = TypeDescriptor.GetConverter(initialiseFromEnum);

            foreach (int v in Enum.GetValues(initialiseFromEnum))
            {
                // Each value is parsed back from its name, so the string registered is the
                // TypeConverter's text for the enum member rather than the bare number.
                object enumValue = Enum.Parse(initialiseFromEnum, Enum.GetName(initialiseFromEnum, v));
                this.AddEnumValue(converter.ConvertToString(enumValue), v);
            }
            this.DefaultValue = Enum.GetValues(initialiseFromEnum).GetLowerBound(0);
        }

        /// <summary>
        /// New key values start at the current DefaultValue.
        /// </summary>
        protected override int GetNew()
        {
            return this.DefaultValue;
        }

        public ICollection<string> EnumStrings
        {
            get
            {
                return this._enumsByString.Keys;
            }
        }

        public void ClearEnumList()
        {
            this._enumsByString.Clear();
        }

        /// <summary>
        /// Registering a string that already exists throws from the dictionary Add. Two strings may
        /// map to the same integer.
        /// </summary>
        public void AddEnumValue(string enumString, int index)
        {
            this._enumsByString.Add(enumString, index);
        }

        public void SetCurrentValue(string enumString)
        {
            this.SetValue(CurrentKey, enumString);
        }

        /// <summary>
        /// Stores the integer registered for the string. An unknown string throws
        /// InvalidEnumArgumentException and nothing is stored.
        /// </summary>
        public void SetValue(object key, string enumString)
        {
            int v;
            if (this._enumsByString.TryGetValue(enumString, out v))
            {
                this.SetKeyValue(key, v);
            }
            else
            {
                throw new InvalidEnumArgumentException(Resources.StringNotEnum);
            }
        }

        public void SetCurrentValue(int index)
        {
            this.SetValue(CurrentKey, index);
        }

        /// <summary>
        /// Accepts the integer only if some registered string maps to it.
        /// </summary>
        public void SetValue(object key, int index)
        {
            if (this._enumsByString.ContainsValue(index))
            {
                this.SetKeyValue(key, index);
            }
            else
            {
                throw new InvalidEnumArgumentException(Resources.IndexNotEnum);
            }
        }

        public string GetCurrentValueText()
        {
            return this.GetValueText(CurrentKey);
        }

        public string GetValueText(object key)
        {
            int index = this.GetValueIndex(key);
            return this.ConvertIndexToString(index);
        }

        public int GetCurrentValueIndex()
        {
            return this.GetValueIndex(CurrentKey);
        }

        public int GetValueIndex(object key)
        {
            return this.GetKeyValue(key);
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(this.DatumId);

            KeyCollection keys = this.Node.FlowsheetModel.Keys;
            for (int i = 0; i < keys.Count; i++)
            {
                KeyBase key = keys[i] as KeyBase;

                if (key != null && !string.IsNullOrEmpty(key.ReadWriteKey))
                {
                    if (this._persistAsString)
                    {
                        string value = this.ConvertIndexToString(this.DatumValues[key]);
                        writer.WriteAttributeString(key.ReadWriteKey, value);
                    }
                    else
                    {
                        writer.WriteAttributeString(key.ReadWriteKey, XmlConvert.ToString(this.DatumValues[key]));
                    }
                }
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Scans the pairs and returns the first string whose integer matches, or null when none
        /// does.
        /// </summary>
        public string ConvertIndexToString(int index)
        {
            foreach (var s in this._enumsByString.Keys)
            {
                if (_enumsByString[s] == index)
                {
                    return s;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns -1 for an unregistered string instead of throwing.
        /// </summary>
        public int ConvertStringToIndex(string text)
        {
            int v;
            if (this._enumsByString.TryGetValue(text, out v))
            {
                return v;
            }

            return -1;
        }

        public override void ReadXml(XPathNavigator reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            XPathNavigator parentReader = reader.Name == this.DatumId
                ? reader
                : reader.SelectSingleNode(this.DatumId);

            KeyCollection keys = this.Node.FlowsheetModel.Keys;
            for (int i = 0; i < keys.Count; i++)
            {
                KeyBase key = keys[i] as KeyBase;

                if (key != null && !string.IsNullOrEmpty(key.ReadWriteKey))
                {
                    // In string mode, a missing datum element, or a string that is not registered,
                    // sets the key to DefaultValue instead of failing the read.
                    if (this._persistAsString)
                    {
                        if (parentReader == null)
                        {
                            SetKeyValue(key, DefaultValue, true);
                            continue;
                        }
                        string enumString = parentReader.GetAttribute(key.ReadWriteKey, "");
                        try
                        {
                            SetKeyValue(key, this._enumsByString[enumString], true);
                        }
                        catch (KeyNotFoundException)
                        {
                            SetKeyValue(key, DefaultValue, true);
                        }
                    }
                    else
                    {
                        // In integer mode, the attribute is read as a number with DefaultValue as
                        // the fallback. The number is stored without checking that it is
                        // registered.
                        SetKeyValue(key, (int)ParameterHelper.XmlAttributeValue(parentReader, key.ReadWriteKey, DefaultValue), true);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the registered string for the key's integer.
        /// </summary>
        public override string GetFormattedEditText(object key)
        {
            string v = this.ConvertIndexToString(this.GetKeyValue(key));
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}", v);
        }
    }
}
