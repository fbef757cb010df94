using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// A limit review: one list line for each value checked against its limits, the lines outside
    /// a limit in red, and the same checks kept as an XML document.
    /// </summary>
    public class LimitReviewControl : UserControl
    {
        /// <summary>The state of a limit: within it, or broken.</summary>
        public enum State { OK, Red }

        private readonly ListView _listView = new ListView();
        private readonly XmlDocument _document = new XmlDocument();

        public LimitReviewControl()
        {
            _listView.Dock = DockStyle.Fill;
            _listView.View = View.Details;
            _listView.FullRowSelect = true;
            foreach (string column in new string[] { "Type", "Name", "Parameter", "Minimum", "Value", "Maximum", "Units" })
                _listView.Columns.Add(column);
            Controls.Add(_listView);
        }

        public ListView ListView
        {
            get { return _listView; }
        }

        public XmlDocument Document
        {
            get { return _document; }
        }

        public string XmlRootElementName { get; set; }

        public string XmlRootAttributeName { get; set; }

        public string XmlRootAttributeValue { get; set; }

        public XmlElement AddElement(XmlElement parent, string name)
        {
            XmlElement element = _document.CreateElement(name);
            parent.AppendChild(element);
            return element;
        }

        public void AddElementValue(XmlElement parent, string name, string value)
        {
            AddElement(parent, name).InnerText = value ?? string.Empty;
        }

        /// <summary>Checks a value against its limits; a NaN limit is not checked.</summary>
        public void CheckLimit(double value, double minimum, double maximum, string type, string name, string parameter, UnitConverter units, XmlElement element, string elementName)
        {
            double tolerance = 1e-6 * Math.Max(1.0, Math.Abs(value));
            State low = value < minimum - tolerance ? State.Red : State.OK;
            State high = value > maximum + tolerance ? State.Red : State.OK;
            AddLine(type, name, parameter, minimum, low, value, maximum, high, units, true, element, elementName);
        }

        /// <summary>
        /// Adds a line to the list and an element with the value, the limits and their states to
        /// the document; with convert set, the values are shown in the external units.
        /// </summary>
        public void AddLine(string type, string name, string parameter, double minimum, State minimumState, double value, double maximum, State maximumState, UnitConverter units, bool convert, XmlElement element, string elementName)
        {
            Func<double, double> shown = v => convert && units != null && !double.IsNaN(v) ? units.External(v) : v;
            ListViewItem item = new ListViewItem(new string[] { type, name, parameter, Format(shown(minimum)), Format(shown(value)), Format(shown(maximum)), units == null ? "" : units.ExternalUnit });
            item.UseItemStyleForSubItems = false;
            if (minimumState == State.Red)
                item.SubItems[3].ForeColor = item.SubItems[4].ForeColor = Color.Red;
            if (maximumState == State.Red)
                item.SubItems[5].ForeColor = item.SubItems[4].ForeColor = Color.Red;
            _listView.Items.Add(item);

            XmlElement line = AddElement(element, elementName);
            line.SetAttribute("value", XmlConvert.ToString(shown(value)));
            line.SetAttribute("minimum", XmlConvert.ToString(shown(minimum)));
            line.SetAttribute("maximum", XmlConvert.ToString(shown(maximum)));
            line.SetAttribute("minimumState", minimumState.ToString());
            line.SetAttribute("maximumState", maximumState.ToString());
        }

        private static string Format(double value)
        {
            return double.IsNaN(value) ? "" : value.ToString("G6", CultureInfo.CurrentCulture);
        }

        /// <summary>The checks as XML text, under the root element and attribute that were set.</summary>
        public string GetDataString()
        {
            using (StringWriter text = new StringWriter(CultureInfo.InvariantCulture))
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
            {
                writer.WriteStartElement(XmlRootElementName ?? "limits");
                if (!string.IsNullOrEmpty(XmlRootAttributeName))
                    writer.WriteAttributeString(XmlRootAttributeName, XmlRootAttributeValue ?? string.Empty);
                if (_document.DocumentElement != null)
                    _document.DocumentElement.WriteTo(writer);
                writer.WriteEndElement();
                writer.Flush();
                return text.ToString();
            }
        }
    }
}
