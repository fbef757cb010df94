// Stand-in for the connector of the XSLP/XPress engine's .NET adaptor: the process-wide debug trace
// file, and the engine's log files in the temporary folder (see XlpSolver.cs).
using System;
using System.Globalization;
using System.IO;

namespace BelneLia.Ethylene.Maths.Xlp
{
	/// <summary>
	/// Process-wide settings of the solver engine.
	/// </summary>
	public static class XlpConnector
	{
		private static string _debugFile;

		/// <summary>Sends the engine's trace to this file (appended); null stops it.</summary>
		public static void SetDebugFile(string fileName)
		{
			_debugFile = fileName;
		}

		internal static void Debug(string format, params object[] arguments)
		{
			if (_debugFile != null)
			{
				File.AppendAllText(_debugFile, DateTime.Now.ToString("s", CultureInfo.InvariantCulture) + " " + string.Format(CultureInfo.InvariantCulture, format, arguments) + Environment.NewLine);
			}
		}

		/// <summary>Opens an engine log in the temporary folder for appending, shared with readers.</summary>
		internal static StreamWriter OpenLog(string name)
		{
			FileStream stream = new FileStream(Path.Combine(Path.GetTempPath(), name), FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
			return new StreamWriter(stream);
		}
	}
}
