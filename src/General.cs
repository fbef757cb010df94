/*
 * Defines flowsheet equipment nodes: a recycle marker, pass-through nodes (cooler and compressor),
 * a node that constrains a weighted sum of its own stream, and a node that constrains a weighted
 * sum drawn from other nodes. Every node here caches its icon per concrete type, registers its
 * datums, adds its equations and variables to the optimisation model, checks itself before and
 * after a run, and saves its settings to XML. Within one node, equation building, simulation and
 * the derived-value calculation compute the same quantity by different routes: one as NLP terms
 * and one from simulated flows. PostCheck then compares that derived value with the node's limits.
 */
using System;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths.Nlp;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using System.Xml;
using System.Xml.XPath;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Recycle marker with no downstream streams, tied by name to an entry in
    /// FlowsheetModel.Recycles. Its equations come from GenerateLumpedOutputs, and its Simulate
    /// does no calculation.
    /// </summary>
    public class RecycleNode : EquipmentNodeBase
    {
        /// <summary>
        /// Key into FlowsheetModel.Recycles, also saved as the "recycle" XML attribute. The
        /// constructor and ReadXml assign it directly, so only the property setter clears the
        /// flowsheet equations.
        /// </summary>
        private string _recycleName;

        /// <summary>
        /// The icon shadow is built once per concrete type and cached under GetType(). Every later
        /// instance of the same class reuses the cached shadow.
        /// </summary>
        protected override void DrawingInit()
        {
            IconShadow shadow;
            // Looking up first means the bitmap resource is wrapped only the first time a node of
            // this type is drawn.
            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.Recycle);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        /// <summary>
        /// Unlike the pass-through nodes below, no inlet variables are handed to a downstream
        /// stream here, because this node has none. The equation support generates the node's
        /// lumped outputs instead.
        /// </summary>
        internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            equations.GenerateLumpedOutputs(this);
        }
        public string RecycleName
        {
            get
            {
                return _recycleName;
            }
            set
            {
                // Only a real change clears the flowsheet's equations, so assigning the current
                // name again leaves built equations in place.
                if (_recycleName != value)
                {
                    _recycleName = value;
                    FlowsheetModel.ClearEquations();
                }
            }
        }

        /// <summary>
        /// Chains to the named constructor with an empty name, which would leave the description as
        /// a space followed by the recycle word. It therefore overwrites Description with the word
        /// alone.
        /// </summary>
        public RecycleNode(FlowsheetModel flowsheetModel)
            :
            this(flowsheetModel, "")
        {
            DefaultNamePrefix = Properties.Resources.PrefixRecycle;
            Description = Properties.Resources.RecycleWord;
            SetNumberStreams(0);
        }

        /// <summary>
        /// The supplied name is used both as the recycle key and as the node's display Name.
        /// </summary>
        public RecycleNode(FlowsheetModel flowsheetModel, string name)
            :
            base(flowsheetModel)
        {
            SetNumberStreams(0);
            _recycleName = name;
            Name = name;
            Description = name + " " + Properties.Resources.RecycleWord;
            DefaultNamePrefix = Properties.Resources.PrefixRecycle;
        }

        protected override void InitDatumCollection()
        {
            Datums = DatumCollection.Create(this, "recycle");
        }

        /// <summary>
        /// The base datums are added first; the calculated feed flow and both composition datums
        /// are then re-marked as outputs for this node.
        /// </summary>
        protected override void AddDatumsToCollection()
        {
            base.AddDatumsToCollection();
            ParameterDatumSupport.SetDatumBehaviourType(CalculatedFeedFlowRateDatum, DatumBehaviour.Output);
            ParameterDatumSupport.SetDatumBehaviourType(CalculatedFullMassCompositionDatum, DatumBehaviour.Output);
            ParameterDatumSupport.SetDatumBehaviourType(CalculatedMassCompositionDatum, DatumBehaviour.Output);
        }

        /// <summary>
        /// Reports two kinds of error: the name is missing from FlowsheetModel.Recycles, or another
        /// node uses the same name. Severities are merged with CombineErrors, so the result is at
        /// least as severe as the base check.
        /// </summary>
        internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            MessageType result = base.PreCheck(error);
            if (!FlowsheetModel.Recycles.ContainsKey(_recycleName))
            {
                error(MessageType.Error, String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.RecycleNotConfigured, _recycleName), this);
                result = CombineErrors(result, MessageType.Error);
            }
            // Each other RecycleNode with the same name adds its own error. With three nodes named
            // alike, each of them reports two duplicate errors.
            foreach (EquipmentNodeBase node in FlowsheetModel)
            {
                // The node itself is skipped, otherwise every recycle would match its own name.
                if (!ReferenceEquals(node, this))
                {
                    RecycleNode recycle = node as RecycleNode;
                    if (recycle != null && recycle.RecycleName == _recycleName)
                    {
                        error(MessageType.Error, String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.DuplicateRecycle, _recycleName), this);
                        result = CombineErrors(result, MessageType.Error);
                    }
                }
            }
            return result;
        }

        internal override MessageType PostCheck(EquipmentNodeErrorDelegate error)
        {
            MessageType result = base.PostCheck(error);
            // Reports an error when the flowsheet's combined-component check returns true for this
            // node's calculated full mass composition.
            if (FlowsheetModel.CheckStreamUsingCombinedComponents(CalculatedCurrentFullMassComposition))
            {
                error(MessageType.Error, String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.HighMwInRecycle, _recycleName), this);
                result = CombineErrors(result, MessageType.Error);
            }
            return result;
        }

        internal override void WriteXml(XmlWriter writer)
        {
            // XmlWriter accepts attributes only before any element content, so the attribute is
            // written before the base class writes its part.
            writer.WriteAttributeString("recycle", _recycleName);
            base.WriteXml(writer);
        }

        internal override void ReadXml(XPathNavigator reader)
        {
            base.ReadXml(reader);
            // XPathNavigator.GetAttribute returns an empty string when the attribute is absent, so
            // a file without it yields an empty recycle name. The setter is bypassed, so equations
            // are not cleared.
            _recycleName = reader.GetAttribute("recycle", "");
        }

        /// <summary>
        /// Does no calculation and always reports no message.
        /// </summary>
        internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
        {
            return MessageType.None;
        }

        /// <summary>
        /// The editor is always created in full design mode; the editMode argument is not
        /// consulted.
        /// </summary>
        public override System.Windows.Forms.Control CreateControl(EditModes editMode)
        {
            RecycleProperties properties = new RecycleProperties();
            properties.EditMode = BaseProperties.EditorMode.FullDesign;
            properties.SetEquipment(this);
            return properties;
        }
    }



    /// <summary>
    /// A null node that simply passes compositions through it.
    /// </summary>
    public abstract class NullNodeBase : EquipmentNodeBase
    {
        /// <summary>
        /// Downstream[0] receives a new CompositionVariableCollection built from this node's
        /// equation variables. No equation is created, so the outlet is described by the same
        /// variables as the inlet.
        /// </summary>
        internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            Downstream[0].EquationVariables = new CompositionVariableCollection(this.EquationVariables);
        }

        protected NullNodeBase(FlowsheetModel flowsheetModel)
            :
            base(flowsheetModel)
        {
            // Exactly one downstream stream is created; Downstream[0] in the other members depends
            // on this.
            SetNumberStreams(1);
        }

        protected override void InitDatumCollection()
        {
            Datums = DatumCollection.Create(this, "nullNode");
        }

        /// <summary>
        /// Copies the calculated full composition to the single outlet stream.
        /// </summary>
        internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
        {
            try
            {
                CalculatedCurrentFullMassComposition.CopyTo(Downstream[0].CalculatedCurrentFullMassComposition);
                return MessageType.None;
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a SimulationException that carries this node, so the
                // caller can tell which node failed.
                throw new SimulationException(e, this);
            }
        }

        public override System.Windows.Forms.Control CreateControl(EditModes editMode)
        {
            NullProperties properties = new NullProperties();
            properties.EditMode = BaseProperties.EditorMode.FullDesign;
            properties.SetEquipment(this);
            return properties;
        }
    }

    /// <summary>
    /// Pass-through node that differs from NullNodeBase only in its icon, description and name
    /// prefix.
    /// </summary>
    public class CoolerNode : NullNodeBase
    {
        protected override void DrawingInit()
        {
            IconShadow shadow;
            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.HeatExchanger);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        public CoolerNode(FlowsheetModel flowsheetModel)
            :
            base(flowsheetModel)
        {
            Description = Properties.Resources.CoolerName;
            DefaultNamePrefix = Properties.Resources.PrefixCooler;
        }
    }

    /// <summary>
    /// Pass-through node with the compressor icon, description and name prefix; behaviour is
    /// inherited from NullNodeBase.
    /// </summary>
    public class CompressorNode : NullNodeBase
    {
        protected override void DrawingInit()
        {
            IconShadow shadow;
            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.Compressor);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        public CompressorNode(FlowsheetModel flowsheetModel)
            :
            base(flowsheetModel)
        {
            Description = Properties.Resources.CompressorName;
            DefaultNamePrefix = Properties.Resources.PrefixCompressor;
        }
    }




    /// <summary>
    /// Pass-through node that measures either its total mass flow or a weighted sum of its own
    /// component flows, and holds that amount between optional minimum and maximum limits.
    /// </summary>
    public class ConstraintNode : EquipmentNodeBase
    {
        /// <summary>
        /// Output datum holding the measured amount from CalculateDerivedFromMassFlows. It stays
        /// null until AddDatumsToCollection runs.
        /// </summary>
        DoubleScalarDatum _constraintValue;
        /// <summary>
        /// Constraint settings: type, weights, limits, penalty and limit behaviours. The
        /// constructor points its Node back at this node.
        /// </summary>
        private Constraint _constraint = new Constraint();

        protected override void DrawingInit()
        {
            IconShadow shadow;
            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.Constraint);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        /// <summary>
        /// A NaN limit means that limit is unset. When both are NaN, only the pass-through
        /// variables are set up.
        /// </summary>
        internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            bool pims = equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS;
            // this node simply copies its inlet composition to be its outlet composition
            Downstream[0].EquationVariables = new CompositionVariableCollection(this.EquationVariables);

            // create the constraint - if no maximum or minimum is given then we don't need to do any calculations
            if (Double.IsNaN(Constraint.MaximumValue) && Double.IsNaN(Constraint.MinimumValue))
            {
                return;
            }

            // create the equation you add together the relevant variables to calculate the amount you are using by
            NlpVariable amountUsed;
            // A TotalMassFlow constraint uses the mass-flow sum variable from the equation support
            // instead of building its own sum.
            if (Constraint.ConstraintType == ConstraintType.TotalMassFlow)
            {
                amountUsed = equations.BuildMassFlowSumVariable(this);
            }
            else
            {
                // The variable and its defining equation share the name prefix+CONSTRAINT.
                amountUsed = equations.CreateVariable(this, Names.Combine(new[] { EquationPrefix, "CONSTRAINT" }), -1e20, 1e20, 0, 1);
                NlpEquation e = equations.CreateEquation(this, Names.Combine(new[] { EquationPrefix, "CONSTRAINT" }), NlpEquationType.Equal, 0);
                // With -1 on the variable and weighted terms added below, the equation reads
                // -amount + Σ w_i·x_i = 0, so amount = Σ w_i·x_i.
                e.AddTerm(-1, amountUsed);
                for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                {
                    // Components with no variable or zero weight are skipped. Weights [0.5, 0, 2]
                    // give amount = 0.5·x0 + 2·x2.
                    if (EquationVariables[i] != null && Constraint.Weights[i] != 0.0)
                    {
                        e.AddTerm((Double)Constraint.Weights[i], EquationVariables[i]);
                    }
                }
            }

            // now constrain this amount used to its allowed minimum and maximum
            if (pims)
            {
                // for pims simply provide the lower and upper bounds on the variable
                NlpDictionary outputs = equations.CreateCollection(this, Names.Combine(new[] { EquationPrefix, "CONSTRAINT", "OUT" }), NlpDictionary.TransferDirection.Output);
                // Registering the amount as an output is all PIMS mode receives from this node; no
                // limits or penalty are attached here.
                outputs.Add(amountUsed);
            }
            else
            {
                // for optimisation create a penalty variable to apply the primal equations and allow the violations to be measured
                NlpDictionary inputs = equations.CreateCollection(this, Names.Combine(new[] { EquationPrefix, "OP", "IN" }), NlpDictionary.TransferDirection.Input);
                // Every numeric argument is the penalty value, which pins the penalty variable to
                // Constraint.Penalty. It is linked to PenaltyDatum and listed as an input, and
                // both limit checks below share it.
                NlpVariable penalty = equations.CreateVariable(this, Names.Combine(new[] { EquationPrefix, "PENALTY", "IN" }), Constraint.Penalty, Constraint.Penalty, Constraint.Penalty, Constraint.Penalty);
                inputs.Add(penalty);
                equations.LinkAdd(penalty, Constraint.PenaltyDatum, 0);

                // set the limit as a fixed value or as an optimisable variable
                if (!Double.IsNaN(Constraint.MaximumValue))
                {
                    if (Constraint.MaxValueBehaviour == DatumBehaviour.Schedulable)
                    {
                        // This branch runs only when pims is false, so both conditional bounds
                        // resolve to MaximumValue and the limit variable starts pinned at the
                        // current maximum. It is linked to MaximumDatum and listed with the
                        // inputs.
                        NlpVariable limit = equations.CreateVariable(this, Names.Combine(new[] { EquationPrefix, "MAX", "IN" }), pims ? -1e20 : Constraint.MaximumValue, pims ? 1e20 : Constraint.MaximumValue, Constraint.MaximumValue, 1.0);
                        equations.LinkAdd(limit, Constraint.MaximumDatum, 0);
                        inputs.Add(limit);
                        // The maximum is enforced through the shared penalty variable with linear
                        // penalty, recorded in the equation support's ConstraintPenaltyEquation.
                        amountUsed.AddMaximum(limit, 1d, penalty, PenaltyDeviation.Subtract, equations.ConstraintPenaltyEquation, PenaltyMode.Linear);
                    }
                    else
                    {
                        // A limit that is not schedulable is applied as a plain number, with no
                        // input variable or datum link.
                        amountUsed.AddMaximum(Constraint.MaximumValue, 1d, penalty, PenaltyDeviation.Subtract, equations.ConstraintPenaltyEquation, PenaltyMode.Linear);
                    }
                }
                if (!Double.IsNaN(Constraint.MinimumValue))
                {
                    if (Constraint.MinValueBehaviour == DatumBehaviour.Schedulable)
                    {
                        // As with the maximum, pims is false here, so the minimum limit variable
                        // starts pinned at MinimumValue.
                        NlpVariable limit = equations.CreateVariable(this, Names.Combine(new[] { EquationPrefix, "MIN", "IN" }), pims ? -1e20 : Constraint.MinimumValue, pims ? 1e20 : Constraint.MinimumValue, Constraint.MinimumValue, 1.0);
                        equations.LinkAdd(limit, Constraint.MinimumDatum, 0);
                        inputs.Add(limit);
                        amountUsed.AddMinimum(limit, 1d, penalty, PenaltyDeviation.Subtract, equations.ConstraintPenaltyEquation, PenaltyMode.Linear);
                    }
                    else
                    {
                        amountUsed.AddMinimum(Constraint.MinimumValue, 1d, penalty, PenaltyDeviation.Subtract, equations.ConstraintPenaltyEquation, PenaltyMode.Linear);
                    }
                }
            }
        }

        public Constraint Constraint
        {
            get
            {
                return _constraint;
            }
        }

        public ConstraintNode(FlowsheetModel flowsheetModel)
            :
            base(flowsheetModel)
        {
            // One outlet stream; the back reference lets the constraint reach its owning node.
            SetNumberStreams(1);
            Description = Properties.Resources.ConstraintName;
            DefaultNamePrefix = Properties.Resources.PrefixConstraint;
            _constraint.Node = this;
        }

        public DoubleScalarDatum ConstraintValueDatum
        {
            get
            {
                return _constraintValue;
            }
        }

        /// <summary>
        /// Unlike the other nodes here, the collection is constructed directly with a resource name
        /// and the flowsheet model, not through DatumCollection.Create.
        /// </summary>
        protected override void InitDatumCollection()
        {
            Datums = new DatumCollection("ConstraintNodeDatums",
                                                                Properties.Resources.ConstraintNodeDatums,
                                                                Properties.Resources.ConstraintNodeDatums,
                                                                this,
                                                                FlowsheetModel);
        }

        protected override void AddDatumsToCollection()
        {
            base.AddDatumsToCollection();
            // Creates the output datum and adds it in one step, so _constraintValue is set only
            // from this point on.
            Datums.AddDatum(_constraintValue = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "constraint.value", DatumBehaviour.Output, this, false, true));
            _constraint.AddDatums(this, Datums);
            // The warning links are assigned after _constraint.AddDatums has received the
            // collection, so they use the constraint's minimum and maximum datums as they stand
            // once those datums are added.
            _constraintValue.MinWarningDatum = _constraint.MinimumDatum;
            _constraintValue.MaxWarningDatum = _constraint.MaximumDatum;
        }

        internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
        {
            try
            {
                CalculatedCurrentFullMassComposition.CopyTo(Downstream[0].CalculatedCurrentFullMassComposition);
                return MessageType.None;
            }
            catch (Exception e)
            {
                throw new SimulationException(e, this);
            }
        }

        /// <summary>
        /// Computes from simulated values the same amount the equations express. The base
        /// calculation runs first.
        /// </summary>
        internal override MessageType CalculateDerivedFromMassFlows(EquipmentNodeErrorDelegate error)
        {
            MessageType result = base.CalculateDerivedFromMassFlows(error);
            Double value;
            if (_constraint.ConstraintType == ConstraintType.TotalMassFlow)
            {
                value = CalculatedCurrentFeedFlowRate;
            }
            else
            {
                value = 0;
                // The loop follows Weights.Count and reads the composition at the same index, so
                // both are expected to list the components in the same order. Weights [1, 0.5]
                // with composition [10, 4] give 10 + 2 = 12.
                for (int i = 0; i < _constraint.Weights.Count; i++)
                {
                    value += _constraint.Weights[i] * CalculatedCurrentFullMassComposition[i];
                }
            }
            _constraintValue.CurrentValue = value;
            return result;
        }

        /// <summary>
        /// Compares the stored amount with the limits. Unset (NaN) limits are ignored, and the
        /// comparisons go through IsSignificantly, so differences it treats as insignificant raise
        /// nothing.
        /// </summary>
        internal override MessageType PostCheck(EquipmentNodeErrorDelegate error)
        {
            MessageType result = base.PostCheck(error);
            Double value = _constraintValue.CurrentValue;
            if (!Double.IsNaN(_constraint.MinimumValue) && IsSignificantly.LessThan(value, _constraint.MinimumValue))
            {
                // A null error delegate is allowed here; the warning still raises the returned
                // severity.
                if (error != null)
                {
                    error(MessageType.Warning, Properties.Resources.MinConstraintWarning, this);
                }
                result = CombineErrors(result, MessageType.Warning);
            }
            else if (!Double.IsNaN(_constraint.MaximumValue) && IsSignificantly.GreaterThan(value, _constraint.MaximumValue))
            {
                if (error != null)
                {
                    error(MessageType.Warning, Properties.Resources.MaxConstraintWarning, this);
                }
                result = CombineErrors(result, MessageType.Warning);
            }
            return result;
        }

        public override System.Windows.Forms.Control CreateControl(EditModes editMode)
        {
            ConstraintProperties properties = new ConstraintProperties();
            properties.EditMode = BaseProperties.EditorMode.FullDesign;
            properties.SetEquipment(this);
            return properties;
        }

        internal override void WriteXml(XmlWriter writer)
        {
            // The base part is written first and read first below, so both methods keep the same
            // order.
            base.WriteXml(writer);
            Constraint.WriteXml(writer);
        }

        internal override void ReadXml(XPathNavigator reader)
        {
            base.ReadXml(reader);
            Constraint.ReadXml(reader);
        }
    }


    /// <summary>
    /// Constraint node whose amount is a weighted sum of component flows or total flows taken from
    /// other listed nodes. Its constraint equation is built in BuildBranchEquationsPhase2 and reads
    /// the EquationVariables of those nodes.
    /// </summary>
    public class MultiConstraintNode : EquipmentNodeBase
    {
        /// <summary>
        /// Output datum for the summed amount, set by CalculateDerivedFromMassFlows and null until
        /// AddDatumsToCollection.
        /// </summary>
        DoubleScalarDatum _constraintValue;
        /// <summary>
        /// Items naming a node, a component or the total-mass-flow entry, and a weight. It also
        /// holds the shared limits, penalty and behaviours.
        /// </summary>
        private MultipleConstraintCollection _constraint = new MultipleConstraintCollection();

        protected override void DrawingInit()
        {
            IconShadow shadow;
            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.MultiConstraint);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            // this node simply copies its inlet composition to be its outlet composition
            Downstream[0].EquationVariables = new CompositionVariableCollection(this.EquationVariables);
        }

        /// <summary>
        /// Builds amount = Σ weight·variable over the items.
        /// </summary>
        internal override void BuildBranchEquationsPhase2(EquipmentNodeEquationSupport equations)
        {
            // create the constraint - if no maximum or minimum is given then we don't need to do any calculations
            if (Double.IsNaN(Constraint.MaximumValue) && Double.IsNaN(Constraint.MinimumValue))
            {
                return;
            }

            // create the equation you add together the relevant variables to calculate the amount you are using by
            NlpVariable amountUsed = equations.CreateVariable(this, Names.Combine(new[] { EquationPrefix, "CONSTRAINT" }), -1e20, 1e20, 0, 1); // yes, we sum the constraints
            NlpEquation e = equations.CreateEquation(this, Names.Combine(new[] { EquationPrefix, "CONSTRAINT" }), NlpEquationType.Equal, 0);
            e.AddTerm(-1, amountUsed);

            foreach (MultipleConstraintItem item in Constraint)
            {
                NlpVariable var = null;
                // The total-mass-flow entry asks the referenced node to build a total flow
                // variable. Any other component is matched by name to its index.
                if (item.Component == EquipmentNodeDataSupport.TotalMassFlowComponentEntry.Component)
                {
                    var = item.EquipmentNode.EquationVariables.BuildTotalFlow(this, item.EquipmentNode.EquationPrefix, equations);
                }
                else
                {
                    for (int j = 0; j < CompositionDataCollection.Components.Count; j++)
                    {
                        if (CompositionDataCollection.Components[j].Component == item.Component)
                        {
                            var = item.EquipmentNode.EquationVariables[j];
                            break;
                        }
                    }
                }
                // An item whose component is not found, or whose variable is null, adds no term.
                // Items (A, X, 2) and (B, total, 1) give amount = 2·A.x_X + flowB.
                if (var != null)
                {
                    e.AddTerm(item.Weight, var);
                }
            }

            // now constrain this amount used to its allowed minimum and maximum
            if (equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS)
            {
                // for pims simply provide the lower and upper bounds on the variable
                NlpDictionary outputs = equations.CreateCollection(this, Names.Combine(new[] { EquationPrefix, "CONSTRAINT", "OUT" }), NlpDictionary.TransferDirection.Output);
                outputs.Add(amountUsed);
            }
            else
            {
                // for optimisation create a penalty variable to apply the primal equations and allow the violations to be measured
                NlpDictionary inputs = equations.CreateCollection(this, Names.Combine(new[] { EquationPrefix, "OP", "IN" }), NlpDictionary.TransferDirection.Input);

                // set the limit as a fixed value or as an optimisable variable
                if (!Double.IsNaN(Constraint.MaximumValue))
                {
                    if (Constraint.MaxValueBehaviour == DatumBehaviour.Schedulable)
                    {
                        // All three numeric arguments are MaximumValue, which pins the schedulable
                        // limit at the current maximum. It is linked to MaximumDatum and listed as
                        // an input.
                        NlpVariable limit = equations.CreateVariable(this, Names.Combine(new[] { EquationPrefix, "MAX", "IN" }),
                                                                                            Constraint.MaximumValue,
                                                                                            Constraint.MaximumValue,
                                                                                            Constraint.MaximumValue, 1.0);
                        equations.LinkAdd(limit, Constraint.MaximumDatum, 0);
                        inputs.Add(limit);
                        amountUsed.AddMaximum(limit, Constraint.Penalty, PenaltyDeviation.Subtract, equations.ConstraintPenaltyEquation, PenaltyMode.Linear);
                    }
                    else
                    {
                        amountUsed.AddMaximum(Constraint.MaximumValue, Constraint.Penalty, PenaltyDeviation.Subtract, equations.ConstraintPenaltyEquation, PenaltyMode.Linear);
                    }
                }
                if (!Double.IsNaN(Constraint.MinimumValue))
                {
                    if (Constraint.MinValueBehaviour == DatumBehaviour.Schedulable)
                    {
                        // Same as the maximum: the limit variable is pinned at MinimumValue and
                        // linked to MinimumDatum.
                        NlpVariable limit = equations.CreateVariable(this, Names.Combine(new[] { EquationPrefix, "MIN", "IN" }),
                                                                                            Constraint.MinimumValue,
                                                                                            Constraint.MinimumValue,
                                                                                            Constraint.MinimumValue, 1.0);
                        equations.LinkAdd(limit, Constraint.MinimumDatum, 0);
                        inputs.Add(limit);
                        amountUsed.AddMinimum(limit, Constraint.Penalty, PenaltyDeviation.Subtract, equations.ConstraintPenaltyEquation, PenaltyMode.Linear);
                    }
                    else
                    {
                        amountUsed.AddMinimum(Constraint.MinimumValue, Constraint.Penalty, PenaltyDeviation.Subtract, equations.ConstraintPenaltyEquation, PenaltyMode.Linear);
                    }
                }
            }
        }

        public MultiConstraintNode(FlowsheetModel flowsheetModel)
            :
            base(flowsheetModel)
        {
            // One outlet stream; the constraint collection gets this node as its owner.
            SetNumberStreams(1);
            Description = Properties.Resources.MultiConstraintName;
            DefaultNamePrefix = Properties.Resources.PrefixConstraint;
            _constraint.Node = this;
        }

        public DoubleScalarDatum ConstraintValueDatum
        {
            get
            {
                return _constraintValue;
            }
        }

        public MultipleConstraintCollection Constraint
        {
            get
            {
                return _constraint;
            }
        }

        protected override void InitDatumCollection()
        {
            Datums = DatumCollection.Create(this, "multiConstraint");
        }

        /// <summary>
        /// Same order as ConstraintNode: the value datum first, then the constraint datums, then
        /// warning links to the minimum and maximum datums.
        /// </summary>
        protected override void AddDatumsToCollection()
        {
            base.AddDatumsToCollection();
            Datums.AddDatum(_constraintValue = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "multiConstraint.value", DatumBehaviour.Output, this, false, true));
            _constraint.AddDatums(this, Datums);
            _constraintValue.MinWarningDatum = _constraint.MinimumDatum;
            _constraintValue.MaxWarningDatum = _constraint.MaximumDatum;
        }

        /// <summary>
        /// An empty item list is only a warning. Each item is then checked separately, so one item
        /// can raise several messages.
        /// </summary>
        internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            MessageType result = base.PreCheck(error);
            if (Constraint.Count == 0)
            {
                error(MessageType.Warning, Properties.Resources.ConstraintsNotDefined, this);
                result = CombineErrors(result, MessageType.Warning);
            }
            else
            {
                foreach (MultipleConstraintItem item in Constraint)
                {
                    // An item with no node, or whose node is no longer in the flowsheet, is an
                    // error because the sums dereference that node.
                    if (item.EquipmentNode == null || !FlowsheetModel.IsEquipmentPresent(item.EquipmentNode))
                    {
                        error(MessageType.Error, String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.ConstraintMissing, item.ToString()), this);
                        result = CombineErrors(result, MessageType.Error);
                    }
                    if (String.IsNullOrEmpty(item.Component))
                    {
                        error(MessageType.Error, String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.ConstraintComponentInvalid, item.ToString()), this);
                        result = CombineErrors(result, MessageType.Error);
                    }
                    // A zero weight is only a warning, since such an item adds nothing to the sum.
                    if (item.Weight == 0)
                    {
                        error(MessageType.Warning, String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.ConstraintItemZeroWeighted, item.ToString()), this);
                        result = CombineErrors(result, MessageType.Warning);
                    }
                }
            }
            return result;
        }

        internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
        {
            try
            {
                CalculatedCurrentFullMassComposition.CopyTo(Downstream[0].CalculatedCurrentFullMassComposition);
                return MessageType.None;
            }
            catch (Exception e)
            {
                throw new SimulationException(e, this);
            }
        }

        /// <summary>
        /// Sums weight × value over the items from simulated results. A component name that matches
        /// nothing contributes 0. Weight 2 on a composition of 3.5 plus weight 1 on a feed of 40
        /// gives 47.
        /// </summary>
        internal override MessageType CalculateDerivedFromMassFlows(EquipmentNodeErrorDelegate error)
        {
            MessageType result = base.CalculateDerivedFromMassFlows(error);
            Double value = 0;
            foreach (MultipleConstraintItem item in Constraint)
            {
                Double p = 0;
                if (item.Component == EquipmentNodeDataSupport.TotalMassFlowComponentEntry.Component)
                {
                    p = item.EquipmentNode.CalculatedCurrentFeedFlowRate;
                }
                else
                {
                    for (int j = 0; j < CompositionDataCollection.Components.Count; j++)
                    {
                        if (CompositionDataCollection.Components[j].Component == item.Component)
                        {
                            p = item.EquipmentNode.CalculatedCurrentFullMassComposition[j];
                            break;
                        }
                    }
                }
                value += p * item.Weight;
            }
            _constraintValue.CurrentValue = value;
            return result;
        }

        /// <summary>
        /// Unset limits are skipped. The minimum is tested first, and the else means at most one of
        /// the two warnings is raised.
        /// </summary>
        internal override MessageType PostCheck(EquipmentNodeErrorDelegate error)
        {
            MessageType result = base.PostCheck(error);
            Double value = _constraintValue.CurrentValue;
            if (!Double.IsNaN(Constraint.MinimumValue) && IsSignificantly.LessThan(value, Constraint.MinimumValue))
            {
                error(MessageType.Warning, Properties.Resources.MinConstraintWarning, this);
                result = MessageType.Warning;
            }
            else if (!Double.IsNaN(Constraint.MaximumValue) && IsSignificantly.GreaterThan(value, Constraint.MaximumValue))
            {
                error(MessageType.Warning, Properties.Resources.MaxConstraintWarning, this);
                result = MessageType.Warning;
            }
            return result;
        }

        public override System.Windows.Forms.Control CreateControl(EditModes editMode)
        {
            MultiConstraintProperties properties = new MultiConstraintProperties();
            properties.EditMode = BaseProperties.EditorMode.FullDesign;
            properties.SetEquipment(this);
            return properties;
        }

        internal override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            _constraint.WriteXml(writer);
        }

        /// <summary>
        /// Items come back from XML with their node names. Node references are resolved later in
        /// ReadXmlComplete.
        /// </summary>
        internal override void ReadXml(XPathNavigator reader)
        {
            base.ReadXml(reader);
            _constraint.ReadXml(reader);
        }

        /// <summary>
        /// Runs after reading is finished. Each item still without a node is bound by looking up
        /// its saved EquipmentName; items that already have a node are left unchanged.
        /// </summary>
        internal override void ReadXmlComplete()
        {
            foreach (MultipleConstraintItem item in _constraint)
            {
                if (item.EquipmentNode == null)
                {
                    item.EquipmentNode = FlowsheetModel.FindEquipmentName(item.EquipmentName);
                }
            }
        }
    }
}
