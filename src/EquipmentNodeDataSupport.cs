/*
 * Static helpers for a plant tree of equipment nodes linked by Upstream and Downstream, where
 * every whole-tree operation starts from the root found by walking Upstream. They check name
 * uniqueness, run a branch simulation behind a shared flag and counter, push derived-value
 * calculations down the tree, and collect internal stream nodes or nodes of a given type. The tree
 * is saved and loaded as nested "node" XML elements. A lazily built type-to-tag dictionary links
 * each node class to its "type" attribute, and it must exist before FindTagForNode or
 * CreateNodeForTag run. WriteXml and ReadXml build it themselves.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;
using System.Globalization;

using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream
{
    public static class EquipmentNodeDataSupport
    {
        /// <summary>
        /// A component for the total of all flows that need calculation.
        /// </summary>
        private static ComponentEntry _totalFlowComponent;
        /// <summary>
        /// True only while SimulateBranch is inside its call to the node; IsSimulating exposes it.
        /// </summary>
        private static bool _simulating = false;
        /// <summary>
        /// Incremented once per SimulateBranch call and handed to the node as that run's number;
        /// nothing shown resets it.
        /// </summary>
        private static int _simulationCount = 0;
        /// <summary>
        /// Stays null until BuildTagDictionary fills it; keyed by exact runtime type, so subclasses
        /// need their own entry.
        /// </summary>
        private static Dictionary<Type, String> _tagDictionary = null;

        /// <summary>
        /// Has an empty body; its parameters match the way error callbacks are invoked throughout
        /// this class.
        /// </summary>
        public static void EquipmentNodeErrorDump(MessageType type, string message, EquipmentNodeBase node)
        {
        }

        /// <summary>
        /// Returns false when name clashes, compared case-insensitively in the current culture,
        /// with a node's Name, a mixer or multi-mixer mix stream name, a fed multi-reactor reactant
        /// stream name, or a feed stream name anywhere in the subtree of node. Names that belong to
        /// except are skipped. Each clash found is reported through error when one is given, and
        /// the descent into later children stops once a clash is found.
        /// </summary>
        private static bool CheckName(EquipmentNodeBase node, EquipmentNodeBase except, string name,
            EquipmentNodeErrorDelegate error)
        {
            bool result = true;

            // The excluded node is skipped here so that a node being checked never clashes with
            // its own name.
            if (except != node)
            {
                if (string.Compare(node.Name, name, true, CultureInfo.CurrentCulture) == 0)
                {
                    if (error != null)
                    {
                        error(MessageType.Error, string.Format(CultureInfo.CurrentCulture, Properties.Resources.DuplicateNodes, name), node);
                    }
                    result = false;
                }
                else
                {
                    // These nodes own named streams that are not separate tree nodes, so their
                    // stream names are checked here as well.
                    MixingNode mixer = node as MixingNode;
                    MultiMixerNode multimixer = node as MultiMixerNode;
                    FedMultiReactorNode fedMultiReactor = node as FedMultiReactorNode;

                    // A mix stream whose internal stream node is the excluded node is skipped,
                    // because that name is the one being checked.
                    if (mixer != null && mixer.InternalStreamNode != except &&
                        string.Compare(mixer.MixStreamName, name, true, CultureInfo.CurrentCulture) == 0)
                    {
                        if (error != null)
                        {
                            error(MessageType.Error, string.Format(CultureInfo.CurrentCulture, Properties.Resources.DuplicateNodes, name), node);
                        }
                        result = false;
                    }
                    else if (multimixer != null)
                    {
                        // Every feed stream is checked, so one multi-mixer can report several
                        // clashes in a single call.
                        foreach (MixerFeedStream mix in multimixer.MixingStreams)
                        {
                            if (mix.InternalStreamNode != except &&
                                string.Compare(mix.MixStreamName, name, true, CultureInfo.CurrentCulture) == 0)
                            {
                                if (error != null)
                                {
                                    error(MessageType.Error, string.Format(CultureInfo.CurrentCulture, Properties.Resources.DuplicateNodes, name), node);
                                }
                                result = false;
                            }
                        }
                    }
                    else if (fedMultiReactor != null && 
                        string.Compare(fedMultiReactor.ReactantStreamName, name, true, CultureInfo.CurrentCulture) == 0)
                    {
                        if (error != null)
                        {
                            error(MessageType.Error, string.Format(CultureInfo.CurrentCulture, Properties.Resources.DuplicateNodes, name), node);
                        }
                        result = false;
                    }
                }
            }

            // The feed stream is checked even when node is the excluded node, because the feed
            // stream is a separate node with its own name.
            if (node.EquipmentFeedStream != null && except != node.EquipmentFeedStream &&
                string.Compare(node.EquipmentFeedStream.Name, name, true, CultureInfo.CurrentCulture) == 0)
            {
                if (error != null)
                {
                    error(MessageType.Error, string.Format(CultureInfo.CurrentCulture, Properties.Resources.DuplicateNodes, name), node.EquipmentFeedStream);
                }
                result = false;
            }

            // Once any clash is found, the remaining children are not visited, so at most the
            // first clashing branch is reported.
            foreach (EquipmentNodeBase down in node.Downstream)
            {
                if (!result)
                {
                    break;
                }

                result = result && CheckName(down, except, name, error);
            }

            return result;
        }

        /// <summary>
        /// Adds up all entries; a null or empty collection gives 0.0.
        /// </summary>
        internal static double SumStreamMassFlows(MassFlowCollection massFlowList)
        {
            if (massFlowList == null)
            {
                return 0.0;
            }

            double total = 0;

            foreach (double flow in massFlowList)
            {
                total += flow;
            }

            return total;
        }

        /// <summary>
        /// Feed nodes do not sit in the Upstream chain, so the search first moves to the node the
        /// feed leads into. It then follows Upstream until it reaches a node that has none, which
        /// is the root.
        /// </summary>
        public static EquipmentNodeBase GetRoot(EquipmentNodeBase node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (node is EquipmentFeedNode)
            {
                node = ((EquipmentFeedNode)node).DownstreamNode;
            }

            while (node.Upstream != null)
            {
                node = node.Upstream;
            }

            return node;
        }

        /// <summary>
        /// Check that the name of the node is unique within the plant.
        /// </summary>
        /// <returns>TRUE if name of node is not unique within plant.</returns>
        public static bool IsDuplicateName(EquipmentNodeBase node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // The node is passed as the excluded node so that its own current name is not counted.
            // The CheckName result is inverted, so true means the name is taken.
            return !CheckName(GetRoot(node), node, node.Name, null);
        }

        /// <summary>
        /// Check that the 'potential name' of the node is unique within the plant.
        /// </summary>
        /// <returns>TRUE if name of node is not unique within plant.</returns>
        public static bool IsDuplicateName(EquipmentNodeBase node, string name)
        {
            // Checks a proposed name before renaming. A null node reaches GetRoot, which throws
            // ArgumentNullException. Because the comparison ignores case, proposing "product"
            // where a node is named "PRODUCT" returns true.
            return !CheckName(GetRoot(node), node, name, null);
        }

        /// <summary>
        /// Check that the name of the node is unique within the plant.
        /// </summary>
        /// <param name="node">Given node.</param>
        /// <param name="error">Receives any duplicate name errors.</param>
        /// <returns>TRUE if name of node is not unique within plant.</returns>
        public static bool IsDuplicateName(EquipmentNodeBase node, EquipmentNodeErrorDelegate error)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            return !CheckName(GetRoot(node), node, node.Name, error);
        }

        /// <summary>
        /// Check that the name of the node is unique within the plant.
        /// </summary>
        /// <param name="node">Given node.</param>
        /// <param name="name">Give potential name of node.</param>
        /// <param name="error">Receives any duplicate name errors.</param>
        /// <returns>TRUE if name of node is not unique within plant.</returns>
        public static bool IsDuplicateName(EquipmentNodeBase node, string name, EquipmentNodeErrorDelegate error)
        {
            return !CheckName(GetRoot(node), node, name, error);
        }

        /// <summary>
        /// Is there a calculation running at the moment?
        /// </summary>
        public static bool IsSimulating
        {
            get { return _simulating; }
        }

        /// <summary>
        /// The counter is raised before the call, so each run gets the next number. The flag is
        /// cleared in the finally block whether the node returns or throws. An exception is passed
        /// to error with its message and then rethrown to the caller.
        /// </summary>
        public static MessageType SimulateBranch(EquipmentNodeBase node, EquipmentNodeErrorDelegate error)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            _simulationCount++;

            try
            {
                _simulating = true;
                return node.SimulateBranch(_simulationCount, error);
            }
            catch (Exception ex)
            {
                if (error != null)
                {
                    error(MessageType.Exception, ex.Message, node);
                }
                throw;
            }
            finally
            {
                _simulating = false;
            }
        }

        /// <summary>
        /// Calculates this node and then its whole subtree, merging each child's result with
        /// CombineErrors. An exception is caught at the level where it happens: the message of each
        /// exception in the InnerException chain is reported, and that level returns Exception. A
        /// failing child therefore does not stop its siblings, but a failing node skips its own
        /// children.
        /// </summary>
        public static MessageType CalculateDerivedFromMassFlows(EquipmentNodeBase node, EquipmentNodeErrorDelegate error)
        {
            MessageType result = MessageType.None;

            try
            {
                result = node.CalculateDerivedFromMassFlows(error);

                foreach (EquipmentNodeBase down in node.Downstream)
                {
                    result = EquipmentNodeBase.CombineErrors(result, CalculateDerivedFromMassFlows(down, error));
                }
            }
            catch (Exception ex)
            {
                if (error != null)
                {
                    for (; ex != null; ex = ex.InnerException)
                    {
                        error(MessageType.Exception, ex.Message, node);
                    }
                }
                result = MessageType.Exception;
            }

            return result;
        }

        /// <summary>
        /// Returns true when node2 lies anywhere below node1. It returns false for null arguments
        /// or identical nodes. An InternalStreamNode child is not searched through its own
        /// Downstream; the search jumps to the node it feeds, so internal stream links count as
        /// downstream connections.
        /// </summary>
        public static bool IsDownstreamNode(EquipmentNodeBase node1, EquipmentNodeBase node2)
        {
            if (node1 == null || node2 == null || node1 == node2)
            {
                return false;
            }

            foreach (EquipmentNodeBase down in node1.Downstream)
            {
                if (down == node2)
                {
                    return true;
                }

                InternalStreamNode isNode = down as InternalStreamNode;

                if (isNode != null)
                {
                    if (IsDownstreamNode(isNode.DownstreamNode, node2))
                    {
                        return true;
                    }
                }
                else if (IsDownstreamNode(down, node2))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the tree and collects internal stream nodes into list without duplicates. Other
        /// nodes are only passed through to their children, and the Downstream of an internal
        /// stream node is never walked. testConnection is true only when the reference node is a
        /// mixer or multi-mixer.
        /// </summary>
        static void AddToInternalStreamList(EquipmentNodeBase node, EquipmentNodeBase referenceNode, EquipmentNodeCollection list, bool excludeConnected)
        {
            if (node == null || list == null)
            {
                return;
            }

            InternalStreamNodeBase isNode = node as InternalStreamNodeBase;

            // Add any internal stream nodes not already in this list.
            if (isNode != null)
            {
                EquipmentNodeBase downstream = isNode.DownstreamNode;

                // Exclude any internal streams that are connected to the given node so it can't
                // connect to itself.
                bool testConnection =
                    referenceNode is MixingNode || referenceNode is MultiMixerNode;

                // This branch is taken when connected streams are excluded and the stream feeds a
                // node other than a reference mixer. Here an InternalStreamNode is replaced by a
                // walk from the node it feeds, and any other internal stream type is neither added
                // nor followed.
                if (excludeConnected && downstream != null && (!testConnection || downstream != referenceNode))
                {
                    // Check for mixer/multi-mixer; we must avoid simple recursion by miss out
                    // any internal streams between the internal stream and the mixer unless
                    // the internal stream is a recycle node (that can propogate its trial
                    // values upstream).
                    if (node is InternalStreamNode && downstream != null)
                    {
                        AddToInternalStreamList(downstream, referenceNode, list, excludeConnected);
                        return;
                    }
                }
                else if (!list.Contains(node) &&
                    (!testConnection || node is InternalRecycleNode || !IsDownstreamNode(referenceNode, node)))
                {
                    list.Add(node);
                }
            }
            else
            {
                // No internal stream node - recursively repeat for the node's children.
                foreach (EquipmentNodeBase down in node.Downstream)
                {
                    AddToInternalStreamList(down, referenceNode, list, excludeConnected);
                }
            }
        }

        /// <summary>
        /// Collects from the root of the reference node's tree, in depth-first order. A null
        /// reference throws ArgumentNullException from GetRoot.
        /// </summary>
        public static EquipmentNodeCollection BuildInternalStreamList(EquipmentNodeBase referenceNode, bool excludeConnected)
        {
            EquipmentNodeCollection result = new EquipmentNodeCollection();

            AddToInternalStreamList(GetRoot(referenceNode), referenceNode, result, excludeConnected);

            return result;
        }

        /// <summary>
        /// Returns every node in the tree that is an instance of type, including subclasses, in
        /// pre-order. When excludeChildren is true, the reference node and its whole subtree are
        /// left out.
        /// </summary>
        internal static EquipmentNodeCollection BuildNodeList(Type type, EquipmentNodeBase referenceNode, bool excludeChildren)
        {
            EquipmentNodeCollection result = new EquipmentNodeCollection();

            AddToNodeList(type, GetRoot(referenceNode), referenceNode, result, excludeChildren);

            return result;
        }

        static void AddToNodeList(Type type, EquipmentNodeBase node, EquipmentNodeBase referenceNode, EquipmentNodeCollection list, bool excludeChildren)
        {
            if (node == null || list == null || (excludeChildren && node == referenceNode))
            {
                return;
            }

            if (type.IsInstanceOfType(node))
            {
                list.Add(node);
            }

            foreach (EquipmentNodeBase down in node.Downstream)
            {
                AddToNodeList(type, down, referenceNode, list, excludeChildren);
            }
        }

        /// <summary>
        /// Fills the dictionary once; later calls do nothing. The tag strings are the "type"
        /// attribute values that ReadXml matches exactly, case included, so changing one changes
        /// which saved XML can be read. The Add calls would throw if a type were listed twice.
        /// </summary>
        public static void BuildTagDictionary()
        {
            if (_tagDictionary == null)
            {
                _tagDictionary = new Dictionary<Type, string>();
                _tagDictionary.Add(typeof(CompressorNode), "compressor");
                _tagDictionary.Add(typeof(ConstraintNode), "constraint");
                _tagDictionary.Add(typeof(DebutanizerNode), "debutanizer");
                _tagDictionary.Add(typeof(DeethanizerNode), "deethanizer");
                _tagDictionary.Add(typeof(DemethanizerNode), "demethanizer");
                _tagDictionary.Add(typeof(DepropanizerNode), "depropanizer");
                _tagDictionary.Add(typeof(H2SplitterNode), "h2Splitter");
                _tagDictionary.Add(typeof(C2SplitterNode), "c2Splitter");
                _tagDictionary.Add(typeof(C3SplitterNode), "c3Splitter");
                _tagDictionary.Add(typeof(GasolineSplitterNode), "gasolineSplitter");
                _tagDictionary.Add(typeof(FurnaceBankNode), "furnace");
                _tagDictionary.Add(typeof(MixingNode), "mixer");
                _tagDictionary.Add(typeof(MultiMixerNode), "multiMixer");
                _tagDictionary.Add(typeof(MultiConstraintNode), "multiConstraint");
                _tagDictionary.Add(typeof(ProductNode), "product");
                _tagDictionary.Add(typeof(ReactorNode), "reaction");
                _tagDictionary.Add(typeof(MultiReactorNode), "multiReaction");
                _tagDictionary.Add(typeof(FedMultiReactorNode), "fedMultiReaction");
                _tagDictionary.Add(typeof(RecycleNode), "recycle");
                _tagDictionary.Add(typeof(ToDo2Node), "toDo2");
                _tagDictionary.Add(typeof(ToDoNode), "toDo1");
                _tagDictionary.Add(typeof(VariableSplitNode), "separator");
                _tagDictionary.Add(typeof(StreamSplitNode), "splitter");
                _tagDictionary.Add(typeof(MultiStreamSplitNode), "multiSplitter");
                _tagDictionary.Add(typeof(DryerNode), "dryer");
                _tagDictionary.Add(typeof(QuenchNode), "quench");
                _tagDictionary.Add(typeof(CoolerNode), "cooler");
                _tagDictionary.Add(typeof(AcidGasSplitterNode), "acidGasSplitter");
                _tagDictionary.Add(typeof(InternalStreamNode), "internalStream");
                _tagDictionary.Add(typeof(InternalRecycleNode), "internalRecycle");
                _tagDictionary.Add(typeof(CostNode), "cost");
                _tagDictionary.Add(typeof(YieldNode), "yield");
                _tagDictionary.Add(typeof(FurnaceNode), "furnaceSubItem");
                _tagDictionary.Add(typeof(FeedStreamNode), "feedStreamSubItem");
                _tagDictionary.Add(typeof(RecycleStreamNode), "recycleStreamSubItem");
                _tagDictionary.Add(typeof(ManifoldNode), "manifoldSubItem");
                _tagDictionary.Add(typeof(ImpuritySplitterNode), "ImpuritySplitter");
            }
        }

        /// <summary>
        /// Requires BuildTagDictionary to have run. A node whose exact runtime type has no entry
        /// throws KeyNotFoundException.
        /// </summary>
        public static string FindTagForNode(EquipmentNodeBase node)
        {
            return _tagDictionary[node.GetType()];
        }

        /// <summary>
        /// Finds the type by exact, case-sensitive comparison of tag values; an unknown tag throws
        /// ArgumentException. Activator.CreateInstance passes flowsheetModel as the only argument,
        /// so every listed type needs a public constructor that accepts it.
        /// </summary>
        public static EquipmentNodeBase CreateNodeForTag(string tag, FlowsheetModel flowsheetModel)
        {
            Type type = null;

            foreach (Type t in _tagDictionary.Keys)
            {
                if (_tagDictionary[t] == tag)
                {
                    type = t;
                    break;
                }
            }

            if (type == null)
            {
                throw new ArgumentException(Properties.Resources.UnrecognisedNodeTag, "tag");
            }

            return (EquipmentNodeBase)Activator.CreateInstance(type, flowsheetModel);
        }

        /// <summary>
        /// Writes the node's own content inside its element and then recurses, so the nesting of
        /// "node" elements mirrors the Downstream tree, with children in Downstream order.
        /// </summary>
        public static void WriteXml(XmlWriter writer, EquipmentNodeBase node)
        {
            BuildTagDictionary();

            writer.WriteStartElement("node");
            writer.WriteAttributeString("type", FindTagForNode(node));
            node.WriteXml(writer);

            foreach (EquipmentNodeBase child in node.Downstream)
            {
                WriteXml(writer, child);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reverses WriteXml. It returns null unless the navigator is on a "node" element. Child
        /// "node" elements are read recursively and attached at positions 0, 1, 2… in document
        /// order, matching the order they were written.
        /// </summary>
        public static EquipmentNodeBase ReadXml(XPathNavigator reader, FlowsheetModel flowsheetModel)
        {
            EquipmentNodeBase result = null;

            BuildTagDictionary();

            if (reader.Name == "node")
            {
                result = CreateNodeForTag(reader.GetAttribute("type", ""), flowsheetModel);
                result.ReadXml(reader);

                XPathNodeIterator children = reader.SelectChildren("node", "");
                int index = 0;

                while (children.MoveNext())
                {
                    EquipmentNodeBase child = ReadXml(children.Current, flowsheetModel);
                    result.Attach(index++, child);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the full internal stream list on every call, without excluding connected
        /// streams. It returns the first name match, compared case-insensitively, or null when none
        /// matches. The cast holds because that list only ever receives InternalStreamNodeBase
        /// nodes.
        /// </summary>
        internal static InternalStreamNodeBase FindInternalStreamNodeByName(string _internalStreamNodeName, EquipmentNodeBase node)
        {
            foreach (EquipmentNodeBase isNode in BuildInternalStreamList(node, false))
            {
                if (string.Compare(isNode.Name, _internalStreamNodeName, true, CultureInfo.CurrentCulture) == 0)
                {
                    return (InternalStreamNodeBase)isNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Created on first access and then shared: every caller gets the same instance, so a
        /// change made through one caller is seen by all.
        /// </summary>
        public static ComponentEntry TotalMassFlowComponentEntry
        {
            get
            {
                if (_totalFlowComponent == null)
                {
                    _totalFlowComponent = new ComponentEntry();
                    _totalFlowComponent.Component = Properties.Resources.TotalFlow;
                    _totalFlowComponent.ComponentFraction = 0.0;
                    _totalFlowComponent.Description = Properties.Resources.TotalMassFlow;
                    _totalFlowComponent.Formula = "";
                    _totalFlowComponent.IsALump = false;
                    _totalFlowComponent.IsDirty = false;
                }

                return _totalFlowComponent;
            }
        }
    }
}
