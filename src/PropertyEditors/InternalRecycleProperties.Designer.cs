
namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    partial class InternalRecycleProperties
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.dbgcGrid = new DownstreamBaseGridCtrl();
            this.feedMassFlowUnitControl = new UnitControl();
            this.SuspendLayout();
            // 
            // descriptionTextBox
            // 
            this.descriptionTextBox.TabIndex = 2;
            // 
            // dbgcGrid
            // 
            this.dbgcGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dbgcGrid.CompositionDisplayType = CompositionType.Percent;
            this.dbgcGrid.Location = new System.Drawing.Point(6, 80);
            this.dbgcGrid.Name = "dbgcGrid";
            this.dbgcGrid.OnCloseCalled = null;
            this.dbgcGrid.ReadOnly = false;
            this.dbgcGrid.Size = new System.Drawing.Size(491, 306);
            this.dbgcGrid.TabIndex = 3;
            // 
            // feedMassFlowUnitControl
            // 
            this.feedMassFlowUnitControl.Location = new System.Drawing.Point(3, 54);
            this.feedMassFlowUnitControl.Name = "feedMassFlowUnitControl";
            this.feedMassFlowUnitControl.Prompt = "Feed mass flow";
            this.feedMassFlowUnitControl.ReadOnly = true;
            this.feedMassFlowUnitControl.Size = new System.Drawing.Size(279, 20);
            this.feedMassFlowUnitControl.TabIndex = 6;
            this.feedMassFlowUnitControl.Value = double.NaN;
            // 
            // InternalRecycleProperties
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.dbgcGrid);
            this.Controls.Add(this.feedMassFlowUnitControl);
            this.Name = "InternalRecycleProperties";
            this.Size = new System.Drawing.Size(500, 457);
            this.Controls.SetChildIndex(this.feedMassFlowUnitControl, 0);
            this.Controls.SetChildIndex(this.descriptionTextBox, 0);
            this.Controls.SetChildIndex(this.dbgcGrid, 0);
            this.Controls.SetChildIndex(this.PropertyName, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private DownstreamBaseGridCtrl dbgcGrid;
        private UnitControl feedMassFlowUnitControl;
    }
}
