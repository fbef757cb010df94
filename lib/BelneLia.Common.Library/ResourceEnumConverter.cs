/*
 * Converts enum values to and from captions found in the string resources of the enum's assembly.
 * The constructor makes one ResourceManager per .resources manifest resource. Caption asks each
 * manager in turn and takes the first string it finds. When no caption matches, ConvertTo and
 * ConvertFrom fall back to EnumConverter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// Shows enum values by the captions held in the resources of the enum's assembly, under the
	/// name TypeName_Value (e.g. SolverSetting_LPOptimiser); a value without a caption shows its
	/// own name.
	/// </summary>
	public class ResourceEnumConverter : EnumConverter
	{
		private readonly List<ResourceManager> _resources = new List<ResourceManager>();

		public ResourceEnumConverter(Type type) : base(type)
		{
			foreach (string name in type.Assembly.GetManifestResourceNames())
			{
				if (name.EndsWith(".resources", StringComparison.Ordinal))
				{
					// Dropping the ".resources" suffix gives the base name ResourceManager
					// expects, so "A.Strings.resources" becomes "A.Strings".
					_resources.Add(new ResourceManager(name.Substring(0, name.Length - ".resources".Length), type.Assembly));
				}
			}
		}

		private string Caption(object value, CultureInfo culture)
		{
			string key = EnumType.Name + "_" + Enum.GetName(EnumType, value);
			foreach (ResourceManager resources in _resources)
			{
				// A resource under the key that is not a string is skipped, and the search moves
				// on to the next manager.
				string caption = resources.GetObject(key, culture) as string;
				if (caption != null)
				{
					return caption;
				}
			}
			return null;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
			{
				string caption = Caption(value, culture);
				if (caption != null)
				{
					return caption;
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text != null)
			{
				foreach (object item in Enum.GetValues(EnumType))
				{
					// Text is compared with each value's caption case-sensitively. Any other text,
					// such as a member name, goes to base.ConvertFrom.
					if (text == Caption(item, culture))
					{
						return item;
					}
				}
			}
			return base.ConvertFrom(context, culture, value);
		}
	}
}
