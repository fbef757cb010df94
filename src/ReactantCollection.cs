using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// One component of a reaction and its stoichiometric coefficient. The component is found by
    /// name in the flowsheet's component list.
    /// </summary>
    public class Reactant
    {
        private string _name;
        private double _stoichiometry = 1.0;

        /// <summary>
        /// The component name, or null for an empty slot.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public double Stoichiometry
        {
            get { return _stoichiometry; }
            set { _stoichiometry = value; }
        }

        /// <summary>
        /// The position of the component in CompositionDataCollection.Components, or -1 when the
        /// name matches no component.
        /// </summary>
        public int Index
        {
            get
            {
                for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                {
                    if (CompositionDataCollection.Components[i].Component == _name)
                    {
                        return i;
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// The component, or null when the name matches no component.
        /// </summary>
        public ComponentEntry Component
        {
            get
            {
                int index = Index;
                return index < 0 ? null : CompositionDataCollection.Components[index];
            }
        }
    }

    /// <summary>
    /// A reaction: entry 0 is the key reactant, entry 1 the optional additional reactant (an empty
    /// Reactant when there is none) and entries from 2 on are the products. The key reactant's
    /// conversion is a datum of the reactor node, so it can be set per key and scheduled.
    /// </summary>
    public class ReactantCollection : List<Reactant>
    {
        private static readonly Regex _formulaElements = new Regex(@"([A-Z][a-z]?)(\d*)");

        private EquipmentNodeBase _node;
        private DoubleScalarDatum _conversionDatum;
        private string _conversionPrompt;

        /// <summary>
        /// The reactor node that holds the reaction.
        /// </summary>
        public EquipmentNodeBase Node
        {
            set { _node = value; }
        }

        public DoubleScalarDatum ConversionDatum
        {
            get { return _conversionDatum; }
        }

        /// <summary>
        /// Fraction of the key reactant that reacts, for the current key.
        /// </summary>
        public double Conversion
        {
            get { return _conversionDatum.CurrentValue; }
            set { _conversionDatum.CurrentValue = value; }
        }

        /// <summary>
        /// Whether the conversion is a schedulable input rather than a configured value.
        /// </summary>
        public bool SchedulableConversion
        {
            get { return (_conversionDatum.Behaviour & DatumBehaviour.BehaviourMask) == DatumBehaviour.Schedulable; }
            set { ParameterDatumSupport.SetDatumBehaviourType(_conversionDatum, value ? DatumBehaviour.Schedulable : DatumBehaviour.Configurable); }
        }

        /// <summary>
        /// Creates the conversion datum for node on first use and adds it to datums.
        /// </summary>
        public void AddDatums(EquipmentNodeBase node, DatumCollection datums)
        {
            datums.AddDatum(CreateDatum(node));
        }

        /// <summary>
        /// Puts the conversion datum back among the reaction datums of a multiple reactor, which
        /// follow all its other datums in the order of its reactions; index is this reaction's
        /// position in the reactor's list.
        /// </summary>
        public void InsertDatums(DatumCollection datums, int index)
        {
            int following = ((MultiReactorNode)_node).Reactions.Count - 1 - index;
            datums.InsertDatum(datums.Count - following, CreateDatum(_node));
        }

        private DoubleScalarDatum CreateDatum(EquipmentNodeBase node)
        {
            if (_conversionDatum == null)
            {
                _conversionDatum = DoubleScalarDatum.Create(node.FlowsheetModel.DataModel, "reaction.conversion", DatumBehaviour.Configurable, node, true, true);
                _conversionPrompt = _conversionDatum.Name;
            }
            return _conversionDatum;
        }

        public Reactant FindReactant(string name)
        {
            return Find(reactant => reactant.Name == name);
        }

        /// <summary>
        /// The reaction written out, for example "C2H2 + H2 => C2H4"; a coefficient other than 1
        /// goes before its component.
        /// </summary>
        public string Equation
        {
            get
            {
                Func<IEnumerable<Reactant>, string> side = reactants => string.Join(" + ", reactants
                    .Where(reactant => reactant.Component != null)
                    .Select(reactant => reactant.Stoichiometry == 1.0 ? reactant.Name
                        : reactant.Stoichiometry.ToString(CultureInfo.CurrentCulture) + " " + reactant.Name));
                return side(this.Take(2)) + " => " + side(this.Skip(2));
            }
        }

        public override string ToString()
        {
            return Equation;
        }

        /// <summary>
        /// Names the conversion datum after the reaction, so that the conversions of several
        /// reactions can be told apart.
        /// </summary>
        public void GenerateConversionDescription()
        {
            _conversionDatum.Name = _conversionDatum.Description = string.Format(CultureInfo.CurrentCulture, "{0} {1}", _conversionPrompt, Equation);
        }

        #region Elemental balance
        public double ReactantHydrogen { get { return CountAtoms("H", true); } }
        public double ReactantCarbon { get { return CountAtoms("C", true); } }
        public double ReactantOxygen { get { return CountAtoms("O", true); } }
        public double ProductHydrogen { get { return CountAtoms("H", false); } }
        public double ProductCarbon { get { return CountAtoms("C", false); } }
        public double ProductOxygen { get { return CountAtoms("O", false); } }

        /// <summary>
        /// Atoms of element on one side of the reaction, from the component formulas: 2 C2H4 has
        /// 4 carbon atoms.
        /// </summary>
        private double CountAtoms(string element, bool reactants)
        {
            double atoms = 0.0;
            for (int i = reactants ? 0 : 2; i < (reactants ? Math.Min(2, Count) : Count); i++)
            {
                ComponentEntry component = this[i].Component;
                if (component == null || string.IsNullOrEmpty(component.Formula))
                {
                    continue;
                }
                foreach (Match match in _formulaElements.Matches(component.Formula))
                {
                    if (match.Groups[1].Value == element)
                    {
                        atoms += this[i].Stoichiometry * (match.Groups[2].Length == 0 ? 1 : int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
                    }
                }
            }
            return atoms;
        }
        #endregion

        #region Xml
        /// <summary>
        /// Writes the reaction into the current element: the schedulable flag, the conversion
        /// datum and one "reactant" element per entry.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("schedulableConversion", XmlConvert.ToString(SchedulableConversion));
            _conversionDatum.WriteXml(writer);
            foreach (Reactant reactant in this)
            {
                writer.WriteStartElement("reactant");
                if (reactant.Name != null)
                {
                    writer.WriteAttributeString("name", reactant.Name);
                }
                writer.WriteAttributeString("stoichiometry", XmlConvert.ToString(reactant.Stoichiometry));
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Replaces the reaction with the one written by WriteXml.
        /// </summary>
        public void ReadXml(XPathNavigator reader)
        {
            SchedulableConversion = ParameterHelper.XmlBoolAttributeValue(reader, "schedulableConversion", false);
            _conversionDatum.ReadXml(reader);
            Clear();
            XPathNodeIterator reactants = reader.Select("reactant");
            while (reactants.MoveNext())
            {
                Reactant reactant = new Reactant();
                string name = reactants.Current.GetAttribute("name", "");
                reactant.Name = name.Length == 0 ? null : name;
                reactant.Stoichiometry = ParameterHelper.XmlAttributeValue(reactants.Current, "stoichiometry", 1.0);
                Add(reactant);
            }
            GenerateConversionDescription();
        }
        #endregion
    }

    /// <summary>
    /// The reactions of a multiple reactor, applied in order.
    /// </summary>
    public class ReactionCollection : List<ReactantCollection>
    {
    }
}
