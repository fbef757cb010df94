/*
 * Holds plant-wide calculation settings loaded from the running assembly's configuration file. The
 * constructor reads scalar values from the appSettings section, fills a key/value set of solver
 * options from a separate solverSettings section, and builds manifold settings from the same
 * configuration. Several properties also push a new value into the matching appSettings entry of a
 * freshly opened configuration object. WriteXml and ReadXml carry most of the values as
 * attributes, with solver options as solverSettings/item children. NestedInternalRecycles and
 * Defibrillate are not part of that XML form, so ReadXml leaves them as the constructor loaded
 * them.
 */
using System;
using System.Configuration;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;

using BelneLia.Common.Library;

namespace BelneLia.Ethylene.Downstream
{
	public class PlantSettings
	{

		private int                           _closeRecyclesIterations;
		private double                        _closeRecyclesDamping;
		private double                        _closeRecyclesConvergence;
		private bool                          _closeRecyclesRenormalise;
		private bool                          _nestedInternalRecycles;
		/// <summary>
		/// Compiled once from the configured pattern text; ReadXml replaces it with a new Regex
		/// built from the serialised text.
		/// </summary>
		private Regex                         _validNamePattern;
		private string                        _combinedHighMWcomponent;
		/// <summary>
		/// Position of the combined high-MW component within the furnace's standard output list,
		/// derived from its name at construction and taken verbatim from XML in ReadXml.
		/// </summary>
		private int                           _combinedHighMWcomponentIndex;
		private PlantLoadBalanceAlgorithm     _loadBalanceAlgorithm;
		private double                        _furnaceComponentSumErrorLimit;
		private bool                          _executeNonLpIfLpFails;
		private double                        _productComponentNegativeWarningLimit;
		private SolverXslpSettings            _solverSettings;
		private SolverLPSettings              _solverLp;
		private BelneLia.Ethylene.Furnace.ManifoldSettings _manifoldSetings;
		private bool                          _defibrillate;

		public string CombinedHighMWcomponent
		{
			get
			{
				return _combinedHighMWcomponent;
			}
		}

		public int CombinedHighMWcomponentIndex
		{
			get
			{
				return _combinedHighMWcomponentIndex;
			}
		}

		public PlantLoadBalanceAlgorithm LoadBalanceAlgorithm
		{
			get
			{
				return _loadBalanceAlgorithm;
			}
		}

		public double FurnaceComponentSumErrorLimit
		{
			get
			{
				return _furnaceComponentSumErrorLimit;
			}
		}

		public bool ExecuteNonLPIfLPFails
		{
			get
			{
				return _executeNonLpIfLpFails;
			}
		}

		public bool Defibrillate
		{
			get
			{
				return _defibrillate;
			}
		}

		public SolverXslpSettings SolverSettings
		{
			get
			{
				return _solverSettings;
			}
		}

		public SolverLPSettings SolverLPSettings
		{
			get
			{
				return _solverLp;
			}
		}

		public BelneLia.Ethylene.Furnace.ManifoldSettings ManifoldSettings
		{
			get
			{
				return _manifoldSetings;
			}
		}

		/// <summary>
		/// Each appSettings key read here must exist: the collection indexer gives null for an
		/// absent key, so reading .Value then throws, and malformed text makes XmlConvert throw a
		/// FormatException.
		/// </summary>
		public PlantSettings(DataModel model)
		{
			// Configuration is opened for the executing assembly's location, not the host process,
			// so a library loaded elsewhere still reads its own config file.
			var settings = ((AppSettingsSection)ConfigurationManager.OpenExeConfiguration(Support.Location(System.Reflection.Assembly.GetExecutingAssembly())).GetSection("appSettings")).Settings;
			_closeRecyclesIterations = XmlConvert.ToInt32(settings["closeRecyclesIterations"].Value);
			// XmlConvert parses culture-invariant text, so a value such as 0.5 must be written
			// with a dot whatever the machine's locale.
			_closeRecyclesDamping = XmlConvert.ToDouble(settings["closeRecyclesDamping"].Value);
			_closeRecyclesConvergence = XmlConvert.ToDouble(settings["closeRecyclesConvergence"].Value);
			_closeRecyclesRenormalise = XmlConvert.ToBoolean(settings["closeRecyclesRenormalise"].Value);
			_nestedInternalRecycles = XmlConvert.ToBoolean(settings["nestedInternalRecycles"].Value);
			_executeNonLpIfLpFails = XmlConvert.ToBoolean(settings["executeNonLpIfLpFails"].Value);
			_validNamePattern = new Regex(settings["validNamePattern"].Value);
			_combinedHighMWcomponent = settings["combinedHighMWcomponent"].Value;
			_combinedHighMWcomponentIndex = BelneLia.Ethylene.Furnace.FurnaceSupport.StandardFurnaceOutputs.IndexOf(_combinedHighMWcomponent);
			// Enum.Parse is case-sensitive here, so the text must be Mean or Mode exactly (or a
			// numeric value); anything else throws.
			_loadBalanceAlgorithm = (PlantLoadBalanceAlgorithm)Enum.Parse(typeof(PlantLoadBalanceAlgorithm), settings["loadBalanceAlgorithm"].Value);
			_furnaceComponentSumErrorLimit = XmlConvert.ToDouble(settings["furnaceComponentSumErrorLimit"].Value);
			_productComponentNegativeWarningLimit = XmlConvert.ToDouble(settings["productComponentNegativeWarningLimit"].Value);
			_defibrillate = XmlConvert.ToBoolean(settings["defibrillate"].Value);
			_solverSettings = new SolverXslpSettings();
			// Must run after _solverSettings is created, because the reset begins by clearing that
			// object.
			ResetSolverSettingsToDefault();
			_solverLp = new SolverLPSettings();
			_manifoldSetings = new BelneLia.Ethylene.Furnace.ManifoldSettings(ConfigurationManager.OpenExeConfiguration(Support.Location(System.Reflection.Assembly.GetExecutingAssembly())));
		}

