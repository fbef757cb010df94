namespace BelneLia.Ethylene.Maths.Nlp
{
	/// <summary>
	/// How a soft limit measures its deviation.
	/// </summary>
	public enum PenaltyDeviation
	{
		/// <summary>A non-negative deviation variable is subtracted from (maximum) or added to (minimum)
		/// the limited variable, or both ways (equality).</summary>
		Subtract
	}
}
