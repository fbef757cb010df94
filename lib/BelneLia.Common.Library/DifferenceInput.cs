namespace BelneLia.Common.Library
{
	/// <summary>
	/// How a DifferenceImporter reads a file.
	/// </summary>
	public enum DifferenceInput
	{
		/// <summary>Every line as it is.</summary>
		Text,
		/// <summary>HTML or XML with the tags taken out, so that only the text is compared.</summary>
		StripTags
	}
}
