/*
 * Models one stream entering a mixer node as a nested collection of datums: set-point mass flow
 * and flow ratio, flow limits, unit and total cost, mass-fraction composition, and achieved flow
 * and ratio. The stream is either bound to an internal stream node or free-standing. When bound,
 * the node's calculated mass flows drive flow, ratio and composition through a value callback.
 * When free-standing, the mixer type makes either the mass flow or its ratio to the node's total
 * feed the input, and the other is derived from it. AddDatums must run first, because it builds
 * every datum that the setters, XML methods and checks use.
 */
namespace BelneLia.Ethylene.Downstream
{
    using BelneLia.Common.Library;
    using BelneLia.Ethylene.Common;
    using BelneLia.Ethylene.Downstream.Properties;
    using System;
    using System.Globalization;
    using System.Xml;
    using System.Xml.XPath;

    /// <summary>
    /// Mixing streams to be used in mixer.
    /// </summary>
    public class MixerFeedStream
    {
        /// <summary>
        /// The node
        /// </summary>
        private EquipmentNodeBase _node;

        /// <summary>
        /// Type of the mixer
        /// </summary>
        private MixingType _mixerType;

        /// <summary>
        /// Type of the mixfow value
        /// </summary>
        private MixingFlowValueType _mixFlowValueType;

        /// <summary>
        /// Determines if composition if fixed
        /// </summary>
        private bool _fixedComposition;

        /// <summary>
        /// The mix stream name
        /// </summary>
        private string _mixStreamName = string.Empty;

        /// <summary>
        /// Internal stream node name
        /// </summary>
        private string _internalStreamNodeName;

        /// <summary>
        /// Internal stream node
        /// </summary>
        private InternalStreamNodeBase _internalStreamNode;

        /// <summary>
        /// Cost datum
        /// </summary>
        private DoubleScalarDatum _costDatum;

        /// <summary>
        /// Total cost datum
        /// </summary>
        private DoubleScalarDatum _totalCostDatum;

        /// <summary>
        /// Mass flow datum
        /// </summary>
        private DoubleScalarDatum _massFlowDatum;

        /// <summary>
        /// Calculated mass flow datum
        /// </summary>
        private DoubleScalarDatum _calcMassFlowDatum;

        /// <summary>
        /// Mix ration datum
        /// </summary>
        private DoubleScalarDatum _mixRatioDatum;

        /// <summary>
        /// Calculated mix ratio datum
        /// </summary>
        private DoubleScalarDatum _calcMixRatioDatum;

        /// <summary>
        /// Miniumm flow
        /// </summary>
        private DoubleScalarDatum _minimumFlow;

        /// <summary>
        /// Maximum flow
        /// </summary>
        private DoubleScalarDatum _maximumFlow;

        /// <summary>
        /// Full composition datum
        /// </summary>
        private CompositionFractionListDatum _fullCompositionDatum;

        /// <summary>
        /// Mass fraction composition datum
        /// </summary>
        private MassFractionCompositionDatum _compositionDatum;

        /// <summary>
        /// Datum collection
        /// </summary>
        private DatumCollection _datums;

        /// <summary>
        /// Initializes a new instance of the <see cref="MixerFeedStream"/> class.
        /// </summary>
        public MixerFeedStream()
        {
        }

        /// <summary>
        /// Gets the minimum flow.
        /// </summary>
        /// <value>
        /// The minimum flow datum.
        /// </value>
        public DoubleScalarDatum MinimumFlowDatum 
        { 
            // Null until AddDatums has run, as are the other datum getters; this datum is the
            // lower warning bound of both the set-point and the achieved mass flow.
            get
            { 
                return _minimumFlow; 
            } 
        }

        /// <summary>
        /// Gets the maximum flow.
        /// </summary>
        /// <value>
        /// The maximum flow datum.
        /// </value>
        public DoubleScalarDatum MaximumFlowDatum
        {
            // Upper warning bound shared by the set-point and achieved mass flow datums; its
            // default value is 0.0.
            get
            {
                return _maximumFlow;
            }
        }

        /// <summary>
        /// Gets the mass flow.
        /// </summary>
        /// <value>
        /// The mass flow datum.
        /// </value>
        public DoubleScalarDatum MassFlowDatum
        {
            // Set-point flow: the input for a free-standing FlowRate mixer, derived from the ratio
            // for other types or from the bound node.
            get
            {
                return _massFlowDatum;
            }
        }

        /// <summary>
        /// Gets the mix ratio.
        /// </summary>
        /// <value>
        /// the mix ratio
        /// </value>
        public DoubleScalarDatum MixRatioDatum
        {
            // Holds mass flow divided by the node's total feed for each key, kept in step with
            // MassFlowDatum by DatumValueChangedCallback and the GetMix methods.
            get
            {
                return _mixRatioDatum;
            }
        }

        /// <summary>
        /// Gets the calculated mass flow.
        /// </summary>
        /// <value>
        /// the calc mass flow
        /// </value>
        public DoubleScalarDatum CalcMassFlowDatum
        {
            // Output filled by CalculateDerivedFromMassFlows, which falls back to MixMassFlow when
            // its current state is unknown.
            get
            {
                return _calcMassFlowDatum;
            }
        }

        /// <summary>
        /// Gets the calculated mix ratio.
        /// </summary>
        /// <value>
        /// the calc mix flow
        /// </value>
        public DoubleScalarDatum CalcMixRatioDatum
        {
            // Achieved flow over the node's current feed flow rate, or NaN when that rate is zero.
            get 
            { 
                return _calcMixRatioDatum;
            }
        }

