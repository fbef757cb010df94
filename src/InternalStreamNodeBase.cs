#region Using Directives

using BelneLia.Ethylene.Downstream.PropertyEditors;
using System.Windows.Forms;

#endregion

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// A node representing an input / output stream on the furnace bank but not directly
    /// connected to any external stream (such as dilution steam).
    /// </summary>
    public abstract class InternalStreamNodeBase : StreamNodeBase
    {
        #region Construction

        protected InternalStreamNodeBase(FlowsheetModel flowsheetModel)
            : base(flowsheetModel)
        {
        }

        #endregion

        #region Control creation

        public override Control CreateControl(EditModes editMode)
        {
            InternalStreamProperties properties = new InternalStreamProperties();
            properties.SetEquipment(this);
            return properties;
        }

        #endregion

        #region Deletion
        /// <summary>
        /// Before deleting an internal stream node, disconnect it from
        /// the downstream node (which will not be deleted) 
        /// </summary>
        public override void DeleteNode(bool deleteDownstream)
        {
            // Only the link from the downstream node back to this stream is removed. The
            // downstream node itself is kept. deleteDownstream is not used here.
            if (_downstreamNode != null)
            {
                MixingNode mix;
                MultiMixerNode mm;
                if ((mix = _downstreamNode as MixingNode) != null)
                {
                    mix.InternalStreamNode = null;
                }
                else if ((mm = _downstreamNode as MultiMixerNode) != null)
                {
                    foreach (MixerFeedStream mfs in mm.MixingStreams)
                    {
                        // Reference equality finds this exact stream. Only the first match is
                        // cleared.
                        if (ReferenceEquals(mfs.InternalStreamNode, this))
                        {
                            mfs.InternalStreamNode = null;
                            break;
                        }
                    }
                }
                _downstreamNode = null;
            }
        }

        #endregion

        #region Properties - downstream node

        /// <summary>
        /// The node forms a tree since a steam may be input to one node only, but
        /// output the results may be fed into multiple inputs. The feeds to the nodes
        /// may be "protected", that is deemed to take a specific amount, or just amount
        /// estimates.
        /// </summary>
        public EquipmentNodeBase DownstreamNode
        {
            get { return _downstreamNode; }
            set
            {
                // Assigning the same node again is a no-op.
                if (!ReferenceEquals(_downstreamNode, value))
                {
                    _downstreamNode = value;
                }
            }
        }

        #endregion

        #region Equation Methods

        internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            // There are no equations for this node itself.
        }

        /// <summary>
        /// The branch build walks on to the downstream node. A disconnected stream adds nothing.
        /// </summary>
        internal override void BuildBranchEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            if (DownstreamNode != null)
            {
                DownstreamNode.BuildBranchEquationsPhase1(equations);
            }
        }

        #endregion

        #region Private Data

        internal EquipmentNodeBase _downstreamNode;

        #endregion
    }
}
