using System;
using System.Collections.Generic;
using System.Xml;
using BelneLia.Ethylene.Furnace;
using System.Drawing;
using BelneLia.Ethylene.Downstream.Properties;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Globalization;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Base class for every flowsheet unit. Units form a tree: each node has at most one Upstream
    /// and a fixed number of Downstream ports, set by SetNumberStreams. Simulation, equation
    /// building, name checks and iteration all recurse down this tree.
    /// </summary>
    public abstract class EquipmentNodeBase
    {
        #region Drawing Code

        /// <summary>
        /// Static and shared by every node of every flowsheet, keyed by the concrete node type, so
        /// each type builds its bitmap and shadow only once. Nodes of the same type therefore share
        /// the same Bitmap instances.
        /// </summary>
        private static Dictionary<Type, IconShadow> _classIconShadowCache = new Dictionary<Type, IconShadow>();

        /// <summary>
        /// cache of previously constructed equipment, icon and shadow pairs.
        /// </summary>
        protected static Dictionary<Type, IconShadow> ClassIconShadowCache
        {
            get
            {
                return _classIconShadowCache;
            }
        }

        /// <summary>
        /// use this to create static global icon and shadow (and of course only on demand)
        /// </summary>
        protected struct IconShadow
        {
            internal Bitmap Icon;
            internal Bitmap Shadow;
            /// <summary>
            /// Makes white pixels of the passed bitmap transparent in place, then derives the
            /// shadow from that modified bitmap. The order matters: a shadow built first would
            /// include the white background.
            /// </summary>
            internal IconShadow(Bitmap bitmap)
            {
                bitmap.MakeTransparent(Color.White);
                Icon = bitmap;
                Shadow = EquipmentNodeDrawingSupport.Shadow(bitmap);
            }
        }
        /// <summary>
        /// Icon of this equipment as a bitmap.
        /// </summary>
        public Image Icon
        {
            get { return _icon; }
            set
            {
                // if the icon is a bitmap, we want to make it transparent
                if (value is Bitmap)
                {
                    // The bitmap is stored before MakeTransparent, and the change is made in
                    // place, so the caller's bitmap object is changed as well.
                    _icon = value;
                    ((Bitmap)_icon).MakeTransparent(Color.White);
                }
                else
                {
                    _icon = value;
                }

                // Clears the cached shadow so Draw rebuilds it from the new icon the next time it
                // runs in Normal mode.
                _shadow = null;
            }
        }

        /// <summary>
        /// Set the icon and shadow for the node.  Shadows in some nodes need to be customised.
        /// </summary>
        /// <param name="iconShadow"></param>
        protected void InitIconShadow(IconShadow iconShadow)
        {
            _icon = iconShadow.Icon;
            _shadow = iconShadow.Shadow;
        }

        /// <summary>
        /// Allow derived classes to initialize the node's drawing icon and other
        /// drawing data
        /// </summary>
        protected virtual void DrawingInit()
        {
            IconShadow iconShadow;
            // Cache key is the runtime type, so a derived class that does not override DrawingInit
            // still gets its own entry, filled with the default EquipmentNode resource.
            if (!ClassIconShadowCache.TryGetValue(GetType(), out iconShadow))
            {
                iconShadow = new IconShadow(Resources.EquipmentNode);
                ClassIconShadowCache.Add(GetType(), iconShadow);
            }
            InitIconShadow(iconShadow);
        }

        /// <summary>
        /// Default sizing implementation asks for no space to be reserved and equal to the
        /// size of the icon.
        /// </summary>
        /// <param name="support"></param>
        /// <returns></returns>
        public virtual UnitSizeInfo Size(Graphics canvas, EquipmentNodeDrawingSupport support)
        {
            // The first value is the offset of the top edge from the vertical origin. Draw centres
            // the icon on origin.Y, so a 32 px tall icon gives -16.
            return new UnitSizeInfo(-_icon.Height / 2.0F, _icon.Width, _icon.Height);
        }

        /// <summary>
        /// This is the default equipment icon. Override this function in derived classes.
        /// </summary>
        /// <param name="canvas">the drawing surface</param>
        /// <param name="origin">location to draw icon at. It is assumed that the vertical origin
        /// is a horizontal line equidistant from the top and bottom</param>
        /// <param name="support"></param>
        public virtual void Draw(Graphics canvas, PointF origin, EquipmentNodeDrawingSupport support,
            EquipmentDrawDictionary drawnEquipment, StreamDrawDictionary drawnStreams)
        {
            if (canvas == null)
            {
                throw new ArgumentNullException("canvas");
            }
            if (support == null)
            {
                throw new ArgumentNullException("support");
            }

            if (DrawMode.Normal == support.DrawMode)
            {
                if (null == _shadow)
                {
                    // Only reached after the Icon setter has cleared the shadow. If that icon is
                    // not a Bitmap, the "as" cast passes null to Shadow.
                    _shadow = EquipmentNodeDrawingSupport.Shadow(_icon as Bitmap);
                }
                /* Drawing the shadow separately allows the icon and shadow to be drawn in layers.
                 */
                canvas.DrawImage(_shadow, origin.X + 2,
                origin.Y + (2 - _icon.Height / 2.0F),
                _shadow.Width, _shadow.Height);

            }
            // The DrawMode.Orion flag shows that we are printing to Orion so draw a black box instead of a colour icon
            if (DrawMode.Orion == support.DrawMode)
            {
                canvas.DrawRectangle(Pens.Black, new Rectangle
                    ((int)origin.X, (int)origin.Y - _icon.Height / 2, _icon.Width, _icon.Height));
            }
            else
            {

                // The icon is drawn after the shadow, so the shadow, offset by 2 px right and
                // down, stays underneath it.
                canvas.DrawImage(_icon, origin.X, origin.Y - _icon.Height / 2.0F, _icon.Width,
                    _icon.Height);
            }

            if (drawnEquipment != null)
            {
                // Records the icon rectangle, without the name label, so clicks can later be
                // mapped back to this node.
                drawnEquipment.Add(this, new RectangleF(origin.X,
                origin.Y - _icon.Height / 2.0F,
                _icon.Width, _icon.Height));
            }

            // Draw the node name around the bottom of the icon only if there is name text
            if (!string.IsNullOrEmpty(_name))
            {
                // calculate the text width
                int textFontSize = Math.Max(_icon.Width, 16); // minimum 16 pixels

                using (var format = new StringFormat())
                {
                    format.Alignment = StringAlignment.Center;
                    format.Trimming = StringTrimming.EllipsisCharacter;
                    // Text box is three times textFontSize wide, centred on the icon. For a 20 px
                    // icon, textFontSize = 20, so the box is 60 px wide and starts 20 px left of
                    // the icon's left edge. Icons narrower than 16 px still get a 48 px box.
                    canvas.DrawString(_name, support.TextFont, Brushes.Black,
                        new RectangleF(
                            origin.X + _icon.Width / 2.0F - 1.5F * textFontSize,
                            origin.Y + _icon.Height / 2.0F,
                            textFontSize * 3.0F, // 3.0x wide to allow for trimming adjustment
                            support.TextFont.Height * 2.0F), // 2x tall in case we want to add more
                        format);
                }
            }
        }

        /// <summary>
        /// All nodes must provide a 2 line descriptor of themselves: 
        ///     Line 1 = the name = must be unique per design
        ///     Line 2 = the description = informal supplementary "blurb"
        /// </summary>
        public virtual string UnitHint()
        {
            // Separates the two lines with a bare carriage return (no line feed).
            return string.Format("{0}\r{1}",
                Name, Description);
        }

        /// <summary>
        /// This is the hint for the feed stream of this node. If the feed stream is anonymous then that
        /// text is used. The hint text depends on the behaviour of the composition, which may match
        /// the behaviour of another stream. This methods displays the resulting behaviour and current
        /// flow rate.
        /// </summary>
        public virtual string FeedHint()
        {
            // An unnamed feed stream falls back to the node's own name.
            string feedName = string.IsNullOrEmpty(FeedStreamName) ? Name : FeedStreamName;
            return string.Format("{0}\r{1}",
               feedName, BelneLia.Ethylene.Common.Units.MassFlowrate.Display.ExternalPretty(CalculatedCurrentFeedFlowRate));
        }

        #endregion Drawing code

        #region data

        #region variables
        private Image _icon;
        private Image _shadow; // icon +  drop shadow
        private string _equationPrefix;
        private CompositionVariableCollection _equationVariables;
        private EquationItemCollection _equationItems;

        private EquipmentNodeBase _upstream;
        private int _numberStreams;
        private EquipmentNodeCollection _downstream;

        private string _name;
        private string _description;
        private object _tag;
        private string _defaultNamePrefix;
        private int _simulationCount;

        private DatumCollection _datums;

        private DoubleScalarDatum _calculatedFeedFlowRateDatum; // Calculated value.

        private MassFlowListDatum _calculatedFullMassCompositionDatum;
        private MassFlowCompositionDatum _calculatedMassCompositionDatum;

        private FlowsheetModel _flowsheetModel;
        private EquipmentFeedNode _equipmentFeedNode;
        private bool _simulated;

        #endregion variables;

        #region accessors
        public string EquationPrefix // per node
        {
            get { return _equationPrefix; }
            set { _equationPrefix = value; }
        }
        // Make and return a composition variable name for this equipment
        // note: Composition assumed to be single-phase so phase = ""
        public string EquationCompositionVariableName(int compositionIndex, string text)
        {
            // The index must be within CompositionDataCollection.Components. The component name is
            // upper-cased so that names which differ only in case give the same variable name.
            return Names.Combine(EquationPrefix, text, CompositionDataCollection.Components[compositionIndex].Component.ToUpperInvariant());
        }

        // Make and return a composition variable name for this equipment
        // note: Composition assumed to be single-phase so phase = ""
        public string EquationCompositionVariableName(int compositionIndex)
        {
            return Names.Combine(EquationPrefix, CompositionDataCollection.Components[compositionIndex].Component.ToUpperInvariant());
        }
        public CompositionVariableCollection EquationVariables
        {
            get { return _equationVariables; }
            set { _equationVariables = value; }
        }

        public EquationItemCollection EquationItems
        {
            get { return _equationItems; }
            set { _equationItems = value; }
        }

        internal virtual void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            throw new InvalidProgramException(string.Format(CultureInfo.CurrentCulture, Resources.UnitNoEquations, Name));
        }

        /// <summary>
        /// Configures cases for this node and this node's downstream.
        /// </summary>
        /// <param name="equations"></param>
        internal virtual void BuildBranchEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            // Depth-first, pre-order: this node's phase 1 equations are added before those of any
            // downstream node. All of phase 1 for the branch runs before phase 2 begins.
            BuildEquationsPhase1(equations);

            foreach (EquipmentNodeBase node in Downstream)
            {
                node.BuildBranchEquationsPhase1(equations);
            }
        }

        internal virtual void BuildEquationsPhase2(EquipmentNodeEquationSupport equations)
        {
        }

        internal virtual void BuildBranchEquationsPhase2(EquipmentNodeEquationSupport equations)
        {
            BuildEquationsPhase2(equations);

            foreach (EquipmentNodeBase node in Downstream)
            {
                node.BuildBranchEquationsPhase2(equations);
            }
        }

        /// <summary>
        /// Get values in the equations solver memory and move them into the composition values list.
        /// </summary>
        /// <param name="equations"></param>
        public virtual void GetSolvedValues(EquipmentNodeEquationSupport equations)
        {
            var fullMassComposition = CalculatedCurrentFullMassComposition;
            // BeginUpdate/EndUpdate bracket the writes, and the finally block makes sure EndUpdate
            // runs even if the solver read throws.
            fullMassComposition.BeginUpdate();
            try
            {
                // Every component slot is written. A component without an equation variable is set
                // to 0 rather than keeping a stale value from a previous solve.
                for (int compositionIndex = 0; compositionIndex < CompositionDataCollection.Components.Count;
                    ++compositionIndex)
                {
                    if ((EquationVariables != null) && (EquationVariables[compositionIndex] != null))
                    {
                        fullMassComposition[compositionIndex] = EquationVariables[compositionIndex].VariableValue(equations.Solver);
                    }
                    else
                    {
                        fullMassComposition[compositionIndex] = 0.0;
                    }
                }
            }
            finally
            {
                fullMassComposition.EndUpdate();
            }
        }
        #endregion accessors;

        internal void PreBuild()
        {
            PrepareForCalculations();
        }
        /// <summary>
        /// The prefix used when adding a default name
        /// </summary>
        public string DefaultNamePrefix
        {
            get { return _defaultNamePrefix; }
            protected set { _defaultNamePrefix = value; }
        }
        /// <summary>
        /// The FlowsheetModel that the node belongs to. If the node is new then null.
        /// </summary>
        public FlowsheetModel FlowsheetModel
        {
            get { return _flowsheetModel; }
        }
        #region accessors

        /// <summary>
        /// Counts the number of times the same node is simulated as part of a larger simulation.
        /// </summary>
        public int SimulationCount
        {
            get { return _simulationCount; }
            set { _simulationCount = value; }
        }

        /// <summary>
        /// Holds a string tag for nodes that is visible in the UI
        /// </summary>
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public int NumberStreams
        {
            get { return _numberStreams; }
        }

        public virtual void DeleteNode(bool deleteDownstream)
        {
            if (deleteDownstream)
            {
                // Only recurses. It does not unlink this node or clear _downstream; derived
                // classes or callers are expected to do that.
                foreach (var node in _downstream)
                {
                    node.DeleteNode(deleteDownstream);
                }
            }
        }

        /// <summary>
        /// The current list of mass flows for this node, based on the CurrentValeue
        /// of the datum
        /// </summary>
        public MassFlowCollection CalculatedCurrentFullMassComposition
        {
            get { return CalculatedFullMassCompositionDatum.CurrentValue; }
        }

        /// <summary>
        /// The mass flow compostion list at a particular index.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public MassFlowCollection GetCalculatedFullMassComposition(object key)
        {
            return CalculatedFullMassCompositionDatum.GetKeyValue(key);
        }

        /// <summary>
        /// </summary>
        /// <returns>the array of cracking nodes that follow this node, possibly empty, never null</returns>
        public EquipmentNodeCollection Downstream
        {
            get { return _downstream; }
        }
        /// <summary>
        /// Provides access to the upstream node.
        /// </summary>
        public EquipmentNodeBase Upstream
        {
            get { return _upstream; }
            set { _upstream = value; }
        }
        #endregion accessors

        /// <summary>
        /// Sets or gets the node name.
        /// </summary>
        /// <value>New name</value>
        /// <returns>The current name</returns>
        public virtual string Name
        {
            get { return _name; }
            set
            {
                // The comparison ignores case, so renaming "ab" to "AB" is a no-op. Names are
                // always stored upper-cased.
                if (string.Compare(value, _name, true, CultureInfo.InvariantCulture) != 0)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        // The name is cleared before GetValidNodeName runs, so a blank or null
                        // request is replaced by a generated default name rather than kept blank.
                        _name = string.Empty;
                        value = GetValidNodeName();
                    }
                    _name = value.ToUpperInvariant();
                    if (null != _datums)
                    {
                        _datums.Name = _name;
                    }
                    // Relies on _flowsheetModel being non-null. A node built with a null model
                    // throws here on the first real rename.
                    _flowsheetModel.IsDesignChanged = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets the node description.
        /// </summary>
        /// <value>New name</value>
        /// <returns>The current name</returns>
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                if (null != _datums)
                {
                    _datums.Description = _description;
                }
            }
        }

        /// <summary>
        /// Get and set the feed stream name.
        /// </summary>
        public string FeedStreamName
        {
            get
            {
                // EquipmentFeedStream creates a feed node whenever none exists, so this null
                // branch is reached only if a derived override returns null.
                if (EquipmentFeedStream == null)
                {
                    return null;
                }

                return EquipmentFeedStream.Name;
            }
            // Has no effect when there is no feed stream. ReadXml relies on this setter and passes
            // "" in place of a missing attribute.
            set
            {
                if (EquipmentFeedStream != null)
                {
                    EquipmentFeedStream.Name = value;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the upstream node inlet stream node.
        /// </summary>
        public virtual EquipmentFeedNode EquipmentFeedStream
        {
            get
            {
                if (_equipmentFeedNode == null)
                {
                    // Created lazily on first access, so any read of FeedStreamName or FeedHint
                    // allocates a feed node.
                    _equipmentFeedNode = new EquipmentFeedNode(_flowsheetModel, this);
                }

                return _equipmentFeedNode;
            }
            set
            {
                if (!ReferenceEquals(value, _equipmentFeedNode))
                {
                    // Assigning the same instance again is skipped, so the datums are not rebuilt.
                    // Assigning null detaches the feed, and the next get creates a fresh one.
                    _equipmentFeedNode = value;
                    if (_equipmentFeedNode != null)
                    {
                        // set up the downstream link.
                        _equipmentFeedNode.DownstreamNode = this;
                        _equipmentFeedNode.BuildDatumsCollection();
                    }
                }
            }
        }

        protected void SetNumberStreams(int numberStreams)
        {
            if (_numberStreams != numberStreams)
            {
                _numberStreams = numberStreams;

                // remove any excess downstream connections
                while (_downstream.Count > _numberStreams)
                {
                    _downstream.RemoveAt(_numberStreams);
                }

                while (_downstream.Count < _numberStreams)
                {
                    _downstream.Add(null);

                    // add a new todo node
                    var todoNode = new ToDoNode(FlowsheetModel);
                    Attach(_downstream.Count - 1, todoNode);

                    todoNode.EnsureValidNames();
                }

                // clear dependent output from last run
                FlowsheetModel.ClearEquations();
            }
        }

        /// <summary>
        /// Constructor for the class.
        /// </summary>
        protected EquipmentNodeBase(FlowsheetModel flowsheetModel)
        {
            _flowsheetModel = flowsheetModel;
            // DrawingInit and BuildDatumsCollection are virtual or abstract and are called from
            // this constructor. Overrides therefore run before the derived class's own fields and
            // constructor body are set.
            DrawingInit(); // reinit icon/shadow (light-weight)
            // Must exist before BuildDatumsCollection or SetNumberStreams can use the downstream
            // list.
            _downstream = new EquipmentNodeCollection();
            BuildDatumsCollection();
        }

        /// <summary>
        /// Create a datum collection for all the datums on this node
        /// </summary>
        private void BuildDatumsCollection()
        {
            // common and dependent behaviours
            InitDatumCollection();
            AddDatumsToCollection();
        }
        #region InitDatumCollection
        /* The InitDatumCollection method should construct the _datums collection for the node,
           implementing a datum specification for derived nodes. The derived AddDatumsToCollection 
           method may extend the collection 
         */

        /// <summary>
        /// Derived classes should overide this method and create a new data collection containing the
        /// supported datums by calling Datums = DatumCollection.Create(properties).
        /// </summary>
        protected abstract void InitDatumCollection();

        /// <summary>
        /// All nodes should add at least one datum to the collection, for representing
        /// the derived vapour draw stream.
        /// </summary>
        protected virtual void AddDatumsToCollection()
        {
            // there is more than one way the collection can get created
            if (_datums == null)
            {
                // Protects against an override that calls this without InitDatumCollection having
                // run first. The null checks below keep the datums from being created twice.
                InitDatumCollection();
            }

            // ######################
            // dependent behaviour
            // ######################

            // all nodes should have a datum to appear in a list
            if (_calculatedFeedFlowRateDatum == null)
            {
                // reference the Calculated_Feed_FlowRate datum from the node (local reference)
                _calculatedFeedFlowRateDatum = DoubleScalarDatum.Create(
                    _flowsheetModel.DataModel, "equipmentNode.massFlowRate", DatumBehaviour.Intermediate, this, false, true);
                // The flow-rate datum stores no value of its own; it is computed on request
                // through GetDatumValue.
                _calculatedFeedFlowRateDatum.OnGetDatumValueCallback = GetDatumValue;
            }

            if (_calculatedFullMassCompositionDatum == null)
            {
                // The flow composition contains the entire composition. This could be the lumped elements from
                // the downstream ethylene plant or a subset of those lumps.
                _calculatedFullMassCompositionDatum = MassFlowListDatum.Create(
                    _flowsheetModel.DataModel, "equipmentNode.massFlowComposition", DatumBehaviour.Intermediate,
                    this, false, true, false, null);
            }

            if (_calculatedMassCompositionDatum == null)
            {
                // This is a composition datum. It is visible in the UI, its data is flowed through to dependent nodes
                // downstream. It has both full and lumped matching lists. Anyone interested in editing this node
                // can manipulate the full list or the lumped list (depending on downstream node). If the lumped 
                // list is chosen then the EquipmentFeedBase.OnCalculatedLumpedMassCompositionRequired override 
                // is responsible for providing a list of lumped values that match the downstream node. 
                // The composition datum here owns it's own copy of all matching lists.
                // full list binds to source object
                _calculatedMassCompositionDatum = new MassFlowCompositionDatum(
                    "equipmentNode.massFlowComposition", Resources.MassFlowComposition, Resources.MassFlowComposition,
                    DatumBehaviour.Intermediate, this, BelneLia.Ethylene.Common.Units.MassFlowrate, false, true);
                // From here on the full composition is reached through this datum. The
                // CalculatedFullMassCompositionDatum getter reads it back from here, not from the
                // field.
                _calculatedMassCompositionDatum.FullCompositionDatum = _calculatedFullMassCompositionDatum;
            }

            _datums.AddDatum(_calculatedFeedFlowRateDatum);
            _datums.AddDatum(_calculatedMassCompositionDatum);
        }

        #endregion
        #region Parameter Support
        /// <summary>
        /// Implement IParameterSupport.
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public virtual object GetParameterValue(string parameterName, object instance)
        {
            Datum datum = _datums.FindParameterDatumByName(parameterName, false);

            if (datum == null)
            {
                throw new ArgumentException(string.Format(
                    CultureInfo.CurrentCulture, Resources.ParameterNotRecognisedInUnit, parameterName, _name));
            }

            return ParameterDatumSupport.GetDatumValue(datum, instance);
        }

        /// <summary>
        /// The node provides values to the datum. 
        /// </summary>
        /// <param name="datum"></param>
        /// <returns></returns>
        protected virtual object GetDatumValue(Datum datum, object key, object value, bool createNew)
        {
            // No data? Bail out now.
            if (datum == null)
            {
                return null;
            }

            // Compute the Calculated_Feed_FlowRate by summing the rows in CalculatedFullMassComposition
            // which contains either the full or lumped matching list.
            if (ReferenceEquals(datum, _calculatedFeedFlowRateDatum))
            {
                // Total flow is the sum of the composition rows for the given key. Totals within
                // 1e-8 of zero are snapped to exactly 0, so rounding residue does not trip the
                // negative-flow check in PostCheck.
                double flowRate = EquipmentNodeDataSupport.SumStreamMassFlows(
                    CalculatedFullMassCompositionDatum.GetKeyList(key));

                // nearest zero test
                if (!IsSignificantly.Different(flowRate, 0.0, 0.0, 1e-08))
                {
                    flowRate = 0.0;
                }

                return flowRate;
            }

            // Any datum routed here that this class does not compute is rejected. Overrides should
            // handle their own datums and pass the rest to this base method.
            throw new ArgumentException(
                string.Format(CultureInfo.CurrentCulture, Resources.ParameterNotRecognisedInUnit, datum.Name, _name));
        }
        #endregion Parameter Support

        /// <summary>
        /// All datums supported by this node
        /// </summary>
        /// <example>
        /// Part of the IDatumCollectionSupport interface is implemented. Since each node has a 
        /// different number of allocated datums that are constant over the life of the node, the 
        /// management of datums is left to derived classes. 
        /// 
        /// By setting the datum collection to null there would be zero datums - nothing would be persisted or 
        /// available to the UI. This equates to being an infrastructure base class for the UI tree/external source
        /// management. If there were no EquipmentNodes so basing you might have a UI tree with a relationship
        /// management capability and not dataum support at all!
        /// 
        /// AddDatumsToCollection is the other function derived classes need to deal with during construction.
        /// The base class sorts out all the datums that don't need knowledge of values, forcing this derived
        /// feed node class to sort the rest out, here floating down a composition datum to extend downstream.
        /// If knowledge about incoming values was needed (for performing unit sanity checks such as min/max)
        /// then the node may override a Process callback and intercept the values.
        /// </example>
        public DatumCollection Datums
        {
            get { return _datums; }
            protected set { _datums = value; }
        }

        /// <summary>
        /// The currently calculated mass flow for this node.
        /// </summary>
        public double CalculatedCurrentFeedFlowRate
        {
            // Setting the rate scales every component by value / originalValue, keeping the
            // composition proportions. For example, rates 2 and 8 (total 10) set to 20 become 4
            // and 16. If the original total is 0, each component gets an equal share; below 0 the
            // divisor is the component count instead.
            get { return _calculatedFeedFlowRateDatum.CurrentValue; }
            set
            {
                var originalValue = _calculatedFeedFlowRateDatum.CurrentValue;
                if (value != originalValue)                                                              
                {
                    MassFlowCollection flowsheetComposition = CalculatedCurrentFullMassComposition;
                    flowsheetComposition.BeginUpdate();
                    try
                    {
                        for (int i = 0; i < flowsheetComposition.Count; i++)
                        {
                            // flow share
                            flowsheetComposition[i] = originalValue == 0.0 ? value / flowsheetComposition.Count :
                            flowsheetComposition[i] *
                            (value / (originalValue > 0.0 ? originalValue : flowsheetComposition.Count));
                        }
                    }
                    finally
                    {
                        flowsheetComposition.EndUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Gets/Sets the datum that holds the current flow rate.
        /// </summary>
        public DoubleScalarDatum CalculatedFeedFlowRateDatum
        {
            get { return _calculatedFeedFlowRateDatum; }
            protected set { _calculatedFeedFlowRateDatum = value; }
        }

        /// <summary>
        /// Gets the datum that holds the current flow composition.
        /// </summary>
        public MassFlowListDatum CalculatedFullMassCompositionDatum
        {
            get { return _calculatedMassCompositionDatum.FullCompositionDatum; }
        }

        /// <summary>
        /// Gets the datum that holds the current lumped flow composition.
        /// </summary>
        public MassFlowListDatum CalculatedLumpedMassCompositionDatum
        {
            get { return _calculatedMassCompositionDatum.LumpedCompositionDatum; }
        }

        public CompositionListDatum CalculatedLumpedMolecularWeightDatum
        {
            get { return _calculatedMassCompositionDatum.LumpedMolWeightDatum; }
        }

        /// <summary>
        /// The composition datum is the top level datum that all nodes grow datums off.
        /// </summary>
        public MassFlowCompositionDatum CalculatedMassCompositionDatum
        {
            get { return _calculatedMassCompositionDatum; }
            protected set { _calculatedMassCompositionDatum = value; }
        }

        /// <summary>
        /// Test for an unnecessary node, one that has no branching branching possiblities
        /// </summary>
        /// <remarks>
        /// ToDo node is, ethane is not
        /// </remarks>
        public virtual bool IsReplaceableEndNode()
        {
            // Checks only the first _numberStreams ports. A node with no ports returns true and
            // counts as replaceable.
            for (int i = 0; i < _numberStreams; i++)
            {
                if (!(_downstream[i] is ToDoNode))
                {
                    return false;
                }
            }

            return true;
        }

        public virtual EquipmentNodeEditBehaviour EditBehaviour()
        {
            EquipmentNodeEditBehaviour behaviour = EquipmentNodeEditBehaviour.CanDelete | EquipmentNodeEditBehaviour.CanReplace
                | EquipmentNodeEditBehaviour.CanInsertUpstream;
            return behaviour;
        }

        /// <summary>
        /// Attach a node to a downstream port
        /// </summary>
        /// <remarks>
        /// All equipment nodes are initially constructed with an empty downstream node array. If a node
        /// has downstream equipment one of these "zero" nodes should be logically attached to the enclosing
        /// node, at position 0.
        /// </remarks>
        /// <param name="node"></param>
        public EquipmentNodeBase Attach(int streamNumber, EquipmentNodeBase node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Upstream is set before the port is written. The indexer throws for a port that is
            // out of range, which leaves node.Upstream already pointing at this node.
            node.Upstream = this;

            // add the node & test for invalid port index
            Downstream[streamNumber] = node;

            FlowsheetModel.IsDirty = FlowsheetModel.IsDesignChanged = true;
            return node;
        }
        public virtual string GetValidNodeName()
        {
            // The current name is kept only if it is non-empty and not a duplicate. Otherwise the
            // prefix is tried with suffixes 1–9, then A–Z.
            if (!string.IsNullOrEmpty(Name) && !EquipmentNodeDataSupport.IsDuplicateName(this))
            {
                return Name;
            }

            // find a unique internal node name
            // can't use names currently in use anywhere downstream (inc feed nodes) 
            string uniqueName = null;

            // all names are in use upstream (inc feed nodes) so no need to check those.
            EquipmentNodeCollection list = EquipmentNodeDataSupport.BuildNodeList(typeof(EquipmentNodeBase), this, false);

            const string uniqueNameLetters = "123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            for (int i = 0; i < uniqueNameLetters.Length; i++)
            {
                char num = uniqueNameLetters[i];
                bool found = false;
                uniqueName = DefaultNamePrefix + num;

                foreach (EquipmentNodeBase otherNode in list)
                {
                    if (!ReferenceEquals(otherNode, this))
                    {
                        if (otherNode.FeedStreamName == uniqueName || otherNode.Name == uniqueName)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                // node and feed name OK. Now check to see that the name is not held by global data
                if (!found && !FlowsheetModel.ExternalNamesInUse.Contains(uniqueName))
                {
                    break;
                }
            }

            // If all 35 candidates are taken, the last one (prefix + "Z") is returned even though
            // it is in use; PreCheck will report the duplicate.
            return uniqueName;
        }

        /// <summary>
        /// For nodes changing their editing state, this method must be called to force the change of name because
        /// the OnNameChanging event can't be generated in the data model while it is in process creating a new
        /// (As Yet Unknown) Node. (Nobody knows the name yet because it hasn't been edited yet!!!)
        /// </summary>
        public void EnsureValidNames()
        {
            // take action if either node or feed name is not valid
            Name = GetValidNodeName();

            if (null != EquipmentFeedStream)
            {
                EquipmentFeedStream.EnsureValidNames();
            }

            // dig down through the node outlets to ensure all names are up to date
            if (!(this is InternalStreamNode))
            {
                foreach (EquipmentNodeBase node in Downstream)
                {
                    node.EnsureValidNames();
                }
            }
        }

        // is this node connected upstream and if so what stream does it represent
        public int MyStreamNumber
        {
            get
            {
                if (_upstream == null)
                {
                    return -1;
                }
                // Returns -1 when the node is unattached, or when its upstream does not list it.
                return _upstream.Downstream.IndexOf(this);
            }
        }

        /// <summary>
        /// This method should prodce a control that allows the user to edit the node.
        /// </summary>
        /// <returns></returns>
        public virtual Control CreateControl(EditModes editMode)
        {
            return null;
        }

        #endregion

        #region Error Checking, Recursion

        /// <summary>
        /// Returns a message type that is appropriate for the two passed in
        /// </summary>
        /// <param name="error1"></param>
        /// <param name="error2"></param>
        /// <returns></returns>
        public static MessageType CombineErrors(MessageType error1, MessageType error2)
        {
            // Relies on MessageType values being ordered by severity, so the larger value wins.
            return (error1 > error2 ? error1 : error2);
        }

        /// <summary>
        /// Errors that can't be handled by the solver
        /// </summary>
        /// <param name="node"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        internal static MessageType PreCheck(EquipmentNodeBase node, EquipmentNodeErrorDelegate error)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            return node.PreCheck(error);
        }

        protected virtual bool NameCanBeBlank
        {
            get { return false; }
        }

        internal virtual MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            // Errors are reported through the delegate and also folded into the returned level. A
            // blank name skips the remaining name checks.
            MessageType errorLevel = 0;

            if (string.IsNullOrEmpty(Name))
            {
                if (!NameCanBeBlank)
                {
                    errorLevel = CombineErrors(errorLevel, MessageType.Error);
                    error(MessageType.Error, Resources.BlankName, this);
                }
            }
            else
            {
                if (!_flowsheetModel.PlantSettings.ValidNamePattern.IsMatch(Name))
                {
                    errorLevel = CombineErrors(errorLevel, MessageType.Error);
                    error(MessageType.Error, Resources.InvalidNameFormat, this);
                }

                if (EquipmentNodeDataSupport.IsDuplicateName(this, error))
                {
                    errorLevel = CombineErrors(errorLevel, MessageType.Error);
                    error(MessageType.Error, Resources.DuplicateNodeName, this);
                }

                if (FlowsheetModel.ExternalNamesInUse.InUse(Name))
                {
                    errorLevel = CombineErrors(errorLevel, MessageType.Error);
                    error(MessageType.Error, Resources.NameReserved, this);
                }

                if (null != EquipmentFeedStream)
                {
                    if (!string.IsNullOrEmpty(EquipmentFeedStream.Name) ||
                      !(this is StreamNodeBase || this is RecycleNode || this is ToDoNode))
                    {
                        if (!_flowsheetModel.PlantSettings.ValidNamePattern.IsMatch(EquipmentFeedStream.Name))
                        {
                            errorLevel = CombineErrors(errorLevel, MessageType.Error);
                            error(MessageType.Error, Resources.InvalidNameFormat, EquipmentFeedStream);
                        }

                        if (EquipmentNodeDataSupport.IsDuplicateName(EquipmentFeedStream, error))
                        {
                            errorLevel = CombineErrors(errorLevel, MessageType.Error);
                            error(MessageType.Error, Resources.DuplicateStreamName, EquipmentFeedStream);
                        }

                        if (FlowsheetModel.ExternalNamesInUse.InUse(EquipmentFeedStream.Name))
                        {
                            errorLevel = CombineErrors(errorLevel, MessageType.Error);
                            error(MessageType.Error, Resources.NameReserved, EquipmentFeedStream);
                        }
                    }
                }
            }

            return errorLevel;
        }

        /// <summary>
        /// Errors that can be handled by presenting the user with messages
        /// Warnings are not necessarily errors, and not necessarily errors that can't be recovered
        /// from.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        internal static MessageType PostCheck(EquipmentNodeBase node, EquipmentNodeErrorDelegate error)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            return node.PostCheck(error);
        }

        internal virtual MessageType PostCheck(EquipmentNodeErrorDelegate error)
        {
            // Only a negative total counts as an error. A zero flow passes because GetDatumValue
            // snaps tiny values to 0.
            if (CalculatedCurrentFeedFlowRate < 0.0)
            {
                error(MessageType.Error, Resources.NegativeFlowRate, this);
                return MessageType.Error;
            }
            return 0;
        }

        internal virtual BelneLia.Ethylene.Furnace.MessageType CalculateDerivedFromMassFlows(EquipmentNodeErrorDelegate error)
        {
            return 0;
        }

        /// <summary>
        /// Provide a facility to do error handling and preparation for calculations.
        /// </summary>
        protected virtual void PrepareForCalculations() { }

        /// <summary>
        /// Do the calculations for this node only.
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        internal abstract MessageType Simulate(EquipmentNodeErrorDelegate error);

        /// <summary>
        /// Do the calculations for this node. Only called if there are no input errors.
        /// </summary>
        /// <remarks>
        /// Initialises calculations for this node and all subnodes.
        /// </remarks>
        /// <param name="simulationCount"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        internal virtual MessageType SimulateBranch(int simulationCount, EquipmentNodeErrorDelegate error)
        {
            // simulate here
            MessageType errorLevel = Simulate(error);

            // Keeps the highest pass count seen and passes it on to downstream nodes.
            if (simulationCount > _simulationCount) { _simulationCount = simulationCount; }
            _simulated = false;
            // subnodes to simulate
            foreach (EquipmentNodeBase node in _downstream)
            {
                // _simulated is false for the whole loop and set true only afterwards, so every
                // downstream branch is simulated.
                if (!_simulated)
                    errorLevel = CombineErrors(errorLevel, node.SimulateBranch(_simulationCount, error));
            }
            _simulated = true;
            return errorLevel;
        }

        #endregion Error Checking, Recursion

        #region Xml
        internal virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("name", _name);
            writer.WriteAttributeString("description", _description);
            writer.WriteAttributeString("feedStreamName", FeedStreamName);
            _datums.WriteXml(writer);
        }

        internal virtual void ReadXml(XPathNavigator reader)
        {
            // Name goes through the setter, so an empty attribute produces a generated name, and
            // the design is marked changed while loading.
            Name = reader.GetAttribute("name", "");
            _description = reader.GetAttribute("description", "");
            // The feed name is applied before the datums are read.
            FeedStreamName = reader.GetAttribute("feedStreamName", "") ?? "";
            _datums.ReadXml(reader);
        }

        internal virtual void ReadXmlComplete()
        {
            // Runs after the whole flowsheet has loaded, when every node is present to check for
            // duplicate names.
            EnsureValidNames();
        }
        #endregion

        #region Strictly Debug
        public override string ToString()
        {
            return _name ?? string.Empty;
        }
        #endregion

        #region Iterate over nodes

        /// <summary>
        /// Calls action on each node in the graph starting from a point in the graph.
        /// </summary>
        /// <param name="action"></param>
        public void ForEach(Action<EquipmentNodeBase> action)
        {
            // Pre-order walk: the action sees a node before the nodes downstream of it.
            action(this);
            foreach (var node in Downstream)
            {
                node.ForEach(action);
            }
        }

        #endregion
    }
}
