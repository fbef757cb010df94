namespace BelneLia.Ethylene.Maths.Nlp
{
	/// <summary>
	/// How an equation's sum of terms relates to its right-hand side constant.
	/// </summary>
	public enum NlpEquationType
	{
		/// <summary>sum of terms = constant</summary>
		Equal,
		/// <summary>sum of terms &lt;= constant</summary>
		LessOrEqual,
		/// <summary>sum of terms &gt;= constant</summary>
		GreaterOrEqual,
		/// <summary>the sum of terms is the value to maximise; the constant is not used</summary>
		Objective
	}
}
