// How the solver reads an equation set (all members below are public or internal to this assembly):
//
// - Variables: NlpEquationSet.Variables.Values (IList<NlpVariable>, creation order). Each NlpVariable
//   has Minimum, Maximum (hard bounds; +-1E20 means unbounded; Minimum == Maximum fixes it), Default
//   (the starting point), Typical, Scale (internal; 1, or |Typical| after SetScale), Type (Hard,
//   Free, Input, CLP: markers only, the bounds hold for all) and Index (internal; its position in
//   Variables.Values, set by EndBuild). The solver writes the values it finds to the internal field
//   NlpVariable.Solution (all variables, after every Solve/ReSolve, even a failed one; NaN until
//   then); VariableValue(solver) returns it, or Default while the solver is null or it is NaN.
// - Equations: NlpEquationSet.Equations.Values (IList<NlpEquation>, creation order, Index set by
//   EndBuild). Each reads  sum of Terms  (Type)  Rhs,  Type being (internal) Equal (=), LessOrEqual
//   (<=), GreaterOrEqual (>=) or Objective; Rhs (internal) is the constant given to CreateEquation.
// - Terms: NlpEquationTerm.Coefficient times the product of term[0] .. term[Count - 1] (a variable
//   may appear twice: d * d), or a constant when Count == 0; when the internal IsExp is true the term
//   is Coefficient * exp(term[0]) (Count == 1).
// - Objective: NlpEquationSet.Objective (internal) is the Objective equation, or null (PIMS builds,
//   which are square or feasibility problems). Its sum of terms is to be MAXIMISED; its Rhs means
//   nothing. The plant build writes OBJ = OBJECTIVE, where the row "OBJECTIVE" (an ordinary Equal
//   row) defines OBJECTIVE = value - sum(factor * penalty variable).
// - Penalties: a penalty equation is an ordinary Equal row  0 = -P + sum(weighted deviations)  that
//   defines the penalty variable P; NlpEquation.IsPenalty (internal) is true for those that soft
//   limits or tears wrote to. A soft limit (NlpVariable.AddMaximum/AddMinimum/AddEqual) adds, as
//   ordinary variables and rows:
//     deviation variables d >= 0 (bounds 0 .. 1E20), named <variable>_SMAX[n] / _SMIN[n] /
//     _SEQ[n]_UP and _DN, <tear>_TEAR_UP and _DN;
//     a row  v - d <= L  (maximum),  v + d >= L  (minimum),  f1 v1 - f2 v2 - up + down = 0
//     (equality or tear), where a variable limit L appears as a term -1 * L with Rhs 0;
//     a term in the penalty equation: weight * d (Linear) or weight * d * d (Squared), times the
//     weight variable when one was given (weight * W * d ...).
//   So the whole model is a plain NLP: maximise the objective subject to the rows and bounds; at
//   the optimum each d is the amount by which its limit is crossed.
// - Scaling: after SetScale, NlpBase.Scale (internal) holds |Typical| for a variable and the largest
//   |term| at typical values for an equation (1 where that is zero); the solver may use or ignore it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.Ethylene.Maths.Nlp
{
	/// <summary>
	/// A nonlinear model: variables, equations over them, and named transfer collections of variables.
	/// </summary>
	public class NlpEquationSet
	{
		private readonly NlpDictionary<NlpVariable> _variables = new NlpDictionary<NlpVariable>();
		private readonly NlpDictionary<NlpEquation> _equations = new NlpDictionary<NlpEquation>();
		private readonly Dictionary<string, NlpDictionary> _collections = new Dictionary<string, NlpDictionary>(StringComparer.OrdinalIgnoreCase);

		public NlpDictionary<NlpVariable> Variables
		{
			get { return this._variables; }
		}

		public NlpDictionary<NlpEquation> Equations
		{
			get { return this._equations; }
		}

		public IDictionary<string, NlpDictionary> Collections
		{
			get { return this._collections; }
		}

		/// <summary>When set, the deviation variables and rows of soft limits and tears take the Tag of their variable.</summary>
		public bool PropogateTags { get; set; }

		/// <summary>The equation to maximise, or null.</summary>
		internal NlpEquation Objective
		{
			get { return this._equations.Values.LastOrDefault(e => e.Type == NlpEquationType.Objective); }
		}

		/// <summary>Starts a new model: all variables, equations and collections are dropped.</summary>
		public void BeginBuild()
		{
			this._variables.Clear();
			this._equations.Clear();
			this._collections.Clear();
		}

		/// <summary>Ends the build: numbers the variables and equations in their order.</summary>
		public void EndBuild()
		{
			for (int i = 0; i < this._variables.Count; ++i)
			{
				this._variables.Values[i].Index = i;
			}

			for (int i = 0; i < this._equations.Count; ++i)
			{
				this._equations.Values[i].Index = i;
			}
		}

		public NlpVariable CreateVariable(string name, double minimum, double maximum, double defaultValue)
		{
			return this.CreateVariable(name, minimum, maximum, defaultValue, 1);
		}

		public NlpVariable CreateVariable(string name, double minimum, double maximum, double defaultValue, double typical)
		{
			NlpVariable result = new NlpVariable(this, name, minimum, maximum, defaultValue, typical);

			this._variables.Add(result);

			return result;
		}

		/// <summary>An equation: sum of terms (type) constant.</summary>
		public NlpEquation CreateEquation(string name, NlpEquationType type, double constant)
		{
			NlpEquation result = new NlpEquation(this, name, type, constant);

			this._equations.Add(result);

			return result;
		}

		/// <summary>A new transfer collection; a name already used returns that collection.</summary>
		public NlpDictionary CreateCollection(string name, NlpDictionary.TransferDirection direction)
		{
			NlpDictionary result;

			if (!this._collections.TryGetValue(name, out result))
			{
				this._collections.Add(name, result = new NlpDictionary(name, direction));
			}

			return result;
		}

		/// <summary>
		/// Tears a loop: factor1 * variable1 = factor2 * variable2 is allowed to fail at a linear
		/// price in the penalty equation, relativePenalty per unit of variable1's typical size.
		/// </summary>
		public void AddTornEquality(double factor1, NlpVariable variable1, double factor2, NlpVariable variable2, string tearName, double relativePenalty, NlpEquation penaltyEquation)
		{
			if (variable1.SoftEquations == null)
			{
				variable1.SoftEquations = new NlpDictionary<NlpBase>();
			}

			double typical = Math.Abs(variable1.Typical) > 0 ? Math.Abs(variable1.Typical) : 1;

			this.AddSoftEquality(variable1.SoftEquations, tearName + "_TEAR", factor1, variable1, factor2, variable2, relativePenalty / typical, penaltyEquation, PenaltyMode.Linear, variable1);
		}

		/// <summary>
		/// Sets the scale of every variable and equation (see the note at the top). With
		/// roundToPowerOfTen the scales are rounded to the nearest power of ten, which leaves the
		/// digits of scaled coefficients unchanged.
		/// </summary>
		public void SetScale(ScalingMode variableScaling, bool roundToPowerOfTen, ScalingMode equationScaling)
		{
			foreach (NlpVariable v in this._variables.Values)
			{
				v.Scale = NlpEquationSet.ScaleOf(Math.Abs(v.Typical), roundToPowerOfTen);
			}

			foreach (NlpEquation e in this._equations.Values)
			{
				double largest = 0;

				foreach (NlpEquationTerm term in e.Terms)
				{
					double size = Math.Abs(term.Coefficient);

					for (int i = 0; i < term.Count; ++i)
					{
						size *= term.IsExp ? Math.Exp(term[i].Typical) : Math.Abs(term[i].Typical);
					}

					largest = Math.Max(largest, size);
				}

				e.Scale = NlpEquationSet.ScaleOf(largest, roundToPowerOfTen);
			}
		}

		private static double ScaleOf(double size, bool roundToPowerOfTen)
		{
			if (!(size > 0) || double.IsInfinity(size))
			{
				return 1;
			}

			return roundToPowerOfTen ? Math.Pow(10, Math.Round(Math.Log10(size))) : size;
		}

		/// <summary>Writes f1 v1 - f2 v2 - up + down = 0 and charges weight * (up + down) [squared] to the penalty.</summary>
		internal void AddSoftEquality(NlpDictionary<NlpBase> items, string name, double factor1, NlpVariable variable1, double factor2, NlpVariable variable2, double weight, NlpEquation penalty, PenaltyMode mode, NlpVariable owner)
		{
			if (penalty == null)
			{
				throw new ArgumentNullException("penalty", name);
			}

			double difference = factor1 * variable1.Default - factor2 * variable2.Default;

			NlpVariable up = this.CreateDeviation(name + "_UP", Math.Max(0, difference), owner.Typical, owner);
			NlpVariable down = this.CreateDeviation(name + "_DN", Math.Max(0, -difference), owner.Typical, owner);
			NlpEquation row = this.CreateEquation(name, NlpEquationType.Equal, 0)
				.AddTerm(factor1, variable1).AddTerm(-factor2, variable2).AddTerm(-1, up).AddTerm(1, down);

			this.Tagged(row, owner);
			items.Add(up);
			items.Add(down);
			items.Add(row);
			NlpEquationSet.AddPenaltyTerm(penalty, weight, null, up, mode);
			NlpEquationSet.AddPenaltyTerm(penalty, weight, null, down, mode);
		}

		internal NlpVariable CreateDeviation(string name, double defaultValue, double typical, NlpVariable owner)
		{
			return this.Tagged(this.CreateVariable(name, 0, 1E20, defaultValue, typical), owner);
		}

		internal T Tagged<T>(T item, NlpVariable owner) where T : NlpBase
		{
			if (this.PropogateTags)
			{
				item.Tag = owner.Tag;
			}

			return item;
		}

		internal static void AddPenaltyTerm(NlpEquation penalty, double weight, NlpVariable weightVariable, NlpVariable deviation, PenaltyMode mode)
		{
			List<NlpVariable> variables = new List<NlpVariable>();

			if (weightVariable != null)
			{
				variables.Add(weightVariable);
			}

			variables.Add(deviation);

			if (mode == PenaltyMode.Squared)
			{
				variables.Add(deviation);
			}

			penalty.AddTerm(weight, variables);
			penalty.IsPenalty = true;
		}
	}
}
