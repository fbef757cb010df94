/*
 * Builds two fixed component lists once, when the class is first used, from the text tables above:
 * SpyroList parses one entry per line of SpyroComponents, and LumpingList then looks names up in
 * SpyroList to form lumps. Both lists are shared, static and read-only in length, but the entries
 * inside them stay mutable. Single-component lumps are the very SpyroList entry objects, while
 * lump children are clones, so edits reach SpyroList only through the former. Lookups are linear
 * scans by exact, case-sensitive name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelneLia.Ethylene.Common
{
    /// <summary>
    /// An ordered list of components: the full (SPYRO) characterisation of the furnace feeds and
    /// effluents, or the lumps that group it.
    /// </summary>
    public class ComponentList
    {
        /// <summary>
        /// Name, formula, category and description of each component of the full characterisation,
        /// in composition order (CompositionIndex 1 first).
        /// </summary>
        private static readonly string[] SpyroComponents =
        {
            "H2 H2 Inorganic Hydrogen",
            "CH4 CH4 Paraffin Methane",
            "C2H2 C2H2 Acetylene Acetylene",
            "C2H4 C2H4 Olefin Ethylene",
            "C2H6 C2H6 Paraffin Ethane",
            "MA C3H4 Acetylene Methylacetylene",
            "PD C3H4 Diolefin Propadiene",
            "C3H6 C3H6 Olefin Propylene",
            "C3H8 C3H8 Paraffin Propane",
            "DIACETYLENE C4H2 Acetylene Diacetylene",
            "VA C4H4 Acetylene Vinylacetylene",
            "EA C4H6 Acetylene Ethylacetylene",
            "DMA C4H6 Acetylene Dimethylacetylene",
            "BD13 C4H6 Diolefin 1,3-Butadiene",
            "BD12 C4H6 Diolefin 1,2-Butadiene",
            "BUTENE1 C4H8 Olefin 1-Butene",
            "IBUTENE C4H8 Olefin Isobutene",
            "TBUTENE2 C4H8 Olefin trans-2-Butene",
            "CBUTENE2 C4H8 Olefin cis-2-Butene",
            "IC4H10 C4H10 IsoParaffin Isobutane",
            "NC4H10 C4H10 Paraffin n-Butane",
            "CPD C5H6 Diolefin Cyclopentadiene",
            "ISOPRENE C5H8 Diolefin Isoprene",
            "PIPERYLENE C5H8 Diolefin 1,3-Pentadiene",
            "CPENE C5H8 Olefin Cyclopentene",
            "PENTENE1 C5H10 Olefin 1-Pentene",
            "PENTENE2 C5H10 Olefin 2-Pentene",
            "MBUTENE1 C5H10 Olefin 2-Methyl-1-butene",
            "MBUTENE2 C5H10 Olefin 2-Methyl-2-butene",
            "MBUTENE3 C5H10 Olefin 3-Methyl-1-butene",
            "CPANE C5H10 Naphthene Cyclopentane",
            "IC5H12 C5H12 IsoParaffin Isopentane",
            "NC5H12 C5H12 Paraffin n-Pentane",
            "BENZENE C6H6 Aromatic Benzene",
            "MCPD C6H8 Diolefin Methylcyclopentadiene",
            "CHD C6H8 Diolefin Cyclohexadiene",
            "HEXADIENE C6H10 Diolefin Hexadienes",
            "CHEXENE C6H10 Olefin Cyclohexene",
            "MCPENE C6H10 Olefin Methylcyclopentenes",
            "HEXENE1 C6H12 Olefin 1-Hexene",
            "HEXENES C6H12 Olefin Other hexenes",
            "MPENTENES C6H12 Olefin Methylpentenes",
            "MCPANE C6H12 Naphthene Methylcyclopentane",
            "CHEXANE C6H12 Naphthene Cyclohexane",
            "NC6H14 C6H14 Paraffin n-Hexane",
            "MPENTANE2 C6H14 IsoParaffin 2-Methylpentane",
            "MPENTANE3 C6H14 IsoParaffin 3-Methylpentane",
            "DMBUTANE22 C6H14 IsoParaffin 2,2-Dimethylbutane",
            "DMBUTANE23 C6H14 IsoParaffin 2,3-Dimethylbutane",
            "TOLUENE C7H8 Aromatic Toluene",
            "HEPTADIENE C7H12 Diolefin Heptadienes",
            "MCHEXENE C7H12 Olefin Methylcyclohexenes",
            "HEPTENE1 C7H14 Olefin 1-Heptene",
            "HEPTENES C7H14 Olefin Other heptenes",
            "MCHEXANE C7H14 Naphthene Methylcyclohexane",
            "DMCPANE C7H14 Naphthene Dimethylcyclopentanes",
            "ECPANE C7H14 Naphthene Ethylcyclopentane",
            "NC7H16 C7H16 Paraffin n-Heptane",
            "MHEXANE2 C7H16 IsoParaffin 2-Methylhexane",
            "MHEXANE3 C7H16 IsoParaffin 3-Methylhexane",
            "DMPENTANES C7H16 IsoParaffin Dimethylpentanes",
            "STYRENE C8H8 Aromatic Styrene",
            "EB C8H10 Aromatic Ethylbenzene",
            "PXYLENE C8H10 Aromatic p-Xylene",
            "MXYLENE C8H10 Aromatic m-Xylene",
            "OXYLENE C8H10 Aromatic o-Xylene",
            "OCTENE1 C8H16 Olefin 1-Octene",
            "OCTENES C8H16 Olefin Other octenes",
            "DMCHEXANE C8H16 Naphthene Dimethylcyclohexanes",
            "ECHEXANE C8H16 Naphthene Ethylcyclohexane",
            "NC8H18 C8H18 Paraffin n-Octane",
            "MHEPTANES C8H18 IsoParaffin Methylheptanes",
            "DMHEXANES C8H18 IsoParaffin Dimethylhexanes",
            "TMPENTANE C8H18 IsoParaffin 2,2,4-Trimethylpentane",
            "INDENE C9H8 Aromatic Indene",
            "INDANE C9H10 Aromatic Indane",
            "MSTYRENE C9H10 Aromatic alpha-Methylstyrene",
            "VTOLUENE C9H10 Aromatic Vinyltoluenes",
            "PBENZENE C9H12 Aromatic n-Propylbenzene",
            "CUMENE C9H12 Aromatic Cumene",
            "ETOLUENE C9H12 Aromatic Ethyltoluenes",
            "TMBENZENE C9H12 Aromatic Trimethylbenzenes",
            "NONENES C9H18 Olefin Nonenes",
            "C9NAPHTHENES C9H18 Naphthene C9 naphthenes",
            "NC9H20 C9H20 Paraffin n-Nonane",
            "IC9H20 C9H20 IsoParaffin C9 isoparaffins",
            "NAPHTHALENE C10H8 Aromatic Naphthalene",
            "MINDENE C10H10 Aromatic Methylindenes",
            "DCPD C10H12 Diolefin Dicyclopentadiene",
            "TETRALIN C10H12 Aromatic Tetralin",
            "BBENZENE C10H14 Aromatic Butylbenzenes",
            "DEBENZENE C10H14 Aromatic Diethylbenzenes",
            "DECALIN C10H18 Naphthene Decalin",
            "DECENES C10H20 Olefin Decenes",
            "NC10H22 C10H22 Paraffin n-Decane",
            "IC10H22 C10H22 IsoParaffin C10 isoparaffins",
            "MNAPHTHALENE1 C11H10 Aromatic 1-Methylnaphthalene",
            "MNAPHTHALENE2 C11H10 Aromatic 2-Methylnaphthalene",
            "C11NAPHTHENES C11H22 Naphthene C11 naphthenes",
            "NC11H24 C11H24 Paraffin n-Undecane",
            "IC11H24 C11H24 IsoParaffin C11 isoparaffins",
            "ACENAPHTHYLENE C12H8 Aromatic Acenaphthylene",
            "BIPHENYL C12H10 Aromatic Biphenyl",
            "ACENAPHTHENE C12H10 Aromatic Acenaphthene",
            "DMNAPHTHALENE C12H12 Aromatic Dimethylnaphthalenes",
            "C12NAPHTHENES C12H24 Naphthene C12 naphthenes",
            "NC12H26 C12H26 Paraffin n-Dodecane",
            "IC12H26 C12H26 IsoParaffin C12 isoparaffins",
            "FLUORENE C13H10 Aromatic Fluorene",
            "TMNAPHTHALENE C13H14 Aromatic Trimethylnaphthalenes",
            "NC13H28 C13H28 Paraffin n-Tridecane",
            "IC13H28 C13H28 IsoParaffin C13 isoparaffins",
            "ANTHRACENE C14H10 Aromatic Anthracene",
            "PHENANTHRENE C14H10 Aromatic Phenanthrene",
            "NC14H30 C14H30 Paraffin n-Tetradecane",
            "IC14H30 C14H30 IsoParaffin C14 isoparaffins",
            "MPHENANTHRENE C15H12 Aromatic Methylphenanthrenes",
            "NC15H32 C15H32 Paraffin n-Pentadecane",
            "PYRENE C16H10 Aromatic Pyrene",
            "FLUORANTHENE C16H10 Aromatic Fluoranthene",
            "NC16H34 C16H34 Paraffin n-Hexadecane",
            "CHRYSENE C18H12 Aromatic Chrysene",
            "NC18H38 C18H38 Paraffin n-Octadecane (C17-C19)",
            "NC20H42 C20H42 Paraffin Eicosane and heavier (C20+)",
            "CO CO Inorganic Carbon monoxide",
            "CO2 CO2 Inorganic Carbon dioxide",
            "H2S H2S Inorganic Hydrogen sulphide",
            "H2O H2O Inorganic Water"
        };

        /// <summary>
        /// The lumps: "name|description|members", or one component that stands alone. Within a
        /// lump the members share its mass equally.
        /// </summary>
        private static readonly string[] Lumps =
        {
            "H2", "CO", "CO2", "H2S", "CH4", "C2H2", "C2H4", "C2H6",
            "MAPD|Methylacetylene and propadiene|MA PD",
            "C3H6", "C3H8",
            "C4ACETYLENES|C4 acetylenes|DIACETYLENE VA EA DMA",
            "BUTADIENES|Butadienes|BD13 BD12",
            "BUTENES|Butenes|BUTENE1 IBUTENE TBUTENE2 CBUTENE2",
            "BUTANES|Butanes|IC4H10 NC4H10",
            "C5DIOLEFINS|C5 diolefins|CPD ISOPRENE PIPERYLENE",
            "C5OLEFINS|C5 olefins|CPENE PENTENE1 PENTENE2 MBUTENE1 MBUTENE2 MBUTENE3",
            "C5PARAFFINS|C5 paraffins and naphthenes|CPANE IC5H12 NC5H12",
            "BENZENE", "TOLUENE",
            "C8AROMATICS|Ethylbenzene and xylenes|EB PXYLENE MXYLENE OXYLENE",
            "STYRENE",
            "C6C8NA|C6-C8 non-aromatics|MCPD CHD HEXADIENE CHEXENE MCPENE HEXENE1 HEXENES MPENTENES MCPANE CHEXANE NC6H14 MPENTANE2 MPENTANE3 DMBUTANE22 DMBUTANE23 HEPTADIENE MCHEXENE HEPTENE1 HEPTENES MCHEXANE DMCPANE ECPANE NC7H16 MHEXANE2 MHEXANE3 DMPENTANES OCTENE1 OCTENES DMCHEXANE ECHEXANE NC8H18 MHEPTANES DMHEXANES TMPENTANE",
            "C9C10|C9-C10 cut|INDENE INDANE MSTYRENE VTOLUENE PBENZENE CUMENE ETOLUENE TMBENZENE NONENES C9NAPHTHENES NC9H20 IC9H20 NAPHTHALENE MINDENE DCPD TETRALIN BBENZENE DEBENZENE DECALIN DECENES NC10H22 IC10H22",
            "PFO|Pyrolysis fuel oil (C11+)|MNAPHTHALENE1 MNAPHTHALENE2 C11NAPHTHENES NC11H24 IC11H24 ACENAPHTHYLENE BIPHENYL ACENAPHTHENE DMNAPHTHALENE C12NAPHTHENES NC12H26 IC12H26 FLUORENE TMNAPHTHALENE NC13H28 IC13H28 ANTHRACENE PHENANTHRENE NC14H30 IC14H30 MPHENANTHRENE NC15H32 PYRENE FLUORANTHENE NC16H34 CHRYSENE NC18H38 NC20H42",
            "H2O"
        };

        /// <summary>
        /// C# runs static initialisers in text order, so this must stay above _lumpingList:
        /// CreateLumpingList reads _spyroList and would meet null if the two lines were swapped.
        /// </summary>
        private static readonly ComponentList _spyroList = CreateSpyroList();
        private static readonly ComponentList _lumpingList = CreateLumpingList();

        /// <summary>
        /// The wrapper forbids adding or removing entries, but each ComponentEntry can still be
        /// changed by any caller.
        /// </summary>
        private readonly ReadOnlyCollection<ComponentEntry> _components;

        /// <summary>
        /// Private, so the two static lists built by the Create methods are the only instances.
        /// </summary>
        private ComponentList(IList<ComponentEntry> components)
        {
            _components = new ReadOnlyCollection<ComponentEntry>(components);
        }

        /// <summary>
        /// The full characterisation, one entry per component.
        /// </summary>
        public static ComponentList SpyroList
        {
            get { return _spyroList; }
        }

        /// <summary>
        /// The lumps, each a group of SpyroList components or a single one.
        /// </summary>
        public static ComponentList LumpingList
        {
            get { return _lumpingList; }
        }

        /// <summary>
        /// Callers get the read-only wrapper, so Add or Remove on it throws NotSupportedException.
        /// </summary>
        public IList<ComponentEntry> Components
        {
            get { return _components; }
        }

        /// <summary>
        /// Worked out again on every read by calling IsValid on each entry; an unnamed entry, or a
        /// lump with no children, is not counted.
        /// </summary>
        public int ValidComponentsCount
        {
            get
            {
                int count = 0;
                foreach (ComponentEntry entry in _components)
                {
                    if (entry.IsValid()) { count++; }
                }
                return count;
            }
        }

        /// <summary>
        /// The SpyroList component at a one-based composition index.
        /// </summary>
        public static ComponentEntry GetSpyroComponent(int compositionIndex)
        {
            // Always reads SpyroList, whatever instance is at hand, and turns the one-based index
            // into a zero-based one: index 4 gives C2H4 (H2, CH4, C2H2, C2H4). Index 0 or one past
            // the count throws ArgumentOutOfRangeException.
            return _spyroList._components[compositionIndex - 1];
        }

        /// <summary>
        /// The entry of this list with the given name, or null.
        /// </summary>
        public ComponentEntry GetComponentByName(string name)
        {
            // Returns the first entry whose name matches exactly with ordinal, case-sensitive
            // comparison; "c2h4" finds nothing.
            foreach (ComponentEntry entry in _components)
            {
                if (entry.Component == name) { return entry; }
            }
            return null;
        }

        /// <summary>
        /// The lump of this list that holds the named component, or null.
        /// </summary>
        public ComponentEntry GetParentLumpByComponentName(string name)
        {
            foreach (ComponentEntry lump in _components)
            {
                // Entries that stand alone have no children worth searching, so a component that
                // is its own lump, such as C2H4, gives null rather than itself.
                if (!lump.IsALump) { continue; }
                foreach (ComponentEntry child in lump.ChildComponents)
                {
                    // "MA" returns the MAPD lump; the result is the lump from this list, not the
                    // child clone.
                    if (child.Component == name) { return lump; }
                }
            }
            return null;
        }

        /// <summary>
        /// Each entry's CompositionIndex is its one-based line position, so the order of
        /// SpyroComponents is the order of every composition built from SpyroList.
        /// </summary>
        private static ComponentList CreateSpyroList()
        {
            List<ComponentEntry> components = new List<ComponentEntry>();
            foreach (string line in SpyroComponents)
            {
                // At most four fields: the description is the rest of the line and may hold
                // spaces, as in "Other hexenes" or "n-Octadecane (C17-C19)".
                string[] fields = line.Split(new char[] { ' ' }, 4);
                // Setting the formula through the constructor works out the molecular weight, so
                // "C2H4" gives 2 × 12.011 + 4 × 1.008 = 28.054. Enum.Parse here is case-sensitive
                // and throws on a category name that ComponentType lacks; the formula setter
                // throws KeyNotFoundException on an element outside its table.
                components.Add(new ComponentEntry(components.Count + 1, fields[0], fields[1],
                    (ComponentType)Enum.Parse(typeof(ComponentType), fields[2]), fields[3]));
            }
            return new ComponentList(components);
        }

        /// <summary>
        /// Every name used here must already be in SpyroList; an unknown single name adds a null
        /// entry, and an unknown member name throws NullReferenceException at the AllowLumping
        /// line.
        /// </summary>
        private static ComponentList CreateLumpingList()
        {
            List<ComponentEntry> lumps = new List<ComponentEntry>();
            foreach (string line in Lumps)
            {
                // A line with no bar splits into one field and names a component that stands
                // alone; otherwise the fields are name, description and space-separated members.
                string[] fields = line.Split('|');
                if (fields.Length == 1)
                {
                    // The SpyroList entry itself is added, not a copy, so it keeps its
                    // CompositionIndex and IsALump stays false.
                    lumps.Add(_spyroList.GetComponentByName(line));
                    continue;
                }
                // Built with the parameterless constructor, so a lump has CompositionIndex 0 and
                // an empty formula, and its molecular weight comes from its children.
                ComponentEntry lump = new ComponentEntry();
                lump.Component = fields[0];
                lump.Description = fields[1];
                lump.IsALump = true;
                // Members are split on single spaces; a doubled space would give an empty name
                // that no entry matches.
                foreach (string name in fields[2].Split(' '))
                {
                    ComponentEntry component = _spyroList.GetComponentByName(name);
                    // Set on the shared SpyroList entry before cloning, so both that entry and the
                    // child clone report AllowLumping; entries added as single lumps keep false.
                    component.AllowLumping = true;
                    // The clone keeps the child's fraction apart from the SpyroList entry. Each
                    // member gets 1.0, so the lump's MolecularWeight is the harmonic mean of the
                    // members: C5DIOLEFINS gives 3 / (1/66.103 + 2/68.119) ≈ 67.4.
                    lump.ChildComponents.Add(component.Clone(1.0));
                }
                lumps.Add(lump);
            }
            return new ComponentList(lumps);
        }
    }
}