        /// <summary>
        /// Gets or sets the node.
        /// </summary>
        /// <value>
        /// the node
        /// </value>
        internal EquipmentNodeBase Node
        {
            get
            {
                return _node;
            }

            // Only swaps the reference; datums already created by AddDatums were created against
            // the node passed at that time.
            set
            {
                _node = value;
            }
        }

        /// <summary>
        /// Adds the datums.
        /// </summary>
        /// <param name="node">the node</param>
        /// <param name="datums">the datum collection</param>
        internal void AddDatums(EquipmentNodeBase node, DatumCollection datums)
        {
            // A new node replaces the stored one before the datums are built, because
            // InitDatumCollection creates every datum against _node.
            if (_node != node)
            {
                _node = node;
            }

            // Builds a fresh set of datums on every call and replaces any earlier ones, so
            // callbacks and behaviours set on the old datums do not carry over.
            InitDatumCollection();
            CompositionFraction composition = _compositionDatum.CurrentValue;
            // Starts the composition as an even split, e.g. four components get 0.25 each; the
            // finally block ends the batch update even if an assignment throws.
            try
            {
                composition.BeginUpdate();
                for (int i = 0; i < composition.Count; i++)
                {
                    composition[i] = 1.0 / composition.Count;
                }
            }
            finally
            {
                composition.EndUpdate();
            }

            // The whole stream collection is added as one nested datum of the caller's collection.
            datums.AddDatum(_datums);
        }

