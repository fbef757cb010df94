namespace BelneLia.Ethylene.Maths.Nlp
{
	/// <summary>
	/// How <see cref="NlpEquationSet.SetScale"/> scales variables and equations.
	/// </summary>
	public enum ScalingMode
	{
		/// <summary>From the physical sizes: a variable's typical value, an equation's largest term at typical values.</summary>
		Physical
	}
}
