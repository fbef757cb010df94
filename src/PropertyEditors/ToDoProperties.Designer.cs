
namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    public partial class ToDoProperties
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lInfoText;
        private DownstreamBaseGridCtrl dbgcGrid;
        private UnitControl feedMassFlowUnitControl;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ToDoProperties));
            this.lInfoText = new System.Windows.Forms.Label();
            this.dbgcGrid = new DownstreamBaseGridCtrl();
            this.feedMassFlowUnitControl = new UnitControl();
            this.SuspendLayout();
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            // 
            // PropertyName
            // 
            this.PropertyName.ReadOnly = true;
            // 
            // lInfoText
            // 
            resources.ApplyResources(this.lInfoText, "lInfoText");
            this.lInfoText.Name = "lInfoText";
            // 
            // dbgcGrid
            // 
            resources.ApplyResources(this.dbgcGrid, "dbgcGrid");
            this.dbgcGrid.CompositionDisplayType = CompositionType.Percent;
            this.dbgcGrid.Name = "dbgcGrid";
            this.dbgcGrid.OnCloseCalled = null;
            this.dbgcGrid.ReadOnly = false;
            // 
            // feedMassFlowUnitControl
            // 
            resources.ApplyResources(this.feedMassFlowUnitControl, "feedMassFlowUnitControl");
            this.feedMassFlowUnitControl.Name = "feedMassFlowUnitControl";
            this.feedMassFlowUnitControl.Prompt = "Prompt";
            this.feedMassFlowUnitControl.ReadOnly = true;
            this.feedMassFlowUnitControl.Value = double.NaN;
            // 
            // ToDoProperties
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.dbgcGrid);
            this.Controls.Add(this.feedMassFlowUnitControl);
            this.Controls.Add(this.lInfoText);
            this.Name = "ToDoProperties";
            this.Controls.SetChildIndex(this.descriptionTextBox, 0);
            this.Controls.SetChildIndex(this.lInfoText, 0);
            this.Controls.SetChildIndex(this.feedMassFlowUnitControl, 0);
            this.Controls.SetChildIndex(this.dbgcGrid, 0);
            this.Controls.SetChildIndex(this.PropertyName, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
