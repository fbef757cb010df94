
namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    public partial class SplitProperties
    {
        private System.ComponentModel.IContainer components;
        private DownstreamBaseGridCtrl dbgcGrid;
        private System.Windows.Forms.TextBox tbNumberOfStreams;
        private System.Windows.Forms.Label lNumberOfStreams;
        private System.Windows.Forms.Button bAdd;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button bDelete;
        private UnitControl feedtotalMassFlow;
        private UnitControl efficiencyUnitControl;
        private System.Windows.Forms.Label lSepFactorText;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplitProperties));
            this.dbgcGrid = new DownstreamBaseGridCtrl();
            this.tbNumberOfStreams = new System.Windows.Forms.TextBox();
            this.lNumberOfStreams = new System.Windows.Forms.Label();
            this.bAdd = new System.Windows.Forms.Button();
            this.bDelete = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.feedtotalMassFlow = new UnitControl();
            this.efficiencyUnitControl = new UnitControl();
            this.lSepFactorText = new System.Windows.Forms.Label();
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
            this.dbgcGrid.Leave += new System.EventHandler(this.dbgcGrid_Leave);
            // 
            // tbNumberOfStreams
            // 
            resources.ApplyResources(this.tbNumberOfStreams, "tbNumberOfStreams");
            this.tbNumberOfStreams.Name = "tbNumberOfStreams";
            this.tbNumberOfStreams.ReadOnly = true;
            // 
            // lNumberOfStreams
            // 
            resources.ApplyResources(this.lNumberOfStreams, "lNumberOfStreams");
            this.lNumberOfStreams.Name = "lNumberOfStreams";
            // 
            // bAdd
            // 
            resources.ApplyResources(this.bAdd, "bAdd");
            this.bAdd.Name = "bAdd";
            this.toolTip1.SetToolTip(this.bAdd, resources.GetString("bAdd.ToolTip"));
            this.bAdd.UseVisualStyleBackColor = true;
            this.bAdd.Click += new System.EventHandler(this.bAdd_Click);
            // 
            // bDelete
            // 
            resources.ApplyResources(this.bDelete, "bDelete");
            this.bDelete.Name = "bDelete";
            this.toolTip1.SetToolTip(this.bDelete, resources.GetString("bDelete.ToolTip"));
            this.bDelete.UseVisualStyleBackColor = true;
            this.bDelete.Click += new System.EventHandler(this.bDelete_Click);
            // 
            // feedtotalMassFlow
            // 
            resources.ApplyResources(this.feedtotalMassFlow, "feedtotalMassFlow");
            this.feedtotalMassFlow.Name = "feedtotalMassFlow";
            this.feedtotalMassFlow.Prompt = "Feed total flow:";
            this.feedtotalMassFlow.ReadOnly = true;
            this.feedtotalMassFlow.Value = double.NaN;
            // 
            // efficiencyUnitControl
            // 
            resources.ApplyResources(this.efficiencyUnitControl, "efficiencyUnitControl");
            this.efficiencyUnitControl.Name = "efficiencyUnitControl";
            this.efficiencyUnitControl.Prompt = "Separation factor";
            this.efficiencyUnitControl.Value = double.NaN;
            // 
            // lSepFactorText
            // 
            resources.ApplyResources(this.lSepFactorText, "lSepFactorText");
            this.lSepFactorText.Name = "lSepFactorText";
            // 
            // SplitProperties
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.lSepFactorText);
            this.Controls.Add(this.efficiencyUnitControl);
            this.Controls.Add(this.feedtotalMassFlow);
            this.Controls.Add(this.bDelete);
            this.Controls.Add(this.dbgcGrid);
            this.Controls.Add(this.bAdd);
            this.Controls.Add(this.lNumberOfStreams);
            this.Controls.Add(this.tbNumberOfStreams);
            this.Name = "SplitProperties";
            this.Leave += new System.EventHandler(this.SplitProperties_Leave);
            this.Controls.SetChildIndex(this.descriptionTextBox, 0);
            this.Controls.SetChildIndex(this.tbNumberOfStreams, 0);
            this.Controls.SetChildIndex(this.lNumberOfStreams, 0);
            this.Controls.SetChildIndex(this.bAdd, 0);
            this.Controls.SetChildIndex(this.dbgcGrid, 0);
            this.Controls.SetChildIndex(this.PropertyName, 0);
            this.Controls.SetChildIndex(this.bDelete, 0);
            this.Controls.SetChildIndex(this.feedtotalMassFlow, 0);
            this.Controls.SetChildIndex(this.efficiencyUnitControl, 0);
            this.Controls.SetChildIndex(this.lSepFactorText, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
