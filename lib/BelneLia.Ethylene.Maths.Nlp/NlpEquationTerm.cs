namespace BelneLia.Ethylene.Maths.Nlp
{
	/// <summary>
	/// One term of an <see cref="NlpEquation"/>: Coefficient times the product of its variables (a
	/// constant when it has none), or Coefficient * exp(variable) when <see cref="IsExp"/>.
	/// </summary>
	public class NlpEquationTerm
	{
		private readonly NlpVariable[] _variables;

		internal NlpEquationTerm(double coefficient, NlpVariable[] variables, bool isExp)
		{
			this.Coefficient = coefficient;
			this._variables = variables;
			this.IsExp = isExp;
		}

		public double Coefficient { get; private set; }

		/// <summary>The number of variables.</summary>
		public int Count
		{
			get { return this._variables.Length; }
		}

		public NlpVariable this[int index]
		{
			get { return this._variables[index]; }
		}

		/// <summary>The term is Coefficient * exp(this[0]).</summary>
		internal bool IsExp { get; private set; }
	}
}
