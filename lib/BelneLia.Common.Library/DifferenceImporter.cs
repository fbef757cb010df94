using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// Reads a file into the lines that Difference compares.
	/// </summary>
	public class DifferenceImporter
	{
		private static readonly Regex Tag = new Regex("<[^>]*>", RegexOptions.Compiled);
		private readonly DifferenceInput _input;

		public DifferenceImporter(DifferenceInput input)
		{
			_input = input;
		}

		/// <summary>
		/// The lines of the file; with StripTags each line loses its tags and has its character
		/// references decoded.
		/// </summary>
		public IEnumerable<string> Import(string fileName)
		{
			string[] lines = File.ReadAllLines(fileName);
			if (_input == DifferenceInput.StripTags)
			{
				for (int i = 0; i < lines.Length; i++)
				{
					lines[i] = WebUtility.HtmlDecode(Tag.Replace(lines[i], string.Empty));
				}
			}
			return lines;
		}
	}
}
