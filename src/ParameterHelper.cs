using System;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;

namespace BelneLia.Ethylene.Downstream
{
	/// <summary>Helper class for reading</summary>
	internal static class ParameterHelper
	{
		/// <summary>Read an attribute. Return the default if no data is present.</summary>
		internal static double XmlAttributeValue(XPathNavigator reader, string attributeName, double defaultValue)
		{
			if (reader == null || String.IsNullOrEmpty(attributeName))
				return defaultValue;
			string temp = reader.GetAttribute(attributeName, "");
			if (String.IsNullOrEmpty(temp))
				return defaultValue;
			// "nan" is accepted in any case before XmlConvert, which accepts only "NaN". Any other
			// text that is not a valid number throws FormatException.
			if (String.Compare(temp, "nan", true, CultureInfo.InvariantCulture) == 0)
				return double.NaN;
			return System.Xml.XmlConvert.ToDouble(temp);
		}
		/// <summary>Read an attribute. Return the default if no data is present.</summary>
		internal static double XmlAttributeValue(XPathNavigator reader, string attributeName, string alternativeName, double defaultValue)
		{
			if (reader == null || String.IsNullOrEmpty(attributeName))
				return defaultValue;
			string temp = reader.GetAttribute(attributeName, "");
			// The alternative name is read only when the primary attribute is missing or empty.
			if (String.IsNullOrEmpty(temp) && !String.IsNullOrEmpty(alternativeName))
				temp = reader.GetAttribute(alternativeName, "");
			if (String.IsNullOrEmpty(temp))
				return defaultValue;
			if (String.Compare(temp, "nan", true ,CultureInfo.InvariantCulture) == 0)
				return double.NaN;
			return System.Xml.XmlConvert.ToDouble(temp);
		}
		/// <summary>Read an attribute. Return the default if no data is present.</summary>
		internal static bool XmlBoolAttributeValue(XPathNavigator reader, string attributeName, bool defaultValue)
		{
			if (reader == null || String.IsNullOrEmpty(attributeName))
				return defaultValue;
			string temp = reader.GetAttribute(attributeName, "");
			if (String.IsNullOrEmpty(temp))
				return defaultValue;
			// XmlConvert accepts "true", "false", "1" and "0". Anything else throws.
			return XmlConvert.ToBoolean(temp);
		}
	}
}
