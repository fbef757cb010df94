/*
 * Models a splitter that divides one feed into an ordered list of product streams, in two ways: a
 * sequential simulation and a set of solver equations. Each SplitterStream at position s is paired
 * with the downstream connection at the same index, and the last stream always takes whatever flow
 * is left. BuildEquationsPhase1 must run before GetSolvedValues, because it fills the per-stream
 * flow-variable map that GetSolvedValues reads back. The methods that add, insert, remove and load
 * streams keep the stream list, the downstream slots and the datum collection in step. Each of
 * them clears the flowsheet equations so the equations are rebuilt for the new stream set.
 */
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths.Nlp;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace BelneLia.Ethylene.Downstream
{
	public class MultiStreamSplitNode : EquipmentNodeBase
	{
        /// <summary>
        /// Ordered product streams; the index of each entry is also the index of its downstream
        /// connection and its datums, so every change to this list is paired with matching changes
        /// to Downstream and Datums.
        /// </summary>
        SplitterStreamCollection _splitStreams = new SplitterStreamCollection();

        /// <summary>
        /// Starts with two product streams, added through AddSplitStream so their stream count,
        /// owner node and datums are registered like any later stream.
        /// </summary>
        public MultiStreamSplitNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel)
        {
            // Add 2 product streams
            AddSplitStream(new SplitterStream());
            AddSplitStream(new SplitterStream());

            Description = Resources.MultiSplitterName;
            DefaultNamePrefix = Resources.PrefixStreamSplit;
        }

        #region DrawingInit

        /// <summary>
        /// Used by Drawing subsystem to process additional initialization parameters for the object.
        /// This is unique to each Drawing, typically containing EndPoints, and can have multiple Drawings per EquipmentNode.
        /// </summary>
        protected override void DrawingInit()
        {
            IconShadow iconShadow;

            // The icon shadow is cached per runtime type, so only the first instance of each type
            // builds it from the splitter resource and later instances share that object.
            if (!ClassIconShadowCache.TryGetValue(GetType(), out iconShadow))
            {
                iconShadow = new IconShadow(Resources.Splitter);
                ClassIconShadowCache.Add(GetType(), iconShadow);
            }
            InitIconShadow(iconShadow);
        }
        #endregion

		#region Equations

        // we don't use the case where the balance equation contains all composition variables
        private NlpEquation _balanceEquation;
        /// <summary>
        /// Cached per build; reset at the start of BuildEquationsPhase1 and created lazily by the
        /// getter below.
        /// </summary>
        private NlpEquation _splitEquation;
        /// <summary>
        /// Holds the feed total mass flow variable once GetTotalFlowVariable has built it; it is
        /// null again at the start of each build.
        /// </summary>
        private NlpVariable _totalFlowVariable;

        /// <summary>
        /// Creates one shared equation per build whose terms are the split fractions and whose
        /// right-hand side is 1. With two streams it reads f1 + f2 = 1, so fractions of 0.3 and 0.7
        /// satisfy it.
        /// </summary>
        private NlpEquation GetBalanceEquation(EquipmentNodeEquationSupport equations)
        {
            if (_balanceEquation == null)
            {
                _balanceEquation = equations.CreateEquation(this,
                                                            Names.Combine(EquationPrefix, "BALANCE"),
                                                            NlpEquationType.Equal,
                                                            1d);
            }

            return _balanceEquation;
        }

        /// <summary>
        /// Lazily creates an equation named SPLIT with right-hand side 0 and returns the same
        /// instance on later calls within the build.
        /// </summary>
        private NlpEquation GetSplitEquation(EquipmentNodeEquationSupport equations)
        {
            if (_splitEquation == null)
            {
                _splitEquation = equations.CreateEquation(this,
                                                          Names.Combine(EquationPrefix, "SPLIT"),
                                                          NlpEquationType.Equal,
                                                          0d);
            }

            return _splitEquation;
        }

        private NlpVariable GetTotalFlowVariable(EquipmentNodeEquationSupport equations)
        {
            if (_totalFlowVariable == null)
            {
                // get the build done for us - sets up the equation variables
                equations.BuildMassFlowSumVariable(this);
                // BuildMassFlowSumVariable leaves the summed feed flow variable in
                // EquationVariables.TotalFlow, which is cached here so every split equation
                // multiplies by the same variable.
                _totalFlowVariable = EquationVariables.TotalFlow;
            }

            return _totalFlowVariable;
        }

        /// <summary>
        /// Maps each split stream to its product mass flow variable, or to null when the stream has
        /// none; GetSolvedValues uses it to report achieved flows.
        /// </summary>
        private Dictionary<SplitterStream, NlpVariable> _massFlowVariables;

        internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            NlpVariable productFlowVariable;
            NlpEquation equation;
            NlpVariable productSplitFractionVariable = null;

            // The caches are cleared so that this build creates fresh equations and variables
            // instead of reusing objects left over from an earlier build.
            _massFlowVariables = new Dictionary<SplitterStream, NlpVariable>();
            _totalFlowVariable = null;
            _balanceEquation = _splitEquation = null;

            // PIMS mode removes the min/max penalty limits from limited streams and widens the
            // bounds of schedulable fixed-flow variables.
            bool usePIMSMode = equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS;

            // composition
            Downstream[0].EquationVariables = new CompositionVariableCollection();
            Downstream[1].EquationVariables = new CompositionVariableCollection();
            for (var s = 0; s < _splitStreams.Count; s++)
            {
                SplitterStream splitStream = _splitStreams[s];
                Downstream[s].EquationVariables = new CompositionVariableCollection();
                // A product composition variable is made only for components that have a feed
                // composition variable. Its bounds are -1 to 500 and it starts at half the feed
                // default, floored at 0; for example, a feed default of 0.8 gives 0.4.
                for (int c = 0; c < CompositionDataCollection.Components.Count; c++)
                {
                    if (EquationVariables[c] != null)
                    {
                        Downstream[s].EquationVariables[c] = equations.CreateVariable(this,
                                                                                      Downstream[s].EquationCompositionVariableName(c),
                                                                                      -1d,
                                                                                      500d,
                                                                                      Math.Max(0d, EquationVariables[c].Default / 2d));
                    }
                }
            }

            // Input collection of values that are known before solving: scheduled flows and
            // fractions plus the min/max limit variables.
            NlpDictionary collectionIn = equations.CreateCollection(this,
                                                                    Names.Combine(EquationPrefix, "OP", "IN"),
                                                                    NlpDictionary.TransferDirection.Input);
            // The output collection is created only when a stream actually yields an OUT variable,
            // so a split with no such stream never creates it.
            NlpDictionary collectionOut = null;

            for (var s = 0; s < _splitStreams.Count; s++)
            {
                // The last stream needs a flow variable even when it is neither limited nor
                // scheduled, because its flow is whatever the balance leaves.
                var isLast = s == _splitStreams.Count - 1;
                SplitterStream splitStream = _splitStreams[s];

                // Limited streams get a free OUT flow variable between -1 and 500 that starts at
                // the stream's set mass flow; the solver chooses its value within the soft limits
                // below.
                if (splitStream.SchedulableSplitValue == SplitFlowValueType.Limited)
                {
                    productFlowVariable = equations.CreateVariable(this,
                                                                   Names.Combine(EquationPrefix, splitStream.Name, Names.TotalFlow, "OUT"),
                                                                   -1d,
                                                                   500d,
                                                                   splitStream.SplitMassFlow);

                    if (!usePIMSMode)
                    {
                        if (collectionOut == null)
                        {
                            collectionOut = equations.CreateCollection(this,
                                                                       Names.Combine(EquationPrefix, "OP", "OUT"),
                                                                       NlpDictionary.TransferDirection.Output);
                        }

                        collectionOut.Add(productFlowVariable);
                        double penalty;
                        NlpVariable limit;

                        #region mass flow minimum
                        // An unknown minimum becomes 0. The limit variable's bounds and value are
                        // all set to the minimum, so it acts as a constant that the LinkAdd call
                        // ties to the MinimumFlow datum.
                        double min = splitStream.MinimumFlow.HasCurrentState(DatumState.Unknown) ? 0d : splitStream.MinimumFlow.CurrentValue;
                        // The weight passed below is 1 / penalty = 0.1. The settings decide
                        // whether the deviation below the minimum is penalised linearly or squared
                        // in the operational penalty equation.
                        penalty = 10d;
                        limit = equations.CreateVariable(this,
                                                         Names.Combine(productFlowVariable.Name, "MIN"),
                                                         min, min, min,
                                                         productFlowVariable.Typical);     // overrule the variable value definitions, only come into action if all limits are set
                        equations.LinkAdd(limit, splitStream.MinimumFlow, 0);
                        collectionIn.Add(limit);       // need to add it to our collection If we want dependence
                        productFlowVariable.AddMinimum(limit,
                                                       1d / penalty,
                                                       PenaltyDeviation.Subtract,
                                                       equations.OperationalPenaltyEquation,
                                                       FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared
                                                           ? PenaltyMode.Squared
                                                           : PenaltyMode.Linear);
                        #endregion
                        #region mass flow maximum
                        // add our maximum mass flow constraint
                        double max = splitStream.MaximumFlow.HasCurrentState(DatumState.Unknown) ? 500d : splitStream.MaximumFlow.CurrentValue;
                        // An unknown maximum becomes 500, matching the flow variable's upper
                        // bound. The limit is built and penalised the same way as the minimum,
                        // with weight 0.1.
                        penalty = 10d;
                        limit = equations.CreateVariable(this, Names.Combine(productFlowVariable.Name, "MAX"),
                                                         max, max,
                                                         max,
                                                         productFlowVariable.Typical);     // overrule the variable value definitions, only come into action if all limits are set
                        equations.LinkAdd(limit, splitStream.MaximumFlow, 0);
                        collectionIn.Add(limit);       // need to add it to our collection If we want dependence
                        productFlowVariable.AddMaximum(limit,
                                                       1d / penalty,
                                                       PenaltyDeviation.Subtract,
                                                       equations.OperationalPenaltyEquation,
                                                       FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared
                                                           ? PenaltyMode.Squared
                                                           : PenaltyMode.Linear);
                        #endregion
                    }
                    else
                    {
                        // In PIMS mode the limited flow has no min/max penalties and is treated as
                        // an input value instead of an output.
                        collectionIn.Add(productFlowVariable);      // add our schedulable mass flow all proably the same thing now...
                    }
                    
                }
                else if (splitStream.SplitterType == SplitType.FixedFlow && splitStream.SchedulableSplitValue == SplitFlowValueType.Schedulable)
                {
                    // A scheduled fixed flow is an input variable. Outside PIMS mode its bounds
                    // are pinned to SplitMassFlow (a flow of 20 gives bounds 20 to 20); in PIMS
                    // mode it may range from -1 to 500.
                    productFlowVariable = equations.CreateVariable(this,
                                                                   Names.Combine(EquationPrefix, splitStream.Name, Names.TotalFlow, "IN"),
                                                                   usePIMSMode ? -1d : splitStream.SplitMassFlow,
                                                                   usePIMSMode ? 500d : splitStream.SplitMassFlow,
                                                                   splitStream.SplitMassFlow);
                    collectionIn.Add(productFlowVariable);      // add our schedulable mass flow
                }
                // last streams up know gets implied
                else if (isLast)
                {
                    // Last stream mass flow is implied from remaining mass balance
                    productFlowVariable = equations.CreateVariable(this,
                                                                   Names.Combine(EquationPrefix, splitStream.Name, Names.TotalFlow, "OUT"),
                                                                   -1d,
                                                                   500d,
                                                                   splitStream.SplitMassFlow);
                    if (collectionOut == null)
                    {
                        collectionOut = equations.CreateCollection(this,
                                                                    Names.Combine(EquationPrefix, "OP", "OUT"),
                                                                    NlpDictionary.TransferDirection.Output);
                    }

                    collectionOut.Add(productFlowVariable);
                }
                else
                {
                    // Streams given a fixed flow or fraction that are not last have no flow
                    // variable; GetSolvedValues then reports their set SplitMassFlow.
                    productFlowVariable = null;
                }
              
                // Dictionary.Add throws on a repeated key; the streams are distinct because
                // AddSplitStream and InsertSplitStream reject duplicates.
                _massFlowVariables.Add(splitStream, productFlowVariable);

                switch (splitStream.SplitterType)
                {
                    case SplitType.FixedFraction:
                        // inlet/outlet mass flow fraction equation, otherwise PIMS fraction is schedulable
                        if (splitStream.SchedulableSplitValue != SplitFlowValueType.Fixed)
                        {
                            // A limited fraction is free between 0 and 1 and starts at the
                            // stream's SplitFraction, so the solver can move it.
                            if (splitStream.SchedulableSplitValue == SplitFlowValueType.Limited)       // here we have to add an equation to calculate OUT once IN is calculated
                            {
                                productSplitFractionVariable = equations.CreateVariable(this,
                                                                                        Names.Combine(EquationPrefix, splitStream.Name, "SPLIT", "OUT"),
                                                                                        0d, 1d, splitStream.SplitFraction,
                                                                                        0.5);
                            }
                            else                                                  // here IN is calcualted and OUT will be implied
                            {
                                // A scheduled fraction is pinned: its lower bound, upper bound and
                                // value all equal SplitFraction.
                                productSplitFractionVariable = equations.CreateVariable(this,
                                                                                        Names.Combine(EquationPrefix, splitStream.Name, "SPLIT", "IN"),
                                                                                        splitStream.SplitFraction, splitStream.SplitFraction,
                                                                                        splitStream.SplitFraction,
                                                                                        0.5);
                            }

                            // Only scheduled fractions are linked to the SplitFractionDatum and
                            // added to the input collection.
                            if (splitStream.SchedulableSplitValue == SplitFlowValueType.Schedulable)  // only add to dictionary if the muyst be known
                            {
                                equations.LinkAdd(productSplitFractionVariable, splitStream.SplitFractionDatum, 0);
                                collectionIn.Add(productSplitFractionVariable);     // add to dictionary for now no pattern for split fractions
                            }

                            // Each variable fraction joins the shared balance, so all fractions
                            // plus any fixed constants must sum to 1.
                            GetBalanceEquation(equations).AddTerm(1, productSplitFractionVariable);

                            if (productFlowVariable != null)
                            {
                                // Product flow equals fraction times feed total flow (-flow +
                                // fraction × total = 0). For example, a feed of 100 with a
                                // fraction of 0.25 gives a product flow of 25. This equation is
                                // made only when the stream has a flow variable.
                                equation = equations.CreateEquation(this,
                                                                    Names.Combine(EquationPrefix, splitStream.Name, "SPLIT"),
                                                                    NlpEquationType.Equal, 0d);

                                equation.AddTerm(-1.0, productFlowVariable);

                                equation.AddTerm(1, productSplitFractionVariable, GetTotalFlowVariable(equations));
                            }
                        }
                        else
                        {
                            // A fixed fraction adds a constant instead of a variable. With a fixed
                            // 0.3 and one variable fraction f, the balance reads 0.3 + f = 1,
                            // which gives f = 0.7.
                            GetBalanceEquation(equations).AddTermConstant(splitStream.SplitFraction);   // fixed product rate
                        }

                        // add composition equations only if the equation variables are present
                        for (int c = 0; c < CompositionDataCollection.Components.Count; c++)
                        {
                            if (EquationVariables[c] != null)
                            {
                                // Each product component equals the fraction times the feed
                                // component. For example, a feed component of 40 with a fraction
                                // of 0.25 gives 10. A fixed fraction uses the number directly
                                // rather than a variable.
                                equation = equations.CreateEquation(this,
                                                                    Names.Combine(EquationPrefix, "SPLIT", splitStream.Name, EquationCompositionVariableName(c)),
                                                                    NlpEquationType.Equal,
                                                                    0d);

                                equation.AddTerm(-1, Downstream[s].EquationVariables[c]);

                                if (splitStream.SchedulableSplitValue != SplitFlowValueType.Fixed)
                                {
                                    equation.AddTerm(1, productSplitFractionVariable, EquationVariables[c]);
                                }
                                else
                                {
                                    equation.AddTerm(splitStream.SplitFraction, EquationVariables[c]);
                                }
                            }
                        }
                        break;

                    case SplitType.FixedFlow:
                        // PRODUCT RATE and FRACTION SPECIFIED

                        if (splitStream.SchedulableSplitValue != SplitFlowValueType.Fixed || isLast)
                        {
                            // Only a scheduled flow variable is linked to SplitMassFlowDatum. For
                            // a last or limited stream, the flow variable comes from the branches
                            // above.
                            if (splitStream.SchedulableSplitValue == SplitFlowValueType.Schedulable)
                            {
                                equations.LinkAdd(productFlowVariable, splitStream.SplitMassFlowDatum, 0);
                            }
                            // split fraction x
                            productSplitFractionVariable = equations.CreateVariable(this,
                                                                                    Names.Combine(EquationPrefix, splitStream.Name, "SPLIT"),
                                                                                    0d, 1d,
                                                                                    0.5,
                                                                                    0.5);

                            // Ties the product flow to a free fraction variable: flow = fraction ×
                            // feed total. The same fraction also joins the balance equation.
                            equation = equations.CreateEquation(this,
                                                                Names.Combine(EquationPrefix, splitStream.Name, "SPLIT"),
                                                                NlpEquationType.Equal,
                                                                0d);

                            // add term from plant variables and terms from feed variables
                            equation.AddTerm(-1, productFlowVariable);

                            equation.AddTerm(1, productSplitFractionVariable,
                                GetTotalFlowVariable(equations));

                            GetBalanceEquation(equations).AddTerm(1, productSplitFractionVariable);
                        }
                        else // product rate fixed
                        {
                            // A fixed flow on a stream that is not last has no flow variable.
                            // Instead, fraction × total is held equal to SplitMassFlow; for
                            // example, a flow of 30 from a total of 120 forces the fraction to
                            // 0.25.
                            productSplitFractionVariable = equations.CreateVariable(this,
                                                                                    Names.Combine(EquationPrefix, splitStream.Name, "SPLIT"),
                                                                                    0d, 1d,
                                                                                    0.5,
                                                                                    0.5);

                            // product mass flow fixed
                            equation = equations.CreateEquation(this,
                                                                Names.Combine(EquationPrefix, splitStream.Name, "SPLIT"),
                                                                NlpEquationType.Equal,
                                                                splitStream.SplitMassFlow);

                            equation.AddTerm(1d, productSplitFractionVariable,
                                GetTotalFlowVariable(equations));

                            // fraction variable term in inlet/outlet mass flowrate balance
                            GetBalanceEquation(equations).AddTerm(1, productSplitFractionVariable);
                        }

                        // composition .. note same for all streams
                        for (int c = 0; c < CompositionDataCollection.Components.Count; c++)
                        {
                            // The component equations use the same fraction variable as the flow
                            // equation, so every component is split in the same proportion as the
                            // total flow.
                            if (EquationVariables[c] != null)
                            {
                                equation = equations.CreateEquation(this,
                                                                    Names.Combine(EquationPrefix, "SPLIT", splitStream.Name, EquationCompositionVariableName(c)),
                                                                    NlpEquationType.Equal,
                                                                    0d);

                                equation.AddTerm(-1, Downstream[s].EquationVariables[c]);

                                equation.AddTerm(1, productSplitFractionVariable,
                                                 EquationVariables[c]);
                            }
                        }
                        break;
                }
            }
        }

        public override void GetSolvedValues(EquipmentNodeEquationSupport equations)
        {
            // The equations must be the same support object used in BuildEquationsPhase1, since
            // the solver values are read through the variables created there.
            if (equations == null)
            {
                throw new ArgumentNullException("equations");
            }

            base.GetSolvedValues(equations);

            // A stream with a solved flow variable reports the solver value as its achieved flow.
            // Every other stream reports its set SplitMassFlow.
            foreach (SplitterStream splitStream in _splitStreams)
            {
                // The ContainsKey check covers streams added since the last build, which have no
                // entry in the map.
                if (_massFlowVariables.ContainsKey(splitStream))
                {
                    NlpVariable massFlowVariable = _massFlowVariables[splitStream];

                    if (massFlowVariable != null)
                    {
                        splitStream.AchievedSplitMassFlowDatum.CurrentValue = massFlowVariable.VariableValue(equations.Solver);
                    }
                    else
                    {
                        splitStream.AchievedSplitMassFlowDatum.CurrentValue = splitStream.SplitMassFlow;  // may not match set if limited?
                    }
                }
                else
                {

                    splitStream.AchievedSplitMassFlowDatum.CurrentValue = splitStream.SplitMassFlow;
                }
            }
        }
        #endregion

        #region Property Accessors
        public SplitterStreamCollection SplitStreams { get { return _splitStreams; } }

		#endregion

        #region DatumCollection
        protected override void InitDatumCollection()
        {
            Datums = DatumCollection.Create(this, "streamSplit");
        }
        protected override void AddDatumsToCollection()
        {
            base.AddDatumsToCollection();
        }
        #endregion

        #region Property Accessors

        /// <summary>
        /// Computed value.
        /// </summary>
        public double TotalFeedMassFlow { get { return EquipmentNodeDataSupport.SumStreamMassFlows(CalculatedCurrentFullMassComposition); } }

        #endregion

        #region Calculate

        /// <summary>
        /// Every stream except the last is pre-checked, because the last stream's flow is not set
        /// but computed as the remainder in Simulate.
        /// </summary>
        internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            MessageType valid = base.PreCheck(error);

            for (int i = 0; i < _splitStreams.Count - 1; i++)
            {
                valid = CombineErrors(valid, _splitStreams[i].PreCheck(error));
            }

            return valid;
        }

        /// <summary>
        /// Simulates a "DesignSplit".
        /// </summary>
        /// <returns>
        /// Error, if the flow left for the last stream is negative or exceeds the feed; otherwise Valid.
        /// </returns>
        internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
        {
            try
            {
                // The feed composition is read once and shared by every outlet calculation below.
                MassFlowCollection fullMassFlows = CalculatedCurrentFullMassComposition;
                // The last downstream connection acts as the drain. It starts as a full copy of
                // the feed, and each earlier outlet's share is subtracted from it.
                MassFlowCollection drainFullMassFlows = Downstream[NumberStreams - 1].CalculatedCurrentFullMassComposition;

                try
                {
                    // BeginUpdate and EndUpdate are paired through finally blocks, so the drain's
                    // batched update is closed even when an error is returned or an exception is
                    // thrown.
                    drainFullMassFlows.BeginUpdate();   // optimization: don't compute flowrate sum on each change

                    for (int x = 0; x < fullMassFlows.Count; x++)
                    {
                        drainFullMassFlows[x] = fullMassFlows[x];
                    }

                    // Earlier outlets always split by SplitFraction here, whatever their
                    // SplitterType, so a fixed-flow stream needs a matching fraction for the
                    // simulation to agree with the equations.
                    for (int outlet = 0; outlet < _splitStreams.Count - 1; outlet++)
                    {
                        MassFlowCollection outletFullMassFlows = Downstream[outlet].CalculatedCurrentFullMassComposition;

                        SplitterStream splitStream = _splitStreams[outlet];

                        try
                        {
                            outletFullMassFlows.BeginUpdate();   // optimization: don't compute flowrate sum on each change
                            double splitFraction = splitStream.SplitFraction;

                            for (int i = 0; i < fullMassFlows.Count; i++)
                            {
                                // Each component of an outlet is the feed component times the
                                // fraction, and that amount is removed from the drain. A feed of
                                // 100 with a fraction of 0.4 sends 40 and leaves 60 in the drain.
                                outletFullMassFlows[i] = fullMassFlows[i] * splitFraction;
                                drainFullMassFlows[i] -= outletFullMassFlows[i];
                            }

                            // Earlier outlets report the flow actually sent, feed times fraction,
                            // as achieved.
                            splitStream.AchievedSplitMassFlowDatum.CurrentValue = EquipmentNodeDataSupport.SumStreamMassFlows(outletFullMassFlows);
                        }
                        finally
                        {
                            outletFullMassFlows.EndUpdate();
                        }
                    }

                    // The last stream's flow is the sum of whatever remains in the drain. The
                    // value is written back to both its achieved flow and its SplitMassFlow.
                    double lastFlow = EquipmentNodeDataSupport.SumStreamMassFlows(drainFullMassFlows);
                    _splitStreams[_splitStreams.Count - 1].AchievedSplitMassFlowDatum.CurrentValue = _splitStreams[_splitStreams.Count - 1].SplitMassFlow = lastFlow;

                    // Fractions that add up to more than 1 make the remainder negative. For
                    // example, a feed of 100 with fractions 0.5 and 0.6 leaves 100 - 50 - 60 =
                    // -10, which is reported as an error.
                    if (lastFlow < 0 || lastFlow > TotalFeedMassFlow)
                    {
                        error(MessageType.Error, Resources.MultiSplitterError, this);
                        return MessageType.Error;
                    }

                    return MessageType.None;
                }
                finally
                {
                    drainFullMassFlows.EndUpdate();
                }
            }
            catch (Exception e)
            {
				// Any exception from the calculation is wrapped with this node so the caller can
				// tell which equipment failed.
				throw new SimulationException(e, this);
            }
        }

        internal override MessageType CalculateDerivedFromMassFlows(EquipmentNodeErrorDelegate error)
        {
            MessageType valid = base.CalculateDerivedFromMassFlows(error);

            // Unlike PreCheck, this loop covers every stream, including the last.
            foreach (SplitterStream drain in _splitStreams)
            {
                valid = CombineErrors(valid, drain.CalculateDerivedFromMassFlows(error));
            }

            return valid;
        }
        #endregion

        #region Load/Save
        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("description", Description);
            writer.WriteAttributeString("feedStreamName", FeedStreamName);

            // The node's datums are written before the streams. ReadXml reads them in the same
            // order.
            Datums.WriteXml(writer, false, false);

            // Each stream is written as one splitStream element, in list order, so reading them
            // back restores the same index mapping.
            foreach (SplitterStream splitty in _splitStreams)
            {
                writer.WriteStartElement("splitStream");
                splitty.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        internal override void ReadXml(XPathNavigator reader)
        {
            // make sure we don't leave any fankle points around
            while (_splitStreams.Count > 0)
            {
                // Streams are removed from the end so that the index used for Downstream.RemoveAt
                // stays valid and earlier streams keep their positions.
                RemoveSplitStream(_splitStreams[_splitStreams.Count - 1]);
            }

            _splitStreams.Clear();

            Name = reader.GetAttribute("name", "");
            Description = reader.GetAttribute("description", "");
            // A missing feed stream name is stored as an empty string rather than null.
            FeedStreamName = reader.GetAttribute("feedStreamName", "") ?? "";

            Datums.ReadXml(reader);

            // read drains
            var iterator = reader.Select("splitStream");

            // Each stream is added to the node before it reads its own XML, so its datums and
            // downstream slot exist when its values are loaded.
            while (iterator.MoveNext())
            {
                var drain = new SplitterStream();
                AddSplitStream(drain);
                drain.ReadXml(iterator.Current);
            }
        }
        #endregion

        #region AddDrain/ClearDrains
        /// <summary>
        /// Add a drain to the node.
        /// There must always be at least 1 drain in the SplitNode.
        /// Additional drains must be added before this method is called.
        /// This method does not handle redrawing of the SplitNode with multiple drains.
        /// </summary>
        /// <param name="splitStream"></param>
        internal void AddSplitStream(SplitterStream splitStream)
        {
            // Null or already-present streams are ignored, so the call can be repeated without
            // changing the count.
            if (splitStream != null && !_splitStreams.Contains(splitStream))
            {
                // The stream count is raised before the stream is appended; the new stream takes
                // the next index.
                SetNumberStreams(NumberStreams + 1);

                splitStream.Node = this;
                _splitStreams.Add(splitStream);

                // The stream's datums join the node's collection, which is why
                // AddDatumsToCollection adds nothing of its own.
                splitStream.AddDatums(this, Datums);

                // Changing the set of streams invalidates any built equations, so the flowsheet
                // equations are cleared to force a rebuild.
                FlowsheetModel.ClearEquations();
            }
        }

        internal void InsertSplitStream(SplitterStream splitStream, int index)
        {
            // The index may equal Count, which appends. A null stream, a duplicate stream or an
            // out-of-range index leaves everything unchanged.
            if (splitStream != null && !_splitStreams.Contains(splitStream) && index >= 0 && index <= _splitStreams.Count)
            {
                // Create a new junction "ToDo" node to replace the removed node in the flowsheet
                ToDoNode todoNode = new ToDoNode(FlowsheetModel);

                // Insert null entry, corresponding to no attached node, into the parent for this node in the flowsheet
                Downstream.Insert(index, null);
                Attach(index, todoNode); // Will EnsureNames of the todoNode

                // Fixing drain names, could have changed todo node name.
                todoNode.EnsureValidNames(); // Redundant, todo node already includes EnsureNames

                // Set the count for new split nodes and insert in splitty collection
                SetNumberStreams(NumberStreams + 1);

                // The stream is inserted at the same index as its downstream slot, and its datums
                // are inserted at that index too, keeping the three lists aligned.
                splitStream.Node = this;
                _splitStreams.Insert(index, splitStream);

                splitStream.InsertDatums(Datums, index);

                FlowsheetModel.ClearEquations();
            }
        }

        internal void RemoveSplitStream(SplitterStream splitStream)
        {

            // Streams not owned by this node are ignored.
            if (splitStream != null && _splitStreams.Contains(splitStream))
            {
                // The downstream slot is removed by the stream's current index, so this must
                // happen before the stream leaves the list.
                Downstream.RemoveAt(_splitStreams.IndexOf(splitStream));
                SetNumberStreams(NumberStreams - 1);
                _splitStreams.Remove(splitStream);

                // Removing the stream's datums keeps the node's collection aligned with the
                // remaining streams.
                Datums.RemoveDatum(splitStream.Datums);

                FlowsheetModel.ClearEquations();
            }
        }
        #endregion

        #region ToControl

        /// <summary>
        /// Returns a help dialog control for the class that will configure it
        /// </summary>
        /// <param name="editMode"></param>
        /// <returns></returns>
        public override Control CreateControl(EditModes editMode)
        {
            // Builds the splitter property editor in full design mode and binds it to this node.
            MultiStreamSplitterProperties control = new MultiStreamSplitterProperties
            {
                EditMode = BaseProperties.EditorMode.FullDesign
            };
            control.SetEquipment(this);
            return control;
        }
        #endregion
    }
}
