/*
 * Shows a read-only view of an internal recycle node. SetEquipment binds the node, links the feed
 * mass flow control to the node's calculated feed flow datum, and then fills the grid with the
 * node's current full mass composition as mass flows, locked against editing.
 */
using System;


namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    public partial class InternalRecycleProperties : BaseProperties
    {
        private InternalRecycleNode _node;

        public InternalRecycleProperties()
        {
            InitializeComponent();
        }

        public void SetEquipment(InternalRecycleNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            // The base class gets the node before _node is stored and the grid is filled.
            base.SetEquipment(node);
            _node = node;
            feedMassFlowUnitControl.Datum = _node.CalculatedFeedFlowRateDatum;
            UpdateSplitInfo();

        }

        private void UpdateSplitInfo()
        {
            // In the designer no node is bound, so the grid is left as laid out.
            if (DesignMode)
                return;

            InitialiseGrid(GridType.Composition, CompositionType.MassFlow);
            dbgcGrid.SetComposition(_node.CalculatedCurrentFullMassComposition);
            dbgcGrid.ReadOnly = true;
        }
        
        public void InitialiseGrid(GridType gridType, CompositionType compositionType)
        {
            dbgcGrid.InitialiseGrid(gridType, compositionType, CompositionType.Percent);
        }

    }
}
