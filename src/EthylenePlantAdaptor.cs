using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Config;
using BelneLia.Ethylene.Database;
using BelneLia.Ethylene.Database.DTO;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Downstream
{
	/// <summary>
	/// This class implements the IEthylenePlantInterface Interface for use by the Ethylene
	/// Olefins Calculations.
	/// </summary>
	public class EthylenePlantAdaptor : IEthylenePlantInterface
	{
		/// <summary>Cache of solver objects</summary>
		private static Dictionary<string, FlowsheetModel> _modelCache = new Dictionary<string, FlowsheetModel>();

		/// <summary>This object is the "solver" for this plant mode</summary>
		private FlowsheetModel _model;

		/// <summary>Current plant name is stored here</summary>
		private string _plantName;

		/// <summary>Help with system performance analysis.</summary>
		private static HighResolutionTimer _timer = new HighResolutionTimer();

		/// <summary>If true then debug output will be generated</summary>
		private static bool _debug;

		/// <summary>Currently selected instance of data state</summary>
		private KeyBase _basedOn;

		/// <summary>Most recently legitimately selected data key</summary>
		private SolveKey _lastSolvedKey;

		/// <summary>Currently selected instance of data state</summary>
		private object _selectedKey;

		/// <summary>Last calculated instance of data state</summary>
		private SolveKey _thisSolvedKey;

		/// <summary>
		/// Locates a model by name
		/// </summary>
		/// <returns>Retrieved flowsheet model, or null if not found.</returns>
		public static FlowsheetModel Find(string name)
		{
			FlowsheetModel model;
			if (_modelCache.TryGetValue(name, out model))
				return model;
			return null;
		}

		/// <summary>
		/// Locates a Furnace Bank model by furnace bank name
		/// </summary>
		/// <returns>Retrieved flowsheet model, or null if not found.</returns>
		public static FlowsheetModel FindByFurnaceBankName(string furnaceBankName)
		{
			foreach (FlowsheetModel model in _modelCache.Values)
				if (String.Compare(furnaceBankName, model.FurnaceWrapper.FurnaceBank.Name, true, CultureInfo.InvariantCulture) == 0)
					return model;
			return null;
		}

		/// <summary>
		/// Debug-Only - Get to the real model that's behind the piece from Orion.
		/// </summary>
		public FlowsheetModel Model
		{
			get
			{
				return _model;
			}
		}

		/// <summary>
		/// Generates an entry into the applications debug logging.
		/// </summary>
		/// <param name="caller">Generated entry.</param>
		private void DebugLog(string caller)
		{
		}

		/// <summary>
		/// Generates an entry into the applications debug logging.
		/// </summary>
		/// <param name="caller">Generated entry.</param>
		/// <param name="data">Optional additional parameters to be logged.</param>
		private void DebugLog(string caller, params object[] data)
		{
		}

		/// <summary>
		/// Simulate for each model that's in the cache causing the model to
		/// be saved to the database if it's dirty.
		/// </summary>
		public static void WriteModelsToDatabase()
		{
			// Only dirty models are saved, and each one to the database.
			foreach (FlowsheetModel model in _modelCache.Values)
				if (model.IsDirty)
					model.SaveToDB(FlowsheetModel.SaveOptions.Database);
		}

		/// <summary>
		/// Discards all cached models.
		/// </summary>
		public static void ClearModels()
		{
			// Release anything left over from past executions.
			foreach (FlowsheetModel model in _modelCache.Values)
				model.Dispose();
			_modelCache.Clear();
		}

		/// <summary>
		/// Returns true if any model in the cache has been modified
		/// </summary>
		public static bool ModelsAreDirty()
		{
			foreach (FlowsheetModel model in _modelCache.Values)
				if (model.IsDirty)
					return true;
			return false;
		}

		/// <summary>
		/// Called from Orion to indicate its state of Debug (tracing of inputs and outputs).
		/// </summary>
		/// <param name="value">State of Debug.</param>
		public void SetDebug(bool value)
		{
            DebugLog("+SetDebug", value);
            try
            {
                // The static flag also applies to models loaded later through SelectPlant.
                _debug = value;
                if (_model != null)
                    _model.Debug = _debug;
            }
            finally
            {
                DebugLog("-SetDebug", value);
            }
		}

		/// <summary>
		/// Called from Orion to indicate the name of the plant to calculate.
		/// </summary>
		/// <param name="plantName">Plant name.</param>
		public void SelectPlant(string plantName)
		{
            SelectPlant(plantName, String.Empty);
		}

		/// <summary>
		/// Called from Orion to indicate the name of the plant to calculate.
		/// </summary>
		/// <param name="plantName">Plant name.</param>
		public void SelectPlant(string plantName, string nameCommaDelimitedList)
		{
			DebugLog("+SelectPlant", plantName);
			try
			{
                if (String.IsNullOrEmpty(plantName))
                    throw new ArgumentNullException("plantName");
				_plantName = plantName;
				// Cached models are reused, and only their log and debug settings are refreshed.
				// The name list is used only when a model is first loaded from the database.
				if (!_modelCache.TryGetValue(_plantName, out _model))
				{
					// A name prefixed "file:" loads from the path after the prefix. The cache key
					// keeps the full prefixed string, while the model and _plantName use the bare
					// file name. SelectPlant with the prefixed name finds the cached model again,
					// but Find on the bare name does not.
					if (plantName.StartsWith("file:", StringComparison.InvariantCultureIgnoreCase))
					{
						_model = new FlowsheetModel(DBSupport.Log, null);
						_model.Debug = _debug;
						_model.Load(plantName.Substring(5));
						_plantName = Path.GetFileNameWithoutExtension(plantName.Substring(5));
						_model.Name = _plantName;
						_modelCache.Add(plantName, _model);	// Not plant name 
					}
					else
					{
						_model = new FlowsheetModel(DBSupport.Log, nameCommaDelimitedList);
						_model.Debug = _debug;
						_model.LoadFromDB(_plantName);
						_model.Name = _plantName;
						_modelCache.Add(_plantName, _model);
					}
				}
				else
				{
					_model.Log = DBSupport.Log;
				    _model.Debug = _debug;
				}
			}
			finally
			{			
				DebugLog("-SelectPlant", plantName);
			}
		}

		/// <summary>
		/// Called from Orion to indicate the names of everything currently in use across multiple FG files.
		/// </summary>
		/// <param name="nameCommaDelimitedList">Comma separated names in use.</param>
		public void SetNamesInUse(string nameCommaDelimitedList)
		{
			DebugLog("+SetNamesInUse", nameCommaDelimitedList);
			try
			{
				if (_model != null)
				{
                    // Names are stored upper-cased and split on commas with no trimming, so
                    // surrounding spaces stay part of each name.
                    _model.ExternalNamesInUse.Clear();
                    _model.ExternalNamesInUse.AddRange(nameCommaDelimitedList.ToUpperInvariant().Split(','));
				}
			}
			finally
			{			
				DebugLog("-SetNamesInUse", nameCommaDelimitedList);
			}
		}

		/// <summary>
		/// Called from Orion PlantDesign application to indicate the name of the plant to calculate.
		/// </summary>
		/// <param name="plantName">Plant name.</param>
		/// <param name="model">Model that has configuration.</param>
		public void SelectPlant(string plantName, FlowsheetModel model)
		{
			DebugLog("+SelectPlant");
			try
			{
				_plantName = plantName;
				_model = model;
				// Any cached model under this name is replaced without being disposed. The
				// caller's model becomes the cached and current one.
				if (_modelCache.ContainsKey(plantName))
					_modelCache.Remove(plantName);
				_modelCache.Add(plantName, _model);
			}
			finally
			{			
				DebugLog("-SelectPlant");
			}
		}

		/// <summary>
		/// Called from Orion to determine whether a model has been defined.
		/// </summary>
		/// <param name="plantName">Plant name that flowsheet file would be associated with.</param>
		/// <returns>True if defined, otherwise false.</returns>
		public bool IsPlantDefined(string plantName)
		{
			DebugLog("+IsPlantDefined", plantName);
			try
			{
				// The flowsheet file is looked for next to the executing assembly.
				string filename = Support.RelativeFile(Assembly.GetExecutingAssembly(), plantName + ".flowsheet.xml");
				return File.Exists(filename);
			}
			finally
			{			
				DebugLog("-IsPlantDefined", plantName);
			}
		}

		/// <summary>
		/// Called from Orion to determine the name of the plant that can be simulated.
		/// </summary>
		/// <returns>Comma separated list of flowsheet names that are defined.</returns>
		public string GetPlantNames()
		{
			DebugLog("+GetPlantNames");
			try
			{
				List<string> models = new List<string>();
				string[] files = Directory.GetFiles(Support.RelativeFile(Assembly.GetExecutingAssembly(), ""), "*.flowsheet.xml");
				foreach (string item in files)
					models.Add(Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(item)));
				return String.Join(",", models.ToArray());
			}
			finally
			{			
				DebugLog("-GetPlantNames");
			}
		}

		/// <summary>
		/// Checks that there is base for all the calls.
		/// </summary>
		private void ValidateModel()
		{
			if (_model == null)
				throw new InvalidOperationException(Resources.NoPlantSelected);
			if (_model.Root == null)
				throw new InvalidOperationException(Resources.PlantDoesNotContainValidOperations);
			// Every validated call pushes the selected key back onto the model. Dialogs and other
			// callers that move CurrentKey in between do not leak into later data calls.
			if (_selectedKey != null)
				_model.CurrentKey = _selectedKey;
		}

		/// <summary>
		/// Called from Orion to enquire about plant's configuration (upstream and downstream units,
		/// feed streams etc.).
		/// </summary>
		/// <param name="plantConfiguration">Configuration that Orion has asked for.</param>
		public void GetPlantConfiguration(ref REthylenePlantConfiguration plantConfiguration)
		{
			DebugLog("+GetPlantConfiguration");
			try
			{
				ValidateModel();
				List<string> list = new List<string>();

				plantConfiguration.PlantName = _model.Root.Name;

				// Externally sourced feed streams (not mixers)
				// External feeds (fixed composition mixer stream and reactor external streams)
				foreach (EquipmentNodeBase item in _model)
				{
					MixingNode mixer = item as MixingNode;
					MultiMixerNode multiMixer = item as MultiMixerNode;
					// A simple mixer's stream counts as an external feed only if its composition
					// is not fixed and no internal stream supplies it. Multi-mixer streams are
					// filtered the same way per stream.
					if (mixer != null && !mixer.FixedComposition && mixer.InternalStreamNode == null)
						list.Add(mixer.MixStreamName);
					else if (multiMixer != null)
					{
						foreach (MixerFeedStream mixerFeedStream in multiMixer.MixingStreams)
							if (!mixerFeedStream.FixedComposition && mixerFeedStream.InternalStreamNode == null)
								list.Add(mixerFeedStream.MixStreamName);
					}
					// Reactor reactant streams are always treated as external feeds, whatever the
					// mixer tests decided.
					FedMultiReactorNode reactor = item as FedMultiReactorNode;
					if (reactor != null)
						list.Add(reactor.ReactantStreamName);
				}
				// Each category is sent as a comma-joined string. The shared list is cleared after
				// every join so categories do not accumulate.
				plantConfiguration.DownstreamFeedStreamNames = String.Join(",", list.ToArray());
				list.Clear();

				// Furnace nodes
				foreach (FurnaceNode furnaceNode in _model.Root.FurnaceNodes)
					list.Add(furnaceNode.Name);
				plantConfiguration.FurnaceNames = String.Join(",", list.ToArray());
				list.Clear();

				// Furnace bank feed nodes that aren't mixers (they've been covered as feeds already)
				foreach (FeedNodeBase feedNode in _model.Root.FeedNodes)
					if (feedNode is FeedStreamNode)
						list.Add(feedNode.Name);
				plantConfiguration.FurnaceBankFeedStreamNames = String.Join(",", list.ToArray());
				list.Clear();

				// Internal nodes that aren't streams, etc.
				foreach (EquipmentNodeBase node in _model)
					if (!(node is StreamNodeBase) && !(node is FurnaceBankNode) && !(node is RecycleNode))
						list.Add(node.Name);
				plantConfiguration.InternalUnitNames = String.Join(",", list.ToArray());
				list.Clear();

				// Internal product streams
				foreach (EquipmentNodeBase node in _model)
					if (node is ProductNode)
						list.Add(node.Name);
				plantConfiguration.ProductStreamNames = String.Join(",", list.ToArray());
				list.Clear();

				// Internal recycle streams
				foreach (EquipmentNodeBase node in _model)
					if (node is RecycleNode)
						list.Add(node.Name);
				plantConfiguration.RecycleStreamNames = String.Join(",", list.ToArray());
				list.Clear();

				// Configuration names
				foreach (KeyBase key in _model.Keys)
					if (key is DesignKey || key is ConfigKey)
						list.Add(key.Name);
				plantConfiguration.ConfigurationNames = String.Join(",", list.ToArray());
				list.Clear();

				// Internal streams and equipment feed streams
				foreach (EquipmentNodeBase node in _model)
				{
					// Internal streams are listed by node name. Other nodes contribute their feed
					// stream name when they have one.
					if (node is InternalStreamNodeBase)
						list.Add(node.Name);
					else if (!String.IsNullOrEmpty(node.FeedStreamName))
						list.Add(node.FeedStreamName);
				}

				plantConfiguration.InternalStreamNames = String.Join(",", list.ToArray());
			}
			finally
			{			
				DebugLog("-GetPlantConfiguration");
			}
		}

		/// <summary>
		/// Invoked (internally) to clear the design key and all child data keys.
		/// Used when first calculation cycle of plant starts.
		/// </summary>
		private void ClearData()
		{
			// The debug arguments dereference _model, so ClearData assumes a model has been
			// selected.
			DebugLog("+ClearData", _model.Name, _model.Keys.Count);
			
			// Solve keys are collected first and deleted afterwards. Deleting while enumerating
			// _model.Keys would change the collection mid-loop.
			List<SolveKey> keys = new List<SolveKey>();
			
			foreach (Object item in _model.Keys)
			{
				SolveKey key = item as SolveKey;
				if (key != null)
					keys.Add(key);
			}
			
			DebugLog("+ClearData : SK count", keys.Count);
			
			// Only solve keys are removed, so design and configuration keys survive a reset.
			foreach (SolveKey key in keys)
				_model.DeleteKey(key);

			_model.ClearEquations();
			_model.Root.ManifoldNode.ClearManifoldCalc();
			
			// TFS19596: Setting _thisSolvedKey because plantModel.Debug gives error
			// message "solver key does match the solve key selected", when this flag is true 
			_thisSolvedKey = null; 
			
			// Once any solved keys exist, they have to be deleted to prevent problems and inconsistencies.
			// TFS17509
			_selectedKey = _lastSolvedKey = null;				
			DebugLog("-ClearData", _model.Name, _model.Keys.Count);
		}

		/// <summary>
		/// Returns true if the text1 is the same as text2.
		/// </summary>
		/// <param name="text1">First string to compare</param>
		/// <param name="text2">Second string to compare</param>
		/// <returns>True if text1 is functionally identical to text2.</returns>
		private static bool Same(string text1, string text2)
		{
			return String.Compare(text1, text2, true, CultureInfo.InvariantCulture) == 0;
		}

		/// <summary>
		/// Called from Orion to select an configuration whose inputs are to be used for a run
		/// of the solver model. This could be the "Design" configuration or some other config.
		/// This is only supposed to be called the first time Orion needs to access a configuration
		/// so, we clear down the solve keys first. This call also defines the timestamp of the
		/// run that Orion is creating.
		/// </summary>
		/// <param name="configurationName">Name of configuration to be selected.</param>
		/// <param name="calculationTime">Timestamp of run.</param>
		public void SelectData(string configurationName, DateTime calculationTime)
		{
			// Equal to if didn't find any...
			TimeSpan distance = TimeSpan.MaxValue;
			object found = null;

			DebugLog("+SelectData", configurationName, calculationTime, _model.Name);
			
			try
			{
				/* We want to be able to select any value, even if it doesn't make
				 * any sense as the new inputs may change things so that we are back
				 * in the realms of anything being possible.
				 */
				_selectedKey = null;
				
				ValidateModel();
				
				/* We want to use the design key with the closest timestamp to the calculation
				 * time as our basis for the calculation unless we find a key that has the
				 * same time. */
				_model.CurrentKey = _model.DesignKey;

				// Three passes happen in one loop over the keys. An exact timestamp match on a
				// solve key wins at once. Otherwise the named design or config key is remembered
				// as a fallback. A solve key descended from that configuration replaces the
				// fallback when it is strictly earlier than calculationTime and nearer than any
				// found so far.
				foreach (object key in _model.Keys)
				{
					SolveKey solveKey = key as SolveKey;
					if (solveKey != null && solveKey.CalculationTime == calculationTime)
					{
						// We've found an exact match.
						_selectedKey = _model.CurrentKey = key;
						// An exact match reuses the existing solve key. No new key is created, and
						// _basedOn and the solved-key history are left as they were.
						return;
					}
					if ((key is DesignKey || key is ConfigKey) && Same(((KeyBase)key).Name, configurationName))
					{
						// The first matching configuration key is kept only while nothing better
						// is known. A later closer solve key overwrites it, but a second
						// configuration key of the same name never does.
						if (found == null)
							found = key;

						// The continue skips the progenitor test below. A design or config key is
						// never itself a SolveKey, so nothing is lost.
						continue;
					}
					if (solveKey != null)
					{
						object progenitor = solveKey.Progenitor;
						if ((progenitor is DesignKey || progenitor is ConfigKey) && Same(((KeyBase)progenitor).Name, configurationName))
						{
							// Only solve keys strictly before the calculation time qualify. A key
							// exactly at the time was already handled as an exact match, and keys
							// from the future are ignored.
							if (calculationTime > solveKey.CalculationTime)
							{
								TimeSpan diff = calculationTime - solveKey.CalculationTime;
								if (diff < distance)
								{
									distance = diff;
									found = solveKey;
								}
							}
						}
					}
				}

				// If neither the configuration nor any descendant was found, found is still null.
				// The current key, _basedOn and the new key's basis all become null.
				_model.CurrentKey = found;
				
				_basedOn = found as KeyBase;
				// The new solve key records the key it was derived from. GetDefault later reads
				// values through _basedOn, so defaults come from this basis rather than from the
				// new key.
				SolveKey newKey = new SolveKey(calculationTime, _basedOn);

				_model.AddKey(newKey);

				// The new key is added before copying, so the copy target already belongs to the
				// model. The copy seeds it with the basis data.
				_model.CopyKey(found, newKey, true);
				// The previous run's key is shifted into _lastSolvedKey before _thisSolvedKey is
				// replaced, giving a one-step history.
				_lastSolvedKey = _thisSolvedKey;
				_thisSolvedKey = newKey;
				_selectedKey = _model.CurrentKey = newKey;
			}
			finally
			{			
				DebugLog("-SelectData", configurationName, calculationTime);
			}
		}

		/// <summary>
		/// To be called after a data retrieval cycle - see Issue R10738 QA-3439.
		/// </summary>
		/// <returns>The results.</returns>
		public bool RefreshCachedLineups()
		{
			bool rebalance = false;
			try
			{
				// Lineup data is rebuilt only when a furnace wrapper exists and its bank reports
				// dirty lineups. The true result tells the caller a rebalance is needed.
				if(_model != null && _model.FurnaceWrapper != null)
					if(_model.FurnaceWrapper.FurnaceBank.LineupsAreDirty)
					{
						// The node is looked up by the bank's name, which FindNode resolves
						// through the root in a valid sub-flowsheet and throws otherwise.
						FurnaceBankNode bankNode = FindNode(_model.FurnaceWrapper.FurnaceBank.Name, typeof(EquipmentNodeBase)) as FurnaceBankNode;
						bankNode.ManifoldNode.RebuildLineupDatum();
						rebalance = true;
					}
			}
			finally
			{
				DebugLog("-RefreshCachedLineups");
			}
			return rebalance;
		}

		/// <summary>
		/// Called from Orion to cause a particular elements of the plant to appear on the screen.
		/// Either a data configuration or a design configuration.
		/// </summary>
		/// <param name="windowHandle">Parent for window.</param>
		/// <param name="displayType">Indicates what is to be displayed.</param>
		/// <returns></returns>
		public bool Display(IntPtr windowHandle, string displayType)
		{
			DebugLog("+Display");
			try
			{
				IWin32Window parent = new WindowHandleWrapper(windowHandle);
				// The first comma-separated token selects the view. Any remainder is left in
				// displayType as the view's argument, for example a node name or a lineup
				// sequence.
				string window = StringFunctions.Comma(ref displayType).ToLowerInvariant();
				switch (window)
				{
					case "connections":
						DisplayConnectionReport(parent);
						// Can't really ever cause anything to be dirty.
						return false;
					case "design":
						return DisplayDesignUI(parent, displayType);
					case "configuration":
						if (String.IsNullOrEmpty(displayType))
							DisplayConfigurationUI(parent, null);
						else
							DisplayConfigurationUI(parent, displayType);
						// Everything a user does within configuration mode is thinking them up.
						// And there's no reason to overwrite those "Think Ups".
						return false;
					case "scenario":
						DisplayScenarioUI(parent);
						// This falls through to return false, as do unknown view names.
						break;	// Has to write all scenario to database.
					case "analysis":
						// Doesn't impact anything.
						DisplayAnalysisUI(parent);
						return false;
					case "constraint":
						DisplayConstraintUI(parent);
						return false;
					case "lineups":
						return DisplayLineupsUI(parent);
					case "lineup":
						return DisplayLineupUI(parent, displayType);
				}
				return false;
			}
			finally
			{				
				DebugLog("-Display");
			}
		}

		/// <summary>
		/// Starts the "Plant Design" application.
		/// </summary>
		/// <param name="window">Parent to show dialog box on.</param>
		private bool DisplayDesignUI(IWin32Window window, string selectedNode)
		{
			ValidateModel();

			EquipmentNodeBase node = null;
			if (!String.IsNullOrEmpty(selectedNode))
			{
				node = _model.FindEquipmentName(selectedNode);
			}
			// With no matching node the full design form opens. Its shown handler is attached only
			// when the furnace bank configuration is invalid, so the user is prompted to pick a
			// bank.
			if(node == null)
				return PlantDesignForm.EditPlantDesign(window, _model, DBSupport.Log, !_model.Root.IsValidSubFlowsheet ? new EventHandler(form_Shown) : null);
			else
				return PropertyDlg.DisplayDialog(window, node);
		}

		/// <summary>
		/// Handles the design shown event, this is only invoked if the furnace bank
		/// configuration is invalid.
		/// </summary>
		/// <param name="sender">Sender of the message (typically the PlantDesignForm).</param>
		/// <param name="e">Generic event arguments.</param>
		private void form_Shown(object sender, EventArgs e)
		{
			PlantDesignForm form = sender as PlantDesignForm;
			if (form != null)
			{
				if (!form.FlowsheetModel.Root.IsValidSubFlowsheet)
				{
					string selectedName = SelectFurnaceBankForm.Select(form, null);
					if (!String.IsNullOrEmpty(selectedName))
					{
						form.FlowsheetModel.SelectFurnaceBank(selectedName);
						// Reassigning the same model to the form makes it pick up the newly
						// selected bank.
						form.FlowsheetModel = form.FlowsheetModel;
					}
				}
			}
		}


		/// <summary>
		/// Initiates the configuration dialog.
		/// </summary>
		/// <param name="window">Parent dialog.</param>
		/// <param name="preSelect">Pre-select node, or null to leave default.</param>
		private void DisplayConfigurationUI(IWin32Window window, string preSelect)
		{
			ValidateModel();
			object preservedKey = _model.CurrentKey;
			try
			{
				// Configuration edits are made against the design key, and the caller's key is
				// restored even if the dialog throws.
				_model.CurrentKey = _model.DesignKey;
				EquipmentNodeBase initial = null;
				if (!String.IsNullOrEmpty(preSelect))
				{
					initial = FindNode(preSelect, typeof(EquipmentNodeBase));
				}
                ParameterEditorDlg.DisplayModalDialog(window, _model, EditModes.Configuration, initial, false);
                // The model is marked dirty whatever the user did in the dialog.
                _model.IsDirty = true;
			}
			finally
			{
				_model.CurrentKey = preservedKey;
			}
		}

		/// <summary>
		/// Initiates the scenario dialog.
		/// </summary>
		/// <param name="window">Parent dialog.</param>
		private void DisplayScenarioUI(IWin32Window window)
		{
			object preservedKey = _model.CurrentKey;
			try
			{
                ParameterEditorDlg.DisplayModalDialog(window, _model, EditModes.Scenario);
			}
			finally
			{
				_model.CurrentKey = preservedKey;
			}
		}

		private bool DisplayLineupsUI(IWin32Window window)
		{
			if (_model.Root.IsValidSubFlowsheet)
			{
				FurnaceBank furnaceBank = FurnaceBankDlg.ConfigureLineUps(window, _model.FurnaceWrapper.FurnaceBank.Name, null);
				if (furnaceBank != null)
				{
					if (furnaceBank.LineupsAreDirty)
					{
						// Refresh the UI
						FurnaceBankNode bankNode = FindNode(_model.FurnaceWrapper.FurnaceBank.Name, typeof(EquipmentNodeBase)) as FurnaceBankNode;
						if (bankNode != null)
						{
							// The furnace bank state is captured before the bank is reselected and
							// restored afterwards, so reselection does not lose runtime state. The
							// model is then marked dirty, design-changed and no longer
							// cancellable.
							using (MemoryStream furnaceState = bankNode.FlowsheetModel.GetFurnaceBankState())
							{
								bankNode.FlowsheetModel.SelectFurnaceBank(bankNode.Name);
								bankNode.FlowsheetModel.SetFurnaceBankState(furnaceState);
								bankNode.FlowsheetModel.IsDirty = true;
								bankNode.FlowsheetModel.IsDesignChanged = true;
								bankNode.FlowsheetModel.CanCancel = false;
							}
						}
					}
					else
					{
						_model.Root.RefreshCachedObjects();
						_model.IsDirty = _model.IsDesignChanged = true;
					}
					return true;
				}
			}
			return false;
		}

		private bool DisplayLineupUI(IWin32Window window, string preSelect)
		{
			if (!String.IsNullOrEmpty(preSelect))
			{
				LineUp lineup = null;
				// The argument is parsed as a lineup database sequence. Non-numeric text throws,
				// and values of zero or less open nothing.
				int dbSeq = Convert.ToInt32(preSelect);
				if (dbSeq > 0)
					lineup = ECSupport.GetLineupByDBSeq(dbSeq);
				// The lineup must belong to this model's furnace bank, not merely exist.
				if (lineup != null && _model.FurnaceWrapper.FurnaceBank.LineUps.Contains(lineup))
				{
					LineUpDlg.ShowDlg(window, _model.FurnaceWrapper.FurnaceBank, lineup, true);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Adds a constraint error review tab.
		/// </summary>
		/// <param name="reviewForm">Parent form.</param>
		/// <param name="model">Related model.</param>
		private static void AddReviewTab(FurnaceLimitReview reviewForm, FlowsheetModel model)
		{
			// First find the latest solve key
			SolveKey bestMatch = null;
			foreach (Object item in model.Keys)
			{
				SolveKey key = item as SolveKey;
				if (key != null)
					if (bestMatch == null || bestMatch.CalculationTime < key.CalculationTime)
						bestMatch = key;
			}
			
			// Now set that as the key to use
			object preservedKey = model.CurrentKey;
			try
			{
				model.CurrentKey = bestMatch == null ? model.DesignKey : bestMatch;
				reviewForm.AddControlTab(new PlantLimitReviewControl(model), model.Name + " " + model.CurrentKey.ToString());
			}
			finally
			{
				model.CurrentKey = preservedKey;
			}
		}

		/// <summary>
		/// Adds constraint errors from all plants to the review form.
		/// </summary>
		/// <param name="reviewForm">Form to add tabs to.</param>
        public static void AddPlantConstraints(FurnaceLimitReview reviewForm, string plantName)
		{
            // A null or empty name adds a tab for every cached model. An unknown name adds
            // nothing.
            if (String.IsNullOrEmpty(plantName))
            {
			    foreach (FlowsheetModel model in _modelCache.Values)
				    AddReviewTab(reviewForm, model);
            }
            else
            {
                FlowsheetModel model = Find(plantName);
                if (model != null)
                    AddReviewTab(reviewForm, model);
            }
		}

		/// <summary>
		/// Initiates the constraint dialog.
		/// </summary>
		/// <param name="window">Parent dialog.</param>
		private void DisplayConstraintUI(IWin32Window window)
		{
			FurnaceLimitReview reviewForm = new FurnaceLimitReview();
			AddReviewTab(reviewForm, _model);
			// The form is shown only when there is something to display. Otherwise it is disposed
			// at once.
			if (reviewForm.AnythingToShow)
				reviewForm.Show(window);
			else
				reviewForm.Dispose();
		}

		/// <summary>
		/// Initiates the analysis dialog.
		/// </summary>
		/// <param name="window">Parent dialog.</param>
		private void DisplayAnalysisUI(IWin32Window window)
		{
			object preservedKey = _model.CurrentKey;
			try
			{
                ParameterEditorDlg.DisplayModalDialog(window, _model, EditModes.Analysis);
			}
			finally
			{
				_model.CurrentKey = preservedKey;
			}
		}

		//
		// Section provides routines for displaying any portion of the model in a fairly generic
		//

		/// <summary>
		/// Generates a table of information relating to a particular item. The table is nominally
		/// two columns with the property name on the left-hand side and the property value on the
		/// right. For composite items (or arrays of values) additional sub-tables may be created.
		/// </summary>
		/// <param name="report">Report's document.</param>
		/// <param name="item"></param>
		private void ReportOnItem(Report report, Object item)
		{
			if (item == null)
				return;
			
			FieldInfo[] fields = item.GetType().GetFields();
			foreach (FieldInfo member in fields)
				if (member.IsPublic && !member.IsStatic)
				{
					// Simple values and strings are written first as rows. Other class-typed
					// members are expanded afterwards, so nested tables follow the flat
					// properties.
					if (member.FieldType.IsClass)
					{
						object value = member.GetValue(item);
						if (value is String)
							report.Row(member.Name, value.ToString());
					}
					else
						report.Row(member.Name, (member.GetValue(item) ?? "(null)").ToString());
				}
			foreach (FieldInfo member in fields)
				if (member.IsPublic && !member.IsStatic && member.FieldType.IsClass)
				{
					object value = member.GetValue(item);
					if (!(value is String))
					{
						IEnumerable collection = value as IEnumerable;
						if (collection != null)
						{
							int index = 0;
							foreach (Object sub1 in collection)
							{
								if (sub1 == null)
									report.Row((index++).ToString(CultureInfo.CurrentCulture) + " " + member.Name, "null");
                                else if (sub1.GetType().IsPrimitive)
								{
									StringBuilder all = new StringBuilder();
									foreach (Object sub2 in collection)
										all.Append(" " + sub2.ToString());
									report.Row(member.Name, all.ToString());
									break;
								}
								else
								{
									report.Row((index++).ToString(CultureInfo.CurrentCulture) + " " + member.Name, sub1.ToString());
									// Recursion has no cycle guard, so self-referencing object
									// graphs would not terminate.
									ReportOnItem(report, sub1);
								}
							}
						}
						else
						{
							report.Row(member.Name, (member.GetValue(item) ?? "(null)").ToString());
							ReportOnItem(report, value);
						}
					}
				}			
		}

		/// <summary>
		/// Method to help abbreviate code to place a title at the top.
		/// </summary>
		/// <param name="report">Document being constructed.</param>
		/// <param name="sectionTitle">Title of section.</param>
		private static void DisplayConnectionReport1(Report report, string sectionTitle)
		{
			report.SectionBegin(sectionTitle);
			report.XmlWriter.WriteStartElement("table"); // HTML
			report.Style("width:100%;");	// HTML
			report.RowBegin();
			report.Head(Resources.Configuration);
			report.Head(Resources.InfoOrionPlant);
			report.Head(Resources.ResultsPlantOrion);
			report.RowEnd();
			report.RowBegin();
			report.CellBegin();
			report.Style("padding:0;");	// HTML
			report.TableBegin();
		}

		/// <summary>
		/// Method to help abbreviate code.
		/// </summary>
		/// <param name="report">Document being constructed.</param>
		private static void DisplayConnectionReport2(Report report)
		{
			report.TableEnd();
			report.CellEnd();
			report.CellBegin();
			report.Style("padding:0;");	// HTML
			report.TableBegin();
		}

		/// <summary>
		/// Method to help abbreviate code.
		/// </summary>
		/// <param name="report">Document being constructed.</param>
		private static void DisplayConnectionReport3(Report report)
		{
			report.TableEnd();
			report.CellEnd();
			report.RowEnd();
			report.TableEnd();
			report.SectionEnd();
		}

		/// <summary>
		/// Creates a table with all three items side by side.
		/// </summary>
		/// <param name="sectionTitle">Document being constructed.</param>
		/// <param name="item1">First item</param>
		/// <param name="item2">Second item</param>
		/// <param name="item3">Third item</param>
		private void DisplayConnectionReport4(Report report, string sectionTitle, Object item1, Object item2, Object item3)
		{
			DisplayConnectionReport1(report, sectionTitle);
			ReportOnItem(report, item1);
			DisplayConnectionReport2(report);
			ReportOnItem(report, item2);
			DisplayConnectionReport2(report);
			ReportOnItem(report, item3);
			DisplayConnectionReport3(report);
		}

		/// <summary>
		/// Generates a connectivity table from a comma separated list of names.
		/// </summary>
		/// <param name="report">Document being constructed.</param>
		/// <param name="items"></param>
		private void DisplayConnectivity(Report report, string items)
		{
			if (String.IsNullOrEmpty(items))
				return;
			report.ParaBegin();
			string[] list = items.Split(',');
			foreach (string item in list)
			{
				string fromNames = GetUpstreamConnection(item);
				string toNames = GetDownstreamConnection(item);
				if (!String.IsNullOrEmpty(fromNames))
					report.Text(fromNames + ">");
				report.XmlWriter.WriteElementString("b", item);
				if (!String.IsNullOrEmpty(toNames))
					report.Text(">" + toNames);
				report.Text(" ");
			}
			report.ParaEnd();
		}

		/// <summary>
		/// Creates a pop-up dialog box displaying the configuration and connectivity of the
		/// model.
		/// </summary>
		/// <param name="parent">Owning window.</param>
		private void DisplayConnectionReport(IWin32Window parent)
		{
			Report report = new Report();
			report.DocumentBegin(String.Format(CultureInfo.CurrentCulture, Resources.OlefinsSchedulerConnectionReportFor, _plantName));
			REthylenePlantConfiguration plantConfiguration = new REthylenePlantConfiguration();
			GetPlantConfiguration(ref plantConfiguration);
			
			/* Build the display
			 */
			REthylenePlantInfo dummyPlantInfo = new REthylenePlantInfo();
			REthylenePlantResults dummyPlantResults = new REthylenePlantResults();
			DisplayConnectionReport4(report, Resources.Plant, plantConfiguration, dummyPlantInfo, dummyPlantResults);

			report.SectionBegin("Unit connectivity");
			DisplayConnectivity(report, plantConfiguration.FurnaceNames);
			DisplayConnectivity(report, plantConfiguration.InternalUnitNames);
			report.SectionEnd();

			report.SectionBegin("Stream connectivity");
			DisplayConnectivity(report, plantConfiguration.FurnaceBankFeedStreamNames);
			DisplayConnectivity(report, plantConfiguration.DownstreamFeedStreamNames);
			DisplayConnectivity(report, plantConfiguration.ProductStreamNames);
			DisplayConnectivity(report, plantConfiguration.RecycleStreamNames);
			DisplayConnectivity(report, plantConfiguration.InternalStreamNames);
			report.SectionEnd();
			
			if (!String.IsNullOrEmpty(plantConfiguration.FurnaceBankFeedStreamNames))
			{
				report.SectionBegin(Resources.FeedStreams);
				string[] list = plantConfiguration.FurnaceBankFeedStreamNames.Split(',');
				foreach (string item in list)
				{
					REthylenePlantFeedStreamConfiguration feedStreamConfiguration = new REthylenePlantFeedStreamConfiguration();
					feedStreamConfiguration.Name = item;
					GetFeedStreamConfiguration(ref feedStreamConfiguration);
					REthylenePlantFeedStreamInfo feedStreamInfo = new REthylenePlantFeedStreamInfo();
					REthylenePlantFeedStreamResults feedStreamResults = new REthylenePlantFeedStreamResults();
					DisplayConnectionReport4(report, String.Format(CultureInfo.CurrentCulture, Resources.FurnaceFeedStream, item), feedStreamConfiguration, feedStreamInfo, feedStreamResults);
				}
				report.SectionEnd();
			}

			if (!String.IsNullOrEmpty(plantConfiguration.FurnaceNames))
			{
				report.SectionBegin(Resources.Furnaces);
				string[] furnaceNames = plantConfiguration.FurnaceNames.Split(',');
				foreach (string item in furnaceNames)
				{
					REthylenePlantFurnaceConfiguration furnaceConfiguration = new REthylenePlantFurnaceConfiguration();
					furnaceConfiguration.Name = item;
					GetFurnaceConfiguration(ref furnaceConfiguration);
					REthylenePlantFurnaceInfo furnaceInfo = new REthylenePlantFurnaceInfo();
					REthylenePlantFurnaceResults furnaceResults = new REthylenePlantFurnaceResults();
					DisplayConnectionReport4(report, String.Format(CultureInfo.CurrentCulture, Resources.FurnaceItem, item), furnaceConfiguration, furnaceInfo, furnaceResults);
				}
				report.SectionEnd();
			}

			if (!String.IsNullOrEmpty(plantConfiguration.DownstreamFeedStreamNames))
			{
				report.SectionBegin(Resources.DownstreamFeeds);
				string[] list = plantConfiguration.DownstreamFeedStreamNames.Split(',');
				foreach (string item in list)
				{
					REthylenePlantDownstreamFeedStreamConfiguration downstreamStreamConfiguration = new REthylenePlantDownstreamFeedStreamConfiguration();
					downstreamStreamConfiguration.Name = item;
					GetDownstreamFeedStreamConfiguration(ref downstreamStreamConfiguration);
					REthylenePlantDownstreamFeedStreamInfo downstreamStreamInfo = new REthylenePlantDownstreamFeedStreamInfo();
					REthylenePlantDownstreamFeedStreamResults downstreamStreamResults = new REthylenePlantDownstreamFeedStreamResults();
					DisplayConnectionReport4(report, String.Format(CultureInfo.CurrentCulture, Resources.DownstreamFeed, item), downstreamStreamConfiguration, downstreamStreamInfo, downstreamStreamResults);
				}
				report.SectionEnd();
			}

			if (!String.IsNullOrEmpty(plantConfiguration.ProductStreamNames))
			{
				report.SectionBegin(Resources.ProductStreams);
				string[] list = plantConfiguration.ProductStreamNames.Split(',');
				foreach (string item in list)
				{
					REthylenePlantStreamConfiguration productStreamConfiguration = new REthylenePlantStreamConfiguration();
					productStreamConfiguration.Name = item;
					GetStreamConfiguration(ref productStreamConfiguration);
					REthylenePlantProductStreamInfo productStreamInfo = new REthylenePlantProductStreamInfo();
					REthylenePlantStreamResults productStreamResults = new REthylenePlantStreamResults();
					DisplayConnectionReport4(report, String.Format(CultureInfo.CurrentCulture, Resources.ProductStream, item), productStreamConfiguration, productStreamInfo, productStreamResults);
				}
				report.SectionEnd();
			}

			if (!String.IsNullOrEmpty(plantConfiguration.InternalUnitNames))
			{
				report.SectionBegin(Resources.OtherUnits);
				string[] list = plantConfiguration.InternalUnitNames.Split(',');
				foreach (string item in list)
				{
					REthylenePlantInternalUnitConfiguration internalUnitConfiguration = new REthylenePlantInternalUnitConfiguration();
					internalUnitConfiguration.Name = item;
					GetInternalUnitConfiguration(ref internalUnitConfiguration);

					report.SectionBegin(String.Format(CultureInfo.CurrentCulture, Resources.InternalUnit, item));
					report.XmlWriter.WriteStartElement("table");	// HTML
					report.Style("width:100%");	// HTML
					report.RowBegin();
					report.CellBegin();
					report.TableBegin();
					ReportOnItem(report, internalUnitConfiguration);
					report.TableEnd();
					report.TableBegin();
					if (!String.IsNullOrEmpty(internalUnitConfiguration.Items))
					{
						string[] items = internalUnitConfiguration.Items.Split(',');
						foreach (string itemName in items)
						{
							REthylenePlantInternalUnitItemConfiguration internalUnitItemConfiguration = new REthylenePlantInternalUnitItemConfiguration();
							internalUnitItemConfiguration.Name = itemName;
							GetInternalUnitItemConfiguration(ref internalUnitItemConfiguration);
							StringBuilder descriptor = new StringBuilder();
							if (internalUnitItemConfiguration.IsSchedulable)
								descriptor.Append(Resources.Schd + " ");
							if (internalUnitItemConfiguration.IsCalculatedInput)
								descriptor.Append(Resources.CalcInp + " ");
							if (internalUnitItemConfiguration.IsResult)
								descriptor.Append(Resources.Rslt + " ");
							// Dots get a following space so long datum paths can wrap in the
							// report.
							report.Row(internalUnitItemConfiguration.Name.Replace(".", ". "),
								internalUnitItemConfiguration.Description,
								descriptor.ToString().Trim(),
								internalUnitItemConfiguration.MinimumValue.ToString("G4", CultureInfo.CurrentCulture),
								internalUnitItemConfiguration.MaximumValue.ToString("G4", CultureInfo.CurrentCulture),
								internalUnitItemConfiguration.NodeUniqueType,
								internalUnitItemConfiguration.UnitsOfMeasure);
						}
					}
					report.TableEnd();
					report.CellEnd();
					report.CellBegin();
					report.Text(Resources.ForEachItem);
					report.TableBegin();
					ReportOnItem(report, new REthylenePlantInternalUnitItemInfo());
					report.TableEnd();
					report.CellEnd();
					report.CellBegin();
					report.Text(Resources.ForEachItem);
					report.TableBegin();
					ReportOnItem(report, new REthylenePlantInternalUnitItemResults());
					report.TableEnd();
					report.CellEnd();
					report.RowEnd();
					report.TableEnd();
					report.SectionEnd();
				}
				report.SectionEnd();
			}

			if (!String.IsNullOrEmpty(plantConfiguration.InternalStreamNames))
			{
				report.SectionBegin(Resources.InternalStreams);
				string[] list = plantConfiguration.InternalStreamNames.Split(',');
				foreach (string item in list)
				{
					REthylenePlantStreamConfiguration internalStreamConfiguration = new REthylenePlantStreamConfiguration();
					internalStreamConfiguration.Name = item;
					GetStreamConfiguration(ref internalStreamConfiguration);
					REthylenePlantStreamResults internalStreamResults = new REthylenePlantStreamResults();
					// Internal streams have no info structure, so null is passed and ReportOnItem
					// leaves that column empty.
					DisplayConnectionReport4(report, String.Format(CultureInfo.CurrentCulture, Resources.InternalStreamItem, item), internalStreamConfiguration, null, internalStreamResults);
				}
				report.SectionEnd();
			}
			report.DocumentEnd();
			report.Show();
		}

		/// <summary>
		/// Generates the constraint data for all furnaces based on the Constraint.xml file
		/// linked to a resource in this project.
		/// </summary>
		/// <returns>Loaded XML or error.</returns>
		public string GetConstraintData()
		{
			return _model.GetConstraintData();
		}

		/// <summary>
		/// Associates the named node with the internal construct returned by this function.
		/// For things like Product and internal stream nodes there are no equipment nodes of same name
		/// due to such streams being created from the actual connections. Therefore this is
		/// made to look the node up as a feed stream node instead. Argh!
		/// </summary>
		/// <param name="name">Name of connection.</param>
		/// <returns>Matching node.</returns>
		private FeedNodeBase FindFeedStreamNode(string name)
		{
			// Both names are upper-cased with the invariant culture, giving a case-insensitive
			// match. The exception quotes the upper-cased name.
			name = name.ToUpperInvariant();
			foreach (FeedNodeBase node in _model.Root.FeedNodes)
				if (name == node.Name.ToUpperInvariant())
					return node;
			throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidFeedStreamName, name));
		}

		/// <summary>
		/// Looks for a furnace node in the root that matches the name specified.
		/// </summary>
		/// <param name="name">Name specified.</param>
		/// <returns>Related furnace node.</returns>
		private FurnaceNode FindFurnaceNode(string name)
		{
			name = name.ToUpperInvariant();
			foreach (FurnaceNode node in _model.Root.FurnaceNodes)
				if (name == node.Name.ToUpperInvariant())
					return node;
			throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidFurnaceName, name));
		}

		/// <summary>
		/// Searches for an external feed stream on a mixer with the nominated name.
		/// </summary>
		/// <param name="name">Name of stream.</param>
		/// <param name="throwExceptionOnNotFound">If true, exception is thrown.</param>
		/// <returns>Matching mixer node.</returns>
		private EquipmentNodeBase FindMixerFromExternalFeed(string name, bool throwExceptionOnNotFound)
		{
			foreach (EquipmentNodeBase node in _model)
			{
				MixingNode mixer = node as MixingNode;
				if (mixer != null)
				{
					// A mixer node is checked only against its own stream name. The continue skips
					// the multi-mixer test, which cannot apply to it.
					if (String.Compare(name, mixer.MixStreamName, true, CultureInfo.InvariantCulture) == 0)
						return mixer;
					continue;
				}

				MultiMixerNode multiMixerNode = node as MultiMixerNode;
				if (multiMixerNode != null)
				{
					foreach (MixerFeedStream item in multiMixerNode.MixingStreams)
						if (String.Compare(name, item.MixStreamName, true, CultureInfo.InvariantCulture) == 0)
							return multiMixerNode;
				}
			}
			// With throwExceptionOnNotFound false, callers get null. GetDownstreamConnection
			// relies on this to try mixers, then reactors, then FindNode.
			if (throwExceptionOnNotFound)
				throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidFeedStreamName, name));
			return null;
		}

		/// <summary>
		/// Searches for an external feed stream on a Reactor with the nominated name.
		/// </summary>
		/// <param name="name">Name of stream.</param>
		/// <param name="throwExceptionOnNotFound">If true, exception is thrown.</param>
		/// <returns>Matching mixer node.</returns>
		private FedMultiReactorNode FindReactorFromExternalFeed(string name, bool throwExceptionOnNotFound)
		{
			foreach (object obj in _model)
			{
				FedMultiReactorNode node = obj as FedMultiReactorNode;
				if (node != null && String.Compare(name, node.ReactantStreamName, true, CultureInfo.InvariantCulture) == 0)
					return (FedMultiReactorNode)node;
			}
			if (throwExceptionOnNotFound)
				throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidFeedStreamName, name));
			return null;
		}

		/// <summary>
		/// Supplies an equipment node matching the required criterion. Will ignore incoming feed or outlet streams.
		/// </summary>
		/// <param name="name">Name of equipment node.</param>
		/// <param name="expectedType">Expected type of node.</param>
		/// <returns>Associated node.</returns>
		private EquipmentNodeBase FindNode(string name, Type expectedType)
		{
			name = name.ToUpperInvariant();
			
			// Lookup goes in three passes, and the first hit wins. Equipment names and equipment
			// feed-stream names come first, then external streams on mixers and reactors, and
			// lastly the root's feed, furnace and manifold nodes. The last pass runs only for a
			// valid sub-flowsheet. Matching is case-insensitive because both sides are
			// upper-cased.
			foreach (EquipmentNodeBase item in _model)
			{
				if (name == item.Name.ToUpperInvariant() && expectedType.IsInstanceOfType(item))
					return item;
                // A feed-stream name match returns the attached feed stream node, not the
                // equipment that owns it.
                if (!String.IsNullOrEmpty(item.FeedStreamName) && name == item.FeedStreamName.ToUpperInvariant() && expectedType.IsInstanceOfType(item.EquipmentFeedStream))
					return item.EquipmentFeedStream;
			}

			foreach (EquipmentNodeBase item in _model)
			{
				MixingNode mixer = item as MixingNode;
				// An external mixer or reactor stream resolves to the owning mixer or reactor
				// node. Callers then search its streams by name again.
				if (mixer != null && name == mixer.MixStreamName.ToUpperInvariant() && expectedType.IsInstanceOfType(item))
					return (EquipmentNodeBase)item;

				MultiMixerNode multiMixer = item as MultiMixerNode;
				if (multiMixer != null)
					foreach (MixerFeedStream mixerFeedStream in multiMixer.MixingStreams)
						if (name == mixerFeedStream.MixStreamName.ToUpperInvariant() && expectedType.IsInstanceOfType(item))
							return (EquipmentNodeBase)item;

				FedMultiReactorNode reactor = item as FedMultiReactorNode;
				if (reactor != null && name == reactor.ReactantStreamName.ToUpperInvariant() && expectedType.IsInstanceOfType(item))
					return (EquipmentNodeBase)item;
			}
			
			if (_model.Root.IsValidSubFlowsheet)
			{
				foreach (EquipmentNodeBase item in _model.Root.FeedNodes)
					if (name == item.Name.ToUpperInvariant() && expectedType.IsInstanceOfType(item))
						return item;
				foreach (EquipmentNodeBase item in _model.Root.FurnaceNodes)
					if (name == item.Name.ToUpperInvariant() && expectedType.IsInstanceOfType(item))
						return item;
				if (name == _model.Root.ManifoldNode.Name.ToUpperInvariant() && expectedType.IsInstanceOfType(_model.Root.ManifoldNode))
					return _model.Root.ManifoldNode;
			}
			
			// Not-found always throws. The null checks some callers make after FindNode never see
			// null.
			throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidEquipmentName, name));
		}

		/// <summary>
		/// Derived from the FeedStreamNode, retrieves from that node information that the furnace
		/// bank end needs to know about a particular feed stream.
		/// </summary>
		/// <param name="feedStreamConfiguration">Information about that feed stream.</param>
		public void GetFeedStreamConfiguration(ref REthylenePlantFeedStreamConfiguration feedStreamConfiguration)
		{
			DebugLog("+GetFeedStreamConfiguration");
			try
			{
				ValidateModel();
				FeedNodeBase node = FindFeedStreamNode(feedStreamConfiguration.Name);
				feedStreamConfiguration.Description = node.Description;
				switch (node.UnderlyingStream.StreamType)
				{
					case BelneLia.Ethylene.Common.FeedStreamType.Feed:
						feedStreamConfiguration.StreamType = BelneLia.Ethylene.Furnace.StreamType.Feed;
						break;
					case BelneLia.Ethylene.Common.FeedStreamType.Balancing:
						feedStreamConfiguration.StreamType = BelneLia.Ethylene.Furnace.StreamType.Balancing;
						break;
					case BelneLia.Ethylene.Common.FeedStreamType.Ethane:
						feedStreamConfiguration.StreamType = BelneLia.Ethylene.Furnace.StreamType.Ethane;
						break;
					case BelneLia.Ethylene.Common.FeedStreamType.NonRegenerableFlow:
						feedStreamConfiguration.StreamType = BelneLia.Ethylene.Furnace.StreamType.NonRegenerableFlow;
						break;
					case BelneLia.Ethylene.Common.FeedStreamType.Propane:
						feedStreamConfiguration.StreamType = BelneLia.Ethylene.Furnace.StreamType.Propane;
						break;
				}
			}
			finally
			{				
				DebugLog("-GetFeedStreamConfiguration");
			}
		}

		/// <summary>
		/// Derived from the FurnaceNode, retrieves from that node information that the furnace bank end
		/// needs to know about a particular furnace in the plant.
		/// </summary>
		/// <param name="furnaceConfiguration">Information about that furnace.</param>
		public void GetFurnaceConfiguration(ref REthylenePlantFurnaceConfiguration furnaceConfiguration)
		{
			DebugLog("+GetFurnaceConfiguration");
			try
			{
				ValidateModel();
				FurnaceNode node = FindFurnaceNode(furnaceConfiguration.Name);
				furnaceConfiguration.Description = node.Description;
				furnaceConfiguration.DefaultRegressionName = node.UnderlyingFurnace.DefaultRegressionName;
				furnaceConfiguration.Equivalence = node.UnderlyingFurnace.Equivalence;
				List<string> regressions = new List<string>();
				foreach (BelneLia.Ethylene.Common.RegressionDataSet regressionData in node.UnderlyingFurnace.Type.RegressedRegressionSets)
					regressions.Add(regressionData.Name);
				furnaceConfiguration.AvailableRegressionNames = String.Join(",", regressions.ToArray());
			}
			finally
			{				
				DebugLog("-GetFurnaceConfiguration");
			}
		}

		/// <summary>
		/// Looks to identify how a furnace is connected to the manifolds of a furnace bank if
		/// they exist.
		/// </summary>
		/// <param name="ethylenePlantFurnaceConnection">Identifed information.</param>
		public void GetFurnaceHeaderConnection(ref REthylenePlantFurnaceConnection ethylenePlantFurnaceConnection)
		{
			DebugLog("+GetFurnaceHeaderConnection");
			try
			{
				ValidateModel();
				if (_model.Root.IsValidSubFlowsheet)
				{
					FurnaceBank bank = this.Model.FurnaceWrapper.FurnaceBank;
					if (bank != null)
					{
						FurnaceHeaderInfo furnaceConnections = bank.FurnaceHeaderConnections.GetFurnaceHeaderInfo(ethylenePlantFurnaceConnection.FurnaceName);
						if (furnaceConnections != null)
						{
							FeedHeaderAllocationComparer comparer = new FeedHeaderAllocationComparer();
							furnaceConnections.FeedHeaderAllocations.Sort(comparer);
							ethylenePlantFurnaceConnection.FurnaceHeaderAllocations = new double[furnaceConnections.FeedHeaderAllocations.Count];
							List<string> names = new List<string>();
							List<string> dbSeqs = new List<string>();
							for (int n = 0; n < furnaceConnections.FeedHeaderAllocations.Count; n++)
							{
								FeedHeaderAllocation allocation = furnaceConnections.FeedHeaderAllocations[n];
								ethylenePlantFurnaceConnection.FurnaceHeaderAllocations[n] = allocation.Allocation;
								names.Add(allocation.FeedHeader.Name);
								dbSeqs.Add(allocation.FeedHeader.DBSeq.ToString());
							}
							ethylenePlantFurnaceConnection.HeaderNames = String.Join(",", names.ToArray());
							ethylenePlantFurnaceConnection.HeaderDBSeqs = String.Join(",", dbSeqs.ToArray());
						}
					}
				}
			}
			finally
			{
				DebugLog("-GetFurnaceHeaderConnection");
			}
		}

		/// <summary>
		/// Derived from the EquipmentNodeBase, retrieves from that node information that the furnace bank end
		/// needs to know about a particular downstream feed stream (as opposed to a furnace feed stream).
		/// </summary>
		/// <param name="downstreamStreamConfiguration">Information about that stream.</param>
		public void GetDownstreamFeedStreamConfiguration(ref REthylenePlantDownstreamFeedStreamConfiguration downstreamStreamConfiguration)
		{
			DebugLog("+GetDownstreamFeedStreamConfiguration");
			try
			{
				ValidateModel();
				EquipmentNodeBase equipmentNode = FindNode(downstreamStreamConfiguration.Name, typeof(EquipmentNodeBase));
				MixingNode mixer = equipmentNode as MixingNode;
				if (mixer != null)
				{
					downstreamStreamConfiguration.Description = mixer.Description;
					// The Need flags tell Orion which values SetDownstreamFeedStreamInfo will
					// actually apply for this mixer.
					downstreamStreamConfiguration.NeedComposition = !mixer.FixedComposition;
					downstreamStreamConfiguration.NeedMassFlowRate = mixer.MixerType == MixingType.FlowRate && mixer.MixFlowValueType != MixingFlowValueType.Fixed;
					downstreamStreamConfiguration.NeedMassFlowRatio = mixer.MixerType == MixingType.FlowRatio && mixer.MixFlowValueType != MixingFlowValueType.Fixed;
					return;
				}

				MultiMixerNode multiMixer = equipmentNode as MultiMixerNode;
				if (multiMixer != null)
				{
					foreach (MixerFeedStream test in multiMixer.MixingStreams)
						if (Same(test.MixStreamName, downstreamStreamConfiguration.Name))
						{
							downstreamStreamConfiguration.Description = multiMixer.Description;
							downstreamStreamConfiguration.NeedComposition = !test.FixedComposition;
							downstreamStreamConfiguration.NeedMassFlowRate = test.MixerType == MixingType.FlowRate && test.MixFlowValueType != MixingFlowValueType.Fixed;
							downstreamStreamConfiguration.NeedMassFlowRatio = test.MixerType == MixingType.FlowRatio && test.MixFlowValueType != MixingFlowValueType.Fixed;
							return;
						}
				}

				FedMultiReactorNode reactor = equipmentNode as FedMultiReactorNode;
				if (reactor != null)
				{
					downstreamStreamConfiguration.Description = reactor.Description;
					// Reactor feeds never need composition, flow or ratio from Orion.
					downstreamStreamConfiguration.NeedComposition = false;
					downstreamStreamConfiguration.NeedMassFlowRate = false;
					downstreamStreamConfiguration.NeedMassFlowRatio = false;
					return;
				}

				// FindNode can return a node that is none of these kinds, such as plain equipment
				// matched by name, and this rejects it.
				throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidEquipmentName, downstreamStreamConfiguration.Name));
			}
			finally
			{				
				DebugLog("-GetDownstreamFeedStreamConfiguration");
			}
		}

		/// <summary>
		/// Derived from the EquipmentNodeBase, retrieves from that node information that the furnace bank end
		/// needs to know about a particular product stream.
		/// </summary>
		/// <param name="productStreamConfiguration">Information about the product stream.</param>
		public void GetStreamConfiguration(ref REthylenePlantStreamConfiguration productStreamConfiguration)
		{
			DebugLog("+GetStreamConfiguration");
			try
			{
				ValidateModel();
				EquipmentNodeBase equipmentNode = FindNode(productStreamConfiguration.Name, typeof(EquipmentNodeBase));
				if (!(equipmentNode is StreamNodeBase) && !(equipmentNode is RecycleNode) && !(equipmentNode is EquipmentFeedNode))
					throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidEquipmentName, productStreamConfiguration.Name));
				productStreamConfiguration.Description = equipmentNode.Description;
				
			}
			finally
			{				
				DebugLog("-GetStreamConfiguration");
			}
		}

		/// <summary>
		/// Called from OlefinsDesigner to construct a connection report.
		/// </summary>
		/// <param name="name">Name of stream.</param>
		/// <returns>Names of equipment nodes that connect to stream.</returns>
		public string GetUpstreamConnection(string name)
		{
			DebugLog("+GetUpstreamConnection");
			try
			{
				ValidateModel();
				EquipmentNodeBase equipmentNode = FindNode(name, typeof(EquipmentNodeBase));
				if (equipmentNode == null)
					return null;

				// External
				EquipmentFeedNode external = equipmentNode as EquipmentFeedNode;
				if (external != null)
				{
					if (external.DownstreamNode != null && external.DownstreamNode.Upstream != null)
						return external.DownstreamNode.Upstream.Name;
					return null;
				}
				
				MixingNode mixer = equipmentNode as MixingNode;
				if (mixer != null)
				{
					// Asking for a mixer's external stream returns null because that stream has
					// nothing upstream. Asking for the mixer itself lists its external stream
					// followed by its own feed stream.
					if (String.Compare(name, mixer.MixStreamName, true, CultureInfo.InvariantCulture) == 0)
						return null;
					return mixer.MixStreamName + "," + equipmentNode.FeedStreamName;
				}

				MultiMixerNode multiMixerNode = equipmentNode as MultiMixerNode;
				if (multiMixerNode != null)
				{
					StringBuilder all = new StringBuilder();
					foreach (MixerFeedStream item in multiMixerNode.MixingStreams)
					{
						// A multi-mixer queried by one of its external streams has no upstream.
						// Otherwise every external stream is listed, followed by the mixer's feed.
						if (String.Compare(name, item.MixStreamName, true, CultureInfo.InvariantCulture) == 0)
							return null;
						all.Append(item.MixStreamName + ", ");
					}
					all.Append(equipmentNode.FeedStreamName);
					return all.ToString();
				}
				
				FedMultiReactorNode reactor = equipmentNode as FedMultiReactorNode;
				if (reactor != null)
				{
					if (String.Compare(name, reactor.ReactantStreamName, true, CultureInfo.InvariantCulture) == 0)
						return null;
					return reactor.ReactantStreamName + "," + equipmentNode.FeedStreamName;
				}

				// Because of the way we link to stream and recycle lineup connections are by input (aka upstream)
				if (equipmentNode is StreamNodeBase || equipmentNode is RecycleNode)
					return equipmentNode.Upstream.Name;

				// Because of the way we link to equipment, lineup connections are by output (aka downstream)
				// to the feed stream and that's done on the furnace bank feed tab in olefins designer.
				return equipmentNode.FeedStreamName;
			}
			finally
			{				
				DebugLog("-GetUpstreamConnection");
			}
		}

		/// <summary>
		/// Called from OlefinsDesigner to construct a connection report.
		/// </summary>
		/// <param name="name">Name of stream.</param>
		/// <returns>Names of equipment nodes that connect from stream.</returns>
		public string GetDownstreamConnection(string name)
		{
			DebugLog("+GetDownstreamConnection");
			try
			{
				ValidateModel();
				// External mixer and reactor streams connect straight to their owner, so those are
				// resolved before the general lookup.
				EquipmentNodeBase equipmentNode = FindMixerFromExternalFeed(name, false);
				if (equipmentNode != null)
					return  equipmentNode.Name;
				FedMultiReactorNode reactorNode = FindReactorFromExternalFeed(name, false);
				if (reactorNode != null)
					return reactorNode.Name;

				equipmentNode = FindNode(name, typeof(EquipmentNodeBase));
				if (equipmentNode == null)
					return null;

				// External
				EquipmentFeedNode external = equipmentNode as EquipmentFeedNode;
				if (external != null)
				{
					if (external.DownstreamNode != null)
						return external.DownstreamNode.Name;
					return null;
				}

				// Because of the way we link to stream and recycle lineup connections are by output (aka downstream)
				InternalStreamNodeBase internalStream = equipmentNode as InternalStreamNodeBase;
				if (internalStream != null)
					return internalStream.DownstreamNode.Name;

				// Some nodes don't make it on to the lineup
				if (equipmentNode.NumberStreams == 0)
					return null;
				// Because of the way we link to equipment, lineup connections are by input (aka upstream)
				// to the feed stream and that's done on the furnace bank feed tab in olefins designer.
				StringBuilder sb = new StringBuilder();
				foreach(EquipmentNodeBase output in equipmentNode.Downstream)
					if (output != null)
					{
						// Stream and recycle outputs are named directly. Other equipment is named
						// by its feed stream, and outputs with neither are left out.
						if (output is StreamNodeBase || output is RecycleNode)
						{
							if (sb.Length > 0)
								sb.Append(',');
							sb.Append(output.Name);
						}
						else if (!String.IsNullOrEmpty(output.FeedStreamName))
						{
							if (sb.Length > 0)
								sb.Append(',');
							sb.Append(output.FeedStreamName);
						}
					}
				return sb.ToString();
			}
			finally
			{				
				DebugLog("-GetDownstreamConnection");
			}
		}

		/// <summary>
		/// Returns true if this item is a parameter-type datum that is known to Orion.
		/// </summary>
		/// <param name="item">Datum to be tested.</param>
		/// <returns>True if is valued parameter datum, otherwise false.</returns>
		private static bool IsParamKnownToOrion(Datum item)
		{
			BaseParameterDatum param = item as BaseParameterDatum;
			if (param != null)
			{
				// Only the behaviour bits are compared. Other flag bits in Behaviour do not affect
				// whether Orion knows the parameter.
				if ((param.Behaviour & DatumBehaviour.BehaviourMask) == DatumBehaviour.CalculatedInput
					|| (param.Behaviour & DatumBehaviour.BehaviourMask) == DatumBehaviour.Schedulable
					|| (param.Behaviour & DatumBehaviour.BehaviourMask) == DatumBehaviour.Intermediate
					|| (param.Behaviour & DatumBehaviour.BehaviourMask) == DatumBehaviour.Output)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Searches the collection of data for Datum that are part of a combined datum that
		/// Orion could schedule or want to know about, and compiles a list of those names.
		/// 
		/// Terminology: NodeName % Collection.Id % ItemIndex.DatumId
		/// </summary>
		/// <param name="list">List of names for later output.</param>
		/// <param name="collection">Current collection being interrogated.</param>
		/// <param name="recurse">True when sub-collections are to be interrogated also.</param>
		/// <param name="name">Accomplished name.</param>
		private void BuildDatumNameList(List<string> list, DatumCollection collection, bool recurse, string name)
		{
			// Names take the form Node.CollectionId.Index.DatumId. Nested collections add their
			// index and id before the datum's, as in "F1.Ctl.0.Sub.2.TMT". Index counts every
			// entry in the collection, so it matches DatumList positions even though collections
			// and non-parameters are skipped.
			name = name + "." + collection.Id;
			int index = 0;
			foreach (Datum datum in collection.DatumList)
			{
				BaseParameterDatum item = datum as BaseParameterDatum;
				if (item != null)
					list.Add(name + "." + index.ToString(CultureInfo.InvariantCulture) + "." + item.DatumId);
				else if (recurse)
				{
					DatumCollection sub = datum as DatumCollection;
					if (sub != null)
						BuildDatumNameList(list, sub, true, name + "." + index.ToString(CultureInfo.InvariantCulture));
				}
				index++;
			}
		}

		/// <summary>
		/// Supplies configuration information about a specific equipment node in the collection.
		/// </summary>
		/// <param name="internalUnitConfiguration">Supplied list will be overwritten.</param>
		public void GetInternalUnitConfiguration(ref REthylenePlantInternalUnitConfiguration internalUnitConfiguration)
		{
			DebugLog("+GetInternalUnitConfiguration");
			try
			{
				ValidateModel();
				EquipmentNodeBase node = FindNode(internalUnitConfiguration.Name, typeof(EquipmentNodeBase));
				List<string> list = new List<string>();
				internalUnitConfiguration.Description = node.Description;
				// Furnace bank nodes list only their top-level parameters. Sub-collections are not
				// recursed.
				BuildDatumNameList(list, node.Datums, !(node is FurnaceBankNode), node.Name);
                internalUnitConfiguration.Items = String.Join(",", list.ToArray());
			}
			finally
			{				
				DebugLog("-GetInternalUnitConfiguration");
			}
		}

		/// <summary>
		/// Looks in a collection for the datum described by the name given. Returns null if not found.
		/// </summary>
		/// <param name="name">Name of the generally non-simple name.</param>
		/// <param name="collection">Collection that is to be search at this point.</param>
		/// <returns>Datum id described by name, or null if not.</returns>
		private BaseParameterDatum FindDatumInCollection(string name, DatumCollection collection)
		{
			// The leading collection id is discarded, and the next token is taken as the DatumList
			// index. What remains is either the datum id or the path into a nested collection.
			// Parsing an index that is not numeric throws.
			StringFunctions.Token(ref name, '.');
			int index = Convert.ToInt32(StringFunctions.Token(ref name, '.'), CultureInfo.InvariantCulture);
			Datum item = collection.DatumList[index];
			BaseParameterDatum param = item as BaseParameterDatum;
			// A parameter is accepted only when its id equals all of the remaining name, so any
			// leftover path means no match here.
			if (param != null && item.DatumId == name)
				return param;
			DatumCollection sub = item as DatumCollection;
			if (sub != null)
			{
				Datum datum = FindDatumInCollection(name, sub);
				if (datum != null)
					return datum as BaseParameterDatum;
			}
			return null;
		}

		/// <summary>
		/// Locates the Datum identified by a name (in Orion terminology).
		/// </summary>
		/// <param name="name">Orion name of item.</param>
		/// <returns>Found item.</returns>
		private BaseParameterDatum FindDatum(string name)
		{
			// The first token names the node, and the rest is resolved within that node's datums.
			EquipmentNodeBase node = FindNode(StringFunctions.Token(ref name, '.'), typeof(EquipmentNodeBase));
			BaseParameterDatum param = FindDatumInCollection(name, node.Datums);
			if (param != null)
				return param;
			throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidDatumName, node.Name, name));
		}

		/// <summary>
		/// Builds a unique identifying string of the datum in the same format as the NodeUnique property.
		/// </summary>
		/// <param name="collection">Data collection to start from.</param>
		/// <param name="itemName">Name of datum (including any lead in items to the collection).</param>
		/// <returns>Unique type of the item.</returns>
		private string BuildNodeUniqueName(string itemName, DatumCollection collection)
		{
			// The same token layout as FindDatumInCollection is used, but any datum counts, not
			// only parameters. Nested names come out as "Collection: Datum".
			StringFunctions.Token(ref itemName, '.');
			int index = Convert.ToInt32(StringFunctions.Token(ref itemName, '.'), CultureInfo.InvariantCulture);
			Datum item = collection.DatumList[index];
			if (item.DatumId == itemName)
				return item.Name;
			DatumCollection sub = item as DatumCollection;
			if (sub != null)
			{
				string output = BuildNodeUniqueName(itemName, sub);
				if (!String.IsNullOrEmpty(output))
					return sub.Name + ": " + output;
			}
			return null;
		}

		/// <summary>
		/// Using the name supplied, obtain the NodeUniqueName that is used to construct editing
		/// dialog boxes for the item.
		/// </summary>
		/// <param name="itemName">Item being looked up (Control.ControlMode.RequestControl).</param>
		/// <returns>String value to be used (TubeMetalTemperature).</returns>
		private string GetNodeUniqueType(string itemName)
		{
			string name;
			EquipmentNodeBase node = FindNode(StringFunctions.Token(ref itemName, '.'), typeof(EquipmentNodeBase));
			if (!String.IsNullOrEmpty(name = BuildNodeUniqueName(itemName, node.Datums)))
				return name;
			throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidDatumName, node.Name, itemName));
		}

		/// <summary>
		/// Supplies information (or definition) of a particular item within an
		/// internal node.
		/// </summary>
		/// <param name="internalUnitItemConfiguration">Item being interrogated.</param>
		public void GetInternalUnitItemConfiguration(ref REthylenePlantInternalUnitItemConfiguration internalUnitItemConfiguration)
		{
			DebugLog("+GetInternalUnitItemConfiguration");
			try
			{
				ValidateModel();
				BaseParameterDatum datum = FindDatum(internalUnitItemConfiguration.Name);
				internalUnitItemConfiguration.Description = datum.Description;
				internalUnitItemConfiguration.IsResult = (datum.Behaviour & DatumBehaviour.BehaviourMask) == DatumBehaviour.Output;
				internalUnitItemConfiguration.IsSchedulable = (datum.Behaviour & DatumBehaviour.BehaviourMask) == DatumBehaviour.Schedulable;
				internalUnitItemConfiguration.IsCalculatedInput = (datum.Behaviour & DatumBehaviour.BehaviourMask) == DatumBehaviour.CalculatedInput;
				internalUnitItemConfiguration.MaximumValue = datum.MaxErrorValue;
				internalUnitItemConfiguration.MinimumValue = datum.MinErrorValue;
				internalUnitItemConfiguration.Type = datum.Name;
				internalUnitItemConfiguration.NodeUniqueType = GetNodeUniqueType(internalUnitItemConfiguration.Name);
				// The unit text is null when the datum has no Orion units.
				internalUnitItemConfiguration.UnitsOfMeasure = datum.OrionUnits == null ? null : datum.OrionUnits.ExternalUnit;
				// DesignTime, Configurable, Schedulable, CalculatedInput and Output map to their
				// own item types. Every other behaviour, including Intermediate, reports as
				// Intermediate.
				switch (datum.Behaviour & DatumBehaviour.BehaviourMask)
				{
					case DatumBehaviour.DesignTime:
						internalUnitItemConfiguration.ItemType = ItemType.Simple;
						break;
					case DatumBehaviour.Configurable:
						internalUnitItemConfiguration.ItemType = ItemType.Customisable;
						break;
					case DatumBehaviour.Schedulable:
						internalUnitItemConfiguration.ItemType = ItemType.Schedulable;
						break;
					case DatumBehaviour.CalculatedInput:
						internalUnitItemConfiguration.ItemType = ItemType.Measured;
						break;
					case DatumBehaviour.Output:
						internalUnitItemConfiguration.ItemType = ItemType.Result;
						break;
					default:
						internalUnitItemConfiguration.ItemType = ItemType.Intermediate;
						break;
				}
			}
			finally
			{				
				DebugLog("-GetInternalUnitItemConfiguration");
			}
		}

		//
		// Produce a data set (instance) of Orion Information

		/// <summary>
		/// Called from Orion. For most cases, the real work for a number of routines occurs here rather
		/// than at a later point in time.
		/// </summary>
		/// <param name="plantInfo">Plant information. Items that allow for overrides are
		/// supplied these values. Items that don't allow for overrides and where default
		/// model data is zero store the incoming new data.</param>
		public void SetPlantInfo(ref REthylenePlantInfo plantInfo)
		{
			DebugLog("+SetPlantInfo");
			try
			{
				CheckValid();
				_model.Root.OutletPressure.CurrentValue = Units.Pressure.Orion.Internal(plantInfo.FurnaceOutletPressure);
				// The lineup is set by name from the scheduler's plant info.
				_model.Root.ManifoldNode.LineupDatum.SetCurrentValue(plantInfo.LineupName);
				_model.OrionSolveOptions = plantInfo.SolveOptions;
			}
			finally
			{				
				DebugLog("-SetPlantInfo");
			}
		}

		/// <summary>
		/// If the composition has lumped components then the supplied value are target
		/// lumped values that need to be resolved into an actual composition. Otherwise
		/// they are not lumped and so are a straight forward composition.
		/// </summary>
		/// <param name="fractions">Fractions datum.</param>
		/// <param name="isLumped">True if the incoming compositional data is for the user-defined
		/// lumps as opposed to the real full range.</param>
		/// <param name="values">Incoming fractions.</param>
		private static void LoadComposition(MassFractionCompositionDatum fractions, bool isLumped, double[] values)
		{
			if (isLumped)
			{
				ComponentList lumps = ComponentList.LumpingList;
				CompositionFraction target = fractions.LumpedCompositionDatum.CurrentValue;
				// Changes are bracketed by BeginUpdate and EndUpdate, and the finally block always
				// closes the bracket. This holds even when values is shorter than the target and
				// indexing throws.
				target.BeginUpdate();
				try
				{
					int skipped = 0;
					for (int n = 0; n < target.Count; n++)
					{
						// A lump that is not valid still takes a slot in the target but has no
						// value in the incoming array. The running skip count keeps the two
						// indexes in step. With lumps valid, invalid, valid, values[0] goes to
						// slot 0, slot 1 is zeroed, and values[1] goes to slot 2.
						if (!lumps.Components[n].IsValid())
						{
							skipped++;
							target[n] = 0;
						}
						else
							target[n] = values[n - skipped];
					}
					// The result is rescaled so that the fractions sum to 1. Incoming values that
					// add up to 0.98 are therefore stretched proportionally rather than rejected.
					target.Normalise(1.0);
				}
				finally
				{
					target.EndUpdate();
				}
			}
			else
			{
				CompositionFraction target = fractions.FullCompositionDatum.CurrentValue;
				target.BeginUpdate();
				try
				{
					for (int n = 0; n < CompositionDataCollection.Components.Count; n++)
						target[n] = values[n];
					target.Normalise(1.0);
				}
				finally
				{
					target.EndUpdate();
				}
			}
		}

		/// <summary>
		/// Returns the default value for a particular Datum given UOM requirements.
		/// </summary>
		/// <param name="datum">Datum to obtain data from.</param>
		/// <param name="units">Orion units to use.</param>
		/// <returns></returns>
		private double GetDefault(DoubleScalarDatum datum, UnitSet units)
		{
			// Defaults are read from the key the current run was derived from, not from the run's
			// own key, so earlier overrides in this run are not echoed back.
			double value = datum.GetKeyValue(_basedOn);
			return GetDefault(value, units);
		}

		/// <summary>
		/// Supplies value converted to Orion units.
		/// </summary>
		/// <param name="value">Default value to be converted to Orion units.</param>
		/// <param name="units">Orion units to convert to, or null to leave unchanged.</param>
		/// <returns></returns>
		private static double GetDefault(double value, UnitSet units)
		{
			// Null units means the value is dimensionless and passes through unchanged.
			if (units != null)
				value = units.Orion.External(value);
			return value;
		}

		/// <summary>
		/// Called from Orion. At time of creation, construct an instance of this with default data.
		/// </summary>
		/// <param name="feedStreamInfo">Input stream information.</param>
		public void GetFeedStreamInfoDefault(ref REthylenePlantFeedStreamInfo feedStreamInfo)
		{
			DebugLog("+GetFeedStreamInfoDefault");
			try
			{
				CheckValid();
				// Only FeedStreamNode feeds take these values. Other feed node types are found but
				// silently ignored. An unknown name throws inside FindFeedStreamNode.
				FeedStreamNode stream = FindFeedStreamNode(feedStreamInfo.Name) as FeedStreamNode;
				if (stream != null)
				{
					feedStreamInfo.MaximumMassFlow = GetDefault(stream.MaximumFlow, Units.MassFlowrate);
					feedStreamInfo.MinimumMassFlow = GetDefault(stream.MinimumFlow, Units.MassFlowrate);
					feedStreamInfo.OverrideMassFlow = GetDefault(stream.EstimatedMassFlowRateDatum, Units.MassFlowrate);
					feedStreamInfo.CostFactor = GetDefault(stream.FeedCost, Units.PerMass);
				}
			}
			finally
			{				
				DebugLog("-GetFeedStreamInfoDefault");
			}
		}

		/// <summary>
		/// Called from Orion. The incoming values override default and by definition cause a change to a flowsheet.
		/// </summary>
		/// <param name="feedStreamInfo">Input stream information.</param>
		public void SetFeedStreamInfo(ref REthylenePlantFeedStreamInfo feedStreamInfo)
		{
			DebugLog("+SetFeedStreamInfo");
			try
			{
				CheckValid();
				FeedStreamNode stream = FindFeedStreamNode(feedStreamInfo.Name) as FeedStreamNode;
				if (stream != null)
				{
					// Non-regenerable-flow streams ignore the scheduler's limits and revert to
					// defaults. The other stream types take the incoming limits converted to
					// internal units.
					if (stream.UnderlyingStream.StreamType != FeedStreamType.NonRegenerableFlow)
					{
						stream.MaximumFlow.CurrentValue = Units.MassFlowrate.Orion.Internal(feedStreamInfo.MaximumMassFlow);
						stream.MinimumFlow.CurrentValue = Units.MassFlowrate.Orion.Internal(feedStreamInfo.MinimumMassFlow);
					}
					else
					{
						stream.MaximumFlow.CurrentValue = stream.MaximumFlow.ValueForDefault;
						stream.MinimumFlow.CurrentValue = stream.MinimumFlow.ValueForDefault;
					}
					stream.EstimatedMassFlowRateDatum.CurrentValue = Units.MassFlowrate.Orion.Internal(feedStreamInfo.OverrideMassFlow);
					LoadComposition(stream.EstimatedFractionComposition, feedStreamInfo.IsCompositionLumped, feedStreamInfo.Composition);
					stream.FeedCost.CurrentValue = Units.PerMass.Orion.Internal(feedStreamInfo.CostFactor);
				}
			}
			finally
			{				
				DebugLog("-SetFeedStreamInfo");
			}
		}

		/// <summary>
		/// Ensures that a key is set on the model and a base.
		/// </summary>
		private void CheckValid()
		{
			ValidateModel();
			// Data calls require SelectData to have made a solve key current. Design or
			// configuration keys are refused so that they are never overwritten with run data.
			if (!(_model.CurrentKey is SolveKey))
				throw new InvalidProgramException(Resources.NoDataKeyDefined);
		}

		/// <summary>
		/// Called from Orion. At time of creation, construct an instance of this with default data.
		/// </summary>
		/// <param name="furnaceInfo">Input furnace information.</param>
		public void GetFurnaceInfoDefault(ref REthylenePlantFurnaceInfo furnaceInfo)
		{
			DebugLog("+GetFurnaceInfoDefault");
			try
			{
				CheckValid();
				FurnaceNode furnace = FindFurnaceNode(furnaceInfo.Name);
				UnitSet units = furnace.ControlUOM.CurrentValue;
				furnaceInfo.ControlParameterMaximumOverride = GetDefault(furnace.MaximumControl, units);
				furnaceInfo.ControlParameterMinimumOverride = GetDefault(furnace.MinimumControl, units);
				furnaceInfo.ControlParameterOverride = GetDefault(furnace.RequestControl, units);
				furnaceInfo.CurrentCokeThickness = GetDefault(furnace.CokeThickness, Units.CokeThickness);
				furnaceInfo.DutyCostFactor = GetDefault(furnace.DutyCost, Units.RatePerDuty);
				furnaceInfo.FiringEfficiencyOverride = GetDefault(furnace.Efficiency, null);
				furnaceInfo.FurnaceState = (FurnaceState)furnace.FurnaceState.GetKeyValue(_basedOn);
				furnaceInfo.NormalisationProtection = (KeyComponentProtection)furnace.NormalisationProtection.GetKeyValue(_basedOn);
				furnaceInfo.InletTemperature = GetDefault(furnace.InletTemp, Units.Temperature);
				furnaceInfo.MassFlowRateMaximumOverride = GetDefault(furnace.MaximumFlow, Units.MassFlowrate);
				furnaceInfo.MassFlowRateMinimumOverride = GetDefault(furnace.MinimumFlow, Units.MassFlowrate);
				furnaceInfo.SteamHydrocarbonRatioMaximumOverride = GetDefault(furnace.MaximumSH, null);
				furnaceInfo.SteamHydrocarbonRatioMinimumOverride = GetDefault(furnace.MinimumSH, null);
				furnaceInfo.SteamHydrocarbonRatioOverride = GetDefault(furnace.RequestSH, null);
				furnaceInfo.TubeMetalTemperature = GetDefault(furnace.MaximumTMTLimit, Units.Temperature);

			}
			finally
			{				
				DebugLog("-GetFurnaceInfoDefault");
			}
		}

		/// <summary>
		/// Some characteristics incoming are not always overrides. In these cases, unscaling
		/// is not required.
		/// </summary>
		/// <param name="units">Units of Measure to unscale.</param>
		/// <param name="orionValue">Value to unscale.</param>
		/// <returns>Possibly unscaled value.</returns>
		private static double ConvertOverride(UnitSet units, double orionValue)
		{
			// Zero passes through unconverted because it means "no override" rather than a
			// measured value. This matters for units with an offset, where converting 0 would
			// yield a non-zero internal value.
			if (orionValue == 0.0)
				return 0.0;
			if (units == null)
				return orionValue;
			return units.Orion.Internal(orionValue);
		}

		/// <summary>
		/// Called from Orion. The incoming values override default and by definition cause a change to a flowsheet.
		/// </summary>
		/// <param name="furnaceInfo">Input furnace information.</param>
		public void SetFurnaceInfo(ref REthylenePlantFurnaceInfo furnaceInfo)
		{
			DebugLog("+SetFurnaceInfo");
			try
			{
				CheckValid();
				FurnaceNode furnace = FindFurnaceNode(furnaceInfo.Name);
				SolveKey solveKey = furnace.FlowsheetModel.CurrentKey as SolveKey;
				UnitSet units = furnace.ControlUOM.CurrentValue;
				furnace.MaximumControl.CurrentValue = ConvertOverride(units, furnaceInfo.ControlParameterMaximumOverride);
				furnace.MinimumControl.CurrentValue = ConvertOverride(units, furnaceInfo.ControlParameterMinimumOverride);
				furnace.RequestControl.CurrentValue = ConvertOverride(units, furnaceInfo.ControlParameterOverride);
				furnace.CokeThickness.CurrentValue = Units.CokeThickness.Orion.Internal(furnaceInfo.CurrentCokeThickness);
				// A zero duty cost from Orion is treated as "not supplied". The value is restored
				// from the key this solve key was derived from instead of being stored as zero.
				if( furnaceInfo.DutyCostFactor != 0.0)
					furnace.DutyCost.CurrentValue = Units.RatePerDuty.Orion.Internal(furnaceInfo.DutyCostFactor);
				else if (solveKey != null)
					furnace.DutyCost.CopyKeyData(solveKey.Progenitor, solveKey, true);
				// The efficiency is stored as sent, with no unit conversion. This matches
				// GetFurnaceInfoDefault, which reads it with null units.
				furnace.Efficiency.CurrentValue =  furnaceInfo.FiringEfficiencyOverride;
				furnace.FurnaceState.CurrentValue = (int)furnaceInfo.FurnaceState;
                furnace.NormalisationProtection.CurrentValue = (int)furnaceInfo.NormalisationProtection;
				furnace.InletTemp.CurrentValue = ConvertOverride(Units.Temperature, furnaceInfo.InletTemperature);
				furnace.MaximumFlow.CurrentValue = ConvertOverride(Units.MassFlowrate, furnaceInfo.MassFlowRateMaximumOverride);
				furnace.MinimumFlow.CurrentValue = ConvertOverride(Units.MassFlowrate, furnaceInfo.MassFlowRateMinimumOverride);
				furnace.RequestFlow.CurrentValue = ConvertOverride(Units.MassFlowrate, furnaceInfo.MassFlowRateOverride);
				furnace.MaximumSH.CurrentValue = ConvertOverride(Units.Unity, furnaceInfo.SteamHydrocarbonRatioMaximumOverride);
				furnace.MinimumSH.CurrentValue = ConvertOverride(Units.Unity, furnaceInfo.SteamHydrocarbonRatioMinimumOverride);
				furnace.RequestSH.CurrentValue = ConvertOverride(Units.Unity, furnaceInfo.SteamHydrocarbonRatioOverride);
				// A missing or non-positive tube metal temperature is stored as NaN.
				// CheckCokeThicknessCalculation skips furnaces whose measured temperature is NaN.
				if (Double.IsNaN(furnaceInfo.TubeMetalTemperature) || furnaceInfo.TubeMetalTemperature <= 0.0)
					furnace.MeasuredTubeMetalTemperature = Double.NaN;
				else
					furnace.MeasuredTubeMetalTemperature = ConvertOverride(Units.Temperature, furnaceInfo.TubeMetalTemperature);
			}
			finally
			{				
				DebugLog("-SetFurnaceInfo");
			}
		}

		/// <summary>
		/// Called from Orion. At time of creation, construct an instance of this with default data.
		/// </summary>
		/// <param name="downstreamStreamInfo">Input mixer information.</param>
		public void GetDownstreamFeedStreamInfoDefault(ref REthylenePlantDownstreamFeedStreamInfo downstreamStreamInfo)
		{
			DebugLog("+GetDownstreamFeedStreamInfoDefault");
			try
			{
				CheckValid();
				EquipmentNodeBase equipmentNode = FindNode(downstreamStreamInfo.Name, typeof(EquipmentNodeBase));
				MixingNode mixer = equipmentNode as MixingNode;
				if (mixer != null)
				{
					downstreamStreamInfo.MassFlowRate = GetDefault(mixer.GetMixMassFlow(_basedOn), Units.MassFlowrate);
					downstreamStreamInfo.MassFlowRatio = GetDefault(mixer.GetMixRatioFlow(_basedOn), null);
					downstreamStreamInfo.CostFactor = GetDefault(mixer.MixStreamCostDatum, Units.PerMass);
					return;
				}

				MultiMixerNode multiMixer = equipmentNode as MultiMixerNode;
				if (multiMixer != null)
				{
					foreach (MixerFeedStream test in multiMixer.MixingStreams)
						if (Same(test.MixStreamName, downstreamStreamInfo.Name))
						{
							downstreamStreamInfo.MassFlowRate = GetDefault(test.GetMixMassFlow(_basedOn), Units.MassFlowrate);
							downstreamStreamInfo.MassFlowRatio = GetDefault(test.GetMixRatioFlow(_basedOn), null);
							downstreamStreamInfo.CostFactor = GetDefault(test.MixStreamCostDatum, Units.PerMass);
							return;
						}
				}

				FedMultiReactorNode reactor = equipmentNode as FedMultiReactorNode;
				if (reactor != null)
				{
					// Reactor feeds have no scheduled flow or ratio, so NaN marks them as not
					// applicable. Only their cost is meaningful.
					downstreamStreamInfo.MassFlowRate = Double.NaN;
					downstreamStreamInfo.MassFlowRatio = Double.NaN;
					downstreamStreamInfo.CostFactor = GetDefault(reactor.ReactantStreamCostDatum, Units.PerMass);
					return;
				}

				throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidEquipmentName, downstreamStreamInfo.Name));
			}
			finally
			{				
				DebugLog("-GetDownstreamFeedStreamInfoDefault");
			}
		}

		/// <summary>
		/// Called from Orion. The incoming values override default and by definition cause a change to a flowsheet.
		/// </summary>
		/// <param name="downstreamStreamInfo">Input manifold information.</param>
		public void SetDownstreamFeedStreamInfo(ref REthylenePlantDownstreamFeedStreamInfo downstreamStreamInfo)
		{
			DebugLog("+SetDownstreamFeedStreamInfo");
			try
			{
				CheckValid();
				EquipmentNodeBase equipmentNode = FindNode(downstreamStreamInfo.Name, typeof(EquipmentNodeBase));
				MixingNode mixer = equipmentNode as MixingNode;
				if (mixer != null)
				{
					// Fixed-composition mixers ignore incoming compositions. Flow or ratio is
					// written only when the mixer type uses that quantity and it is not fixed,
					// matching the Need flags from GetDownstreamFeedStreamConfiguration.
					if (!mixer.FixedComposition)
						LoadComposition(mixer.MixStreamCompositionDatum, downstreamStreamInfo.IsCompositionLumped, downstreamStreamInfo.Composition);
					if (mixer.MixerType == MixingType.FlowRate && mixer.MixFlowValueType != MixingFlowValueType.Fixed)
						mixer.MixMassFlow = Units.MassFlowrate.Orion.Internal(downstreamStreamInfo.MassFlowRate);
					if (mixer.MixerType == MixingType.FlowRatio && mixer.MixFlowValueType != MixingFlowValueType.Fixed)
						mixer.MixRatioFlow = downstreamStreamInfo.MassFlowRatio;
					mixer.MixStreamCostDatum.CurrentValue = Units.PerMass.Orion.Internal(downstreamStreamInfo.CostFactor);
					return;
				}

				MultiMixerNode multiMixer = equipmentNode as MultiMixerNode;
				if (multiMixer != null)
				{
					foreach (MixerFeedStream test in multiMixer.MixingStreams)
						if (Same(test.MixStreamName, downstreamStreamInfo.Name))
						{
							if (!test.FixedComposition)
								LoadComposition(test.MixStreamCompositionDatum, downstreamStreamInfo.IsCompositionLumped, downstreamStreamInfo.Composition);
							if (test.MixerType == MixingType.FlowRate && test.MixFlowValueType != MixingFlowValueType.Fixed)
								test.MixMassFlow = Units.MassFlowrate.Orion.Internal(downstreamStreamInfo.MassFlowRate);
							if (test.MixerType == MixingType.FlowRatio && test.MixFlowValueType != MixingFlowValueType.Fixed)
								test.MixRatioFlow = downstreamStreamInfo.MassFlowRatio;
							test.MixStreamCostDatum.CurrentValue = Units.PerMass.Orion.Internal(downstreamStreamInfo.CostFactor);
							return;
						}
				}

				FedMultiReactorNode reactor = equipmentNode as FedMultiReactorNode;
				if (reactor != null)
				{
					reactor.ReactantStreamCostDatum.CurrentValue = Units.PerMass.Orion.Internal(downstreamStreamInfo.CostFactor);
					return;
				}

				throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidEquipmentName, downstreamStreamInfo.Name));
			}
			finally
			{				
				DebugLog("-SetDownstreamFeedStreamInfo");
			}
		}

		/// <summary>
		/// Called from Orion. At time of creation, construct an instance of this with default data.
		/// </summary>
		/// <param name="productStreamInfo">Input stream information.</param>
		public void GetProductStreamInfoDefault(ref REthylenePlantProductStreamInfo productStreamInfo)
		{
			DebugLog("+GetProductStreamInfoDefault");
			try
			{
				CheckValid();
				// The cast relies on FindNode having already required a ProductNode.
				ProductNode product =  (ProductNode)FindNode(productStreamInfo.Name, typeof(ProductNode));
				productStreamInfo.ValueFactor = GetDefault(product.ProductValueDatum, Units.PerMass);
			}
			finally
			{				
				DebugLog("-GetProductStreamInfoDefault");
			}
		}

		/// <summary>
		/// Called from Orion. The incoming values override default and by definition cause a change to a flowsheet.
		/// </summary>
		/// <param name="productStreamInfo">Input stream information.</param>
		public void SetProductStreamInfo(ref REthylenePlantProductStreamInfo productStreamInfo)
		{
			DebugLog("+SetProductStreamInfo");
			try
			{
				CheckValid();
				ProductNode product = (ProductNode)FindNode(productStreamInfo.Name, typeof(ProductNode));
				product.ProductValue = Units.PerMass.Orion.Internal(productStreamInfo.ValueFactor);
			}
			finally
			{				
				DebugLog("-SetProductStreamInfo");
			}
		}

		/// <summary>
		/// Called from Orion. At time of creation, construct an instance of this with default data.
		/// </summary>
		/// <param name="internalUnitInfo">Input Item information.</param>
		public void GetInternalUnitItemInfoDefault(ref REthylenePlantInternalUnitItemInfo internalUnitInfo)
		{
			DebugLog("+GetInternalUnitItemInfoDefault");
			try
			{
				CheckValid();
				DoubleScalarDatum item = FindDatum(internalUnitInfo.Name) as DoubleScalarDatum;
				if (item != null)
					internalUnitInfo.Value = GetDefault(item, item.CurrentUnits);
			}
			finally
			{				
				DebugLog("-GetInternalUnitItemInfoDefault");
			}
		}

		/// <summary>
		/// Called from Orion. The incoming values override default and by definition cause a change to a flowsheet.
		/// </summary>
		/// <param name="internalUnitInfo">Input item information.</param>
		public void SetInternalUnitItemInfo(ref REthylenePlantInternalUnitItemInfo internalUnitInfo)
		{
			DebugLog("+SetInternalUnitItemInfo");
			try
			{
				CheckValid();
				DoubleScalarDatum item = FindDatum(internalUnitInfo.Name) as DoubleScalarDatum;
				if (item != null)
				{
					// The presence of Units decides whether to convert, but CurrentUnits supplies
					// the conversion itself.
					if (item.Units != null)
						item.CurrentValue = item.CurrentUnits.Orion.Internal(internalUnitInfo.Value);
					else
						item.CurrentValue = internalUnitInfo.Value;
				}
			}
			finally
			{				
				DebugLog("-SetInternalUnitItemInfo");
			}
		}

		/// <summary>
		/// Called from Orion after setting all data and before any call to obtain results data. At
		/// the end of this call all output data culled by Orion must have its results present (or be
		/// defaulted).
		/// </summary>
		public void CalculateReset()
		{
			DebugLog("+CalculateReset...");
			try
			{
				ClearData();
			}
			finally
			{				
				DebugLog("-CalculateReset");
			}
		}

		/// <summary>
		/// Called from Designer to suppress CalculateCokeThickness warnings.
		/// </summary>
		/// <param name="value">True to suppress the warnings.</param>
		public void SuppressCokeWarnings(bool value)
		{
			// This goes through the Model property, so a plant must have been selected.
			Model.SuppressCokeWarnings = value;
		}

		/// <summary>
		/// One off calculation of coke thickness.
		/// </summary>
		private void CheckCokeThicknessCalculation()
		{
			bool simulated = false;
			foreach (FurnaceNode furnaceNode in _model.Root.FurnaceNodes)
			{
				// Only bother calculating coke thickness if the value's not already set and we're running the furnace
				if (furnaceNode.IsRunning && !(furnaceNode.CokeThickness.CurrentValue > 0.0) && !Double.IsNaN(furnaceNode.MeasuredTubeMetalTemperature))
				{
					// Only simulate the flowsheet the first time we find a furnace we need to do this calc for
					if (!simulated)
					{
						// Errors from this preliminary simulation are sent to a null collection
						// and do not reach the result of Calculate.
						_model.SimulateOrSolve(new NullErrorCollection().EquipmentNodeErrorDelegate, SolverSetting.SequentialRecycle);
						simulated = true;
					}
					double cokeThickness = CokeThicknessCalc.CalculateCokeThicknessForTubeMetalTemperature(furnaceNode.Correlations, furnaceNode.SpyroInputs, furnaceNode.MeasuredTubeMetalTemperature, furnaceNode.Bias.ValueOr0("TubeMetalTemperature"));
					// An incalculable thickness (NaN) and a negative thickness are both clamped to
					// 0. Only the log message distinguishes them, and it is suppressed when coke
					// warnings are off.
					if (Double.IsNaN(cokeThickness))
					{
						furnaceNode.CokeThickness.CurrentValue = 0.0;
						if (!_model.SuppressCokeWarnings)
							_model.Log.Log(MessageType.Warning, string.Format(CultureInfo.CurrentCulture, "Unable to calculate coke thickness for furnace \"{0}\".", furnaceNode.Name));
					}
					else if (cokeThickness < 0.0)
					{
						furnaceNode.CokeThickness.CurrentValue = 0.0;
						if (!_model.SuppressCokeWarnings)
							_model.Log.Log(MessageType.Warning, string.Format(CultureInfo.CurrentCulture, "Negative coke thickness ({1:G4}) calculated for furnace \"{0}\".", furnaceNode.Name, cokeThickness));
					}
					else
					{
						furnaceNode.CokeThickness.CurrentValue = cokeThickness;
						if (!_model.SuppressCokeWarnings)
							_model.Log.Log(MessageType.Information, string.Format(CultureInfo.CurrentCulture, "Coke thickness for furnace for furnace \"{0}\" estimated as {1:G4}.", furnaceNode.Name, cokeThickness));
					}
				}
			}
		}

		/// <summary>
		/// Called from Orion after feed data has been set and after CalculateReset. This provides
		/// the trigger to invoke the LP Optimiser - since the LP Optimisation is all Mass Flow oriented.
		/// 
		/// This performs the calculations for the flowsheet. If earlier calculation steps have been performed
		/// successfully, some of those calculations may be able to be optimised out of the sequence. If
		/// however any calculation has been overridden, the complete flowsheet needs to be re-evaluated.
		/// 
		/// Calculation options controlling flowsheet calculation is found in Plant.xml
		/// 
		/// Furnaces		
		///		Normal - Solver invokes steady state calculations automatically and adds consistency to
		///  	network that will by the way be overwritten
		///  		- FeedInfo
		///  		- SimulateFurnace_I
		///  	Checked - No evaluation
		/// 
		/// Recycle Nodes/Products - Iterative With Limits (IterateNode)
		/// 	Normaliser protects
		///    - Recycle Stream
		///  		- FeedInfo (with "target composition" that may upstream have been overriden by Orion inputs)
		///    Normaliser (chosen by user) protects
		///  		- Coproducts output streams (products)
		///    Normaliser (chosen by user) protects
		///  		- Main product output stream (Only the user protected field)
		///  
		/// </summary>
		public MessageType Calculate()
		{
			MessageType solveResult = MessageType.None;
			DebugLog("+Calculate");
			try
			{
				EquipmentNodeErrorDelegateMessageAdaptor clutch = new EquipmentNodeErrorDelegateMessageAdaptor(DBSupport.Log);
				CheckValid();

				// Coke thickness is filled in before the main solve, so the solve uses the
				// estimated values.
				CheckCokeThicknessCalculation();
				switch (_model.OrionSolveOptions)
				{
					case EthylenePlantSolveOption.LPOptimiserSimulation:
						solveResult = EquipmentNodeBase.CombineErrors(solveResult, _model.SimulateOrSolve(clutch.EquipmentNodeErrorDelegate, SolverSetting.LPOptimiser));
						// An Error LP result clears the equations whether or not the fallback runs.
						// Any retry therefore starts without the LP's equation state.
						if (solveResult == MessageType.Error)
						{
							// Constraint errors thrown by the LP may prevent a solution getting calculated. If so, try using
							// rigorous SQS calculation... which is non-linear.
							_model.ClearEquations();
							if (_model.PlantSettings.ExecuteNonLPIfLPFails)
							{
								_model.Log.Log(MessageType.Information, Resources.ExecutingNonLPCalculation);
								// The fallback result is combined with Error. A successful non-LP
								// run still reports at least an error, so the caller can see the
								// LP failed.
								solveResult = EquipmentNodeBase.CombineErrors(MessageType.Error, _model.SimulateOrSolve(clutch.EquipmentNodeErrorDelegate, SolverSetting.SequentialRecycle));
							}
						}
						break;

					// Sequential simulation
					case EthylenePlantSolveOption.Sequential:
						solveResult = EquipmentNodeBase.CombineErrors(solveResult, _model.SimulateOrSolve(clutch.EquipmentNodeErrorDelegate, SolverSetting.Sequential));
						break;

					// Iterative sequential simulation - calculates until calculation is as good as possible
					case EthylenePlantSolveOption.IterativeSequentialSimulation:
						solveResult = EquipmentNodeBase.CombineErrors(solveResult, _model.SimulateOrSolve(clutch.EquipmentNodeErrorDelegate, SolverSetting.SequentialRecycle));
						break;

                    // An unrecognised solve option performs no simulation and returns None, apart
                    // from any coke-thickness simulation already done.
                    default:
						break;
				}
			}
			finally
			{			
				DebugLog("-Calculate", solveResult);
			}
			return solveResult;
		}

		//
		// Produce a data set (instance) of Orion Results

		/// <summary>
		/// If anything is factored into the plant's overall result, this is where to obtain that information.
		/// </summary>
		/// <param name="plantResults">Plant results.</param>
		public void GetPlantResults(ref REthylenePlantResults plantResults)
		{
			DebugLog("+GetPlantResults");
			try
			{
				CheckValid();
				plantResults.NettValue = Units.Rate.Orion.External(_model.Root.NettValue.CurrentValue);
			}
			finally
			{				
				DebugLog("-GetPlantResults");
			}
		}

		/// <summary>
		/// Called from Orion after simulation has been run to determine the resultant information.
		/// 
		/// Part 1 of results processing. A results request is made for each internal stream when Orion
		/// is constructing the complete data set relating to plant results.
		/// </summary>
		/// <param name="feedStreamResults">Feed stream results to be updated - always starts off with updated input data.</param>
		public void GetFeedStreamResults(ref REthylenePlantFeedStreamResults feedStreamResults)
		{
			DebugLog("+GetFeedStreamResults");
			try
			{
				CheckValid();
				FeedNodeBase stream = FindFeedStreamNode(feedStreamResults.Name);
				feedStreamResults.MassFlow = Units.MassFlowrate.Orion.External(stream.CalculatedCurrentFeedFlowRate);
			}
			finally
			{				
				DebugLog("-GetFeedStreamResults");
			}
		}

		/// <summary>
		/// Called from Orion after simulation has been run to determine the resultant information.
		/// </summary>
		/// <param name="furnaceResults">Furnace feed stream to be updated - always starts off with updated input data.</param>
		public void GetFurnaceResults(ref REthylenePlantFurnaceResults furnaceResults)
		{
			DebugLog("+GetFurnaceResults");
			try
			{
				CheckValid();
				FurnaceNode furnace = FindFurnaceNode(furnaceResults.Name);
				UnitSet units = furnace.ControlUOM.CurrentValue;
				furnaceResults.CoilOutletTemperature =  Units.Temperature.Orion.External(furnace.CoilTemp.CurrentValue);
				furnaceResults.Control = units.Orion.External(furnace.ActualControl.CurrentValue);
				furnaceResults.EstimatedTimeToNextDecokeRate = Units.DecokeTime.Orion.External(furnace.DecokeTime.CurrentValue);
				furnaceResults.InitialCokeThickness = Units.CokeThickness.Orion.External(furnace.CokeThickness.CurrentValue);				
				SaveComposition(ref furnaceResults.LumpedComposition, ref furnaceResults.LumpedMolecularWeights, furnace.OutputMassComposition);
				furnaceResults.MaximumCokingRate = Units.CokingRate.Orion.External(furnace.MaximumCokeRate.CurrentValue);
				furnaceResults.MaximumTubeMetalTemperature = Units.Temperature.Orion.External(furnace.ActualMaximumTMT.CurrentValue);
				// Feed flow is scaled by (1 + steam/hydrocarbon ratio) to include steam in the
				// furnace outlet. A feed of 10 with a ratio of 0.5 gives 15 before unit
				// conversion.
				furnaceResults.OutputMassFlow = Units.MassFlowrate.Orion.External(furnace.CalculatedCurrentFeedFlowRate * (1 + furnace.ActualSH.CurrentValue));
				furnaceResults.PressureDropAcrossCoil = Units.PressureDrop.Orion.External(furnace.CoilDeltaP.CurrentValue);
				furnaceResults.PressureDropInTransferLine = Units.PressureDrop.Orion.External(furnace.TransferDeltaP.CurrentValue);
				furnaceResults.Severity = furnace.Severity.CurrentValue;
				furnaceResults.SteamHydrocarbonRatio = furnace.ActualSH.CurrentValue;
				furnaceResults.TotalDuty = Units.Duty.Orion.External(furnace.Duty.CurrentValue);
				furnaceResults.TransferLineOutletTemperature = Units.Temperature.Orion.External(furnace.TransferTemp.CurrentValue);
			}
			finally
			{				
				DebugLog("-GetFurnaceResults");
			}
		}

		/// <summary>
		/// Called to retrieve the flow split of a named stream to a specific furnace.
		/// </summary>
		/// <param name="streamName">Name of stream.</param>
		/// <param name="furnaceName">Furnace name.</param>
		/// <returns>Mass flow rate of stream sent to furnace.</returns>
		public double GetStreamFurnaceFlowResults(string streamName, string furnaceName)
		{
			DebugLog("+GetStreamFurnaceFlowResults");
			try
			{
				FurnaceBankNode rootNode = _model.Root;
				// Without a valid sub-flowsheet there are no splits to report, so 0 is returned
				// instead of throwing.
				if (!rootNode.IsValidSubFlowsheet)
				{
					// Can't really do anything with an invalid sub-flowsheet
					return 0.0;
				}
				foreach(FeedNodeBase feed in rootNode.FeedNodes)
					if (String.Compare(feed.Name, streamName, true, CultureInfo.InvariantCulture) == 0)
						for (int n = 0; n < rootNode.FurnaceNodes.Count; n++)
							if (String.Compare(rootNode.FurnaceNodes[n].Name, furnaceName, true, CultureInfo.InvariantCulture) == 0)
							{
								// The flow split is looked up by the furnace's position in
								// FurnaceNodes. This relies on each feed's FlowSplits list using
								// the same ordering as the furnace list.
								DoubleScalarDatum item = (DoubleScalarDatum)feed.FlowSplits.DatumList[n];
								double value = Units.MassFlowrate.Orion.External(item.CurrentValue);
								return value;
							}

                return 0.0;
			}
			finally
			{				
				DebugLog("-GetStreamFurnaceFlowResults");
			}
		}

		/// <summary>
		/// Derived from the EquipmentNodeBase, retrieves from that node information that the furnace bank end
		/// needs to know about a particular downstream feed stream (as opposed to a furnace feed stream).
		/// </summary>
		/// <param name="downstreamStreamResults">Downstream stream results to be updated - always starts off with updated input data.</param>
		public void GetDownstreamFeedStreamResults(ref REthylenePlantDownstreamFeedStreamResults downstreamStreamResults)
		{
			DebugLog("+GetDownstreamFeedStreamResults");
			try
			{
				CheckValid();
				EquipmentNodeBase equipmentNode = FindNode(downstreamStreamResults.Name, typeof(EquipmentNodeBase));
				MixingNode mixer = equipmentNode as MixingNode;
				if (mixer != null)
				{
					downstreamStreamResults.MassFlowRate = Units.MassFlowrate.Orion.External(mixer.MixMassFlow);
					return;
				}

				MultiMixerNode multiMixer = equipmentNode as MultiMixerNode;
				if (multiMixer != null)
				{
					foreach (MixerFeedStream test in multiMixer.MixingStreams)
						if (Same(test.MixStreamName, downstreamStreamResults.Name))
						{
							downstreamStreamResults.MassFlowRate = Units.MassFlowrate.Orion.External(test.MixMassFlow);
							return;
						}
				}

				FedMultiReactorNode reactor = equipmentNode as FedMultiReactorNode;
				if (reactor != null)
				{
					downstreamStreamResults.MassFlowRate = Units.MassFlowrate.Orion.External(reactor.ReactantMassFlowDatum.CurrentValue);
					return;
				}

				throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidEquipmentName, downstreamStreamResults.Name));
			}
			finally
			{				
				DebugLog("-GetDownstreamFeedStreamResults");
			}
		}

		/// <summary>
		/// Converts data as required in composition for Orion.
		/// </summary>
		/// <param name="lumps"></param>
		/// <param name="molecularWeights"></param>
		/// <param name="composition"></param>
		private static void SaveComposition(ref double[] lumps, ref double[] molecularWeights, MassFlowCompositionDatum composition)
		{
			ComponentList lumping = ComponentList.LumpingList;
			int available = lumping.ValidComponentsCount;
			int lumpsSkipped = 0;
			MassFlowCollection flows = composition.LumpedCompositionDatum.CurrentValue;
			CompositionDataCollection molWeights = composition.LumpedMolWeightDatum.CurrentValue;
			// Both output arrays are replaced, not filled. Any array Orion passed in by reference
			// is discarded.
			lumps = new double[available];
			molecularWeights = new double[available];
			// Only valid lumps are copied, packed densely into arrays sized to the valid count.
			// lumpsSkipped serves as the write index. With flows for lumps valid, invalid, valid,
			// the output holds the first and third entries at positions 0 and 1.
			for (int n = 0; n < flows.Count && lumpsSkipped < available; n++)
			{
				if (lumping.Components[n].IsValid())
				{
					// Only the flow passes through the Orion unit conversion. Molecular weights
					// are copied unchanged.
					lumps[lumpsSkipped] = Units.MassFlowrate.Orion.External(flows[n]);
					molecularWeights[lumpsSkipped] = molWeights[n];
					lumpsSkipped++;
				}
			}
		}

		/// <summary>
		/// Called from Orion after simulation has been run to determine the resultant information.
		/// </summary>
		/// <param name="productStreamResults">Product stream results to be updated - always starts off with updated input data.</param>
		public void GetStreamResults(ref REthylenePlantStreamResults productStreamResults)
		{
			DebugLog("+GetStreamResults");
			try
			{
				CheckValid();
				EquipmentNodeBase equipmentNode = FindNode(productStreamResults.Name, typeof(EquipmentNodeBase));
				if (!(equipmentNode is StreamNodeBase) && !(equipmentNode is RecycleNode))
					throw new ArgumentException(String.Format(CultureInfo.CurrentCulture, Resources.InvalidEquipmentName, productStreamResults.Name));
				productStreamResults.MassFlowRate = Units.MassFlowrate.Orion.External(equipmentNode.CalculatedCurrentFeedFlowRate);
                SaveComposition(ref productStreamResults.LumpedComposition, ref productStreamResults.LumpedMolecularWeights, equipmentNode.CalculatedMassCompositionDatum);
			}
			finally
			{				
				DebugLog("-GetStreamResults");
			}
		}

		/// <summary>
		/// Called from Orion after simulation has been run to determine the resultant information.
		/// </summary>
		/// <param name="internalUnitResults">Internal unit item results to be updated - always starts off with updated input data.</param>
		public void GetInternalUnitItemResults(ref REthylenePlantInternalUnitItemResults internalUnitResults)
		{
			DebugLog("+GetInternalUnitItemResults");
			try
			{
				CheckValid();
				DoubleScalarDatum item = FindDatum(internalUnitResults.Name) as DoubleScalarDatum;
				if (item != null)
				{
					if (item.Units != null)
						internalUnitResults.Value = item.CurrentUnits.Orion.External(item.CurrentValue);
					else
						internalUnitResults.Value = item.CurrentValue;
				}
				else
					internalUnitResults.Value = Double.NaN;
			}
			finally
			{				
				DebugLog("-GetInternalUnitItemResults");
			}
		}

		/// <summary>
		/// Constructs a copy of the graphic so that its data can be coloured in from a model.
		/// This is used by Olefins Designer because it will communicate with the Plot Designer
		/// to show the plant in a dialog box or a tab.
		/// </summary>
		/// <returns>Graphic object.</returns>
		public IEthylenePlantGraphic CreateGraphic()
		{
			DebugLog("+CreateGraphic");
			try
			{
				return new EthylenePlantGraphic(this);
			}
			finally
			{				
				DebugLog("-CreateGraphic");
			}
		}
	}
}
