/*
 * Builds and solves the stream line-up allocation as a nonlinear model in the XSLP engine, then
 * copies the solved stream flows and per-furnace flows into the base class outputs. Build turns
 * the current inputs into an equation set. Hard limits become variable bounds, and each soft
 * target adds a weighted deviation to one penalty variable. The Update methods change an input and
 * push new bounds into the built model through SetBounds, so no rebuild is needed before ReSolve.
 * CalculateXslp and ReSolve both use Calculate, which falls back to the plain fraction split when
 * the line-up is NoLP or no engine exists. Build must run before the model is solved, and Dispose
 * releases the engine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BelneLia.Ethylene.Maths.Nlp;
using BelneLia.Ethylene.Maths.Xlp;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// Manifold calculation whose stream line-ups are solved by the XSLP engine. The model: each
	/// stream's flow S (within its limits, its input flow as a soft target) is split over the
	/// furnaces it may feed by fractions P that sum to one (locked fractions fixed, the others
	/// softly held at the manifold's and equal for the streams of one header); each furnace's feed
	/// F = sum of P * S stays within its limits; with load balancing the furnaces of one group
	/// take (softly) equal feeds. The objective is minus the penalties.
	/// </summary>
	public class ManifoldXslpCalc : ManifoldCalc, IDisposable
	{
		/// <summary>
		/// Penalty weights per unit of deviation: a unit of stream flow off target costs 1, and a
		/// unit of feed difference within a load balance group costs 0.1. FractionWeight is
		/// multiplied by the stream's flow in Build, so a fraction deviation is costed in flow
		/// terms.
		/// </summary>
		private const double StreamWeight = 1, FractionWeight = 0.01, LoadBalanceWeight = 0.1;

		private readonly IMessage _log;
		private readonly string _name;
		private readonly ManifoldSettings _settings;
		/// <summary>
		/// Index of each stream's header into the columns of _inputHeaderManifold.
		/// </summary>
		private readonly int[] _inputStreamHeader;
		private readonly bool[,] _inputHeaderManifold;
		private LPType _lpType;
		/// <summary>
		/// Engine and model variables, so the Update methods and Calculate can reach them after
		/// Build; a P variable stays null where the stream never feeds the furnace.
		/// </summary>
		private XlpSolver _solver;
		private NlpVariable[] _streamFlow, _streamTarget, _furnaceFlow;
		private NlpVariable[,] _split;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="furnaceCount">Number of furnaces</param>
		/// <param name="streamCount">Number of feed streams</param>
		/// <param name="headerCount">Number of active feed headers</param>
		/// <param name="log">Message log</param>
		/// <param name="name">Name of the furnace bank</param>
		/// <param name="settings">Solver settings for the manifold</param>
		public ManifoldXslpCalc(int furnaceCount, int streamCount, int headerCount, IMessage log, string name, ManifoldSettings settings)
			: base(furnaceCount, streamCount)
		{
			this._log = log;
			this._name = name;
			this._settings = settings;
			this._inputStreamHeader = new int[streamCount];
			this._inputHeaderManifold = new bool[furnaceCount, headerCount];
		}

		/// <summary>Header of each stream (-1 for none).</summary>
		public int[] InputStreamHeader
		{
			get { return this._inputStreamHeader; }
		}

		/// <summary>Whether a header feeds a furnace [furnace, header].</summary>
		public bool[,] InputHeaderManifold
		{
			get { return this._inputHeaderManifold; }
		}

		/// <summary>The engine holding the allocation model; null for <see cref="ManifoldCalc.LPType.NoLP"/>.</summary>
		public XlpSolver Solver
		{
			get { return this._solver; }
		}

		/// <summary>
		/// Builds the allocation model from the inputs (no model for NoLP).
		/// </summary>
		public void Build(LPType lpType)
		{
			// The type is stored before the engine is released, so that Calculate falls back to
			// the fraction split after a NoLP build.
			this._lpType = lpType;
			this.Dispose();

			if (lpType == LPType.NoLP)
			{
				return;
			}

			int furnaceCount = this.InputFurnaceFlow.Length;
			int streamCount = this.InputStreamFlow.Length;
			NlpEquationSet equations = new NlpEquationSet();
			equations.BeginBuild();
			// The PENALTY equation starts as 0 = -PENALTY. Each soft target adds its weighted
			// deviation to it, so PENALTY equals their total.
			NlpVariable penalty = equations.CreateVariable("PENALTY", -1E20, 1E20, 0, 1);
			NlpEquation penaltyEquation = equations.CreateEquation("PENALTY", NlpEquationType.Equal, 0).AddTerm(-1, penalty);
			equations.CreateEquation("OBJ", NlpEquationType.Objective, 0).AddTerm(-1, penalty);

			this._streamFlow = new NlpVariable[streamCount];
			this._streamTarget = new NlpVariable[streamCount];
			this._furnaceFlow = new NlpVariable[furnaceCount];
			this._split = new NlpVariable[furnaceCount, streamCount];
			NlpVariable[,] headerSplit = new NlpVariable[furnaceCount, this._inputHeaderManifold.GetLength(1)];

			for (int streamIndex = 0; streamIndex < streamCount; ++streamIndex)
			{
				// Typical magnitude of the stream, never below 1: a flow of 0.3 gives 1, and a
				// flow of -250 gives 250.
				double typical = Math.Max(1, Math.Abs(this.InputStreamFlow[streamIndex]));
				// Taking the min and max of the limits keeps the range valid even when the limits
				// are swapped.
				this._streamFlow[streamIndex] = equations.CreateVariable(Name("S", streamIndex), Math.Min(this.InputStreamMinimumFlow[streamIndex], this.InputStreamMaximumFlow[streamIndex]),
					Math.Max(this.InputStreamMinimumFlow[streamIndex], this.InputStreamMaximumFlow[streamIndex]), this.InputStreamFlow[streamIndex], typical);
				// T is fixed at the input flow by equal bounds. UpdateStreamFlow can then move the
				// target by bounds alone, and AddEqual costs any gap between S and T.
				this._streamTarget[streamIndex] = equations.CreateVariable(Name("T", streamIndex), this.InputStreamFlow[streamIndex], this.InputStreamFlow[streamIndex], this.InputStreamFlow[streamIndex], typical);
				this._streamFlow[streamIndex].AddEqual(this._streamTarget[streamIndex], StreamWeight, PenaltyDeviation.Subtract, penaltyEquation, PenaltyMode.Linear);
			}

			for (int furnaceIndex = 0; furnaceIndex < furnaceCount; ++furnaceIndex)
			{
				for (int headerIndex = 0; headerIndex < headerSplit.GetLength(1); ++headerIndex)
				{
					if (this._inputHeaderManifold[furnaceIndex, headerIndex])
					{
						// One shared fraction for each furnace and header, created only where the
						// header feeds the furnace.
						headerSplit[furnaceIndex, headerIndex] = equations.CreateVariable(Name("H", furnaceIndex, headerIndex), 0, 1, 0.5, 1);
					}
				}

				for (int streamIndex = 0; streamIndex < streamCount; ++streamIndex)
				{
					double fraction = this.InputManifold[furnaceIndex, streamIndex];
					if (fraction > 0)
					{
						bool locked = this.InputManifoldLocks[furnaceIndex, streamIndex];
						// A variable exists only for a positive fraction. A locked fraction is
						// pinned by equal bounds, and an unlocked one ranges from 0 to 1, starting
						// at the manifold value.
						NlpVariable split = this._split[furnaceIndex, streamIndex] = equations.CreateVariable(Name("P", furnaceIndex, streamIndex), locked ? fraction : 0, locked ? fraction : 1, fraction, 1);
						int headerIndex = this._inputStreamHeader[streamIndex];
						if (!locked)
						{
							// The maximum and minimum at the same fraction make a two-sided soft
							// target. For example, with a stream flow of 500 the weight is 5, so a
							// fraction off by 0.1 costs 0.5.
							double weight = FractionWeight * Math.Max(1, Math.Abs(this.InputStreamFlow[streamIndex]));
							split.AddMaximum(fraction, weight, PenaltyDeviation.Subtract, penaltyEquation, PenaltyMode.Linear);
							split.AddMinimum(fraction, weight, PenaltyDeviation.Subtract, penaltyEquation, PenaltyMode.Linear);
							// HP ties each unlocked fraction to the furnace's header fraction, so
							// streams of one header split equally. It is skipped when the header
							// does not feed this furnace.
							if (headerIndex >= 0 && headerSplit[furnaceIndex, headerIndex] != null)
							{
								equations.CreateEquation(Name("HP", furnaceIndex, streamIndex), NlpEquationType.Equal, 0).AddTerm(1, split).AddTerm(-1, headerSplit[furnaceIndex, headerIndex]);
							}
						}
					}
				}
			}

			for (int streamIndex = 0; streamIndex < streamCount; ++streamIndex)
			{
				// The SUM equation is created at the first split found, so a stream that feeds no
				// furnace gets no equation demanding that its fractions sum to one.
				NlpEquation sum = null;
				for (int furnaceIndex = 0; furnaceIndex < furnaceCount; ++furnaceIndex)
				{
					if (this._split[furnaceIndex, streamIndex] != null)
					{
						sum = (sum ?? equations.CreateEquation(Name("SUM", streamIndex), NlpEquationType.Equal, 1)).AddTerm(1, this._split[furnaceIndex, streamIndex]);
					}
				}
			}

			// Maps each group to its first furnace's F. Every later member is tied to that first
			// one, so a group of three gives two penalty links.
			Dictionary<int, NlpVariable> groups = new Dictionary<int, NlpVariable>();
			for (int furnaceIndex = 0; furnaceIndex < furnaceCount; ++furnaceIndex)
			{
				// The start value is clamped into the limits: with limits 10 and 50 and a
				// requested flow of 0, F starts at 10.
				double minimum = Math.Min(this.InputFurnaceMinimumFlow[furnaceIndex], this.InputFurnaceMaximumFlow[furnaceIndex]);
				double maximum = Math.Max(this.InputFurnaceMinimumFlow[furnaceIndex], this.InputFurnaceMaximumFlow[furnaceIndex]);
				NlpVariable flow = this._furnaceFlow[furnaceIndex] = equations.CreateVariable(Name("F", furnaceIndex), minimum, maximum,
					Math.Max(minimum, Math.Min(maximum, this.InputFurnaceFlow[furnaceIndex])), Math.Max(1, maximum));
				// Feed balance -F + sum of P * S = 0; each term is a product of two variables.
				NlpEquation feed = equations.CreateEquation(Name("F", furnaceIndex), NlpEquationType.Equal, 0).AddTerm(-1, flow);
				for (int streamIndex = 0; streamIndex < streamCount; ++streamIndex)
				{
					if (this._split[furnaceIndex, streamIndex] != null)
					{
						feed.AddTerm(1, this._split[furnaceIndex, streamIndex], this._streamFlow[streamIndex]);
					}
				}

				int group = this.InputFurnaceLoadBalanceGroup[furnaceIndex];
				NlpVariable first;
				if (lpType == LPType.ExtendedLP_LoadBalance && group > 0)
				{
					if (groups.TryGetValue(group, out first))
					{
						flow.AddEqual(first, LoadBalanceWeight, PenaltyDeviation.Subtract, penaltyEquation, PenaltyMode.Linear);
					}
					else
					{
						groups.Add(group, flow);
					}
				}
			}

			equations.EndBuild();
			equations.SetScale(ScalingMode.Physical, false, ScalingMode.Physical);
			// Settings are copied before the engine's Build so that they apply to it.
			this._solver = new XlpSolver(this._name + " manifold");
			foreach (KeyValuePair<string, string> setting in this._settings)
			{
				this._solver.Settings[setting.Key] = setting.Value;
			}
			this._solver.Build(equations, this._log);
		}

		/// <summary>
		/// Calculates the allocation: split by the fractions for NoLP, else solved from the model's
		/// starting values.
		/// </summary>
		public void CalculateXslp()
		{
			this.Calculate(false);
		}

		/// <summary>
		/// Calculates again after the flows and limits were updated, from the last solution.
		/// </summary>
		public void ReSolve()
		{
			this.Calculate(true);
		}

		public void UpdateFurnaceFlow(int furnaceIndex, double value)
		{
			// Changes only the input. The NoLP split uses it, but the model takes it only as F's
			// start value at the next Build.
			this.InputFurnaceFlow[furnaceIndex] = value;
		}

		public void UpdateFurnaceMaximumFlow(int furnaceIndex, double value)
		{
			this.InputFurnaceMaximumFlow[furnaceIndex] = value;
			this.SetBounds(this._furnaceFlow, furnaceIndex, this.InputFurnaceMinimumFlow[furnaceIndex], value);
		}

		public void UpdateFurnaceMinimumFlow(int furnaceIndex, double value)
		{
			this.InputFurnaceMinimumFlow[furnaceIndex] = value;
			this.SetBounds(this._furnaceFlow, furnaceIndex, value, this.InputFurnaceMaximumFlow[furnaceIndex]);
		}

		public void UpdateStreamFlow(int streamIndex, double value)
		{
			this.InputStreamFlow[streamIndex] = value;
			// Both bounds of T move, which shifts the stream's soft target.
			this.SetBounds(this._streamTarget, streamIndex, value, value);
		}

		public void UpdateStreamMaximumFlow(int streamIndex, double value)
		{
			this.InputStreamMaximumFlow[streamIndex] = value;
			this.SetBounds(this._streamFlow, streamIndex, this.InputStreamMinimumFlow[streamIndex], value);
		}

		public void UpdateStreamMinimumFlow(int streamIndex, double value)
		{
			this.InputStreamMinimumFlow[streamIndex] = value;
			this.SetBounds(this._streamFlow, streamIndex, value, this.InputStreamMaximumFlow[streamIndex]);
		}

		/// <summary>Releases the engine.</summary>
		public void Dispose()
		{
			if (this._solver != null)
			{
				this._solver.Dispose();
				this._solver = null;
			}
		}

		/// <summary>
		/// For example, Name("P", 2, 5) gives "P2_5"; invariant culture keeps the digits
		/// independent of locale.
		/// </summary>
		private static string Name(string prefix, params int[] indices)
		{
			return prefix + string.Join("_", Array.ConvertAll(indices, i => i.ToString(CultureInfo.InvariantCulture)));
		}

		private void SetBounds(NlpVariable[] variables, int index, double minimum, double maximum)
		{
			// Before any LP build, or after Dispose, only the input arrays change.
			if (this._solver != null)
			{
				NlpVariable variable = variables[index];
				variable.Minimum = Math.Min(minimum, maximum);
				variable.Maximum = Math.Max(minimum, maximum);
				// Keeps the start value inside the new range: a default of 40 with new limits 0
				// and 30 becomes 30.
				variable.Default = Math.Max(variable.Minimum, Math.Min(variable.Maximum, variable.Default));
				this._solver.UpdateVariableBounds(variable);
			}
		}

		private void Calculate(bool again)
		{
			// The solver is also null when Build was never called or the engine was disposed.
			if (this._lpType == LPType.NoLP || this._solver == null)
			{
				this.CalculateNoLP();
			}
			else
			{
				// ReSolve starts from the engine's last solution, and Solve starts from the
				// variables' start values.
				int status = again ? this._solver.ReSolve() : this._solver.Solve();
				for (int streamIndex = 0; streamIndex < this.OutputStreamFlow.Length; ++streamIndex)
				{
					// Outputs are written before the status is checked, so after a failure they
					// hold the engine's last values while the exception is still raised.
					double flow = this._streamFlow[streamIndex].VariableValue(this._solver);
					this.OutputStreamFlow[streamIndex] = flow;
					for (int furnaceIndex = 0; furnaceIndex < this.InputFurnaceFlow.Length; ++furnaceIndex)
					{
						NlpVariable split = this._split[furnaceIndex, streamIndex];
						this.OutputManifoldFlows[furnaceIndex, streamIndex] = split == null ? 0 : split.VariableValue(this._solver) * flow;
					}
				}

				// An empty message means the status is not an error.
				string error = XlpSolver.ErrorMessage(status);
				if (error.Length > 0)
				{
					throw new InvalidOperationException(this._name + ": " + error);
				}
			}

			// Logs, for each furnace and stream pair, the input fraction against the computed flow
			// and the stream's total flow.
			if (this.Debug && this._log != null)
			{
				for (int furnaceIndex = 0; furnaceIndex < this.InputFurnaceFlow.Length; ++furnaceIndex)
				{
					for (int streamIndex = 0; streamIndex < this.OutputStreamFlow.Length; ++streamIndex)
					{
						this._log.Log(MessageType.Debug, string.Format(CultureInfo.InvariantCulture, "{0} manifold ({1}): furnace {2} stream {3}: fraction {4:G6}, flow {5:G6} of {6:G6}",
							this._name, this._lpType, furnaceIndex, streamIndex, this.InputManifold[furnaceIndex, streamIndex], this.OutputManifoldFlows[furnaceIndex, streamIndex], this.OutputStreamFlow[streamIndex]));
					}
				}
			}
		}
	}
}
