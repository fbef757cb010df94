
namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	partial class ImpuritySplitProperties
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImpuritySplitProperties));
			this.dbgcGrid = new DownstreamBaseGridCtrl();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.feedtotalMassFlow = new UnitControl();
			this.lImpurityGridExplanation = new System.Windows.Forms.Label();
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
			// feedtotalMassFlow
			// 
			resources.ApplyResources(this.feedtotalMassFlow, "feedtotalMassFlow");
			this.feedtotalMassFlow.Name = "feedtotalMassFlow";
			this.feedtotalMassFlow.Prompt = "Feed total flow";
			this.feedtotalMassFlow.ReadOnly = true;
			this.feedtotalMassFlow.Value = double.NaN;
			// 
			// lImpurityGridExplanation
			// 
			resources.ApplyResources(this.lImpurityGridExplanation, "lImpurityGridExplanation");
			this.lImpurityGridExplanation.Name = "lImpurityGridExplanation";
			// 
			// ImpuritySplitProperties
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.lImpurityGridExplanation);
			this.Controls.Add(this.feedtotalMassFlow);
			this.Controls.Add(this.dbgcGrid);
			this.Name = "ImpuritySplitProperties";
			this.Leave += new System.EventHandler(this.SplitProperties_Leave);
			this.Controls.SetChildIndex(this.descriptionTextBox, 0);
			this.Controls.SetChildIndex(this.dbgcGrid, 0);
			this.Controls.SetChildIndex(this.PropertyName, 0);
			this.Controls.SetChildIndex(this.feedtotalMassFlow, 0);
			this.Controls.SetChildIndex(this.lImpurityGridExplanation, 0);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private DownstreamBaseGridCtrl dbgcGrid;
		private System.Windows.Forms.ToolTip toolTip1;
		private UnitControl feedtotalMassFlow;
		private System.Windows.Forms.Label lImpurityGridExplanation;
	}
}
