// Stand-in for the XSLP/XPress successive linear programming engine and its .NET adaptor
// (BelneLia.Ethylene.Maths.Xlp.XlpSolver), which cannot be had here. It really solves the equation
// set it is built from: residuals and an exact Jacobian from the terms; a projected Newton iteration
// for the equations (dense LU/QR through MathNet for small Jacobians, sparse elimination for large
// ones); and, when the set has an objective, a reduced-gradient ascent with restoration that
// maximises the objective (value less penalties) within the variables' bounds. It writes its own
// logs (XSLP_Control.log, xpress.log) in the temporary folder, its own .xlp text model and a free
// MPS file of the linear rows, and renders the equations as algebra.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths.Nlp;
using MathNet.Numerics.LinearAlgebra;

namespace BelneLia.Ethylene.Maths.Xlp
{
	/// <summary>
	/// Solver of an <see cref="NlpEquationSet"/>. Solve and ReSolve return a status that
	/// <see cref="ErrorMessage"/> turns into text (empty on success).
	/// </summary>
	public class XlpSolver : IDisposable
	{
		private const int Converged = 0, Infeasible = 1, NotBuilt = 2, NumericalFailure = 3;
		private const double Infinity = 1E20;
		/// <summary>Largest Jacobian (rows times columns) factorised densely; larger ones go to LSQR.</summary>
		private const long DenseLimit = 40000;

		private readonly string _name;
		private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();
		private NlpEquationSet _equationSet;
		private IMessage _log;
		private NlpVariable[] _variables;
		private Row[] _rows;
		private Row _objective;
		private double[] _lower, _upper, _scale, _x;

		private sealed class Row
		{
			internal NlpEquation Equation;
			internal NlpEquationType Type;
			internal double Rhs, Scale;
			internal double[] Coefficient;
			internal int[][] Columns;
			internal bool[] IsExp;
		}

		/// <summary>Constructor</summary>
		/// <param name="name">Problem name, used in the files and logs</param>
		public XlpSolver(string name)
		{
			this._name = name;
		}

		/// <summary>
		/// Control settings: XSLP_MAXITER (iteration limit, default 50) and XSLP_CTOL (tolerance on
		/// the scaled residuals, default 1E-6); others are recorded in the control log.
		/// </summary>
		public IDictionary<string, string> Settings
		{
			get { return this._settings; }
		}

		/// <summary>True while the solver holds a built model.</summary>
		public bool IsSolverReferenced
		{
			get { return this._rows != null; }
		}

		/// <summary>
		/// Takes the model: variables, rows and objective of the equation set.
		/// </summary>
		/// <param name="equationSet">The model</param>
		/// <param name="log">Where warnings go; may be null</param>
		public void Build(NlpEquationSet equationSet, IMessage log)
		{
			this._equationSet = equationSet;
			this._log = log;
			this._variables = equationSet.Variables.Values.ToArray();
			Dictionary<NlpVariable, int> index = new Dictionary<NlpVariable, int>();
			for (int i = 0; i < this._variables.Length; ++i)
			{
				index[this._variables[i]] = i;
			}
			List<Row> rows = new List<Row>();
			this._objective = null;
			foreach (NlpEquation equation in equationSet.Equations.Values)
			{
				NlpEquationTerm[] terms = equation.Terms.ToArray();
				Row row = new Row
				{
					Equation = equation, Type = equation.Type, Rhs = equation.Rhs,
					Scale = equation.Scale > 0 && !double.IsInfinity(equation.Scale) ? equation.Scale : 1,
					Coefficient = terms.Select(t => t.Coefficient).ToArray(),
					Columns = terms.Select(t => Enumerable.Range(0, t.Count).Select(i => index[t[i]]).ToArray()).ToArray(),
					IsExp = terms.Select(t => t.IsExp).ToArray()
				};
				// a row is measured by its linear terms when it has any (a squared deviation's size
				// at typical values would hide the rest of a penalty row)
				double linear = terms.Where(t => t.Count == 1 && !t.IsExp).Select(t => Math.Abs(t.Coefficient) * (t[0].Scale > 0 ? t[0].Scale : 1)).DefaultIfEmpty(0).Max();
				if (linear > 0 && !double.IsInfinity(linear))
				{
					row.Scale = Math.Min(row.Scale, linear);
				}
				if (row.Type == NlpEquationType.Objective)
				{
					this._objective = row;
				}
				else
				{
					rows.Add(row);
				}
			}
			this._rows = rows.ToArray();
			this._x = this._variables.Select(v => v.Default).ToArray();
			this._scale = this._variables.Select(v => v.Scale > 0 && !double.IsInfinity(v.Scale) ? v.Scale : 1).ToArray();
			this._lower = new double[this._variables.Length];
			this._upper = new double[this._variables.Length];
			for (int i = 0; i < this._variables.Length; ++i)
			{
				this.UpdateBounds(i);
			}
			XlpConnector.Debug("Built {0}: {1} variables, {2} rows{3}", this._name, this._variables.Length, this._rows.Length, this._objective == null ? "" : " and an objective");
		}

		/// <summary>Takes a variable's changed bounds (and default, when it is fixed) into the model.</summary>
		public void UpdateVariableBounds(NlpVariable variable)
		{
			int i = this._variables == null ? -1 : Array.IndexOf(this._variables, variable);
			if (i >= 0)
			{
				this.UpdateBounds(i);
			}
		}

		private void UpdateBounds(int i)
		{
			NlpVariable variable = this._variables[i];
			this._lower[i] = Math.Max(-Infinity, Math.Min(variable.Minimum, variable.Maximum));
			this._upper[i] = Math.Min(Infinity, Math.Max(variable.Minimum, variable.Maximum));
			this._x[i] = Math.Max(this._lower[i], Math.Min(this._upper[i], this._x[i]));
		}

		/// <summary>Solves from the variables' defaults.</summary>
		public int Solve()
		{
			if (this._rows == null)
			{
				return NotBuilt;
			}
			for (int i = 0; i < this._variables.Length; ++i)
			{
				this._x[i] = this._variables[i].Default;
				this.UpdateBounds(i);
			}
			return this.Run();
		}

		/// <summary>Solves again from the last solution, with the bounds as they are now.</summary>
		public int ReSolve()
		{
			if (this._rows == null)
			{
				return NotBuilt;
			}
			for (int i = 0; i < this._variables.Length; ++i)
			{
				this.UpdateBounds(i);
			}
			return this.Run();
		}

