using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// Applies XSLT style sheets.
	/// </summary>
	public static class TransformSupport
	{
		/// <summary>
		/// Transforms the document with the style sheet in the file and writes the result to the
		/// stream.
		/// </summary>
		/// <param name="arguments">Parameters of the style sheet; null for none.</param>
		/// <param name="settings">Features the style sheet may use; null for the defaults.</param>
		public static void Transform(IXPathNavigable document, string styleSheetFile, Stream output, XsltArgumentList arguments, XsltSettings settings)
		{
			XslCompiledTransform transform = new XslCompiledTransform();
			transform.Load(styleSheetFile, settings ?? XsltSettings.Default, new XmlUrlResolver());
			transform.Transform(document, arguments, output);
		}
	}
}