        /// <summary>
        /// Inserts the datums.
        /// </summary>
        /// <param name="datums">the datums</param>
        /// <param name="index">the index.</param>
        internal void InsertDatums(DatumCollection datums, int index)
        {
            // Finds the first entry whose type, masked by ParamMask, is Collection; the caller's
            // index counts from that position, past the plain datums before it.
            int mixFeedIndex = 0;
            while ((datums.DatumList[mixFeedIndex].TypeOfDatum & DatumType.ParamMask) != DatumType.Collection)
            {
                mixFeedIndex++;
            }

            // Example: if the first collection sits at position 3, an index of 1 inserts at
            // position 4.
            index += mixFeedIndex;

            // Insertion is skipped when this stream's collection is already present or the shifted
            // index lies outside 0 to Count inclusive.
            if (!datums.DatumList.Contains(_datums) && index >= 0 && index <= datums.Count)
            {
                datums.InsertDatum(index, _datums);
            }
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        internal void WriteXml(XmlWriter writer)
        {
            // The getter may resolve a pending node name here; a bound stream writes only that
            // node's name, since its mode and composition come from the node.
            if (this.InternalStreamNode != null)
            {
                writer.WriteAttributeString("internalStreamNode", _internalStreamNode.Name);
            }
            else
            {
                // Free-standing streams persist their mode attributes and composition so ReadXml
                // can restore them.
                writer.WriteAttributeString("mixerType", _mixerType.ToString());
                writer.WriteAttributeString("mixFlowValueType", _mixFlowValueType.ToString());
                writer.WriteAttributeString("mixStreamName", _mixStreamName);
                // XmlConvert writes the lower-case xsd boolean form, which Boolean.TryParse in
                // ReadXml accepts because it ignores case.
                writer.WriteAttributeString("fixedComposition", XmlConvert.ToString(this._fixedComposition));

                MixStreamComposition.WriteXml(writer);
            }
           
            // Datum values are written for both shapes, after the attributes.
            _datums.WriteXml(writer);
        }

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        internal void ReadXml(XPathNavigator reader)
        {
            // Reads the attributes WriteXml writes; AddDatums must already have run, because the
            // datum collection and composition datum are used below.
            string internalStreamNodeName = reader.GetAttribute("internalStreamNode", string.Empty);
            if (!string.IsNullOrEmpty(internalStreamNodeName))
            {
                // Only the name is stored; the InternalStreamNode getter looks the node up on
                // first access.
                _internalStreamNodeName = internalStreamNodeName;
            }
            else
            {
                _internalStreamNode = null;
                _internalStreamNodeName = null;

                // Goes through the properties so a changed value reapplies datum behaviours;
                // FlowRate and Fixed are passed as the fallbacks for a missing or unreadable
                // attribute.
                MixerType = (MixingType)Support.ParseEnum(typeof(MixingType), reader.GetAttribute("mixerType", string.Empty), MixingType.FlowRate);
                MixFlowValueType = (MixingFlowValueType)Support.ParseEnum(typeof(MixingFlowValueType), reader.GetAttribute("mixFlowValueType", string.Empty), MixingFlowValueType.Fixed);
                // GetAttribute returns an empty string when the attribute is absent, so the name
                // becomes empty rather than null.
                MixStreamName = reader.GetAttribute("mixStreamName", string.Empty);

                // TryParse leaves false on a missing or unreadable value; the field is set
                // directly, so the composition behaviour is applied on the next line instead of
                // through SetDatumBehaviours.
                Boolean.TryParse(reader.GetAttribute("fixedComposition", string.Empty), out _fixedComposition);
                ParameterDatumSupport.SetDatumBehaviourType(_compositionDatum, _fixedComposition ? DatumBehaviour.Configurable : DatumBehaviour.CalculatedInput);

                // Reads into the full composition datum's current value, the object
                // MixStreamComposition returns.
                MixStreamComposition.ReadXml(reader);
            }
            _datums.ReadXml(reader);
        }

        /// <summary>
        /// Initializes the datum collection.
        /// </summary>
        protected void InitDatumCollection()
        {
            // Requires _node and its FlowsheetModel to be set; every datum is created against that
            // node.
            _datums = DatumCollection.Create(_node, "mixStream");

            // Unit cost is schedulable input; total cost is an output filled by
            // CalculateDerivedFromMassFlows.
            _costDatum = DoubleScalarDatum.Create(_node.FlowsheetModel.DataModel, "mixStream.streamCost", DatumBehaviour.Schedulable, _node, true, true);
            _totalCostDatum = DoubleScalarDatum.Create(_node.FlowsheetModel.DataModel, "mixStream.totalCost", DatumBehaviour.Output, _node, true, true);

            _massFlowDatum = DoubleScalarDatum.Create(_node.FlowsheetModel.DataModel, "mixStream.massFlowRate", DatumBehaviour.Configurable, _node, true, true);
            _massFlowDatum.Description = Resources.MixStreamFlowDescription;
            // Edits to mass flow or ratio reach DatumValueChangedCallback, which recomputes the
            // other one.
            _massFlowDatum.DatumChangedCallback += new DatumChangedHandler(this.DatumValueChangedCallback);

            _mixRatioDatum = DoubleScalarDatum.Create(_node.FlowsheetModel.DataModel, "mixStream.flowRatio", DatumBehaviour.Intermediate, _node, true, true);
            _mixRatioDatum.DatumChangedCallback += new DatumChangedHandler(this.DatumValueChangedCallback);

            // Limits default to 0.0 and serve as the warning bounds of both the set-point and the
            // achieved mass flow.
            _minimumFlow = DoubleScalarDatum.Create(_node.FlowsheetModel.DataModel, "furnaceFeedStream.flowMinimum", DatumBehaviour.Configurable, _node, true, true);
            _minimumFlow.ValueForDefault = 0.0;
            _maximumFlow = DoubleScalarDatum.Create(_node.FlowsheetModel.DataModel, "furnaceFeedStream.flowMaximum", DatumBehaviour.Configurable, _node, true, true);
            _maximumFlow.ValueForDefault = 0.0;

            _massFlowDatum.MinWarningDatum = _minimumFlow;
            _massFlowDatum.MaxWarningDatum = _maximumFlow;

            // The mass fraction datum wraps this full composition datum, whose current value
            // MixStreamComposition returns and fills; only the mass fraction datum goes into the
            // collection.
            _fullCompositionDatum = CompositionFractionListDatum.Create(_node.FlowsheetModel.DataModel, "mixStream.composition", DatumBehaviour.Configurable, _node, true, true, false, null);
            _compositionDatum = new MassFractionCompositionDatum("composition", Resources.Composition, Resources.CompositionOfMixingStream, DatumBehaviour.Configurable, _node, Units.FractionPercent, true, true);
            _compositionDatum.FullCompositionDatum = _fullCompositionDatum;

            // Achieved flow defaults to 0.0 and shares the same min and max warning bounds as the
            // set-point flow.
            _calcMassFlowDatum = DoubleScalarDatum.Create(_node.FlowsheetModel.DataModel, "mixStream.flowRateAchieved", DatumBehaviour.Output, _node, false, true);
            _calcMassFlowDatum.MinWarningDatum = _minimumFlow;
            _calcMassFlowDatum.MaxWarningDatum = _maximumFlow;
            _calcMassFlowDatum.ValueForDefault = 0.0;

            _calcMixRatioDatum = DoubleScalarDatum.Create(_node.FlowsheetModel.DataModel, "mixStream.flowRatioAchieved", DatumBehaviour.Output, _node, false, true);

            // Adding in this order fixes the datums' order within the collection; the full
            // composition datum is left out.
            _datums.AddDatum(_massFlowDatum);
            _datums.AddDatum(_mixRatioDatum);
            _datums.AddDatum(_minimumFlow);
            _datums.AddDatum(_maximumFlow);
            _datums.AddDatum(_costDatum);
            _datums.AddDatum(_totalCostDatum);
            _datums.AddDatum(_compositionDatum);
            _datums.AddDatum(_calcMassFlowDatum);
            _datums.AddDatum(_calcMixRatioDatum);
        }

        /// <summary>
        /// Gets the datums.
        /// </summary>
        /// <value>
        /// The datums.
        /// </value>
        public DatumCollection Datums
        {
            get { return _datums; }
        }

        /// <summary>
        /// Datums the value changed callback.
        /// </summary>
        /// <param name="datum">the datum</param>
        /// <param name="e">the DatumChangedEventArgs</param>
        public void DatumValueChangedCallback(Datum datum, DatumChangedEventArgs e)
        {
            // Registered on both the mass flow and the ratio datum; a null argument is rejected
            // before its flags are read.
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Batch starts, key additions and removals, and any event without the ValueChanged
            // flag are ignored, so only value edits trigger the recompute.
            if ((e.EventType & DatumEventType.BeginUpdate) == DatumEventType.BeginUpdate ||
                (e.EventType & DatumEventType.KeyAdded) == DatumEventType.KeyAdded ||
                (e.EventType & DatumEventType.KeyRemoved) == DatumEventType.KeyRemoved ||
                (e.EventType & DatumEventType.ValueChanged) != DatumEventType.ValueChanged)
            {
                return;
            }

            // A mass flow edit sets the ratio when flow is the input (FlowRate mixer or bound
            // node); e.g. 20 over a total feed of 100 gives 0.2.
            if (datum == _massFlowDatum && (InternalStreamNode != null || _mixerType == MixingType.FlowRate))
            {
                double totalFeedFlow = GetTotalFeedMassFlow(e.ChangedKey);
                // With no positive total feed the ratio is left as it was instead of dividing by
                // zero.
                if (totalFeedFlow > 0)
                {
                    _mixRatioDatum.SetKeyValue(e.ChangedKey, _massFlowDatum.GetKeyValue(e.ChangedKey) / totalFeedFlow);
                }
            }
            else if (datum == _mixRatioDatum && (InternalStreamNode != null || _mixerType == MixingType.FlowRatio))
            {
                // A ratio edit in a FlowRatio mixer or bound stream sets the mass flow; e.g. 0.25
                // times a total feed of 80 gives 20.
                double totalFeedFlow = GetTotalFeedMassFlow(e.ChangedKey);
                if (totalFeedFlow > 0)
                {
                    _massFlowDatum.SetKeyValue(e.ChangedKey, _mixRatioDatum.GetKeyValue(e.ChangedKey) * totalFeedFlow);
                }
            }
        }

        /// <summary>
        /// Gets the total mass flow of the feed stream.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>the total mass flow of the feed stream</returns>
        private double GetTotalFeedMassFlow(object key)
        {
            // Total feed is the sum of the node's calculated full mass composition for the key;
            // callers treat zero or less as no feed.
            return EquipmentNodeDataSupport.SumStreamMassFlows(_node.CalculatedFullMassCompositionDatum.GetKeyValue(key));
        }

        /// <summary>
        /// Gets the datum value.
        /// </summary>
        /// <param name="datum">the datum</param>
        /// <param name="key">the key</param>
        /// <param name="value">the value</param>
        /// <param name="createNew">true if new is needed</param>
        /// <returns>the datum value</returns>
        protected object GetDatumValue(Datum datum, object key, object value, bool createNew)
        {
            // Installed as the value callback of mass flow, ratio and composition while a node is
            // bound; value is the datum's own stored value, returned unchanged when no node is
            // bound.
            MassFlowCollection tempMassFlowCollection;
            double tempDoubleValue;

            if (datum == _massFlowDatum)
            {
                if (_internalStreamNode != null)
                {
                    // Recomputed from the bound node, which also writes the result into the datum
                    // for that key.
                    return GetMixMassFlow(key);
                }
                return value;
            }
           
            if (datum == _mixRatioDatum)
            {
                if (_internalStreamNode != null)
                {
                    return GetMixRatioFlow(key);
                }
                return value;
            }

            if (datum == _compositionDatum)
            {
                // When createNew is set and no value exists, an empty composition is made to be
                // filled.
                if (value == null && createNew)
                {
                    value = new CompositionFraction();
                }

                // Normalizes the bound node's component mass flows into fractions, e.g. flows 30
                // and 10 give 0.75 and 0.25; a zero total leaves the composition as it was.
                if (_internalStreamNode != null)
                {
                    CompositionFraction currentComposition = (CompositionFraction)value;
                    tempMassFlowCollection = _internalStreamNode.GetCalculatedFullMassComposition(key);
                    tempDoubleValue = EquipmentNodeDataSupport.SumStreamMassFlows(tempMassFlowCollection);
                    if (tempDoubleValue > 0)
                    {
                        try
                        {
                            currentComposition.BeginUpdate();
                            for (int i = 0; i < currentComposition.Count; i++)
                            {
                                currentComposition[i] = tempMassFlowCollection[i] / tempDoubleValue;
                            }
                        }
                        finally
                        {
                            currentComposition.EndUpdate();
                        }
                    }
                }
                return value;
            }

            // Datums other than these three get null.
            return null;
        }


        /// <summary>
        /// Gets or sets the name of the mix stream.
        /// </summary>
        /// <value>The name of the mix stream.</value>
        public string MixStreamName
        {
            // A bound stream takes the node's name, so the stored name is used only when
            // free-standing.
            get
            {
                if (InternalStreamNode != null)
                {
                    return _internalStreamNode.Name;
                }
                return _mixStreamName;
            }
            set
            {
                // Renaming also relabels the datum collection, so _datums must exist; a bound
                // stream's label comes from the node instead.
                if (_mixStreamName != value)
                {
                    _mixStreamName = value;
                    _datums.Name = string.Format(CultureInfo.CurrentCulture, "{0} mix stream properties", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the internal stream node that feeds this mix stream.
        /// </summary>
        /// <value>The internal stream node.</value>
        public InternalStreamNodeBase InternalStreamNode
        {
            // Resolves a name left by ReadXml on first access; assigning through the setter clears
            // the name and wires up the node. If the lookup finds nothing, the setter sees no
            // change and keeps the name, so the lookup is retried on the next access.
            get
            {
                if(_internalStreamNode == null && !string.IsNullOrEmpty(_internalStreamNodeName))
                {
                    InternalStreamNode = EquipmentNodeDataSupport.FindInternalStreamNodeByName(_internalStreamNodeName, _node);
                }

                return _internalStreamNode;
            }

            set
            {
                if (_internalStreamNode != value)
                {
                    // Any pending name is dropped, since an explicit node now decides the binding.
                    _internalStreamNodeName = null;
                    if (_internalStreamNode != null)
                    {
                        // Unlinks the previous node so it no longer points downstream at this
                        // mixer node.
                        _internalStreamNode.DownstreamNode = null;
                    }

                    _internalStreamNode = value;

                    if (_internalStreamNode != null)
                    {
                        _internalStreamNode.DownstreamNode = _node;
                        // While bound, mass flow, ratio and composition values come from
                        // GetDatumValue, computed from the node's calculated flows.
                        _massFlowDatum.OnGetDatumValueCallback = _mixRatioDatum.OnGetDatumValueCallback = _compositionDatum.OnGetDatumValueCallback = new GetDatumValue(this.GetDatumValue);
                        // Set through the field, not the property; SetDatumBehaviours below
                        // applies the behaviours once.
                        _mixFlowValueType = MixingFlowValueType.Fixed;                       
                        _datums.Name = string.Format(CultureInfo.CurrentCulture, "{0} mix stream properties", _internalStreamNode.Name);
                    }
                    else
                    {
                        // Unbinding removes the callback, so the datums go back to their stored
                        // values.
                        _massFlowDatum.OnGetDatumValueCallback = _mixRatioDatum.OnGetDatumValueCallback = _compositionDatum.OnGetDatumValueCallback = null;
                        _datums.Name = "Mix stream properties";
                    }

                    // Behaviours and edit status both depend on whether a node is bound, so both
                    // are refreshed after any change.
                    SetDatumBehaviours();
                    SetDatumEditStatus();
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of the mixing flow value.
        /// </summary>
        /// <value>The type of the mixing flow value.</value>
        public MixingFlowValueType MixFlowValueType
        {
            get { return _mixFlowValueType; }
            set
            {
                if (_mixFlowValueType != value)
                {
                    _mixFlowValueType = value;
                    SetDatumBehaviours();
                }
            }
        }

        /// <summary>
        /// Sets the datum behaviours.
        /// </summary>
        private void SetDatumBehaviours()
        {
            // Starts as Intermediate, which a bound stream keeps because its inputs come from the
            // node.
            DatumBehaviour vdbt = DatumBehaviour.Intermediate;
            if (InternalStreamNode == null)
            {
                // Fixed and Limited make the input schedulable, Calculated makes it a calculated
                // input, and any other value makes it configurable.
                switch (_mixFlowValueType)
                {
                    case MixingFlowValueType.Fixed:
                    case MixingFlowValueType.Limited:
                        vdbt = DatumBehaviour.Schedulable;
                        break;
                    case MixingFlowValueType.Calculated:
                        vdbt = DatumBehaviour.CalculatedInput;
                        break;
                    default:
                        vdbt = DatumBehaviour.Configurable;
                        break;
                }

                // Free-standing: composition is configurable when fixed and a calculated input
                // otherwise; cost stays schedulable.
                ParameterDatumSupport.SetDatumBehaviourType(_compositionDatum, _fixedComposition ? DatumBehaviour.Configurable : DatumBehaviour.CalculatedInput);
                ParameterDatumSupport.SetDatumBehaviourType(_costDatum, DatumBehaviour.Schedulable);
            }
            else
            {
                // Bound: composition and cost become intermediate, as they follow the node.
                ParameterDatumSupport.SetDatumBehaviourType(_compositionDatum, DatumBehaviour.Intermediate);
                ParameterDatumSupport.SetDatumBehaviourType(_costDatum, DatumBehaviour.Intermediate);
            }

            // FlowRate makes the mass flow the input and the ratio derived; any other mixer type
            // swaps the two.
            switch (_mixerType)
            {
                case MixingType.FlowRate:
                    ParameterDatumSupport.SetDatumBehaviourType(_massFlowDatum, vdbt);
                    ParameterDatumSupport.SetDatumBehaviourType(_mixRatioDatum, DatumBehaviour.Intermediate);
                    break;

                default:
                    ParameterDatumSupport.SetDatumBehaviourType(_massFlowDatum, DatumBehaviour.Intermediate);
                    ParameterDatumSupport.SetDatumBehaviourType(_mixRatioDatum, vdbt);
                    break;
            }

            // Flow limits are schedulable only in Limited mode and configurable otherwise.
            if (_mixFlowValueType == MixingFlowValueType.Limited)
            {
                ParameterDatumSupport.SetDatumBehaviourType(_minimumFlow, DatumBehaviour.Schedulable);
                ParameterDatumSupport.SetDatumBehaviourType(_maximumFlow, DatumBehaviour.Schedulable);
            }
            else
            {
                ParameterDatumSupport.SetDatumBehaviourType(_minimumFlow, DatumBehaviour.Configurable);
                ParameterDatumSupport.SetDatumBehaviourType(_maximumFlow, DatumBehaviour.Configurable);
            }

            // Runs after every behaviour change, so switching mode, type, composition or binding
            // also clears the model's equations.
            _node.FlowsheetModel.ClearEquations();
        }

        /// <summary>
        /// Gets or sets a value indicating whether [fixed composition].
        /// </summary>
        /// <value><c>true</c> if [fixed composition]; otherwise, <c>false</c>.</value>
        public bool FixedComposition
        {
            get { return _fixedComposition; }

            set
            {
                if (_fixedComposition != value)
                {
                    // Only a changed value reapplies behaviours; this switches a free-standing
                    // stream's composition between configurable and calculated input.
                    _fixedComposition = value;
                    SetDatumBehaviours();
                }
            }
        }

        /// <summary>
        /// Gets the mix stream composition datum.
        /// </summary>
        /// <value>The mix stream composition datum.</value>
        public MassFractionCompositionDatum MixStreamCompositionDatum
        {
            get
            {
                return _compositionDatum;
            }
        }

        /// <summary>
        /// Gets the mix stream mass flow for the current run.
        /// </summary>
        /// <value>The mix stream mass flow.</value>
        public MassFlowCollection MixStreamMassFlow
        {
            get
            {
                // Bound: the two calls store current-key flow and ratio into the datums as a side
                // effect, and the node's own current composition is returned.
                if (InternalStreamNode != null)
                {
                    this.GetMixMassFlow(_node.FlowsheetModel.CurrentKey);
                    this.GetMixRatioFlow(_node.FlowsheetModel.CurrentKey);
                    return _internalStreamNode.CalculatedCurrentFullMassComposition;
                }

                // Free-standing: component masses are fraction times total; e.g. fractions 0.6 and
                // 0.4 with a total of 50 give 30 and 20.
                MassFlowCollection masses = new MassFlowCollection();
                CompositionFraction composition = MixStreamComposition;
                double totalMix = MixMassFlow;
                // EndUpdate sits in finally, so the batch update is closed even if an assignment
                // throws.
                masses.BeginUpdate();
                try
                {
                    for (int i = 0; i < composition.Count; i++)
                    {
                        masses[i] = composition[i] * totalMix;
                    }
                }
                finally
                {
                    masses.EndUpdate();
                }
                return masses;
            }
        }

        /// <summary>
        /// Gets the mix stream composition for the current run.
        /// </summary>
        /// <value>The mix stream composition.</value>
        public CompositionFraction MixStreamComposition
        {
            get
            {
                // Returns the full composition datum's current value itself, so a bound stream
                // writes the normalized node flows into that stored object; a zero total leaves it
                // unchanged.
                CompositionFraction composition = _compositionDatum.FullCompositionDatum.CurrentValue;
                if (InternalStreamNode != null)
                {
                    MassFlowCollection tempMassFlowCollection = _internalStreamNode.CalculatedCurrentFullMassComposition;
                    double tempDoubleValue = EquipmentNodeDataSupport.SumStreamMassFlows(tempMassFlowCollection);
                    if (tempDoubleValue > 0)
                    {
                        for (int i = 0; i < composition.Count; i++)
                        {
                            composition[i] = tempMassFlowCollection[i] / tempDoubleValue;
                        }
                    }
                }
                return composition;
            }
        }

        /// <summary>
        /// Gets or sets the mass flow in the mix stream.
        /// </summary>
        /// <value>The mix mass flow.</value>
        public double MixMassFlow
        {
            // Reading computes for the model's current key and may write the flow or ratio datum
            // as a side effect; writing sets only the stored mass flow.
            get { return GetMixMassFlow(_node.FlowsheetModel.CurrentKey); }
            set { _massFlowDatum.CurrentValue = value; }
        }

        /// <summary>
        /// Gets the mix mass flow.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// the mass flow
        /// </returns>
        public double GetMixMassFlow(object key)
        {
            double tempDoubleValue;

            // Bound: flow is the sum of the node's calculated component flows for the key, and it
            // is stored back into the mass flow datum.
            if (InternalStreamNode != null)
            {
                tempDoubleValue = EquipmentNodeDataSupport.SumStreamMassFlows(_internalStreamNode.GetCalculatedFullMassComposition(key));
                _massFlowDatum.SetKeyValue(key, tempDoubleValue);
                return tempDoubleValue;
            }

            double totalFeed = GetTotalFeedMassFlow(key);
            
            switch (_mixerType)
            {
                // FlowRatio: flow is derived, e.g. ratio 0.25 with total feed 80 gives 20, and
                // stored; GetMixRatioFlow does not call back here in this mode, so there is no
                // recursion.
                case MixingType.FlowRatio:
                    tempDoubleValue = GetMixRatioFlow(key) * totalFeed;
                    _massFlowDatum.SetKeyValue(key, tempDoubleValue);
                    break;

                // Any other type reads the stored flow as the input and refreshes the ratio when
                // total feed is positive.
                default:
                    tempDoubleValue = _massFlowDatum.GetKeyValue(key);
                    if (totalFeed > 0)
                    {
                        _mixRatioDatum.SetKeyValue(key, tempDoubleValue / totalFeed);
                    }
                    break;
            }
            return tempDoubleValue;
        }

        /// <summary>
        /// Gets the mix mass flow text.
        /// </summary>
        /// <value>The mix mass flow text.</value>
        public string MixMassFlowText
        {
            get
            {
                // Joins the current key's mass flow edit text and its display unit with a space.
                return string.Format(CultureInfo.CurrentCulture, "{0} {1}", MassFlowDatum.GetFormattedEditText(_node.FlowsheetModel.CurrentKey), MassFlowDatum.DisplayUnits.ExternalUnit);
            }
        }

        /// <summary>
        /// Gets the calculated mix mass flow text.
        /// </summary>
        /// <value>The calculated mix mass flow text.</value>
        public string CalcMixMassFlowText
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, "{0} {1}", CalcMassFlowDatum.GetFormattedEditText(_node.FlowsheetModel.CurrentKey), CalcMassFlowDatum.DisplayUnits.ExternalUnit);
            }
        }

        /// <summary>
        /// Gets or sets the mix ratio flow.
        /// </summary>
        /// <value>The mix ratio flow.</value>
        public double MixRatioFlow
        {
            // Same pattern as MixMassFlow: reading computes for the current key with side effects,
            // and writing sets only the stored ratio.
            get { return GetMixRatioFlow(_node.FlowsheetModel.CurrentKey); }
            set { _mixRatioDatum.CurrentValue = value; }
        }

        /// <summary>
        /// Gets the mix ratio mass flow.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>
        /// the mix ratio mass flow
        /// </returns>
        public double GetMixRatioFlow(object key)
        {
            // Total feed is read first, because each branch divides or multiplies by it.
            double totalFeed = GetTotalFeedMassFlow(key);
            double result;

            // Bound: ratio is the node's summed flow over total feed, e.g. 15 over 60 gives 0.25;
            // with no positive feed NaN is returned and nothing is stored.
            if (InternalStreamNode != null)
            {
                if (totalFeed > 0.0)
                {
                    result = EquipmentNodeDataSupport.SumStreamMassFlows(_internalStreamNode.GetCalculatedFullMassComposition(key)) / totalFeed;
                    _mixRatioDatum.SetKeyValue(key, result);
                }
                else
                {
                    result = double.NaN;
                }
                return result;
            }

            switch (_mixerType)
            {
                // FlowRate: flow is the input, so the ratio comes from GetMixMassFlow, whose
                // FlowRate branch reads the stored flow without calling back; without feed the
                // stored ratio is returned.
                case MixingType.FlowRate:
                    if (totalFeed > 0.0)
                    {
                        result = GetMixMassFlow(key) / totalFeed;
                        _mixRatioDatum.SetKeyValue(key, result);
                    }
                    else
                    {
                        result = _mixRatioDatum.GetKeyValue(key);
                    }
                    break;

                // Any other type treats the stored ratio as the input and writes the matching mass
                // flow when feed is positive.
                default:
                    result = _mixRatioDatum.GetKeyValue(key);
                    if (totalFeed > 0.0)
                    {
                        _massFlowDatum.SetKeyValue(key, result * totalFeed);
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Gets or sets the mix stream value.
        /// </summary>
        /// <value>The mix stream value.</value>
        public double MixStreamValue
        {
            // Unit cost of the stream; CalculateDerivedFromMassFlows multiplies it by the achieved
            // flow to get total cost.
            get { return _costDatum.CurrentValue; }
            set { _costDatum.CurrentValue = value; }
        }

        /// <summary>
        /// Gets the mix stream cost datum.
        /// </summary>
        /// <value>The mix stream cost datum.</value>
        public DoubleScalarDatum MixStreamCostDatum
        {
            get { return _costDatum; }
        }

        /// <summary>
        /// Gets the mix stream total cost datum.
        /// </summary>
        /// <value>The mix stream total cost datum.</value>
        public DoubleScalarDatum MixStreamTotalCostDatum
        {
            get { return _totalCostDatum; }
        }

       
        /// <summary>
        /// Gets or sets the type of the mixer.
        /// </summary>
        /// <value>The type of the mixer.</value>
        public MixingType MixerType
        {
            get { return _mixerType; }
            set
            {
                // A changed type reapplies both behaviours and edit status, since it decides
                // whether flow or ratio is the input.
                if (_mixerType != value)
                {
                    _mixerType = value;
                    SetDatumBehaviours();
                    SetDatumEditStatus();
                }
            }
        }

        /// <summary>
        /// Sets the datum edit status.
        /// </summary>
        private void SetDatumEditStatus()
        {
            // Only the input datum of a free-standing stream is editable: mass flow for FlowRate,
            // ratio for FlowRatio. Any other mixer type leaves both read-only, and a bound stream
            // locks flow, ratio, cost and composition.
            _massFlowDatum.UserEditable = _mixerType == MixingType.FlowRate && _internalStreamNode == null;
            _mixRatioDatum.UserEditable = _mixerType == MixingType.FlowRatio && _internalStreamNode == null;
            _costDatum.UserEditable = _compositionDatum.UserEditable = _internalStreamNode == null;

        }

        /// <summary>
        /// Prechecks the specified error.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <returns>The precheck message type</returns>
        internal BelneLia.Ethylene.Furnace.MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            // Starts at Information and is raised through CombineErrors for each problem found;
            // error, when given, receives a message for each one reported here.
            BelneLia.Ethylene.Furnace.MessageType messageType = BelneLia.Ethylene.Furnace.MessageType.Information;

            // Bound: the only check is that the node appears in the internal stream list built for
            // this mixer node; all other checks are skipped.
            if (this.InternalStreamNode != null)
            {
                if (!EquipmentNodeDataSupport.BuildInternalStreamList(_node, true).Contains(_internalStreamNode))
                {
                    messageType = EquipmentNodeBase.CombineErrors(messageType, BelneLia.Ethylene.Furnace.MessageType.Error);
                    if (error != null)
                    {
                        error(BelneLia.Ethylene.Furnace.MessageType.Error, string.Format(CultureInfo.CurrentCulture, Downstream.Properties.Resources.Mixer4, _node.Name + " " + this.MixStreamName, _internalStreamNode.Name), _node);
                    }
                    
                }

                return messageType;
            }

            // The name checks are exclusive: invalid pattern, duplicate, or equal to the node's
            // own name ignoring case; only the first failure counts. IsDuplicateName receives the
            // error callback itself.
            if (!_node.FlowsheetModel.PlantSettings.ValidNamePattern.IsMatch(this.MixStreamName))
            {
                messageType = EquipmentNodeBase.CombineErrors(messageType, BelneLia.Ethylene.Furnace.MessageType.Error);
                if (error != null)
                {
                    error(BelneLia.Ethylene.Furnace.MessageType.Error, string.Format(CultureInfo.CurrentCulture, Downstream.Properties.Resources.InvalidFeedStreamName, this.MixStreamName), _node);
                }
            }
            else if (EquipmentNodeDataSupport.IsDuplicateName(_node, this.MixStreamName, error))
            {
                messageType = EquipmentNodeBase.CombineErrors(messageType, BelneLia.Ethylene.Furnace.MessageType.Error);
            }
            else if (string.Equals(_node.Name, this.MixStreamName, StringComparison.CurrentCultureIgnoreCase))
            {
                messageType = EquipmentNodeBase.CombineErrors(messageType, BelneLia.Ethylene.Furnace.MessageType.Error);
                if (error != null)
                {
                    error(BelneLia.Ethylene.Furnace.MessageType.Error, string.Format(CultureInfo.CurrentCulture, Downstream.Properties.Resources.InvalidFeedStreamName, this.MixStreamName), _node);
                }
            }

            // A zero unit cost is only a warning.
            if (this.MixStreamCostDatum.CurrentValue == 0.0)
            {
                messageType = EquipmentNodeBase.CombineErrors(messageType, BelneLia.Ethylene.Furnace.MessageType.Warning);
                if (error != null)
                {
                    error(BelneLia.Ethylene.Furnace.MessageType.Warning, Downstream.Properties.Resources.NoFeedCost, _node);
                }
            }

            // Reading MixMassFlow may write the flow or ratio datum for the current key.
            double currentFlow = this.MixMassFlow;

            // Negative flow is an error, while flow significantly below the minimum or above the
            // maximum only warns; only one of the three is reported.
            if (currentFlow < 0.0)
            {
                // Do not allow negative mixing fractions
                messageType = EquipmentNodeBase.CombineErrors(messageType, BelneLia.Ethylene.Furnace.MessageType.Error);
                if (error != null)
                {
                    error(BelneLia.Ethylene.Furnace.MessageType.Error, string.Format(CultureInfo.CurrentCulture, Downstream.Properties.Resources.Mixer1, _node.Name + " " + this.MixStreamName), _node);
                }
            }
            else if (IsSignificantly.LessThan(currentFlow, _minimumFlow.CurrentValue))
            {
                messageType = EquipmentNodeBase.CombineErrors(messageType, BelneLia.Ethylene.Furnace.MessageType.Warning);
                if (error != null)
                {
                    error(BelneLia.Ethylene.Furnace.MessageType.Warning, string.Format(CultureInfo.CurrentCulture, Downstream.Properties.Resources.Mixer5, _node.Name + " " + this.MixStreamName), _node);
                }
            }
            else if (IsSignificantly.GreaterThan(currentFlow, _maximumFlow.CurrentValue))
            {
                messageType = EquipmentNodeBase.CombineErrors(messageType, BelneLia.Ethylene.Furnace.MessageType.Warning);
                if (error != null)
                {
                    error(BelneLia.Ethylene.Furnace.MessageType.Warning, string.Format(CultureInfo.CurrentCulture, Downstream.Properties.Resources.Mixer6, _node.Name + " " + this.MixStreamName), _node);
                }
            }

            // A null composition returns at once and skips the composition and component checks
            // below.
            if (this.MixStreamComposition == null)
            {
                messageType = EquipmentNodeBase.CombineErrors(messageType, BelneLia.Ethylene.Furnace.MessageType.Error);
                return messageType;
            }

            // The composition's own checks add their severity to the result.
            messageType = EquipmentNodeBase.CombineErrors(messageType, this.MixStreamComposition.CheckOk(error, _node, Downstream.Properties.Resources.MixingFeed));

            // When the flowsheet's combined-components check returns true for this composition,
            // the stream gets an error.
            if (_node.FlowsheetModel.CheckStreamUsingCombinedComponents(this.MixStreamComposition))
            {
                messageType = EquipmentNodeBase.CombineErrors(messageType, BelneLia.Ethylene.Furnace.MessageType.Error);
                if (error != null)
                {
                    error(BelneLia.Ethylene.Furnace.MessageType.Error, string.Format(CultureInfo.CurrentCulture, Downstream.Properties.Resources.HighMwInMixStream, _node.Name + " " + this.MixStreamName), _node);
                }
            }
            return messageType;
        }

        /// <summary>
        /// Calculates the mix stream flows, compositions, costs, etc.
        /// </summary>
        /// <param name="error">the called back function for error</param>
        /// <returns>the message type of the calculation</returns>
        internal BelneLia.Ethylene.Furnace.MessageType CalculateDerivedFromMassFlows(EquipmentNodeErrorDelegate error)
        {
            // Bound streams carry no cost, so total cost is zero; otherwise it is unit cost times
            // achieved flow, e.g. 0.5 times 200 gives 100.
            if (_internalStreamNode != null)
            {
                MixStreamTotalCostDatum.CurrentValue = 0.0;
            }
            else
            {
                MixStreamTotalCostDatum.CurrentValue = MixStreamCostDatum.CurrentValue * _calcMassFlowDatum.CurrentValue;
            }

            // An achieved flow that already has a value is kept; only an unknown state is filled
            // from MixMassFlow.
            if (_calcMassFlowDatum.HasCurrentState(DatumState.Unknown))
            {
                _calcMassFlowDatum.CurrentValue = this.MixMassFlow;
            }

            // A zero feed flow rate gives NaN for the achieved ratio instead of dividing by zero;
            // otherwise e.g. 20 over 100 gives 0.2.
            if (_node.CalculatedCurrentFeedFlowRate == 0.0)
            {
                _calcMixRatioDatum.CurrentValue = double.NaN;
            }
            else
            {
                _calcMixRatioDatum.CurrentValue = _calcMassFlowDatum.CurrentValue / _node.CalculatedCurrentFeedFlowRate;
            }

            // Always returns Information, and the error callback is not used in this method.
            return BelneLia.Ethylene.Furnace.MessageType.Information;
        }
    }
}
