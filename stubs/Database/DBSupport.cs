// Stand-in for the support class of the plant database client (BelneLia.Ethylene.Database): where
// the database is (here a folder of XML files, named by the appSettings key "databaseFolder" of
// App.config, else the folder "Database" beside the exe), whether it can be reached, the log the
// database layer writes to, and the working and temporary folders.
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Database
{
	/// <summary>
	/// Database location, log and folders.
	/// </summary>
	public static class DBSupport
	{
		private static readonly IMessage _log = new FileLog();

		/// <summary>
		/// The database: the full path of its folder (relative paths are taken from the exe's folder).
		/// </summary>
		public static string OrionDB
		{
			get
			{
				KeyValueConfigurationElement folder = ConfigurationManager.OpenExeConfiguration(Support.Location(Assembly.GetExecutingAssembly())).AppSettings.Settings["databaseFolder"];
				return Support.RelativeFile(Assembly.GetExecutingAssembly(), folder == null || folder.Value.Length == 0 ? "Database" : folder.Value);
			}
		}

		/// <summary>
		/// Whether the database can be reached.
		/// </summary>
		public static bool DBIsConnected
		{
			get { return Directory.Exists(OrionDB); }
		}

		/// <summary>
		/// The log of the database layer and of the plants loaded through it (a file in the
		/// temporary folder).
		/// </summary>
		public static IMessage Log
		{
			get { return _log; }
		}

		/// <summary>
		/// The folder in which the engine and the program write their logs and scratch files.
		/// </summary>
		public static string TemporaryFolder
		{
			get { return Path.GetTempPath(); }
		}

		public static string TemporaryFile(string fileName)
		{
			return Path.Combine(TemporaryFolder, fileName);
		}

		/// <summary>
		/// The user's folder for plant files (a sub-folder of it when one is named), created when
		/// missing.
		/// </summary>
		public static string WorkingFolder(string subFolder)
		{
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), subFolder ?? "");
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// Appends each message, with its time and kind, to Database.log in the temporary folder.
		/// </summary>
		private class FileLog : IMessage
		{
			public void Log(MessageType type, string message)
			{
				File.AppendAllText(TemporaryFile("Database.log"), String.Format(CultureInfo.InvariantCulture, "{0:u} {1}: {2}{3}",
					DateTime.Now, type, message, Environment.NewLine));
			}
		}
	}
}