		/// <summary>
		/// Clears the solver options, then refills them from the solverSettings section, so any
		/// options loaded by ReadXml are discarded. The section must be declared as an
		/// AppSettingsSection, or the cast fails.
		/// </summary>
		public void ResetSolverSettingsToDefault()
		{
			_solverSettings.Clear();
			var settings = ((AppSettingsSection)ConfigurationManager.OpenExeConfiguration(Support.Location(System.Reflection.Assembly.GetExecutingAssembly())).GetSection("solverSettings")).Settings;
			foreach (KeyValueConfigurationElement setting in settings)
			{
				_solverSettings.Add(setting.Key, setting.Value);
			}
		}

		public int CloseRecyclesIterations
		{
			get
			{
				return _closeRecyclesIterations;
			}
			set
			{
				_closeRecyclesIterations = value;
				// Each setter updates the field first, then opens the configuration again and
				// assigns the new value as invariant text, for example true becomes "true".
				var settings = ((AppSettingsSection)ConfigurationManager.OpenExeConfiguration(Support.Location(System.Reflection.Assembly.GetExecutingAssembly())).GetSection("appSettings")).Settings;
				settings["closeRecyclesIterations"].Value = XmlConvert.ToString(value);
			}
		}

		public double CloseRecyclesDamping
		{
			get
			{
				return _closeRecyclesDamping;
			}
			set
			{
				_closeRecyclesDamping = value;
				var settings = ((AppSettingsSection)ConfigurationManager.OpenExeConfiguration(Support.Location(System.Reflection.Assembly.GetExecutingAssembly())).GetSection("appSettings")).Settings;
				settings["closeRecyclesDamping"].Value = XmlConvert.ToString(value);
			}
		}

		public double CloseRecyclesConvergence
		{
			get
			{
				return _closeRecyclesConvergence;
			}
			set
			{
				_closeRecyclesConvergence = value;
				var settings = ((AppSettingsSection)ConfigurationManager.OpenExeConfiguration(Support.Location(System.Reflection.Assembly.GetExecutingAssembly())).GetSection("appSettings")).Settings;
				settings["closeRecyclesConvergence"].Value = XmlConvert.ToString(value);
			}
		}

		public bool CloseRecyclesRenormalise
		{
			get
			{
				return _closeRecyclesRenormalise;
			}
			set
			{
				_closeRecyclesRenormalise = value;
				var settings = ((AppSettingsSection)ConfigurationManager.OpenExeConfiguration(Support.Location(System.Reflection.Assembly.GetExecutingAssembly())).GetSection("appSettings")).Settings;
				settings["closeRecyclesRenormalise"].Value = XmlConvert.ToString(value);
			}
		}

		public bool NestedInternalRecycles
		{
			get
			{
				return _nestedInternalRecycles;
			}
			set
			{
				_nestedInternalRecycles = value;
				var settings = ((AppSettingsSection)ConfigurationManager.OpenExeConfiguration(Support.Location(System.Reflection.Assembly.GetExecutingAssembly())).GetSection("appSettings")).Settings;
				settings["nestedInternalRecycles"].Value = XmlConvert.ToString(value);
			}
		}

		public Regex ValidNamePattern
		{
			get
			{
				return _validNamePattern;
			}
		}

		public double ProductComponentNegativeWarningLimit
		{
			get
			{
				return _productComponentNegativeWarningLimit;
			}

			set
			{
				_productComponentNegativeWarningLimit = value;
				var settings = ((AppSettingsSection)ConfigurationManager.OpenExeConfiguration(Support.Location(System.Reflection.Assembly.GetExecutingAssembly())).GetSection("appSettings")).Settings;
				settings["productComponentNegativeWarningLimit"].Value = XmlConvert.ToString(value);
			}
		}

