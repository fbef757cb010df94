/*
 * Reports on an equation set from the values a solver left in it, and checks its .xlp file with
 * OOMF. ReportOnSolution, Dump and ReportSquare read the set directly. Every value comes from
 * VariableValue, so a null solver or an unsolved (NaN) variable shows its Default instead. Rows
 * are judged through the shared Sum and Violation helpers against the relative Tolerance.
 * PimsCheckout sends a fixed command script to an external OOMF process and turns its console
 * output into messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths.Nlp;

namespace BelneLia.Ethylene.Maths.Xlp
{
	/// <summary>
	/// Reports on an equation set: its solution, whether it is square, and the PIMS check of its
	/// .xlp file by OOMF.
	/// </summary>
	public static class EquationCheck
	{
		/// <summary>
		/// A relative tolerance. It is scaled by max(1, |bound|) for bounds, by the equation Scale
		/// for residuals, and by max(1, |Typical|) for deviations; a bound of 500 allows 5E-4.
		/// </summary>
		private const double Tolerance = 1E-6;

		/// <summary>
		/// Solution report: summary, variables (with those at or beyond a bound marked), equations
		/// (with those not met marked), soft limits crossed, messages, and the text of each
		/// additional (title, file) pair. Items are limited to those tagged with nodeFilter when it
		/// is given. An empty file name shows the report instead of saving it.
		/// </summary>
		public static void ReportOnSolution(string title, string fileName, NlpEquationSet equations, IList<string> errors, bool includeFooter, object nodeFilter, XlpSolver solver, string[] additional)
		{
			Report report = new Report();
			report.IncludeFooter = includeFooter;
			report.DocumentBegin(title);

			// Tags are compared with object ==, which is reference equality, and a null filter
			// keeps every item.
			List<NlpVariable> variables = equations.Variables.Values.Where(v => nodeFilter == null || v.Tag == nodeFilter).ToList();
			List<NlpEquation> rows = equations.Equations.Values.Where(e => nodeFilter == null || e.Tag == nodeFilter).ToList();
			// The objective is left out because its Rhs means nothing; with no other rows, worst
			// is null and the residual row is skipped.
			NlpEquation worst = rows.Where(e => e.Type != NlpEquationType.Objective).OrderByDescending(e => Math.Abs(Violation(e, solver))).FirstOrDefault();

			report.SectionBegin("Summary");
			report.TableBegin();
			report.Row("Variables", variables.Count.ToString(CultureInfo.CurrentCulture));
			report.Row("Equations", rows.Count.ToString(CultureInfo.CurrentCulture));
			if (worst != null)
			{
				report.Row("Largest residual", string.Format(CultureInfo.CurrentCulture, "{0:G6} ({1})", Violation(worst, solver), worst.Name));
			}
			// Each Objective row is listed, although NlpEquationSet.Objective uses only the last
			// one.
			foreach (NlpEquation objective in rows.Where(e => e.Type == NlpEquationType.Objective))
			{
				report.Row("Objective " + objective.Name, Sum(objective, solver).ToString("G8", CultureInfo.CurrentCulture));
			}
			report.TableEnd();
			report.SectionEnd();

			report.SectionBegin("Variables");
			report.TableBegin();
			report.RowBegin();
			report.Head("Name");
			report.Head("Value");
			report.Head("Minimum");
			report.Head("Maximum");
			report.Head("Note");
			report.RowEnd();
			foreach (NlpVariable variable in variables)
			{
				double value = variable.VariableValue(solver);
				// Out of bounds is tested first, with slack, and the exact tests come after.
				// Minimum 0 with value -5E-7 is within 1E-6, so it falls through: not fixed, value
				// <= 0, giving "at minimum".
				string note = value < variable.Minimum - Tolerance * Math.Max(1, Math.Abs(variable.Minimum)) || value > variable.Maximum + Tolerance * Math.Max(1, Math.Abs(variable.Maximum)) ? "outside bounds"
					: variable.Minimum == variable.Maximum ? "fixed" : value <= variable.Minimum ? "at minimum" : value >= variable.Maximum ? "at maximum" : "";
				report.Row(variable.Name, Number(value), Number(variable.Minimum), Number(variable.Maximum), note);
			}
			report.TableEnd();
			report.SectionEnd();

			report.SectionBegin("Equations");
			report.TableBegin();
			report.RowBegin();
			report.Head("Name");
			report.Head("Type");
			report.Head("Value");
			report.Head("Constant");
			report.Head("Residual");
			report.RowEnd();
			foreach (NlpEquation equation in rows)
			{
				double violation = Violation(equation, solver);
				// The violation is signed (negative for a short >= row) and compared by size.
				// Scale is 1 before SetScale; with a Scale of 1000 a residual up to 1E-3 passes.
				report.Row(equation.Name, equation.Type.ToString(), Number(Sum(equation, solver)), Number(equation.Rhs),
					equation.Type == NlpEquationType.Objective ? "" : Number(violation) + (Math.Abs(violation) > Tolerance * equation.Scale ? " (not met)" : ""));
			}
			report.TableEnd();
			report.SectionEnd();

			report.SectionBegin("Soft limits crossed");
			report.TableBegin();
			foreach (NlpVariable variable in variables)
			{
				// These dictionaries hold both deviation variables and their rows; OfType keeps
				// only the variables, and null dictionaries (no soft limits) are skipped.
				foreach (NlpDictionary<NlpBase> items in new[] { variable.SoftMinimum, variable.SoftMaximum, variable.SoftEquations })
				{
					foreach (NlpVariable deviation in items == null ? Enumerable.Empty<NlpVariable>() : items.Values.OfType<NlpVariable>())
					{
						double value = deviation.VariableValue(solver);
						// A deviation's threshold uses its owner's Typical, which is the same
						// Typical CreateDeviation gave the deviation.
						if (value > Tolerance * Math.Max(1, Math.Abs(variable.Typical)))
						{
							report.Row(variable.Name, deviation.Name, Number(value));
						}
					}
				}
			}
			report.TableEnd();
			report.SectionEnd();

			if (errors != null && errors.Count > 0)
			{
				report.SectionBegin("Messages");
				report.BulletBegin();
				foreach (string error in errors)
				{
					report.Item(error);
				}
				report.BulletEnd();
				report.SectionEnd();
			}

			// additional is read as flat (title, file) pairs, and an odd last entry is ignored:
			// length 5 gives the pairs 0–1 and 2–3.
			for (int i = 0; additional != null && i + 1 < additional.Length; i += 2)
			{
				report.SectionBegin(additional[i]);
				if (File.Exists(additional[i + 1]))
				{
					// FileShare.ReadWrite lets the file be read while another process still has it
					// open for writing.
					using (StreamReader reader = new StreamReader(new FileStream(additional[i + 1], FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
					{
						report.XmlWriter.WriteElementString("pre", reader.ReadToEnd());
					}
				}
				else
				{
					report.Para(additional[i + 1] + " not found.");
				}
				report.SectionEnd();
			}

			report.DocumentEnd();
			// Both null and empty file names show the report.
			if (string.IsNullOrEmpty(fileName))
			{
				report.Show();
			}
			else
			{
				report.Save(fileName);
			}
		}

		/// <summary>
		/// Shows whether the equation set is square: free variables (not fixed, not supplied by an
		/// input collection or the planning model) against equations, in all and by owner, then the
		/// messages.
		/// </summary>
		public static void ReportSquare(string title, NlpEquationSet equations, IList<string> errors)
		{
			// These are variables that appear in any collection whose direction is Input.
			HashSet<NlpVariable> inputs = new HashSet<NlpVariable>(equations.Collections.Values.Where(c => c.Direction == NlpDictionary.TransferDirection.Input).SelectMany(c => c.Values));
			// Fixed bounds, an input collection, or the Input or CLP type count as given; Hard and
			// Free variables must be solved for.
			Func<NlpVariable, bool> given = v => v.Minimum == v.Maximum || inputs.Contains(v) || v.Type == NlpVariableType.Input || v.Type == NlpVariableType.CLP;
			Report report = new Report();
			report.DocumentBegin(title);

			report.SectionBegin("Degrees of freedom");
			report.TableBegin();
			report.RowBegin();
			report.Head("Owner");
			report.Head("Variables");
			report.Head("Given");
			report.Head("Equalities");
			report.Head("Inequalities");
			report.Head("Degrees of freedom");
			report.RowEnd();
			// Null becomes an owner when any item is untagged. The equation set itself is appended
			// as the marker for the Total row, for which mine accepts every item.
			var owners = equations.Variables.Values.Select(v => v.Tag).Concat(equations.Equations.Values.Select(e => e.Tag)).Distinct().ToList();
			foreach (object owner in owners.Concat(new object[] { equations }))
			{
				Func<NlpBase, bool> mine = item => owner == equations || item.Tag == owner;
				List<NlpVariable> variables = equations.Variables.Values.Where(v => mine(v)).ToList();
				List<NlpEquation> rows = equations.Equations.Values.Where(e => mine(e)).ToList();
				int givenCount = variables.Count(given);
				int equalities = rows.Count(e => e.Type == NlpEquationType.Equal);
				int inequalities = rows.Count(e => e.Type == NlpEquationType.LessOrEqual || e.Type == NlpEquationType.GreaterOrEqual);
				// Degrees of freedom are variables minus given minus equalities; inequalities are
				// shown but not subtracted. For example, 10 variables, 2 given and 7 equalities
				// leave 1.
				report.Row(owner == equations ? "Total" : owner == null ? "(none)" : owner.ToString(), variables.Count.ToString(CultureInfo.CurrentCulture), givenCount.ToString(CultureInfo.CurrentCulture),
					equalities.ToString(CultureInfo.CurrentCulture), inequalities.ToString(CultureInfo.CurrentCulture), (variables.Count - givenCount - equalities).ToString(CultureInfo.CurrentCulture));
			}
			report.TableEnd();
			// This recomputes the Total row's figure over the whole set; Objective and inequality
			// rows do not count.
			int freedom = equations.Variables.Values.Count(v => !given(v)) - equations.Equations.Values.Count(e => e.Type == NlpEquationType.Equal);
			report.Para(freedom == 0 ? "The equations are square." : string.Format(CultureInfo.CurrentCulture, "The equations are not square: {0} degrees of freedom.", freedom));
			report.SectionEnd();

			if (errors != null && errors.Count > 0)
			{
				report.SectionBegin("Messages");
				report.BulletBegin();
				foreach (string error in errors)
				{
					report.Item(error);
				}
				report.BulletEnd();
				report.SectionEnd();
			}

			report.DocumentEnd();
			report.Show();
		}

		/// <summary>Logs every variable's value and bounds and every equation's residual.</summary>
		public static void Dump(IMessage log, NlpEquationSet equations, XlpSolver solver)
		{
			foreach (NlpVariable variable in equations.Variables.Values)
			{
				log.Log(MessageType.Debug, string.Format(CultureInfo.InvariantCulture, "{0} = {1:G10} [{2:G10}, {3:G10}]", variable.Name, variable.VariableValue(solver), variable.Minimum, variable.Maximum));
			}
			foreach (NlpEquation equation in equations.Equations.Values)
			{
				// An Objective row logs its sum, and every other row logs its residual.
				log.Log(MessageType.Debug, string.Format(CultureInfo.InvariantCulture, "{0} ({1}): {2:G10}", equation.Name, equation.Type, equation.Type == NlpEquationType.Objective ? Sum(equation, solver) : Violation(equation, solver)));
			}
		}

		/// <summary>
		/// Runs OOMF on the .xlp file (load the adaptor, add the model as a block, analyse its
		/// degrees of freedom) and adds its output to messages, then a line for non-zero degrees
		/// of freedom and for a problem not reported square.
		/// </summary>
		public static void PimsCheckout(string xlpFileName, string oomfPath, List<string> messages)
		{
			List<string> output = new List<string>();
			using (Process process = new Process())
			{
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardInput = true;
				process.StartInfo.RedirectStandardOutput = true;
				// OOMF's own folder is added to the child's PATH.
				process.StartInfo.EnvironmentVariables["PATH"] = process.StartInfo.EnvironmentVariables["PATH"] + Path.PathSeparator + Path.GetDirectoryName(oomfPath);
				// The working directory is the .xlp folder because the adaptor command passes only
				// the bare file name.
				process.StartInfo.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(xlpFileName));
				process.StartInfo.FileName = oomfPath;
				try
				{
					process.Start();
				}
				catch (Win32Exception e)
				{
					// A Win32Exception from Start is reported as a message, and the check stops
					// without the summary lines.
					messages.Add(oomfPath + ": " + e.Message);
					return;
				}
				process.StandardInput.WriteLine("load lib \"xlpadap\"");
				process.StandardInput.WriteLine("add block b1 as xlpadap(\"model=" + Path.GetFileName(xlpFileName) + "\")");
				process.StandardInput.WriteLine("solver DMO");
				process.StandardInput.WriteLine("analyze dof");
				process.StandardInput.WriteLine("quit");
				// Closing standard input ends the command script after quit.
				process.StandardInput.Close();
				// The wait lasts at most ten seconds, and whatever output remains is then read to
				// the end of the stream.
				process.WaitForExit(10000);
				while (!process.StandardOutput.EndOfStream)
				{
					output.Add(process.StandardOutput.ReadLine());
				}
			}
			messages.AddRange(output);
			// "Problem has 0 ..." passes, while a line such as "Problem has 3 ..." without " 0 "
			// is flagged.
			if (output.Any(line => line.StartsWith("Problem has", StringComparison.Ordinal) && !line.Contains(" 0 ")))
			{
				messages.Add("Non-zero degrees of freedom.");
			}
			// The match ignores case and spacing; if OOMF printed nothing, this message is still
			// added.
			if (!output.Any(line => Regex.IsMatch(line, "problem\\s+is\\s+square", RegexOptions.IgnoreCase)))
			{
				messages.Add("PIMS matrix not square.");
			}
		}

		private static string Number(double value)
		{
			// Report cells use the current culture with 8 significant digits, whereas Dump uses
			// the invariant culture with G10.
			return value.ToString("G8", CultureInfo.CurrentCulture);
		}

		/// <summary>The sum of the equation's terms at the solution.</summary>
		private static double Sum(NlpEquation equation, XlpSolver solver)
		{
			// The values are those from VariableValue, so the sum uses Defaults wherever no
			// solution exists.
			return equation.Sum(variable => variable.VariableValue(solver));
		}

		/// <summary>How far the equation is from being met (0 for a satisfied inequality).</summary>
		private static double Violation(NlpEquation equation, XlpSolver solver)
		{
			// A <= row reports only its excess (sum 12 against 10 gives 2, sum 8 gives 0), while a
			// >= row reports only its shortfall as a negative number (sum 8 against 10 gives -2).
			// Equal and Objective rows give the raw difference.
			double r = Sum(equation, solver) - equation.Rhs;
			return equation.Type == NlpEquationType.LessOrEqual ? Math.Max(0, r) : equation.Type == NlpEquationType.GreaterOrEqual ? Math.Min(0, r) : r;
		}
	}
}
