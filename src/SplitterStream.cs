/*
 * Holds one outlet of a MultiStreamSplitNode, expressed as a mass flow and as a fraction of the
 * node's total feed. SplitterType decides which of the two is entered and which is derived from
 * it. AddDatums (or InitDatumCollection) must run before nearly every other member, since they use
 * the datum fields and the owning node. A change to the entered datum updates the other through
 * DatumValueChangedCallback, and changes of type or schedulability reset datum behaviours and
 * clear the flowsheet equations. Several members cast the owner to MultiStreamSplitNode, so the
 * owner must be one.
 */
using System;
using System.Xml;
using System.Xml.XPath;

using BelneLia.Ethylene.Furnace;
using System.Globalization;

namespace BelneLia.Ethylene.Downstream
{
    public class SplitterStream
    {
        EquipmentNodeBase _node;
        /// <summary>
        /// FixedFlow means the mass flow is entered and the fraction is derived; FixedFraction
        /// means the reverse.
        /// </summary>
        SplitType _splitterType = SplitType.FixedFlow;
        SplitFlowValueType _schedulableSplitValue = SplitFlowValueType.Fixed;

        /// <summary>
        /// Paired input and output datums: the "achieved" ones are outputs, and the achieved
        /// fraction is derived from the achieved flow.
        /// </summary>
        DoubleScalarDatum _splitMassFlowDatum;
        DoubleScalarDatum _achievedSplitMassFlowDatum;
        DoubleScalarDatum _splitFractionDatum;
        DoubleScalarDatum _achievedSplitFractionDatum;
        /// <summary>
        /// Used as warning limits for both the entered and the achieved flow; both default to 0.
        /// </summary>
        DoubleScalarDatum _minimumFlow;
        DoubleScalarDatum _maximumFlow;
        DatumCollection _datums;

        internal DoubleScalarDatum SplitMassFlowDatum
        {
            get { return _splitMassFlowDatum; }
        }

        internal DoubleScalarDatum SplitFractionDatum
        {
            get { return _splitFractionDatum; }
        }

        internal DoubleScalarDatum AchievedSplitMassFlowDatum
        {
            get { return _achievedSplitMassFlowDatum; }
        }

        internal DoubleScalarDatum MinimumFlow
        {
            get { return _minimumFlow; }
        }

        internal DoubleScalarDatum MaximumFlow
        {
            get { return _maximumFlow; }
        }

        internal EquipmentNodeBase Node
        {
            get { return _node; }
            set { _node = value; }
        }

        /// <summary>
        /// The name comes from the owner's downstream node at the same index that this object holds
        /// in SplitStreams, so the two lists must stay in step and this object must be in
        /// SplitStreams.
        /// </summary>
        public string Name
        {
            get
            {
                if (_node == null)
                {
                    return string.Empty;
                }

                MultiStreamSplitNode node = (MultiStreamSplitNode)_node;
                return _node.Downstream[node.SplitStreams.IndexOf(this)].Name;
            }
        }

