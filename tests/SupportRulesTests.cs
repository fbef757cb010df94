/*
 * Checks two shared helpers as the tests assert: IsSignificantly's margin when comparing a value
 * with a limit, and ParameterHelper's reading of XML attributes with defaults and a fallback name.
 */
using System.IO;
using System.Xml.XPath;
using Xunit;

namespace BelneLia.Ethylene.Downstream.Tests
{
	public class SupportRulesTests
	{
		[Fact]
		public void SignificanceMarginIsTheLargerOfRelativeAndAbsolute()
		{
			// relative margin 0.01 for a limit of 100
			Assert.False(IsSignificantly.GreaterThan(100.009, 100));
			// 0.02 above the limit clears the margin, while 0.009 above does not.
			Assert.True(IsSignificantly.GreaterThan(100.02, 100));
			Assert.True(IsSignificantly.LessThan(99.98, 100));
			// absolute floor for a small limit
			Assert.False(IsSignificantly.Different(0.50009, 0.5));
			Assert.True(IsSignificantly.Different(0.5002, 0.5));
			// NaN is not reported as different.
			Assert.False(IsSignificantly.Different(double.NaN, 0.5));
		}

		[Fact]
		public void AttributeReaderTakesNanDefaultsAndAlternativeName()
		{
			XPathNavigator nav = new XPathDocument(new StringReader("<n a=\"NAN\" b=\"\" c=\"2.5\"/>")).CreateNavigator();
			nav.MoveToFirstChild();
			// The text NAN reads as NaN, not as the default.
			Assert.True(double.IsNaN(ParameterHelper.XmlAttributeValue(nav, "a", 1.0)));
			Assert.Equal(1.0, ParameterHelper.XmlAttributeValue(nav, "missing", 1.0));
			// b is empty, so the value comes from c.
			Assert.Equal(2.5, ParameterHelper.XmlAttributeValue(nav, "b", "c", 1.0));
			// 2.5 is no boolean, so it throws rather than returning the default.
			Assert.Throws<System.FormatException>(() => ParameterHelper.XmlBoolAttributeValue(nav, "c", false));
		}
	}
}