		/// <summary>
		/// Member names are matched against the configured and serialised text, so renaming one
		/// breaks existing files.
		/// </summary>
		public enum PlantLoadBalanceAlgorithm { Mean, Mode }

		/// <summary>
		/// Writes attributes onto the element the caller has already started, then the
		/// solverSettings child. Attributes must come before any child element, so the child is
		/// written last.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			// Unlike ReadXml, which returns quietly on null, writing to a null writer is an error.
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			// XmlConvert is used so ReadXml can parse the same invariant text back; 0.25 is
			// written as "0.25".
			writer.WriteAttributeString("closeRecyclesIterations", XmlConvert.ToString(_closeRecyclesIterations));
			writer.WriteAttributeString("closeRecyclesDamping", XmlConvert.ToString(_closeRecyclesDamping));
			writer.WriteAttributeString("closeRecyclesConvergence", XmlConvert.ToString(_closeRecyclesConvergence));
			writer.WriteAttributeString("closeRecyclesRenormalise", XmlConvert.ToString(_closeRecyclesRenormalise));

			// Only the pattern text is kept, so regex options are not carried into the XML.
			writer.WriteAttributeString("validNamePattern", _validNamePattern.ToString());
			writer.WriteAttributeString("combinedHighMWcomponent", _combinedHighMWcomponent);
			// The stored index is written rather than recomputed, and ReadXml restores it as is.
			writer.WriteAttributeString("combinedHighMWcomponentIndex", XmlConvert.ToString(_combinedHighMWcomponentIndex));
			writer.WriteAttributeString("loadBalanceAlgorithm", _loadBalanceAlgorithm.ToString());
			writer.WriteAttributeString("furnaceComponentSumErrorLimit", XmlConvert.ToString(_furnaceComponentSumErrorLimit));
			writer.WriteAttributeString("executeNonLpIfLpFails", XmlConvert.ToString(_executeNonLpIfLpFails));
			writer.WriteAttributeString("productComponentNegativeWarningLimit", XmlConvert.ToString(_productComponentNegativeWarningLimit));

			writer.WriteStartElement("solverSettings");
			foreach (string key in _solverSettings.Keys)
			{
				writer.WriteStartElement("item");
				writer.WriteAttributeString("key", key);
				writer.WriteAttributeString("value", _solverSettings[key]);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Expects the navigator to sit on the element WriteXml wrote. A missing attribute comes
		/// back from GetAttribute as an empty string, and XmlConvert then throws on numeric and
		/// boolean fields.
		/// </summary>
		public void ReadXml(XPathNavigator reader)
		{
			if (reader == null)
			{
				return;
			}
			_closeRecyclesIterations = XmlConvert.ToInt32(reader.GetAttribute("closeRecyclesIterations", ""));
			_closeRecyclesDamping = XmlConvert.ToDouble(reader.GetAttribute("closeRecyclesDamping", ""));
			_closeRecyclesConvergence = XmlConvert.ToDouble(reader.GetAttribute("closeRecyclesConvergence", ""));
			_closeRecyclesRenormalise = XmlConvert.ToBoolean(reader.GetAttribute("closeRecyclesRenormalise", ""));
			_validNamePattern = new Regex(reader.GetAttribute("validNamePattern", ""));
			// A missing attribute leaves the component name empty instead of throwing.
			_combinedHighMWcomponent = reader.GetAttribute("combinedHighMWcomponent", "");
			_combinedHighMWcomponentIndex = XmlConvert.ToInt32(reader.GetAttribute("combinedHighMWcomponentIndex", ""));
			// Uses the shared ParseEnum helper and passes the current algorithm as its third
			// argument.
			_loadBalanceAlgorithm = (PlantLoadBalanceAlgorithm)Support.ParseEnum(typeof(PlantLoadBalanceAlgorithm), reader.GetAttribute("loadBalanceAlgorithm", ""), _loadBalanceAlgorithm);
			_furnaceComponentSumErrorLimit = XmlConvert.ToDouble(reader.GetAttribute("furnaceComponentSumErrorLimit", ""));
			_executeNonLpIfLpFails = XmlConvert.ToBoolean(reader.GetAttribute("executeNonLpIfLpFails", ""));
			_productComponentNegativeWarningLimit = XmlConvert.ToDouble(reader.GetAttribute("productComponentNegativeWarningLimit", ""));

			// The path is relative to the navigator's current node, so items must be direct
			// children of a solverSettings child of that element.
			XPathNodeIterator settingsReader = reader.Select("solverSettings/item");
			// Existing solver options are replaced only when at least one item is present; an
			// absent or empty solverSettings element keeps the current set.
			if (settingsReader != null && settingsReader.Count > 0)
			{
				_solverSettings.Clear();
				while (settingsReader.MoveNext())
				{
					_solverSettings.Add(settingsReader.Current.GetAttribute("key", ""), settingsReader.Current.GetAttribute("value", ""));
				}
			}
		}
	}

}
