/*
 * Models splitter units that divide one feed's per-component mass flows among several outlets by
 * fixed split fractions. SplitNodeBase holds a split table (one SplitCollection per outlet,
 * indexed by component) and an efficiency datum. Simulate applies the table directly, and
 * BuildEquationsPhase1 writes the same relation as solver equations. With exactly two outlets and
 * a positive efficiency, fractions other than 0, 0.5 and 1 are pulled toward 0.5 by one shared
 * formula. The subclasses only pick an icon, seed the table in their constructors and attach
 * product nodes to outlets.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Globalization;

using BelneLia.Ethylene.Maths.Nlp;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Downstream
{
    #region SplitNodeBase

    /// <summary>
    /// Common base for every splitter. The split table must stay as long as NumberStreams, and
    /// AddStream, DeleteStream and ReadXml keep the two in step.
    /// </summary>
    public abstract class SplitNodeBase : EquipmentNodeBase
    {
        /// <summary>
        /// Created in AddDatumsToCollection with a default of 0.0. Zero turns the efficiency
        /// adjustment off in both Simulate and BuildEquationsPhase1.
        /// </summary>
        private DoubleScalarDatum _efficiency;
        /// <summary>
        /// Outer index is the outlet and inner index is the component, so _streams[i][j] is the
        /// fraction of component j sent to outlet i.
        /// </summary>
        private StreamSplitCollection _streams;

        /// <summary>
        /// The icon shadow is cached per concrete type, so only the first instance of a type builds
        /// it. A subclass that does not override this method gets the Column2 icon under its own
        /// type key.
        /// </summary>
        protected override void DrawingInit()
        {
            IconShadow shadow;

            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.Column2);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        #region Solver

        /// <summary>
        /// Gives each outlet a CompositionVariableCollection that holds, for each component, either
        /// the inlet variable itself, null, or a new variable tied to the inlet by one equation.
        /// The inlet's EquationVariables must already be filled in before this runs.
        /// </summary>
        internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            // In PIMS mode the efficiency variable may range over 0 to 1. Otherwise both bounds
            // are pinned to the current efficiency.
            bool pims = equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS;
            double efficiency = Efficiency;
            // Efficiency only applies to a unit with exactly two outlets and a non-zero efficiency.
            // Otherwise the splits are used as stored.
            bool splitterMode = (efficiency > 0.0 && Downstream.Count == 2);
            NlpVariable eff = null;

            if (splitterMode)
            {
                // If all the split values are 0, 0.5, or 1,
                // the splitter is treated as a basic splitter, and efficiency is not applied.
                // The equation is built only when it is needed.
                bool needsEff = false;
                // Only outlet 0 is checked. With two outlets whose fractions sum to 1, as PreCheck
                // requires, outlet 1 is 0, 0.5 or 1 exactly when outlet 0 is. For example, the
                // splits {0, 1, 0.5} leave needsEff false.
                for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                {
                    double s0 = Streams[0][i];
                    if (s0 != 0.0 && s0 != 1.0 && s0 != 0.5)
                    {
                        needsEff = true;
                        break;
                    }
                }

                if (!needsEff)
                {
                    splitterMode = false;
                }
            }

            // Efficiency becomes a solver variable only when its datum is schedulable. Otherwise
            // the adjustment is folded into a constant split further down.
            if (splitterMode && EfficiencyDatum.Behaviour == DatumBehaviour.Schedulable)
            {
                eff = equations.CreateVariable(this,
                    Names.Combine(EquationPrefix, "PERFORMANCE", "IN"),
                    pims ? 0.0 : efficiency, pims ? 1.0 : efficiency, efficiency);
                // Ties the new variable to the efficiency datum with a zero offset.
                equations.LinkAdd(eff, _efficiency, 0.0);
                // Registers the efficiency variable as an input of this node's "OP" collection.
                equations.CreateCollection(this, Names.Combine(EquationPrefix, "OP"),
                    NlpDictionary.TransferDirection.Input).Add(eff);
            }

            for (int i = 0; i < Downstream.Count; i++)
            {
                // Each build replaces the outlet's collection, so variables from an earlier build
                // are not carried over.
                Downstream[i].EquationVariables = new CompositionVariableCollection();
                for (int j = 0; j < CompositionDataCollection.Components.Count; j++)
                {
                    double sj = Streams[i][j];
                    // A null inlet variable means the component takes no part in the equation set,
                    // so the outlet variable is null as well.
                    if (EquationVariables[j] == null)
                    {
                        Downstream[i].EquationVariables[j] = null;
                    }
                    else
                    {
                        // A split of 1 reuses the inlet variable, and a split of 0 leaves the slot
                        // null. Neither case adds an equation or a variable.
                        if (sj == 1.0)
                        {
                            Downstream[i].EquationVariables[j] = EquationVariables[j];
                        }
                        else if (sj == 0.0)
                        {
                            Downstream[i].EquationVariables[j] = null;
                        }
                        else
                        {
                            // The name is the inlet composition variable name plus "_" and the
                            // 1-based outlet number. Outlet index 0 gets the suffix "_1".
                            NlpEquation srcsum = equations.CreateEquation(this,
                                EquationCompositionVariableName(j) + "_" + (i + 1).ToString(CultureInfo.InvariantCulture),
                                NlpEquationType.Equal, 0);
                            // Outlet variable bounds are -1 to 500. Its start value is the last
                            // calculated outlet flow, raised to 0 if negative.
                            NlpVariable var = equations.CreateVariable(this,
                                Downstream[i].EquationCompositionVariableName(j),
                                -1.0, 500.0, Math.Max(0.0, Downstream[i].CalculatedCurrentFullMassComposition[j]));

                            double split = sj;
                            // Efficiency is fixed here, so the adjusted split is a constant. For
                            // s=0.25 and e=0.5, the result is 0.25/(0.5-0.25+0.5)=0.333. For
                            // s=0.75 it is 0.5/0.75=0.667, the complement. At e=1 either formula
                            // returns s unchanged, and as e approaches 0 both tend to 0.5.
                            if (splitterMode && eff == null)
                            {
                                if (split < 0.5)
                                {
                                    split = split / (2 * split - 2 * efficiency * split + efficiency);
                                }
                                else
                                {
                                    split = (2 * efficiency * split - efficiency - split + 1) / (2 * efficiency * split - efficiency - 2 * split + 2);
                                }
                            }

                            // This is the linear case, -var + split*inlet = 0, so outlet = split ×
                            // inlet. It covers a split of exactly 0.5 even when efficiency is a
                            // variable, because the adjustment leaves 0.5 unchanged.
                            if (eff == null || split == 0.5)
                            {
                                srcsum.AddTerm(-1, var);
                                srcsum.AddTerm(split, EquationVariables[j]);
                            }
                            else if (split < 0.5)
                            {
                                // Expanding 2s·var + (1-2s)·eff·var - s·inlet = 0 gives var =
                                // s·inlet/(2s - 2e·s + e), which is the fixed-efficiency formula
                                // for s < 0.5 with eff as a variable. The eff·var term makes the
                                // equation bilinear.
                                srcsum.AddTerm(2 * split, var);
                                srcsum.AddTerm(1 - 2 * split, eff, var);
                                srcsum.AddTerm(-split, EquationVariables[j]);
                            }
                            else  // (split > 0.5)
                            {
                                // Solving gives var = inlet·((1-s) + (2s-1)·e)/((2-2s) +
                                // (2s-1)·e), which matches the s ≥ 0.5 formula. Both terms that
                                // contain eff are bilinear.
                                srcsum.AddTerm(2 - 2 * split, var);
                                srcsum.AddTerm(2 * split - 1, eff, var);
                                srcsum.AddTerm(-(1 - split), EquationVariables[j]);
                                srcsum.AddTerm(-(2 * split - 1), eff, EquationVariables[j]);
                            }

                            // Outlets further downstream see this variable as their inlet
                            // composition for component j.
                            Downstream[i].EquationVariables[j] = var;
                        }
                    }
                }
            }
        }

        #endregion Solver

        #region Init

        protected override void InitDatumCollection()
        {
            // The splitter's datums are grouped under the "splitter" collection name.
            Datums = DatumCollection.Create(this, "splitter");
        }

        #endregion Init

        #region Properties

        /// <summary>
        /// The split table is exposed directly. Callers, including the subclass constructors, write
        /// fractions into it in place.
        /// </summary>
        public StreamSplitCollection Streams
        {
            get { return _streams; }
        }

        /// <summary>
        /// Reads and writes the datum's current value.
        /// </summary>
        public double Efficiency
        {
            get { return _efficiency.CurrentValue; }
            set { _efficiency.CurrentValue = value; }
        }

        public DoubleScalarDatum EfficiencyDatum
        {
            get { return _efficiency; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The outlet count is set before the table is built, and the table gets one
        /// SplitCollection per outlet. Subclasses fill in the fractions after this runs.
        /// </summary>
        protected SplitNodeBase(FlowsheetModel flowsheetModel, int numberStreams)
            : base(flowsheetModel)
        {
            DefaultNamePrefix = Resources.PrefixColumn;
            SetNumberStreams(numberStreams);
            _streams = new StreamSplitCollection();
            for (int i = 0; i < numberStreams; i++)
            {
                _streams.Add(new SplitCollection());
            }
        }

        /// <summary>
        /// Appends an outlet whose fractions are whatever a new SplitCollection holds. The
        /// efficiency behaviour is re-evaluated because more than two outlets forces it to
        /// design-time.
        /// </summary>
        public SplitCollection AddStream()
        {
            SplitCollection spc = new SplitCollection();
            SetNumberStreams(NumberStreams + 1);

            _streams.Add(spc);

            SetEfficiencyDatumBehaviour();

            return spc;
        }

        public void DeleteStream()
        {
            // With no outlets there is nothing to remove, so this throws instead of letting the
            // count go negative.
            if (NumberStreams == 0)
            {
                throw new InvalidOperationException(Resources.NoStreamsToDelete);
            }

            SetNumberStreams(NumberStreams - 1);
            // Removes outlets from the end, so the remaining outlets keep their indices and
            // fractions.
            while (_streams.Count > NumberStreams)
            {
                _streams.RemoveAt(NumberStreams);
            }

            SetEfficiencyDatumBehaviour();
        }

        /// <summary>
        /// Efficiency can be scheduled only with at most two outlets and a value known for the
        /// design key. Otherwise it is design-time only, and BuildEquationsPhase1 then uses it as a
        /// constant.
        /// </summary>
        protected void SetEfficiencyDatumBehaviour()
        {
            if (NumberStreams > 2 || !_efficiency.IsKnown(FlowsheetModel.DesignKey))
            {
                ParameterDatumSupport.SetDatumBehaviourType(_efficiency, DatumBehaviour.DesignTime);
            }
            else
            {
                ParameterDatumSupport.SetDatumBehaviourType(_efficiency, DatumBehaviour.Schedulable);
            }
        }

        protected override void AddDatumsToCollection()
        {
            base.AddDatumsToCollection();

            // The trailing true arguments and the Schedulable start behaviour are set at creation.
            // The real behaviour is fixed later by SetEfficiencyDatumBehaviour.
            Datums.AddDatum(_efficiency = DoubleScalarDatum.Create(FlowsheetModel.DataModel,
                "splitter.efficiency", DatumBehaviour.Schedulable, this, true, true));
            _efficiency.ValueForDefault = 0.0;
            // Subscribes so that a change to the design-key value can switch the datum between
            // schedulable and design-time.
            _efficiency.DatumChangedCallback += new DatumChangedHandler(_efficiency_ValueChangedCallback);
        }

        private void _efficiency_ValueChangedCallback(Datum datum, DatumChangedEventArgs e)
        {
            // Ignores events without the ValueChanged flag and changes to keys other than the
            // design key.
            if ((e.EventType & DatumEventType.ValueChanged) == DatumEventType.ValueChanged)
            {
                if (e.ChangedKey == FlowsheetModel.DesignKey)
                {
                    SetEfficiencyDatumBehaviour();
                }
            }
        }

        #endregion

        #region Simulation

        /// <summary>
        /// Each outlet flow is split × feed for every component. The same efficiency adjustment as
        /// in BuildEquationsPhase1 is applied inline.
        /// </summary>
        internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
        {
            try
            {
                MassFlowCollection feed = CalculatedCurrentFullMassComposition;
                double efficiency = Efficiency;
                // A zero efficiency turns the adjustment off, as in BuildEquationsPhase1; at
                // e = 0 the adjustment would otherwise force every split to 0.5.
                bool splitterMode = (efficiency > 0.0 && Downstream.Count == 2);

                for (int i = 0; i < Downstream.Count; i++)
                {
                    MassFlowCollection mfly = Downstream[i].CalculatedCurrentFullMassComposition;

                    try
                    {
                        // The updates to an outlet are bracketed by BeginUpdate and EndUpdate. The
                        // finally block closes the bracket even if a calculation throws.
                        mfly.BeginUpdate();

                        for (int j = 0; j < feed.Count; j++)
                        {
                            double split = _streams[i][j];
                            // Fractions of 0, 0.5 and 1 fall through unchanged. So unlike
                            // BuildEquationsPhase1 this needs no all-basic check, because the
                            // result is the same.
                            if (splitterMode && split > 0.0 && split < 1.0)
                            {
                                if (split < 0.5)
                                {
                                    split = split / (2 * split - 2 * efficiency * split + efficiency);
                                }
                                else if (split > 0.5)
                                {
                                    split = (2 * efficiency * split - efficiency - split + 1) / (2 * efficiency * split - efficiency - 2 * split + 2);
                                }
                            }
                            // For example, an adjusted split of 0.333 on a 30-unit feed puts 10
                            // units on this outlet.
                            mfly[j] = split * feed[j];
                        }
                    }
                    finally
                    {
                        mfly.EndUpdate();
                    }
                }

                return MessageType.None;
            }
            catch (Exception x)
            {
                // Any failure is rethrown wrapped with this node attached, so the error can be
                // traced to the unit.
                throw new SimulationException(x, this);
            }
        }

        #endregion

        #region GUI

        /// <summary>
        /// The editor always opens in full-design mode, whatever editMode is passed in.
        /// </summary>
        public override Control CreateControl(EditModes editMode)
        {
            SplitProperties control = new SplitProperties();
            control.EditMode = BaseProperties.EditorMode.FullDesign;
            control.SetEquipment(this);
            return control;
        }

        /// <summary>
        /// Checks every component column of the split table. Each fraction must lie in [0, 1], and
        /// each column must sum to 1 within IsSignificantly's tolerance. Every failure is reported
        /// and folded into the returned state instead of stopping at the first one.
        /// </summary>
        internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            MessageType precheckState = base.PreCheck(error);
            if (_streams.Count > 0)
            {
                // The component count is taken from outlet 0, so all outlets are assumed to have
                // the same length.
                for (int j = 0; j < _streams[0].Count; j++)
                {
                    double sum = 0.0;
                    for (int i = 0; i < _streams.Count; i++)
                    {
                        sum += _streams[i][j];
                        if (_streams[i][j] < 0.0 || _streams[i][j] > 1.0)
                        {
                            // The message gets the 0-based outlet index, the 1-based component
                            // number and the node name.
                            error(MessageType.Error,
                                string.Format(CultureInfo.CurrentCulture, Resources.InvalidSplit1, i, j + 1, Name), this);
                            precheckState = CombineErrors(precheckState, MessageType.Error);
                        }
                    }
                    if (IsSignificantly.Different(sum, 1.0))
                    {
                        error(MessageType.Error,
                            string.Format(CultureInfo.CurrentCulture, Resources.InvalidSplit2, j + 1, Name), this);
                        precheckState = CombineErrors(precheckState, MessageType.Error);
                    }
                }
            }
            else
            {
                // A splitter with no outlets cannot be checked per component, so it is reported as
                // a single error.
                error(MessageType.Error,
                   string.Format(CultureInfo.CurrentCulture, Resources.NoSplitStreams, Name), this);
                precheckState = CombineErrors(precheckState, MessageType.Error);
            }
            return precheckState;
        }

        #endregion

        #region XML Serialisation
        /// <summary>
        /// After the base data, writes one "streamSplit" element per outlet in table order. ReadXml
        /// relies on that order to rebuild the indices.
        /// </summary>
        internal override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            foreach (SplitCollection streamSplit in Streams)
            {
                writer.WriteStartElement("streamSplit");
                streamSplit.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The number of "streamSplit" elements sets the outlet count. Outlets are filled in
        /// document order, and a SplitCollection is created only when the table is shorter than the
        /// element count.
        /// </summary>
        internal override void ReadXml(XPathNavigator reader)
        {
            base.ReadXml(reader);
            XPathNodeIterator streamSplitIter = reader.Select("streamSplit");
            int s = 0;
            SetNumberStreams(streamSplitIter.Count);
            while (streamSplitIter.MoveNext())
            {
                if (_streams.Count <= s)
                {
                    _streams.Add(new SplitCollection());
                }
                _streams[s].ReadXml(streamSplitIter.Current);

                s++;
            }

            // The outlet count may have changed, so the efficiency behaviour is re-evaluated after
            // loading.
            SetEfficiencyDatumBehaviour();
        }
        #endregion
    }

    #endregion

    #region VariableSplitNode

    /// <summary>
    /// A general splitter with two outlets by default and any number of outlets on request.
    /// </summary>
    public class VariableSplitNode : SplitNodeBase
    {
        public VariableSplitNode(FlowsheetModel flowsheetModel)
            : this(flowsheetModel, 2)
        {
        }

        public VariableSplitNode(FlowsheetModel flowsheetModel, int initialNumberStreams)
            : base(flowsheetModel, initialNumberStreams)
        {
            for (int i = 0; i < NumberStreams; i++)
            {
                for (int j = 0; j < CompositionDataCollection.Components.Count; j++)
                {
                    // Every outlet except the last is seeded with 1.0, and the last outlet with
                    // 0.0. With the default two outlets, all of each component goes to outlet 0.
                    if (i < NumberStreams - 1)
                    {
                        Streams[i][j] = 1.0;
                    }
                    else
                    {
                        Streams[i][j] = 0.0;
                    }
                }
            }
            Description = Resources.ColumnName;
        }
    }

    #endregion VariableSplitNode

    #region FractionNode

    /// <summary>
    /// Seeds a two-outlet table from each component's molecular weight relative to a key component,
    /// which is matched case-insensitively by its Component name.
    /// </summary>
    public class FractionNode : SplitNodeBase
    {
        protected FractionNode(FlowsheetModel flowsheetModel, string name)
            : base(flowsheetModel, 2)
        {
            // Holds the key component's molecular weight once the loop below finds it.
            double MW = 0.0;
            for (int j = 0; j < CompositionDataCollection.Components.Count; j++)
            {
                if (string.Compare(CompositionDataCollection.Components[j].Component,
                    name, true, CultureInfo.InvariantCulture) == 0)
                {
                    MW = CompositionDataCollection.Components[j].MolecularWeight;
                    break;
                }
            }
            for (int j = 0; j < CompositionDataCollection.Components.Count; j++)
            {
                double value;
                double MWj = CompositionDataCollection.Components[j].MolecularWeight;
                // Components no heavier than the key send at least 0.995 to outlet 0, capped at 1.
                // With a key MW of 30, MW 16 gives 1.0, MW 28 gives 0.9961, and the key itself
                // gives 0.995.
                if (MWj <= MW)
                {
                    value = Math.Min(1.0, 0.995 + (0.005) * (MW - MWj) / (0.3 * MW));
                }
                else
                {
                    // Heavier components fall off steeply. With a key MW of 30, MW 31 gives 0.995
                    // - 0.995/1.5 = 0.332, and MW 44 goes below zero, so it is clamped to 0.
                    value = Math.Max(0.0, 0.995 - (0.995) * (MWj - MW) / (0.05 * MW));
                }
                Streams[0][j] = value;
                // Outlet 1 takes the complement, so each component column sums to 1 as PreCheck
                // requires.
                Streams[1][j] = 1.0 - value;
            }
        }
    }

    #endregion

    #region DemethanizerNode

    /// <summary>
    /// A fraction node keyed on the CH4 component.
    /// </summary>
    public class DemethanizerNode : FractionNode
    {
        /// <summary>
        /// Uses the same per-type icon cache as the base class, with the CH4 column icon.
        /// </summary>
        protected override void DrawingInit()
        {
            IconShadow shadow;

            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.Column_CH4);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        public DemethanizerNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel, "CH4")
        {
            // The two-outlet MW-based table is already seeded by FractionNode at this point.
            Description = Resources.DeMethanizerName;
        }
    }

    #endregion

    #region DeethanizerNode

    /// <summary>
    /// A fraction node keyed on the C2H6 component.
    /// </summary>
    public class DeethanizerNode : FractionNode
    {
        protected override void DrawingInit()
        {
            IconShadow shadow;

            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.Column_C2H6);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        public DeethanizerNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel, "C2H6")
        {
            Description = Resources.DeEthanizerName;
        }
    }

    #endregion

    #region DepropanizerNode

    /// <summary>
    /// A fraction node keyed on the C3H8 component.
    /// </summary>
    public class DepropanizerNode : FractionNode
    {
        protected override void DrawingInit()
        {
            IconShadow shadow;

            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.Column_C3H8);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        public DepropanizerNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel, "C3H8")
        {
            Description = Resources.DePropanizerName;
        }
    }

    #endregion

    #region DebutanizerNode

    /// <summary>
    /// A fraction node keyed on the IBUTA component.
    /// </summary>
    public class DebutanizerNode : FractionNode
    {
        protected override void DrawingInit()
        {
            IconShadow shadow;

            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.Column_C4H10);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        public DebutanizerNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel, "IBUTA")
        {
            Description = Resources.DeButanizerName;
            // Outlet 1, the side that takes components heavier than the key, feeds a product node
            // named "Gasoline".
            Attach(1, new ProductNode(flowsheetModel, "Gasoline"));
        }
    }

    #endregion

    #region C2SplitterNode

    /// <summary>
    /// A fraction node keyed on C2H4, with a product node on each outlet.
    /// </summary>
    public class C2SplitterNode : FractionNode
    {
        protected override void DrawingInit()
        {
            IconShadow shadow;

            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.Column);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        public C2SplitterNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel, "C2H4")
        {
            Description = Resources.C2SplitterName;
            Attach(0, new ProductNode(flowsheetModel, "C2H4"));
            Attach(1, new ProductNode(flowsheetModel, "C2H6"));
        }
    }

    #endregion

    #region C3SplitterNode

    /// <summary>
    /// A fraction node keyed on C3H6, with a product node on each outlet.
    /// </summary>
    public class C3SplitterNode : FractionNode
    {
        protected override void DrawingInit()
        {
            IconShadow shadow;

            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.Column);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        public C3SplitterNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel, "C3H6")
        {
            Description = Resources.C3SplitterName;
            Attach(0, new ProductNode(flowsheetModel, "C3H6"));
            Attach(1, new ProductNode(flowsheetModel, "C3H8"));
        }
    }

    #endregion

    #region GasolineSplitterNode

    /// <summary>
    /// A fraction node keyed on C8ISO. Its heavy outlet 1 feeds a "Fuel oil" product node.
    /// </summary>
    public class GasolineSplitterNode : FractionNode
    {
        protected override void DrawingInit()
        {
            IconShadow shadow;

            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.Column);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        public GasolineSplitterNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel, "C8ISO")
        {
            Description = Resources.GasolineSplitterName;
            Attach(1, new ProductNode(flowsheetModel, "Fuel oil"));
        }
    }

    #endregion

    #region H2SplitterNode

    /// <summary>
    /// A fixed splitter that matches components by Formula rather than by Component name.
    /// </summary>
    public class H2SplitterNode : SplitNodeBase
    {
        protected override void DrawingInit()
        {
            IconShadow shadow;

            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.Column);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        public H2SplitterNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel, 2)
        {
            Description = Resources.H2CH4SplitterName;

            // The H2 formula goes entirely to outlet 0, and every other component goes to outlet
            // 1. All fractions are 0 or 1, so the efficiency adjustment never applies to this
            // table.
            for (int j = 0; j < CompositionDataCollection.Components.Count; j++)
            {
                if (string.Compare(CompositionDataCollection.Components[j].Formula,
                    "H2", true, CultureInfo.InvariantCulture) == 0)
                {
                    Streams[0][j] = 1.0;
                    Streams[1][j] = 0.0;
                }
                else
                {
                    Streams[0][j] = 0.0;
                    Streams[1][j] = 1.0;
                }
            }
            Attach(0, new ProductNode(flowsheetModel, "H2"));
            Attach(1, new ProductNode(flowsheetModel, "CH4"));
        }
    }

    #endregion

    #region AcidGasSplitterNode

    /// <summary>
    /// A fixed two-outlet splitter whose outlet 1 feeds an acid-gas product node.
    /// </summary>
    public class AcidGasSplitterNode : SplitNodeBase
    {
        protected override void DrawingInit()
        {
            IconShadow shadow;

            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.Dryer);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        public AcidGasSplitterNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel, 2)
        {
            Description = Resources.AcidGasSeparatorName;

            // CO and CO2 go to outlet 1, H2O is split evenly, and everything else goes to outlet
            // 0. Every value is 0, 0.5 or 1, so efficiency has no effect until the table is
            // edited.
            for (int j = 0; j < CompositionDataCollection.Components.Count; j++)
            {
                if (string.Compare(CompositionDataCollection.Components[j].Formula,
                    "CO", true, CultureInfo.InvariantCulture) == 0 ||
                    string.Compare(CompositionDataCollection.Components[j].Formula,
                    "CO2", true, CultureInfo.InvariantCulture) == 0)
                {
                    Streams[0][j] = 0.0;
                    Streams[1][j] = 1.0;
                }
                else if (string.Compare(CompositionDataCollection.Components[j].Formula,
                    "H2O", true, CultureInfo.InvariantCulture) == 0)
                {
                    Streams[0][j] = 0.5;
                    Streams[1][j] = 0.5;
                }
                else
                {
                    Streams[0][j] = 1.0;
                    Streams[1][j] = 0.0;
                }
            }
            Attach(1, new ProductNode(flowsheetModel, Resources.AcidGas));
        }
    }

    #endregion

    #region DryerNode

    /// <summary>
    /// A fixed two-outlet splitter that removes water through outlet 1.
    /// </summary>
    public class DryerNode : SplitNodeBase
    {
        protected override void DrawingInit()
        {
            IconShadow shadow;

            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.Dryer);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        public DryerNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel, 2)
        {
            Description = Resources.DryerName;
            // Overrides the column prefix set by the SplitNodeBase constructor.
            DefaultNamePrefix = Resources.PrefixDryer;

            // Water matched by the H2O formula goes to outlet 1, and all other components pass
            // through to outlet 0.
            for (int j = 0; j < CompositionDataCollection.Components.Count; j++)
            {
                if (string.Compare(CompositionDataCollection.Components[j].Formula,
                    "H2O", true, CultureInfo.InvariantCulture) == 0)
                {
                    Streams[0][j] = 0.0;
                    Streams[1][j] = 1.0;
                }
                else
                {
                    Streams[0][j] = 1.0;
                    Streams[1][j] = 0.0;
                }
            }
            Attach(1, new ProductNode(flowsheetModel, "H2O"));
        }
    }

    #endregion

}
