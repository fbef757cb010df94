// Stand-in for OOMF.exe, the standalone equation-oriented modelling tool that the PIMS check runs
// (..\Refs\OOMFStandalone\OOMF.exe beside the program). It reads commands on standard input
// (load lib, add block ... as xlpadap("model=<file>"), solver, analyze dof, quit), loads the .xlp
// text model that the equation engine stand-in (XlpSolver.SaveXslpFile) writes, and answers
// "analyze dof" with the degrees of freedom counted from it.
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace OOMF
{
	internal static class Program
	{
		private static int _variables = -1;
		private static int _given;
		private static int _equalities;
		private static int _inequalities;

		private static int Main()
		{
			Console.WriteLine("OOMF standalone");
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				Match match;
				if (line.Length == 0)
				{
					continue;
				}
				else if (line.Equals("quit", StringComparison.OrdinalIgnoreCase))
				{
					break;
				}
				else if ((match = Regex.Match(line, "^load\\s+lib\\s+\"?([^\"]+)\"?$", RegexOptions.IgnoreCase)).Success)
				{
					Console.WriteLine("Library {0} loaded.", match.Groups[1].Value);
				}
				else if ((match = Regex.Match(line, "^add\\s+block\\s+(\\S+)\\s+as\\s+\\w+\\(\"model=([^\"]+)\"\\)$", RegexOptions.IgnoreCase)).Success)
				{
					Load(match.Groups[1].Value, match.Groups[2].Value);
				}
				else if ((match = Regex.Match(line, "^solver\\s+(\\S+)$", RegexOptions.IgnoreCase)).Success)
				{
					Console.WriteLine("Solver {0} selected.", match.Groups[1].Value);
				}
				else if (Regex.IsMatch(line, "^analy[sz]e\\s+dof$", RegexOptions.IgnoreCase))
				{
					if (_variables < 0)
					{
						Console.WriteLine("Error: no block loaded.");
						continue;
					}
					int dof = _variables - _given - _equalities;
					Console.WriteLine("  {0} variables, {1} given, {2} equality and {3} inequality equations.", _variables, _given, _equalities, _inequalities);
					Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Problem has {0} degrees of freedom.", dof));
					Console.WriteLine(dof == 0 ? "Problem is square." : (dof > 0 ? "Problem is under-specified." : "Problem is over-specified."));
				}
				else
				{
					Console.WriteLine("Error: unknown command '{0}'.", line);
				}
			}
			return 0;
		}

		/// <summary>
		/// Counts the model's variables (V lines; those of kind FIXED or INPUT are given) and
		/// equations (E lines; type E is an equality, L and G inequalities, N the objective).
		/// </summary>
		private static void Load(string block, string model)
		{
			int variables = 0, given = 0, equalities = 0, inequalities = 0;
			try
			{
				foreach (string text in File.ReadAllLines(model))
				{
					string[] fields = text.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
					if (fields.Length >= 6 && fields[0] == "V")
					{
						variables++;
						if (fields[5] != "FREE")
						{
							given++;
						}
					}
					else if (fields.Length >= 4 && fields[0] == "E")
					{
						if (fields[2] == "E")
						{
							equalities++;
						}
						else if (fields[2] != "N")
						{
							inequalities++;
						}
					}
				}
			}
			catch (IOException e)
			{
				Console.WriteLine("Error: cannot read model {0}: {1}", model, e.Message);
				return;
			}
			catch (UnauthorizedAccessException e)
			{
				Console.WriteLine("Error: cannot read model {0}: {1}", model, e.Message);
				return;
			}
			_variables = variables;
			_given = given;
			_equalities = equalities;
			_inequalities = inequalities;
			Console.WriteLine("Block {0} loaded from {1}.", block, model);
		}
	}
}
