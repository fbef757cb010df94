using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// General helpers: message boxes, focus, files beside an assembly, enum parsing and names.
	/// </summary>
	public static class Support
	{
		public static DialogResult MessageBoxShow(IWin32Window owner, string text, string caption)
		{
			return MessageBoxShow(owner, text, caption, MessageBoxButtons.OK, MessageBoxIcon.None);
		}

		/// <summary>
		/// Shows a message box over the owner (or the active window when owner is null).
		/// </summary>
		public static DialogResult MessageBoxShow(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return MessageBox.Show(owner, text, caption, buttons, icon);
		}

		/// <summary>
		/// Gives the focus back to the control behind the window (clicks on a tool strip leave it
		/// elsewhere).
		/// </summary>
		public static void Refocus(IWin32Window window)
		{
			Control control = window as Control ?? (window == null ? null : Control.FromHandle(window.Handle));
			if (control != null && control.CanFocus)
			{
				control.Focus();
			}
		}

		/// <summary>
		/// The file the assembly was loaded from.
		/// </summary>
		public static string Location(Assembly assembly)
		{
			return assembly.Location;
		}

		/// <summary>
		/// A file in the folder of the assembly; an empty name gives the folder itself.
		/// </summary>
		public static string RelativeFile(Assembly assembly, string fileName)
		{
			return Path.Combine(Path.GetDirectoryName(Location(assembly)), fileName);
		}

		/// <summary>
		/// Reads an enum value by name (case ignored); an empty or unknown name gives the default.
		/// </summary>
		public static object ParseEnum(Type enumType, string value, object defaultValue)
		{
			if (!string.IsNullOrEmpty(value))
			{
				try
				{
					return Enum.Parse(enumType, value, true);
				}
				catch (ArgumentException)
				{
				}
			}
			return defaultValue;
		}

		/// <summary>
		/// Turns any text into a token of letters and digits that is safe in a file name and
		/// unique to the text: every other character becomes _ and its hexadecimal code, as in
		/// "C2 split" giving "C2_20split".
		/// </summary>
		public static string TokeniseText(string text)
		{
			StringBuilder token = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				if (char.IsLetterOrDigit(c))
				{
					token.Append(c);
				}
				else
				{
					token.Append('_').Append(((int)c).ToString("X2", CultureInfo.InvariantCulture));
				}
			}
			return token.ToString();
		}

		/// <summary>
		/// Keeps only the letters, digits and underscores of a name, so that it can serve as a
		/// file name or an identifier: "C2 Splitter-1" gives "C2Splitter1".
		/// </summary>
		public static string SafeFileName(string name)
		{
			StringBuilder safe = new StringBuilder(name.Length);
			foreach (char c in name)
			{
				if (char.IsLetterOrDigit(c) || c == '_')
				{
					safe.Append(c);
				}
			}
			return safe.ToString();
		}
	}
}
