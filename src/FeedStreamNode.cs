/*
 * Models a feed stream entering the main unit. It holds datums for the minimum and maximum flow,
 * the unit cost and the total cost, and links them into the equation model. In non-PIMS builds the
 * feed flow variable is taken out of the input collections and renamed as an output. Its distance
 * from the flow limits is penalised, and in every build mode the flow times the cost is added to
 * the feed cost equation. PreCheck validates the limits, the requested flow and the cost before
 * solving. After the mass flows are known the total cost is derived, and XML loading clears the
 * flow limits of lumped streams.
 */
using System;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Downstream.Properties;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using BelneLia.Ethylene.Maths.Nlp;
using System.Xml.XPath;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// node for a feed stream into the main unit
    /// </summary>
    public class FeedStreamNode : FeedNodeBase
    {
        /// <summary>
        /// Created in AddDatumsToCollection; read through the MinimumFlow, MaximumFlow, FeedCost
        /// and FeedTotalCost properties.
        /// </summary>
        private DoubleScalarDatum _minimumFlow;
        private DoubleScalarDatum _maximumFlow;
        private DoubleScalarDatum _feedCost;
        private DoubleScalarDatum _feedTotalCost;

        /// <summary>
        /// Initialise the image etc.
        /// </summary>
        protected override void DrawingInit()
        {
            IconShadow tempIconShadow;

            // Icons are cached by runtime type, so only the first node of each type builds an
            // IconShadow from Resources.ExternalStream; later nodes reuse it.
            if (!ClassIconShadowCache.TryGetValue(GetType(), out tempIconShadow))
            {
                tempIconShadow = new IconShadow(Resources.ExternalStream);
                ClassIconShadowCache.Add(GetType(), tempIconShadow);
            }
            InitIconShadow(tempIconShadow);
        }


        internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            bool canoniq;

            // True only for the PIMS build mode; it selects between penalised flow limits and a
            // free cost variable further down.
            canoniq = equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS;

            // A fresh variable collection is created on every build, so variables from a previous
            // build are not carried over.
            EquationVariables = new CompositionVariableCollection(); ;

            NlpVariable root;

            // Lumped streams get lumped input variables and all other stream types get full
            // component inputs; either call returns the root flow variable used below.
            if (UnderlyingStream.StreamType == FeedStreamType.Lumped)
            {
                root = equations.GenerateLumpedInputs(this, null, EquationVariables, EstimatedFractionComposition, EstimatedMassFlowRateDatum, 0.0);
            }
            else
            {
                root = equations.GenerateFullInputs(this, null, EquationVariables, EstimatedFractionComposition, EstimatedMassFlowRateDatum, 0.0);
            }

            // Collection of input transfer variables for this node; the limit and cost variables
            // are added to it later.
            NlpDictionary out2In = equations.CreateCollection(this, Names.Combine(EquationPrefix, "OP", "IN"), NlpDictionary.TransferDirection.Input);

            // Only non-PIMS builds turn the root into an output with soft flow limits; PIMS builds
            // leave it as an input.
            if (!canoniq)
            {
                // generate maximum and minimum flow

                NlpVariable limit;
                double value;
                double overOne;

                // Only entries inside each collection are removed, never collections from the
                // dictionary, so iterating Values while calling Remove is sound.
                foreach (NlpDictionary col in equations.Equations.Collections.Values)
                {
                    // remove the variable from all input constraints

                    if (col.ContainsValue(root))
                    {
                        col.Remove(root);
                    }
                }
                // re-direct root and set name
                EquipmentNodeEquationSupport.SwitchSuffix(root, "IN", "OUT");

                // generate hard max and min (if max or min given)

                value = MinimumFlow.CurrentValue;
                // Span between the limits, with 500 used for a missing maximum and -1 for a
                // missing minimum, clamped to at least 1e-05. Example: min 20 and max 120 give
                // 100, so each penalty weight is 0.01. Equal limits, or min above max, give 1e-05
                // and a weight of 100000.
                overOne = Math.Max(1e-05, (Double.IsNaN(MaximumFlow.CurrentValue) ? 500.0 : MaximumFlow.CurrentValue) - (Double.IsNaN(MinimumFlow.CurrentValue) ? -1.0 : MinimumFlow.CurrentValue));

                // The limit variable's minimum, maximum and default are all the current minimum
                // flow, which fixes it at that value.
                limit = equations.CreateVariable(this, Names.Combine(root.Name, "MIN", "IN"), value, value, value, root.Typical);
                equations.LinkAdd(limit, MinimumFlow, 0);
                out2In.Add(limit);
                // The shortfall below the limit variable is weighted by 1/overOne and added to the
                // operational penalty equation. The penalty is squared when the plant LP settings
                // ask for it and linear otherwise.
                root.AddMinimum(limit, 1.0 / overOne, PenaltyDeviation.Subtract, equations.OperationalPenaltyEquation, FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);

                // The same pattern is repeated for the upper limit, sharing the same overOne
                // weight.
                value = MaximumFlow.CurrentValue;
                limit = equations.CreateVariable(this, Names.Combine(root.Name, "MAX", "IN"), value, value, value, root.Typical);
                equations.LinkAdd(limit, MaximumFlow, 0);
                out2In.Add(limit);
                root.AddMaximum(limit, 1.0 / overOne, PenaltyDeviation.Subtract, equations.OperationalPenaltyEquation, FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);

                // Runs after SwitchSuffix and after the limit names were built from the old root
                // name, so the limits keep the name without the extra OUT part.
                root.Name = Names.Combine(root.Name, "OUT");

                // The renamed root is exposed through a new output collection, replacing the input
                // collections it was removed from.
                equations.CreateCollection(this, Names.Combine(EquationPrefix, "OP", "OUT"), NlpDictionary.TransferDirection.Output)
                    .Add(root);
            }
            else if (UnderlyingStream.StreamType == FeedStreamType.PyrolysisFeed)
            {
                // For PIMS pyrolysis feeds the root variable is marked explicitly as an input;
                // other PIMS feed types leave its type as generated.
                root.Type = NlpVariableType.Input;
            }

            // generate a stream cost

            NlpVariable feedCostVariable = equations.CreateVariable(this, Names.Combine(EquationPrefix, Names.FeedCost, "IN"), (canoniq) ? -1e+20 : FeedCost.CurrentValue, (canoniq) ? 1e+20 : FeedCost.CurrentValue, FeedCost.CurrentValue, 100.0);
            // The cost variable created above has bounds of ±1e20 in PIMS builds and is pinned to
            // the current cost otherwise. It is passed to LinkAdd together with the FeedCost
            // datum.
            equations.LinkAdd(feedCostVariable, FeedCost, 0);
            // Adds a term of 1.0 times the flow times the cost to the feed cost equation, so every
            // feed contributes its flow times unit price.
            equations.FeedCostEquation.AddTerm(1.0, root, feedCostVariable);
            // The cost variable also joins the input transfer collection, alongside any limit
            // variables.
            out2In.Add(feedCostVariable);
        }


        /// <summary>
        /// minimum flow of this feed stream
        /// </summary>
        public DoubleScalarDatum MinimumFlow
        {
            get { return _minimumFlow; }
        }

        /// <summary>
        /// maximum flow of this feed stream
        /// </summary>
        public DoubleScalarDatum MaximumFlow
        {
            get { return _maximumFlow; }
        }

        /// <summary>
        /// cost of the stream
        /// </summary>
        public DoubleScalarDatum FeedCost
        {
            get { return _feedCost; }
        }

        /// <summary>
        /// the total cost of this feed stream
        /// </summary>
        public DoubleScalarDatum FeedTotalCost
        {
            get { return _feedTotalCost; }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="furnaceWrapper"></param>
        /// <param name="underlyingStream"></param>
        [SuppressMessage("Microsoft.Design", "CA1068:CancellationTokenParametersMustComeLast")]
        public FeedStreamNode(FurnaceBankNode parent, FurnaceWrapper furnaceWrapper, FeedStream underlyingStream)
            : base(parent, furnaceWrapper, underlyingStream)
        {
        }



        /// <summary>
        /// initialise the datum collection
        /// </summary>
        protected override void InitDatumCollection()
        {
            Datums = DatumCollection.Create(this, @"furnaceFeedStream");
        }

        /// <summary>
        /// add the datums to the collection
        /// </summary>
        protected override void AddDatumsToCollection()
        {
            // Base datums must exist first, because each insert below targets the position before
            // the current last datum.
            base.AddDatumsToCollection();

            // in order to ensure that when creating grids the datums are in the correct order
            // these are added before the last datum in the collection
            Datums.InsertDatum(Datums.Count - 1, EstimatedMassFlowRateDatum = DoubleScalarDatum.Create(this.FlowsheetModel.DataModel, @"furnaceFeedStream.flowRequested", DatumBehaviour.Schedulable, this, true, true));
            // Each insert lands just before the last base datum, giving the order: base datums,
            // requested flow, minimum, maximum, cost, total cost, then the last base datum.
            Datums.InsertDatum(Datums.Count - 1, _minimumFlow = DoubleScalarDatum.Create(this.FlowsheetModel.DataModel, @"furnaceFeedStream.flowMinimum", DatumBehaviour.Schedulable, this, true, true));
            Datums.InsertDatum(Datums.Count - 1, _maximumFlow = DoubleScalarDatum.Create(this.FlowsheetModel.DataModel, @"furnaceFeedStream.flowMaximum", DatumBehaviour.Schedulable, this, true, true));
            Datums.InsertDatum(Datums.Count - 1, _feedCost = DoubleScalarDatum.Create(this.FlowsheetModel.DataModel, @"furnaceFeedStream.streamCost", DatumBehaviour.Schedulable, this, true, true));
            // The total cost is created with Output behaviour rather than Schedulable, because
            // CalculateDerivedFromMassFlows computes it.
            Datums.InsertDatum(Datums.Count - 1, _feedTotalCost = DoubleScalarDatum.Create(this.FlowsheetModel.DataModel, @"furnaceFeedStream.totalCost", DatumBehaviour.Output, this, false, true));
        }

        /// <summary>
        /// stream to which this node is linked
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public override FeedStream UnderlyingStream
        {
            get { return base.UnderlyingStream; }
            protected set
            {
                // Only a change of stream reconfigures the datums; assigning the same stream does
                // nothing.
                if (value != base.UnderlyingStream)
                {
                    base.UnderlyingStream = value;

                    // set up the warning datums if this is a lumped stream
                    if (value.StreamType == FeedStreamType.Lumped)
                    {
                        // For lumped streams the limits are made non-editable and default to the
                        // requested flow datum.
                        _minimumFlow.UserEditable = _maximumFlow.UserEditable = false;

                        _minimumFlow.DefaultValueDatum = _maximumFlow.DefaultValueDatum = EstimatedMassFlowRateDatum;
                    }
                    else
                    {
                        // For other streams the limits are editable and act as warning bounds on
                        // both the requested and the calculated flow datums.
                        _minimumFlow.UserEditable = _maximumFlow.UserEditable = true;

                        EstimatedMassFlowRateDatum.MinWarningDatum = CalculatedFeedFlowRateDatum.MinWarningDatum = _minimumFlow;
                        EstimatedMassFlowRateDatum.MaxWarningDatum = CalculatedFeedFlowRateDatum.MaxWarningDatum = _maximumFlow;
                    }
                }
            }
        }

        /// <summary>
        /// perform pre-checks for this feed
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        internal override BelneLia.Ethylene.Furnace.MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            BelneLia.Ethylene.Furnace.MessageType ret;

            // Starts from the base result, and every problem found below is merged into it with
            // CombineErrors.
            ret = base.PreCheck(error);

            double min = _minimumFlow.CurrentValue;
            double max = _maximumFlow.CurrentValue;
            double EstimatedMF = EstimatedCurrentMassFlowRate;

            // When the minimum is unknown the min/max inversion check is skipped. Only a missing
            // maximum, or a requested flow above the maximum, is checked.
            if (_minimumFlow.HasCurrentState(DatumState.Unknown))
            {
                // The callback is optional; a null delegate suppresses the message but the
                // severity is still combined into the result.
                if (error != null)
                {
                    error(MessageType.Error, Resources.MinimumFlowLimitNotSpecified, this);
                }

                ret = CombineErrors(ret, MessageType.Error);

                if (_maximumFlow.HasCurrentState(DatumState.Unknown))
                {
                    if (error != null)
                    {
                        error(MessageType.Error, Resources.MaximumFlowLimitNotSpecified, this);
                    }

                    ret = CombineErrors(ret, MessageType.Error);
                }
                else if (IsSignificantly.GreaterThan(EstimatedMF, max))
                {
                    if (error != null)
                    {
                        error(MessageType.Error, Resources.RequestedFlowAboveMaximum, this);
                    }

                    ret = CombineErrors(ret, MessageType.Error);
                }
            }
            else
            {
                // Example: min 10, max 5 and a requested flow of 8 report three errors, namely
                // below minimum, inverted limits and above maximum.
                if (IsSignificantly.LessThan(EstimatedMF, min))
                {
                    if (error != null)
                    {
                        error(MessageType.Error, Resources.RequestedFlowBelowMinimum, this);
                    }

                    ret = CombineErrors(ret, MessageType.Error);
                }

                if (_maximumFlow.HasCurrentState(DatumState.Unknown))
                {
                    if (error != null)
                    {
                        error(MessageType.Error, Resources.MaximumFlowLimitNotSpecified, this);
                    }

                    ret = CombineErrors(ret, MessageType.Error);
                }
                else
                {
                    // Compared with a plain greater-than, unlike the flow checks, which use
                    // IsSignificantly.
                    if (_minimumFlow.CurrentValue > _maximumFlow.CurrentValue)
                    {
                        if (error != null)
                        {
                            error(MessageType.Error, Resources.MinimumAndMaximumFlowLimitsInverted, this);
                        }

                        ret = CombineErrors(ret, MessageType.Error);
                    }
                    if (IsSignificantly.GreaterThan(EstimatedMF, max))
                    {
                        if (error != null)
                        {
                            error(MessageType.Error, Resources.RequestedFlowAboveMaximum, this);
                        }

                        ret = CombineErrors(ret, MessageType.Error);
                    }

                }
            }

            // A cost that is missing (NaN), zero or negative is an error.
            if (double.IsNaN(FeedCost.CurrentValue) || FeedCost.CurrentValue <= 0.0)
            {
                if (error != null)
                {
                    error(MessageType.Error, Resources.NoFeedCost, this);
                }

                ret = CombineErrors(ret, MessageType.Error);
            }

            return ret;
        }

        /// <summary>
        /// is this an end node that could be replaced 
        /// </summary>
        /// <returns></returns>
        public override bool IsReplaceableEndNode()
        {
            return false;
        }

        /// <summary>
        /// what sort of editing to allow
        /// </summary>
        /// <returns></returns>
        public override EquipmentNodeEditBehaviour EditBehaviour()
        {
            return EquipmentNodeEditBehaviour.None;
        }

        /// <summary>
        /// simulate the feed
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        internal override BelneLia.Ethylene.Furnace.MessageType Simulate([SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters")] EquipmentNodeErrorDelegate error)
        {
            // Delegates entirely to the base simulation.
            return base.Simulate(error);
        }

        /// <summary>
        /// calculate all the derived data from the current mass flows
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        internal override BelneLia.Ethylene.Furnace.MessageType CalculateDerivedFromMassFlows(EquipmentNodeErrorDelegate error)
        {
            MessageType ret = base.CalculateDerivedFromMassFlows(error);

            // Example: a cost of 2.5 and a calculated flow of 40 give 100; a NaN cost gives a NaN
            // total.
            FeedTotalCost.CurrentValue = FeedCost.CurrentValue * CalculatedCurrentFeedFlowRate;

            return ret;
        }

        /// <summary>
        /// write feed xml
        /// </summary>
        /// <param name="writer"></param>
        internal override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
        }

        /// <summary>
        /// read the object state from xml
        /// </summary>
        /// <param name="reader"></param>
        internal override void ReadXml(XPathNavigator reader)
        {
            // The base state must be loaded first, so the stream type is known and the loaded
            // limits can then be cleared.
            base.ReadXml(reader);

            // ensure that lumped streams do not have a fixed flow

            if (UnderlyingStream.StreamType == FeedStreamType.Lumped)
            {
                // Every key of the flowsheet model gets NaN limits, overriding any values read
                // from the file for lumped streams.
                foreach (object key in FlowsheetModel.Keys)
                {
                    _minimumFlow.SetKeyValue(key, Double.NaN);
                    _maximumFlow.SetKeyValue(key, Double.NaN);
                }
            }
        }
    }
}
