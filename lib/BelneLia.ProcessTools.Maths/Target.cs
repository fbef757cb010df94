using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Optimization;
using MathNet.Numerics.Optimization.ObjectiveFunctions;

namespace BelneLia.ProcessTools.Maths
{
	/// <summary>
	/// Bounded optimiser: maximises <see cref="Calculate"/> over the <see cref="Variables"/>, each kept
	/// within its minimum and maximum (BFGS-B with a forward difference gradient).
	/// </summary>
	public class Target
	{
		/// <summary>Returns the value to maximise for the candidate variable values.</summary>
		public delegate double CalculateDelegate(double[] variables);
		/// <summary>Called at each new best value; an exception thrown from it cancels the run.</summary>
		public delegate void ProgressDelegate(Target target, int iterations, double objective, double[] variables);

		private readonly List<TargetVariable> _variables = new List<TargetVariable>();
		private double[] _best;
		private double _bestValue;

		/// <summary>Constructor</summary>
		public Target()
		{
			this.Tolerance = 1e-4;
			this.IterationLimit = 100;
		}

		/// <summary>The variables, in the order of the candidate arrays.</summary>
		public List<TargetVariable> Variables
		{
			get { return this._variables; }
		}

		/// <summary>Convergence tolerance on the variables (scaled by their range) and the objective.</summary>
		public double Tolerance { get; set; }

		/// <summary>Maximum number of iterations of <see cref="Execute"/>.</summary>
		public int IterationLimit { get; set; }

		/// <summary>Iterations taken by the last <see cref="Execute"/>.</summary>
		public int Iterations { get; private set; }

		/// <summary>Calls made to <see cref="Calculate"/> by the last <see cref="Execute"/>.</summary>
		public int CalculateCount { get; private set; }

		/// <summary>The objective, maximised.</summary>
		public CalculateDelegate Calculate { get; set; }

		/// <summary>The progress callback.</summary>
		public ProgressDelegate Progress { get; set; }

		/// <summary>
		/// Runs the optimisation from each variable's <see cref="TargetVariable.Final"/> (recorded in
		/// <see cref="TargetVariable.Initial"/>) and leaves the best point found in Final. An exception
		/// thrown by the progress callback ends the run with an <see cref="OperationCanceledException"/>.
		/// </summary>
		public void Execute()
		{
			int n = this._variables.Count;
			Vector<double> lower = Vector<double>.Build.Dense(n), upper = Vector<double>.Build.Dense(n), scale = Vector<double>.Build.Dense(n), start = Vector<double>.Build.Dense(n);
			for (int i = 0; i < n; i++)
			{
				TargetVariable v = this._variables[i];
				lower[i] = Math.Min(v.Minimum, v.Maximum);
				upper[i] = Math.Max(v.Minimum, v.Maximum);
				// the minimiser works on variables scaled to [0, 1]
				scale[i] = upper[i] > lower[i] ? upper[i] - lower[i] : 1.0;
				v.Initial = Math.Max(lower[i], Math.Min(upper[i], v.Final));
				start[i] = (v.Initial - lower[i]) / scale[i];
			}
			this.Iterations = this.CalculateCount = 0;
			this._best = null;
			Func<Vector<double>, double[]> unscale = u =>
			{
				double[] x = new double[n];
				for (int i = 0; i < n; i++)
				{
					x[i] = Math.Max(lower[i], Math.Min(upper[i], lower[i] + u[i] * scale[i]));
				}
				return x;
			};
			Exception callbackError = null;
			bool cancelled = false;
			Func<Vector<double>, double> evaluate = u =>
			{
				double[] x = unscale(u);
				double value;
				try
				{
					value = this.Calculate((double[])x.Clone());
				}
				catch (Exception e)
				{
					callbackError = e;
					throw;
				}
				this.CalculateCount++;
				if (double.IsNaN(value))
				{
					return double.MaxValue;
				}
				if (this._best == null || value > this._bestValue)
				{
					this._best = x;
					this._bestValue = value;
					try
					{
						if (this.Progress != null)
						{
							this.Progress(this, this.CalculateCount, value, (double[])x.Clone());
						}
					}
					catch (Exception e)
					{
						callbackError = e;
						cancelled = true;
						throw;
					}
				}
				return -value;
			};
			try
			{
				if (n == 0)
				{
					evaluate(start);
				}
				else
				{
					Vector<double> zero = Vector<double>.Build.Dense(n), one = Vector<double>.Build.Dense(n, 1.0);
					IObjectiveFunction objective = new ForwardDifferenceGradientObjectiveFunction(ObjectiveFunction.Value(evaluate), zero, one, 1e-4, 1e-6);
					BfgsBMinimizer minimizer = new BfgsBMinimizer(this.Tolerance, this.Tolerance, this.Tolerance, Math.Max(1, this.IterationLimit));
					this.Iterations = minimizer.FindMinimum(objective, zero, one, start).Iterations;
				}
			}
			catch (Exception e)
			{
				this.SetFinal();
				if (cancelled)
				{
					throw new OperationCanceledException(callbackError.Message, callbackError);
				}
				if (callbackError != null)
				{
					System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(callbackError).Throw();
				}
				if (!(e is OptimizationException))
				{
					throw;
				}
				// the iteration limit or the line search ended the run: the best point found stands
				if (e is MaximumIterationsException)
				{
					this.Iterations = this.IterationLimit;
				}
			}
			this.SetFinal();
		}

		private void SetFinal()
		{
			if (this._best != null)
			{
				for (int i = 0; i < this._best.Length; i++)
				{
					this._variables[i].Final = this._best[i];
				}
			}
		}
	}
}
