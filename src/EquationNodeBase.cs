/*
 * Collects a furnace bank's solver results, reviews plant operating limits, and wraps a database
 * furnace bank so that sub-flowsheet nodes can be built from it. SolverConfiguration registers
 * output datums on its parent node. After a solve, it copies the solved penalty values out of the
 * equation support and rebuilds the model's LastSolveData as an indented tree of objective and
 * penalty terms. PlantLimitReviewControl runs its checks in its constructor and fills both its
 * list view and an XML document. FurnaceWrapper creates the feed and furnace nodes from the
 * database bank, serialises them, and caches lineup, regression and correlation lookups;
 * ClearLineupCache or a change of CombineHighWeightComponents invalidates these caches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths.Nlp;

namespace BelneLia.Ethylene.Downstream
{
    #region SolverConfiguration

    /// <summary>
    /// Defines the solver data outputs
    /// </summary>
    public class SolverConfiguration
    {
        /// <summary>
        /// Parent node whose FlowsheetModel supplies the data model for creating the datums, the
        /// cost scaling and solver settings, and the LastSolveData list that GetSolvedValues
        /// rebuilds.
        /// </summary>
        private readonly FurnaceBankNode _parent;

        private readonly DoubleScalarDatum _objectiveValue;
        private readonly DoubleScalarDatum _errorSum;

        private readonly DoubleScalarDatum _constraintPenalty;
        private readonly DoubleScalarDatum _loadBalanceControlPenalty;
        private readonly DoubleScalarDatum _loadBalanceSteamPenalty;
        private readonly DoubleScalarDatum _loadBalanceFlowPenalty;
        private readonly DoubleScalarDatum _operationPenalty;
        private readonly DoubleScalarDatum _recyclePenalty;
        private readonly DoubleScalarDatum _regressionError;
        private readonly DoubleScalarDatum _reactionError;
        private readonly DoubleScalarDatum _defibrillationError;

        /// <summary>
        /// Collection named "solverOutputs" holding all eleven output datums, so WriteXml and
        /// ReadXml handle them together.
        /// </summary>
        private readonly DatumCollection _datums;

        public DoubleScalarDatum ObjectiveValue
        {
            get { return _objectiveValue; }
        }

        public DoubleScalarDatum ErrorSum
        {
            get { return _errorSum; }
        }

        public DoubleScalarDatum ConstraintPenalty
        {
            get { return _constraintPenalty; }
        }

        public DoubleScalarDatum LoadBalanceControlPenalty
        {
            get { return _loadBalanceControlPenalty; }
        }

        public DoubleScalarDatum LoadBalanceSteamPenalty
        {
            get { return _loadBalanceSteamPenalty; }
        }

        public DoubleScalarDatum LoadBalanceFlowPenalty
        {
            get { return _loadBalanceFlowPenalty; }
        }

        public DoubleScalarDatum OperationPenalty
        {
            get { return _operationPenalty; }
        }

        public DoubleScalarDatum RecyclePenalty
        {
            get { return _recyclePenalty; }
        }

        public DoubleScalarDatum RegressionError
        {
            get { return _regressionError; }
        }

        public DoubleScalarDatum ReactionError
        {
            get { return _reactionError; }
        }

        public DoubleScalarDatum DefibrillationError
        {
            get { return _defibrillationError; }
        }

        public DatumCollection Datums
        {
            get { return _datums; }
        }


        /// <summary>
        /// Throws ArgumentNullException before anything is created when parent is null. Each field
        /// is assigned inside the same expression that adds it to _datums, as an Output datum owned
        /// by the parent.
        /// </summary>
        public SolverConfiguration(FurnaceBankNode parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            _parent = parent;

            _datums = DatumCollection.Create(parent, "solverOutputs");

            _datums.AddDatum(_objectiveValue = DoubleScalarDatum.Create(parent.FlowsheetModel.DataModel, "solverOutputs.objectiveValue", DatumBehaviour.Output, parent, false, true));
            _datums.AddDatum(_errorSum = DoubleScalarDatum.Create(parent.FlowsheetModel.DataModel, "solverOutputs.errorSum", DatumBehaviour.Output, parent, false, true));

            _datums.AddDatum(_constraintPenalty = DoubleScalarDatum.Create(parent.FlowsheetModel.DataModel, "solverOutputs.constraintPenalty", DatumBehaviour.Output, parent, false, true));
            _datums.AddDatum(_loadBalanceControlPenalty = DoubleScalarDatum.Create(parent.FlowsheetModel.DataModel, "solverOutputs.loadBalanceControlPenalty", DatumBehaviour.Output, parent, false, true));
            _datums.AddDatum(_loadBalanceSteamPenalty = DoubleScalarDatum.Create(parent.FlowsheetModel.DataModel, "solverOutputs.loadBalanceSteamHCPenalty", DatumBehaviour.Output, parent, false, true));
            _datums.AddDatum(_loadBalanceFlowPenalty = DoubleScalarDatum.Create(parent.FlowsheetModel.DataModel, "solverOutputs.loadBalanceFlowPenalty", DatumBehaviour.Output, parent, false, true));
            _datums.AddDatum(_operationPenalty = DoubleScalarDatum.Create(parent.FlowsheetModel.DataModel, "solverOutputs.operationPenalty", DatumBehaviour.Output, parent, false, true));
            _datums.AddDatum(_recyclePenalty = DoubleScalarDatum.Create(parent.FlowsheetModel.DataModel, "solverOutputs.recyclePenalty", DatumBehaviour.Output, parent, false, true));
            _datums.AddDatum(_regressionError = DoubleScalarDatum.Create(parent.FlowsheetModel.DataModel, "solverOutputs.regressionError", DatumBehaviour.Output, parent, false, true));
            _datums.AddDatum(_reactionError = DoubleScalarDatum.Create(parent.FlowsheetModel.DataModel, "solverOutputs.reactionError", DatumBehaviour.Output, parent, false, true));
            _datums.AddDatum(_defibrillationError = DoubleScalarDatum.Create(parent.FlowsheetModel.DataModel, "solverOutputs.defibrillationError", DatumBehaviour.Output, parent, false, true));
        }

        public void WriteXml(XmlWriter writer)
        {
            // Serialisation is delegated to the datum collection; ReadXml below is its
            // counterpart.
            _datums.WriteXml(writer, true, true);
        }

        public void ReadXml(XPathNavigator reader)
        {
            // A null navigator leaves every datum at its current value instead of being passed on.
            if (reader != null)
            {
                _datums.ReadXml(reader);
            }
        }

        /// <summary>
        /// Returns the solved values from the EquipmentNodeEquationSupport to the solved configuration
        /// </summary>
        internal void GetSolvedValues(EquipmentNodeEquationSupport equations)
        {
            // A null equations object returns before anything is copied, so neither the datums nor
            // LastSolveData are touched.
            if (equations == null)
            {
                return;
            }

            // The steam-to-hydrocarbon penalty goes into _loadBalanceSteamPenalty, and the
            // regression and reaction penalties go into the datums named as errors.
            _objectiveValue.CurrentValue = equations.ObjectiveVariableValue;

            _constraintPenalty.CurrentValue = equations.ConstraintPenaltyVariableValue;
            _loadBalanceControlPenalty.CurrentValue = equations.LoadBalanceControlPenaltyVariableValue;
            _loadBalanceFlowPenalty.CurrentValue = equations.LoadBalanceFlowPenaltyVariableValue;
            _loadBalanceSteamPenalty.CurrentValue = equations.LoadBalanceSteamHydrocarbonPenaltyVariableValue;
            _operationPenalty.CurrentValue = equations.OperationalPenaltyVariableValue;
            _recyclePenalty.CurrentValue = equations.RecyclePenaltyVariableValue;
            _regressionError.CurrentValue = equations.RegressionPenaltyVariableValue;
            _reactionError.CurrentValue = equations.ReactionPenaltyVariableValue;
            _errorSum.CurrentValue = equations.PenaltyErrorSumVariableValue;
            _defibrillationError.CurrentValue = equations.PenaltyDefibrillationSumVariableValue;

            // Build the last solve data
            double norm = _parent.FlowsheetModel.CostScaling;
            // norm divides the value bonus for the nett value, product value and feed cost lines,
            // and the constraint penalty weight; the other penalty weights are used without it.
            SolverLPSettings settings = _parent.FlowsheetModel.PlantSettings.SolverLPSettings;


            // The list is cleared first, so each call replaces the previous listing rather than
            // appending to it.
            _parent.FlowsheetModel.LastSolveData.Clear();

            // Indentation marks nesting depth: the objective sits at the root, nett value and
            // penalties sit at "..", product value and feed cost sit at "....", and AddChain adds
            // a further ".." for each variable it finds in a penalty's equation. Feed cost carries
            // the negation of the product value scale.
            AddVariable(equations, "", "OBJECTIVE", 1.0);
            AddVariable(equations, "..", Names.NettValue, settings.ValueBonus / norm);
            AddChain(equations, "....", Names.ProductValue, settings.ValueBonus / norm);
            AddChain(equations, "....", Names.FeedCost, -settings.ValueBonus / norm);

            AddChain(equations, "..", Names.PenaltyConstaint, -settings.PenaltyConstraintValue / norm);
            AddChain(equations, "..", Names.PenaltyDefibrillation, -settings.PenaltyDefibrillationValue);
            AddChain(equations, "..", Names.PenaltyLoadBalanceControl, -settings.LoadBalanceControlPenalty);
            AddChain(equations, "..", Names.PenaltyLoadBalanceFlow, -settings.LoadBalanceFlowPenalty);
            AddChain(equations, "..", Names.PenaltyLoadBalanceSteamHydrocarbonRatio, -settings.LoadBalanceSteamHydrocarbonPenalty);
            AddChain(equations, "..", Names.PenaltyOperational, -settings.PenaltyOperationValue);
            AddChain(equations, "..", Names.PenaltyReaction, 0);
            AddChain(equations, "..", Names.PenaltyRecycle, -settings.PenaltyRecycleValue);
            // The regression penalty gets a scale of zero unless UseRegressionLimitPenalty is set,
            // in which case it carries the negated PenaltyRegressionValue.
            AddChain(equations, "..", Names.PenaltyRegression, settings.UseRegressionLimitPenalty ? -settings.PenaltyRegressionValue : 0);
            AddChain(equations, "..", Names.PenaltySplit, -settings.PenaltySplitValue);
        }

        /// <summary>
        /// Adds a variable to the solve data list
        /// </summary>
        private void AddVariable(EquipmentNodeEquationSupport equations, string indent , string name, double scale)
        {
            NlpVariable variable;
            // Names missing from the equation set are skipped silently, so a penalty that was not
            // built for this solve produces no line.
            if (equations.Equations.Variables.TryGetValue(name, out variable))
            {
                LastSolveLine line = new LastSolveLine();
                // The value is read from the solver; the prompt is the indent followed by the
                // variable's own name, not the lookup key.
                line.Value = variable.VariableValue(equations.Solver);
                object tag = variable.Tag;

                line.Prompt = indent + variable.Name;
                line.Scale = scale;
                _parent.FlowsheetModel.LastSolveData.Add(line);
            }
        }

        /// <summary>
        /// Adds a variable to the solver data, and then determines if the penalty is based on a constant term and another variable, if so adds those too
        /// </summary>
        private void AddChain(EquipmentNodeEquationSupport equations, string indent, string name, double scale)
        {
            // The chained variable itself is listed first, at the caller's indent and scale,
            // whether or not an equation of the same name exists.
            AddVariable(equations, indent, name, scale);

            NlpEquation eq;
            // An equation sharing the variable's name is searched term by term; each term can add
            // at most one variable, one level deeper.
            if (equations.Equations.Equations.TryGetValue(name, out eq))
            {
                foreach (NlpEquationTerm term in eq.Terms)
                {
                    // newScale starts as the chain scale times the term coefficient and is
                    // multiplied by each fixed variable's value. Example: scale -2, coefficient
                    // 0.5 and term variables [the chained variable, K fixed at 4, X free] give -2
                    // × 0.5 × 4 = -4, so X is listed at -4.
                    double newScale = scale * term.Coefficient;
                    string varName = null;
                    for (int j = 0; j < term.Count; j++)
                    {
                        NlpVariable variable = term[j];
                        // The chained variable appearing in its own equation is skipped, so it is
                        // not listed as its own child.
                        if (variable.Name == name)
                            continue;
                        // A variable whose minimum equals its maximum is treated as a constant and
                        // folded into the scale instead of being listed.
                        if (variable.Minimum == variable.Maximum)
                        {
                            newScale *= variable.Minimum;
                            continue;
                        }
                        // A second free variable means the term cannot be shown as one scaled
                        // variable, so varName is cleared and the scan stops; the term adds
                        // nothing.
                        if (varName != null)
                        {
                            varName = null;
                            break;
                        }
                        varName = variable.Name;
                    }
                    // A term with no free variable left also adds nothing.
                    if (!String.IsNullOrEmpty(varName))
                    {
                        AddVariable(equations, indent + "..", varName, newScale);
                    }
                }
            }
        }
    }

    #endregion

    #region PlantLimitReviewControl
    /// <summary>
    /// Custom limit review of the plant which overrides the default
    /// </summary>
    public class PlantLimitReviewControl : LimitReviewControl
    {
        /// <summary>
        /// Model whose root sub-flowsheet and equipment are checked; it is set once, in the
        /// constructor.
        /// </summary>
        private readonly FlowsheetModel _model;
        private System.ComponentModel.IContainer components;
        
        /// <summary>
        /// InitializeComponent runs before the null check, so the designer layout is applied even
        /// when the constructor then throws. LimitCheck runs here, so the control shows the model
        /// as it was at construction.
        /// </summary>
        public PlantLimitReviewControl(FlowsheetModel model)
        {
            InitializeComponent();

            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            _model = model;

            XmlRootElementName = "plantLimits";
            XmlRootAttributeName = "plant";
            XmlRootAttributeValue = _model.Name;

            // The document gets a PlantCheck root with one Plant element; every Feed, Furnace and
            // Constraint element is added under Plant.
            XmlElement root = Document.CreateElement("PlantCheck");
            Document.AppendChild(root);

            XmlElement plant = AddElement(root, "Plant");

            LimitCheck(plant);
        }

        /// <summary>
        /// Checks the limits
        /// </summary>
        private void LimitCheck(XmlElement root)
        {
            // BeginUpdate suspends list redraw while rows are added, and EndUpdate in the finally
            // block restores it even if a check throws. Columns are resized only after a normal
            // finish.
            ListView.BeginUpdate();
            try
            {
                // Feed and furnace checks need a valid sub-flowsheet; the constraint checks below
                // run regardless.
                if (_model.Root.IsValidSubFlowsheet)
                {
                    foreach (FeedNodeBase feed in _model.Root.FeedNodes)
                    {
                        // Only feed nodes that are FeedStreamNode instances are checked, against
                        // their minimum and maximum flow datums.
                        FeedStreamNode feedStream = feed as FeedStreamNode;
                        if (feedStream != null )
                        {
                            XmlElement elFeed = AddElement(root, "Feed");
                            AddElementValue(elFeed, "StreamName", feedStream.Name);
                            CheckLimit(feedStream.CalculatedCurrentFeedFlowRate, feedStream.MinimumFlow.CurrentValue, feedStream.MaximumFlow.CurrentValue, "stream", feedStream.Name, "flow rate", Units.MassFlowrate.Display, elFeed, "FlowRate");                            
                        }
                    }

                    foreach (FurnaceNode furnace in _model.Root.FurnaceNodes)
                    {
                        // Only check with running furnaces
                        if (furnace.IsRunning)
                        {
                            // PreBuild is called before any of this furnace's values are read for
                            // the checks.
                            furnace.PreBuild();

                            XmlElement elFurnace = AddElement(root, "Furnace");
                            AddElementValue(elFurnace, "FurnaceName", furnace.Name);
                            AddElementValue(elFurnace, "ControlType", furnace.ControlFunction.Name);

                            // The TMT check uses 0 as its lower bound. Its upper bound falls back
                            // to the database furnace's MaxTmt when the MaximumTMTLimit datum is
                            // in the Unknown state.
                            CheckLimit(furnace.ActualMaximumTMT.CurrentValue, 0.0, furnace.MaximumTMTLimit.HasCurrentState(DatumState.Unknown) ? furnace.UnderlyingFurnace.MaxTmt : furnace.MaximumTMTLimit.CurrentValue, "furnace", furnace.Name, "TMT", Units.Temperature.Display, elFurnace, "TubeTemperature");
                            // Duty bounds come from the database furnace's fired-duty range, not
                            // from datums.
                            CheckLimit(furnace.Duty.CurrentValue, furnace.UnderlyingFurnace.MinFiredDuty, furnace.UnderlyingFurnace.MaxFiredDuty, "furnace", furnace.Name, "duty", Units.Duty.Display, elFurnace, "Duty");
                            // Control values are displayed in the furnace's control units when a
                            // control function is named, and in unity units otherwise.
                            UnitConverter converter = !String.IsNullOrEmpty(furnace.ControlFunction.CurrentValue) ? furnace.ControlUOMUnits.Display : Units.Unity.Display;
                            CheckLimit(furnace.ActualControl.CurrentValue, furnace.NettMinimumControl.CurrentValue, furnace.NettMaximumControl.CurrentValue, "furnace", furnace.Name, "control", converter, elFurnace, "ControlValue");
                            CheckLimit(furnace.CalculatedCurrentFeedFlowRate, furnace.NettMinimumFlow.CurrentValue, furnace.NettMaximumFlow.CurrentValue, "furnace", furnace.Name, "flow rate", Units.MassFlowrate.Display, elFurnace, "FlowRate");
                            CheckLimit(furnace.ActualSH.CurrentValue, furnace.NettMinimumSH.CurrentValue, furnace.NettMaximumSH.CurrentValue, "furnace", furnace.Name, "steam ratio", Units.Unity.Display, elFurnace, "SteamHydrocarbon");

                            CheckRegressionLimit(furnace, elFurnace);
                        }
                    }
                }

                // A Constraint element is added for each equipment node before its type is tested.
                // Only ConstraintNode and MultiConstraintNode values are checked, against their
                // constraint's minimum and maximum.
                foreach (EquipmentNodeBase stream in _model)
                {
                    XmlElement constraint = AddElement(root, "Constraint");
                    ConstraintNode node = stream as ConstraintNode;
                    if (node != null)
                    {
                        CheckLimit(node.ConstraintValueDatum.CurrentValue, node.Constraint.MinimumValue, node.Constraint.MaximumValue, "constraint", node.Name, "value", Units.MassFlowrate.Display, constraint, "constraint");
                    }
                    MultiConstraintNode mcNode = stream as MultiConstraintNode;
                    if (mcNode != null)
                    {
                        CheckLimit(mcNode.ConstraintValueDatum.CurrentValue, mcNode.Constraint.MinimumValue, mcNode.Constraint.MaximumValue, "constraint", mcNode.Name, "value", Units.MassFlowrate.Display, constraint, "constraint");
                    }
                }
            }
            finally
            {
                ListView.EndUpdate();
            }

            ListViewSupport.ResizeColumns(ListView, true);
        }

        /// <summary>
        /// Checks the regression limit for a furnace
        /// </summary>
        private void CheckRegressionLimit(FurnaceNode furnace, XmlElement root)
        {
            // Composition and Parameter elements are both created first, so each furnace element
            // has them even when the correlation set is absent or there are no inputs.
            XmlElement elComp = AddElement(root, "Composition");
            XmlElement elParam = AddElement(root, "Parameter");
            XmlElement par;

            CorrelationFormulaSet set = furnace.Correlations;

            if (set != null)
            {
                // SetCorrelationInputs is called before SpyroInputs is read. That list is indexed
                // in step with the set's IsPresent, Minimum, Maximum and Inputs arrays.
                furnace.SetCorrelationInputs();
                List<double> inputs = furnace.SpyroInputs;

                if (inputs != null && inputs.Count > 0)
                {
                    for (int i = 0; i < inputs.Count; i++)
                    {
                        // Inputs that are not present in the correlation set are skipped.
                        if (set.IsPresent[i])
                        {
                            double min = set.Minimum[i];
                            double max = set.Maximum[i];
                            // The warning band widens the fitted range by a fraction of its span
                            // on each side. Example: min 10 and max 20 give a span of 10; with
                            // InputLowWarning 0.1 and InputHighWarning 0.2, inputs below 9 or
                            // above 22 are Red, and 9.5 or 21 stay OK.
                            double spanDelta = max - min;
                            UnitConverter converter = Units.Unity.Display;

                            // Index 7 takes its display unit from the furnace's ControlUOM datum.
                            if (i == 7)
                            {
                                // Special case, control
                                converter = furnace.ControlUOM.CurrentValue.Display;
                                par = elParam;
                            }
                            else if (i < 10)
                            {
                                // Property
                                string spyro = set.Inputs[i];
                                // The key is searched in the input table first and then the output
                                // table; if neither has it, the unit stays unity.
                                SpyroIOParam modelIO = ECSupport.GetSpyroIOEntryByKey(ECSupport.SpyroInputs, spyro);
                                if (modelIO == null)
                                {
                                    modelIO = ECSupport.GetSpyroIOEntryByKey(ECSupport.SpyroOutputs, spyro);
                                }
                                if (modelIO != null)
                                {
                                    converter = modelIO.UnitSet.Display;
                                }
                                par = elParam;
                            }
                            else
                            {
                                // composition
                                par = elComp;
                            }
                            // The lower and upper limits each get their own state, and the row is
                            // written under the Composition or Parameter element chosen above.
                            AddLine("furnace", furnace.Name, "input " + set.Inputs[i], min, inputs[i] < min - spanDelta * furnace.FlowsheetModel.PlantSettings.SolverLPSettings.InputLowWarning ? State.Red : State.OK, inputs[i], max, inputs[i] > max + spanDelta * furnace.FlowsheetModel.PlantSettings.SolverLPSettings.InputHighWarning ? State.Red : State.OK, converter, true, par, set.Inputs[i]);
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only when disposing explicitly; the base control is
            // disposed in both cases.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlantLimitReviewControl));
            SuspendLayout();
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Name = "PlantLimitReviewControl";
            ResumeLayout(false);
        }
    }
    #endregion

    #region FurnaceWrapper
    /// <summary>
    /// Wrapper class about the furnace bank for the subflowsheet nodes
    /// </summary>
    public class FurnaceWrapper
    {
        /// <summary>
        /// Database furnace bank resolved by name in the constructor; the node-building and listing
        /// members test it for null.
        /// </summary>
        private FurnaceBank _furnaceBank;
        /// <summary>
        /// Carbon content threshold for merging composition correlations in
        /// GetRegressionCorrelation; zero or less turns merging off.
        /// </summary>
        private int _combineHighWeightComponents;

        public FurnaceBank FurnaceBank
        {
            get { return _furnaceBank; }
        }

        /// <summary>
        /// Determines if the underlying furnace bank has the minimum required data
        /// </summary>
        public bool IsValid
        {
            get
            {
                // The bank counts as valid only with at least one feed stream, one furnace and one
                // lineup; IsHeaderValid also requires feed headers and valid header connections.
                return _furnaceBank != null && _furnaceBank.FeedStreams.Count > 0 && _furnaceBank.Furnaces.Count > 0 && _furnaceBank.LineUps.Count > 0;
            }
        }

        /// <summary>
        /// Determines if the underlying furnace bank has the minimum required data with feed headers
        /// </summary>
        public bool IsHeaderValid
        {
            get
            {
                return _furnaceBank != null && _furnaceBank.FeedStreams.Count > 0 && _furnaceBank.Furnaces.Count > 0 && _furnaceBank.FeedHeaders.Count > 0 && _furnaceBank.FurnaceHeaderConnections.IsValid && _furnaceBank.LineUps.Count > 0;
            }
        }

        /// <summary>
        /// Gets and sets the combined high molecular weight flag
        /// </summary>
        public int CombineHighWeightComponents
        {
            get { return _combineHighWeightComponents; }
            set
            {
                // Only the correlation cache is cleared, because its sets were merged using the
                // old threshold; the lineup and regression caches are left as they are.
                if (_combineHighWeightComponents != value)
                {
                    _combineHighWeightComponents = value;
                    _correlationSetCache.Clear();
                }
            }
        }

        // Cached values
        private readonly Dictionary<string, LineUp> _lineupCache = new Dictionary<string, LineUp>();
        /// <summary>
        /// The furnace lineup and regression caches are keyed "lineup.furnace".
        /// _correlationSetCache is keyed "regressionName.furnace" instead, so lineups that share a
        /// regression set reuse one correlation set per furnace.
        /// </summary>
        private readonly Dictionary<string, FurnaceLineUp> _furnaceLineupCache = new Dictionary<string, FurnaceLineUp>();
        private readonly Dictionary<string, RegressionDataSet> _regressionCache = new Dictionary<string, RegressionDataSet>();
        private readonly Dictionary<string, CorrelationFormulaSet> _correlationSetCache = new Dictionary<string, CorrelationFormulaSet>();


        public FurnaceWrapper(string furnaceBankName)
        {
            // The bank is resolved once, here; no other member shown reassigns _furnaceBank.
            _furnaceBank = ECSupport.GetFurnaceBankByName(furnaceBankName);
        }

        /// <summary>
        /// Lists the recycle streams
        /// </summary>
        public void LoadRecycleStreams(RecycleList list)
        {
            // A null bank adds nothing. The three recycle types listed here are the same ones that
            // BuildSubFlowsheet turns into RecycleStreamNode instances.
            if (_furnaceBank != null)
            {
                foreach (FeedStream stream in _furnaceBank.FeedStreams)
                {
                    switch (stream.StreamType)
                    {
                        case FeedStreamType.HydrogenRecycle:
                        case FeedStreamType.Recycle:
                        case FeedStreamType.RecycleRefl:
                            list.Add(stream.Name, stream.Description);
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Builds the sub flowsheet data
        /// </summary>
        public void BuildSubFlowsheet(FurnaceBankNode root)
        {
            // Existing feed and furnace nodes are removed first, so a rebuild replaces rather than
            // appends, even when the bank is missing.
            root.FeedNodes.Clear();
            root.FurnaceNodes.Clear();

            if (_furnaceBank != null)
            {
                root.Name = _furnaceBank.Name;
                root.ManifoldNode = new ManifoldNode(root, this);

                // Feed nodes follow the bank's stream order: recycle types become
                // RecycleStreamNode and every other type becomes FeedStreamNode.
                for (int i = 0; i < _furnaceBank.FeedStreams.Count; i++)
                {
                    FeedStreamType type = _furnaceBank.FeedStreams[i].StreamType;

                    switch (type)
                    {
                        case FeedStreamType.HydrogenRecycle:
                        case FeedStreamType.Recycle:
                        case FeedStreamType.RecycleRefl:
                            root.FeedNodes.Add(new RecycleStreamNode(root, this, _furnaceBank.FeedStreams[i]));
                            break;
                        default:
                            root.FeedNodes.Add(new FeedStreamNode(root, this, _furnaceBank.FeedStreams[i]));
                            break;
                    }
                }

                // Furnace nodes follow the bank's furnace order, which the loop below relies on to
                // pair root.FurnaceNodes[i] with Furnaces[i].
                for (int i = 0; i < _furnaceBank.Furnaces.Count; i++)
                {
                    root.FurnaceNodes.Add(new FurnaceNode(root, this, _furnaceBank.Furnaces[i]));
                }
            }                
            else
            {
                root.ManifoldNode = null;
            }
            // The datum collection is rebuilt after the node lists change and before the new
            // furnace datums receive their initial values.
            root.RebuildDatumCollection();


            if (_furnaceBank != null)
            {
                // Initial Values of some datums
                for (int i = 0; i < _furnaceBank.Furnaces.Count; i++)
                {
                    SRFurnace dbFurnace = _furnaceBank.Furnaces[i];
                    FurnaceNode furnace = root.FurnaceNodes[i];

                    // Efficiency and the TMT limit start from the database furnace's firing
                    // efficiency and maximum TMT.
                    furnace.Efficiency.CurrentValue = dbFurnace.FiringEfficiency;
                    furnace.MaximumTMTLimit.CurrentValue = dbFurnace.MaxTmt;
                }
            }
        }

        /// <summary>
        /// Saves the child elements
        /// </summary>
        public static void WriteXml(FurnaceBankNode root, XmlWriter writer)
        {
            // Write feed data
            writer.WriteStartElement("feeds");
            // Sections are written in the order feeds, manifold, furnaces. ReadXml finds them by
            // these element paths, so a renamed element has to be renamed in both places.
            foreach (FeedNodeBase feed in root.FeedNodes)
            {
                writer.WriteStartElement("feed");
                feed.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Write manifold data
            writer.WriteStartElement("manifold");
            // ManifoldNode is null when the bank was not found, and the element is then left empty.
            if (root.ManifoldNode != null)
            {
                root.ManifoldNode.WriteXml(writer);
            }
            writer.WriteEndElement();


            // Write furnace data
            writer.WriteStartElement("furnaces");
            foreach (FurnaceNode furnace in root.FurnaceNodes)
            {
                writer.WriteStartElement("furnace");
                furnace.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }


        /// <summary>
        /// Reads the child elements
        /// </summary>
        public static void ReadXml(FurnaceBankNode root, XPathNavigator reader)
        {
            // A null navigator leaves all nodes unchanged.
            if (reader == null)
            {
                return;
            }

            // read feeds
            foreach (EquipmentNodeBase feed in root.FeedNodes)
            {
                // Each current node is matched to its element by name attribute. Elements for
                // nodes no longer in the bank are ignored, and a node without an element is not
                // read.
                XPathNavigator nav = reader.SelectSingleNode("feeds/feed[@name='" + feed.Name + "']");
                if (nav != null)
                {
                    feed.ReadXml(nav);
                }
            }

            // SelectSingleNode returns null when there is no manifold element, and that value is
            // passed on as it is.
            XPathNavigator manifold = reader.SelectSingleNode("manifold");
            if (root.ManifoldNode != null)
            {
                root.ManifoldNode.ReadXml(manifold);
            }

            // read furnaces
            foreach (EquipmentNodeBase furnace in root.FurnaceNodes)
            {
                XPathNavigator nav = reader.SelectSingleNode("furnaces/furnace[@name='" + furnace.Name + "']");
                if (nav != null)
                {
                    furnace.ReadXml(nav);
                }
            }
        }

        /// <summary>
        /// Returns the furnace with a given name
        /// </summary>
        public SRFurnace GetDBFurnace(string furnaceName)
        {
            // Names are compared case-insensitively under the invariant culture; the first match
            // is returned, or null if none matches.
            foreach (SRFurnace furnace in _furnaceBank.Furnaces)
            {
                if (String.Compare(furnace.Name, furnaceName, true, CultureInfo.InvariantCulture) == 0)
                {
                    return furnace;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the stream with a given name
        /// </summary>
        public FeedStream GetDatabaseStream(string streamName)
        {
            // Uses the same matching as GetDBFurnace, over the bank's feed streams.
            foreach (FeedStream stream in _furnaceBank.FeedStreams)
            {
                if (String.Compare(stream.Name,streamName,true,CultureInfo.InvariantCulture) == 0)
                {
                    return stream;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears the lineup cache
        /// </summary>
        public void ClearLineupCache()
        {
            // All four caches are cleared, so the next lookups search the bank again and
            // correlation sets are rebuilt.
            _lineupCache.Clear();
            _furnaceLineupCache.Clear();
            _regressionCache.Clear();
            _correlationSetCache.Clear();
        }

        /// <summary>
        /// Returns the lineup with the given name
        /// </summary>
        public LineUp GetLineup(string lineupName)
        {
            LineUp lineup;
            // The cache key is the name as passed, and the dictionary compares keys
            // case-sensitively, so differently cased requests add separate entries for one lineup.
            // Unknown names throw ArgumentException and are not cached.
            if (_lineupCache.TryGetValue(lineupName, out lineup))
            {
                return lineup;
            }

            foreach (LineUp line in _furnaceBank.LineUps)
            {
                if (String.Compare(lineupName, line.Name, true, CultureInfo.InvariantCulture) == 0)
                {
                    _lineupCache.Add(lineupName, line);
                    return line;
                }
            }
            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidLineup, lineupName), lineupName);
        }

        /// <summary>
        /// Returns the furnace lineup with a given furnace and lineup name
        /// </summary>
        public FurnaceLineUp GetFurnaceLineup(string lineupName, string furnaceName)
        {
            // The lineup is resolved through GetLineup, so an unknown lineup throws there and a
            // furnace missing from the lineup throws below.
            string key = lineupName + "." + furnaceName;
            FurnaceLineUp furLineUp;
            if (_furnaceLineupCache.TryGetValue(key, out furLineUp))
            {
                return furLineUp;
            }

            LineUp lineup = GetLineup(lineupName);
            foreach (FurnaceLineUp flu in lineup.FurnaceLineUps)
            {
                if (String.Compare(furnaceName, flu.Furnace.Name, true, CultureInfo.InvariantCulture) == 0)
                {
                    _furnaceLineupCache.Add(key, flu);
                    return flu;
                }
            }
            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Properties.Resources.InvalidFurnaceInLineup, furnaceName, lineupName), furnaceName);
        }


        /// <summary>
        /// Gets the regression and correlation sets, cached by lineup and furnace.
        /// The correlation set is created on retrieval from the regression in this method
        /// </summary>
        public void GetRegressionCorrelation(FlowsheetModel model, string lineupName, string furnaceName, out RegressionDataSet regression, out CorrelationFormulaSet correlations)
        {
            string key;
            key = lineupName + "." + furnaceName;

            // See if we have regression, search via lineup and furnace as this is the key value we have for a furnace
            RegressionDataSet regress;
            // On a cache miss, the regression set comes from the furnace lineup's GetRegressionSet
            // and is cached under the lineup-and-furnace key.
            if (_regressionCache.TryGetValue(key, out regress))
            {
                regression = regress;
            }
            else
            {
                FurnaceLineUp lineuppedFurnace = GetFurnaceLineup(lineupName, furnaceName);
                regression = lineuppedFurnace.GetRegressionSet();
                _regressionCache.Add(key, regression);
            }

            // The key is rebuilt from the regression name, so this furnace shares one correlation
            // set across all lineups that use the same regression.
            key = regression.Name + "." + furnaceName;

            CorrelationFormulaSet corrSet;
            if (_correlationSetCache.TryGetValue(key, out corrSet))
            {
                correlations = corrSet;
            }
            else
            {
                // On a miss, a new set is built over the standard furnace inputs and outputs,
                // loaded from the regression's correlations XML, and cached before any merging.
                correlations = new CorrelationFormulaSet(FurnaceSupport.StandardFurnaceInputs, FurnaceSupport.StandardFurnaceOutputs);
                correlations.ReadRegressionSet(regression.CorrelationsXml, false);
                _correlationSetCache.Add(key, correlations);

                // Combine high molecular weight components
                if (_combineHighWeightComponents > 0)
                {
                    // summed collects every merged composition correlation and is written back
                    // into the set with SetCorrelation after the scan.
                    CustomCorrelationFormula summed = new CustomCorrelationFormula(correlations, model.PlantSettings.CombinedHighMWcomponentIndex);

                    int hwIndex = _combineHighWeightComponents;
                    for (int i = 0; i < correlations.Outputs.Count; i++)
                    {
                        CorrelationFormula correlation = correlations.Correlation(i);
                        // A composition correlation is merged when its Spyro component's carbon
                        // content reaches the threshold; with a threshold of 5, components with
                        // carbon content 5 or more are summed.
                        if (correlation != null && correlation.IsComposition && ComponentList.GetSpyroComponent(i + 1 - 12).CarbonContent >= hwIndex)
                        {
                            summed.Combine(correlation);
                            // After the slot is cleared, every correlation is scanned for a
                            // ControlledOutput term that refers to index i. Any such reference
                            // throws InvalidOperationException naming both outputs.
                            correlations.ClearCorrelation(i);

                            // Test that this correlation isn't used in another one
                            for (int j = 0; j < correlations.Outputs.Count; j++)
                            {
                                correlation = correlations.Correlation(j);
                                if (correlation != null)
                                {
                                    foreach (var cf in  correlation.Factor)
                                    {
                                        if ((cf.Term1.Type == CorrelationTermType.ControlledOutput && cf.Term1.Index == i) ||
                                            (cf.Term2.Type == CorrelationTermType.ControlledOutput && cf.Term2.Index == i))
                                        {
                                            throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Can't combine correlation for {0} as it is used in the correlation for {1}",correlations.Outputs[i], correlations.Outputs[j]));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    correlations.SetCorrelation(summed);
                }
            }
        }
    }
    #endregion
}
