/*
 * Shows a read-only view of an internal stream node. The feed mass flow control is bound to the
 * node's calculated feed flow datum, and the grid lists the node's current full composition as
 * mass flows.
 */
using System;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    public partial class InternalStreamProperties : BaseProperties
    {
        private InternalStreamNodeBase _node;

        public InternalStreamProperties()
        {
            InitializeComponent();
        }

        public void SetEquipment(InternalStreamNodeBase node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            base.SetEquipment(node);
            _node = node;

            feedMassFlowUnitControl.Datum = _node.CalculatedFeedFlowRateDatum;

            // The name cannot be edited for an unnamed equipment feed node.
            PropertyName.ReadOnly = _node is EquipmentFeedNode && String.IsNullOrEmpty(_node.Name);

            UpdateGrid();
        }

        private void UpdateGrid()
        {
            // Nothing is loaded into the grid at design time.
            if (DesignMode)
            {
                return;
            }

            // Init grid, we want to show mass flows of all components 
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