        /// <summary>
        /// Value text for the current key followed by the datum's external unit, separated by a
        /// space.
        /// </summary>
        public string MassFlowText
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, "{0} {1}",
                    _splitMassFlowDatum.GetFormattedEditText(_node.FlowsheetModel.CurrentKey), _splitMassFlowDatum.DisplayUnits.ExternalUnit);
            }
        }

        public string CalcMassFlowText
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, "{0} {1}",
                    _achievedSplitMassFlowDatum.GetFormattedEditText(_node.FlowsheetModel.CurrentKey), _achievedSplitMassFlowDatum.DisplayUnits.ExternalUnit);
            }
        }

        /// <summary>
        /// Adopts node as owner, creates a fresh datum set each time it is called, and adds that
        /// set to datums as one nested collection.
        /// </summary>
        internal void AddDatums(EquipmentNodeBase node, DatumCollection datums)
        {
            if (_node != node)
            {
                _node = node;
            }

            InitDatumCollection();
            datums.AddDatum(_datums);
        }

        /// <summary>
        /// The index counts from the first entry whose parameter type is Collection. If that entry
        /// sits at position 3 and index is 1, the insert goes to position 4. Nothing is inserted
        /// when the collection is already present or the shifted index is out of range.
        /// </summary>
        internal void InsertDatums(DatumCollection datums, int index)
        {
            int networkStart = 0;

            while ((datums.DatumList[networkStart].TypeOfDatum & DatumType.ParamMask) != DatumType.Collection)
            {
                networkStart++;
            }

            index += networkStart;

            if (!datums.DatumList.Contains(_datums) && index >= 0 && index <= datums.Count)
            {
                datums.InsertDatum(index, _datums);
            }
        }

        /// <summary>
        /// Gets the datum collection that support this object.
        /// </summary>
        public DatumCollection Datums
        {
            get { return _datums; }
        }

        /// <summary>
        /// Creates the datums that support this object.
        /// </summary>
        protected void InitDatumCollection()
        {
            // Initial behaviours match the default FixedFlow type: the flow is configurable and
            // the fraction intermediate. The order of the AddDatum calls below fixes the order
            // inside the collection.
            _datums = DatumCollection.Create(_node, "streamSplit");

            _splitMassFlowDatum = DoubleScalarDatum.Create(_node.FlowsheetModel.DataModel,
                "streamSplit.splitFlow", DatumBehaviour.Configurable, _node, true, true);
            _splitMassFlowDatum.DatumChangedCallback +=
                new DatumChangedHandler(DatumValueChangedCallback);

            _splitFractionDatum = DoubleScalarDatum.Create(_node.FlowsheetModel.DataModel,
                "streamSplit.splitRatio", DatumBehaviour.Intermediate, _node, false, true);
            _splitFractionDatum.DatumChangedCallback +=
                new DatumChangedHandler(DatumValueChangedCallback);

            _minimumFlow = DoubleScalarDatum.Create(_node.FlowsheetModel.DataModel,
                "streamSplit.splitFlowMinimum", DatumBehaviour.Configurable, _node, true, true);
            _minimumFlow.ValueForDefault = 0;

            _maximumFlow = DoubleScalarDatum.Create(_node.FlowsheetModel.DataModel,
                "streamSplit.splitFlowMaximum", DatumBehaviour.Configurable, _node, true, true);
            _maximumFlow.ValueForDefault = 0;

            _splitMassFlowDatum.MinWarningDatum = _minimumFlow;
            _splitMassFlowDatum.MaxWarningDatum = _maximumFlow;

            _achievedSplitMassFlowDatum = DoubleScalarDatum.Create(_node.FlowsheetModel.DataModel,
                "streamSplit.splitRateAchieved", DatumBehaviour.Output, _node, false, true);
            _achievedSplitMassFlowDatum.MinWarningDatum = _minimumFlow;
            _achievedSplitMassFlowDatum.MaxWarningDatum = _maximumFlow;

            _achievedSplitFractionDatum = DoubleScalarDatum.Create(_node.FlowsheetModel.DataModel,
                "streamSplit.splitRatioAchieved", DatumBehaviour.Output, _node, false, true);

            _datums.AddDatum(_splitMassFlowDatum);
            _datums.AddDatum(_splitFractionDatum);
            _datums.AddDatum(_minimumFlow);
            _datums.AddDatum(_maximumFlow);
            _datums.AddDatum(_achievedSplitMassFlowDatum);
            _datums.AddDatum(_achievedSplitFractionDatum);
        }

        /// <summary>
        /// Achieved fraction is achieved flow divided by the owner's calculated feed flow, so 30
        /// out of 120 gives 0.25; a zero feed gives NaN. It always reports None.
        /// </summary>
        internal MessageType CalculateDerivedFromMassFlows(EquipmentNodeErrorDelegate error)
        {
            if (_node.CalculatedCurrentFeedFlowRate == 0)
            {
                _achievedSplitFractionDatum.CurrentValue = double.NaN;
            }
            else
            {
                _achievedSplitFractionDatum.CurrentValue =
                    _achievedSplitMassFlowDatum.CurrentValue / _node.CalculatedCurrentFeedFlowRate;
            }

            return MessageType.None;
        }

        /// <summary>
        /// Ignores null arguments and BeginUpdate events. Only a change to the entered datum is
        /// acted on, and the other datum is updated at the same key. Because the update lands on
        /// the non-entered datum, its own callback does nothing and the two cannot ping-pong. With
        /// no positive total feed, nothing changes.
        /// </summary>
        public void DatumValueChangedCallback(Datum datum, DatumChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if ((e.EventType & DatumEventType.BeginUpdate) == DatumEventType.BeginUpdate)
            {
                return;
            }

            if (datum == _splitMassFlowDatum && _splitterType == SplitType.FixedFlow)
            {
                MultiStreamSplitNode multiStream = (MultiStreamSplitNode)_node;
                double totalFlow = multiStream.TotalFeedMassFlow;

                if (totalFlow > 0)
                {
                    // The fraction is capped at 1: a flow of 150 against a total feed of 120 gives
                    // 1.0, while the flow datum keeps 150.
                    _splitFractionDatum.SetKeyValue(e.ChangedKey, Math.Min(1.0, _splitMassFlowDatum.GetKeyValue(e.ChangedKey) / totalFlow));
                }
            }
            else if (datum == _splitFractionDatum && _splitterType == SplitType.FixedFraction)
            {
                MultiStreamSplitNode multiStream = (MultiStreamSplitNode)_node;
                double totalFlow = multiStream.TotalFeedMassFlow;

                if (totalFlow > 0)
                {
                    _splitMassFlowDatum.SetKeyValue(e.ChangedKey, _splitFractionDatum.GetKeyValue(e.ChangedKey) * totalFlow);
                }
            }
        }

        public SplitFlowValueType SchedulableSplitValue
        {
            get { return _schedulableSplitValue; }
            set
            {
                if (_schedulableSplitValue != value)
                {
                    _schedulableSplitValue = value;
                    SetDatumTypes();
                }
            }
        }

        /// <summary>
        /// Makes the entered datum Configurable when the value is Fixed and Schedulable otherwise.
        /// It turns the other datum Intermediate and non-editable, and makes the limits schedulable
        /// only for Limited. The flowsheet equations are cleared afterwards, since the roles of the
        /// datums have changed.
        /// </summary>
        void SetDatumTypes()
        {
            if (_splitterType == SplitType.FixedFlow)
            {
                ParameterDatumSupport.SetDatumBehaviourType(_splitMassFlowDatum,
                    (_schedulableSplitValue == SplitFlowValueType.Fixed) ? DatumBehaviour.Configurable : DatumBehaviour.Schedulable);
                ParameterDatumSupport.SetDatumBehaviourType(_splitFractionDatum, DatumBehaviour.Intermediate);

                _splitMassFlowDatum.UserEditable = true;
                _splitFractionDatum.UserEditable = false;
            }
            else
            {
                ParameterDatumSupport.SetDatumBehaviourType(_splitFractionDatum,
                    (_schedulableSplitValue == SplitFlowValueType.Fixed) ? DatumBehaviour.Configurable : DatumBehaviour.Schedulable);
                ParameterDatumSupport.SetDatumBehaviourType(_splitMassFlowDatum, DatumBehaviour.Intermediate);

                _splitFractionDatum.UserEditable = true;
                _splitMassFlowDatum.UserEditable = false;
            }

            if (_schedulableSplitValue == SplitFlowValueType.Limited)
            {
                ParameterDatumSupport.SetDatumBehaviourType(_minimumFlow, DatumBehaviour.Schedulable);
                ParameterDatumSupport.SetDatumBehaviourType(_maximumFlow, DatumBehaviour.Schedulable);
            }
            else
            {
                ParameterDatumSupport.SetDatumBehaviourType(_minimumFlow, DatumBehaviour.Configurable);
                ParameterDatumSupport.SetDatumBehaviourType(_maximumFlow, DatumBehaviour.Configurable);
            }

            _node.FlowsheetModel.ClearEquations();
        }

        /// <summary>
        /// The getter writes datums. In FixedFraction it recomputes the flow as fraction times
        /// total feed and stores it, so 0.25 of 120 becomes 30, and a zero feed stores 0. Otherwise
        /// it stores the capped fraction, leaving it unchanged when the feed is not positive. The
        /// two getters call only each other's setters, so they do not recurse endlessly.
        /// </summary>
        public double SplitMassFlow
        {
            get
            {
                MultiStreamSplitNode multiStream = (MultiStreamSplitNode)_node;
                double totalFlow = multiStream.TotalFeedMassFlow;
                double massFlow = _splitMassFlowDatum.CurrentValue;

                switch (_splitterType)
                {
                    default:
                        if (totalFlow > 0)
                        {
                            SplitFraction = Math.Min(1.0, massFlow / totalFlow);
                        }
                        break;

                    case (SplitType.FixedFraction):
                        massFlow = SplitFraction * totalFlow;
                        break;
                }

                if (massFlow != _splitMassFlowDatum.CurrentValue)
                {
                    _splitMassFlowDatum.CurrentValue = massFlow;
                }

                return massFlow;
            }
            set { _splitMassFlowDatum.CurrentValue = value; }
        }

        /// <summary>
        /// The fraction of the total feed that goes into this stream after the splitter.
        /// </summary>
        public double SplitFraction
        {
            // Mirrors SplitMassFlow. With FixedFlow and a positive feed, the fraction is
            // recomputed from the flow getter, which also stores it. Otherwise the fraction is
            // kept and the flow setter is given fraction times feed when the feed is positive.
            get
            {
                MultiStreamSplitNode multiStream = (MultiStreamSplitNode)_node;
                double totalFlow = multiStream.TotalFeedMassFlow;
                double ratio = _splitFractionDatum.CurrentValue;

                switch (_splitterType)
                {
                    case (SplitType.FixedFlow):
                        if (totalFlow > 0)
                        {
                            ratio = Math.Min(1.0, SplitMassFlow / totalFlow);
                        }
                        break;

                    default:
                        if (totalFlow > 0)
                        {
                            SplitMassFlow = ratio * totalFlow;
                        }
                        break;
                }

                if (ratio != _splitFractionDatum.CurrentValue)
                {
                    _splitFractionDatum.CurrentValue = ratio;
                }

                return ratio;
            }
            set { _splitFractionDatum.CurrentValue = value; }
        }

        public SplitType SplitterType
        {
            get { return _splitterType; }
            set
            {
                if (_splitterType != value)
                {
                    _splitterType = value;
                    SetDatumTypes();
                }
            }
        }

        /// <summary>
        /// Reads SplitMassFlow, so datums may be recalculated first. error is called without a null
        /// check, so callers must pass one whenever the flow can be negative.
        /// </summary>
        internal MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            MessageType result = MessageType.None;

            if (this.SplitMassFlow < 0)
            {
                error(MessageType.Error, string.Format(CultureInfo.CurrentCulture, Properties.Resources.Splitter1, Name), _node);
                result = EquipmentNodeBase.CombineErrors(result, MessageType.Error);
            }

            return result;
        }

        /// <summary>
        /// Enum names are written as attributes before the datums, which is the order ReadXml
        /// expects.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("splitterType", _splitterType.ToString());
            writer.WriteAttributeString("schedulableSplit", _schedulableSplitValue.ToString());
            _datums.WriteXml(writer);
        }

        /// <summary>
        /// Sets the type and schedulability through their setters before reading the datums, so
        /// behaviours are in place first. The setters only reapply behaviours when the value
        /// actually changes.
        /// </summary>
        internal void ReadXml(XPathNavigator reader)
        {
            SplitterType = (SplitType)BelneLia.Common.Library.Support.ParseEnum(typeof(SplitType), reader.GetAttribute("splitterType", ""), SplitType.FixedFlow);
                
            string temp = reader.GetAttribute("schedulableSplit", "");

            // Boolean text is accepted case-insensitively: "true" maps to Schedulable and "false"
            // to Fixed. Any other text is parsed as an enum name, with Fixed passed as the
            // default.
            if (string.Compare(temp, "true", true, CultureInfo.InvariantCulture) == 0)
            {
                SchedulableSplitValue = SplitFlowValueType.Schedulable;
            }
            else if (string.Compare(temp, "false", true, CultureInfo.InvariantCulture) == 0)
            {
                SchedulableSplitValue = SplitFlowValueType.Fixed;
            }
            else
            {
                SchedulableSplitValue = (SplitFlowValueType)BelneLia.Common.Library.Support.ParseEnum(typeof(SplitFlowValueType), temp, SplitFlowValueType.Fixed);
            }

            _datums.ReadXml(reader);
        }
    }
}
