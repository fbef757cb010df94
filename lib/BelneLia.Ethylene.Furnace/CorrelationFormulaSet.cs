// The correlations XML of a regression set (RegressionDataSet.CorrelationsXml), read by
// CorrelationFormulaSet.ReadRegressionSet. Names are those of the set's inputs and outputs
// (FurnaceSupport.StandardFurnaceInputs / StandardFurnaceOutputs), matched without regard to case;
// values are in internal units. For example:
//
//   <correlations>
//     <input name="Control" min="1090" max="1130"/>          range fitted for an input (IsPresent)
//     <input name="C2H6" min="0" max="100"/>
//     <lump inputs="C6H6,C7H8"/>                               lump 1: the sum of these inputs
//     <correlation output="COT">                               COT = 5 + 0.99 * Control
//       <factor coefficient="5"/>
//       <factor coefficient="0.99" term1="input:Control"/>
//     </correlation>
//     <correlation output="C2H4" log="true">                   ln(C2H4) = 3.2 + ... (log domain)
//       <factor coefficient="3.2"/>
//       <factor coefficient="0.002" term1="input:Control" term2="scaled:C2H6"/>
//       <factor coefficient="-1e-6" term1="input:Control:sqr"/>
//       <factor coefficient="0.01" term1="lump:1"/>
//       <factor coefficient="0.0001" term1="output:COT"/>
//     </correlation>
//   </correlations>
//
// A factor is coefficient * term1 * term2; a missing term is the constant 1. A term is
// "kind:name[:modifier]" with kind input, scaled (a scaled input), lump (1-based number) or output
// (a controlled output, taken in its own domain), and modifier value (default), sqr or cube.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// The regression correlations of one furnace: each output is a sum of factors over the inputs,
	/// lumps of inputs and other outputs; the fitted range of each input is kept with them.
	/// </summary>
	public class CorrelationFormulaSet
	{
		private readonly string[] _inputs;
		private readonly ReadOnlyCollection<string> _outputs;
		private readonly CorrelationFormula[] _formulas;
		private readonly List<CorrelationLump> _lumps = new List<CorrelationLump>();
		private readonly bool[] _isPresent;
		private readonly double[] _minimum;
		private readonly double[] _maximum;
		private double[] _data;

		public CorrelationFormulaSet(IList<string> inputs, IList<string> outputs)
		{
			_inputs = new List<string>(inputs).ToArray();
			_outputs = new ReadOnlyCollection<string>(new List<string>(outputs));
			_formulas = new CorrelationFormula[outputs.Count];
			_isPresent = new bool[_inputs.Length];
			_minimum = new double[_inputs.Length];
			_maximum = new double[_inputs.Length];
			_data = new double[_inputs.Length];
		}

		/// <summary>Names of the inputs.</summary>
		public string[] Inputs
		{
			get { return _inputs; }
		}

		/// <summary>Names of the outputs, one correlation slot each.</summary>
		public IList<string> Outputs
		{
			get { return _outputs; }
		}

		/// <summary>Whether the regression fitted a range for each input.</summary>
		public bool[] IsPresent
		{
			get { return _isPresent; }
		}

		/// <summary>Lower end of the fitted range of each input.</summary>
		public double[] Minimum
		{
			get { return _minimum; }
		}

		/// <summary>Upper end of the fitted range of each input.</summary>
		public double[] Maximum
		{
			get { return _maximum; }
		}

		/// <summary>The lumps (sums of inputs) that terms refer to by number.</summary>
		public IList<CorrelationLump> Lumps
		{
			get { return _lumps; }
		}

		/// <summary>Current input values, as set by SetData.</summary>
		internal double[] Data
		{
			get { return _data; }
			set { _data = value; }
		}

		/// <summary>
		/// Reads the correlations XML of a regression set (see the top of this file). Unless merge
		/// is set, the correlations, lumps and ranges read before are cleared first.
		/// </summary>
		public void ReadRegressionSet(string xml, bool merge)
		{
			if (!merge)
			{
				Array.Clear(_formulas, 0, _formulas.Length);
				Array.Clear(_isPresent, 0, _isPresent.Length);
				Array.Clear(_minimum, 0, _minimum.Length);
				Array.Clear(_maximum, 0, _maximum.Length);
				_lumps.Clear();
			}
			if (String.IsNullOrEmpty(xml))
			{
				return;
			}
			XPathNavigator root = new XPathDocument(new StringReader(xml)).CreateNavigator().SelectSingleNode("correlations");
			if (root == null)
			{
				throw new FormatException("The regression set has no correlations element.");
			}
			foreach (XPathNavigator input in root.Select("input"))
			{
				int index = InputIndex(input.GetAttribute("name", ""));
				_isPresent[index] = true;
				_minimum[index] = XmlConvert.ToDouble(input.GetAttribute("min", ""));
				_maximum[index] = XmlConvert.ToDouble(input.GetAttribute("max", ""));
			}
			foreach (XPathNavigator lump in root.Select("lump"))
			{
				List<int> indices = new List<int>();
				foreach (string name in lump.GetAttribute("inputs", "").Split(','))
				{
					indices.Add(InputIndex(name));
				}
				_lumps.Add(new CorrelationLump(indices));
			}
			foreach (XPathNavigator correlation in root.Select("correlation"))
			{
				int output = OutputIndex(correlation.GetAttribute("output", ""), true);
				string log = correlation.GetAttribute("log", "");
				CorrelationFormula formula = new CorrelationFormula(this, output, log.Length > 0 && XmlConvert.ToBoolean(log));
				foreach (XPathNavigator factor in correlation.Select("factor"))
				{
					formula.Factors.Add(new CorrelationFactor(XmlConvert.ToDouble(factor.GetAttribute("coefficient", "")),
						ReadTerm(factor.GetAttribute("term1", "")), ReadTerm(factor.GetAttribute("term2", ""))));
				}
				_formulas[output] = formula;
			}
		}

		private CorrelationTerm ReadTerm(string text)
		{
			if (text.Length == 0)
			{
				return CorrelationTerm.Constant;
			}
			string[] parts = text.Split(':');
			string modifier = parts.Length > 2 ? parts[2].Trim().ToLowerInvariant() : "value";
			switch (parts[0].Trim().ToLowerInvariant())
			{
				case "input":
					return new CorrelationTerm(CorrelationTermType.Input, InputIndex(parts[1]), modifier);
				case "scaled":
					return new CorrelationTerm(CorrelationTermType.ScaledInput, InputIndex(parts[1]), modifier);
				case "lump":
					return new CorrelationTerm(CorrelationTermType.Lump, XmlConvert.ToInt32(parts[1].Trim()) - 1, modifier);
				case "output":
					return new CorrelationTerm(CorrelationTermType.ControlledOutput, OutputIndex(parts[1], true), modifier);
				default:
					throw new FormatException(String.Format(CultureInfo.CurrentCulture, "Unknown correlation term '{0}'.", text));
			}
		}

		private int InputIndex(string name)
		{
			int? index = GetInputNameIndex(name.Trim());
			if (!index.HasValue)
			{
				throw new FormatException(String.Format(CultureInfo.CurrentCulture, "Unknown correlation input '{0}'.", name));
			}
			return index.Value;
		}

		private int OutputIndex(string name, bool required)
		{
			for (int i = 0; i < _outputs.Count; i++)
			{
				if (String.Compare(_outputs[i], name.Trim(), StringComparison.OrdinalIgnoreCase) == 0)
				{
					return i;
				}
			}
			if (required)
			{
				throw new FormatException(String.Format(CultureInfo.CurrentCulture, "Unknown correlation output '{0}'.", name));
			}
			return -1;
		}

		/// <summary>
		/// The index of the named input, or null when there is none.
		/// </summary>
		public int? GetInputNameIndex(string name)
		{
			for (int i = 0; i < _inputs.Length; i++)
			{
				if (String.Compare(_inputs[i], name, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return i;
				}
			}
			return null;
		}

		/// <summary>
		/// The correlation of an output, or null when the regression has none for it.
		/// </summary>
		public CorrelationFormula Correlation(int index)
		{
			return _formulas[index];
		}

		/// <summary>
		/// The correlation of the named output, or null when there is none.
		/// </summary>
		public CorrelationFormula Correlation(string output)
		{
			int index = OutputIndex(output, false);
			return index < 0 ? null : _formulas[index];
		}

		public void ClearCorrelation(int index)
		{
			_formulas[index] = null;
		}

		/// <summary>
		/// Puts a correlation in the slot of its output.
		/// </summary>
		public void SetCorrelation(CorrelationFormula formula)
		{
			_formulas[formula.OutputIndex] = formula;
		}

		/// <summary>
		/// Whether an input takes part in the correlations: a term names it or a lump holds it.
		/// </summary>
		public bool IsUsed(int index)
		{
			foreach (CorrelationLump lump in _lumps)
			{
				if (lump.Indices.Contains(index)) return true;
			}
			foreach (CorrelationFormula formula in _formulas)
			{
				if (formula == null) continue;
				foreach (CorrelationFactor factor in formula.Factor)
				{
					if (factor.Term1.UsesInput(index) || factor.Term2.UsesInput(index)) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sets the input values that the correlations are evaluated at.
		/// </summary>
		public void SetData(List<double> data)
		{
			_data = data.ToArray();
		}
	}

	/// <summary>
	/// A lump: the sum of some inputs.
	/// </summary>
	public class CorrelationLump
	{
		private readonly List<int> _indices;

		public CorrelationLump(List<int> indices)
		{
			_indices = indices;
		}

		/// <summary>Indices of the inputs summed.</summary>
		public IList<int> Indices
		{
			get { return _indices; }
		}
	}
}