		/// <summary>The text for a status of Solve or ReSolve; empty on success.</summary>
		public static string ErrorMessage(int status)
		{
			switch (status)
			{
				case Converged:
					return string.Empty;
				case Infeasible:
					return "XSLP: the equations could not be satisfied within tolerance (see XSLP_Control.log).";
				case NotBuilt:
					return "XSLP: the solver has no model.";
				case NumericalFailure:
					return "XSLP: the equations could not be evaluated (a value is not a number).";
				default:
					return string.Format(CultureInfo.InvariantCulture, "XSLP: unknown status {0}.", status);
			}
		}

		/// <summary>Releases the model.</summary>
		public void Dispose()
		{
			this._rows = null;
			this._objective = null;
			this._equationSet = null;
		}

		#region Solution

		private int Setting(string key, int value)
		{
			string text;
			int result;
			return this._settings.TryGetValue(key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : value;
		}

		private double Setting(string key, double value)
		{
			string text;
			double result;
			return this._settings.TryGetValue(key, out text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : value;
		}

		private int Run()
		{
			int iterations = this.Setting("XSLP_MAXITER", 50);
			double tolerance = this.Setting("XSLP_CTOL", 1E-6);
			DateTime start = DateTime.Now;
			using (StreamWriter control = XlpConnector.OpenLog("XSLP_Control.log"))
			{
				control.WriteLine("XSLP {0} {1}: {2} columns, {3} rows, {4}", this._name, start, this._x.Length, this._rows.Length, this._objective == null ? "no objective" : "maximising " + this._objective.Equation.Name);
				foreach (KeyValuePair<string, string> setting in this._settings)
				{
					control.WriteLine("  setting {0} = {1}", setting.Key, setting.Value);
				}
				int status;
				this.Define();
				double residual = this.Newton(control, iterations, tolerance);
				if (this._objective != null && !double.IsNaN(residual))
				{
					this.Optimise(control, iterations, tolerance);
					residual = this.Newton(control, iterations, tolerance);
				}
				int worst = this.WorstRow();
				status = double.IsNaN(residual) ? NumericalFailure : residual <= tolerance ? Converged : Infeasible;
				for (int i = 0; i < this._variables.Length; ++i)
				{
					this._variables[i].Solution = this._x[i];
				}
				string summary = string.Format(CultureInfo.InvariantCulture, "XSLP {0}: status {1} ({2}), largest scaled residual {3:G4}{4}{5}, {6:F2} s",
					this._name, status, status == Converged ? "converged" : ErrorMessage(status), residual,
					worst < 0 ? "" : " in " + this._rows[worst].Equation.Name,
					this._objective == null ? "" : string.Format(CultureInfo.InvariantCulture, ", objective {0:G8}", this.Value(this._objective, this._x, null)),
					(DateTime.Now - start).TotalSeconds);
				control.WriteLine(summary);
				XlpConnector.Debug("{0}", summary);
				using (StreamWriter solution = XlpConnector.OpenLog("xpress.log"))
				{
					solution.WriteLine(summary);
					if (status != Converged)
					{
						foreach (int i in Enumerable.Range(0, this._rows.Length).OrderByDescending(i => Math.Abs(this.Violation(this._rows[i], this._x))).Take(10))
						{
							solution.WriteLine("  {0}: scaled residual {1:G4}", this._rows[i].Equation.Name, this.Violation(this._rows[i], this._x));
						}
					}
				}
				if (status != Converged && this._log != null)
				{
					this._log.Log(MessageType.Warning, summary);
				}
				return status;
			}
		}

		/// <summary>
		/// Sets the variable each equation brings in (the first that no earlier equation holds, in
		/// one term) to meet the equation, in build order, so that Newton starts from the
		/// flowsheet's state rather than spreading the residuals of values, costs and ratios over
		/// the flows.
		/// </summary>
		private void Define()
		{
			HashSet<int> seen = new HashSet<int>();
			foreach (Row row in this._rows.Where(r => r.Type == NlpEquationType.Equal))
			{
				int[] columns = row.Columns.SelectMany(c => c).ToArray();
				int j = columns.Where(k => !seen.Contains(k)).DefaultIfEmpty(-1).First();
				seen.UnionWith(columns);
				if (j < 0 || columns.Count(k => k == j) > 1 || this._lower[j] >= this._upper[j])
				{
					continue;
				}
				Dictionary<int, double> gradient = new Dictionary<int, double>();
				double value = this._x[j] - (this.Value(row, this._x, gradient) - row.Rhs) / gradient[j];
				if (!double.IsNaN(value) && !double.IsInfinity(value))
				{
					this._x[j] = this.Clamp(j, value);
				}
			}
		}

		/// <summary>Sum of the row's terms at x; adds the row's derivatives to gradient when given.</summary>
		private double Value(Row row, double[] x, IDictionary<int, double> gradient)
		{
			double sum = 0;
			for (int t = 0; t < row.Coefficient.Length; ++t)
			{
				int[] columns = row.Columns[t];
				if (row.IsExp[t])
				{
					double value = row.Coefficient[t] * Math.Exp(x[columns[0]]);
					sum += value;
					Add(gradient, columns[0], value);
					continue;
				}
				double product = row.Coefficient[t];
				foreach (int c in columns)
				{
					product *= x[c];
				}
				sum += product;
				if (gradient != null)
				{
					for (int p = 0; p < columns.Length; ++p)
					{
						double derivative = row.Coefficient[t];
						for (int q = 0; q < columns.Length; ++q)
						{
							derivative *= q == p ? 1 : x[columns[q]];
						}
						Add(gradient, columns[p], derivative);
					}
				}
			}
			return sum;
		}

		private static void Add(IDictionary<int, double> gradient, int column, double value)
		{
			if (gradient != null)
			{
				double old;
				gradient.TryGetValue(column, out old);
				gradient[column] = old + value;
			}
		}

		/// <summary>Scaled amount by which the row is not met (0 for a satisfied inequality).</summary>
		private double Violation(Row row, double[] x)
		{
			double r = (this.Value(row, x, null) - row.Rhs) / row.Scale;
			return row.Type == NlpEquationType.LessOrEqual ? Math.Max(0, r) : row.Type == NlpEquationType.GreaterOrEqual ? Math.Min(0, r) : r;
		}

		private int WorstRow()
		{
			int worst = -1;
			double largest = 0;
			for (int i = 0; i < this._rows.Length; ++i)
			{
				double v = Math.Abs(this.Violation(this._rows[i], this._x));
				if (v > largest || double.IsNaN(v))
				{
					largest = v;
					worst = i;
				}
			}
			return worst;
		}

		private double Merit(double[] x)
		{
			double sum = 0;
			foreach (Row row in this._rows)
			{
				double r = this.Violation(row, x);
				sum += r * r;
			}
			return 0.5 * sum;
		}

		private double Clamp(int i, double value)
		{
			return Math.Max(this._lower[i], Math.Min(this._upper[i], value));
		}

		/// <summary>
		/// Projected Newton iteration on the equations and violated inequalities (held at their limit
		/// from then on), in scaled rows and columns: the Newton step (damped after a failure), cut
		/// back until the sum of squared residuals falls. Returns the largest scaled residual (NaN if it cannot be evaluated).
		/// </summary>
		private double Newton(TextWriter control, int iterations, double tolerance)
		{
			int n = this._x.Length;
			double damping = 1E-10;
			HashSet<int> pinned = new HashSet<int>();
			for (int i = 0; i < n; ++i)
			{
				this._x[i] = this.Clamp(i, this._x[i]);
			}
			for (int iteration = 0; ; ++iteration)
			{
				List<int> active = new List<int>();
				List<double> residuals = new List<double>();
				for (int i = 0; i < this._rows.Length; ++i)
				{
					// an inequality once violated is held at its limit for the rest of this iteration
					double r = this.Violation(this._rows[i], this._x);
					if (r != 0 || this._rows[i].Type == NlpEquationType.Equal || pinned.Contains(i))
					{
						pinned.Add(i);
						active.Add(i);
						residuals.Add((this.Value(this._rows[i], this._x, null) - this._rows[i].Rhs) / this._rows[i].Scale);
					}
				}
				double largest = residuals.Count == 0 ? 0 : residuals.Max(r => double.IsNaN(r) ? double.PositiveInfinity : Math.Abs(r));
				if (double.IsInfinity(largest))
				{
					control.WriteLine("  Newton {0}: a residual is not a number", iteration);
					return double.NaN;
				}
				control.WriteLine("  Newton {0}: {1} active rows, largest scaled residual {2:G4}", iteration, active.Count, largest);
				if (largest <= tolerance || iteration >= iterations)
				{
					return largest;
				}
				// Jacobian of the active rows in scaled columns (fixed columns left out)
				List<Dictionary<int, double>> jacobian = new List<Dictionary<int, double>>();
				foreach (int i in active)
				{
					Dictionary<int, double> gradient = new Dictionary<int, double>();
					this.Value(this._rows[i], this._x, gradient);
					Dictionary<int, double> scaled = new Dictionary<int, double>();
					foreach (KeyValuePair<int, double> g in gradient)
					{
						if (this._lower[g.Key] < this._upper[g.Key] && g.Value != 0)
						{
							scaled[g.Key] = g.Value * this._scale[g.Key] / this._rows[i].Scale;
						}
					}
					jacobian.Add(scaled);
				}
				double merit = this.Merit(this._x);
				bool improved = false;
				HashSet<int> blocked = new HashSet<int>();
				for (int attempt = 0; attempt < 12 && !improved; ++attempt)
				{
					double[] step = this.LeastNormStep(jacobian, residuals, blocked, damping);
					if (step == null)
					{
						damping *= 100;
						continue;
					}
					// columns at a bound that the step pushes outwards are held for this iteration
					int held = blocked.Count;
					for (int j = 0; j < n; ++j)
					{
						if ((step[j] < 0 && this._x[j] <= this._lower[j]) || (step[j] > 0 && this._x[j] >= this._upper[j]))
						{
							blocked.Add(j);
						}
					}
					if (blocked.Count > held && attempt < 6)
					{
						continue;
					}
					for (double alpha = 1; alpha > 1E-4 && !improved; alpha *= 0.5)
					{
						double[] trial = new double[n];
						for (int j = 0; j < n; ++j)
						{
							trial[j] = this.Clamp(j, this._x[j] + alpha * step[j] * this._scale[j]);
						}
						double trialMerit = this.Merit(trial);
						if (trialMerit < merit * (1 - 1E-4 * alpha))
						{
							this._x = trial;
							improved = true;
						}
					}
					damping = improved ? Math.Max(1E-12, damping * 0.1) : damping * 100;
				}
				if (!improved)
				{
					control.WriteLine("  Newton {0}: no step reduces the residuals", iteration);
					return largest;
				}
			}
		}

		/// <summary>
		/// The step dx (scaled columns) solving J dx = -r. Undamped: by sparse elimination (a basic
		/// solution) for a large J, else LU or least-norm QR. Damped, or when those fail: for a
		/// large J by damped LSQR, else dx = -J'(JJ' + dI)^-1 r, or -(J'J + dI)^-1 J'r when there
		/// are more rows than columns. Blocked columns do not move. Null when the factorisation fails.
		/// </summary>
		private double[] LeastNormStep(List<Dictionary<int, double>> jacobian, List<double> residuals, HashSet<int> blocked, double damping)
		{
			int m = jacobian.Count;
			List<int> columns = Enumerable.Range(0, this._x.Length).Where(j => this._lower[j] < this._upper[j] && !blocked.Contains(j)).ToList();
			Dictionary<int, int> position = new Dictionary<int, int>();
			for (int k = 0; k < columns.Count; ++k)
			{
				position[columns[k]] = k;
			}
			// rows as sparse lists over the movable columns
			List<KeyValuePair<int, double>>[] rows = new List<KeyValuePair<int, double>>[m];
			for (int i = 0; i < m; ++i)
			{
				rows[i] = new List<KeyValuePair<int, double>>(jacobian[i].Count);
				foreach (KeyValuePair<int, double> e in jacobian[i])
				{
					int k;
					if (position.TryGetValue(e.Key, out k))
					{
						rows[i].Add(new KeyValuePair<int, double>(k, e.Value));
					}
				}
			}
			double[] step = new double[this._x.Length];
			double[] basic = (long)m * columns.Count > DenseLimit && damping <= 1E-10 ? SparseSolve(rows, residuals) : null;
			if (basic != null)
			{
				for (int k = 0; k < columns.Count; ++k)
				{
					step[columns[k]] = basic.Length > k ? basic[k] : 0;
				}
				return step;
			}
			if ((long)m * columns.Count > DenseLimit)
			{
				// columns equilibrated to unit norm for LSQR
				double[] norm = new double[columns.Count];
				foreach (KeyValuePair<int, double> e in rows.SelectMany(r => r))
				{
					norm[e.Key] += e.Value * e.Value;
				}
				norm = norm.Select(v => v > 0 ? Math.Sqrt(v) : 1).ToArray();
				List<KeyValuePair<int, double>>[] equilibrated = rows.Select(r => r.Select(e => new KeyValuePair<int, double>(e.Key, e.Value / norm[e.Key])).ToList()).ToArray();
				double[] solution = Lsqr(equilibrated, columns.Count, residuals.Select(r => -r).ToArray(), damping > 1E-10 ? Math.Sqrt(damping) : 0);
				for (int k = 0; k < columns.Count; ++k)
				{
					step[columns[k]] = solution[k] / norm[k];
				}
				return step.Any(double.IsNaN) ? null : step;
			}
			Vector<double> direct = damping <= 1E-10 ? Direct(rows, columns.Count, residuals) : null;
			if (direct != null)
			{
				for (int k = 0; k < columns.Count; ++k)
				{
					step[columns[k]] = direct[k];
				}
				return step;
			}
			try
			{
				if (m <= columns.Count)
				{
					// JJ' by the columns each row touches
					Matrix<double> a = Matrix<double>.Build.Dense(m, m);
					List<KeyValuePair<int, double>>[] byColumn = new List<KeyValuePair<int, double>>[columns.Count];
					for (int i = 0; i < m; ++i)
					{
						foreach (KeyValuePair<int, double> e in rows[i])
						{
							(byColumn[e.Key] = byColumn[e.Key] ?? new List<KeyValuePair<int, double>>()).Add(new KeyValuePair<int, double>(i, e.Value));
						}
					}
					foreach (List<KeyValuePair<int, double>> column in byColumn.Where(c => c != null))
					{
						foreach (KeyValuePair<int, double> p in column)
						{
							foreach (KeyValuePair<int, double> q in column)
							{
								a[p.Key, q.Key] += p.Value * q.Value;
							}
						}
					}
					double scale = Math.Max(1, Enumerable.Range(0, m).Max(i => a[i, i]));
					for (int i = 0; i < m; ++i)
					{
						a[i, i] += damping * scale;
					}
					Vector<double> y = a.Cholesky().Solve(Vector<double>.Build.DenseOfEnumerable(residuals));
					for (int i = 0; i < m; ++i)
					{
						foreach (KeyValuePair<int, double> e in rows[i])
						{
							step[columns[e.Key]] -= e.Value * y[i];
						}
					}
				}
				else
				{
					int n = columns.Count;
					Matrix<double> a = Matrix<double>.Build.Dense(n, n);
					Vector<double> b = Vector<double>.Build.Dense(n);
					for (int i = 0; i < m; ++i)
					{
						foreach (KeyValuePair<int, double> p in rows[i])
						{
							b[p.Key] -= p.Value * residuals[i];
							foreach (KeyValuePair<int, double> q in rows[i])
							{
								a[p.Key, q.Key] += p.Value * q.Value;
							}
						}
					}
					double scale = n == 0 ? 1 : Math.Max(1, Enumerable.Range(0, n).Max(i => a[i, i]));
					for (int i = 0; i < n; ++i)
					{
						a[i, i] += damping * scale;
					}
					Vector<double> dx = n == 0 ? b : a.Cholesky().Solve(b);
					for (int k = 0; k < n; ++k)
					{
						step[columns[k]] = dx[k];
					}
				}
			}
			catch (ArgumentException)
			{
				return null;
			}
			return step.Any(double.IsNaN) ? null : step;
		}

		/// <summary>
		/// Sparse Gaussian elimination for J dx = -r, the pivot taken in the row with the fewest
		/// entries, among its entries of at least a tenth of its largest, in the column with the
		/// fewest entries; columns never chosen do not move (a basic solution) and rows that
		/// vanish are dependent. Null when the dependent rows are inconsistent or the step is not
		/// finite.
		/// </summary>
		private static double[] SparseSolve(List<KeyValuePair<int, double>>[] rows, List<double> residuals, List<KeyValuePair<int, int>> basis = null)
		{
			int m = rows.Length;
			// a row's own column: the first that no earlier row holds (the variable the row brings in)
			HashSet<int> seen = new HashSet<int>();
			int[] own = new int[m];
			Dictionary<int, double>[] a = new Dictionary<int, double>[m];
			double[] b = residuals.Select(r => -r).ToArray();
			double[] size = new double[m];
			Dictionary<int, HashSet<int>> columnRows = new Dictionary<int, HashSet<int>>();
			for (int i = 0; i < m; ++i)
			{
				own[i] = -1;
				a[i] = new Dictionary<int, double>();
				foreach (KeyValuePair<int, double> e in rows[i])
				{
					double value;
					own[i] = own[i] < 0 && !seen.Contains(e.Key) ? e.Key : own[i];
					a[i].TryGetValue(e.Key, out value);
					a[i][e.Key] = value + e.Value;
				}
				foreach (KeyValuePair<int, double> e in a[i])
				{
					HashSet<int> set;
					if (!columnRows.TryGetValue(e.Key, out set))
					{
						columnRows.Add(e.Key, set = new HashSet<int>());
					}
					set.Add(i);
					seen.Add(e.Key);
					size[i] = Math.Max(size[i], Math.Abs(e.Value));
				}
			}
			// the rows left, ordered by their number of entries and then by index
			Func<int, long> order = i => ((long)a[i].Count << 32) | (uint)i;
			SortedSet<long> remaining = new SortedSet<long>(Enumerable.Range(0, m).Select(order));
			List<KeyValuePair<int, int>> pivots = new List<KeyValuePair<int, int>>();
			int columns = columnRows.Count == 0 ? 0 : columnRows.Keys.Max() + 1;
			while (remaining.Count > 0)
			{
				int row = (int)(remaining.Min & 0xFFFFFFFF);
				remaining.Remove(remaining.Min);
				if (a[row].Count == 0 || a[row].Values.Max(v => Math.Abs(v)) <= 1E-9 * size[row])
				{
					// a dependent row: its right-hand side must have vanished with it
					if (Math.Abs(b[row]) > 1E-8 * Math.Max(1, Math.Abs(residuals[row])))
					{
						return null;
					}
					foreach (int c in a[row].Keys)
					{
						columnRows[c].Remove(row);
					}
					a[row].Clear();
					continue;
				}
				double largest = a[row].Values.Max(v => Math.Abs(v));
				double value0;
				int column = a[row].TryGetValue(own[row], out value0) && Math.Abs(value0) >= 0.1 * largest ? own[row]
					: a[row].Where(e => Math.Abs(e.Value) >= 0.1 * largest).OrderBy(e => columnRows[e.Key].Count).First().Key;
				double pivot = a[row][column];
				foreach (int c in a[row].Keys)
				{
					columnRows[c].Remove(row);
				}
				foreach (int other in columnRows[column].ToArray())
				{
					remaining.Remove(order(other));
					double factor = a[other][column] / pivot;
					foreach (KeyValuePair<int, double> e in a[row])
					{
						double value;
						a[other].TryGetValue(e.Key, out value);
						value -= factor * e.Value;
						if (e.Key == column || Math.Abs(value) <= 1E-13 * size[other])
						{
							a[other].Remove(e.Key);
							columnRows[e.Key].Remove(other);
						}
						else
						{
							if (!a[other].ContainsKey(e.Key))
							{
								columnRows[e.Key].Add(other);
							}
							a[other][e.Key] = value;
						}
					}
					b[other] -= factor * b[row];
					remaining.Add(order(other));
				}
				pivots.Add(new KeyValuePair<int, int>(row, column));
			}
			if (basis != null)
			{
				basis.AddRange(pivots);
			}
			double[] x = new double[columns];
			for (int p = pivots.Count - 1; p >= 0; --p)
			{
				int row = pivots[p].Key, column = pivots[p].Value;
				double sum = b[row];
				foreach (KeyValuePair<int, double> e in a[row])
				{
					if (e.Key != column)
					{
						sum -= e.Value * x[e.Key];
					}
				}
				x[column] = sum / a[row][column];
			}
			return x.Any(v => double.IsNaN(v) || double.IsInfinity(v)) ? null : x;
		}

		/// <summary>
		/// Reduced gradient: with a basis B of J (sparse elimination) and the other columns N, the
		/// multipliers solve B'y = g_B, the free columns move by r = g_N - N'y and the basic ones by
		/// -B^-1 N r, so that the direction keeps J d = 0 and rises with the objective. Null if a
		/// solve fails.
		/// </summary>
		private static Vector<double> ReducedGradient(List<KeyValuePair<int, double>>[] rows, int columns, Vector<double> g, out Vector<double> multipliers)
		{
			multipliers = null;
			List<KeyValuePair<int, int>> basis = new List<KeyValuePair<int, int>>();
			if (SparseSolve(rows, rows.Select(r => 0.0).ToList(), basis) == null)
			{
				return null;
			}
			Dictionary<int, int> basic = new Dictionary<int, int>();
			for (int k = 0; k < basis.Count; ++k)
			{
				basic[basis[k].Value] = k;
			}
			// B' y = g_B: one row for each basic column
			List<KeyValuePair<int, double>>[] transposed = Enumerable.Range(0, basis.Count).Select(k => new List<KeyValuePair<int, double>>()).ToArray();
			for (int k = 0; k < basis.Count; ++k)
			{
				foreach (KeyValuePair<int, double> e in rows[basis[k].Key])
				{
					int position;
					if (basic.TryGetValue(e.Key, out position))
					{
						transposed[position].Add(new KeyValuePair<int, double>(k, e.Value));
					}
				}
			}
			double[] y = SparseSolve(transposed, basis.Select(b => -g[b.Value]).ToList());
			if (y == null)
			{
				return null;
			}
			multipliers = Vector<double>.Build.Dense(rows.Length);
			Vector<double> d = Vector<double>.Build.Dense(columns);
			for (int j = 0; j < columns; ++j)
			{
				d[j] = basic.ContainsKey(j) ? 0 : g[j];
			}
			for (int k = 0; k < basis.Count && k < y.Length; ++k)
			{
				multipliers[basis[k].Key] = y[k];
				foreach (KeyValuePair<int, double> e in rows[basis[k].Key])
				{
					if (!basic.ContainsKey(e.Key))
					{
						d[e.Key] -= e.Value * y[k];
					}
				}
			}
			// B d_B = -N d_N
			List<KeyValuePair<int, double>>[] basicRows = basis.Select(b => rows[b.Key].Where(e => basic.ContainsKey(e.Key)).Select(e => new KeyValuePair<int, double>(basic[e.Key], e.Value)).ToList()).ToArray();
			List<double> moved = basis.Select(b => rows[b.Key].Where(e => !basic.ContainsKey(e.Key)).Sum(e => e.Value * d[e.Key])).ToList();
			double[] dB = SparseSolve(basicRows, moved);
			if (dB == null)
			{
				return null;
			}
			for (int k = 0; k < basis.Count && k < dB.Length; ++k)
			{
				d[basis[k].Value] = dB[k];
			}
			return d;
		}

		/// <summary>
		/// LSQR (Paige and Saunders) for a sparse A given by rows: the least-squares solution of
		/// A x = b of least norm (with damping, of |Ax - b|^2 + damp^2 |x|^2), for systems too large
		/// to factorise densely.
		/// </summary>
		private static double[] Lsqr(List<KeyValuePair<int, double>>[] rows, int columns, double[] b, double damp)
		{
			int m = rows.Length;
			double[] x = new double[columns], u = (double[])b.Clone(), v = new double[columns], w;
			Func<double[], double> norm = a => Math.Sqrt(a.Sum(e => e * e));
			double beta = norm(u), bnorm = beta, anorm = 0;
			if (beta == 0)
			{
				return x;
			}
			for (int i = 0; i < m; ++i)
			{
				u[i] /= beta;
				foreach (KeyValuePair<int, double> e in rows[i])
				{
					v[e.Key] += e.Value * u[i];
				}
			}
			double alpha = norm(v);
			if (alpha == 0)
			{
				return x;
			}
			for (int j = 0; j < columns; ++j)
			{
				v[j] /= alpha;
			}
			w = (double[])v.Clone();
			double phibar = beta, rhobar = alpha;
			for (int iteration = 0; iteration < 4 * (m + columns) && iteration < 10000; ++iteration)
			{
				for (int i = 0; i < m; ++i)
				{
					double sum = -alpha * u[i];
					foreach (KeyValuePair<int, double> e in rows[i])
					{
						sum += e.Value * v[e.Key];
					}
					u[i] = sum;
				}
				beta = norm(u);
				for (int j = 0; j < columns; ++j)
				{
					v[j] *= -beta;
				}
				for (int i = 0; i < m && beta > 0; ++i)
				{
					u[i] /= beta;
					foreach (KeyValuePair<int, double> e in rows[i])
					{
						v[e.Key] += e.Value * u[i];
					}
				}
				anorm = Math.Sqrt(anorm * anorm + alpha * alpha + beta * beta);
				alpha = norm(v);
				for (int j = 0; j < columns && alpha > 0; ++j)
				{
					v[j] /= alpha;
				}
				if (damp > 0)
				{
					double rhobar1 = Math.Sqrt(rhobar * rhobar + damp * damp);
					phibar *= rhobar / rhobar1;
					rhobar = rhobar1;
				}
				double rho = Math.Sqrt(rhobar * rhobar + beta * beta), c = rhobar / rho, s = beta / rho, theta = s * alpha, phi = c * phibar;
				rhobar = -c * alpha;
				phibar = s * phibar;
				for (int j = 0; j < columns; ++j)
				{
					x[j] += phi / rho * w[j];
					w[j] = v[j] - theta / rho * w[j];
				}
				// stop when the residual, or the gradient of the least-squares residual, is negligible
				if (phibar <= 1E-12 * bnorm || phibar * alpha * Math.Abs(c) <= 1E-12 * anorm * phibar || alpha == 0)
				{
					break;
				}
			}
			return x;
		}

		private static Matrix<double> Dense(List<KeyValuePair<int, double>>[] rows, int columns)
		{
			Matrix<double> j = Matrix<double>.Build.Dense(rows.Length, columns);
			for (int i = 0; i < rows.Length; ++i)
			{
				foreach (KeyValuePair<int, double> e in rows[i])
				{
					j[i, e.Key] += e.Value;
				}
			}
			return j;
		}

		/// <summary>
		/// Undamped step: LU for a square Jacobian, least norm through the QR factors of J' when
		/// there are fewer rows, least squares through QR when more. Null if J is (nearly) singular.
		/// </summary>
		private static Vector<double> Direct(List<KeyValuePair<int, double>>[] rows, int columns, List<double> residuals)
		{
			if (rows.Length == 0 || columns == 0)
			{
				return null;
			}
			Matrix<double> j = Dense(rows, columns);
			Vector<double> r = -Vector<double>.Build.DenseOfEnumerable(residuals);
			Vector<double> result;
			if (rows.Length == columns)
			{
				result = j.LU().Solve(r);
			}
			else if (rows.Length > columns)
			{
				result = j.QR(MathNet.Numerics.LinearAlgebra.Factorization.QRMethod.Thin).Solve(r);
			}
			else
			{
				var qr = j.Transpose().QR(MathNet.Numerics.LinearAlgebra.Factorization.QRMethod.Thin);
				if (!FullRank(qr.R))
				{
					return null;
				}
				result = qr.Q * ForwardSubstitute(qr.R, r);
			}
			double size = result.Count == 0 ? 0 : result.AbsoluteMaximum();
			return double.IsNaN(size) || double.IsInfinity(size) || size > 1E12 ? null : result;
		}

		private static bool FullRank(Matrix<double> r)
		{
			double largest = 0;
			for (int i = 0; i < r.ColumnCount; ++i)
			{
				largest = Math.Max(largest, Math.Abs(r[i, i]));
			}
			for (int i = 0; i < r.ColumnCount; ++i)
			{
				if (!(Math.Abs(r[i, i]) > 1E-12 * largest))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>Solves R'z = b for an upper triangular R.</summary>
		private static Vector<double> ForwardSubstitute(Matrix<double> r, Vector<double> b)
		{
			Vector<double> z = Vector<double>.Build.Dense(b.Count);
			for (int i = 0; i < b.Count; ++i)
			{
				double sum = b[i];
				for (int k = 0; k < i; ++k)
				{
					sum -= r[k, i] * z[k];
				}
				z[i] = sum / r[i, i];
			}
			return z;
		}

		/// <summary>
		/// Maximises the objective within the bounds by gradient projection with restoration: the
		/// objective's gradient is projected onto the null space of the active rows (equations, and
		/// inequalities held by their multipliers) through the QR factors of J', or for large or
		/// rank-deficient J as a reduced gradient on a basis; columns are held at the bounds they
		/// would cross; a (conjugate) step along it is followed by the Newton iteration that
		/// restores the rows (a step that eight iterations do not restore is too long), and kept when
		/// the objective rises.
		/// </summary>
		private void Optimise(TextWriter control, int iterations, double tolerance)
		{
			int n = this._x.Length;
			double objectiveScale = Math.Max(1, Math.Abs(this.Value(this._objective, this._x, null)));
			double length = 1;
			double[] lastDirection = null, lastGradient = null;
			string lastActiveSet = null;
			for (int iteration = 0; iteration < iterations; ++iteration)
			{
				Dictionary<int, double> gradient = new Dictionary<int, double>();
				double objective = this.Value(this._objective, this._x, gradient);
				double[] g = new double[n];
				foreach (KeyValuePair<int, double> e in gradient)
				{
					g[e.Key] = e.Value * this._scale[e.Key] / objectiveScale;
				}
				List<int> active = new List<int>();
				for (int i = 0; i < this._rows.Length; ++i)
				{
					Row row = this._rows[i];
					double c = (this.Value(row, this._x, null) - row.Rhs) / row.Scale;
					if (row.Type == NlpEquationType.Equal || (row.Type == NlpEquationType.LessOrEqual ? c > -tolerance : c < tolerance))
					{
						active.Add(i);
					}
				}
				HashSet<int> held = new HashSet<int>(Enumerable.Range(0, n).Where(j => this._lower[j] >= this._upper[j]
					|| (this._x[j] <= this._lower[j] && g[j] < 0) || (this._x[j] >= this._upper[j] && g[j] > 0)));
				double[] direction = null;
				for (int pass = 0; pass < 20; ++pass)
				{
					int[] columns = Enumerable.Range(0, n).Where(j => !held.Contains(j)).ToArray();
					Dictionary<int, int> position = new Dictionary<int, int>();
					for (int k = 0; k < columns.Length; ++k)
					{
						position[columns[k]] = k;
					}
					List<KeyValuePair<int, double>>[] rows = active.Select(i =>
					{
						Dictionary<int, double> rowGradient = new Dictionary<int, double>();
						this.Value(this._rows[i], this._x, rowGradient);
						return rowGradient.Where(e => position.ContainsKey(e.Key) && e.Value != 0)
							.Select(e => new KeyValuePair<int, double>(position[e.Key], e.Value * this._scale[e.Key] / this._rows[i].Scale)).ToList();
					}).ToArray();
					Vector<double> gk = Vector<double>.Build.DenseOfEnumerable(columns.Select(j => g[j]));
					Vector<double> d = gk, multipliers = null;
					var qr = rows.Length > 0 && columns.Length >= rows.Length && (long)rows.Length * columns.Length <= DenseLimit
						? Dense(rows, columns.Length).Transpose().QR(MathNet.Numerics.LinearAlgebra.Factorization.QRMethod.Thin) : null;
					if (qr != null && FullRank(qr.R))
					{
						Vector<double> qg = qr.Q.TransposeThisAndMultiply(gk);
						d = gk - qr.Q * qg;
						multipliers = qr.R.Solve(qg);
					}
					else if (rows.Length > 0 && columns.Length > 0)
					{
						// large or rank deficient: the reduced gradient on a basis of the rows
						d = ReducedGradient(rows, columns.Length, gk, out multipliers) ?? Vector<double>.Build.Dense(columns.Length);
					}
					bool changed = false;
					// an inequality whose multiplier would have the objective leave it is released
					for (int a = active.Count - 1; multipliers != null && a >= 0; --a)
					{
						Row row = this._rows[active[a]];
						if ((row.Type == NlpEquationType.LessOrEqual && multipliers[a] < 0 && this.Violation(row, this._x) <= tolerance)
							|| (row.Type == NlpEquationType.GreaterOrEqual && multipliers[a] > 0 && this.Violation(row, this._x) >= -tolerance))
						{
							active.RemoveAt(a);
							changed = true;
							break;
						}
					}
					for (int k = 0; k < columns.Length && !changed; ++k)
					{
						int j = columns[k];
						if ((this._x[j] <= this._lower[j] && d[k] < 0) || (this._x[j] >= this._upper[j] && d[k] > 0))
						{
							held.Add(j);
							changed = true;
						}
					}
					if (!changed)
					{
						direction = new double[n];
						for (int k = 0; k < columns.Length; ++k)
						{
							direction[columns[k]] = d[k];
						}
						break;
					}
				}
				double size = direction == null ? 0 : direction.Max(v => Math.Abs(v));
				control.WriteLine("  Optimise {0}: objective {1:G10}, {2} active rows, {3} columns held, projected gradient {4:G4}", iteration, objective, active.Count, held.Count, size);
				if (!(size > tolerance))
				{
					return;
				}
				// conjugate (Polak-Ribiere) to the last direction while the active set stands
				double[] search = (double[])direction;
				string activeSet = string.Join(",", active) + "|" + string.Join(",", held.OrderBy(j => j));
				if (lastDirection != null && activeSet == lastActiveSet)
				{
					double beta = Math.Max(0, Enumerable.Range(0, n).Sum(j => direction[j] * (direction[j] - lastGradient[j])) / Math.Max(1E-300, lastGradient.Sum(v => v * v)));
					search = Enumerable.Range(0, n).Select(j => held.Contains(j) ? 0 : direction[j] + beta * lastDirection[j]).ToArray();
					if (Enumerable.Range(0, n).Sum(j => search[j] * direction[j]) <= 0)
					{
						search = direction;
					}
				}
				double searchSize = search.Max(v => Math.Abs(v));
				double[] saved = this._x, best = null;
				double bestValue = objective + 1E-10 * Math.Abs(objective);
				for (int attempt = 0; attempt < 24; ++attempt)
				{
					this._x = Enumerable.Range(0, n).Select(j => this.Clamp(j, saved[j] + length / searchSize * search[j] * this._scale[j])).ToArray();
					double residual = this.Newton(TextWriter.Null, 8, tolerance);
					double value = this.Value(this._objective, this._x, null);
					if (residual <= tolerance && value > bestValue)
					{
						// a longer step while it keeps improving
						best = this._x;
						bestValue = value;
						length *= 2;
					}
					else if (best != null)
					{
						length *= 0.5;
						break;
					}
					else
					{
						length *= 0.25;
					}
				}
				if (best == null)
				{
					this._x = saved;
					return;
				}
				this._x = best;
				lastDirection = search;
				lastGradient = direction;
				lastActiveSet = activeSet;
			}
		}

		#endregion

		#region Files

		private string Term(Row row, int t)
		{
			string names = row.IsExp[t] ? "exp(" + this._variables[row.Columns[t][0]].Name + ")" : string.Join(" * ", row.Columns[t].Select(c => this._variables[c].Name));
			double coefficient = row.Coefficient[t];
			string sign = coefficient < 0 ? "- " : "+ ";
			string size = Math.Abs(coefficient).ToString("G10", CultureInfo.InvariantCulture);
			return sign + (names.Length == 0 ? size : Math.Abs(coefficient) == 1 ? names : size + " * " + names);
		}

		private IEnumerable<Row> AllRows()
		{
			return this._objective == null ? this._rows : this._rows.Concat(new[] { this._objective });
		}

		/// <summary>Writes the equations as algebra, then the variables with their bounds and values.</summary>
		public void RenderAlgebraic(string fileName)
		{
			using (StreamWriter writer = new StreamWriter(fileName))
			{
				writer.WriteLine("Problem {0}: {1} variables, {2} equations", this._name, this._variables.Length, this._rows.Length);
				writer.WriteLine();
				foreach (Row row in this.AllRows())
				{
					string terms = row.Coefficient.Length == 0 ? "0" : string.Join(" ", Enumerable.Range(0, row.Coefficient.Length).Select(t => this.Term(row, t))).TrimStart('+', ' ');
					string relation = row.Type == NlpEquationType.Objective ? "maximise " : row.Type == NlpEquationType.LessOrEqual ? "<= " : row.Type == NlpEquationType.GreaterOrEqual ? ">= " : "= ";
					writer.WriteLine(row.Type == NlpEquationType.Objective ? "{0}: maximise {1}" : "{0}: {1} {2}{3}", row.Equation.Name, terms, relation, row.Rhs.ToString("G10", CultureInfo.InvariantCulture));
				}
				writer.WriteLine();
				for (int i = 0; i < this._variables.Length; ++i)
				{
					writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:G10} <= {1} <= {2:G10}   value {3:G10}", this._lower[i], this._variables[i].Name, this._upper[i], this._variables[i].Solution));
				}
			}
		}

		/// <summary>
		/// Writes the model as text: V name lower upper value kind (FREE, FIXED, or INPUT for the
		/// variables of input collections and those the planning model supplies or chooses), then
		/// E name type rhs (type E, L, G or N for the objective) each followed by its terms,
		/// T coefficient var[*var..] or T coefficient exp(var).
		/// </summary>
		public void SaveXslpFile(string fileName)
		{
			HashSet<NlpVariable> inputs = new HashSet<NlpVariable>(this._equationSet.Collections.Values.Where(c => c.Direction == NlpDictionary.TransferDirection.Input).SelectMany(c => c.Values));
			using (StreamWriter writer = new StreamWriter(fileName))
			{
				writer.WriteLine("* XSLP model {0}", this._name);
				for (int i = 0; i < this._variables.Length; ++i)
				{
					NlpVariable v = this._variables[i];
					string kind = inputs.Contains(v) || v.Type == NlpVariableType.Input || v.Type == NlpVariableType.CLP ? "INPUT" : this._lower[i] == this._upper[i] ? "FIXED" : "FREE";
					writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "V {0} {1:R} {2:R} {3:R} {4}", v.Name, this._lower[i], this._upper[i], this._x[i], kind));
				}
				foreach (Row row in this.AllRows())
				{
					string type = row.Type == NlpEquationType.Objective ? "N" : row.Type == NlpEquationType.LessOrEqual ? "L" : row.Type == NlpEquationType.GreaterOrEqual ? "G" : "E";
					writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "E {0} {1} {2:R}", row.Equation.Name, type, row.Rhs));
					for (int t = 0; t < row.Coefficient.Length; ++t)
					{
						string names = string.Join("*", row.Columns[t].Select(c => this._variables[c].Name));
						writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "T {0:R} {1}", row.Coefficient[t], row.IsExp[t] ? "exp(" + names + ")" : names));
					}
				}
			}
		}

		/// <summary>
		/// Writes the linear rows (and a linear objective) as a free-format MPS file; constant terms
		/// go to the right-hand side. Rows with a product or exponential term are left out.
		/// </summary>
		public void SaveMpsFile(string fileName)
		{
			Func<Row, bool> linear = r => Enumerable.Range(0, r.Coefficient.Length).All(t => !r.IsExp[t] && r.Columns[t].Length <= 1);
			Row[] rows = this.AllRows().Where(linear).ToArray();
			Func<double, string> text = d => d.ToString("G15", CultureInfo.InvariantCulture);
			using (StreamWriter writer = new StreamWriter(fileName))
			{
				writer.WriteLine("NAME {0}", this._name.Replace(' ', '_'));
				writer.WriteLine("ROWS");
				foreach (Row row in rows)
				{
					writer.WriteLine(" {0} {1}", row.Type == NlpEquationType.Objective ? "N" : row.Type == NlpEquationType.LessOrEqual ? "L" : row.Type == NlpEquationType.GreaterOrEqual ? "G" : "E", row.Equation.Name);
				}
				writer.WriteLine("COLUMNS");
				SortedDictionary<int, Dictionary<Row, double>> columns = new SortedDictionary<int, Dictionary<Row, double>>();
				foreach (Row row in rows)
				{
					for (int t = 0; t < row.Coefficient.Length; ++t)
					{
						if (row.Columns[t].Length == 1)
						{
							Dictionary<Row, double> column;
							double sum;
							if (!columns.TryGetValue(row.Columns[t][0], out column))
							{
								columns.Add(row.Columns[t][0], column = new Dictionary<Row, double>());
							}
							column.TryGetValue(row, out sum);
							column[row] = sum + row.Coefficient[t];
						}
					}
				}
				foreach (KeyValuePair<int, Dictionary<Row, double>> column in columns)
				{
					foreach (KeyValuePair<Row, double> entry in column.Value.Where(e => e.Value != 0))
					{
						writer.WriteLine(" {0} {1} {2}", this._variables[column.Key].Name, entry.Key.Equation.Name, text(entry.Value));
					}
				}
				writer.WriteLine("RHS");
				foreach (Row row in rows.Where(r => r.Type != NlpEquationType.Objective))
				{
					double rhs = row.Rhs - Enumerable.Range(0, row.Coefficient.Length).Where(t => row.Columns[t].Length == 0).Sum(t => row.Coefficient[t]);
					if (rhs != 0)
					{
						writer.WriteLine(" RHS {0} {1}", row.Equation.Name, text(rhs));
					}
				}
				writer.WriteLine("BOUNDS");
				for (int j = 0; j < this._variables.Length; ++j)
				{
					string name = this._variables[j].Name;
					if (this._lower[j] == this._upper[j])
					{
						writer.WriteLine(" FX BND {0} {1}", name, text(this._lower[j]));
						continue;
					}
					if (this._lower[j] <= -Infinity && this._upper[j] >= Infinity)
					{
						writer.WriteLine(" FR BND {0}", name);
						continue;
					}
					if (this._lower[j] <= -Infinity)
					{
						writer.WriteLine(" MI BND {0}", name);
					}
					else if (this._lower[j] != 0)
					{
						writer.WriteLine(" LO BND {0} {1}", name, text(this._lower[j]));
					}
					if (this._upper[j] < Infinity)
					{
						writer.WriteLine(" UP BND {0} {1}", name, text(this._upper[j]));
					}
				}
				writer.WriteLine("ENDATA");
			}
		}

		#endregion
	}
}
