using System;
using System.Collections.Generic;
using System.Globalization;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// The correlation of one output: the sum of its factors, which is the logarithm of the output
	/// when the correlation is in the log domain.
	/// </summary>
	public class CorrelationFormula
	{
		private readonly CorrelationFormulaSet _set;
		private readonly int _outputIndex;
		private readonly bool _isLogDomain;
		private readonly List<CorrelationFactor> _factors = new List<CorrelationFactor>();

		internal CorrelationFormula(CorrelationFormulaSet set, int outputIndex, bool isLogDomain)
		{
			_set = set;
			_outputIndex = outputIndex;
			_isLogDomain = isLogDomain;
		}

		public IList<CorrelationFactor> Factor
		{
			get { return _factors; }
		}

		internal List<CorrelationFactor> Factors
		{
			get { return _factors; }
		}

		public int Count
		{
			get { return _factors.Count; }
		}

		public bool IsLogDomain
		{
			get { return _isLogDomain; }
		}

		/// <summary>The name of the output.</summary>
		public string Output
		{
			get { return _set.Outputs[_outputIndex]; }
		}

		internal int OutputIndex
		{
			get { return _outputIndex; }
		}

		/// <summary>Whether the output is a component yield.</summary>
		public bool IsComposition
		{
			get { return FurnaceSupport.CompositionNames.Contains(Output); }
		}

		/// <summary>
		/// The output at the set's current data.
		/// </summary>
		public double Value()
		{
			return _isLogDomain ? Math.Exp(Sum()) : Sum();
		}

		/// <summary>
		/// The sum of coefficient * term1 * term2 over the factors.
		/// </summary>
		internal double Sum()
		{
			double sum = 0;
			foreach (CorrelationFactor factor in _factors)
			{
				sum += factor.Coefficient * factor.Term1.Value(_set) * factor.Term2.Value(_set);
			}
			return sum;
		}
	}

	/// <summary>
	/// A correlation built in code: the sum of other (linear-domain) correlations, put in the slot
	/// of the given output.
	/// </summary>
	public class CustomCorrelationFormula : CorrelationFormula
	{
		public CustomCorrelationFormula(CorrelationFormulaSet set, int outputIndex)
			: base(set, outputIndex, false)
		{
		}

		/// <summary>
		/// Adds the factors of a correlation to this one.
		/// </summary>
		public void Combine(CorrelationFormula formula)
		{
			if (formula.IsLogDomain)
			{
				throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Can't combine the log-domain correlation for {0}.", formula.Output));
			}
			Factors.AddRange(formula.Factor);
		}
	}

	/// <summary>
	/// One factor of a correlation: coefficient * term1 * term2.
	/// </summary>
	public class CorrelationFactor
	{
		private readonly double _coefficient;
		private readonly CorrelationTerm _term1;
		private readonly CorrelationTerm _term2;

		public CorrelationFactor(double coefficient, CorrelationTerm term1, CorrelationTerm term2)
		{
			_coefficient = coefficient;
			_term1 = term1;
			_term2 = term2;
		}

		public double Coefficient
		{
			get { return _coefficient; }
		}

		public CorrelationTerm Term1
		{
			get { return _term1; }
		}

		public CorrelationTerm Term2
		{
			get { return _term2; }
		}
	}

	/// <summary>
	/// What a correlation term refers to.
	/// </summary>
	public enum CorrelationTermType
	{
		/// <summary>The constant 1.</summary>
		Constant,
		Input,
		/// <summary>An input that the caller has already scaled (e.g. renormalised feed percentages).</summary>
		ScaledInput,
		/// <summary>A lump: the sum of some inputs.</summary>
		Lump,
		/// <summary>Another output, in that output's own domain (its logarithm for a log-domain one).</summary>
		ControlledOutput
	}

	/// <summary>
	/// The power applied to a term: "value", "sqr" or "cube".
	/// </summary>
	public class CorrelationModifier
	{
		private readonly string _modifier;
		private readonly int _power;

		private CorrelationModifier(string modifier, int power)
		{
			_modifier = modifier;
			_power = power;
		}

		public string Modifier
		{
			get { return _modifier; }
		}

		internal int Power
		{
			get { return _power; }
		}

		internal static CorrelationModifier Parse(string modifier)
		{
			switch (modifier)
			{
				case "value": return new CorrelationModifier(modifier, 1);
				case "sqr": return new CorrelationModifier(modifier, 2);
				case "cube": return new CorrelationModifier(modifier, 3);
				default: throw new FormatException(String.Format(CultureInfo.CurrentCulture, "Unknown correlation modifier '{0}'.", modifier));
			}
		}
	}

	/// <summary>
	/// One term of a correlation factor.
	/// </summary>
	public class CorrelationTerm
	{
		internal static readonly CorrelationTerm Constant = new CorrelationTerm(CorrelationTermType.Constant, 0, "value");

		private readonly CorrelationTermType _type;
		private readonly int _index;
		private readonly CorrelationModifier _modifier;

		public CorrelationTerm(CorrelationTermType type, int index, string modifier)
		{
			_type = type;
			_index = index;
			_modifier = CorrelationModifier.Parse(modifier);
		}

		public CorrelationTermType Type
		{
			get { return _type; }
		}

		/// <summary>Index of the input, lump or output referred to.</summary>
		public int Index
		{
			get { return _index; }
		}

		public bool IsConstant
		{
			get { return _type == CorrelationTermType.Constant; }
		}

		public CorrelationModifier Modifier
		{
			get { return _modifier; }
		}

		internal bool UsesInput(int index)
		{
			return (_type == CorrelationTermType.Input || _type == CorrelationTermType.ScaledInput) && _index == index;
		}

		/// <summary>
		/// The term at the set's current data; an output without a correlation gives NaN.
		/// </summary>
		internal double Value(CorrelationFormulaSet set)
		{
			double value;
			switch (_type)
			{
				case CorrelationTermType.Constant:
					return 1.0;
				case CorrelationTermType.Input:
				case CorrelationTermType.ScaledInput:
					value = set.Data[_index];
					break;
				case CorrelationTermType.Lump:
					value = 0;
					foreach (int input in set.Lumps[_index].Indices)
					{
						value += set.Data[input];
					}
					break;
				default:
					CorrelationFormula output = set.Correlation(_index);
					value = output == null ? Double.NaN : output.Sum();
					break;
			}
			return Math.Pow(value, _modifier.Power);
		}
	}
}
