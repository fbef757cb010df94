using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// The limits of a constraint node: a minimum and a maximum (NaN for none) on either the total
    /// mass flow or a weighted sum of the component mass flows, and the penalty for breaching
    /// them. The limits and the penalty are datums of the node, so they can be set per key; a
    /// limit whose behaviour is Schedulable is an input of the optimiser.
    /// </summary>
    public class Constraint
    {
        private readonly string _modelGroup;
        private ConstraintNode _node;
        private ConstraintType _constraintType = ConstraintType.TotalMassFlow;
        private readonly CompositionScaling _weights = new CompositionScaling();
        private DoubleScalarDatum _minimumDatum;
        private DoubleScalarDatum _maximumDatum;
        private DoubleScalarDatum _penaltyDatum;

        public Constraint()
            : this("constraint")
        {
        }

        /// <summary>
        /// A constraint whose datums come from the data model group modelGroup.
        /// </summary>
        internal Constraint(string modelGroup)
        {
            _modelGroup = modelGroup;
        }

        public ConstraintNode Node
        {
            get { return _node; }
            set { _node = value; }
        }

        public ConstraintType ConstraintType
        {
            get { return _constraintType; }
            set { _constraintType = value; }
        }

        /// <summary>
        /// Weight of each component's mass flow in the weighted sum, one per component.
        /// </summary>
        public CompositionDataCollection Weights
        {
            get { return _weights; }
        }

        public DoubleScalarDatum MinimumDatum
        {
            get { return _minimumDatum; }
        }

        public DoubleScalarDatum MaximumDatum
        {
            get { return _maximumDatum; }
        }

        public DoubleScalarDatum PenaltyDatum
        {
            get { return _penaltyDatum; }
        }

        public double MinimumValue
        {
            get { return _minimumDatum.CurrentValue; }
            set { _minimumDatum.CurrentValue = value; }
        }

        public double MaximumValue
        {
            get { return _maximumDatum.CurrentValue; }
            set { _maximumDatum.CurrentValue = value; }
        }

        public double Penalty
        {
            get { return _penaltyDatum.CurrentValue; }
        }

        public DatumBehaviour MinValueBehaviour
        {
            get { return _minimumDatum.Behaviour & DatumBehaviour.BehaviourMask; }
            set { ParameterDatumSupport.SetDatumBehaviourType(_minimumDatum, value); }
        }

        public DatumBehaviour MaxValueBehaviour
        {
            get { return _maximumDatum.Behaviour & DatumBehaviour.BehaviourMask; }
            set { ParameterDatumSupport.SetDatumBehaviourType(_maximumDatum, value); }
        }

        /// <summary>
        /// Creates the minimum, maximum and penalty datums for node and adds them to datums.
        /// </summary>
        public void AddDatums(EquipmentNodeBase node, DatumCollection datums)
        {
            BelneLia.Common.Library.DataModel dataModel = node.FlowsheetModel.DataModel;
            datums.AddDatum(_minimumDatum = DoubleScalarDatum.Create(dataModel, _modelGroup + ".minimum", DatumBehaviour.Configurable, node, true, true));
            datums.AddDatum(_maximumDatum = DoubleScalarDatum.Create(dataModel, _modelGroup + ".maximum", DatumBehaviour.Configurable, node, true, true));
            datums.AddDatum(_penaltyDatum = DoubleScalarDatum.Create(dataModel, _modelGroup + ".penalty", DatumBehaviour.Configurable, node, true, true));
        }

        /// <summary>
        /// Writes a "constraint" element with the type, the limit behaviours and the weights. The
        /// limit and penalty values are written with the node's datums.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("constraint");
            writer.WriteAttributeString("constraintType", _constraintType.ToString());
            WriteBehaviours(writer);
            _weights.WriteXml(writer);
            writer.WriteEndElement();
        }

        public void ReadXml(XPathNavigator reader)
        {
            XPathNavigator constraint = reader.SelectSingleNode("constraint");
            if (constraint != null)
            {
                _constraintType = (ConstraintType)BelneLia.Common.Library.Support.ParseEnum(typeof(ConstraintType),
                    constraint.GetAttribute("constraintType", ""), ConstraintType.TotalMassFlow);
                ReadBehaviours(constraint);
                _weights.ReadXml(constraint);
            }
        }

        internal void WriteBehaviours(XmlWriter writer)
        {
            writer.WriteAttributeString("minimumBehaviour", MinValueBehaviour.ToString());
            writer.WriteAttributeString("maximumBehaviour", MaxValueBehaviour.ToString());
        }

        internal void ReadBehaviours(XPathNavigator reader)
        {
            MinValueBehaviour = (DatumBehaviour)BelneLia.Common.Library.Support.ParseEnum(typeof(DatumBehaviour),
                reader.GetAttribute("minimumBehaviour", ""), DatumBehaviour.Configurable);
            MaxValueBehaviour = (DatumBehaviour)BelneLia.Common.Library.Support.ParseEnum(typeof(DatumBehaviour),
                reader.GetAttribute("maximumBehaviour", ""), DatumBehaviour.Configurable);
        }
    }

    /// <summary>
    /// One term of a multiple constraint: the mass flow of a component (or the total mass flow)
    /// at a node of the flowsheet, times a weight.
    /// </summary>
    public class MultipleConstraintItem
    {
        private EquipmentNodeBase _equipmentNode;
        private string _equipmentName;
        private string _component;
        private double _weight = 1.0;

        /// <summary>
        /// The node whose flow is used. Null after loading until the flowsheet has been read and
        /// the node found by EquipmentName.
        /// </summary>
        public EquipmentNodeBase EquipmentNode
        {
            get { return _equipmentNode; }
            set { _equipmentNode = value; }
        }

        /// <summary>
        /// The name of the node, or the name read from file while the node is not yet found.
        /// </summary>
        public string EquipmentName
        {
            get { return _equipmentNode != null ? _equipmentNode.Name : _equipmentName; }
        }

        /// <summary>
        /// The component name; EquipmentNodeDataSupport.TotalMassFlowComponentEntry's name stands
        /// for the total mass flow.
        /// </summary>
        public string Component
        {
            get { return _component; }
            set { _component = value; }
        }

        public double Weight
        {
            get { return _weight; }
            set { _weight = value; }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0} {1} x {2}", EquipmentName, _component, _weight);
        }

        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("item");
            writer.WriteAttributeString("equipment", EquipmentName ?? "");
            if (_component != null)
            {
                writer.WriteAttributeString("component", _component);
            }
            writer.WriteAttributeString("weight", XmlConvert.ToString(_weight));
            writer.WriteEndElement();
        }

        internal void ReadXml(XPathNavigator reader)
        {
            _equipmentNode = null;
            _equipmentName = reader.GetAttribute("equipment", "");
            string component = reader.GetAttribute("component", "");
            _component = component.Length == 0 ? null : component;
            _weight = ParameterHelper.XmlAttributeValue(reader, "weight", 1.0);
        }
    }

    /// <summary>
    /// The terms of a multiple constraint node, whose weighted sum is held between a minimum and
    /// a maximum as for <see cref="Constraint"/>.
    /// </summary>
    public class MultipleConstraintCollection : List<MultipleConstraintItem>
    {
        private readonly Constraint _limits = new Constraint("multiConstraint");
        private MultiConstraintNode _node;

        public MultiConstraintNode Node
        {
            get { return _node; }
            set { _node = value; }
        }

        public DoubleScalarDatum MinimumDatum { get { return _limits.MinimumDatum; } }
        public DoubleScalarDatum MaximumDatum { get { return _limits.MaximumDatum; } }
        public DoubleScalarDatum PenaltyDatum { get { return _limits.PenaltyDatum; } }
        public double Penalty { get { return _limits.Penalty; } }

        public double MinimumValue
        {
            get { return _limits.MinimumValue; }
            set { _limits.MinimumValue = value; }
        }

        public double MaximumValue
        {
            get { return _limits.MaximumValue; }
            set { _limits.MaximumValue = value; }
        }

        public DatumBehaviour MinValueBehaviour
        {
            get { return _limits.MinValueBehaviour; }
            set { _limits.MinValueBehaviour = value; }
        }

        public DatumBehaviour MaxValueBehaviour
        {
            get { return _limits.MaxValueBehaviour; }
            set { _limits.MaxValueBehaviour = value; }
        }

        public void AddDatums(EquipmentNodeBase node, DatumCollection datums)
        {
            _limits.AddDatums(node, datums);
        }

        /// <summary>
        /// Writes a "multiConstraint" element with the limit behaviours and one "item" element per
        /// term.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("multiConstraint");
            _limits.WriteBehaviours(writer);
            foreach (MultipleConstraintItem item in this)
            {
                item.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Replaces the terms with those read; their nodes are found once the whole flowsheet has
        /// been read (MultiConstraintNode.ReadXmlComplete).
        /// </summary>
        public void ReadXml(XPathNavigator reader)
        {
            XPathNavigator constraint = reader.SelectSingleNode("multiConstraint");
            if (constraint != null)
            {
                _limits.ReadBehaviours(constraint);
                Clear();
                XPathNodeIterator items = constraint.Select("item");
                while (items.MoveNext())
                {
                    MultipleConstraintItem item = new MultipleConstraintItem();
                    item.ReadXml(items.Current);
                    Add(item);
                }
            }
        }
    }
}
