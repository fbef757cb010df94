using System.Globalization;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// Reads numbers typed by the user, in the current culture.
    /// </summary>
    public static class ArithSupport
    {
        private const NumberStyles Styles = NumberStyles.Float | NumberStyles.AllowThousands;

        public static bool TryParse(string text, out double value)
        {
            return double.TryParse(text, Styles, CultureInfo.CurrentCulture, out value);
        }

        public static bool TryParse(this TextBox textBox, out double value)
        {
            return TryParse(textBox.Text, out value);
        }

        /// <summary>
        /// Throws FormatException when the text is not a number.
        /// </summary>
        public static double Parse(string text)
        {
            return double.Parse(text, Styles, CultureInfo.CurrentCulture);
        }
    }
}
