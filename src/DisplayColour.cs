using System.Drawing;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>Colours for displaying datum colours in consistent way between applications.
    /// </summary>
	internal static class DisplayColour
	{
        /// <summary>Foreground colour for readonly</summary>
		internal static Color ReadOnly
		{
			get { return Color.Black; }
		}
        /// <summary>Foreground colour for calculated</summary>
		internal static Color Calculated
		{
			// Calculated shares the read-only colour, so changing ReadOnly changes both.
			get { return DisplayColour.ReadOnly; }
		}
        /// <summary>Foreground colour for user editable</summary>
		internal static Color UserEditable
		{
			get { return Color.Blue; }
		}
        /// <summary>Foreground colour for unknown</summary>
		internal static Color Unknown
		{
			get { return Color.DimGray; }
		}
        /// <summary>Foreground colour for error</summary>
		internal static Color Error
		{
			get { return Color.Red; }
		}
        /// <summary>Foreground colour for warning</summary>
		internal static Color Warning
		{
			get { return Color.MediumVioletRed; }
		}
        /// <summary>Background colour for readonly</summary>
		internal static Color ReadOnlyBackground
		{
			get { return Color.Gainsboro; }
		}
        /// <summary>Background colour for calculated</summary>
		internal static Color CalculatedBackground
		{
			// Calculated shares the read-only background, so changing ReadOnlyBackground changes
			// both.
			get { return DisplayColour.ReadOnlyBackground; }
		}
        /// <summary>Background colour for user editable</summary>
		internal static Color UserEditableBackground
		{
			get { return Color.White; }
		}
	}
}
