using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Ethylene.Furnace;
using System.IO;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using BelneLia.Ethylene.Common;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Globalization;
using BelneLia.Ethylene.Database;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Downstream.Properties;
using System.ComponentModel;
using System.Drawing.Imaging;

namespace BelneLia.Ethylene.Downstream
	{
	/// <summary>
	/// FlowsheetModel is the class that defines a flowsheet input to the solver
	/// </summary>
	public class FlowsheetModel : IEnumerable<EquipmentNodeBase>, IDisposable
		{
		private FurnaceBankNode _root;								// Root node of the tree structure
		private List<Object> _keys;									// list of keys
		private Object _currentKey;									// Current selected key
		private RecycleList _recycles;                              // List of recycle streams
		private FurnaceWrapper _furnaceBank;						// Furnace bank selected
		private CompositionMode _compositionMode;       			// Are feed compositions measured as complete or is the "other" component being used
		private CacheValues _equationValues = new CacheValues();    // All the data saved about a pre-built equation set

		private string _furnaceBankName;							// Read from plant data - the furnace bank name requested
		private string _name;										// Flowsheet name
		private string _description;								// Flowsheet description
		private int? _dbSeq;										// Database sequence number
		private EthylenePlantSolveOption _OrionSolveOptions;
		private EquipmentNodeEquationSupport _equations;			// Build equation support
		private bool _disposed;										// Flag that defines if this object has been disposed
		private bool _dirty;										// Support to see if data has been changed but not saved
		private bool _designChanged;								// Now using a separate flag for design changes
		private static DataModel _dataModel;						// Data model

		private EnumScalarDatum _lastSolverStateDatum;              // Tracks the messages from the last solve action
		private EnumScalarDatum _lastSolverSettingDatum;            // Tracks the last solve setting action

		private SolverSetting _solverSetting = SolverSetting.Sequential;	// Defines what action should be taken when solving

		private int _flowsheetXmlVersion = 2;						// Current flowsheet version

		private double _costScaling;								// Cost scaling factor applied to equations

		private NameCollection _externalNamesInUse = new NameCollection(); // Names already in use

        private PlotDictionary _publicPlots = new PlotDictionary();
        private PlotDictionary _privatePlots = new PlotDictionary();
        private PlotDictionary _standardPlots = new PlotDictionary();

		private IMessage _log;										// Flood gate for messages issued

		private bool _debug;										// Enable debug information
		private bool _suppressCokeWarnings = false;					// Defines if coke warning messages should be issued
		private int _combineHighWeightComponents;					// Combine components >= C atoms into one for furnace bank data

		private PlantSettings _settings;							// Settings for this model

		private static HighResolutionTimer _timer = new HighResolutionTimer();

        /// <summary>
        /// Event raised when current key changes
        /// </summary>
        public event EventHandler<EventArgs> CurrentKeyChanged;

        /// <summary>
        /// Event raised when the model is changed
        /// </summary>
        public event EventHandler<EventArgs> Updated;

        private bool _canCancel = true;                             // Defines if the current action may be cancelled

        internal IList<LastSolveLine> LastSolveData
            {
            get
                {
                return _lastSolveData;
                }
            }

        private List<LastSolveLine> _lastSolveData = new List<LastSolveLine>();

        /// <summary>
        /// Trigger an update event
        /// </summary>
        private void OnUpdated()
            {
            if (Updated != null)
                {
                Updated(this, new EventArgs());
                }
            }

        /// <summary>
        /// Get and set can cancel flag
        /// </summary>
        public bool CanCancel
            {
            get
                {
                return _canCancel;
                }
            set
                {
                if (_canCancel != value)
                    {
                    _canCancel = value;
                    OnUpdated();
                    }
                }
            }

        /// <summary>
        /// Get or set model dirty state
        /// </summary>
        public bool IsDirty
            {
            get
                {
                return _dirty;
                }
            set
                {
                _dirty = value;
                }
            }

        /// <summary>
		/// Get or set data model dirty state
		/// </summary>
		public bool IsDesignChanged
			{
			get
				{
				return _designChanged;
				}
			set
				{
				_designChanged = value;
				}
			}

		/// <summary>
		/// Cost scaling factor
		/// </summary>
		public double CostScaling
			{
			get
				{
				return _costScaling;
				}
			set
				{
				_costScaling = value;
				}
			}

		/// <summary>
		/// Provide a name to this model
		/// </summary>
		public string Name
			{
			get
				{
				return _root.Name;
				}
			set
				{
				_name = value;
				}
			}

		/// <summary>
		/// Get Plant settings
		/// </summary>
		public PlantSettings PlantSettings
			{
			get
				{
				return _settings;
				}
			}

		/// <summary>
		/// Provide a description to this model
		/// </summary>
		public string Description
			{
			get
				{
				return _root.Description;
				}
			set
				{
				_description = value;
				}
			}

		/// <summary>
		/// Get or set database sequence number
		/// </summary>
		public int? DBSeq
			{
			get
				{
				return _dbSeq;
				}
			set
				{
				_dbSeq = value;
				}
			}

		/// <summary>
		/// Provide a place to log messages
		/// </summary>
		public IMessage Log
			{
			get
				{
				return _log;
				}
			set
				{
				// Provide a message sink if logging is disabled (a valid interface is always needed)
				_log = value ?? new MessageSink();
				}
			}

		/// <summary>
		/// Enable and disable debug information
		/// </summary>
		public bool Debug
			{
			get
				{
				return _debug;
				}
			set
				{
				_debug = value;
				if (_equations != null)
					{
					_equations.Debug = value;
					}
				}
			}

		/// <summary>
		/// Set or clear coke warning suppression
		/// </summary>
		public bool SuppressCokeWarnings
			{
			get
				{
				return _suppressCokeWarnings;
				}
			set
				{
				_suppressCokeWarnings = value;
				}
			}

		/// <summary>
		/// Get current list of external names in use
		/// </summary>
		public NameCollection ExternalNamesInUse
			{
			get
				{
				return _externalNamesInUse;
				}
			}

		/// <summary>
		/// Set flag to say put all components with C atoms higher than this into one component. Set it to 0 to disable.
		/// </summary>
		public int CombineHighWeightComponents
			{
			get
				{
				return _combineHighWeightComponents;
				}
			set
				{
				_combineHighWeightComponents = value;
				if (FurnaceWrapper != null)
					{
					FurnaceWrapper.CombineHighWeightComponents = value;
					}
				}
			}

		/// <summary>
		/// Get or set compostion mode (full or other)
		/// </summary>
		public CompositionMode CompositionMode
			{
			get
				{
				return _compositionMode;
				}
			set
				{
				_compositionMode = value;
				}
			}

		/// <summary>
		/// Get/set solver options
		/// </summary>
		public EthylenePlantSolveOption OrionSolveOptions
			{
			get
				{
				return _OrionSolveOptions;
				}
			set
				{
				_OrionSolveOptions = value;
				}
			}

		/// <summary>
		/// Get/set solver type
		/// </summary>
		public SolverSetting SolverSetting
			{
			get
				{
				return _solverSetting;
				}
			set
				{
				_solverSetting = value;
				}
			}

        /// <summary>
        /// Get and set status of last solver action
        /// </summary>
        public MessageType LastSolveStatus
            {
            get
                {
                return (MessageType) LastSolverStateDatum.CurrentValue;
                }
            set
                {
                LastSolverStateDatum.CurrentValue = (int)value;
                }
            }

        /// <summary>
        /// Get and set type of last solver action
        /// </summary>
        public SolverSetting LastSolveSetting
            {
            get
                {
                return (SolverSetting) LastSolverSettingDatum.CurrentValue;
                }
            set
                {
                LastSolverSettingDatum.CurrentValue = (int)value;
                }
            }

		/// <summary>
		/// Get list of all available keys
		/// </summary>
		public KeyCollection Keys
			{
			get
				{
				return new KeyCollection(_keys);
				}
			}

		/// <summary>
		/// Get root node of flowsheet
		/// </summary>
		public FurnaceBankNode Root
			{
			get
				{
				return _root;
				}
			}

		/// <summary>
		/// Return list of recycles
		/// </summary>
		public RecycleList Recycles
			{
			get
				{
				return _recycles;
				}
			}

        /// <summary>
        /// Store all "standard" pre-defined plots
        /// </summary>
        public PlotDictionary StandardPlots
            {
            get
                {
                return _standardPlots;
                }
            }

		/// <summary>
		/// Store public (saved with the plant datafile) named plots
		/// </summary>
		public PlotDictionary PublicPlots
			{
			get
				{
				return _publicPlots;
				}
			}

		/// <summary>
		/// Store private, locally saved named plots
		/// </summary>
		public PlotDictionary PrivatePlots
			{
			get
				{
				return _privatePlots;
				}
			}

        /// <summary>
        /// Get all the datums defined everywhere in this model
        /// </summary>
        public DatumCollection AllDatums
            {
            get
                {
                DatumCollection allDatums =
                    ParameterDatumSupport.DatumList(Root);
                allDatums.InsertDatum(0, LastSolverStateDatum);
                allDatums.InsertDatum(0, LastSolverSettingDatum);
                return allDatums;
                }
            }

		/// <summary>
		/// Get/set furnace bank
		/// </summary>
		public FurnaceWrapper FurnaceWrapper
			{
			get
				{
				return _furnaceBank;
				}
			}

        /// <summary>
        /// Constructor for the flowsheet
        /// </summary>
        public FlowsheetModel(IMessage log, string nameCommaDelimitedList)
            {
            // Save a pointer to the logging interface
            Log = log;

            // Load data model if needed
            if(_dataModel == null)
                {
                // Find the data model in a relative location to the executing assembly
                string fileName = Support.RelativeFile(Assembly.GetExecutingAssembly(), @"Plant.DataModel.xml");
                _dataModel = new DataModel(fileName);
                _log.Log(MessageType.Information, "Loaded data model : " + fileName);
                }

			// Create settings
			_settings = new PlantSettings(DataModel);

			// Create new empty collection of keys
			_keys = new List<Object>();
			_recycles = new RecycleList();

			// Always have a design key
			AddKey(new DesignKey());

			// Create the root node of the flowsheet
			_root = new FurnaceBankNode(this);

			if (!string.IsNullOrEmpty(nameCommaDelimitedList))
				{
				string[] allNames = nameCommaDelimitedList.ToUpperInvariant().Split(',');
				_root.FlowsheetModel.ExternalNamesInUse.Clear();
				_root.FlowsheetModel.ExternalNamesInUse.AddRange(allNames);
				}

			_root.EnsureValidNames();

			_costScaling = 1;
			}

		/// <summary>
		/// Get access to the data model
		/// </summary>
		public DataModel DataModel
			{
			get
				{
				return _dataModel;
				}
			}

		#region IDisposable Members

		/// <summary>
		/// Dispose the flowsheet
		/// </summary>
		public void Dispose()
			{
			Dispose(true);
			GC.SuppressFinalize(this);
			}

		/// <summary>
		/// Inner dispose function
		/// </summary>
		/// <param name="disposing"></param>
		private void Dispose(bool disposing)
            {
            if (!_disposed)
                {
                if (disposing)
                    {
                    // Clean up equations
                    ClearEquations();
                    SavePrivatePlots(_name);
                    }
                _disposed = true;
                }
            }

		/// <summary>
		/// Destructor for class
		/// </summary>
		~FlowsheetModel()
			{
			Dispose(false);
			}

		#endregion

		/// <summary>
		/// Internal code to save plot view list
		/// </summary>
		/// <param name="name"></param>
		private void SavePrivatePlots(string name)
			{
			if (!string.IsNullOrEmpty(name))
				{
				// Construct unique file name
				string privateViewsFileName = Path.Combine(Application.LocalUserAppDataPath, Support.TokeniseText(name) + ".plotviews.Xml");

				// Check if we should delete the file
				if (PrivatePlots.Name != privateViewsFileName && File.Exists(PrivatePlots.Name))
					{
					File.Delete(PrivatePlots.Name);
					}

				// Build new file if we have something left to save
				if (PrivatePlots.Count > 0)
					{
					using (XmlWriter writer = XmlWriter.Create(privateViewsFileName))
						{
						writer.WriteStartDocument(true);

						writer.WriteStartElement("privatePlots");
						foreach (String key in _privatePlots.Keys)
							{
							PathCollection plotPaths = _privatePlots[key];
							writer.WriteStartElement("standardPlot");
							writer.WriteAttributeString("name", key);
							foreach (string dataParameter in plotPaths)
								{
								writer.WriteStartElement("datumPath");
								writer.WriteAttributeString("path", dataParameter);
								writer.WriteEndElement();
								}
							writer.WriteEndElement();
							}
						writer.WriteEndElement();

						writer.WriteEndDocument();
						}

					// Record new file name
					PrivatePlots.Name = privateViewsFileName;
					}
				}
			}

		/// <summary>
		/// Internal code to load plot view list
		/// </summary>
		/// <param name="name"></param>
		private void LoadPrivatePlots(string name)
			{
			// Construct unique file name
			string plotFileName = Path.Combine(Application.LocalUserAppDataPath, Support.TokeniseText(name) + ".plotviews.Xml");

			// Check if the file exists
			if (!File.Exists(plotFileName))
				{
				return;
				}

			PrivatePlots.Clear();

			XPathDocument xpdoc = new XPathDocument(plotFileName);
			XPathNavigator nav = xpdoc.CreateNavigator();

			// Load standard plots
			XPathNodeIterator iterator = nav.Select("privatePlots//standardPlot");
			while (iterator.MoveNext())
				{
				PrivatePlots.AddFromXml(iterator.Current);
				}
			}

		/// <summary>
		/// Get the Last Solver State Datum from this model
		/// </summary>
		public EnumScalarDatum LastSolverStateDatum
			{
			get
				{
				if (_lastSolverStateDatum == null)
					{
					_lastSolverStateDatum = new EnumScalarDatum("LastSolverState", "Solver state", "Result of last solve", DatumBehaviour.Intermediate,
						Root, false, true, true, typeof(MessageType));
					_lastSolverStateDatum.AddKey(DesignKey);
					}
				return _lastSolverStateDatum;
				}
			}

		/// <summary>
		/// Get the Last Solver Setting Datum from this model
		/// </summary>
		public EnumScalarDatum LastSolverSettingDatum
			{
			get
				{
				if (_lastSolverSettingDatum == null)
					{
					_lastSolverSettingDatum = new EnumScalarDatum("LastSolverSetting", "Solver setting", "Solver setting of last solve", DatumBehaviour.Intermediate,
						Root, false, true, true, typeof(SolverSetting));
					_lastSolverSettingDatum.AddKey(DesignKey);
					}
				return _lastSolverSettingDatum;
				}
			}

		/// <summary>
		/// Clears all Equations
		/// </summary>
		public void ClearEquations()
			{
			if (_equations != null)
				{
				_equations.Dispose();
				_equations = null;
				}
			}

		/// <summary>
		/// Returns true if there are equations
		/// </summary>
		public bool HasEquations
			{
			get
				{
				return _equations != null;
				}
			}

		/// <summary>
		/// Force reset of all regression equations saved and the flowsheet equations
		/// </summary>
		public void ClearRegressions()
			{
			if (_root != null && _root.IsValidSubFlowsheet)
				{
				foreach (FurnaceNode node in _root.FurnaceNodes)
					{
					node.ClearRegressions();
					}
				ClearEquations();
				}
			}

		/// <summary>
		/// Log a message
		/// </summary>
		/// <param name="caller"></param>
		/// <param name="data"></param>
		protected void DebugLog(string caller, params object[] data)
			{
			}

		/// <summary>
		/// Add the same key to the datum collection of this node and all downstream nodes
		/// </summary>
		/// <param name="key"></param>
		private void AddKeyToDatum(EquipmentNodeBase node, object key)
			{
			node.Datums.AddKey(key);

			foreach (EquipmentNodeBase downstream in node.Downstream)
				{
				AddKeyToDatum(downstream, key);
				}
			}

		/// <summary>
		/// Add a new key to the data model
		/// </summary>
		/// <param name="key">the key to add</param>
		public void AddKey(Object key)
			{
			if (key == null)
				{
				throw new ArgumentNullException("key");
				}
			if (_keys.Contains(key))
				{
				throw new ArgumentException(Resources.DuplicateKey, "key");
				}

			// Add to the keys list
			_keys.Add(key);
			if (_keys.Count == 1)
				{
				CurrentKey = key;
				}
			if (_root != null)
				{
				// Add the new key to the data collections
				AddKeyToDatum(_root, key);
				// Add new key to solve information datum
				LastSolverStateDatum.AddKey(key);
				LastSolverSettingDatum.AddKey(key);
				}
			}

		/// <summary>
		/// Copy one key to a new key
		/// </summary>
		/// <param name="fromKey"></param>
		/// <param name="toKey"></param>
		public void CopyKey(object fromKey, object toKey, bool forceDeepCopy)
			{
			if (!this.Keys.Contains(fromKey))
				{
				return;
				}

			if (!this.Keys.Contains(toKey))
				{
				this.AddKey(toKey);
				}

			DatumCollection allDatums = AllDatums;
			try
				{
				allDatums.CopyKeyData(fromKey, toKey, forceDeepCopy);
				}
			finally
				{
				allDatums.ClearAllDatums();
				}
			}

		/// <summary>
		/// Delete the given key from a the datum collection and all downstream nodes
		/// </summary>
		/// <param name="key"></param>
		private void DeleteKeyFromDatum(EquipmentNodeBase node, object key)
			{
			node.Datums.DeleteKey(key);
			foreach (EquipmentNodeBase downstream in node.Downstream)
				{
				DeleteKeyFromDatum(downstream, key);
				}
			}

		/// <summary>
		/// Delete a key from the model
		/// </summary>
		/// <param name="key"></param>
		public void DeleteKey(Object key)
			{
			if (key == null)
				{
				throw new ArgumentNullException("key");
				}
			if (key is DesignKey)
				{
				throw new InvalidOperationException(Resources.CannotDeleteDesignKey);
				}

			if (_root != null)
				{
				DeleteKeyFromDatum(_root, key);
				// remove info from meta datum
				LastSolverSettingDatum.DeleteKey(key);
				LastSolverStateDatum.DeleteKey(key);
				}

			// remove key
			_keys.Remove(key);

			// fix up current key
			if (key == CurrentKey)
				{
				if (_keys.Count > 0)
					{
					CurrentKey = _keys[0];
					}
				else
					{
					CurrentKey = null;
					}
				}
			}

		/// <summary>
		/// Get the "design" key
		/// </summary>
		public object DesignKey
			{
			get
				{
				foreach (object key in _keys)
					{
					if (key is DesignKey)
						{
						return key;
						}
					}
				return null;
				}
			}

		/// <summary>
		/// Get/Set the current key
		/// </summary>
		public Object CurrentKey
			{
			get
				{
				return _currentKey;
				}
			set
				{
				if (_keys.Contains(value))
					{
					if ((_currentKey == null) || (!_currentKey.Equals(value)))
						{
						_currentKey = value;

						// issue message for event
						OnCurrentKeyChanged();
						}
					}
				else
					{
					throw new ArgumentException(Resources.InvalidKeyValue);
					}
				}
			}

		/// <summary>
		/// Fire current key changed event
		/// </summary>
		private void OnCurrentKeyChanged()
			{
			if (CurrentKeyChanged != null)
				{
				CurrentKeyChanged(this, new EventArgs());
				}
			}

        /// <summary>
        /// Sort the model keys
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="keyType"></param>
		internal void SortKeys(ListSortDirection direction, Type keyType)
			{
			int count = _keys.Count;
			for (int i = 0; i < count - 1; i++)
				{
				KeyBase key1 = _keys[i] as KeyBase;
				if (key1.GetType() == keyType)
					{
					for (int j = i + 1; j < count; j++)
						{
						KeyBase key2 = _keys[j] as KeyBase;
						if (key2.GetType() == keyType)
							{
							int result = key1.CompareTo(key2);
							if (direction == ListSortDirection.Descending)
								{
								result = -result;
								}
							if (result > 0)
								{
								_keys.Remove(key2);
								_keys.Insert(i, key2);
								key1 = key2;
								}
							}
						}
					}
				}
			}

		/// <summary>
		/// Clear out the flowsheet
		/// </summary>
		private void ClearFlowsheet()
			{
			_root = null;
			_keys.Clear();
            _recycles.Clear();
			_currentKey = null;
			_compositionMode = CompositionMode.Full;
			_lastSolverStateDatum = null;
			_lastSolverSettingDatum = null;
			}
        
		/// <summary>
		/// Load flowsheet data from a given file name and path
		/// </summary>
		/// <param name="fileName"></param>
		public void Load(string fileName)
			{
			// Record friendly plant name here
			_name = Path.GetFileNameWithoutExtension(fileName);


			using (Stream inStream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
				XPathDocument xpdoc = new XPathDocument(inStream);
				Load(xpdoc.CreateNavigator());
				_log.Log(MessageType.Information, string.Format(CultureInfo.CurrentCulture, Resources.LoadedPlantDataFrom, fileName));
				}
			}

		/// <summary>
		/// Load flowsheet data from an xml file
		/// </summary>
		/// <param name="document"></param>
		/// <param name="keys">The model's key objects in the order they were saved, to be kept in place of new ones; null makes new keys.</param>
		public void Load(XPathNavigator document, IList<object> keys = null)
			{
			// Load from xml document
			XPathNavigator node = document.CreateNavigator().SelectSingleNode("flowsheet");

			int version = XmlConvert.ToInt32(node.GetAttribute("version", ""));

			if (version < _flowsheetXmlVersion)
				{
				// We need to upgrade this xml!
				while (version < _flowsheetXmlVersion)
					{
					_log.Log(MessageType.Warning, string.Format(CultureInfo.CurrentCulture, Resources.UpgradeNeeded, version, _flowsheetXmlVersion));

					// Build a path to the xslt file
					string fileName = Support.RelativeFile(Assembly.GetExecutingAssembly(),
						string.Format(CultureInfo.InvariantCulture, "FlowsheetUpgrade.{0}-{1}.xslt", version, version + 1));

					if (File.Exists(fileName))
						{
						_log.Log(MessageType.Warning, string.Format(CultureInfo.CurrentCulture, Resources.UpgradingVersion, version, version + 1));
						version++;

						// Transform our document
						using (Stream memory = new MemoryStream())
							{
							TransformSupport.Transform(document, fileName, memory, null, null);
							memory.Position = 0;
							XPathDocument xpdoc = new XPathDocument(memory);
							document = xpdoc.CreateNavigator();
							}
						}
					else
						{
						// Transform doesn't exist - can't fix up, break and bail out
						_log.Log(MessageType.Error, string.Format(CultureInfo.CurrentCulture, Resources.UpgradeAborted, fileName));
						break;
						}
					}

				// Reselect the document root - because we might of switched it!
				node = document.CreateNavigator().SelectSingleNode("flowsheet");
				}

			if (version != _flowsheetXmlVersion)
				{
				// Stop, and put up a dialog that says this file can't be opened; the flowsheet is kept
				Support.MessageBoxShow(null, string.Format(CultureInfo.CurrentCulture, Resources.VersionMismatch, version, _flowsheetXmlVersion), Resources.UnexpectedFileFormat);
				return;
				}

			// Clear this flowsheet and start again
			ClearFlowsheet();

			// Get all the nodes we need
			XPathNavigator settings = node.SelectSingleNode("plantSettings");
			XPathNodeIterator keyIterator = node.Select("key");
			XPathNodeIterator equipmentIterator = node.Select("recycle");
			XPathNodeIterator publicPlots = node.Select("standardPlot");

			// Some settings have defaults
			_costScaling = 1;
			// NOTE reset here.  if the file is produced by an older version it may not have this specified   

			// Scan for settings (particularly important for plant settings which allow the rest of the file to be interpreted)
			if (settings != null)
				{
				PlantSettings.ReadXml(settings);

				string value = settings.GetAttribute("costScaling", "");
				if (!string.IsNullOrEmpty(value))
					{
					_costScaling = XmlConvert.ToDouble(value);
					}

				}

			_furnaceBankName = node.GetAttribute("furnaceBank", "");

			// Iterate keys
			if (keyIterator.Count == 0)
				{
				// Ensure default key always exits
				AddKey(new DesignKey());
				}
			else
				{
				while (keyIterator.MoveNext())
					{
					string keyTypeName = keyIterator.Current.GetAttribute("type", "");
					if (keyTypeName == "BelneLia.Ethylene.Downstream.RootKey")
						{
						// Look for the renaming of this key
						keyTypeName = "BelneLia.Ethylene.Downstream.DesignKey";
						}
					Type keyType = Type.GetType(keyTypeName);
                    if ((keyType == null || typeof(KeyBase).IsAssignableFrom(keyType)) &&
                        (keys != null ? keys[_keys.Count] : Activator.CreateInstance(keyType)) is KeyBase key)
						{
						key.ReadWriteKey = keyIterator.Current.GetAttribute("key", "");
						key.Load(keyIterator.Current.CreateNavigator());
						AddKey(key);
						}
					}
				}

			// Read list of recycles
			while (equipmentIterator.MoveNext())
				{
				// Add the recycle
				_recycles.Add(equipmentIterator.Current.GetAttribute("name", ""),
					equipmentIterator.Current.GetAttribute("description", ""));
				}

			// Read public standard plots
			_publicPlots.Clear();
			while (publicPlots.MoveNext())
				{
				_publicPlots.AddFromXml(publicPlots.Current);
				}

			// Read the equipment
			_root = EquipmentNodeDataSupport.ReadXml(node.SelectSingleNode("node"), this) as FurnaceBankNode;
			_root.ForEach(delegate (EquipmentNodeBase eqNode)
				{
				eqNode.ReadXmlComplete();
				});

			// Connect to the required furnace bank data
			SelectFurnaceBank(_furnaceBankName);

			// Apply loaded state of furnace bank
			if(_root.CachedSubFlowSheetXml != null && _root.IsValidSubFlowsheet)
				{
				FurnaceWrapper.ReadXml(_root, _root.CachedSubFlowSheetXml);
				_root.CachedSubFlowSheetXml = null;
				}

			// Read solver information (if present)
			XPathNavigator solverStates = node.SelectSingleNode("solverStates");
			if (solverStates != null)
				{
				LastSolverSettingDatum.ReadXml(solverStates);
				LastSolverStateDatum.ReadXml(solverStates);
				}

			// Read private plot lists
			LoadPrivatePlots(_name);

			AddStandardPlots();
			}

		private void AddStandardPlots()
			{
			_standardPlots.Clear();

			DatumCollection allDatums = AllDatums;

			try
				{
				// Standard plot #1
				PathCollection plot = new PathCollection();
				plot.Name = Resources.StandardPlot1;
				foreach (FeedNodeBase node in _root.FeedNodes)
					{
					plot.Add(ParameterDatumSupport.BuildDatumPath(node.CalculatedFeedFlowRateDatum, allDatums));
					plot.Add(ParameterDatumSupport.BuildDatumPath(node.CalculatedMassCompositionDatum, allDatums));
					}
				_standardPlots.AddPathList(plot);

				// Standard plot #2
				plot = new PathCollection();
				plot.Name = Resources.StandardPlot2;
				foreach (FurnaceNode node in _root.FurnaceNodes)
					{
					plot.Add(ParameterDatumSupport.BuildDatumPath(node.CalculatedFeedFlowRateDatum, allDatums));
					plot.Add(ParameterDatumSupport.BuildDatumPath(node.ActualControl, allDatums));
					plot.Add(ParameterDatumSupport.BuildDatumPath(node.ActualSH, allDatums));
					plot.Add(ParameterDatumSupport.BuildDatumPath(node.ActualMaximumTMT, allDatums));
					plot.Add(ParameterDatumSupport.BuildDatumPath(node.Duty, allDatums));
					plot.Add(ParameterDatumSupport.BuildDatumPath(node.CokeThickness, allDatums));
					plot.Add(ParameterDatumSupport.BuildDatumPath(node.CalculatedMassCompositionDatum, allDatums));
					plot.Add(ParameterDatumSupport.BuildDatumPath(node.OutputMassComposition, allDatums));
					}
				_standardPlots.AddPathList(plot);

				// Standard plot #3
				plot = new PathCollection();
				plot.Name = Resources.StandardPlot3;
				foreach (FeedNodeBase node in _root.FeedNodes)
					{
					plot.Add(ParameterDatumSupport.BuildDatumPath(node.FlowSplits, allDatums));
					}
				_standardPlots.AddPathList(plot);

				// Standard plot #4
				plot = new PathCollection();
				plot.Name = Resources.StandardPlot4;
				foreach (FurnaceNode node in _root.FurnaceNodes)
					{
					plot.Add(ParameterDatumSupport.BuildDatumPath(node.FeedFlows, allDatums));
					}
				_standardPlots.AddPathList(plot);
				}
			finally
				{
				allDatums.ClearAllDatums();
				}
			}

		/// <summary>
		/// Load data from currently selected database model name
		/// </summary>
		public void LoadFromDB()
			{
			LoadFromDB(_name);
			}

		/// <summary>
		/// Load a given name from the database
		/// </summary>
		/// <param name="name"></param>
		public void LoadFromDB(string name)
			{
			_name = name;
			OrionUIDatabase db = new OrionUIDatabase();
			db.Connect(DBSupport.OrionDB);
			XPathNavigator document;
			_dbSeq = db.DownloadPlantData(name, out _description, out int? furnaceCase, out document);
			if (_dbSeq != null)
				{
				Load(document);
				_log.Log(MessageType.Information, "Loaded plant data from database : " + name);
				}

			// No longer dirty
			IsDirty = IsDesignChanged = false;
			}

		/// <summary>
		/// Save this data to the given file name
		/// </summary>
		/// <param name="fileName"></param>
		public void Save(string fileName, SaveOptions options)
			{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = System.Text.Encoding.UTF8;
			settings.Indent = true;
			using (XmlWriter writer = XmlWriter.Create(fileName, settings))
				{
				Save(writer, options);
				}
			_log.Log(MessageType.Information, string.Format(CultureInfo.CurrentCulture, Resources.SavedPlantData, fileName));
			}

		/// <summary>
		/// Save data to given XML file
		/// </summary>
		/// <param name="writer"></param>
		public void Save(XmlWriter writer, SaveOptions options)
			{
			int key = 0;

			writer.WriteStartElement("flowsheet");
			writer.WriteAttributeString("version", XmlConvert.ToString(_flowsheetXmlVersion));

			if (!string.IsNullOrEmpty(_furnaceBankName))
				{
				writer.WriteAttributeString("furnaceBank", _furnaceBankName);
				}

			writer.WriteStartElement("plantSettings");
			writer.WriteAttributeString("costScaling", XmlConvert.ToString(_costScaling));
			PlantSettings.WriteXml(writer);
			writer.WriteEndElement();

			// First alter all the keys so they're saved in an order that doesn't change
			for (int i = 0; i < _keys.Count; i++)
				{
				KeyBase keyclass = _keys[i] as KeyBase;
				if (keyclass != null)
					{
					if (keyclass.IsInCategory(options))
						{
						writer.WriteStartElement("key");
						keyclass.ReadWriteKey = "Key" + XmlConvert.ToString(++key);
						// Write type name
						writer.WriteAttributeString("type", keyclass.GetType().FullName);
						writer.WriteAttributeString("key", keyclass.ReadWriteKey);
						keyclass.Save(writer);
						writer.WriteEndElement();
						}
					else
						{
						keyclass.ReadWriteKey = null;
						}
					}
				}

			// list of recycle stream details
			foreach (string name in _recycles.Keys)
				{
				writer.WriteStartElement("recycle");
				writer.WriteAttributeString("name", name);
				writer.WriteAttributeString("description", _recycles[name]);
				writer.WriteEndElement();
				}

			foreach(string key2 in _publicPlots.Keys)
				{
                PathCollection plotPaths = _publicPlots[key2];
				if (plotPaths != null)
					{
					writer.WriteStartElement("standardPlot");
					writer.WriteAttributeString("name", key2);
					foreach (string dataParameter in plotPaths)
						{
						writer.WriteStartElement("datumPath");
						writer.WriteAttributeString("path", dataParameter);
						writer.WriteEndElement();
						}
					writer.WriteEndElement();
					}
				}

			EquipmentNodeDataSupport.WriteXml(writer, _root);

			// Save solver operation information
			writer.WriteStartElement("solverStates");
			LastSolverSettingDatum.WriteXml(writer);
			LastSolverStateDatum.WriteXml(writer);
			writer.WriteEndElement();

			writer.WriteEndElement();
			}

		/// <summary>
		/// Save to current DB
		/// </summary>
		public void SaveToDB(SaveOptions options)
			{
			// Write to database
			OrionUIDatabase db = new OrionUIDatabase();
			db.Connect(DBSupport.OrionDB);

			// Check furnace bank is dirty
			FurnaceBank bank = _furnaceBank.FurnaceBank;
			int? designCaseID = null;
			if (bank != null)
				{
				if (bank.IsDirty)
					{
					db.UploadFurnaceBank(bank);
					}
				designCaseID = _furnaceBank.FurnaceBank.DBSeq;
				}

			// Save this flowsheet into memory
			using (MemoryStream memory = new MemoryStream())
				{
				XmlWriterSettings settings = new XmlWriterSettings();
				settings.Indent = true;
				settings.Encoding = System.Text.Encoding.UTF8;
				settings.OmitXmlDeclaration = false;

				using (XmlWriter writer = XmlWriter.Create(memory, settings))
					{
					// Save into xml memory document
					Save(writer, options);
					}

				// Upload
				_dbSeq = db.UploadPlantData(_name, _description, _dbSeq, designCaseID, memory.ToArray());
				
				// Log message
				_log.Log(MessageType.Information,
					string.Format(CultureInfo.CurrentCulture, Resources.SavedPlantDataToDatabase, _name));
				}
			// No longer dirty
			IsDirty = false;
			}

		/// <summary>
		/// Search tree for a node with a given name (recursive)
		/// </summary>
		/// <param name="name"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		private EquipmentNodeBase FindByName(string name, EquipmentNodeBase node)
			{
			if (string.Compare(name, node.Name, true, CultureInfo.CurrentCulture) == 0)
				{
				// Will also catch root if it has been renamed
				return node;
				}

			foreach (EquipmentNodeBase subNode in node.Downstream)
				{
				EquipmentNodeBase found = FindByName(name, subNode);
				if (found != null)
					{
					return found;
					}
				}
			return null;
			}

		/// <summary>
		/// Find the named item of equipment
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public EquipmentNodeBase FindEquipmentName(string name)
			{
			EquipmentNodeBase node = FindByName(name, _root);

			if (node == null && _root.IsValidSubFlowsheet)
				{
				// Also search hidden part of model
				if (string.Compare(name, _root.ManifoldNode.Name, true, CultureInfo.CurrentCulture) == 0)
					{
					return _root.ManifoldNode;
					}

				foreach (EquipmentNodeBase node2 in _root.FurnaceNodes)
					{
					if (string.Compare(name, node2.Name, true, CultureInfo.CurrentCulture) == 0)
						{
						return node2;
						}
					}

				foreach (EquipmentNodeBase node3 in _root.FeedNodes)
					{
					if (string.Compare(name, node3.Name, true, CultureInfo.CurrentCulture) == 0)
						{
						return node3;
						}
					}
				}
			return node;
			}

		/// <summary>
		/// Search all flowsheet nodes for a reference to a node
		/// </summary>
		/// <param name="check"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		private bool FoundByNode(EquipmentNodeBase check, EquipmentNodeBase node)
			{
			// Found the required node
			if (check == node)
				{
				return true;
				}

			// Search downstream
			foreach (EquipmentNodeBase subNode in node.Downstream)
				{
				if (FoundByNode(check, subNode))
					{
					return true;
					}
				}
			return false;
			}

		/// <summary>
		/// Iterate whole flowsheet and run a function on every node of the flowsheet
		/// </summary>
		public MessageType ForAll(EquipmentNodeErrorDelegate error, FlowsheetEquipmentDelegate function)
			{
			return ForBranch(_root, error, function);
			}

		/// <summary>
		/// Iterate all a branch of the flowsheet and run a function
		/// </summary>
		/// <param name="node">Node where function starts</param>
		/// <param name="error">Error delegate to be used</param>
		/// <param name="function">Function to run</param>
		public MessageType ForBranch(EquipmentNodeBase node, EquipmentNodeErrorDelegate error, FlowsheetEquipmentDelegate function)
			{
			MessageType errorReturn = MessageType.None;

			if (node != null)
				{
				// Add in furnace bank nodes if required
				if (node == _root && _root.IsValidSubFlowsheet)
					{
					foreach (FeedNodeBase feedNode in _root.FeedNodes)
						{
						errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, function(feedNode, error));
						}
					errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, function(_root.ManifoldNode, error));
					foreach (FurnaceNode furnaceNode in _root.FurnaceNodes)
						{
						errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, function(furnaceNode, error));
						}
					}

				errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, function(node, error));

				foreach (EquipmentNodeBase subNode in node.Downstream)
					{
					errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, ForBranch(subNode, error, function));
					}
				}
			else
				{
				error(MessageType.Error, Resources.NullNode, null);
				return MessageType.Error;
				}

			return errorReturn;
			}

		/// <summary>
		/// Defines if a node of equipment is in the flowsheet (not used)
		/// </summary>
		/// <param name="node">Node to check for</param>
		/// <returns>True if present</returns>
		public bool IsEquipmentPresent(EquipmentNodeBase node)
			{
			return FoundByNode(node, _root);
			}

		/// <summary>
		/// Return current stream state
		/// </summary>
		/// <returns></returns>
		public MemoryStream GetFurnaceBankState()
			{
			if (_root != null && _root.IsValidSubFlowsheet)
				{
				MemoryStream ms = null;
				// Want to record sub flowsheet state and the two new keys we've just created
				ms = new MemoryStream();

				int serial = 0;
				for (int i = 0; i < _keys.Count; i++)
					{
					KeyBase keyclass = _keys[i] as KeyBase;
					if (keyclass != null)
						{
						if (keyclass is DesignKey || keyclass is ConfigKey)
							{
							keyclass.ReadWriteKey = "Key" + XmlConvert.ToString(++serial);
							}
						else
							{
							keyclass.ReadWriteKey = null;
							}
						}
					}

				using (XmlWriter writer = XmlWriter.Create(ms))
					{
					writer.WriteStartDocument();
					writer.WriteStartElement("subFlowsheet");
					FurnaceWrapper.WriteXml(_root, writer);
					writer.WriteEndElement();
					writer.WriteEndDocument();
					}

				return ms;
				}
			return null;
			}

		/// <summary>
		/// Force state of furnace bank
		/// </summary>
		/// <param name="state"></param>
		public void SetFurnaceBankState(Stream state)
			{
			if (state != null && _root != null && _root.IsValidSubFlowsheet)
				{
				state.Position = 0;
				XPathDocument xpdoc = new XPathDocument(state);
				XPathNavigator node = xpdoc.CreateNavigator().SelectSingleNode("/subFlowsheet");

				FurnaceWrapper.ReadXml(_root, node);
				}
			}

		/// <summary>
		/// Select the name of the furnace bank to use - must be placed in double quotes if it includes a comma (plain text)
		/// </summary>
		/// <param name="furnaceBankName"></param>
		public void SelectFurnaceBank(string furnaceBankName)
			{
			// Ability to save current furnace bank state
			MemoryStream state = null;
			try
				{
				if (_root != null && _root.IsValidSubFlowsheet)
					{
					state = new MemoryStream();
					using (XmlWriter writer = XmlWriter.Create(state))
						{
						writer.WriteStartDocument();
						writer.WriteStartElement("subFlowsheet");
						FurnaceWrapper.WriteXml(_root, writer);
						writer.WriteEndElement();
						writer.WriteEndDocument();
						}
					}

				_furnaceBankName = furnaceBankName;
				if (furnaceBankName != null && furnaceBankName.Length > 0)
					{
					// Remove recycle streams from previous bank
					_recycles.Clear();

					// Create wrapper
					_furnaceBank = new FurnaceWrapper(furnaceBankName);
					_furnaceBank.CombineHighWeightComponents = _combineHighWeightComponents;

					// Load up recycles
					_furnaceBank.LoadRecycleStreams(Recycles);

					// Create new sub flowsheet
					if (_root != null && _furnaceBank.IsValid)
						{
						_furnaceBank.BuildSubFlowsheet(_root);

						// Attempt to reapply old state
						if (state != null)
							{
							state.Position = 0;
							XPathDocument xpdoc = new XPathDocument(state);
							XPathNavigator node = xpdoc.CreateNavigator().SelectSingleNode("/subFlowsheet");

							FurnaceWrapper.ReadXml(_root, node);
							}
						}
					}
				else
					{
					_furnaceBank = null;
					}
				}
			finally
				{
				if (state != null)
					{
					state.Dispose();
					}
				}
			}

		/// <summary>
		/// Pre check all equipment in the flowsheet
		/// </summary>
		/// <param name="error"></param>
		/// <returns></returns>
		public MessageType PreCheck(EquipmentNodeErrorDelegate error)
			{
			// Check all nodes
			MessageType errorReturn = ForAll(error, EquipmentNodeBase.PreCheck);

			// Also check that all recycles have a matching recycle node somewhere
			foreach (string recycleName in _recycles.Keys)
				{
				bool found = false;
                foreach (EquipmentNodeBase node in this)
                    {
                    if (node is RecycleNode recycleNode)
                        {
                        if (recycleNode.RecycleName == recycleName)
                            {
                            found = true;
                            break;
                            }
                        }
                    }

				if (!found)
					{
					error(MessageType.Warning,
						string.Format(CultureInfo.CurrentCulture, Resources.RecycleNotConnected, recycleName),
						null);
					errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, MessageType.Warning);
					}
				}

			// Check cost scaling
			if (_costScaling <= 0)
				{
				if (error != null)
					{
					error(MessageType.Error, Resources.InvalidCostScaling, null);
					}
				errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, MessageType.Error);
				}
			return errorReturn;
			}

		/// <summary>
		/// Perform post checks on all nodes
		/// </summary>
		/// <param name="error"></param>
		/// <returns></returns>
		public MessageType PostCheck(EquipmentNodeErrorDelegate error)
			{
			return ForAll(error, EquipmentNodeBase.PostCheck);
			}

		/// <summary>
		/// Simulate the flowsheet from the top down
		/// </summary>
		/// <param name="error"></param>
		/// <returns></returns>
		public MessageType Simulate(EquipmentNodeErrorDelegate error)
			{
			MessageType errorReturn = PreCheck(error);

			DatumCollection allDatums = AllDatums;
			try
				{
				// Collect everything in one datum
				if (allDatums != null)
					{
					allDatums.BeginUpdate(CurrentKey);
					}

				// Simulate the whole tree
				errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, EquipmentNodeDataSupport.SimulateBranch(_root, error));

				// Now derive unused values
				errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, EquipmentNodeDataSupport.CalculateDerivedFromMassFlows(_root, error));

				// Now perform any calculations based on global information
				errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, _root.CalculateGlobals(error));

				return errorReturn;
				}
			finally
				{
				if (allDatums != null)
					{
					allDatums.EndUpdate(CurrentKey, null);
					}
				// Dispose of any temporary datums
				allDatums.ClearAllDatums();
				}
			}

		/// <summary>
		/// Solve the flowsheet from the top down using an equation solver
		/// </summary>
		/// <param name="error"></param>
		/// <returns></returns>
		public MessageType Solve(EquipmentNodeErrorDelegate error)
			{
			MessageType errorReturn = PreCheck(error);

			DatumCollection allDatums = AllDatums;
			try
				{
				// Collect everything in one datum
				allDatums?.BeginUpdate(CurrentKey);

				try
					{
					// If we are allowed to and if we have should
					// quickly update equations - otherwise rebuild the equations
					if (SolverPreferences.ReuseEquations && _equations != null &&
						SameCacheValues() && _equations.Solver != null && _equations.Solver.IsSolverReferenced)
						{
						_equations.Debug = _debug;
						_log.Log(MessageType.Information, "Re-solving existing equations");

						errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, _equations.Update(error));
						errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, _equations.ReSolve(error));
						_log.Log(MessageType.Information, "Re-solve complete");
						}
					else
						{
						// Clear previous equation set first
						ClearEquations();

						// Ensure all recycle node dialogs are closed before solving - could deadlock
						CloseRecycleDlg.CloseRecycles(this, new ErrorCollection().EquipmentNodeErrorDelegate);

						// Build full equation set
						_equations = new EquipmentNodeEquationSupport(_root);

						// Set debug flag if any
						_equations.Debug = _debug;
						_equations.BuildMode = EquipmentNodeEquationSupport.EquationBuildMode.Plant;

						_log.Log(MessageType.Information, "Solving new equations");
						errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, _equations.Build(error));

						errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, _equations.Solve(error));

						_log.Log(MessageType.Information, "Solve complete");
						}
					}
				catch (Exception ex)
					{
					for (Exception exception = ex; exception != null; exception = exception.InnerException)
						{
						error(MessageType.Error, exception.Message, null);
						}

					errorReturn = MessageType.Error;
					}

				// Update datum
				errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, EquipmentNodeDataSupport.CalculateDerivedFromMassFlows(_root, error));
				errorReturn = EquipmentNodeBase.CombineErrors(errorReturn, _root.CalculateGlobals(error));

				// Record globals for cache
				_equationValues.Clear();
				SetCacheValues(allDatums);
				if (_root.IsValidSubFlowsheet)
					{
					_equationValues.Add(_root.ManifoldNode.LineupDatum, _root.ManifoldNode.LineupDatum.CurrentValue);
					foreach (FurnaceNode node in _root.FurnaceNodes)
						{
						_equationValues.Add(node.FurnaceState, node.FurnaceState.CurrentValue);
						_equationValues.Add(node.NormalisationProtection, node.NormalisationProtection.CurrentValue);
						}
					}
				}
			finally
				{
				if (allDatums != null)
					{
					allDatums.EndUpdate(CurrentKey, null);
					}
				// Dispose of any temporary datums
				allDatums.ClearAllDatums();
				}
			return errorReturn;
			}

		/// <summary>
		/// Simulate or solve complete flowsheet - returning first error found
		/// </summary>
		/// <param name="errorList">List to record results in</param>
		/// <returns></returns>
        public MessageType SimulateOrSolve(ErrorCollection errorList)
			{
			if (errorList == null)
				{
				throw new ArgumentNullException("errorList");
				}

			errorList.Clear();

			return SimulateOrSolve(errorList.EquipmentNodeErrorDelegate, SolverSetting);
			}

		/// <summary>
		/// Simulate or solve complete flowsheet - returning first error found using the given solver setting
		/// </summary>
        /// <returns></returns>
        public MessageType SimulateOrSolve(EquipmentNodeErrorDelegate errors, SolverSetting setting)
			{
			MessageType ret = MessageType.None;

			try
				{
				switch (setting)
					{
					case SolverSetting.LPOptimiser:
						ret = EquipmentNodeBase.CombineErrors(ret, Solve(errors));
						break;

					case SolverSetting.Sequential:
						ret = EquipmentNodeBase.CombineErrors(ret, Simulate(errors));
						break;

					case SolverSetting.Manual:
						// Just close all recycle dialogs
					case SolverSetting.SequentialRecycle:
						ret = CloseRecycleDlg.CloseRecycles(this, errors);
						break;
					}
				}
			catch (SimulationException simulationException)
				{
				if (errors != null)
					{
					for (Exception exception = simulationException.InnerException; exception != null; exception = exception.InnerException)
						{
						errors(MessageType.Error,
							string.Format(CultureInfo.CurrentCulture, Resources.SimulationFailed, exception.Message),
							simulationException.EquipmentNode);
						}
					}
				ret = EquipmentNodeBase.CombineErrors(ret, MessageType.Error);
				}
			catch (Exception exception)
				{
				if (errors != null)
					{
					for (; exception != null; exception = exception.InnerException)
						{
						errors(MessageType.Error,
							string.Format(CultureInfo.CurrentCulture, Resources.SimulationFailed, exception.Message),
							null);
						}
					}
				ret = EquipmentNodeBase.CombineErrors(ret, MessageType.Error);
				}

			ret = EquipmentNodeBase.CombineErrors(ret, PostCheck(errors));

			// record information about this action
			LastSolveStatus = ret;
			LastSolveSetting = setting;

			return ret;
			}

		/// <summary>
		/// look for changes in model
		/// </summary>
		/// <returns></returns>
		private bool SameCacheValues()
			{
			foreach (Datum key in _equationValues.Keys)
				{
				// Test if datum was saved
				object savedValue;
				if (!_equationValues.TryGetValue(key, out savedValue))
					{
					return false;
					}

				// Read current value
				object currentValue = ParameterDatumSupport.GetDatumValue(key, this.CurrentKey);

				// Composition check
				CompositionDataCollection compositionValue = currentValue as CompositionDataCollection;
				if (compositionValue != null)
					{
					double[] saved = (double[])savedValue;
					if (saved.Length != compositionValue.Count)
						{
						return false;
						}

					for (int i = 0; i < saved.Length; i++)
						{
						if (saved[i] != compositionValue[i])
							{
							return false;
							}
						}
					}
				else
					{
					if (!Equals(currentValue, savedValue))
						{
						return false;
						}
					}
				}

			// All values are the same
			return true;
			}

		/// <summary>
		/// Helper function to copy fixed values (composition deep copied)
		/// </summary>
		/// <param name="list"></param>
		private void SetCacheValues(DatumCollection list)
			{
			foreach (Datum item in list.DatumList)
				{
				DatumCollection datumCollection;
				BaseParameterDatum datumValue;
				if ((datumCollection = item as DatumCollection) != null)
					{
					// Recurse immediately
					SetCacheValues(datumCollection);
					}
				else if ((datumValue = item as BaseParameterDatum) != null)
					{
					// Copy data here
					DatumBehaviour behaviour = datumValue.Behaviour & DatumBehaviour.BehaviourMask;
					if (behaviour == DatumBehaviour.DesignTime || behaviour == DatumBehaviour.Configurable)
						{
						object value = ParameterDatumSupport.GetDatumValue(item, CurrentKey);
						CompositionDataCollection compositionValue = value as CompositionDataCollection;
						if (compositionValue != null)
							{
							value = compositionValue.ToArray();
							}
						_equationValues.Add(item, value);
						}
					}
				}
			}

		// round up function: round to nearest unit
		private static int Roundup(float value, int unit)
			{
			return unit * (int)Math.Ceiling(value / unit);
			}

		/// <summary>
		/// Get an image of the flowsheet
		/// </summary>
		/// <returns></returns>
		public Bitmap GetImage()
			{
			Bitmap image = new Bitmap(1, 1, PixelFormat.Format32bppArgb);
			using (EquipmentNodeDrawingSupport drawing = new EquipmentNodeDrawingSupport())
				{
				// Find out how big this image will be
				UnitSizeInfo sizeInfo = drawing.Size(Graphics.FromImage(image), _root, 0, 0);
				RectangleF sheetDimensions = drawing.InflateSheet(sizeInfo);

				// Create suitable image - make sure dimensions are rounded up
				// so to prevent clipping issues at higher resoutions
				image = new Bitmap(Roundup((int)sheetDimensions.Width, 4), Roundup((int)sheetDimensions.Height, 4));

				// Now paint image
				using (Graphics graph = Graphics.FromImage(image))
					{
					graph.FillRectangle(Brushes.White, 0, 0, sheetDimensions.Width, sheetDimensions.Height);
					graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
					PointF location = new PointF(1 - sheetDimensions.X, 1 - sheetDimensions.Y);
					
					// Have got sensible bounds - wrritetoimage might crash if size is zero!
					drawing.Draw(graph, location, null, null, _root, 0, 0);
					}
				}
			return image;
			}
		#region Special plant data

		/// <summary>
		/// Close all recycle nodes applying given factor.  Result is stored in recycle node calculated flow rates
		/// </summary>
		/// <param name="factor">Iteration factor to use 0 to 1</param>
		internal void CloseRecycles(double factor)
			{
			if (_root == null)
				{
				// Nothing to do - abort
				return;
				}

			// First iterate downstream nodes
            foreach (EquipmentNodeBase node in this)
                {
                if (node is RecycleNode recycle)
                    {
                    RecycleStreamNode recycleFeedStreamNode = null;
                    foreach (FeedNodeBase feedNode in _root.FeedNodes)
                        {
                        if (feedNode.Name == recycle.RecycleName)
                            {
                            recycleFeedStreamNode = feedNode as RecycleStreamNode;
                            break;
                            }
                        }

                    if (recycleFeedStreamNode == null)
                        {
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.RecycleFeedStreamNotFound, recycle.RecycleName));
                        }

                    // Alter estimated value datum
                    if (recycleFeedStreamNode.RecycleEstimatedCompositionFlow == null)
                        {
                        // Record new complete recycle composition
                        recycleFeedStreamNode.RecycleEstimatedCompositionFlow = new MassFlowCollection();

                        // Get estimated values - iterations use the parents solution as a starting point
                        SolveKey key = CurrentKey as SolveKey;
                        if (key != null && key.Parent is SolveKey)
                            {
                            recycleFeedStreamNode.GetCalculatedFullMassComposition(key.Parent)
                                .CopyTo(recycleFeedStreamNode.RecycleEstimatedCompositionFlow);
                            }
                        else
                            {
                            for (int i = 0; i < recycleFeedStreamNode.EstimatedFullCompositionFraction.Count; i++)
                                {
                                recycleFeedStreamNode.RecycleEstimatedCompositionFlow[i]
                                    = recycleFeedStreamNode.EstimatedFullCompositionFraction[i]
                                    * recycleFeedStreamNode.EstimatedCurrentMassFlowRate;
                                }
                            }
                        }
                    else
                        {
                        MassFlowCollection estimatedComposition = recycleFeedStreamNode.RecycleEstimatedCompositionFlow;
                        MassFlowCollection recycleComposition = recycle.CalculatedCurrentFullMassComposition;
                        double sumUntouched = 0;
                        double sumTouched = 0;
                        bool foundImpossibleResult = false;

                        // Use mass flow composition to get next estimate of mass flow rate
                        estimatedComposition.BeginUpdate();
                        try
                            {
                            // Iterate new estimates
                            for (int i = 0; i < estimatedComposition.Count; i++)
                                {
                                double value = (1 - factor) * estimatedComposition[i]
                                    + factor * recycleComposition[i];  // Get next estimated value

                                estimatedComposition[i] = value;   // Save new estimated value
                                sumUntouched += value;
                                if (value >= 0)
                                    {
                                    sumTouched += value;
                                    }
                                else
                                    {
                                    foundImpossibleResult = true;
                                    }
                                }
                            if (PlantSettings.CloseRecyclesRenormalise && foundImpossibleResult)
                                {
                                // Re-normalise so sum is unchanged, remove any negative values
                                for (int i = 0; i < estimatedComposition.Count; i++)
                                    {
                                    if (estimatedComposition[i] < 0 || sumTouched == 0)
                                        {
                                        estimatedComposition[i] = 0;
                                        }
                                    else
                                        {
                                        estimatedComposition[i] *= sumUntouched / sumTouched;
                                        }
                                    }
                                }
                            }
                        finally
                            {
                            estimatedComposition.EndUpdate();
                            }
                        }
                    }
                }
            }

		/// <summary>
		/// Calculate maximum error for all recycle streams
		/// </summary>
		/// <returns></returns>
		internal double MaxRecycleError(EquipmentNodeErrorDelegate equipmentNodeErrorDelegate, ref double valueIminusOne, ref double valueI)
			{
			valueIminusOne = valueI = 0;

			if (_root == null)
				{
				// Early exit
				return 0;
				}

			// First iterate downstream nodes
			double maxError = 0;
            foreach (EquipmentNodeBase node in this)
                {
                if (node is RecycleNode recycle)
                    {
                    RecycleStreamNode recycleFeedStreamNode = null;
                    foreach (FeedNodeBase feedNode in _root.FeedNodes)
                        {
                        if (feedNode.Name == recycle.RecycleName)
                            {
                            recycleFeedStreamNode = feedNode as RecycleStreamNode;
                            break;
                            }
                        }

                    if (recycleFeedStreamNode == null)
                        {
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.RecycleFeedStreamNotFound, recycle.RecycleName));
                        }

                    valueIminusOne += recycleFeedStreamNode.CalculatedCurrentFeedFlowRate;
                    valueI += recycle.CalculatedCurrentFeedFlowRate;

                    // Alter estimated value datum
                    double massFlowRateI = recycle.CalculatedCurrentFeedFlowRate;
                    double error = 0;

                    MassFlowCollection calcComposition = recycle.CalculatedCurrentFullMassComposition;

                    MassFlowCollection estimateComposition = recycleFeedStreamNode.RecycleEstimatedCompositionFlow ??
                        recycleFeedStreamNode.CalculatedCurrentFullMassComposition;

                    for (int i = 0; i < calcComposition.Count; i++)
                        {
                        error += Math.Abs(calcComposition[i] - estimateComposition[i]);
                        }
                    if (massFlowRateI > 1)
                        {
                        error /= massFlowRateI;  //Handle the potential of zero flow rates and small flow rates
                        }

                    // Record worst error
                    maxError = Math.Max(maxError, error);

                    if (equipmentNodeErrorDelegate != null)
                        {
                        equipmentNodeErrorDelegate(MessageType.Information,
                            string.Format(CultureInfo.CurrentCulture, Resources.RecycleFlowError,
                            recycleFeedStreamNode.Name, 100.0 * error, recycleFeedStreamNode.CalculatedCurrentFeedFlowRate, massFlowRateI),
                            recycleFeedStreamNode);
                        }
                    }
                }

			return maxError;
			}

		/// <summary>
		/// For unit to unit simulations with constraint optimiser - update estimates of feed streams to
		/// match the actual values which have requests as their estimates.
		/// </summary>
		public void UpdateEstimatesFromActuals()
			{
			DatumCollection allDatums = AllDatums;
			allDatums.BeginUpdate(CurrentKey);
			try
				{
				if (Root.IsValidSubFlowsheet)
					{
					foreach (FeedNodeBase feedNode in Root.FeedNodes)
						{
						double massFlowRate = feedNode.CalculatedCurrentFeedFlowRate;
						feedNode.EstimatedMassFlowRateDatum.CurrentValue = massFlowRate;

                        if (feedNode is RecycleStreamNode recycleFeedStreamNode && massFlowRate != 0)
                            {
                            CompositionFraction estimatedFraction = recycleFeedStreamNode.EstimatedFullCompositionFraction;
                            MassFlowCollection massFlow = recycleFeedStreamNode.CalculatedCurrentFullMassComposition;

                            estimatedFraction.BeginUpdate();
                            try
                                {
                                for (int i = 0; i < estimatedFraction.Count; i++)
                                    {
                                    estimatedFraction[i] = massFlow[i] / massFlowRate;
                                    }
                                }
                            finally
                                {
                                estimatedFraction.EndUpdate();
                                }
                            }
                        }

					foreach (FurnaceNode furnaceNode in Root.FurnaceNodes)
						{
						furnaceNode.RequestControl.CurrentValue = furnaceNode.ActualControl.CurrentValue;
						if (furnaceNode.RequestFlow.IsKnown(CurrentKey))
							{
							furnaceNode.RequestFlow.CurrentValue = furnaceNode.CalculatedCurrentFeedFlowRate;
							}
						furnaceNode.RequestSH.CurrentValue = furnaceNode.ActualSH.CurrentValue;
						}
                    }

                foreach (EquipmentNodeBase node in this)
                    {
                    if (node is MixingNode mixerNode)
                        {
                        if (mixerNode.MixFlowValueType == MixingFlowValueType.Limited &&
                            mixerNode.InternalStreamNode == null)
                            {
                            if (mixerNode.MixerType == MixingType.FlowRate)
                                {
                                mixerNode.MixMassFlow = mixerNode.CalcMixMassFlow.CurrentValue;
                                }
                            else
                                {
                                mixerNode.MixRatioFlow = mixerNode.CalcMixRatio.CurrentValue;
                                }
                            }
                        }

                    if (node is MultiMixerNode multiMixerNode)
                        {
                        foreach (MixerFeedStream mixerStream in multiMixerNode.MixingStreams)
                            {
                            if (mixerStream.MixFlowValueType == MixingFlowValueType.Limited && mixerStream.InternalStreamNode == null)
                                {
                                if (mixerStream.MixerType == MixingType.FlowRate)
                                    {
                                    mixerStream.MixMassFlow = mixerStream.CalcMassFlowDatum.CurrentValue;
                                    }
                                else
                                    {
                                    mixerStream.MixRatioFlow = mixerStream.CalcMixRatioDatum.CurrentValue;
                                    }
                                }
                            }
                        }
                    }
                }
			finally
				{
				// Dispose of the temporary datum
				allDatums.EndUpdate(CurrentKey, null);
				allDatums.ClearAllDatums();
				allDatums = null;
				}
			}

		/// <summary>
		/// Report on equipment node results
		/// </summary>
		/// <param name="node"></param>
		public void ReportOnNodeEquations(EquipmentNodeBase node)
			{
			if (_equations != null)
				{
				_equations.ReportOnSolution((string)null, (IList<string>)null, true, node, new string[] { });
				}
			}

		/// <summary>
		/// Work out if a mass flow collection is using combined components
		/// </summary>
		/// <returns>True if using combined components</returns>
		internal bool CheckStreamUsingCombinedComponents(CompositionDataCollection massFlowList)
			{
			if (massFlowList == null || _combineHighWeightComponents == 0)
				{
				return false;
				}

			for (int i = 0; i < massFlowList.Count; i++)
				{
				if (massFlowList[i] > 0 && ComponentList.SpyroList.Components[i].CarbonContent >= _combineHighWeightComponents)
					{
					return true;
					}
				}
			return false;
			}

		/// <summary>
		/// Get constraint data from RMC on Orion style model
		/// </summary>
		public string GetConstraintData()
			{
			using (PlantLimitReviewControl dlg = new PlantLimitReviewControl(this))
				{
				return dlg.GetDataString();
				}
			}
		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Enumerate all equipment
		/// </summary>
		/// <returns></returns>
		public IEnumerator GetEnumerator()
			{
			return new FlowsheetEquipmentEnumerator(this);
			}

		IEnumerator<EquipmentNodeBase> IEnumerable<EquipmentNodeBase>.GetEnumerator()
			{
			return new FlowsheetEquipmentEnumerator(this);
			}

		#endregion

		/// <summary>
		/// Enumerate all flowsheet nodes
		/// </summary>
		class FlowsheetEquipmentEnumerator : IEnumerator<EquipmentNodeBase>
			{
			private Stack<EquipmentNodeBase> _list;
			private FlowsheetModel _model;

			/// <summary>
			/// internal constructor
			/// </summary>
			/// <param name="model"></param>
			internal FlowsheetEquipmentEnumerator(FlowsheetModel model)
				{
				_model = model;
				Reset();
				}

			#region IEnumerator Members

			/// <summary>
			/// Get current node
			/// </summary>
			public object Current
				{
				get
					{
					if (_list != null)
						{
						return _list.Peek();
						}
					return null;
					}
				}

			/// <summary>
			/// Move to next node
			/// </summary>
			/// <returns></returns>
			public bool MoveNext()
				{
				// First one
				if (_list == null)
					{
					_list = new Stack<EquipmentNodeBase>();
					_list.Push(_model.Root);
					return true;
					}

				// All done
				if (_list.Count == 0)
					{
					return false;
					}

				EquipmentNodeBase node = _list.Peek();

				// Downstream nodes?
				if (node.Downstream.Count > 0)
					{
					_list.Push(node.Downstream[0]);
					return true;
					}

				// Nothing else downstream - step out until we can step in!
				while (true)
					{
					_list.Pop();

					if (_list.Count == 0)
						{
						// All done
						return false;
						}

					EquipmentNodeBase parent = _list.Peek();

					// find current node in parent downstream list, then select next one which must be downstream
					for (int i = 0; i < parent.Downstream.Count - 1; i++)
						{
						if (parent.Downstream[i] == node)
							{
							_list.Push(parent.Downstream[i + 1]);
							return true;
							}
						}

					// Try the next level up
					node = parent;
					}
				}
			/// <summary>
			/// Reset
			/// </summary>
			public void Reset()
				{
				_list = null;
				}

			#endregion

			#region IEnumerator<EquipmentNodeBase> Members

			EquipmentNodeBase IEnumerator<EquipmentNodeBase>.Current
				{
				get
					{
					if (_list != null)
						{
						return _list.Peek();
						}
					return null;
					}
				}

			#endregion

			#region IDisposable Members

			/// <summary>
			/// IDispose
			/// </summary>
			public void Dispose()
				{
				// Clear out the list
				_list.Clear();
				_model = null;
				}
			#endregion
			}

        /// <summary>
        /// Type of file save
        /// </summary>
        [Flags]
        public enum SaveOptions
            {
            /// <summary>
            /// Save design information
            /// </summary>
            Design = 0x01,
            /// <summary>
            /// Save configuration
            /// </summary>
            Configuration = 0x02,
            /// <summary>
            /// Save analysis
            /// </summary>
            Analysis = 0x04,
            /// <summary>
            /// Save solve results
            /// </summary>
            Solve = 0x08,
            /// <summary>
            /// Save to database
            /// </summary>
            Database = Design + Configuration,
            /// <summary>
            /// Save everything
            /// </summary>
            All = Design+Configuration+Analysis+Solve
            }
		}
    }
