namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// Kind of a message, ordered by severity: a larger value is worse, so callers combine kinds
	/// with the larger of two and compare them with &lt; and &gt;=.
	/// </summary>
	public enum MessageType
	{
		/// <summary>No problem.</summary>
		None = 0,
		/// <summary>Trace output for debugging.</summary>
		Debug = 1,
		/// <summary>Progress report.</summary>
		Status = 2,
		/// <summary>Marks the end of a step in a log.</summary>
		Milestone = 3,
		Information = 4,
		Warning = 5,
		Error = 6,
		/// <summary>An exception was caught.</summary>
		Exception = 7
	}
}
