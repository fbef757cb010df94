/*
 * Represents a feed stream entering the furnace bank, tied to a FeedStream found by this node's
 * name. The node holds an estimated mass-fraction composition, an estimated total mass flow, and
 * one split datum per furnace. Before solving, PreCheck checks that no component fraction is
 * negative and that the fractions sum to more than zero. During simulation, Simulate multiplies
 * the estimated flow by each fraction of the full composition to fill the calculated per-component
 * mass flows. After solving, PostCheck reports a negative or zero flow and checks the output
 * composition. The constructor needs the composition and flow datums to already exist when its
 * body runs.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;
using System.Xml.XPath;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Furnace;

#endregion

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// A feed stream, entering the furnace bank, perhaps receiving dilution
    /// steam or being mixed with another stream.
    /// </summary>
    public abstract class FeedNodeBase : FurnaceBankSubNodeBase
    {
        #region Public Properties

        /// <summary>
        /// The estimated composition of the stream
        /// </summary>
        public MassFractionCompositionDatum EstimatedFractionComposition
        {
            // The datum is assigned in AddDatumsToCollection, so this is null until that has run.
            get { return _estimatedFractionComposition; }
        }

        /// <summary>
        /// Datums representing the split of this stream between multiple furnaces,
        /// sorted in furnace order.
        /// </summary>
        public DatumCollection FlowSplits
        {
            // Holds the same datum objects that each furnace node holds in FeedFlows (see
            // AddStreamSplitDatums).
            get { return _flowSplits; }
        }

        /// <summary>
        /// The feed stream for which we will give the estimate. This is set initially
        /// and can be refreshed (as we will probably begin as a new version of the
        /// network).
        /// </summary>
        public virtual FeedStream UnderlyingStream
        {
            // Replaced by RefreshCachedObjects after the furnace bank is re-imported, so callers
            // should not keep their own reference across an import.
            get { return _underlyingStream; }
            protected set { _underlyingStream = value; }
        }

        #endregion

        #region Public Methods - Datum Management

        /// <summary>
        /// Refresh any references within this object that are to objects outside
        /// the furnace bank (and thus will have moved when we re-imported that
        /// furnace bank).
        /// </summary>
        internal override void RefreshCachedObjects()
        {
            // The lookup uses this node's Name, which the constructor copies from the stream, so
            // renaming the node would change which stream is found.
            UnderlyingStream =  FurnaceWrapper.FurnaceBank.GetFeedStreamByName(this.Name);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// underlyingStream must not be null. The body writes through EstimatedCurrentMassFlowRate
        /// and EstimatedFullCompositionFraction, so both backing datums must already be set. This
        /// file sets the composition datum only in AddDatumsToCollection and the flow datum only
        /// through the protected setter.
        /// </summary>
        protected FeedNodeBase(FurnaceBankNode parent, FurnaceWrapper furnaceWrapper, FeedStream underlyingStream)
            : base(parent, furnaceWrapper)
        {
            if (underlyingStream == null)
            {
                throw new ArgumentNullException("underlyingStream");
            }
            UnderlyingStream = underlyingStream;
            // Name and description start as copies of the stream's values and are not kept in sync
            // with it afterwards.
            Name = underlyingStream.Name;
            Description = underlyingStream.Description;

            // Starts with a nominal flow of 1.0, so a new node has a positive flow and passes the
            // zero-flow warning in PostCheck.
            EstimatedCurrentMassFlowRate = 1.0;
            // This is the full composition, including any Rest group, so the uniform share below
            // also covers that entry.
            CompositionFraction compositionFraction = EstimatedFullCompositionFraction;
            try
            {
                // BeginUpdate/EndUpdate batch the writes; the finally block closes the batch even
                // if an assignment throws.
                compositionFraction.BeginUpdate();
                for (int i = 0; i < compositionFraction.Count; ++i)
                {
                    // Gives every entry an equal share, for example 0.25 each with four entries,
                    // so the fractions sum to 1 and PreCheck's positive-total test passes.
                    compositionFraction[i] = 1.0 / compositionFraction.Count;
                }
            }
            finally
            {
                compositionFraction.EndUpdate();
            }
        }

        #endregion

        #region Protected Methods - Datum Management
        /// <summary>
        /// Add the datums to the collection
        /// </summary>
        protected override void AddDatumsToCollection()
        {
            // The base datums are registered first, and then this node's own datums are added.
            base.AddDatumsToCollection();

            // Assigns the field and registers the datum in one step, so the field and the
            // collection always refer to the same object.
            Datums.AddDatum(_estimatedFractionComposition = new MassFractionCompositionDatum(
                "composition",
                "Composition",
                "Stream composition",
                DatumBehaviour.CalculatedInput,
                this,
                Units.FractionPercent,
                true,
                true));
            // Created empty; AddStreamSplitDatums fills it once the furnace nodes are known.
            Datums.AddDatum(_flowSplits = DatumSet.Create(this, "flowSplits"));
        }

        /// <summary>
        /// When we import the node, and create furnace nodes to represent the furnace
        /// bank, we need to create per-furnace outputs.
        /// </summary>
        /// <param name="furnaceNodes"></param>
        internal void AddStreamSplitDatums(List<FurnaceNode> furnaceNodes)
        {
            // Clearing first means repeated imports replace the split datums instead of piling
            // them up.
            _flowSplits.ClearAllDatums();
            if (furnaceNodes == null)
            {
                // A null list leaves the node with no split datums.
                return;
            }
            foreach (FurnaceNode node in furnaceNodes)
            {
                // Each furnace gets its own output mass-flow datum, and it is not user editable.
                DoubleScalarDatum datum = DoubleScalarDatum.Create(
                    FlowsheetModel.DataModel,
                    "equipmentNode.massFlowRate",
                    DatumBehaviour.Output,
                    this,
                    false,
                    true);
                // For example, a stream named A feeding furnace F1 gives the datum name "A to F1".
                datum.Name = String.Format(CultureInfo.CurrentCulture, "{0} to {1}", this.Name, node.Name);
                datum.Description = String.Format(CultureInfo.CurrentCulture, "Mass flow from stream {0} to furnace {1}", this.Name, node.Name);
                // The same datum instance goes into both this node's splits and the furnace's
                // FeedFlows, so a value set through one is seen through the other.
                _flowSplits.AddDatum(datum);
                node.FeedFlows.AddDatum(datum);
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The estimated composition, including the Rest group if any
        /// (which will be empty / zero in this case).
        /// </summary>
        public CompositionFraction EstimatedFullCompositionFraction
        {
            // Reads through the composition datum, so it throws if AddDatumsToCollection has not
            // yet created that datum.
            get { return _estimatedFractionComposition.FullCompositionDatum.CurrentValue; }
        }

        public double EstimatedCurrentMassFlowRate
        {
            get { return _estimatedMassFlowRateDatum.CurrentValue; }
            set { _estimatedMassFlowRateDatum.CurrentValue = value; }
        }

        /// <summary>
        /// The datum containing the estimated mass flow rate
        /// before we have seen the results.
        /// </summary>
        public DoubleScalarDatum EstimatedMassFlowRateDatum
        {
            get { return _estimatedMassFlowRateDatum; }
            protected set { _estimatedMassFlowRateDatum = value; }
        }

        #endregion

        #region Solver / Simulator interface

        internal override BelneLia.Ethylene.Furnace.MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            MessageType result = base.PreCheck(error);
            // Checks the estimated composition itself rather than the full composition that has
            // the Rest group added.
            CompositionFraction fraction = this.EstimatedFractionComposition.CurrentValue;
            double fractionTotal = 0.0;
            for (int i = 0; i < fraction.Count; ++i)
            {
                // The running total includes negative entries. For example, {0.5, -0.5} reports
                // one negative-component error and also the non-positive total error.
                fractionTotal += fraction[i];
                if (fraction[i] < 0)
                {
                    result = CombineErrors(result, MessageType.Error);
                    // Component names come from ComponentList.SpyroList by the same index i, which
                    // assumes both lists use the same component order. Values are shown in the
                    // datum's current display units.
                    error(MessageType.Error,
                        string.Format(CultureInfo.CurrentCulture,
                            Resources.ComponentFlowError,
                            ComponentList.SpyroList.Components[i].Component,
                            EstimatedFractionComposition.CurrentUnits.Display.ExternalPretty(fraction[i])),
                        this);
                }
            }
            // All-zero or net-negative fractions cannot be scaled into flows, so this is an error
            // and not a warning.
            if (fractionTotal <= 0.0)
            {
                result = CombineErrors(result, MessageType.Error);
                error(
                    MessageType.Error,
                    Resources.CompositionNotPositive,
                    this);
            }
            return result;
        }

        internal override BelneLia.Ethylene.Furnace.MessageType PostCheck(EquipmentNodeErrorDelegate error)
        {
            MessageType result = base.PostCheck(error);
            double flow = EstimatedCurrentMassFlowRate;
            // A negative flow is an error, but an exactly zero flow is only a warning, so a stream
            // can be switched off.
            if (flow < 0.0)
            {
                error(
                    MessageType.Error,
                    string.Format(CultureInfo.CurrentCulture, Resources.StreamFlowNegative, this.Name),
                    this);
                result = CombineErrors(result, MessageType.Error);
            }
            else if (flow == 0.0)
            {
                error(
                    MessageType.Warning,
                    string.Format(CultureInfo.CurrentCulture, Resources.StreamFlowZero, this.Name),
                    this);
                result = CombineErrors(result, MessageType.Warning);
            }
            // The output composition check is combined into the result whatever the outcome of the
            // flow test.
            result = CombineErrors(
                result,
                EstimatedFullCompositionFraction.CheckOk(error, this, Resources.Output));
            return result;
        }

        internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
        {
            try
            {
                CalculateComponentMassFlows(this.EstimatedCurrentMassFlowRate);
                return MessageType.None;
            }
            catch (Exception ex)
            {
                // Any failure is wrapped with this node, so the caller can tell which node's
                // simulation failed.
                throw new SimulationException(ex, this);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Takes the flow as a parameter, so callers can spread a flow other than the estimate over
        /// the same composition.
        /// </summary>
        internal void CalculateComponentMassFlows(double massFlow)
        {
            CompositionFraction fraction = EstimatedFullCompositionFraction;
            MassFlowCollection flow = CalculatedCurrentFullMassComposition;
            try
            {
                flow.BeginUpdate();
                for (int i = 0; i < fraction.Count; ++i)
                {
                    // A NaN fraction produces zero flow instead of spreading NaN. For example, a
                    // flow of 10 with fractions {0.2, NaN, 0.8} gives {2, 0, 8}.
                    if (Double.IsNaN(fraction[i]))
                    {
                        flow[i] = 0.0;
                    }
                    else
                    {
                        flow[i] = massFlow * fraction[i];
                    }
                }
            }
            finally
            {
                flow.EndUpdate();
            }
        }
        #endregion

        #region Control Creation

        public override Control CreateControl(EditModes editMode)
        {
            // editMode is ignored; the editor is always opened in full design mode.
            StreamNodeProperties properties = new StreamNodeProperties();
            properties.EditMode = BaseProperties.EditorMode.FullDesign;
            properties.SetEquipment(this);
            return properties;
        }

        #endregion

        #region XML Methods

        internal override void WriteXml(XmlWriter writer)
        {
            // No data of its own is written here; the composition and split datums are handled, if
            // at all, by the base class.
            base.WriteXml(writer);
        }

        internal override void ReadXml(XPathNavigator reader)
        {
            base.ReadXml(reader);
        }

        #endregion

        #region Private Data

        /// <summary>
        /// Backing fields; see the matching properties for when each one is assigned.
        /// </summary>
        private FeedStream _underlyingStream;
        private MassFractionCompositionDatum _estimatedFractionComposition;
        private DoubleScalarDatum _estimatedMassFlowRateDatum;
        private DatumCollection _flowSplits;

        #endregion
    }
}
