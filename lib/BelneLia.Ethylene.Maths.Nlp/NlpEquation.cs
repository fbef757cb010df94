using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.Ethylene.Maths.Nlp
{
	/// <summary>
	/// An equation: the sum of its terms compared (see <see cref="NlpEquationType"/>) with a constant.
	/// The AddTerm methods return the equation so that calls chain.
	/// </summary>
	public class NlpEquation : NlpBase
	{
		private readonly List<NlpEquationTerm> _terms = new List<NlpEquationTerm>();

		internal NlpEquation(NlpEquationSet equationSet, string name, NlpEquationType type, double rhs)
			: base(equationSet, name)
		{
			this.Type = type;
			this.Rhs = rhs;
		}

		public IEnumerable<NlpEquationTerm> Terms
		{
			get { return this._terms; }
		}

		internal NlpEquationType Type { get; private set; }

		/// <summary>The constant the sum of terms is compared with.</summary>
		internal double Rhs { get; private set; }

		/// <summary>Soft limits or a torn equality add their weighted deviations here.</summary>
		internal bool IsPenalty { get; set; }

		/// <summary>
		/// The equation report's cells, each followed by a tab: name and residual (the sum of the terms
		/// at the variables' values, the solution else the default, less the constant; the objective's value).
		/// </summary>
		public override string ToString()
		{
			double sum = this.Sum(variable => double.IsNaN(variable.Solution) ? variable.Default : variable.Solution);
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}\t{1:G10}\t", this.Name, this.Type == NlpEquationType.Objective ? sum : sum - this.Rhs);
		}

		/// <summary>The sum of the terms at the variables' values that value gives.</summary>
		internal double Sum(Func<NlpVariable, double> value)
		{
			double sum = 0;
			foreach (NlpEquationTerm term in this._terms)
			{
				double product = term.Coefficient;
				for (int i = 0; i < term.Count; ++i)
				{
					product *= term.IsExp ? Math.Exp(value(term[i])) : value(term[i]);
				}
				sum += product;
			}
			return sum;
		}

		/// <summary>Adds coefficient * the product of the variables.</summary>
		public NlpEquation AddTerm(double coefficient, params NlpVariable[] variables)
		{
			if (variables == null || variables.Any(v => v == null))
			{
				throw new ArgumentNullException("variables", this.Name);
			}

			this._terms.Add(new NlpEquationTerm(coefficient, (NlpVariable[])variables.Clone(), false));

			return this;
		}

		public NlpEquation AddTerm(double coefficient, IEnumerable<NlpVariable> variables)
		{
			return this.AddTerm(coefficient, variables.ToArray());
		}

		/// <summary>Adds coefficient * exp(variable).</summary>
		public NlpEquation AddExpTerm(double coefficient, NlpVariable variable)
		{
			if (variable == null)
			{
				throw new ArgumentNullException("variable", this.Name);
			}

			this._terms.Add(new NlpEquationTerm(coefficient, new[] { variable }, true));

			return this;
		}

		/// <summary>Adds a constant term.</summary>
		public NlpEquation AddTermConstant(double value)
		{
			this._terms.Add(new NlpEquationTerm(value, new NlpVariable[0], false));

			return this;
		}
	}
}
