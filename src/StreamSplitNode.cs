/*
 * A two-outlet splitter node that divides its feed's component mass flows between Downstream[0]
 * and Downstream[1], either by a fraction or by a target flow for the first outlet. The split-flow
 * and split-fraction datums are kept consistent through the feed total, both by the property
 * getters and by a datum-changed callback that derives the passive value from the driving one.
 * BuildEquationsPhase1 builds NLP variables and equations whose shape depends on SplitterType and
 * SchedulableSplitValue, and GetSolvedValues reads the solved flow back afterwards. Simulate
 * applies the fraction directly, and CalculateDerivedFromMassFlows turns the achieved flow into an
 * achieved fraction. Changing either setting reassigns datum behaviours and clears the flowsheet
 * equations.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;

using BelneLia.Common.Library;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths.Nlp;


namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Equipment node that splits a stream into two downstream streams.
    /// </summary>
    [Serializable]	
    public class StreamSplitNode : EquipmentNodeBase
    {
        #region Variable/Enum declaration
            /// <summary>
            /// The nlp variable for the mass flow of the stream into the splitter;
            /// this is used when the <see cref="StreamSplitNode.SchedulableSplitValue"/> is set
            /// to <see cref="SplitFlowValueType.Schedulable"/> or
            /// <see cref="SplitFlowValueType.Limited"/>.
            /// </summary>
            private NlpVariable _massFlowVariable;
            /// <summary>
            /// Specify the <see cref="StreamSplitNode.SplitType"/> for this splitter.
            /// </summary>
            private SplitType _splitterType;
            /// <summary>
            /// Specifies how the stream is FeedFlows to be handled.
            /// </summary>
            private SplitFlowValueType _schedulableSplitValue;
            /// <summary>
            /// The <see cref="DoubleScalarDatum"/> for mass flow to be split
            /// </summary>
            private DoubleScalarDatum _splitMassFlowDatum;
            /// <summary>
            /// The <see cref="DoubleScalarDatum"/> to represent actual flow after the split
            /// </summary>
            private DoubleScalarDatum _achievedSplitMassFlowDatum;
            /// <summary>
            /// The <see cref="DoubleScalarDatum"/> for the fraction to split
            /// </summary>
            private DoubleScalarDatum _splitFractionDatum;
            /// <summary>
            /// The <see cref="DoubleScalarDatum"/> for the achieved fraction
            /// </summary>
            private DoubleScalarDatum _achievedSplitFractionDatum;
            /// <summary>
            /// The <see cref="DoubleScalarDatum"/> for the  minimum flow warning.
            /// </summary>
            private DoubleScalarDatum _minimumFlow;
            /// <summary>
            /// The <see cref="DoubleScalarDatum"/> for the maximum flow warning.
            /// </summary>
            private DoubleScalarDatum _maximumFlow;
        #endregion

        /// <summary>
        /// Initialise drawing information
        /// </summary>
        protected override void DrawingInit()
        {
            IconShadow shadowData;

            // The icon shadow is cached per runtime type, so every instance of one class shares a
            // single shadow built from the splitter resource on first use.
            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadowData))
            {
                shadowData = new IconShadow(Properties.Resources.Splitter);
                ClassIconShadowCache.Add(GetType(), shadowData);
            }
            InitIconShadow(shadowData);
        }

        /// <summary>
        /// Create the various equation variables needed to represent
        /// the system.
        /// </summary>
        /// <param name="equations">Equation support object from which the Nlp equations are build.</param>
        internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            NlpEquation equation;
            NlpVariable split1 = null;
            NlpVariable split2 = null;
            // PIMS mode decides two things below: whether Limited mode gets penalised min/max
            // variables, and whether a schedulable fixed-flow variable is free (-1..500) or pinned
            // to SplitMassFlow.
            bool applyPenalty = ( equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS );

            // Create variables for the output stream
            Downstream[0].EquationVariables = new CompositionVariableCollection();
            // Both outlet collections are replaced on every build, so variables from an earlier
            // build are not reused.
            Downstream[1].EquationVariables = new CompositionVariableCollection();

            // Outlet variables exist only for components that have an inlet variable; null inlet
            // entries leave the outlet entries unset, and the equation loops below skip the same
            // indices. Each outlet starts at half the inlet default, clamped at zero; an inlet
            // default of 40 gives 20 per outlet.
            for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
            {
                if (EquationVariables[i] != null)
                {
                    Downstream[0].EquationVariables[i] = equations.CreateVariable(this,
                        Downstream[0].EquationCompositionVariableName(i), -1, 500,
                        Math.Max(0.0, EquationVariables[i].Default / 2), 1.0);
                    
                    Downstream[1].EquationVariables[i] = equations.CreateVariable(this,
                        Downstream[1].EquationCompositionVariableName(i), -1, 500,
                        Math.Max(0.0, EquationVariables[i].Default / 2), 1.0);
                }
            }

            // Create a dictionary to pass the input flows from upstream streams
            NlpDictionary transferIn = equations.CreateCollection(this,
                Names.Combine(new string[]{EquationPrefix, "OP", "IN"}),
                NlpDictionary.TransferDirection.Input);

            // In Limited mode the split flow is a free variable (-1..500) that starts at
            // SplitMassFlow and carries the OUT suffix, so its value comes from the solve rather
            // than being imposed.
            if (SchedulableSplitValue == SplitFlowValueType.Limited)
            {
                _massFlowVariable = equations.CreateVariable(this,
                    Names.Combine(new string[] {EquationPrefix, Names.TotalFlow, "OUT"}),
                    -1, 500, SplitMassFlow, 1.0);

                // Outside PIMS mode the flow variable is exported through an output dictionary,
                // and its soft bounds come from min/max variables imported through transferIn.
                if (! applyPenalty)
                {
                    NlpDictionary transferOut = equations.CreateCollection(this,
                        Names.Combine(new string[]{EquationPrefix, "OP", "OUT"}), NlpDictionary.TransferDirection.Output);
                    transferOut.Add(_massFlowVariable);

                    // An unknown minimum is taken as 0. The variable's lower, upper and default
                    // are all minFlow, so it holds that value and is linked to the MinimumFlow
                    // datum.
                    double minFlow = MinimumFlow.HasCurrentState(DatumState.Unknown) ? 0 : MinimumFlow.CurrentValue;
                    // The 1/rangeScaleFactor argument, 0.1 here, is passed to both AddMinimum and
                    // AddMaximum.
                    double rangeScaleFactor = 10.0;
                    NlpVariable minFlowIn = equations.CreateVariable(this, Names.Combine(new string[] {_massFlowVariable.Name,"MIN","IN"}),
                                                                     minFlow,minFlow,minFlow,_massFlowVariable.Typical);
                    equations.LinkAdd(minFlowIn, MinimumFlow, 0.0);
                    transferIn.Add(minFlowIn);
                    // The minimum is a penalised soft bound on the operational penalty equation,
                    // not a hard limit; the plant solver setting chooses squared or linear
                    // penalty.
                    _massFlowVariable.AddMinimum(minFlowIn, (1.0 / rangeScaleFactor), 
                                                 PenaltyDeviation.Subtract, 
                                                 equations.OperationalPenaltyEquation,
                                                 FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
                
                    // An unknown maximum becomes 500, the same as the flow variable's upper bound,
                    // so an unset maximum does not narrow the range.
                    double maxFlow = MaximumFlow.HasCurrentState(DatumState.Unknown) ? 500 : MaximumFlow.CurrentValue;
                    NlpVariable maxFlowIn = equations.CreateVariable(this, Names.Combine(new string[] {_massFlowVariable.Name,"MAX","IN"}),
                                                                     maxFlow,maxFlow,maxFlow,_massFlowVariable.Typical);
                    equations.LinkAdd(maxFlowIn, MaximumFlow, 0.0);
                    transferIn.Add(maxFlowIn);
                    _massFlowVariable.AddMaximum(maxFlowIn, (1.0 / rangeScaleFactor), 
                                                 PenaltyDeviation.Subtract, 
                                                 equations.OperationalPenaltyEquation,
                                                 FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
                }
                else
                {
                    // In PIMS mode the flow variable itself is imported, with no min/max penalty
                    // terms.
                    transferIn.Add(_massFlowVariable);
                }
            }
            else if ((_splitterType == SplitType.FixedFlow) && 
                     (SchedulableSplitValue == SplitFlowValueType.Schedulable))
            {
                // We must remember the variable for the split mass flow in this case, since
                // the stream is not typical; therefore this variable is used to tie into 
                // the overall flowrate
                _massFlowVariable = equations.CreateVariable(this,
                    Names.Combine(new string[] {EquationPrefix, Names.TotalFlow, "IN"}),
                    applyPenalty ? -1 : SplitMassFlow, applyPenalty ? 500 : SplitMassFlow, 
                    SplitMassFlow, 1.0);
                // Outside PIMS mode the lower and upper bounds both equal SplitMassFlow, which
                // fixes the variable; in PIMS mode it may move between -1 and 500. In either case
                // it is imported through transferIn.
                transferIn.Add(_massFlowVariable);
            }
            else
            {
                // This covers FixedFlow with Fixed, and FixedFraction with Fixed or Schedulable.
                // No flow variable is built, so GetSolvedValues reports SplitMassFlow instead of a
                // solved value.
                _massFlowVariable = null;
            }

            // A SplitType other than these two cases adds no split or component equations.
            switch (_splitterType)
            {
                case SplitType.FixedFraction:
                {
                    // Each mode other than Fixed uses split1/split2 variables. Fixed mode skips
                    // them and puts the SplitFraction constant straight into the component
                    // equations.
                    if (SchedulableSplitValue != SplitFlowValueType.Fixed)
                    {
                        // Limited lets split1 move within 0..1 from a start of SplitFraction, with
                        // an OUT name. Other modes pin it at SplitFraction with an IN name.
                        if (SchedulableSplitValue == SplitFlowValueType.Limited)
                        {
                            split1 = equations.CreateVariable(this, Names.Combine(new string[] {EquationPrefix, "SPLIT1", "OUT"}),
                                                              0, 1, SplitFraction, 0.5);
                        }
                        else
                        {
                            split1 = equations.CreateVariable(this, Names.Combine(new string[] {EquationPrefix, "SPLIT1", "IN"}),
                                                              SplitFraction, SplitFraction, SplitFraction, 0.5);
                        }
                        // split2 is only bounded to 0..1; the BALANCE equation below forces split1
                        // + split2 = 1, so split1 = 0.3 gives split2 = 0.7.
                        split2 = equations.CreateVariable(this, Names.Combine(new string[] {EquationPrefix, "SPLIT2"}),
                                                          0, 1, 0.5, 0.5);

                        // Only Schedulable links split1 to the fraction datum and imports it; in
                        // Limited mode split1 is left to the solver.
                        if (SchedulableSplitValue == SplitFlowValueType.Schedulable)
                        {
                            equations.LinkAdd(split1, _splitFractionDatum, 0);
                            transferIn.Add(split1);
                        }

                        equations.CreateEquation(this, Names.Combine(new string[] {EquationPrefix, "BALANCE"}),
                                                 NlpEquationType.Equal, 1)
                                 .AddTerm(1, split1)
                                 .AddTerm(1, split2);

                        // In this branch the flow variable exists only in Limited mode. SPLIT then
                        // states flow = split1 × inlet total flow, so the penalised flow bounds
                        // act on the fraction indirectly.
                        if (_massFlowVariable != null)
                        {
                            equations.BuildMassFlowSumVariable(this);
                            equations.CreateEquation(this,
                                                     Names.Combine(new string[] {EquationPrefix, "SPLIT"}),
                                                     NlpEquationType.Equal, 0.0)
                                     .AddTerm(-1, _massFlowVariable)
                                     .AddTerm(1, split1, EquationVariables.TotalFlow);
                        }
                    }

                    // For each component, outlet 1 = split1 × inlet and outlet 2 = split2 × inlet,
                    // or SplitFraction and 1 − SplitFraction as constants in Fixed mode. For
                    // example, fraction 0.25 with an inlet of 8 gives 2 and 6. Names here append
                    // "_1"/"_2" directly, not through Names.Combine.
                    for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                    {
                        if (EquationVariables[i] != null)
                        {
                            equation = equations.CreateEquation(this,
                                                                EquationCompositionVariableName(i) + "_1",
                                                                NlpEquationType.Equal, 0.0);
                            equation.AddTerm(-1, Downstream[0].EquationVariables[i]);
                            if (SchedulableSplitValue != SplitFlowValueType.Fixed)
                            {
                                equation.AddTerm(1, split1, EquationVariables[i]);
                            }
                            else
                            {
                                equation.AddTerm(SplitFraction,EquationVariables[i]);
                            }

                            equation = equations.CreateEquation(this,
                                                                EquationCompositionVariableName(i) + "_2",
                                                                NlpEquationType.Equal, 0.0);
                            equation.AddTerm(-1, Downstream[1].EquationVariables[i]);
                            if (SchedulableSplitValue != SplitFlowValueType.Fixed)
                            {
                                equation.AddTerm(1, split2, EquationVariables[i]);
                            }
                            else
                            {
                                equation.AddTerm(1.0 - SplitFraction,EquationVariables[i]);
                            }
                        }
                    }
                    break;
                }
                // For a fixed flow the fraction is unknown beforehand, so split1 and split2 are
                // always variables here, and SPLIT ties split1 × total flow to the target.
                case SplitType.FixedFlow:
                    if (SchedulableSplitValue != SplitFlowValueType.Fixed)
                    {
                        // Only Schedulable links the flow variable to the split-flow datum. In
                        // Limited mode the variable built above stays unlinked and is bounded
                        // through the min/max variables instead.
                        if (SchedulableSplitValue == SplitFlowValueType.Schedulable)
                        {
                            equations.LinkAdd(_massFlowVariable, _splitMassFlowDatum,  0.0);
                        }

                        split1 = equations.CreateVariable(this, Names.Combine(new string[] {EquationPrefix, "SPLIT1"}),
                                                          0, 1, 0.5, 0.5);
                        split2 = equations.CreateVariable(this, Names.Combine(new string[] {EquationPrefix, "SPLIT2"}),
                                                          0, 1, 0.5, 0.5);

                        // SPLIT reads −flow + split1 × TotalFlow = 0, so split1 follows from the
                        // flow variable and the inlet total.
                        equations.BuildMassFlowSumVariable(this);
                        equations.CreateEquation(this, Names.Combine(new string[] {EquationPrefix, "SPLIT"}),
                                                 NlpEquationType.Equal, 0.0)
                                 .AddTerm(-1, _massFlowVariable)
                                 .AddTerm(1, split1, EquationVariables.TotalFlow);

                        equations.CreateEquation(this, Names.Combine(new string[] {EquationPrefix, "BALANCE"}),
                                                 NlpEquationType.Equal, 1)
                                 .AddTerm(1, split1)
                                 .AddTerm(1, split2);
                    }
                    else
                    {
                        // Fixed mode has no flow variable, so SplitMassFlow becomes the right-hand
                        // side: split1 × TotalFlow = SplitMassFlow. A target of 30 with a total of
                        // 120 solves to split1 = 0.25 and split2 = 0.75.
                        split1 = equations.CreateVariable(this, Names.Combine(new string[] {EquationPrefix, "SPLIT1"}),
                                                          0, 1, 0.5, 0.5);
                        split2 = equations.CreateVariable(this, Names.Combine(new string[] {EquationPrefix, "SPLIT2"}),
                                                          0, 1, 0.5, 0.5);

                        equations.BuildMassFlowSumVariable(this);
                        equations.CreateEquation(this, Names.Combine(new string[] {EquationPrefix, "SPLIT"}),
                                                 NlpEquationType.Equal, SplitMassFlow)
                                 .AddTerm(1, split1, EquationVariables.TotalFlow);

                        equations.CreateEquation(this, Names.Combine(new string[] {EquationPrefix, "BALANCE"}),
                                                 NlpEquationType.Equal, 1)
                                 .AddTerm(1, split1)
                                 .AddTerm(1, split2);
                    }

                    // Component equations match the variable path of FixedFraction, outlet n =
                    // splitn × inlet, but the names come from Names.Combine with "1"/"2".
                    for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                    {
                        if (EquationVariables[i] != null)
                        {
                            equation = equations.CreateEquation(this, Names.Combine(new string[] {EquationCompositionVariableName(i), "1"}),
                                                     NlpEquationType.Equal, 0.0);
                            equation.AddTerm(-1, Downstream[0].EquationVariables[i]);
                            equation.AddTerm(1, split1, EquationVariables[i]);

                            equation = equations.CreateEquation(this, Names.Combine(new string[] {EquationCompositionVariableName(i), "2"}),
                                                     NlpEquationType.Equal, 0.0);
                            equation.AddTerm(-1, Downstream[1].EquationVariables[i]);
                            equation.AddTerm(1, split2, EquationVariables[i]);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Get any solved values that relate back to the feed streams
        /// </summary>
        /// <param name="equations">Equation support object from which the Nlp equations are built.</param>
        /// <exception cref="ArgumentNullException"><paramref name="equations"/> was <b>null</b>.</exception>
        public override void GetSolvedValues(EquipmentNodeEquationSupport equations)
        {
            // The null check runs before the base call, so base.GetSolvedValues never receives
            // null.
            if (equations == null)
            {
                throw new ArgumentNullException("equations");
            }
            base.GetSolvedValues(equations);

            // _massFlowVariable is whatever the last BuildEquationsPhase1 left. When one was
            // built, the achieved flow is its solved value. Otherwise SplitMassFlow is used, which
            // recomputes from the datums and the current feed total.
            if (_massFlowVariable != null)
            {
                AchievedSplitMassFlowDatum.CurrentValue = _massFlowVariable.VariableValue(equations.Solver);
            }
            else
            {
                AchievedSplitMassFlowDatum.CurrentValue = this.SplitMassFlow;
            }
        }

        /// <summary>
        /// Get the <b>DoubleScalarDatum</b> for the achieved split mass flow.
        /// </summary>
        internal DoubleScalarDatum AchievedSplitMassFlowDatum
        {
            get
            {
                return _achievedSplitMassFlowDatum;
            }
        }

        /// <summary>
        /// Get the <b>DoubleScalarDatum</b> for the mass flow minimum warning level.
        /// </summary>
        internal DoubleScalarDatum MinimumFlow
        {
            get
            {
                return _minimumFlow;
            }
        }

        /// <summary>
        /// Get the <b>DoubleScalarDatum</b> for the mass flow maximum warning level.
        /// </summary>
        internal DoubleScalarDatum MaximumFlow
        {
            get
            {
                return _maximumFlow;
            }
        }

        #region Datums
        /// <summary>
        /// Initialise the collection to be used by the class to hold the datum collection object.
        /// </summary>
        protected override void InitDatumCollection()
        {
            // The datum collection is registered under the "streamSplit" key, which prefixes each
            // datum name below.
            Datums = DatumCollection.Create(this, "streamSplit");
        }

        /// <summary>
        /// Add datums to the collection.
        /// </summary>
        protected override void AddDatumsToCollection()
        {
            base.AddDatumsToCollection();

            // These behaviours are only the starting ones: SetDatumTypes later reassigns flow and
            // fraction behaviours by SplitterType and mode. Both datums register
            // DatumValueChangedCallback, so editing one updates the other.
            _splitMassFlowDatum = DoubleScalarDatum.Create(FlowsheetModel.DataModel, 
                "streamSplit.splitFlow", DatumBehaviour.Configurable, this, true, true);
            _splitMassFlowDatum.DatumChangedCallback += DatumValueChangedCallback;
            _splitFractionDatum = DoubleScalarDatum.Create(FlowsheetModel.DataModel, 
                "streamSplit.splitRatio", DatumBehaviour.Intermediate, this, false, true);
            _splitFractionDatum.DatumChangedCallback += DatumValueChangedCallback;
            _minimumFlow = DoubleScalarDatum.Create(FlowsheetModel.DataModel,
                "streamSplit.splitFlowMinimum",DatumBehaviour.Configurable,this,true,true);
            // Both warning levels default to 0 when no value is set.
            _minimumFlow.ValueForDefault = 0;
            _maximumFlow = DoubleScalarDatum.Create(FlowsheetModel.DataModel,
                "streamSplit.splitFlowMaximum",DatumBehaviour.Configurable,this,true,true);
            _maximumFlow.ValueForDefault = 0;
            // One pair of min/max datums serves as the warning limits for both the requested split
            // flow and the achieved flow.
            _splitMassFlowDatum.MinWarningDatum = _minimumFlow;
            _splitMassFlowDatum.MaxWarningDatum = _maximumFlow;

            _achievedSplitMassFlowDatum = DoubleScalarDatum.Create(FlowsheetModel.DataModel, 
                "streamSplit.splitRateAchieved", DatumBehaviour.Output, this, false, true);
            _achievedSplitMassFlowDatum.MinWarningDatum = _minimumFlow;
            _achievedSplitMassFlowDatum.MaxWarningDatum = _maximumFlow;
            _achievedSplitFractionDatum = DoubleScalarDatum.Create(FlowsheetModel.DataModel, 
                "streamSplit.splitRatioAchieved", DatumBehaviour.Output, this, false, true);

            // All six datums join the collection, including the two outputs that only Simulate,
            // GetSolvedValues and CalculateDerivedFromMassFlows write.
            Datums.AddDatum(_splitMassFlowDatum);
            Datums.AddDatum(_splitFractionDatum);
            Datums.AddDatum(_minimumFlow);
            Datums.AddDatum(_maximumFlow);
            Datums.AddDatum(_achievedSplitMassFlowDatum);
            Datums.AddDatum(_achievedSplitFractionDatum);
        }

        /// <summary>
        /// Callback when a datum value is changed
        /// </summary>
        /// <param name="datum">The changed datum.</param>
        /// <param name="e">The event arguments</param>
        public void DatumValueChangedCallback(Datum datum, DatumChangedEventArgs e)
        {
            // A null argument is ignored, and events flagged BeginUpdate are skipped, so nothing
            // is recomputed for them.
            if (e == null)
            {
                return;
            }
            if ((e.EventType & DatumEventType.BeginUpdate) == DatumEventType.BeginUpdate)
            {
                return;
            }
            // Only the datum that drives the current SplitterType propagates, so a derived write
            // does not bounce back. With FixedFlow, flow 30 and total 120 set the fraction to 0.25
            // for the same key, and flow 150 is capped at 1. With FixedFraction, 0.25 × 120 gives
            // 30. A zero or negative total changes nothing, which avoids dividing by zero.
            if (datum == _splitMassFlowDatum && _splitterType == SplitType.FixedFlow)
            {
                double totalFlow = TotalFeedMassFlow;
                if (totalFlow > 0)
                {
                    _splitFractionDatum.SetKeyValue(e.ChangedKey,
                        Math.Min(1,_splitMassFlowDatum.GetKeyValue(e.ChangedKey) / totalFlow));
                }
            }
            else if (datum == _splitFractionDatum && _splitterType == SplitType.FixedFraction)
            {
                double totalFlow = TotalFeedMassFlow;
                if (totalFlow > 0)
                {
                    _splitMassFlowDatum.SetKeyValue(e.ChangedKey,
                    _splitFractionDatum.GetKeyValue(e.ChangedKey) * totalFlow);
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Get or set the <see cref="SplitFlowValueType"/> that specifies how the stream is FeedFlows 
        /// as a split within the flowsheet.
        /// </summary>
        public SplitFlowValueType SchedulableSplitValue
        {
            get 
            {
                return _schedulableSplitValue;
            }
            set
            {
                // Nothing happens when the same value is assigned again; a real change reassigns
                // datum behaviours and clears the equations.
                if (_schedulableSplitValue != value)
                {
                    _schedulableSplitValue = value;
                    SetDatumTypes();
                }
            }
        }

        /// <summary>
        /// The datum matching SplitterType is user-editable and is Configurable in Fixed mode,
        /// otherwise Schedulable. The other datum is Intermediate and read-only. The min/max
        /// warning datums become Schedulable only in Limited mode.
        /// </summary>
        private void SetDatumTypes()
        {
            if (_splitterType == SplitType.FixedFlow)
            {
                ParameterDatumSupport.SetDatumBehaviourType(_splitMassFlowDatum, (_schedulableSplitValue == SplitFlowValueType.Fixed) ? DatumBehaviour.Configurable : DatumBehaviour.Schedulable);
                ParameterDatumSupport.SetDatumBehaviourType(_splitFractionDatum, DatumBehaviour.Intermediate);
                _splitMassFlowDatum.UserEditable = true;
                _splitFractionDatum.UserEditable = false;
            }   
            else
            {
                ParameterDatumSupport.SetDatumBehaviourType(_splitFractionDatum, (_schedulableSplitValue == SplitFlowValueType.Fixed) ? DatumBehaviour.Configurable : DatumBehaviour.Schedulable);
                ParameterDatumSupport.SetDatumBehaviourType(_splitMassFlowDatum, DatumBehaviour.Intermediate);
                _splitFractionDatum.UserEditable = true;
                _splitMassFlowDatum.UserEditable = false;
            }

            if (_schedulableSplitValue == SplitFlowValueType.Limited)
            {
                ParameterDatumSupport.SetDatumBehaviourType(_minimumFlow,DatumBehaviour.Schedulable);
                ParameterDatumSupport.SetDatumBehaviourType(_maximumFlow,DatumBehaviour.Schedulable);
            }
            else
            {
                ParameterDatumSupport.SetDatumBehaviourType(_minimumFlow,DatumBehaviour.Configurable);
                ParameterDatumSupport.SetDatumBehaviourType(_maximumFlow,DatumBehaviour.Configurable);
            }
            // The equation structure depends on both settings, so the existing flowsheet equations
            // are discarded after any change.
            FlowsheetModel.ClearEquations();
        }

        /// <summary>
        /// The Mass Split Flow
        /// </summary>
        public double SplitMassFlow
        {
            get
            {
                // The getter has side effects. For FixedFraction the flow is SplitFraction ×
                // total, so 0.4 × 50 gives 20. Otherwise the stored flow is returned, and
                // SplitFraction is set to min(1, flow/total) when the total is positive. These
                // getters call each other only in one direction per type, so they never recurse
                // endlessly.
                double total = TotalFeedMassFlow;
                double split = _splitMassFlowDatum.CurrentValue;
                switch (_splitterType)
                {
                    case SplitType.FixedFraction:
                        split = SplitFraction * total;
                        break;
                    default:
                        if (total > 0)
                        {
                            SplitFraction = Math.Min(1,split / total);
                        }
                        break;
                }
                // The datum is written back only when the computed flow differs from the stored
                // one.
                if (split != _splitMassFlowDatum.CurrentValue)
                {
                    _splitMassFlowDatum.CurrentValue = split;
                }
                return split;    
            }
            set
            {
                _splitMassFlowDatum.CurrentValue = value;
            }
        }

        /// <summary>
        /// The Split Fraction
        /// </summary>
        public double SplitFraction
        {
            get
            {
                // For FixedFlow the fraction is min(1, SplitMassFlow/total) when the total is
                // positive, and otherwise the stored value. For other types the stored fraction is
                // returned, and fraction × total is pushed into SplitMassFlow. For example,
                // FixedFlow with flow 30 and total 120 gives 0.25.
                double total = TotalFeedMassFlow;
                double fraction = _splitFractionDatum.CurrentValue;
                switch (_splitterType)
                {
                    case SplitType.FixedFlow:
                        if (total > 0)
                        {
                            fraction = Math.Min(1, SplitMassFlow / total);
                            
                        }
                        break;
                    default:
                        if (total > 0)
                        {
                            SplitMassFlow = fraction * total;
                        }
                        break;
                }
                if (fraction != _splitFractionDatum.CurrentValue)
                {
                    _splitFractionDatum.CurrentValue = fraction;
                }
                return fraction;
            }
            set
            {
                _splitFractionDatum.CurrentValue = value;
            }
        }

        /// <summary>
        /// Get the total mass feedstock into the splitter
        /// </summary>
        public double TotalFeedMassFlow
        {
            // The total comes from the feed's calculated full composition, so it reflects the last
            // calculation rather than any solved NLP value.
            get
            {
                // Calculate feedstock mass flow using full composition calculated streams
                return EquipmentNodeDataSupport.SumStreamMassFlows(CalculatedCurrentFullMassComposition);
            }
        }

        /// <summary>
        /// Get or set the <see cref="StreamSplitNode.SplitType"/> for this splitter.
        /// </summary> 
        public SplitType SplitterType
        {
            get
            {
                return _splitterType;
            }
            set
            {
                // Same rule as SchedulableSplitValue: only a real change reassigns datum types and
                // clears equations.
                if (_splitterType != value)
                {
                    _splitterType = value;
                    SetDatumTypes();
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="flowsheetModel">The model containing this node.</param>
        public StreamSplitNode(FlowsheetModel flowsheetModel) : base(flowsheetModel)
        {
            // Exactly two downstream streams are created; the rest of the class uses indexes 0 and
            // 1 only.
            SetNumberStreams(2);
            Description  =Properties.Resources.StreamSplitterName;
            DefaultNamePrefix= Properties.Resources.PrefixStreamSplit;
        }

        /// <summary>
        /// Create the editing control for this equipment item.
        /// </summary>
        /// <param name="editMode">The edit mode for this control.  Qutie explictly this controls
        /// whether or not a cancel button is shown on teh control.</param>
        /// <returns>The control in question.</returns>
        public override Control CreateControl(EditModes editMode)
        {
            // The properties control is bound to this node through SetEquipment before it is
            // returned.
            var control = new PropertyEditors.StreamSplitterProperties { EditMode = PropertyEditors.BaseProperties.EditorMode.FullDesign };
            control.SetEquipment(this);

            return control;
        }

        /// <summary>
        /// Simulate the splitter.
        /// </summary>
        /// <param name="error">Error callback.  If this is called, simulation can continue, but the
        /// severity of any error is returned as the function return value.</param>
        /// <returns>A value to indicate the worst error that was encountered in the simulate</returns>
        internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
        {
            try
            {
                // The fraction is read once through SplitFraction, which may also bring the flow
                // and fraction datums into line. With FixedFlow it is capped at 1, so the second
                // outlet gets no negative share from that cap.
                double fraction = SplitFraction;

                MassFlowCollection feed = CalculatedCurrentFullMassComposition;
                MassFlowCollection split1 = Downstream[0].CalculatedCurrentFullMassComposition;
                MassFlowCollection split2 = Downstream[1].CalculatedCurrentFullMassComposition;

                try
                {
                    // Both outlet collections are in update mode during the loop. The finally
                    // block ends the updates even when the loop throws or the method returns.
                    split1.BeginUpdate();
                    split2.BeginUpdate();

                    for (int i = 0; i < feed.Count; i++)
                    {
                        // Each component divides the same way: a feed of 10 with fraction 0.3
                        // gives 3 to the first outlet and 7 to the second.
                        split1[i] = feed[i] * fraction;
                        split2[i] = feed[i] * (1.0 - fraction);
                    }

                    // The achieved flow is the flow actually sent, feed times fraction.
                    _achievedSplitMassFlowDatum.CurrentValue = EquipmentNodeDataSupport.SumStreamMassFlows(split1);

                    return MessageType.None;
                }
                finally
                {
                    // Always clean up.  Trust this to not return back to the main body
                    split1.EndUpdate();
                    split2.EndUpdate();

                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the update calls, is rethrown as a
                // SimulationException that names this node.
                throw new SimulationException(ex, this);
            }
        }

        internal override MessageType CalculateDerivedFromMassFlows(EquipmentNodeErrorDelegate error)
        {
            // The achieved fraction is achieved flow / feed rate, so 30 / 120 gives 0.25. An
            // exactly zero feed rate yields NaN instead of dividing by zero.
            if (CalculatedCurrentFeedFlowRate == 0.0)
            {
                _achievedSplitFractionDatum.CurrentValue = Double.NaN;
            }
            else
            {
                _achievedSplitFractionDatum.CurrentValue = 
                    _achievedSplitMassFlowDatum.CurrentValue / CalculatedCurrentFeedFlowRate;
            }

            return base.CalculateDerivedFromMassFlows(error);
        }

        /// <summary>
        /// Check to see if all required data is set appropriately to commence simulation.
        /// </summary>
        /// <param name="error">Error callback.  If this is called, simulation can continue, but the
        /// severity of any error is returned as the function return value.</param>
        /// <returns>A value to indicate the worst error that was encountered in the pre-check</returns>
        internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            // Reading SplitMassFlow here may recompute the datums. A negative value reports an
            // Error through the callback and raises the combined severity.
            MessageType returnValue = base.PreCheck(error);

            if (SplitMassFlow < 0)
            {
                error(MessageType.Error, string.Format(CultureInfo.CurrentCulture,
                    Properties.Resources.Splitter1, Name), this);
                returnValue = CombineErrors(returnValue, MessageType.Error);
            }
            return returnValue;
        }

        internal override void WriteXml(XmlWriter writer)
        {
            // Attributes go first, so they are in place before base.WriteXml adds anything to the
            // element. Both settings are stored as their enum names.
            writer.WriteAttributeString("splitterType", _splitterType.ToString());
            writer.WriteAttributeString("schedulableSplit", _schedulableSplitValue.ToString());
            base.WriteXml(writer);
        }

        internal override void ReadXml(XPathNavigator reader)
        {
            base.ReadXml(reader);
            // A missing or unparsable splitterType falls back to FixedFlow. The value is set
            // through the property, so SetDatumTypes runs whenever it changes.
            SplitterType = (SplitType) Support.ParseEnum(typeof(SplitType),reader.GetAttribute("splitterType",""), SplitType.FixedFlow);
            // schedulableSplit may hold "true" or "false", case-insensitive, which map to
            // Schedulable and Fixed. Any other text is parsed as an enum name, and Fixed is used
            // when that fails.
            string value = reader.GetAttribute("schedulableSplit","");
            if (string.Compare(value, "true", true, CultureInfo.InvariantCulture) == 0)
            {
                SchedulableSplitValue = SplitFlowValueType.Schedulable;
            }
            else if (string.Compare(value, "false", true, CultureInfo.InvariantCulture) == 0)
            {
                SchedulableSplitValue = SplitFlowValueType.Fixed;
            }
            else
            {
                SchedulableSplitValue = (SplitFlowValueType) Support.ParseEnum(typeof(SplitFlowValueType),
                    value,SplitFlowValueType.Fixed);
            }
        }
    }
}
