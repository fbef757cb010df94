namespace BelneLia.Ethylene.Downstream
{
    using BelneLia.Ethylene.Common;
    using BelneLia.Ethylene.Maths;
    using BelneLia.Ethylene.Maths.Nlp;
    using BelneLia.Ethylene.Downstream.PropertyEditors;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.XPath;

    /// <summary>
    /// Object representing a cracking furnace and its associated boundary
    /// flow streams.
    /// </summary>
    public class FurnaceBankNode : EquipmentNodeBase
    {
        // Provides a cache of sub-flowsheet stuff when an equipment node is disconnected but should remain
        // connected during the lifetime of the flowsheet model.
        private System.Xml.XPath.XPathNavigator _cachedSubFlowSheetXml;

        // 24.0: Simple internal assembly of the sub-flowsheet for now
        //       Could be replaced with a more formal subflowsheet class
        //       in the future
        private List<FurnaceNode> _furnaceNodes = new List<FurnaceNode>();
        private List<FeedNodeBase> _feedNodes = new List<FeedNodeBase>();
        private Dictionary<EquipmentNodeBase, InternalRecycleNode[]> _recycleMixers = new Dictionary<EquipmentNodeBase, InternalRecycleNode[]>();

        // 24.1: Added the ability to solve the sub-flowsheet within whole plant model (PIMS mode)
        private BelneLia.Ethylene.Maths.Nlp.NlpVariable _outputPressureVariable;

        /// <summary>
        /// Initialise the shared furnace icon.
        /// </summary>
        protected override void DrawingInit()
        {
            // Sensible to use a single shadow cache for all furnace bank instances and allow the recycle mixers to 
            // have their own more generic shadow cache
            EquipmentNodeBase.IconShadow spriteShadow;

            if (!EquipmentNodeBase.ClassIconShadowCache.TryGetValue(this.GetType(), out spriteShadow))
            {
                spriteShadow = new EquipmentNodeBase.IconShadow(Ethylene.Downstream.Properties.Resources.AOS_Furnace);
                EquipmentNodeBase.ClassIconShadowCache.Add(this.GetType(), spriteShadow);
            }

            this.InitIconShadow(spriteShadow);
        }

        #region 24.1: New API requirements to support sub-flowsheet fully integrated into whole plant model (mixed swim lane)

        // ------------------------------------------------------------------
        public BelneLia.Ethylene.Maths.Nlp.NlpVariable OutletPressureVariable
        {
            get { return _outputPressureVariable; }
        }

        // ------------------------------------------------------------------
        // Add in equations to balance load between running furnaces
        private void BuildLoadBalanceEquations(EquipmentNodeEquationSupport equations)
        {
            // Calculate load balance groups - Example
            // We have Feed 1 and 2 - Feeds and Grp 1,2 Furnaces
            // F1 - 1  2  - Only fed to the first set of furnaces
            // F2 - 0  0  - Not fed to any furnaces in this group
            // so both of these furnaces experience the same control and steam conditions
            // We have Feed 1 - Feed and Grp 1,2 Furnaces and Feeds 2 - Grp 3, 4 Furnaces
            // F1 - 1  1  - Fed to the first set and not the 2nd set
            // F2 - 0  0
            // F3 - 0  0  - Both our feeds, but not the same set - could get the same control and steam
            // F4 - 0  1
            // so group 1 will experience the same control and steam but 2 will be free to to something different
            double[,] totalSplits;
            bool[,] spareSplits;

            // totalSplits[i, f] holds the normalised share of feed f sent to furnace i; furnaces
            // with the same group number get shared steam, control and split targets.
            ManifoldNode.GetNormalisedManifold(out totalSplits, out spareSplits);

            // Assign load balance groups
            int[] groups = ManifoldNode.AssignLoadBalanceGroup(totalSplits);

            // Calc number of groups
            int numGroups = 0;
            // Groups are numbered from 1 and the highest number is taken as the group count;
            // furnaces in group 0 are never balanced.
            foreach (int group in groups)
            {
                numGroups = Math.Max(numGroups, group);
            }

            BelneLia.Ethylene.Maths.Nlp.NlpVariable controlBalance = null;

            // Process each group
            for (int iGroup = 1; iGroup <= numGroups; iGroup++)
            {
                // Add equations to define min/max
                double sum = 0;
                double steamSum = 0;
                double controlSum = 0;
                int count = 0;
                string groupStr = iGroup.ToString(System.Globalization.CultureInfo.InvariantCulture);

                for (int i = 0; i < FurnaceNodes.Count; i++)
                {
                    // groups is indexed by furnace, so it must have at least FurnaceNodes.Count
                    // entries.
                    if (groups[i] == iGroup)
                    {
                        // This is a group of interest
                        count++;
                        controlSum += FurnaceNodes[i].ActualControlVariable.Default;
                        steamSum += FurnaceNodes[i].ActualSteamHydrocarbonRatioVariable.Default;

                        // The Typical scaling for the group's control variable comes from the last
                        // furnace in the group.
                        controlBalance = FurnaceNodes[i].ActualControlVariable;
                    }
                }

                BelneLia.Ethylene.Maths.Nlp.NlpVariable steamVariable = equations.CreateVariable(
                    this,
                    Names.Combine("BALANCE", "STEAM", groupStr),
                    0.2,
                    0.9,
                    steamSum / count,
                    0.5);

                BelneLia.Ethylene.Maths.Nlp.NlpEquation steamEquation = null;

                BelneLia.Ethylene.Maths.Nlp.NlpVariable controlVariable = equations.CreateVariable(this, Names.Combine("BALANCE", "CONTROL", groupStr),
                    0.0,
                    1.0E+20,
                    controlSum / count,
                    controlBalance.Typical);

                BelneLia.Ethylene.Maths.Nlp.NlpEquation outletTempEquation = null;

                // Set up equations based on load balance algorithm being used
                if (this.FlowsheetModel.PlantSettings.LoadBalanceAlgorithm == PlantSettings.PlantLoadBalanceAlgorithm.Mean)
                {
                    steamEquation = equations.CreateEquation(this, steamVariable.Name, BelneLia.Ethylene.Maths.Nlp.NlpEquationType.Equal, 0);
                    // Mean also adds a hard equation: sum of the member values minus count
                    // times the group value equals 0, which makes the group variable the exact
                    // mean.
                    steamEquation.AddTerm(-count, steamVariable);

                    outletTempEquation = equations.CreateEquation(this, controlVariable.Name, BelneLia.Ethylene.Maths.Nlp.NlpEquationType.Equal, 0);
                    outletTempEquation.AddTerm(-count, controlVariable);
                }


                for (int i = 0; i < FurnaceNodes.Count; i++)
                {
                    if (groups[i] == iGroup)
                    {
                        // Tie the furnace steam / control values to the equations as required

                        if (this.FlowsheetModel.PlantSettings.LoadBalanceAlgorithm == PlantSettings.PlantLoadBalanceAlgorithm.Mean)
                        {
                            outletTempEquation.AddTerm(1, FurnaceNodes[i].ActualControlVariable);
                            steamEquation.AddTerm(1, FurnaceNodes[i].ActualSteamHydrocarbonRatioVariable);
                        }

                        // Each furnace is also pulled towards the group value through a penalty on
                        // the deviation in either direction, whatever algorithm is used.
                        FurnaceNodes[i].ActualSteamHydrocarbonRatioVariable.AddEqual(steamVariable
                            , 1.0,
                            BelneLia.Ethylene.Maths.Nlp.PenaltyDeviation.Subtract, equations.LoadBalanceSteamHydrocarbonPenaltyEquation,
                            BelneLia.Ethylene.Maths.Nlp.PenaltyMode.Linear);

                        FurnaceNodes[i].ActualControlVariable.AddEqual(controlVariable
                            , 1.0,
                            BelneLia.Ethylene.Maths.Nlp.PenaltyDeviation.Subtract, equations.LoadBalanceControlPenaltyEquation,
                            BelneLia.Ethylene.Maths.Nlp.PenaltyMode.Linear);

                    }
                }

                // Iterate through each feed and work out if there should be a load balance group for it
                for (int iFeed = 0; iFeed < FeedNodes.Count; iFeed++)
                {
                    // Update labels used
                    groupStr = groupStr + (iFeed + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);

                    // Solve groups...

                    // Add all the values up
                    sum = 0;
                    count = 0;

                    for (int i = 0; i < FurnaceNodes.Count; i++)
                    {
                        // *sigh* a feed node stream can be split to all 8 furnaces and these splits need to make sense (they always do in the regression ....)
                        if (groups[i] == iGroup && totalSplits[i, iFeed] > 0.0)
                        {
                            count++;
                            sum += totalSplits[i, iFeed];
                        }
                    }

                    // A feed that reaches no furnace in this group gets no split variable, which
                    // avoids dividing by zero.
                    if (count != 0)
                    {
                        BelneLia.Ethylene.Maths.Nlp.NlpVariable equationVariable =
                            equations.CreateVariable(
                                this,
                                Names.Combine("BALANCE", "SPLIT", groupStr),
                                0.0,
                                1.0,
                                sum / count,
                                0.5
                        );

                        BelneLia.Ethylene.Maths.Nlp.NlpEquation splitEquation = null;

                        // Set up equations based on load balance algorithm being used
                        if (this.FlowsheetModel.PlantSettings.LoadBalanceAlgorithm == PlantSettings.PlantLoadBalanceAlgorithm.Mean)
                        {
                            splitEquation = equations.CreateEquation(
                                this,
                                equationVariable.Name,
                                BelneLia.Ethylene.Maths.Nlp.NlpEquationType.Equal,
                                0
                            );

                            splitEquation.AddTerm(-count, equationVariable);
                        }


                        // Add them in as required
                        for (int i = 0; i < FurnaceNodes.Count; i++)
                        {
                            if (groups[i] == iGroup && totalSplits[i, iFeed] > 0.0)
                            {
                                // Tie the to balance values with the furnaces mass flow equations
                                //
                                // This is a wee bit strange but basically given a manifold feeds (both FeedStreams and EthaneRecycle Products
                                // for example) get split across the furnaces in the furnace bank (though the bank can be one furnace).
                                // There needs to be a variable that represents the split factor for each stream in each furnace - hmmm glass houses here
                                // since the node is MANIFOLD ...
                                // Thus in terms of the FEED node (normal case) each feednode has this variable due to Regression Update (RU) so we need to 
                                // refer to the EthyleneFurnaceModel split in the buildbranchequations phase2 call when the feed nodes get dealt with since
                                // that is the only time we actually know the furnace equation names
                                // 
                                // Whew ....
                                BelneLia.Ethylene.Maths.Nlp.NlpVariable v = equations.Equations.Variables[Names.Combine(
                                     this.ManifoldNode.EquationPrefix,
                                     FurnaceNodes[i].EquationPrefix,
                                     FeedNodes[iFeed].EquationPrefix,
                                     "SPLIT",
                                     (equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.Plant) ? "" : "IN")];

                                if (this.FlowsheetModel.PlantSettings.LoadBalanceAlgorithm == PlantSettings.PlantLoadBalanceAlgorithm.Mean)
                                {
                                    splitEquation.AddTerm(1, v);
                                }

                                v.AddEqual(equationVariable
                                    , 1.0,
                                    BelneLia.Ethylene.Maths.Nlp.PenaltyDeviation.Subtract, equations.LoadBalanceFlowPenaltyEquation,
                                    BelneLia.Ethylene.Maths.Nlp.PenaltyMode.Linear);
                            }
                        }
                    }
                }
            }
        }


        // ------------------------------------------------------------------
        // Build phase 1 of a "whole furnace bank" style downstream equation model
        internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            // In PIMS mode the pressure and feed-cost variables get wide bounds so the whole-plant
            // solver can move them; otherwise they are fixed at their current value.
            bool deferSolving = equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS;

            if (IsValidSubFlowsheet)
            {
                // 24.1: New furnace bank equations mode - prevents need to iterate outside of furnace bank and therefore able to optimise furnace bank model
                _outputPressureVariable = equations.CreateVariable(
                    this,
                    Names.Combine(EquationPrefix, "OUTPRESS", "IN"),
                    deferSolving ? -1000 : OutletPressure.CurrentValue,
                    deferSolving ? 10000000 : OutletPressure.CurrentValue,
                    OutletPressure.CurrentValue,
                    200000);
                // The link ties the pressure to the OutletPressure datum; the input collection
                // hands it in to the model.
                equations.LinkAdd(_outputPressureVariable, OutletPressure, 0);
                equations.CreateCollection(
                    this,
                    Names.Combine(EquationPrefix, "OP", "IN"),
                    BelneLia.Ethylene.Maths.Nlp.NlpDictionary.TransferDirection.Input).Add(_outputPressureVariable);

                // Build the feed node equations
                foreach (FeedNodeBase feed in FeedNodes)
                {
                    feed.BuildBranchEquationsPhase1(equations);
                }

                // Build the manifold node equations
                this.ManifoldNode.BuildBranchEquationsPhase1(equations);

                // Build the Furnace equations
                foreach (FurnaceNode furnace in FurnaceNodes)
                {
                    // Furnaces that are not running build no phase 1 equations, so their output
                    // variables are skipped below as well.
                    if (furnace.IsRunning) // Run None option to simulate a switched off furnace
                    {
                        furnace.BuildBranchEquationsPhase1(equations);
                    }
                }


                // Build the downstream/composition equations
                MassFlowCollection totalOutputMassFlowRate = CalculatedCurrentFullMassComposition;
                for (int stream = 0; stream < NumberStreams; stream++)
                {
                    // With one stream the names carry no suffix; with several streams they end in
                    // the stream number starting at 1.
                    string suffix = NumberStreams == 1 ? "" : ((stream + 1).ToString(System.Globalization.CultureInfo.InvariantCulture));

                    // EquationVariables is set to a new collection for each stream, handed to that
                    // downstream stream, and then cleared.
                    EquationVariables = new CompositionVariableCollection();

                    for (int component = 0; component < CompositionDataCollection.Components.Count; component++)
                    {
                        BelneLia.Ethylene.Maths.Nlp.NlpEquation compositionEquation = null;

                        foreach (FurnaceNode furnace in FurnaceNodes)
                        {
                            // Run None option to simulate a switched off furnace
                            if (furnace.IsRunning && furnace.OutputMassFlowVariables[component] != null)
                            {
                                if (NumberStreams == 1 || furnace.OutletStream == stream)
                                {
                                    // The composition equation and variable are created only once
                                    // a running furnace supplies this component, so a component
                                    // with no source gets no variable.
                                    if (compositionEquation == null)
                                    {
                                        compositionEquation =
                                            equations.CreateEquation(
                                                this,
                                                Names.Combine(
                                                    EquationCompositionVariableName(component),
                                                    suffix),
                                                NlpEquationType.Equal,
                                                0);

                                        EquationVariables[component] = equations.CreateVariable(
                                            this,
                                            compositionEquation.Name,
                                            -1,
                                            500,
                                             Math.Max(0, totalOutputMassFlowRate[component]),
                                             1.0);

                                        compositionEquation.AddTerm(-1, EquationVariables[component]);
                                    }

                                    // The equation reads: sum of the furnace outputs minus the
                                    // bank output variable equals 0.
                                    compositionEquation.AddTerm(1, furnace.OutputMassFlowVariables[component]);
                                }

                            }
                        }
                    }

                    // Create some nice labels for totals
                    equations.GenerateLumpedOutputs(this, suffix);

                    Downstream[stream].EquationVariables = EquationVariables;
                    // Setting TotalFlow assumes GenerateLumpedOutputs above has filled in the
                    // lumped totals of the collection.
                    EquationVariables.TotalFlow.Default = Downstream[stream].CalculatedCurrentFeedFlowRate;
                    EquationVariables = null;
                }

                if (equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.Plant)
                {
                    // The sum of the flow rate should always meet the last flow rate - only do this if not PIMS
                    BuildLoadBalanceEquations(equations);
                }
            }
            else
            {
                // Downstream composition
                EquationVariables = new CompositionVariableCollection();

                BelneLia.Ethylene.Maths.Nlp.NlpVariable fullComposition =
                    equations.GenerateFullInputs(this, null, EquationVariables, _estCompositionDatum.FullCompositionDatum, this.EstimatedTotalMassFlowDatum, 0);

                equations.LinkAdd(fullComposition, this.EstimatedTotalMassFlowDatum, 0);

                if (!deferSolving)
                {
                    // 23.2 Not PIMS then do not allow this to float or we have a load balance issue
                    fullComposition.Maximum = fullComposition.Minimum = EstimatedTotalMassFlowDatum.CurrentValue;
                }

                BelneLia.Ethylene.Maths.Nlp.NlpVariable feedCost =
                    equations.CreateVariable(this, Names.Combine(EquationPrefix, Names.FeedCost, "IN"), deferSolving ? -1.0E+20 : this.FeedCost.CurrentValue, deferSolving ? 1.0E+20 : this.FeedCost.CurrentValue, this.FeedCost.CurrentValue, 100);
                equations.LinkAdd(feedCost, this.FeedCost, 0);
                equations.CreateCollection(this, Names.Combine(EquationPrefix, "OP", "IN"), BelneLia.Ethylene.Maths.Nlp.NlpDictionary.TransferDirection.Input).Add(feedCost);

                // This adds a feedCost × total flow product term to the plant feed cost equation,
                // which requires the TotalFlow "IN" variable to exist already.
                equations.FeedCostEquation.AddTerm(1.0, feedCost, equations.Equations.Variables[Names.Combine(EquationPrefix, Names.TotalFlow, "IN")]);

                Downstream[0].EquationVariables = EquationVariables;            // Downstream
            }
        }

        // ------------------------------------------------------------------
        // Build Equations Phase 2
        internal override void BuildEquationsPhase2(EquipmentNodeEquationSupport equations)
        {
            // Sub-nodes build phase 2 in the same order as phase 1, feeds, manifold and then
            // furnaces, before the base node.
            if (IsValidSubFlowsheet)
            {
                foreach (FeedNodeBase feed in FeedNodes)
                {
                    feed.BuildEquationsPhase2(equations);
                }

                this.ManifoldNode.BuildEquationsPhase2(equations);

                foreach (FurnaceNode furnace in FurnaceNodes)
                {
                    furnace.BuildEquationsPhase2(equations);
                }
            }

            base.BuildEquationsPhase2(equations);
        }


        // ------------------------------------------------------------------
        // Get the results of the solution (24.1 overridden to flow back down to sub-nodes) [Normal Build Mode only]
        public override void GetSolvedValues(EquipmentNodeEquationSupport equations)
        {
            MassFlowCollection totalMassFlow = CalculatedCurrentFullMassComposition;

            if (IsValidSubFlowsheet)
            {
                // Get the feed node results
                foreach (FeedNodeBase feed in FeedNodes)
                {
                    feed.GetSolvedValues(equations);
                }

                // Get the manifold node results
                this.ManifoldNode.GetSolvedValues(equations);

                // Get the furnace results
                foreach (FurnaceNode furnace in FurnaceNodes)
                {
                    furnace.GetSolvedValues(equations);
                }

                totalMassFlow.BeginUpdate();
                try
                {
                    for (int iStream = 0; iStream < this.NumberStreams; iStream++)
                    {
                        EquationVariables = this.Downstream[iStream].EquationVariables;

                        for (int iComp = 0; iComp < CompositionDataCollection.Components.Count; iComp++)
                        {
                            if (EquationVariables != null && EquationVariables[iComp] != null)
                            {
                                // The first stream sets each component total and later streams add
                                // to it, so no separate clearing pass is needed.
                                if (iStream == 0)
                                {
                                    totalMassFlow[iComp] = EquationVariables[iComp].VariableValue(equations.Solver);
                                }
                                else
                                {
                                    // add multiple output streams flowrates together
                                    totalMassFlow[iComp] += EquationVariables[iComp].VariableValue(equations.Solver);
                                }
                            }
                            else // variable not Found
                            {
                                // A component with no variable is zeroed only for stream 0; later
                                // streams leave the running total as it is.
                                if (iStream == 0)
                                {
                                    totalMassFlow[iComp] = 0;
                                }
                            }
                        }
                    }
                }
                finally
                {
                    totalMassFlow.EndUpdate();
                }

                //  Initialise feed cost
                double feedCost = 0;

                foreach (EquipmentNodeBase node in this.FeedNodes)
                {
                    // Only true feed streams carry a cost; the other feed node types add nothing.
                    if (node is FeedStreamNode) //will only sum up true FeedStreamNode, ethane return , propane return etc not included
                        feedCost += (node as FeedStreamNode).FeedCost.CurrentValue * node.CalculatedCurrentFeedFlowRate;
                }

                // The per-kg feed cost divides by the bank feed flow, so a zero feed flow gives
                // infinity or NaN.
                FeedCost.CurrentValue = feedCost / CalculatedCurrentFeedFlowRate;
                double totalMassFlowRate = this.EstimatedTotalMassFlowDatum.CurrentValue = CalculatedCurrentFeedFlowRate;

                CompositionFraction composition = EstimatedCurrentFullComposition;
                composition.BeginUpdate();

                try
                {
                    for (int iComp = 0; iComp < CompositionDataCollection.Components.Count; iComp++)
                    {
                        // Fractions are taken against the feed flow, not the summed outputs, so
                        // they add up to 1 only when mass balances.
                        composition[iComp] = totalMassFlow[iComp] / totalMassFlowRate;
                    }
                }
                finally
                {
                    composition.EndUpdate();
                }
            }
            else
            {
                // Not really needed but do it anyway for consistency
                base.GetSolvedValues(equations);
            }
            
            // Extract the solver solution values from the equation solver (ie values that LP cares about from solution)
            Solver.GetSolvedValues(equations);
        }
        #endregion

        #region Datums

        private DoubleScalarDatum _estMassFlowRateDatum;        // The estimated total mass flowrate
        private DoubleScalarDatum _feedCost = null;             // feedstream cost (same for all streams w/ composition, temperature, pressure same)
        private MassFractionCompositionDatum _estCompositionDatum;      // This is the composition of the input feedstream
        private CompositionFractionListDatum _estFullCompositionDatum;  // This is the composition of the input feedstream
        private ManifoldNode _manifoldNode;                      // Where the split between feeds and across furnances takes place

        private DoubleScalarDatum _outletPressure;              // Pressure of the outlet stream
        private DoubleScalarDatum _totalValue;                 // Total monetary value of coil outlet Hydrocarbons (plus other things) ($/hr)
        private DoubleScalarDatum _totalCost;                  // Total monetary value of coil inlet Hydrocarbons (excluding utilities, depreciation etc) ($/hr)
        private DoubleScalarDatum _nettValue;                  // Total margin = _outputStreamTotalValue - _feedStreamTotalCost ($/hr)

        /// <summary>
        /// The output stream flow value.
        /// </summary>
        public DoubleScalarDatum OutletPressure
        {
            get
            {
                return _outletPressure;
            }
        }
        /// <summary>
        /// Get the Total Value of all outlet streams (coil outlet HC, 4 DA).
        /// </summary>
        public DoubleScalarDatum TotalValue
        {
            get
            {
                return _totalValue;
            }
        }
        /// <summary>
        /// Get the total cost of all inlet streams (all feeds).
        /// </summary>
        public DoubleScalarDatum TotalCost
        {
            get
            {
                return _totalCost;
            }
        }
        /// <summary>
        /// Return the Nett Margin
        /// </summary>
        public DoubleScalarDatum NettValue
        {
            get
            {
                return _nettValue;
            }
        }

        #endregion

        #region Other Properties



        internal XPathNavigator CachedSubFlowSheetXml
        {
            get
            {
                return _cachedSubFlowSheetXml;
            }
            set
            {
                _cachedSubFlowSheetXml = value;
            }
        }

        #endregion Other Properties

        /// <summary>
        /// The combining node
        /// </summary>
        public ManifoldNode ManifoldNode
        {
            get
            {
                return _manifoldNode;
            }
            set
            {
                _manifoldNode = value;
            }
        }

        /// <summary>
        /// The feeds used by the manifold node
        /// </summary>
        public List<FeedNodeBase> FeedNodes
        {
            get
            {
                return _feedNodes;
            }
        }

        /// <summary>
        /// The furnaces in the furnace node
        /// </summary>
        public List<FurnaceNode> FurnaceNodes
        {
            get
            {
                return _furnaceNodes;
            }
        }

        /// <summary>
        /// Rebuild the datum collection when necessary to establish the furnaces/feeds etc datum group.
        /// </summary>
        public void RebuildDatumCollection()
        {
            InitDatumCollection();
            AddDatumsToCollection();
        }

        /// <summary>
        /// 24.1 - Override the EquipmentFeedStream property to return null since furnace bank inputs are available from
        ///        the "sub" feed streams of which there may be more than one.
        /// </summary>
        public override EquipmentFeedNode EquipmentFeedStream
        {
            get
            {
                return null;
            }

            set
            {
                // n.a. for furnace bank nodes.
            }
        }

        #region Solver Properties

        private SolverConfiguration _solver = null;

        /// <summary>
        /// Solver configuration.
        /// </summary>
        public SolverConfiguration Solver
        {
            get
            {
                if (_solver == null)
                {
                    _solver = new SolverConfiguration(this);
                }

                return _solver;
            }
        }

        #endregion

        #region Required subflowsheet estimate

        /// <summary>
        /// Initializes a new instance of the FurnaceBankNode class.
        /// </summary>
        /// <param name="flowsheetModel"></param>
        public FurnaceBankNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel)
        {
            // A flow of 1 with an even composition, for example 0.25 each for four components,
            // gives a usable estimate before any simulation.
            EstimatedTotalMassFlowDatum.CurrentValue = 1;
            CompositionFraction comp = EstimatedCurrentFullComposition;
            try
            {
                comp.BeginUpdate();
                for (int i = 0; i < comp.Count; i++)
                {
                    comp[i] = 1.0 / comp.Count;
                }
            }
            finally
            {
                comp.EndUpdate();
            }

            this.SetNumberStreams(1);
            Description = Ethylene.Downstream.Properties.Resources.FurnaceBank;
            DefaultNamePrefix = Ethylene.Downstream.Properties.Resources.PrefixFurnaceBank;
        }


        /// <summary>
        /// Returns the View behaviour.
        /// </summary>
        /// <returns></returns>
        public override EquipmentNodeEditBehaviour EditBehaviour()
        {
            return EquipmentNodeEditBehaviour.None;
        }



        /// <summary>
        /// Is the subflowsheet valid?
        /// </summary>
        public bool IsValidSubFlowsheet
        {
            get
            {
                // This needs a valid wrapper, a manifold and at least one feed and one furnace;
                // otherwise the bank uses its estimated flow and composition.
                return
                    FlowsheetModel.FurnaceWrapper != null &&
                    FlowsheetModel.FurnaceWrapper.IsValid && 
                    ManifoldNode != null &&
                    _feedNodes.Count > 0 &&
                    _furnaceNodes.Count > 0;
            }
        }

        /// <summary>
        /// Create the control required to edit the node.  Called when the user wants to configure the property values
        /// for the node.
        /// </summary>
        /// <param name="editMode">The editing mode being used.</param>
        /// <returns>The control that is to be used for the edit dialogue box.</returns>
        public override Control CreateControl(EditModes editMode)
        {
            var eQC = new FurnaceBankProperties()
            {
                EditMode = BaseProperties.EditorMode.FullDesign
            };
            eQC.SetEquipment(this);
            return eQC;
        }
        #endregion

        #region Calculations

        /// Add references to any of the "recycle" mixers that need simulation in the downstream part of the model.
        /// 
        /// Note that this can only be implemented by the bank node as the definition of "downstream" is specific to model
        /// topology.
        private void AddRecycleMixers(EquipmentNodeBase node)
        {
            // Add the node if it has a recycle mixer
            if (node is MixingNode mixer && mixer.InternalStreamNode is InternalRecycleNode recycleNode)
            {
                // An existing key is overwritten, so repeated calls to SimulateBranch do not add
                // duplicates; the dictionary is never cleared, though.
                _recycleMixers[node] = new InternalRecycleNode[] { recycleNode };
            }
            else if (node is MultiMixerNode multiMixer)
            {
                InternalRecycleNode[] rm = new InternalRecycleNode[0];

                foreach (MixerFeedStream mix in multiMixer.MixingStreams)
                {
                    if (mix.InternalStreamNode is InternalRecycleNode r)
                    {
                        // The array grows by one for each recycle stream found; a multi-mixer with
                        // no recycle streams is not added at all.
                        int n = rm.Length;
                        Array.Resize(ref rm, n + 1);
                        rm[n] = r;
                    }
                }

                if (rm.Length > 0)
                {
                    _recycleMixers[node] = rm;
                }
            }

            // Go downstream
            foreach (EquipmentNodeBase downstream in node.Downstream)
            {
                // This recurses through every downstream node; a node reached by two paths is
                // visited twice and simply overwrites its entry.
                AddRecycleMixers(downstream);
            }
        }


        /// <summary>
        /// Solve the internal recycles directly
        /// </summary>
        internal override Furnace.MessageType SimulateBranch(int simulationCount, EquipmentNodeErrorDelegate error)
        {
            // The "downstream" node of a furnace bank is ambiguous because of its role in the model.  We need to refine this only
            // for the purpose of dealing with recycle mixers, so by-pass the standard algorithm.
            AddRecycleMixers(this);

            Furnace.MessageType messageType = base.SimulateBranch(simulationCount, error);

            // Count number of iterations of the internal recycles.  One possible cause of non-convergence is a manual change
            // triggering a chain of iterations that appear to be stuck in an infinite loop but is simply very slow convergence.
            int recycleIterations = 0;

            // Now solve the recycles
            if (this.FlowsheetModel.PlantSettings.NestedInternalRecycles)
            {
                // 24.0: Solve the recycles from downstream to upstream because it maintains more readily the
                // composition-splitter configuration.  The problem is with nested recycles where the variables in the outer recycle
                // have a tendency to converge before the inner recycle expressions are evaluated.
                EquipmentNodeBase[] nodes = new EquipmentNodeBase[_recycleMixers.Count];
                // Keys are copied into an array so the walk can step back and forth by index; it
                // starts at the last key and moves towards index 0, so the result depends on the
                // dictionary's key order.
                _recycleMixers.Keys.CopyTo(nodes, 0);

                // Iterate through the nodes
                int iNode = nodes.Length - 1;
                // The index can rise again after a recycle is re-simulated, so this loop ends only
                // when every mixer of every node stops needing a close or reaches the iteration
                // limit.
                while (iNode >= 0)
                {
                    // Check for any internal recycles where there are internal recycles within the inner recycle, which indicates 
                    // a "nested" configuration anbd this is handled with a different algorithm.

                    bool outerConverged = false;
                    int j = 0;
                    InternalRecycleNode[] mixers = _recycleMixers[nodes[iNode]];

                    // Every re-simulation raises IterationCount towards CloseRecyclesIterations,
                    // which is what bounds this loop even when a recycle never converges.
                    while (j < mixers.Length)
                    {
                        outerConverged = false;
                        var mixer = mixers[j];

                        if (mixer.NeedToClose && mixer.IterationCount < FlowsheetModel.PlantSettings.CloseRecyclesIterations)
                        {
                            messageType = EquipmentNodeBase.CombineErrors(messageType, nodes[iNode].SimulateBranch(simulationCount, error));
                            recycleIterations++;

                            outerConverged = true;

                            // if the inner loop changes we need to go back to the outer loop and simulate it again
                            // if the iteration count already exceeded the limit or is 0,1 we didn't change anything in the inner loop
                            // so we don't need to go back; otherwise we need to go back to the outer loop one iteration back and re-solve
                            // if the outer loop still not resolved (nestedRecycle) then go back one more to check all inner loops
                            j = Math.Max(0, j - 1);
                        }
                        else
                        {
                            // Reset iteration count (for repeated simulations)
                            mixer.IterationCount = 0;
                            j++;
                        }
                    }

                    if (outerConverged)
                    {
                        // if the loop is inner loop loop back to last time because we have to simulate the outer loop again
                        // otherwise go back one time so we can simulate inner loop directly
                        iNode = Math.Min(nodes.Length - 1, iNode + 1);
                    }
                    else
                    {
                        iNode--;
                    }
                }
            }
            else
            {
                // Each pass re-simulates only the first node found with an open recycle and then
                // starts over, so the loop ends only when no mixer both needs closing and is under
                // the iteration limit.
                bool converged;
                do
                {
                    converged = false;

                    // Check each mixer and identify any internal mixer that requires iteration
                    foreach (EquipmentNodeBase downStreamNode in _recycleMixers.Keys)
                    {
                        foreach (InternalRecycleNode mixer in _recycleMixers[downStreamNode])
                        {
                            if (mixer.NeedToClose && mixer.IterationCount < FlowsheetModel.PlantSettings.CloseRecyclesIterations)
                            {
                                messageType = EquipmentNodeBase.CombineErrors(messageType, downStreamNode.SimulateBranch(simulationCount, error));
                                recycleIterations++;

                                // If only one mixer it is possible that we can go straight to simulating the core from here
                                converged = true;
                                // This break leaves only the inner loop; the outer foreach keeps
                                // going, so one pass can re-simulate several different nodes.
                                break;
                            }
                        }
                    }
                }
                while (converged);
            }

            if (error != null)
            {
                error(Furnace.MessageType.None, "Total internal recycle solves: " + recycleIterations.ToString(), null);
            }

            // Check convergence of the mixers
            foreach (EquipmentNodeBase downStreamNode in _recycleMixers.Keys)
            {
                foreach (InternalRecycleNode mixer in _recycleMixers[downStreamNode])
                {
                    // A mixer that still needs closing here has hit the iteration limit, so it is
                    // reported as a warning and not as an error.
                    if (mixer.NeedToClose)
                    {
                        messageType = EquipmentNodeBase.CombineErrors(messageType, Furnace.MessageType.Warning);
                        if (error != null)
                        {
                            error(Furnace.MessageType.Warning, string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.InternalRecycleNotConverged, mixer.Name), this);
                        }
                        else
                        {
                            // With no error handler the first recycle that has not converged ends
                            // the check early, and the Warning is already in messageType.
                            return messageType;
                        }
                    }
                }
            }

            return messageType;
        }

        /// <summary>
        /// Simulate the furnace bank node.
        /// </summary>
        /// <param name="error">Error handler.</param>
        /// <returns>Any warings or errors.</returns>
        internal override Furnace.MessageType Simulate(EquipmentNodeErrorDelegate error)
        {
            try
            {
                if (IsValidSubFlowsheet)
                {
                    MassFlowCollection totalFlow = CalculatedCurrentFullMassComposition;
                    double totalMassFlowRate = 0;

                    double feedCost = 0;

                    totalFlow.BeginUpdate();

                    try
                    {
                        foreach (FeedNodeBase feedNode in FeedNodes)
                        {
                            // Feeds must be simulated before the manifold, and the manifold before
                            // the furnaces, because each step uses the flows from the step before.
                            feedNode.Simulate(error);
                        }

                        ManifoldNode.Simulate(error);

                        foreach (EquipmentNodeBase node in FeedNodes)
                        {
                            if (node is FeedStreamNode) //will only sum up true FeedStreamNode, ethane return , propane return etc not included
                                feedCost += (node as FeedStreamNode).FeedCost.CurrentValue * node.CalculatedCurrentFeedFlowRate;
                        }

                        // Clear accumulating mass flows
                        for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                        {
                            totalFlow[i] = 0;
                        }

                        foreach (FurnaceNode furnaceNode in FurnaceNodes)
                        {
                            furnaceNode.Simulate(error);

                            for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                            {
                                totalFlow[i] += furnaceNode.OutputMassFlow[i];
                            }
                        }
                    }
                    finally
                    {
                        totalFlow.EndUpdate();
                    }

                    // Aggregate results
                    for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                    {
                        totalMassFlowRate += totalFlow[i];
                    }


                    // Store results in datums
                    EstimatedTotalMassFlowDatum.CurrentValue = totalMassFlowRate;

                    CompositionFraction composition = EstimatedCurrentFullComposition;
                    composition.BeginUpdate();
                    try
                    {
                        for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                        {
                            // A total outlet flow of zero makes every fraction NaN.
                            composition[i] = totalFlow[i] / totalMassFlowRate;
                        }
                    }
                    finally
                    {
                        composition.EndUpdate();
                    }

                    FeedCost.CurrentValue = feedCost / CalculatedCurrentFeedFlowRate;

                    if (this.NumberStreams == 1)
                    {
                        // With one stream all of the output goes to it; with several, each furnace
                        // adds its output to the stream named by its OutletStream.
                        totalFlow.CopyTo(Downstream[0].CalculatedCurrentFullMassComposition);
                    }
                    else
                    {

                        for (int stream = 0; stream < this.NumberStreams; stream++)
                        {
                            MassFlowCollection downFlow = Downstream[stream].CalculatedCurrentFullMassComposition;

                            downFlow.BeginUpdate();
                            try
                            {
                                for (int i = 0; i < downFlow.Count; i++)
                                {
                                    downFlow[i] = 0;
                                }
                            }
                            finally
                            {
                                downFlow.EndUpdate();
                            }
                        }

                        foreach (FurnaceNode furnaceNode in FurnaceNodes)
                        {
                            MassFlowCollection downFlow = Downstream[furnaceNode.OutletStream].CalculatedCurrentFullMassComposition;
                            downFlow.BeginUpdate();
                            try
                            {
                                for (int i = 0; i < downFlow.Count; i++)
                                {
                                    downFlow[i] += furnaceNode.OutputMassFlow[i];
                                }
                            }
                            finally
                            {
                                downFlow.EndUpdate();
                            }
                        }
                    }
                }
                else
                {
                    // Downstream composition
                    CompositionFraction composition = EstimatedCurrentFullComposition;
                    MassFlowCollection totalFlow = CalculatedCurrentFullMassComposition;
                    double totalMassFlowRate = EstimatedTotalMassFlowDatum.CurrentValue;
                    try
                    {
                        totalFlow.BeginUpdate();
                        for (int i = 0; i < composition.Count; i++)
                        {
                            totalFlow[i] = totalMassFlowRate * composition[i];
                        }
                    }
                    finally
                    {
                        totalFlow.EndUpdate();
                    }

                    if (this.NumberStreams == 1)
                    {
                        totalFlow.CopyTo(Downstream[0].CalculatedCurrentFullMassComposition);
                    }
                    else
                    {
                        for (int stream = 0; stream < this.NumberStreams; stream++)
                        {
                            MassFlowCollection downFlow = Downstream[stream].CalculatedCurrentFullMassComposition;
                            for (int i = 0; i < downFlow.Count; i++)
                            {
                                // Without a sub-flowsheet the estimated flow is split evenly; for
                                // example 900 kg/hr over 3 streams gives 300 each.
                                downFlow[i] = totalFlow[i] / NumberStreams;
                            }
                        }
                    }
                }

                return Furnace.MessageType.None;
            }
            catch (Exception e)
            {
                // Any failure is wrapped with this node so the caller can see which equipment
                // failed.
                throw new SimulationException(e, this);
            }
        }


        /// <summary>
        /// This models loss of pressure across the feed drum which affects the selection of the feed pump to be used.  Note that for
        /// a furnace bank with multiple feed drums, the equations are managed by the feed nodes so do not need to be called here.
        /// </summary>
        internal override Furnace.MessageType CalculateDerivedFromMassFlows(EquipmentNodeErrorDelegate error)
        {
            Furnace.MessageType messageType = base.CalculateDerivedFromMassFlows(error);

            if (IsValidSubFlowsheet)
            {
                foreach (FeedNodeBase feedNode in FeedNodes)
                {
                    messageType = EquipmentNodeBase.CombineErrors(messageType, feedNode.CalculateDerivedFromMassFlows(error));
                }

                messageType = EquipmentNodeBase.CombineErrors(messageType, ManifoldNode.CalculateDerivedFromMassFlows(error));

                foreach (FurnaceNode furnaceNode in FurnaceNodes)
                {
                    messageType = EquipmentNodeBase.CombineErrors(messageType, furnaceNode.CalculateDerivedFromMassFlows(error));
                }
            }

            return messageType;
        }

        /// <summary>
        /// Calculate some nice looking value datums for aggregated feedstream cost and product node values - just cosmetic
        /// </summary>
        public Furnace.MessageType CalculateGlobals(EquipmentNodeErrorDelegate error)
        {
            Furnace.MessageType messageType = Furnace.MessageType.None;

            double totalInput = 0;
            double totalOutput = 0;


            if (IsValidSubFlowsheet)
            {
                // 24.1: Integrated version
                foreach (FeedNodeBase attachedNode in FeedNodes)
                {
                    // Cost of the feeds 
                    if (attachedNode is FeedStreamNode feedNode)
                    {
                        totalInput += feedNode.FeedTotalCost.CurrentValue;
                    }
                }
            }
            else
            {
                totalInput += FeedCost.CurrentValue * this.CalculatedCurrentFeedFlowRate;
            }

            // Mixer feed costs and reactant costs count as inputs and product values count as
            // outputs, across the whole flowsheet and not only this bank.
            foreach (EquipmentNodeBase node in this.FlowsheetModel)
            {
                var mixNode = node as MixingNode;
                var multimixerNode = node as MultiMixerNode;
                if (mixNode != null)
                {
                    totalInput += mixNode.MixStreamTotalCostDatum.CurrentValue;
                }
                else if (multimixerNode != null)
                {
                    foreach (var input in multimixerNode.MixingStreams)
                    {
                        totalInput += input.MixStreamTotalCostDatum.CurrentValue;
                    }
                }
                else if (node is ProductNode prodNode)
                {
                    totalOutput += prodNode.ProductTotalValueDatum.CurrentValue;
                }
                else if (node is FedMultiReactorNode reactant)
                {
                    // n-pentane is an "input" for cost purpose
                    totalInput += reactant.ReactantStreamTotalCostDatum.CurrentValue;
                }
            }

            this._totalCost.CurrentValue = totalInput;
            this._totalValue.CurrentValue = totalOutput;
            // A negative value means the inputs cost more than the products are worth.
            this._nettValue.CurrentValue = totalOutput - totalInput;

            return messageType;
        }


        /// <summary>
        /// Check that what has been setup is valid - logical errors only!!!
        ///   Estimated flow and composition must be valid when no usable sub-flowsheet exists
        ///   The furnace bank must have furnaces, feed streams, headers and valid header connections
        ///   At least one product node must have a value
        /// </summary>
        /// <returns>Set of flags indicating type of errors encountered</returns>
        internal override Furnace.MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            Furnace.MessageType severity = base.PreCheck(error);

            // Check that the flow / composition makes any sense whatsoever
            if (!IsValidSubFlowsheet || !FlowsheetModel.FurnaceWrapper.IsHeaderValid)
            {
                // Zero flow is allowed and only a negative flow is an error.
                if (EstimatedTotalMassFlowDatum.CurrentValue < 0)       //0 flowrate is fine (during run but not required)
                {
                    severity = EquipmentNodeBase.CombineErrors(severity, Furnace.MessageType.Error);
                    error(Furnace.MessageType.Error, string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.FurnaceBank1, Name), this);
                }

                severity = EquipmentNodeBase.CombineErrors(severity, EstimatedCurrentFullComposition.CheckOk(error, this, Properties.Resources.Feed));

                if (FlowsheetModel.FurnaceWrapper != null && FlowsheetModel.FurnaceWrapper.FurnaceBank != null)
                {
                    var bank = FlowsheetModel.FurnaceWrapper.FurnaceBank;

                    if (bank.Furnaces.Count == 0)
                    {
                        severity = EquipmentNodeBase.CombineErrors(severity, Furnace.MessageType.Error);
                        error(Furnace.MessageType.Error, Properties.Resources.NoFurnacesInFurnaceBank, this);
                    }

                    if (bank.FeedStreams.Count == 0)
                    {
                        severity = EquipmentNodeBase.CombineErrors(severity, Furnace.MessageType.Error);
                        error(Furnace.MessageType.Error, Properties.Resources.NoFeedstreamsInFurnaceBank, this);
                    }

                    if (bank.FeedHeaders.Count == 0)
                    {
                        severity = EquipmentNodeBase.CombineErrors(severity, Furnace.MessageType.Error);
                        error(Furnace.MessageType.Error, Properties.Resources.NoHeadersInFurnaceBank, this);
                    }

                    if (!bank.FurnaceHeaderConnections.IsValid)
                    {
                        severity = EquipmentNodeBase.CombineErrors(severity, Furnace.MessageType.Error);
                        error(Furnace.MessageType.Error, Properties.Resources.HeaderConnectionsNonZero, this);
                    }
                    else if (bank.LineUps.Count == 0)
                    {
                        // A default lineup is generated only when the header connections are
                        // valid; so this check can change the bank as well.
                        bank.GenerateDefaultLineUp();
                    }
                }
            }

            var productNodeFound = false;
            foreach (var n in this.FlowsheetModel)
            {
                ProductNode productNode = n as ProductNode;
                // At least one product with a value other than zero is needed, or the margin has
                // nothing to value.
                if (productNode != null && productNode.ProductValue != 0)
                {
                    productNodeFound = true;
                    break;
                }
            }

            if (!productNodeFound)
            {
                severity = EquipmentNodeBase.CombineErrors(severity, Furnace.MessageType.Error);
                error(Furnace.MessageType.Error, Properties.Resources.NoProductValues, null);
            }

            return severity;

        }

        #endregion


        #region Load/Save

        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("description", Description);
            writer.WriteAttributeString("feedStreamName", FeedStreamName);

            // Do not save source/target information
            Datums.WriteXml(writer, false, false);

            // Solver configuration
            _solver.WriteXml(writer);

            // 24.0: Add the sub-flowsheet ...
            if (IsValidSubFlowsheet)
            {
                writer.WriteStartElement("subFlowsheet");
                FurnaceWrapper.WriteXml(this, writer);
                writer.WriteEndElement();
            }
        }

        internal override void ReadXml(XPathNavigator reader)
        {
            base.ReadXml(reader);

            _solver.ReadXml(reader.SelectSingleNode("solver"));

            // 24.0: Cache the sub-flowsheet in case the gui is switched off and needs to be restored later ...
            _cachedSubFlowSheetXml = reader.SelectSingleNode("subFlowsheet");

            // Determine whether or not a sub flowsheet exists and whether or not it is valid for use
            SetNumberStreams(Math.Max(1, Convert.ToInt32(reader.Evaluate("count(node)"), System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Datums are recreated when the furnaces/feeds are reconfigured
        /// </summary>
        protected override void InitDatumCollection()
        {
            Datums = DatumCollection.Create(this, "furnaceBank");
        }

        /// <summary>
        /// Datums are recreated when the furnaces/feeds are reconfigured
        /// </summary>
        protected override void AddDatumsToCollection()
        {
            base.AddDatumsToCollection();

            // Set up essential datums if not already set
            if (_feedCost == null)
            {
                _feedCost = DoubleScalarDatum.Create(this.FlowsheetModel.DataModel, "furnaceBank.feedCost", DatumBehaviour.CalculatedInput, this, true, true);
            }

            if (_estMassFlowRateDatum == null)
            {
                // Only allow editing of the est mass flow/composition when no sub-flowsheet exists
                _estMassFlowRateDatum = DoubleScalarDatum.Create(this.FlowsheetModel.DataModel, "furnaceBank.estimatedMassFlowRate", DatumBehaviour.CalculatedInput, this, !IsValidSubFlowsheet, true);
            }
            else
            {
                // Existing datums keep their values and only their editability is switched, so
                // user edits survive a reconfiguration.
                _estMassFlowRateDatum.UserEditable = !IsValidSubFlowsheet;
            }

            if (_estFullCompositionDatum == null)
            {
                // Only allow editing of the est mass flow/composition when no sub-flowsheet exists
                _estFullCompositionDatum = CompositionFractionListDatum.Create(this.FlowsheetModel.DataModel, "furnaceBank.composition", DatumBehaviour.CalculatedInput, this, !IsValidSubFlowsheet, true, false, null);
                _estFullCompositionDatum.Name = Ethylene.Downstream.Properties.Resources.EstComposition;
                _estFullCompositionDatum.Description = Ethylene.Downstream.Properties.Resources.EstimatedFullFeedComposition;
            }
            else
            {
                _estFullCompositionDatum.UserEditable = !IsValidSubFlowsheet;
            }

            if (_estCompositionDatum == null)
            {
                // Only allow editing of the est mass flow/composition when no sub-flowsheet exists
                _estCompositionDatum = new MassFractionCompositionDatum("furnaceBank.EstimatedComposition", Ethylene.Downstream.Properties.Resources.EstComposition, Ethylene.Downstream.Properties.Resources.EstimatedFeedComposition, DatumBehaviour.CalculatedInput, this, Units.FractionPercent, !IsValidSubFlowsheet, true);
                _estCompositionDatum.FullCompositionDatum = _estFullCompositionDatum;
            }
            else
            {
                _estCompositionDatum.UserEditable = !IsValidSubFlowsheet;
            }

            // With a valid sub-flowsheet these values are solver results, so they are set to
            // Intermediate; without one they go back to user inputs.
            if (IsValidSubFlowsheet)
            {
                // Calculate estimated flow/composition from subflowsheet so only let solver solve and wipe out any user edits
                ParameterDatumSupport.SetDatumBehaviourType(_feedCost, DatumBehaviour.Intermediate);
                ParameterDatumSupport.SetDatumBehaviourType(_estMassFlowRateDatum, DatumBehaviour.Intermediate);
                ParameterDatumSupport.SetDatumBehaviourType(_estCompositionDatum, DatumBehaviour.Intermediate);
                ParameterDatumSupport.SetDatumBehaviourType(_estFullCompositionDatum, DatumBehaviour.Intermediate);
            }
            else
            {
                // Set them back to default calculated input values
                ParameterDatumSupport.SetDatumBehaviourType(_feedCost, DatumBehaviour.CalculatedInput);
                ParameterDatumSupport.SetDatumBehaviourType(_estMassFlowRateDatum, DatumBehaviour.CalculatedInput);
                ParameterDatumSupport.SetDatumBehaviourType(_estCompositionDatum, DatumBehaviour.CalculatedInput);
                ParameterDatumSupport.SetDatumBehaviourType(_estFullCompositionDatum, DatumBehaviour.CalculatedInput);
            }

            var feedCost = _feedCost;

            Datums.AddDatum(feedCost);
            Datums.AddDatum(_estMassFlowRateDatum);
            Datums.AddDatum(_estCompositionDatum);

            // New datums introduced for margin calcs 
            // Output pressure should be schedulable for purposes of plant downstream simulation
            // Is bad for simulation but keeps downstream models working as a simulation but only for subflowsheet model. 
            // Possibly should consider a separate output pressure datum for each output stream
            // in case downstream furnaces diverge in time with upstream furnaces but probably won't be an issue
            Datums.AddDatum(_outletPressure = _outletPressure ?? DoubleScalarDatum.Create(this.FlowsheetModel.DataModel, "furnaceBank.outletPressure", DatumBehaviour.Schedulable, this, true, true));

            Datums.AddDatum(_totalValue = _totalValue ?? DoubleScalarDatum.Create(this.FlowsheetModel.DataModel, "furnaceBank.totalValue", DatumBehaviour.Output, this, true, true));                    //What's out - all splits, other valuable stream from coil outlet to backend
            Datums.AddDatum(_totalCost = _totalCost ?? DoubleScalarDatum.Create(this.FlowsheetModel.DataModel, "furnaceBank.totalCost", DatumBehaviour.Output, this, true, true));                //What's going in feed + pumparounds
            Datums.AddDatum(_nettValue = _nettValue ?? DoubleScalarDatum.Create(this.FlowsheetModel.DataModel, "furnaceBank.nettValue", DatumBehaviour.Output, this, true, true));           //How much is made feedcost and product values over a run


            DatumCollection group;


            Datums.AddDatum(Solver.Datums);

            if (_feedNodes.Count > 0)
            {
                group = new DatumCollection(
                    "feedStreams",
                    Ethylene.Downstream.Properties.Resources.FeedStreams,
                    Ethylene.Downstream.Properties.Resources.FeedsToFurnaceBank,
                    this,
                    this.FlowsheetModel);

                Datums.AddDatum(group);

                foreach (FeedNodeBase feedNode in _feedNodes)
                {
                    // Split datums are refreshed against the current furnace list before the feed
                    // datums are grouped.
                    feedNode.AddStreamSplitDatums(_furnaceNodes);

                    group.AddDatum(feedNode.Datums);
                }
            }

            if (_manifoldNode != null)
            {
                Datums.AddDatum(_manifoldNode.Datums);
            }

            if (_furnaceNodes.Count > 0)
            {
                group = new DatumCollection(
                    "furnaces",
                    Ethylene.Downstream.Properties.Resources.Furnaces,
                    Ethylene.Downstream.Properties.Resources.FurnacesInBank,
                    this,
                    this.FlowsheetModel);

                Datums.AddDatum(group);

                foreach (FurnaceNode furnaceNode in _furnaceNodes)
                {
                    group.AddDatum(furnaceNode.Datums);
                }
            }

            if (_manifoldNode != null)
            {
                foreach (var unitSet in this.FlowsheetModel.Keys)
                {
                    // Control units are set on the furnaces for every unit set the flowsheet
                    // holds.
                    _manifoldNode.SetFurnacesControlUOM(unitSet);
                }
            }

        }

        #region These 3 are only valid AFTER full subflowsheet simulation

        /// <summary>
        /// Returns the calculated current composition.
        /// </summary>
        public CompositionFraction EstimatedCurrentFullComposition
        {
            get
            {
                return _estCompositionDatum.FullCompositionDatum.CurrentValue;
            }
        }

        /// <summary>
        /// Return the feed stream cost on per kg basis, to be used to calculate the margin.
        /// </summary>
        public DoubleScalarDatum FeedCost
        {
            get
            {
                return _feedCost;
            }
        }

        /// <summary>
        /// The total mass flowrate in kg/hr (if there is a subflowsheet this is also the total flowrate into the subflowsheet overall)
        /// </summary>
        public DoubleScalarDatum EstimatedTotalMassFlowDatum
        {
            get
            {
                return _estMassFlowRateDatum;
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Set the number of streams.
        /// </summary>
        /// <param name="numberStreams">The number of streams output by the furnace.</param>
        public void SetNumberStreams(int numberStreams)
        {
            base.SetNumberStreams(numberStreams);
        }

        /// <summary>
        /// Re-cache all feed streams and furnaces
        /// </summary>
        public void RefreshCachedObjects()
        {            
            // cached lineup may be wrong, refresh it
            if (FlowsheetModel.FurnaceWrapper != null)
            {
                // The lineup cache is cleared before furnaces and feeds refresh, because they may
                // read the lineup.
                FlowsheetModel.FurnaceWrapper.ClearLineupCache();
            }

            foreach (FurnaceNode furnace in FurnaceNodes)
            {                
                furnace.RefreshCachedObjects();
            }

            foreach (FeedNodeBase feed in FeedNodes)
            {
                feed.RefreshCachedObjects();
            }

            if (_manifoldNode != null)
            {
                // The manifold lineup datum is rebuilt last, after the furnaces and feeds have
                // been refreshed.
                _manifoldNode.RebuildLineupDatum();
            }
        }
    }
}
