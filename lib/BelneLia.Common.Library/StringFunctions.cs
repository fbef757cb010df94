namespace BelneLia.Common.Library
{
	/// <summary>
	/// Reads a delimited string token by token: each call takes the next token off the front.
	/// </summary>
	public static class StringFunctions
	{
		/// <summary>
		/// Gives the text before the first separator and leaves the text after it in text; with no
		/// separator the whole text is given and text becomes empty. "a.b.c" gives "a" and leaves
		/// "b.c".
		/// </summary>
		public static string Token(ref string text, char separator)
		{
			if (text == null)
			{
				text = string.Empty;
			}
			string token;
			int index = text.IndexOf(separator);
			if (index < 0)
			{
				token = text;
				text = string.Empty;
			}
			else
			{
				token = text.Substring(0, index);
				text = text.Substring(index + 1);
			}
			return token;
		}

		/// <summary>
		/// The next comma-separated token.
		/// </summary>
		public static string Comma(ref string text)
		{
			return Token(ref text, ',');
		}
	}
}
