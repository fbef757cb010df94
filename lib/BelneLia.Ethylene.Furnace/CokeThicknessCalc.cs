using System;
using System.Collections.Generic;
using MathNet.Numerics.RootFinding;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// The tube metal temperature that the correlations give for a coke thickness, the other
	/// inputs held, and the coke thickness at which it reaches a given temperature.
	/// </summary>
	public class CokeThicknessCalc
	{
		private const int CokeThicknessInput = 4;

		private readonly CorrelationFormulaSet _correlations;
		private readonly List<double> _inputs;
		private readonly double _tubeMetalTemperature;
		private readonly double _bias;

		/// <summary>
		/// Holds the correlations, their inputs, the temperature sought and the tube metal
		/// temperature bias (correlated minus actual).
		/// </summary>
		public CokeThicknessCalc(CorrelationFormulaSet correlations, List<double> inputs, double tubeMetalTemperature, double bias)
		{
			_correlations = correlations;
			_inputs = inputs;
			_tubeMetalTemperature = tubeMetalTemperature;
			_bias = bias;
		}

		/// <summary>
		/// The correlated maximum tube metal temperature at the given coke thickness, less the bias;
		/// NaN when there is no correlation for it. The correlations keep their data.
		/// </summary>
		public double CalculateTubeMetalTemperature(double cokeThickness)
		{
			CorrelationFormula formula = _correlations.Correlation((int)FurnaceSupport.OutputIndex.MaxTMT);
			if (formula == null)
			{
				return Double.NaN;
			}
			double[] data = _correlations.Data;
			try
			{
				List<double> inputs = new List<double>(_inputs);
				inputs[CokeThicknessInput] = cokeThickness;
				_correlations.SetData(inputs);
				return formula.Value() - _bias;
			}
			finally
			{
				_correlations.Data = data;
			}
		}

		/// <summary>
		/// The coke thickness (possibly negative) at which the correlated tube metal temperature less
		/// the bias equals the given one; NaN when none is found.
		/// </summary>
		public static double CalculateCokeThicknessForTubeMetalTemperature(CorrelationFormulaSet correlations, List<double> inputs,
			double tubeMetalTemperature, double bias)
		{
			CokeThicknessCalc calc = new CokeThicknessCalc(correlations, inputs, tubeMetalTemperature, bias);
			return calc.Solve();
		}

		private double Solve()
		{
			Func<double, double> residual = x => CalculateTubeMetalTemperature(x) - _tubeMetalTemperature;
			double lower = _correlations.Minimum[CokeThicknessInput];
			double upper = _correlations.Maximum[CokeThicknessInput];
			if (upper <= lower)
			{
				upper = lower + 0.001;
			}
			double root;
			if (Double.IsNaN(residual(lower)) || !ZeroCrossingBracketing.Expand(residual, ref lower, ref upper, 1.6, 50) ||
				!Brent.TryFindRoot(residual, lower, upper, 1e-11, 100, out root))
			{
				return Double.NaN;
			}
			return root;
		}
	}
}
