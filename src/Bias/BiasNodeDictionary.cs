using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace BelneLia.Ethylene.Downstream.Bias
{
    /// <summary>
    /// Provides a specialised Dictionary for storing and persisting node biases that allow evaluations during model calibration exactly match measured data.
    /// </summary>
    /// <remarks>
    /// The class is derivied from Dictionary and hence can be used like any standard Dictionary, but contains additional utility functions to persist to/from the core XML format.
    /// </remarks>
    public class BiasNodeDictionary : Dictionary<string, double>
    {
        private EquipmentNodeBase _node;

        /// <summary>
        /// The SCOT defined key for the steam/hydrocarbon bias
        /// </summary>
        public const string SteamHydrocarbonKey = "SteamHydrocarbon";
        /// <summary>
        /// The SCOT defined key for the tube metal temperature bias
        /// </summary>
        public const string TubeMetalTemperatureKey = "TubeMetalTemperature";

        /// <summary>
        /// Constructs a new instance of the class
        /// </summary>
        /// <param name="equipment">Specifys the <see cref="Node"/> this bias dictionary is attached to</param>
        public BiasNodeDictionary(EquipmentNodeBase equipment)
        {
            _node = equipment;
        }

        /// <summary>
        /// Gets the <see cref="EquipmentNodeBase"/> to which this dictionary of biases is used for evaluation
        /// </summary>
        public EquipmentNodeBase Node
        {
            get => _node;
        }

        /// <summary>
        /// Returns the specifed value for the key or a default value of <see cref="double.NaN"/>
        /// </summary>
        /// <param name="key">The key to the desired value</param>
        /// <returns></returns>
        public double ValueOrNan(string key)
        {
            // Absent keys return NaN rather than throwing, which matches the convention that NaN
            // is the default.
            if (TryGetValue(key, out double value))
                return value;

            return double.NaN;
        }
        /// <summary>
        /// Returns the specified value or a default of 0.0 in the case of a Nan value or the key incorrect
        /// </summary>
        /// <param name="key">The key to the desired value</param>
        /// <returns></returns>

        public double ValueOr0(string key)
        {
            if (TryGetValue(key, out double value))
            {
                // A stored NaN means no bias. It maps to 0.0 so callers can add the result without
                // further checks.
                if (double.IsNaN(value))
                    return 0.0;
                
                return value;
            }

            return 0.0;
        }

        /// <summary>
        /// Write the dictionary to an XmlWriter
        /// </summary>
        /// <param name="writer">The writer to send the output to</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null</exception>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            writer.WriteStartElement("biases");

            foreach (string key in Keys)
            {
                //
                // NaN values are not written, NaN is assumed as the default
                //
                if (!double.IsNaN(this[key]))
                {
                    writer.WriteStartElement("bias");
                    writer.WriteAttributeString("key", key);
                    // XmlConvert writes the number in a culture-independent form, so files read
                    // back the same under any regional settings.
                    writer.WriteAttributeString("value", XmlConvert.ToString(this[key]));
                    writer.WriteEndElement();
                }
            }

            writer.WriteEndElement();
        }
        /// <summary>
        /// Read the dictionary from a document
        /// </summary>
        /// <param name="reader">The reader that contains the dictionary</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="reader"/> is null</exception>
        public void ReadXml(XPathNavigator reader)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));

            // The dictionary is emptied before reading. If a later entry fails to parse, the
            // dictionary is left holding only the entries read before it.
            Clear();

            // The path is relative to the navigator's current position, so the caller must place
            // it on the element that contains "biases".
            XPathNodeIterator nodes = reader.Select("biases/bias");

            if (nodes != null)
            {
                while (nodes.MoveNext())
                {
                    Add(nodes.Current.GetAttribute("key", ""), XmlConvert.ToDouble(nodes.Current.GetAttribute("value", "")));
                }
            }
        }
    }
}
