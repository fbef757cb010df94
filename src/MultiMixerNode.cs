using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Xml;

using BelneLia.Ethylene.Maths.Nlp;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Mix node takes one or more input streams and combines them to the one output stream
    /// </summary>
    public class MultiMixerNode : EquipmentNodeBase
    {
        /// <summary>
        /// List of feed streams
        /// </summary>
        MixerFeedStreamCollection _mixingStreams = new MixerFeedStreamCollection();

        /// <summary>
        /// For use during build -- store the current feed mixing stream
        /// </summary>
        private MixerFeedStream _mixStream;

        /// <summary>
        /// An internal dictionary that contains the variables for the flow of the mixing streams
        /// This is necessary because the downstream variable may or may not exist yet, and we need
        /// the variable for the project
        /// </summary>
        Dictionary<MixerFeedStream, NlpVariable> _massFlowVariables;

        /// <summary>
        /// Create a mixer with the default values
        /// </summary>
        /// <param name="flowsheetModel"> Model Reference </param>
        public MultiMixerNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel)
        {
            // Starts with a single downstream outlet. The feed streams are kept separately in
            // _mixingStreams and can be empty.
            this.SetNumberStreams(1);
            this.Description = BelneLia.Ethylene.Downstream.Properties.Resources.MultiMixerName;
            this.DefaultNamePrefix = BelneLia.Ethylene.Downstream.Properties.Resources.PrefixMixing;
        }

        /// <summary>
        /// Create the initial object drawing in graphic form
        /// </summary>
        protected override void DrawingInit()
        {
            EquipmentNodeBase.IconShadow shadow;
            if (!EquipmentNodeBase.ClassIconShadowCache.TryGetValue(this.GetType(), out shadow))
            {
                shadow = new EquipmentNodeBase.IconShadow(BelneLia.Ethylene.Downstream.Properties.Resources.Mixer);
                EquipmentNodeBase.ClassIconShadowCache.Add(this.GetType(), shadow);
            }
            this.InitIconShadow(shadow);
        }

        /// <summary>
        /// return a control user interface for this object
        /// </summary>
        /// <param name="editMode">control edit mode</param>
        /// <returns>control reference</returns>
        public override System.Windows.Forms.Control CreateControl(EditModes editMode)
        {
            BelneLia.Ethylene.Downstream.PropertyEditors.MultiMixerProperties propertyControl = new BelneLia.Ethylene.Downstream.PropertyEditors.MultiMixerProperties();
            propertyControl.EditMode = PropertyEditors.BaseProperties.EditorMode.FullDesign;
            propertyControl.SetEquipment(this);
            return propertyControl;
        }

        /// <summary>
        /// calculate a sizing for this node.
        /// </summary>
        /// <param name="canvas">reference for font sizing</param>
        /// <param name="support">drawing support reference</param>
        /// <returns>sizing</returns>
        public override UnitSizeInfo Size(Graphics canvas, EquipmentNodeDrawingSupport support)
        {
            // Only support is checked here. A null canvas is passed on to base.Size unchecked.
            if (support == null)
                throw new ArgumentNullException("support");

            UnitSizeInfo sizeInfo = base.Size(canvas, support);

            Image icon;

            int i = 0;
            foreach (MixerFeedStream item in _mixingStreams)
            {
                i++;
                // A feed without an internal stream node is an external feed and is drawn with the
                // generic external-stream icon.
                icon = item.InternalStreamNode == null ? BelneLia.Ethylene.Downstream.Properties.Resources.ExternalStream : item.InternalStreamNode.Icon;
                // Only the first feed shifts the mixer right by one icon width, which makes room
                // for the feed icons to the left of the mixer body.
                if (i == 1)
                {
                    // first node -- set the internal extents for the mixer
                    sizeInfo.Internal = icon.Width;
                    sizeInfo.ShiftRight(icon.Width);
                }
                // Branches in the upper half of the upstream outlets grow upward and the rest grow
                // downward. Example: stream 1 of 4 gives 2 < 4, so it pads up; stream 2 of 4 gives
                // 4 < 4 false, so it pads down. Each feed adds its icon height plus two text
                // lines.
                if ((2 * this.MyStreamNumber) < this.Upstream.NumberStreams)
                    sizeInfo.PadUp(icon.Height + (2 * support.TextFont.Height));
                else
                    sizeInfo.PadDown(icon.Height + (2 * support.TextFont.Height));
            }

            return sizeInfo;
        }

        /// <summary>
        /// Will draw the graphical representation of this object
        /// </summary>
        /// <param name="canvas">drawing canvas</param>
        /// <param name="origin">origin for the (0,0) of the drawing on the screen</param>
        /// <param name="support">support information class for drawing</param>
        /// <param name="drawnEquipment">dictionary of equipment already drawn</param>
        /// <param name="drawnStreams">dictionary of streams already drawn</param>
        public override void Draw(Graphics canvas, PointF origin, EquipmentNodeDrawingSupport support, EquipmentDrawDictionary drawnEquipment, StreamDrawDictionary drawnStreams)
        {
            if (canvas == null)
                throw new ArgumentNullException("canvas");

            if (support == null)
                throw new ArgumentNullException("support");

            // With no feeds, the node draws as a plain node at the given origin with no left
            // shift.
            if (_mixingStreams.Count == 0)
            {
                // call base drawing
                PointF tempOrigin = new PointF(origin.X, origin.Y);
                base.Draw(canvas, tempOrigin, support, drawnEquipment, drawnStreams);
                return;
            }

            int increment;
            int incrementOffset;
            float y = 0.0f;

            Image icon;

            int i = 0;
            foreach (MixerFeedStream item in _mixingStreams)
            {
                i++;
                icon = item.InternalStreamNode == null ? BelneLia.Ethylene.Downstream.Properties.Resources.ExternalStream : item.InternalStreamNode.Icon;
                if (i == 1)
                {
                    // The origin is moved right by the first icon's width so it matches the
                    // extents reserved in Size. Every later feed is drawn relative to this shifted
                    // origin.
                    origin = new PointF(origin.X + icon.Width, origin.Y);
                    base.Draw(canvas, origin, support, drawnEquipment, drawnStreams);
                    // First one's special, draw it at the origin
                }
                using (EquipmentNodeDrawingSupport localSupport = new EquipmentNodeDrawingSupport())
                {
                    // The up/down rule must match Size, otherwise the drawing would go outside the
                    // reserved extents. incrementOffset of -1 puts the icon above y when stacking
                    // upward.
                    if ((2 * this.MyStreamNumber) < this.Upstream.NumberStreams)
                    {
                        increment = -1;
                        incrementOffset = -1;
                    }
                    else
                    {
                        increment = +1;
                        incrementOffset = 0;
                    }
                    // handle the control arrow
                    if (i == 1)
                    {
                        // The arrow and the starting y are set only on the first feed. Later feeds
                        // carry y forward by one icon height each, so the loop order decides where
                        // each feed is placed.
                        localSupport.DrawArrow(canvas, origin.X - 10.0f,
                            origin.X - 10.0f,
                            origin.X,
                            (y = origin.Y + (((float)i) * increment * 0.75f * this.Icon.Height)),
                            origin.Y + (increment * this.Icon.Height / 4),
                            null, null);
                    }
                    else
                    {
                        y += (float)(increment * icon.Height);
                    }
                }
                if (support.DrawMode == DrawMode.Orion)
                    canvas.DrawRectangle(Pens.Black, new Rectangle((int)origin.X - 10 - (icon.Width / 2), (int)y + (incrementOffset * icon.Height), icon.Width, icon.Height));
                else
                    canvas.DrawImage(icon, origin.X - 10.0f - icon.Width / 2, (float)y + (incrementOffset * icon.Height), (float)icon.Width, (float)icon.Height);

                // Moves y to the vertical middle of the icon minus half a text line, so the name
                // lines up beside the icon. The next feed builds on this adjusted y.
                y += (float)(increment * (icon.Height - support.TextFont.Height) / 2);

                if (!String.IsNullOrEmpty(item.MixStreamName))
                {
                    using (StringFormat nameFormat = new StringFormat())
                    {
                        nameFormat.Alignment = StringAlignment.Near;
                        nameFormat.Trimming = StringTrimming.EllipsisCharacter;
                        // When stacking upward, the text is aligned to the bottom of its two-line
                        // box so it stays next to its icon.
                        if (increment < 0)
                            nameFormat.LineAlignment = StringAlignment.Far;
                        canvas.DrawString(item.MixStreamName, support.TextFont, Brushes.Black, new RectangleF(origin.X - 10.0f + (Icon.Width / 2), (float)y + (incrementOffset * (support.TextFont.Height * 2.0f)), Icon.Width * 2.0f, (support.TextFont.Height) * 2.0f), nameFormat);
                    }
                }
            }
        }

        /// <summary>
        /// Build the equations for running the Datasheet simulation
        /// </summary>
        /// <param name="equations">equation and variable collection</param>
        internal override void BuildBranchEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            // A mixer without equation variables is outside the solved loop, so no equations are
            // built for it.
            if (this.EquationVariables == null)
                return;     // not in the loop so don't worry about it

            foreach (MixerFeedStream item in _mixingStreams)
            {
                // Every internal (non-recycle) feed must already have variables before any feed is
                // processed. If one is missing, the whole mixer is put off until that branch is
                // built.
                if (item.InternalStreamNode is InternalStreamNode)
                    if (item.InternalStreamNode.EquationVariables == null)
                        return;     // not in the loop so don't worry about it
            }

            // An existing downstream variable set means an earlier pass already built the
            // non-recycle feeds. Only recycle feeds are rebuilt after that, which keeps the
            // balance terms from being added twice.
            bool alreadyCreated = (this.Downstream[0].EquationVariables != null);
            // The flow-variable map is reset only on the first pass. It also stops
            // BuildEquationsPhase1 from handling the same feed twice within a pass.
            if (!alreadyCreated)
                _massFlowVariables = new Dictionary<MixerFeedStream, NlpVariable>();     // need to create the variables first

            foreach (MixerFeedStream item in _mixingStreams)
            {
                // process all recycles, all v all if the first one to be processed
                if (item.InternalStreamNode is InternalRecycleNode || (!alreadyCreated))
                {
                    // BuildEquationsPhase1 takes no feed argument and reads the current feed from
                    // _mixStream, so this field must be set before each call.
                    _mixStream = item;
                    BuildEquationsPhase1(equations);
                }
            }

            // With no feeds, the outlet balances are built here, so the outlet is the inlet.
            if ((!alreadyCreated) && (_mixingStreams.Count == 0))
            {
                this.Downstream[0].EquationVariables = new CompositionVariableCollection();
                for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                    GetDownstreamEquation(i, equations);
            }

            // Once the outlet variables exist, the build is pushed into the downstream branch.
            if ((!alreadyCreated) && (this.Downstream[0].EquationVariables != null))
                this.Downstream[0].BuildBranchEquationsPhase1(equations);     // ensure everything downstream is created
        }

        /// <summary>
        /// Get or make the downstream node equation composition variable -- the target composition going out
        /// </summary>
        /// <param name="index">component index</param>
        /// <param name="equations">build equations</param>
        /// <returns>return variable reference</returns>
        NlpVariable GetDownstreamVariable(int index, EquipmentNodeEquationSupport equations)
        {
            // The outlet composition variable for a component is created lazily, with bounds -1 to
            // 500, starting at the last simulated outlet value clamped to zero or above.
            if (this.Downstream[0].EquationVariables[index] == null)
            {
                this.Downstream[0].EquationVariables[index] = equations.CreateVariable(this, Names.Combine(new string[] { EquationCompositionVariableName(index), "MIX" }), -1.0, 500.0,
                    Math.Max(0.0, this.Downstream[0].CalculatedCurrentFullMassComposition[index]), 1.0);
            }
            return this.Downstream[0].EquationVariables[index];
        }

        /// <summary>
        /// Get or make the equation for the downstream node hitting its own variable target
        /// </summary>
        /// <param name="index">component index</param>
        /// <param name="equations">build equations</param>
        /// <returns>return equation reference</returns>
        NlpEquation GetDownstreamEquation(int index, EquipmentNodeEquationSupport equations)
        {
            NlpEquation eq;
            String eqName = Names.Combine(new string[] { EquationCompositionVariableName(index), "MIX" });
            // The equation is looked up by name, so each component gets one balance shared by all
            // feeds. Each feed only adds terms to it.
            if (equations.Equations.Equations.ContainsKey(eqName))
                eq = equations.Equations.Equations.Get(eqName);
            else
            {
                // The balance starts as -outlet + inlet = 0. Each feed then adds its own
                // contribution, so outlet equals inlet plus the sum of the feeds.
                eq = equations.CreateEquation(this, eqName,
                    NlpEquationType.Equal, 0.0D).AddTerm(-1.0D, new NlpVariable[] { GetDownstreamVariable(index, equations) }); // currently just mapping a value instead of adding equations
                if (this.EquationVariables[index] != null)
                    eq.AddTerm(1.0D, new NlpVariable[] { this.EquationVariables[index] });      // currently just mapping a value instead of adding equations 
            }
            return eq;
        }

        /// <summary>
        /// Build the equations for this node in phase 1
        /// </summary>
        /// <param name="equations">reference to the equation support library</param>
        internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            // in a loop, so don't create the equations until the loop is closed

            if (_mixStream.InternalStreamNode is InternalStreamNode)
                if (_mixStream.InternalStreamNode.EquationVariables == null)
                    return;

            // The ordering above matters: an internal feed with no variables yet is deferred
            // before anything is created or recorded for it.
            if (this.EquationVariables == null)
                return;     // not in the loop so don't worry about it

            // A feed already in the map is skipped, so recycle feeds revisited on later passes
            // never add their terms twice.
            if (_massFlowVariables.ContainsKey(_mixStream))
                return;     // already did this one

            NlpVariable massFlowIn = null;

            // Creating all outlet balances now guarantees they exist before any feed term is
            // added.
            if (this.Downstream[0].EquationVariables == null)
            {
                // need to build the equations
                this.Downstream[0].EquationVariables = new CompositionVariableCollection();   // need areas to apply - fill in the volume before the area
                for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                    GetDownstreamEquation(i, equations);
            }

            if (_mixStream.InternalStreamNode != null)
            {
                // During the setup pass, some things will be null, we need to check if its close to ready to go
                if (_mixStream.InternalStreamNode.EquationVariables != null)
                {
                    for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                    {
                        if (_mixStream.InternalStreamNode.EquationVariables[i] != null)
                        {
                            GetDownstreamEquation(i, equations).AddTerm(1.0, new NlpVariable[] { _mixStream.InternalStreamNode.EquationVariables[i] });
                        }
                        // An internal stream that shares the outlet's variable would feed back
                        // into itself. Fixing that variable at 0 stops the back-recycle from
                        // adding a new variable.
                        if (_mixStream.InternalStreamNode.EquationVariables[i] == this.Downstream[0].EquationVariables[i])
                        {
                            // this is a bad hack to fix it since the internal stream nodes are swapped in back recycles.  The mixer uses the
                            // current state of the recycle/internal stream node, to send the new state until the next iteration.  To do that
                            // it sets the state up to 0/0 before building the new state and it creates a new label which prevents the back
                            // recycle from being properly linked.  Take the reference variable and map it to a non existing forward equation, thereby
                            // preventing the creation of the new variable.
                            _mixStream.InternalStreamNode.EquationVariables[i].Maximum = _mixStream.InternalStreamNode.EquationVariables[i].Minimum = 0.0;
                        }
                    }
                    // Internal feeds are recorded with a null flow variable. GetSolvedValues turns
                    // that null into NaN.
                    _massFlowVariables.Add(_mixStream, massFlowIn);
                    return;
                }
            }
            else
            {
                // we are using a var/fixed composition
                CompositionVariableCollection activeCompositions = null;

                // instream start flow flowIn, flowOut
                NlpDictionary incomingOutputs = equations.CreateCollection(this,
                    Names.Combine(new string[] { EquationPrefix, _mixStream.MixStreamName, "OP", "IN" }), NlpDictionary.TransferDirection.Input);

                NlpDictionary outgoingOutputs = equations.CreateCollection(this,
                    Names.Combine(new string[] { EquationPrefix, _mixStream.MixStreamName, "OP", "OUT" }), NlpDictionary.TransferDirection.Output);

                // Ignore Specific compositions when we look at schedulable/specificed rates -- because they only use the flow
                if (!_mixStream.FixedComposition)
                {
                    activeCompositions = new CompositionVariableCollection();

                    massFlowIn = equations.GenerateLumpedInputs(this,
                            Names.Combine(new string[] { EquationPrefix, _mixStream.MixStreamName, "IN" }), 
                            activeCompositions, _mixStream.MixStreamCompositionDatum,
                            _mixStream.MixerType == MixingType.FlowRate ? _mixStream.MassFlowDatum : null,
                            FlowsheetModel.CombineHighWeightComponents);

                    // The lumped flow variable is taken out of the generated inlet collection so
                    // it can be placed in the incoming or outgoing collection below according to
                    // the flow type. The collection name depends on whether the build is PIMS.
                    equations.Equations.Collections[Names.Combine(new string[] { EquationPrefix, _mixStream.MixStreamName, "IN",
                        (equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS) ? Names.Combine(new string[] { "LUMP", "IN" }) : "IN" })].Remove(massFlowIn.Name);

                    // Schedulable and calculated rates are fixed at the datum value and linked
                    // back to it, so they count as model inputs.
                    if ((_mixStream.MixerType == MixingType.FlowRate) && ((_mixStream.MixFlowValueType == MixingFlowValueType.Schedulable) || (_mixStream.MixFlowValueType == MixingFlowValueType.Calculated)))
                    {
                        massFlowIn.Minimum = massFlowIn.Maximum = _mixStream.MassFlowDatum.CurrentValue;        // always force into a set position
                        equations.LinkAdd(massFlowIn, _mixStream.MassFlowDatum, 0.0);    // we will always fill in the set point
                        incomingOutputs.Add(massFlowIn);
                    }
                    else
                    {
                        // A specified rate is also fixed, but it is listed as an output rather
                        // than linked to the datum.
                        if ((_mixStream.MixerType == MixingType.FlowRate) && (_mixStream.MixFlowValueType == MixingFlowValueType.Fixed))
                        {
                            // hold the incoming flow steady, but allow new outputs
                            massFlowIn.Minimum = massFlowIn.Maximum = _mixStream.MassFlowDatum.CurrentValue;        // always force into a set position
                            outgoingOutputs.Add(massFlowIn);
                        }
                        else
                            outgoingOutputs.Add(massFlowIn);
                    }
                }

                // Fixed-composition feeds skip the lumped inputs and get a plain total-flow
                // variable. The bounds and the collection it goes into follow the same rules as
                // the variable-composition case.
                if (massFlowIn == null)
                {
                    if (_mixStream.MixerType == MixingType.FlowRate)
                    {
                        if ((_mixStream.MixFlowValueType == MixingFlowValueType.Schedulable) || (_mixStream.MixFlowValueType == MixingFlowValueType.Calculated))
                        {
                            massFlowIn = equations.CreateVariable(this, Names.Combine(new string[] { EquationPrefix, _mixStream.MixStreamName, Names.TotalFlow, "IN" }),
                                _mixStream.MixMassFlow, _mixStream.MixMassFlow, _mixStream.MixMassFlow, 1.0);       // always force into a set position
                            equations.LinkAdd(massFlowIn, _mixStream.MassFlowDatum, 0.0);    // we will always fill in the set point
                            incomingOutputs.Add(massFlowIn);
                        }
                        else
                        {
                            if (_mixStream.MixFlowValueType == MixingFlowValueType.Fixed)
                            {
                                // hold the incoming flow steady, but allow new outputs
                                massFlowIn = equations.CreateVariable(this, Names.Combine(new string[] { EquationPrefix, _mixStream.MixStreamName, Names.TotalFlow, "IN" }), _mixStream.MixMassFlow,
                                    _mixStream.MixMassFlow, _mixStream.MixMassFlow, 1.0);        // just start it at the estimated mix flow
                                outgoingOutputs.Add(massFlowIn);
                            }
                            else
                            {
                                massFlowIn = equations.CreateVariable(this, Names.Combine(new string[] { EquationPrefix, _mixStream.MixStreamName, Names.TotalFlow, "IN" }), -1.0, 500.0,
                                    _mixStream.MixMassFlow, 1.0);        // just start it at the estimated mix flow
                                outgoingOutputs.Add(massFlowIn);
                            }
                        }
                    }
                    else
                    {
                        massFlowIn = equations.CreateVariable(this, Names.Combine(new string[] { EquationPrefix, _mixStream.MixStreamName, Names.TotalFlow, "IN" }),
                            -1.0, 500.0, _mixStream.MixMassFlow, 1.0);        // just start it at the estimated mix flow
                        outgoingOutputs.Add(massFlowIn);
                    }
                }

                // keep track of input mass flows to get input streams
                _massFlowVariables.Add(_mixStream, massFlowIn);

                // A limited flow gets soft bounds: going past them is penalised rather than made
                // infeasible. An unknown minimum falls back to 0 and an unknown maximum to 500.
                // The penalty weight is 1/10, so 0.1 per unit of deviation.
                if (_mixStream.MixFlowValueType == MixingFlowValueType.Limited)
                {
                    // In PIMS mode no penalty is built. The flow is moved from the outputs to the
                    // inputs instead.
                    if (equations.BuildMode != EquipmentNodeEquationSupport.EquationBuildMode.PIMS)
                    {
                        double lowFlow = _mixStream.MinimumFlowDatum.HasCurrentState(DatumState.Unknown) ? 0.0 : _mixStream.MinimumFlowDatum.CurrentValue;
                        double flowWeight = 10.0;

                        NlpVariable newVar = equations.CreateVariable(this, Names.Combine(new string[] { massFlowIn.Name, "MIN", "IN" }),
                            lowFlow, lowFlow, lowFlow, massFlowIn.Typical);        // just start it at the estimated mix flow
                        equations.LinkAdd(newVar, _mixStream.MinimumFlowDatum, 0.0);
                        incomingOutputs.Add(newVar);
                        massFlowIn.AddMinimum(newVar, (1.0 / flowWeight), PenaltyDeviation.Subtract, equations.OperationalPenaltyEquation, FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);

                        lowFlow = _mixStream.MaximumFlowDatum.HasCurrentState(DatumState.Unknown) ? 500.0 : _mixStream.MaximumFlowDatum.CurrentValue;
                        newVar = equations.CreateVariable(this, Names.Combine(new string[] { massFlowIn.Name, "MAX", "IN" }),
                            lowFlow, lowFlow, lowFlow, massFlowIn.Typical);        // just start it at the estimated mix flow
                        equations.LinkAdd(newVar, _mixStream.MaximumFlowDatum, 0.0);
                        incomingOutputs.Add(newVar);
                        massFlowIn.AddMaximum(newVar, (1.0 / flowWeight), PenaltyDeviation.Subtract, equations.OperationalPenaltyEquation, FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
                    }
                    else
                    {
                        // just remove it from the outgoing stream
                        outgoingOutputs.Remove(massFlowIn);
                        incomingOutputs.Add(massFlowIn);
                    }
                }

                // Stream cost is fixed at its set value. Flow × cost is added to the feed-cost
                // objective, so a zero-flow feed adds no cost.
                NlpVariable massCostIn = equations.CreateVariable(this, Names.Combine(new string[] { EquationPrefix, _mixStream.MixStreamName, Names.MixCost, "IN" }),
                    _mixStream.MixStreamValue, _mixStream.MixStreamValue, _mixStream.MixStreamValue, 100.0);       // always force into a set position
                equations.LinkAdd(massCostIn, _mixStream.MixStreamCostDatum, 0.0);    // we will always fill in the set point
                equations.FeedCostEquation.AddTerm(1.0, new NlpVariable[] { massFlowIn, massCostIn });
                incomingOutputs.Add(massCostIn);

                switch (_mixStream.MixerType)
                {
                    case MixingType.FlowRate:
                        switch (_mixStream.MixFlowValueType)
                        {
                            case MixingFlowValueType.Fixed:
                                // A specified fixed-composition feed is a constant: for each
                                // component it adds flow × fraction. Example: 10 × 0.2 = 2 is
                                // added to that component's balance.
                                if (_mixStream.FixedComposition)
                                {
                                    for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                                        GetDownstreamEquation(i, equations).AddTermConstant(_mixStream.MixMassFlow * _mixStream.MixStreamComposition[i]);
                                    // Returning here skips the rest of the method; nothing follows
                                    // it for this case.
                                    return;     // don't need to do anything because we already fed the mass flow
                                }
                                else
                                {
                                    // VAR-Composition
                                    for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                                        GetDownstreamEquation(i, equations).AddTerm(1.0, new NlpVariable[] { activeCompositions[i] }); // combine specific and var composition
                                    return;
                                }

                            case MixingFlowValueType.Schedulable:
                            case MixingFlowValueType.Calculated:
                            case MixingFlowValueType.Limited:
                                for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                                {
                                    // Components with a fraction of exactly zero are skipped so no
                                    // zero terms are added.
                                    if (_mixStream.FixedComposition && (_mixStream.MixStreamComposition[i] == 0.0))
                                        continue;       // speed up a little bit by removing our chemical constants that are 0.0
                                    NlpEquation eq = GetDownstreamEquation(i, equations);
                                    if (_mixStream.FixedComposition)
                                        eq.AddTerm(_mixStream.MixStreamComposition[i], new NlpVariable[] { massFlowIn });    // set the chemical composition by the flow
                                    else
                                        eq.AddTerm(1.0, new NlpVariable[] { activeCompositions[i] });     // add the variable chemical composition
                                }
                                return;

                            default:
                                return;
                        }

                    // Flow-ratio mode enforces feed flow = ratio × node total flow. Example: a
                    // ratio of 1.0 with a total of 20 gives a feed of 20.
                    case MixingType.FlowRatio:
                        NlpEquation mixRatioEQ = equations.CreateEquation(this, Names.Combine(new string[] { EquationPrefix, _mixStream.MixStreamName, "BALANCE" }), NlpEquationType.Equal, 0.0D);
                        // remove all our massFlowIn
                        mixRatioEQ.AddTerm(-1.0, new NlpVariable[] { massFlowIn });
                        // add in all our ratio variable
                        equations.BuildMassFlowSumVariable(this);
                        switch (_mixStream.MixFlowValueType)
                        {
                            case MixingFlowValueType.Fixed:
                                mixRatioEQ.AddTerm(_mixStream.MixRatioFlow, new NlpVariable[] { EquationVariables.TotalFlow });     // how does the flow ratio combine to the mass flow
                                break;

                            default:
                                NlpVariable mixRatio = equations.CreateVariable(this, Names.Combine(new string[] { EquationPrefix, _mixStream.MixStreamName, "RATIO", "IN" }),
                                    -1.0, 500.0, _mixStream.MixRatioFlow, 1.0);        // just start it at the estimated mix flow
                                // The ratio is fixed and linked to its datum unless the feed is
                                // limited and the build is not PIMS. In that case the ratio is
                                // left free and reported as an output.
                                if ((equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS) || (_mixStream.MixFlowValueType != MixingFlowValueType.Limited))
                                {
                                    mixRatio.Minimum = mixRatio.Maximum = _mixStream.MixRatioFlow;      // set it to be the fixed value
                                    equations.LinkAdd(mixRatio, _mixStream.MixRatioDatum, 0.0);
                                    incomingOutputs.Add(mixRatio);
                                }
                                else
                                    outgoingOutputs.Add(mixRatio);
                                mixRatioEQ.AddTerm(1.0, new NlpVariable[] { mixRatio, EquationVariables.TotalFlow });     // how does the flow ratio combine to the mass flow
                                break;
                        }

                        for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                        {
                            if (_mixStream.FixedComposition && (_mixStream.MixStreamComposition[i] == 0.0))
                                continue;       // speed up a little bit by removing our chemical constants that are 0.0
                            NlpEquation rEquation = GetDownstreamEquation(i, equations);
                            if (_mixStream.FixedComposition)
                                rEquation.AddTerm(_mixStream.MixStreamComposition[i], new NlpVariable[] { massFlowIn });    // set the chemical composition by the flow
                            else
                                rEquation.AddTerm(1.0, new NlpVariable[] { activeCompositions[i] });     // add the variable chemical composition
                        }
                        break;

                    default:
                        return;
                }
            }
        }

        #region Solver Interface
        public override void GetSolvedValues(EquipmentNodeEquationSupport equations)
        {
            if (equations == null)
                throw new ArgumentNullException("equations");

            // Need this for when the output streams don't recalculate the flows
            base.GetSolvedValues(equations);

            foreach (MixerFeedStream item in _mixingStreams)
            {
                // Feeds that were never built because they sat in an unclosed loop are reported as
                // NaN.
                if (!_massFlowVariables.ContainsKey(item))
                {
                    // in a loop that wasn't converted to a variable mix stream
                    item.CalcMassFlowDatum.CurrentValue = Double.NaN;
                    continue;
                }

                NlpVariable var = _massFlowVariables[item];
                if (var == null)
                {
                    item.CalcMassFlowDatum.CurrentValue = Double.NaN;
                    continue;   // is NaN
                }

                // Only external feeds report a solved flow. For internal feeds the flow is not
                // known here, so they stay NaN.
                if (item.InternalStreamNode == null)
                    item.CalcMassFlowDatum.CurrentValue = var.VariableValue(equations.Solver);
                else
                {
                    // If we have an internal stream, we don't know what the flow really is, so make it NaN
                    item.CalcMassFlowDatum.CurrentValue = Double.NaN;
                }
            }
        }
        #endregion

        /// <summary>
        /// Add a mix stream to this mixer
        /// </summary>
        /// <param name="mixStream">mixing stream reference</param>
        internal void AddMixStream(MixerFeedStream mixStream)
        {
            // Adding is skipped for a null or duplicate stream. Every change clears the model
            // equations so they get rebuilt.
            if ((mixStream != null) && (!_mixingStreams.Contains(mixStream)))
            {
                mixStream.Node = this;  // set back reference
                _mixingStreams.Add(mixStream);

                mixStream.AddDatums(this, this.Datums);

                FlowsheetModel.ClearEquations();        // force recalc
            }
        }

        internal void InsertMixStream(MixerFeedStream mixStream, int index)
        {
            // The index may equal Count, which appends. An index out of range, a null stream or a
            // duplicate leaves the list unchanged.
            if ((mixStream != null) && (!_mixingStreams.Contains(mixStream)) && (index >= 0) && (index <= _mixingStreams.Count))
            {
                mixStream.Node = this;  // set back reference
                _mixingStreams.Insert(index, mixStream);

                mixStream.InsertDatums(this.Datums, index);

                FlowsheetModel.ClearEquations();        // force recalc
            }
        }

        /// <summary>
        /// remove the mixing stream
        /// </summary>
        /// <param name="mixStream">reference to mixih steam object</param>
        internal void RemoveMixStream(MixerFeedStream mixStream)
        {
            if ((mixStream != null) && (_mixingStreams.Contains(mixStream)))
            {
                _mixingStreams.Remove(mixStream);

                this.Datums.RemoveDatum(mixStream.Datums);

                // The internal node link is cleared so the removed stream stops referring back
                // into the flowsheet.
                mixStream.InternalStreamNode = null;

                FlowsheetModel.ClearEquations();        // force recalc
            }
        }

        protected override void InitDatumCollection()
        {
            this.Datums = DatumCollection.Create(this, "mixer");
        }

        protected override void AddDatumsToCollection()
        {
            base.AddDatumsToCollection();
        }

        public MixerFeedStreamCollection MixingStreams
        {
            get { return _mixingStreams; }
        }

        /// <summary>
        /// Check that all of the branches have been simulated before continuing
        /// </summary>
        /// <param name="simulationCount"></param>
        /// <param name="error">error handling delegate</param>
        /// <returns>Simulation Messages</returns>
        internal override Furnace.MessageType SimulateBranch(int simulationCount, EquipmentNodeErrorDelegate error)
        {
            // The mixer waits until every internal feed branch has been simulated in this pass.
            // Returning None without simulating lets a later visit finish the work.
            foreach (MixerFeedStream item in _mixingStreams)
            {
                if ((item.InternalStreamNode != null) && (item.InternalStreamNode is InternalStreamNode))
                    if (item.InternalStreamNode.SimulationCount != simulationCount)
                        return MessageType.None;     // come back when we have a pass by all branches
            }
            return base.SimulateBranch(simulationCount, error);
        }

        /// <summary>
        /// do any initial checks to see if we have enough data to simulate.
        /// </summary>
        /// <param name="error">error handling delegate</param>
        /// <returns>Simulation Messages</returns>
        internal override Furnace.MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            MessageType msg = base.PreCheck(error);
            foreach (MixerFeedStream sc in _mixingStreams)
            {
                msg = CombineErrors(msg, sc.PreCheck(error));
            }
            return msg;
        }

        /// <summary>
        /// simulate the feed stream
        /// </summary>
        /// <param name="error">error handling delegate</param>
        /// <returns>Simulation Messages</returns>
        internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
        {
            try
            {
                MassFlowCollection mfcIn = this.CalculatedCurrentFullMassComposition;
                MassFlowCollection mfcOut = this.Downstream[0].CalculatedCurrentFullMassComposition;

                try
                {
                    mfcOut.BeginUpdate();

                    bool first = true;
                    foreach (MixerFeedStream item in _mixingStreams)
                    {
                        MassFlowCollection mfcMix = item.MixStreamMassFlow;
                        InternalRecycleNode rn = item.InternalStreamNode as InternalRecycleNode;

                        for (int i = 0; i < mfcIn.Count; i++)
                        {
                            // The first feed copies the node inlet into the outlet. Every feed
                            // then adds its own flow, so the outlet is the inlet plus all feeds.
                            if (first)                              // combine our add on streams
                                mfcOut[i] = mfcIn[i];
                            // A NaN on a recycle feed is skipped so an unsolved recycle does not
                            // turn the outlet into NaN. On non-recycle feeds a NaN is added and
                            // carried through.
                            if (!Double.IsNaN(mfcMix[i]) || (rn == null))
                                mfcOut[i] += mfcMix[i];
                        }

                        item.CalcMassFlowDatum.CurrentValue = item.MixMassFlow;

                        first = false;

                        // Recycle iterations are counted here only while the recycle still needs
                        // to close.
                        if ((rn != null) && (rn.NeedToClose))
                            rn.IterationCount++;    // ok to accumulate the first one
                    }

                    // With no feeds, the outlet is the inlet.
                    if (first)
                        for (int i = 0; i < mfcIn.Count; i++)
                            mfcOut[i] = mfcIn[i];

                    return MessageType.None;
                }
                finally
                {
                    // EndUpdate runs even if the sum throws, so the outlet collection never stays
                    // in update mode.
                    mfcOut.EndUpdate();
                }
            }
            catch (System.Exception err)
            {
                throw new SimulationException(err, this);
            }
        }

        /// <summary>
        /// Allow for calculation of all derived values once the mass and flow have been determined
        /// </summary>
        /// <param name="error">error handling delegate</param>
        /// <returns>Simulation Messages</returns>
        internal override Furnace.MessageType CalculateDerivedFromMassFlows(EquipmentNodeErrorDelegate error)
        {
            MessageType msg = base.CalculateDerivedFromMassFlows(error);
            foreach (MixerFeedStream sc in _mixingStreams)
            {
                msg = CombineErrors(msg, sc.CalculateDerivedFromMassFlows(error));
            }
            return msg;
        }

        #region QA/QC
        /// <summary>
        /// write the stream node data to this writer in XML format
        /// </summary>
        /// <param name="writer">XML output</param>
        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("name", this.Name);
            writer.WriteAttributeString("description", this.Description);
            writer.WriteAttributeString("feedStreamName", this.FeedStreamName);

            this.Datums.WriteXml(writer, false, false);			// provide all the datums for support

            foreach (MixerFeedStream mixStream in _mixingStreams)
            {
                writer.WriteStartElement("mixingStream");
                mixStream.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// read the mixer data from this XML reader
        /// </summary>
        /// <param name="reader">XML input</param>
        internal override void ReadXml(System.Xml.XPath.XPathNavigator reader)
        {
            // Existing feeds are removed one at a time so their datums leave the node's
            // collection. Clear then empties whatever is left.
            while (_mixingStreams.Count > 0)
                this.RemoveMixStream(_mixingStreams[_mixingStreams.Count - 1]);
            _mixingStreams.Clear(); // ensure complete removal

            this.Name = reader.GetAttribute("name", "");
            this.Description = reader.GetAttribute("description", "");
            // A missing feedStreamName attribute becomes an empty string instead of null.
            this.FeedStreamName = reader.GetAttribute("feedStreamName", "") ?? "";
            this.Datums.ReadXml(reader);

            // Now process the mixing streams
            System.Xml.XPath.XPathNodeIterator nodeCollection = reader.Select("mixingStream");
            while (nodeCollection.MoveNext())
            {
                MixerFeedStream mixStream = new MixerFeedStream();
                // The stream is attached before its XML is read, so its datums join this node's
                // collection before they are filled in.
                this.AddMixStream(mixStream);

                mixStream.ReadXml(nodeCollection.Current);
            }
        }

        /// <summary>
        /// Delete an object and anything its refering to -- do this to break the para loop and final deallocation
        /// </summary>
        /// <param name="deleteDownstream">need to remove the downstream node?</param>
        public override void DeleteNode(bool deleteDownstream)
        {
            // The internal node links are cleared before the base delete to break the reference
            // cycles between feeds and flowsheet nodes.
            foreach (MixerFeedStream item in _mixingStreams)
            {
                item.InternalStreamNode = null;     // remove pointer to break circular reference
            }
            base.DeleteNode(deleteDownstream);
        }
        #endregion
    }
}
