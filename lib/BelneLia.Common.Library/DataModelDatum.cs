using System;
using System.Xml;
using System.Xml.Linq;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// A datum of the data model. Numbers are written in the invariant form (XmlConvert, "NaN"
	/// allowed). The default is a boxed double for Double and DoubleWithUnits, a boxed int for Enum
	/// and the text otherwise; null when the entry gives none, as are the limits it does not give.
	/// </summary>
	public class DataModelDatum
	{
		internal DataModelDatum(XElement element)
		{
			Id = (string)element.Attribute("id");
			Prompt = (string)element.Attribute("prompt") ?? Id;
			Description = (string)element.Attribute("description") ?? Prompt;
			string type = (string)element.Attribute("type");
			Type = type == null ? DataModelDatumType.None : (DataModelDatumType)Enum.Parse(typeof(DataModelDatumType), type);
			Options = (string)element.Attribute("options") ?? string.Empty;
			string value = (string)element.Attribute("default");
			if (value != null)
			{
				switch (Type)
				{
					case DataModelDatumType.Double:
					case DataModelDatumType.DoubleWithUnits:
						Default = XmlConvert.ToDouble(value);
						break;
					case DataModelDatumType.Enum:
						Default = XmlConvert.ToInt32(value);
						break;
					default:
						Default = value;
						break;
				}
			}
			ErrorMinimum = ToDouble(element.Attribute("errorMinimum"));
			ErrorMaximum = ToDouble(element.Attribute("errorMaximum"));
			WarningMinimum = ToDouble(element.Attribute("warningMinimum"));
			WarningMaximum = ToDouble(element.Attribute("warningMaximum"));
		}

		private static double? ToDouble(XAttribute attribute)
		{
			return attribute == null ? (double?)null : XmlConvert.ToDouble(attribute.Value);
		}

		public string Id { get; private set; }

		public string Prompt { get; private set; }

		public string Description { get; private set; }

		public DataModelDatumType Type { get; private set; }

		public string Options { get; private set; }

		public object Default { get; private set; }

		public double? ErrorMinimum { get; private set; }

		public double? ErrorMaximum { get; private set; }

		public double? WarningMinimum { get; private set; }

		public double? WarningMaximum { get; private set; }
	}
}
