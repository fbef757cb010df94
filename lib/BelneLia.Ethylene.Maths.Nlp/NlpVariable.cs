using System;
using BelneLia.Ethylene.Maths.Xlp;

namespace BelneLia.Ethylene.Maths.Nlp
{
	/// <summary>
	/// A variable: bounds, a starting (default) and a typical value, and its soft limits.
	/// </summary>
	/// <remarks>
	/// A soft limit lets the variable cross a limit (a constant or another variable) at a price: a
	/// deviation variable d &gt;= 0 takes up the crossing in an inequality row, and weight [* weight
	/// variable] * d, or * d * d when squared, is added to the penalty equation. The deviation
	/// variables and rows are kept in SoftMaximum, SoftMinimum and SoftEquations.
	/// </remarks>
	public class NlpVariable : NlpBase
	{
		internal NlpVariable(NlpEquationSet equationSet, string name, double minimum, double maximum, double defaultValue, double typical)
			: base(equationSet, name)
		{
			this.Minimum = minimum;
			this.Maximum = maximum;
			this.Default = defaultValue;
			this.Solution = double.NaN;
			this.Typical = typical;
		}

		public double Minimum { get; set; }

		public double Maximum { get; set; }

		/// <summary>The starting value.</summary>
		public double Default { get; set; }

		/// <summary>The typical size, for scaling.</summary>
		public double Typical { get; set; }

		public NlpVariableType Type { get; set; }

		/// <summary>Deviation variables and rows of the soft maxima; null until one is added.</summary>
		public NlpDictionary<NlpBase> SoftMaximum { get; private set; }

		/// <summary>Deviation variables and rows of the soft minima; null until one is added.</summary>
		public NlpDictionary<NlpBase> SoftMinimum { get; private set; }

		/// <summary>Deviation variables and rows of the soft equalities and tears; null until one is added.</summary>
		public NlpDictionary<NlpBase> SoftEquations { get; internal set; }

		/// <summary>The value the solver last found (NaN before that); it writes this after each solve.</summary>
		internal double Solution;

		/// <summary>The solved value, or the default while there is no solver or no solution.</summary>
		public double VariableValue(XlpSolver solver)
		{
			return solver == null || double.IsNaN(this.Solution) ? this.Default : this.Solution;
		}

		/// <summary>The equation report's cells, each followed by a tab: name, value (the solution, else the default), minimum, maximum.</summary>
		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}\t{1:G10}\t{2:G10}\t{3:G10}\t",
				this.Name, double.IsNaN(this.Solution) ? this.Default : this.Solution, this.Minimum, this.Maximum);
		}

		public void AddMaximum(double limit, double weight, PenaltyDeviation deviation, NlpEquation penalty, PenaltyMode mode)
		{
			this.AddLimit(1, null, limit, weight, null, penalty, mode);
		}

		public void AddMaximum(NlpVariable limit, double weight, PenaltyDeviation deviation, NlpEquation penalty, PenaltyMode mode)
		{
			this.AddLimit(1, limit, 0, weight, null, penalty, mode);
		}

		public void AddMaximum(double limit, double weight, NlpVariable weightVariable, PenaltyDeviation deviation, NlpEquation penalty, PenaltyMode mode)
		{
			this.AddLimit(1, null, limit, weight, weightVariable, penalty, mode);
		}

		public void AddMaximum(NlpVariable limit, double weight, NlpVariable weightVariable, PenaltyDeviation deviation, NlpEquation penalty, PenaltyMode mode)
		{
			this.AddLimit(1, limit, 0, weight, weightVariable, penalty, mode);
		}

		public void AddMinimum(double limit, double weight, PenaltyDeviation deviation, NlpEquation penalty, PenaltyMode mode)
		{
			this.AddLimit(-1, null, limit, weight, null, penalty, mode);
		}

		public void AddMinimum(NlpVariable limit, double weight, PenaltyDeviation deviation, NlpEquation penalty, PenaltyMode mode)
		{
			this.AddLimit(-1, limit, 0, weight, null, penalty, mode);
		}

		public void AddMinimum(double limit, double weight, NlpVariable weightVariable, PenaltyDeviation deviation, NlpEquation penalty, PenaltyMode mode)
		{
			this.AddLimit(-1, null, limit, weight, weightVariable, penalty, mode);
		}

		public void AddMinimum(NlpVariable limit, double weight, NlpVariable weightVariable, PenaltyDeviation deviation, NlpEquation penalty, PenaltyMode mode)
		{
			this.AddLimit(-1, limit, 0, weight, weightVariable, penalty, mode);
		}

		/// <summary>Soft equality with target: this - target = up - down, both deviations penalised.</summary>
		public void AddEqual(NlpVariable target, double weight, PenaltyDeviation deviation, NlpEquation penalty, PenaltyMode mode)
		{
			if (this.SoftEquations == null)
			{
				this.SoftEquations = new NlpDictionary<NlpBase>();
			}

			string name = this.Name + "_SEQ" + this.Suffix(this.SoftEquations);

			this.EquationSet.AddSoftEquality(this.SoftEquations, name, 1, this, 1, target, weight, penalty, mode, this);
		}

		/// <summary>
		/// direction 1: this - d &lt;= limit; -1: this + d &gt;= limit (limit = limitVariable when given, else
		/// the constant); the penalty gets weight [* weightVariable] * d [* d].
		/// </summary>
		private void AddLimit(int direction, NlpVariable limitVariable, double limit, double weight, NlpVariable weightVariable, NlpEquation penalty, PenaltyMode mode)
		{
			if (penalty == null)
			{
				throw new ArgumentNullException("penalty", this.Name);
			}

			NlpDictionary<NlpBase> items = direction > 0 ? (this.SoftMaximum = this.SoftMaximum ?? new NlpDictionary<NlpBase>())
				: (this.SoftMinimum = this.SoftMinimum ?? new NlpDictionary<NlpBase>());

			string name = this.Name + (direction > 0 ? "_SMAX" : "_SMIN") + this.Suffix(items);
			double bound = limitVariable == null ? limit : limitVariable.Default;

			NlpVariable d = this.EquationSet.CreateDeviation(name, Math.Max(0, direction * (this.Default - bound)), this.Typical, this);
			NlpEquation row = this.EquationSet.CreateEquation(name, direction > 0 ? NlpEquationType.LessOrEqual : NlpEquationType.GreaterOrEqual,
				limitVariable == null ? limit : 0).AddTerm(1, this).AddTerm(-direction, d);

			if (limitVariable != null)
			{
				row.AddTerm(-1, limitVariable);
			}

			this.EquationSet.Tagged(row, this);
			items.Add(d);
			items.Add(row);
			NlpEquationSet.AddPenaltyTerm(penalty, weight, weightVariable, d, mode);
		}

		private string Suffix(NlpDictionary<NlpBase> items)
		{
			return items.Count == 0 ? "" : items.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
