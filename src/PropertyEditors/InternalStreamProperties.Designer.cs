namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    partial class InternalStreamProperties
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.dbgcGrid = new BelneLia.Ethylene.Downstream.PropertyEditors.DownstreamBaseGridCtrl();
            this.feedMassFlowUnitControl = new BelneLia.Ethylene.Downstream.PropertyEditors.UnitControl();
            this.SuspendLayout();
            // 
            // descriptionTextBox
            // 
            this.descriptionTextBox.TabIndex=2;
            // 
            // dbgcGrid
            // 
            this.dbgcGrid.Anchor = (System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right);
            this.dbgcGrid.CompositionDisplayType = CompositionType.Percent;
            this.dbgcGrid.Location = new System.Drawing.Point(6, 81);
            this.dbgcGrid.Name = "dbgcGrid";
            this.dbgcGrid.OnCloseCalled = null;
            this.dbgcGrid.ReadOnly = false;
            this.dbgcGrid.Size = new System.Drawing.Size(491, 308);
            this.dbgcGrid.TabIndex = 3;
            // 
            // feedMassFlowUnitControl
            // 
            this.feedMassFlowUnitControl.Location = new System.Drawing.Point(3, 54);
            this.feedMassFlowUnitControl.Name = "feedMassFlowUnitControl";
            this.feedMassFlowUnitControl.ReadOnly = true;
            this.feedMassFlowUnitControl.Size = new System.Drawing.Size(279, 20);
            this.feedMassFlowUnitControl.TabIndex = 6;
            this.feedMassFlowUnitControl.Prompt = "Feed mass flow";
            this.feedMassFlowUnitControl.Value = double.NaN;
            // 
            // InternalStreamProperties
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this.dbgcGrid);
            this.Controls.Add(this.feedMassFlowUnitControl);
            this.Name = "InternalStreamProperties";
            this.Size = new System.Drawing.Size(500, 460);
            this.Controls.SetChildIndex(this.feedMassFlowUnitControl, 0);
            this.Controls.SetChildIndex(this.descriptionTextBox, 0);
            this.Controls.SetChildIndex(this.dbgcGrid, 0);
            this.Controls.SetChildIndex(this.PropertyName, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private DownstreamBaseGridCtrl dbgcGrid;
        private UnitControl feedMassFlowUnitControl;


    }
}
