/*
 * Shows a node's feed in read-only form: its calculated feed flow rate and its full mass
 * composition in a composition grid. SetEquipment binds the node and fills the grid once.
 */
using System;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    public partial class ToDoProperties : BaseProperties
    {
        private ToDoNode _node = null;

        public ToDoProperties()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The equipment to be edited.
        /// </summary>
        /// <param name="node">The node</param>
        public void SetEquipment(ToDoNode node)
        {
            // A null node is rejected before the base class or the grid sees it.
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            base.SetEquipment(node);
            _node = node;
            // The feed flow control is read-only, so this binding only displays the node's
            // calculated value.
            feedMassFlowUnitControl.Datum = _node.CalculatedFeedFlowRateDatum;
            
            UpdateInfo();
        }

        private void UpdateInfo()
        {

            // Skipped in the designer, where no node is set.
            if (this.DesignMode == true)
            {
                // Don't attempt to do anything at design mode
                // Because itwill be incredibly SLOW, and is not required.
                return;
            }
            InitialiseGrid(
                GridType.Composition, CompositionType.MassFlow);

            dbgcGrid.SetComposition(_node.CalculatedCurrentFullMassComposition);

            // The grid is made read-only only after the composition is loaded.
            dbgcGrid.ReadOnly = true;
        }

        public void InitialiseGrid(
            GridType gridType,
            CompositionType compositionType)
        {
            dbgcGrid.InitialiseGrid(gridType, compositionType, CompositionType.Percent);
        }

        protected override void Dispose(bool disposing)
        {
            // The components container is released only on an explicit dispose.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
