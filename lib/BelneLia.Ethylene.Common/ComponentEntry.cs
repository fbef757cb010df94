using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// The chemical category of a component.
    /// </summary>
    public enum ComponentType
    {
        Inorganic,
        Paraffin,
        IsoParaffin,
        Olefin,
        Diolefin,
        Acetylene,
        Naphthene,
        Aromatic
    }

    /// <summary>
    /// A component of the full characterisation, or a lump of such components.
    /// </summary>
    public class ComponentEntry
    {
        private static readonly Dictionary<string, double> AtomicWeights = new Dictionary<string, double>
        {
            { "H", 1.008 }, { "C", 12.011 }, { "N", 14.007 }, { "O", 15.999 }, { "S", 32.06 }
        };

        private string _formula = "";
        private double _molecularWeight;
        private double _carbonContent;
        private double _hydrogenContent;
        private readonly List<ComponentEntry> _childComponents = new List<ComponentEntry>();

        public ComponentEntry()
        {
        }

        internal ComponentEntry(int compositionIndex, string component, string formula, ComponentType componentType, string description)
        {
            CompositionIndex = compositionIndex;
            Component = component;
            Formula = formula;
            ComponentType = componentType;
            Description = description;
        }

        /// <summary>
        /// The name, also used as the component's XML attribute name and equation variable name.
        /// </summary>
        public string Component { get; set; }

        public string ShortName
        {
            get { return Component; }
        }

        public string Description { get; set; }

        /// <summary>
        /// The molecular formula; setting it works out the molecular weight and the carbon and
        /// hydrogen atoms per molecule.
        /// </summary>
        public string Formula
        {
            get { return _formula; }
            set
            {
                _formula = value ?? "";
                _molecularWeight = _carbonContent = _hydrogenContent = 0;
                foreach (Match match in Regex.Matches(_formula, "([A-Z][a-z]?)([0-9]*)"))
                {
                    int count = match.Groups[2].Length > 0 ? int.Parse(match.Groups[2].Value) : 1;
                    string element = match.Groups[1].Value;
                    _molecularWeight += count * AtomicWeights[element];
                    if (element == "C") { _carbonContent += count; }
                    if (element == "H") { _hydrogenContent += count; }
                }
            }
        }

        /// <summary>
        /// One-based position in the full characterisation; for a lump, 0.
        /// </summary>
        public int CompositionIndex { get; internal set; }

        public ComponentType ComponentType { get; internal set; }

        /// <summary>
        /// True when the component belongs to a lump of the lumping list.
        /// </summary>
        public bool AllowLumping { get; internal set; }

        public bool IsALump { get; set; }

        public bool IsDirty { get; set; }

        /// <summary>
        /// The fraction of this component; within a lump, its share of the lump's mass.
        /// </summary>
        public double ComponentFraction { get; set; }

        public IList<ComponentEntry> ChildComponents
        {
            get { return _childComponents; }
        }

        /// <summary>
        /// In kg/kmol; for a lump, the molar mean of its children weighted by their fractions.
        /// </summary>
        public double MolecularWeight
        {
            get
            {
                if (!IsALump)
                {
                    return _molecularWeight;
                }
                double mass = 0;
                double moles = 0;
                foreach (ComponentEntry child in _childComponents)
                {
                    mass += child.ComponentFraction;
                    moles += child.ComponentFraction / child.MolecularWeight;
                }
                return moles > 0 ? mass / moles : 0;
            }
        }

        /// <summary>
        /// Carbon atoms per molecule; for a lump, the largest of its children.
        /// </summary>
        public double CarbonContent
        {
            get
            {
                double carbon = _carbonContent;
                foreach (ComponentEntry child in _childComponents)
                {
                    carbon = Math.Max(carbon, child.CarbonContent);
                }
                return carbon;
            }
        }

        /// <summary>
        /// Hydrogen atoms per molecule.
        /// </summary>
        public double HydrogenContent
        {
            get { return _hydrogenContent; }
        }

        /// <summary>
        /// A component is valid when it is named; a lump also needs at least one child.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Component) && (!IsALump || _childComponents.Count > 0);
        }

        internal ComponentEntry Clone(double componentFraction)
        {
            ComponentEntry copy = new ComponentEntry(CompositionIndex, Component, Formula, ComponentType, Description);
            copy.AllowLumping = AllowLumping;
            copy.ComponentFraction = componentFraction;
            return copy;
        }
    }
}
