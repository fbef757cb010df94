

/*
 * Shows a product node's stream value, calculated feed mass flow, derived nett value and
 * calculated mass composition. SetEquipment stores the node and binds the editable stream value
 * and the read-only feed flow controls to the node's datums. It then fills the read-only
 * composition grid and computes the nett value. Editing the stream value requests a flowsheet
 * update and recomputes the nett value.
 */
namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	/// <summary>
	///
    /// ProductProperties is a user control used in the downstream editor to allow users to
    /// enter data for a product node's properties.
	/// </summary>
	public class ProductProperties : BaseProperties
	{
		#region Private variables
		ProductNode				_node;
		#endregion

        #region Windows Designer
		DownstreamBaseGridCtrl dbgcGrid;
		private UnitControl ucValue;
		private UnitControl nettValueUnitControl;
		private UnitControl feedMassFlowUnitControl;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        #endregion

        #region Construction
		public ProductProperties()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		#endregion

        #region Public methods
        public void SetEquipment(ProductNode node)
		{
			base.SetEquipment(node);
			_node = node;
			if (_node!=null)
			{
				ucValue.Datum = _node.ProductValueDatum;
				// This handler is subscribed on every SetEquipment call that passes a node, and it
				// requests a flowsheet update when the datum changes.
				ucValue.DatumChanged+=new DatumChangedDelegate(DoFlowsheetNeedsUpdating);
			}

			nettValueUnitControl.Units = BelneLia.Ethylene.Common.Units.Rate.Display;
			if (_node!=null)
				feedMassFlowUnitControl.Datum = _node.CalculatedFeedFlowRateDatum;
		
			if (_node!=null)
				UpdateSplitInfo();
		}

        #endregion

        #region Private methods
		
		/// <summary>
		/// Sets product composition into flow grid.
		/// </summary>
		private void UpdateSplitInfo()
		{
			// Skipped when the control is hosted in the designer.
			if (this.DesignMode)
				return;

			InitialiseGrid(GridType.Composition, CompositionType.MassFlow);
			dbgcGrid.SetComposition(_node.CalculatedCurrentFullMassComposition);
            // The composition is calculated by the node, so the grid is display-only.
            dbgcGrid.ReadOnly = true;

			UpdateDerived();
		}


		public void InitialiseGrid(GridType gridType, CompositionType compositionType)
		{
			// Also passes CompositionType.Percent, the same display type the designer sets on the
			// grid.
			dbgcGrid.InitialiseGrid(gridType, compositionType, CompositionType.Percent);
		}
		
		
		private void UpdateDerived()
		{
			// Nett value is the stream value times the calculated feed flow: for example, 0.5
			// times 200 gives 100. If the value is still NaN, its initial state, the result is
			// NaN.
			nettValueUnitControl.Value = ucValue.Value * _node.CalculatedCurrentFeedFlowRate;
		}

		private void ucValue_ValueChanged(object sender, System.EventArgs e)
		{
			// Requests the flowsheet update first, then recomputes the displayed nett value from
			// the new stream value.
			DoFlowsheetNeedsUpdating();
			UpdateDerived();
		}
        #endregion

        #region Dispose
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
        #endregion

    #region Windows Designer generated code
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProductProperties));
            this.dbgcGrid = new DownstreamBaseGridCtrl();
            this.ucValue = new UnitControl();
            this.nettValueUnitControl = new UnitControl();
            this.feedMassFlowUnitControl = new UnitControl();
            this.SuspendLayout();
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            // 
            // dbgcGrid
            // 
            resources.ApplyResources(this.dbgcGrid, "dbgcGrid");
            this.dbgcGrid.CompositionDisplayType = CompositionType.Percent;
            this.dbgcGrid.Name = "dbgcGrid";
            this.dbgcGrid.OnCloseCalled = null;
            this.dbgcGrid.ReadOnly = false;
            // 
            // ucValue
            // 
            resources.ApplyResources(this.ucValue, "ucValue");
            this.ucValue.Name = "ucValue";
            this.ucValue.Prompt = "Stream value";
            this.ucValue.Value = double.NaN;
            this.ucValue.ValueChanged += new System.EventHandler(this.ucValue_ValueChanged);
            // 
            // nettValueUnitControl
            // 
            resources.ApplyResources(this.nettValueUnitControl, "nettValueUnitControl");
            this.nettValueUnitControl.Name = "nettValueUnitControl";
            this.nettValueUnitControl.Prompt = "Nett value";
            this.nettValueUnitControl.ReadOnly = true;
            this.nettValueUnitControl.Value = double.NaN;
            // 
            // feedMassFlowUnitControl
            // 
            resources.ApplyResources(this.feedMassFlowUnitControl, "feedMassFlowUnitControl");
            this.feedMassFlowUnitControl.Name = "feedMassFlowUnitControl";
            this.feedMassFlowUnitControl.Prompt = "Feed mass flow";
            this.feedMassFlowUnitControl.ReadOnly = true;
            this.feedMassFlowUnitControl.Value = double.NaN;
            // 
            // ProductProperties
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.dbgcGrid);
            this.Controls.Add(this.nettValueUnitControl);
            this.Controls.Add(this.feedMassFlowUnitControl);
            this.Controls.Add(this.ucValue);
            this.Name = "ProductProperties";
            this.Controls.SetChildIndex(this.descriptionTextBox, 0);
            this.Controls.SetChildIndex(this.ucValue, 0);
            this.Controls.SetChildIndex(this.feedMassFlowUnitControl, 0);
            this.Controls.SetChildIndex(this.nettValueUnitControl, 0);
            this.Controls.SetChildIndex(this.dbgcGrid, 0);
            this.Controls.SetChildIndex(this.PropertyName, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    #endregion
	}
}
