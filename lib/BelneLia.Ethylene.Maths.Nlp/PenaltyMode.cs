namespace BelneLia.Ethylene.Maths.Nlp
{
	/// <summary>
	/// How a soft limit's deviation enters its penalty equation.
	/// </summary>
	public enum PenaltyMode
	{
		/// <summary>weight * deviation</summary>
		Linear,
		/// <summary>weight * deviation * deviation</summary>
		Squared
	}
}
