/*
 * Shows a NullNodeBase read-only. SetEquipment stores the node, binds the feed mass flow control
 * to the node's calculated feed flow datum, then calls UpdateInfo. UpdateInfo sets the grid up for
 * mass-flow composition shown as percent, loads the node's current full mass composition and locks
 * the grid.
 */
using System;
using System.ComponentModel;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	public class NullProperties : BaseProperties
	{
		private NullNodeBase	_node = null;

		public NullProperties()
		{
			InitializeComponent();
		}
		#region Data Members
		private System.Windows.Forms.Label	lInfoText;
		private DownstreamBaseGridCtrl	dbgcGrid;
		private UnitControl	feedMassFlowUnitControl;
		#endregion
		
		#region Methods

		public void SetEquipment(NullNodeBase node)
		{
			// A null node is rejected before the base class sees it, so _node is set whenever
			// UpdateInfo reads it after this call.
			if(node == null)
				throw new ArgumentNullException("node");
			
			base.SetEquipment (node);

			_node = node;
			feedMassFlowUnitControl.Datum = _node.CalculatedFeedFlowRateDatum;
			UpdateInfo();
		}
		
		private void UpdateInfo()
		{
			// Skipped in the designer, where SetEquipment has not supplied a node.
			if(DesignMode)
				return;

			InitialiseGrid(GridType.Composition, CompositionType.MassFlow);
			dbgcGrid.SetComposition(_node.CalculatedCurrentFullMassComposition);
			dbgcGrid.ReadOnly = true;
		}

		public void InitialiseGrid(GridType gridType, CompositionType compositionType)
		{
			// The display type is always percent, whatever composition type the caller passes.
			dbgcGrid.InitialiseGrid(gridType, compositionType, CompositionType.Percent);
		}
		#endregion

        #region Component Designer generated code
        private IContainer		components = null;
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager( typeof( NullProperties ) );
            this.lInfoText = new System.Windows.Forms.Label();
            this.dbgcGrid = new DownstreamBaseGridCtrl();
            this.feedMassFlowUnitControl = new UnitControl();
            this.SuspendLayout();
            resources.ApplyResources( this.descriptionTextBox, "descriptionTextBox" );
            // 
            // lInfoText
            // 
            resources.ApplyResources( this.lInfoText, "lInfoText" );
            this.lInfoText.Name = "lInfoText";
            // 
            // dbgcGrid
            // 
            resources.ApplyResources( this.dbgcGrid, "dbgcGrid" );
            this.dbgcGrid.CompositionDisplayType = CompositionType.Percent;
            this.dbgcGrid.Name = "dbgcGrid";
            this.dbgcGrid.OnCloseCalled = null;
            this.dbgcGrid.ReadOnly = false;
            // 
            // feedMassFlowUnitControl
            // 
            resources.ApplyResources( this.feedMassFlowUnitControl, "feedMassFlowUnitControl" );
            this.feedMassFlowUnitControl.Name = "feedMassFlowUnitControl";
            this.feedMassFlowUnitControl.Prompt = "Prompt";
            this.feedMassFlowUnitControl.ReadOnly = true;
            this.feedMassFlowUnitControl.Value = double.NaN;
            // 
            // NullProperties
            // 
            resources.ApplyResources( this, "$this" );
            this.Controls.Add( this.dbgcGrid );
            this.Controls.Add( this.lInfoText );
            this.Controls.Add( this.feedMassFlowUnitControl );
            this.Name = "NullProperties";
            this.Controls.SetChildIndex( this.descriptionTextBox, 0 );
            this.Controls.SetChildIndex( this.feedMassFlowUnitControl, 0 );
            this.Controls.SetChildIndex( this.lInfoText, 0 );
            this.Controls.SetChildIndex( this.dbgcGrid, 0 );
            this.Controls.SetChildIndex( this.PropertyName, 0 );
            this.ResumeLayout( false );
            this.PerformLayout();
        }
        #endregion
    }
}
