
namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	partial class MultiMixerProperties
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiMixerProperties));
			this.removeButton = new System.Windows.Forms.Button();
			this.feedMassFlowUnitControl = new UnitControl();
			this.bMoveUp = new System.Windows.Forms.Button();
			this.bAdd = new System.Windows.Forms.Button();
			this.bEdit = new System.Windows.Forms.Button();
			this.bMoveDown = new System.Windows.Forms.Button();
			this.gbFeed = new System.Windows.Forms.GroupBox();
			this.dgvFeeds = new System.Windows.Forms.DataGridView();
			this.cName = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.cMassFlow = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.cCalcMassFlow = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.bsFeeds = new System.Windows.Forms.BindingSource(this.components);
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.panel1 = new System.Windows.Forms.Panel();
			this.gbFeed.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dgvFeeds)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.bsFeeds)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// descriptionTextBox
			// 
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			// 
			// removeButton
			// 
			resources.ApplyResources(this.removeButton, "removeButton");
			this.removeButton.Name = "removeButton";
			this.toolTip1.SetToolTip(this.removeButton, resources.GetString("removeButton.ToolTip"));
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// feedMassFlowUnitControl
			// 
			resources.ApplyResources(this.feedMassFlowUnitControl, "feedMassFlowUnitControl");
			this.feedMassFlowUnitControl.Name = "feedMassFlowUnitControl";
			this.feedMassFlowUnitControl.Prompt = "Feed mass flow";
			this.feedMassFlowUnitControl.ReadOnly = true;
			this.feedMassFlowUnitControl.Value = double.NaN;
			// 
			// bMoveUp
			// 
			resources.ApplyResources(this.bMoveUp, "bMoveUp");
			this.bMoveUp.Name = "bMoveUp";
			this.toolTip1.SetToolTip(this.bMoveUp, resources.GetString("bMoveUp.ToolTip"));
			this.bMoveUp.UseVisualStyleBackColor = true;
			this.bMoveUp.Click += new System.EventHandler(this.bMoveUp_Click);
			// 
			// bAdd
			// 
			resources.ApplyResources(this.bAdd, "bAdd");
			this.bAdd.Name = "bAdd";
			this.toolTip1.SetToolTip(this.bAdd, resources.GetString("bAdd.ToolTip"));
			this.bAdd.UseVisualStyleBackColor = true;
			this.bAdd.Click += new System.EventHandler(this.addButton_Click);
			// 
			// bEdit
			// 
			resources.ApplyResources(this.bEdit, "bEdit");
			this.bEdit.Name = "bEdit";
			this.toolTip1.SetToolTip(this.bEdit, resources.GetString("bEdit.ToolTip"));
			this.bEdit.UseVisualStyleBackColor = true;
			this.bEdit.Click += new System.EventHandler(this.bEdit_Click);
			// 
			// bMoveDown
			// 
			resources.ApplyResources(this.bMoveDown, "bMoveDown");
			this.bMoveDown.Name = "bMoveDown";
			this.toolTip1.SetToolTip(this.bMoveDown, resources.GetString("bMoveDown.ToolTip"));
			this.bMoveDown.UseVisualStyleBackColor = true;
			this.bMoveDown.Click += new System.EventHandler(this.bMoveDown_Click);
			// 
			// gbFeed
			// 
			this.gbFeed.Controls.Add(this.dgvFeeds);
			this.gbFeed.Controls.Add(this.bMoveDown);
			this.gbFeed.Controls.Add(this.removeButton);
			this.gbFeed.Controls.Add(this.bEdit);
			this.gbFeed.Controls.Add(this.bMoveUp);
			this.gbFeed.Controls.Add(this.bAdd);
			resources.ApplyResources(this.gbFeed, "gbFeed");
			this.gbFeed.Name = "gbFeed";
			this.gbFeed.TabStop = false;
			// 
			// dgvFeeds
			// 
			this.dgvFeeds.AllowUserToAddRows = false;
			this.dgvFeeds.AllowUserToDeleteRows = false;
			resources.ApplyResources(this.dgvFeeds, "dgvFeeds");
			this.dgvFeeds.AutoGenerateColumns = false;
			this.dgvFeeds.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgvFeeds.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.cName,
			this.cMassFlow,
			this.cCalcMassFlow});
			this.dgvFeeds.DataSource = this.bsFeeds;
			this.dgvFeeds.Name = "dgvFeeds";
			this.dgvFeeds.ReadOnly = true;
			this.dgvFeeds.RowHeadersVisible = false;
			this.dgvFeeds.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dgvFeeds.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.dgvFeeds_RowsAdded);
			this.dgvFeeds.CurrentCellChanged += new System.EventHandler(this.FeedList_SelectedValueChanged);
			// 
			// cName
			// 
			this.cName.DataPropertyName = "MixStreamName";
			resources.ApplyResources(this.cName, "cName");
			this.cName.Name = "cName";
			this.cName.ReadOnly = true;
			// 
			// cMassFlow
			// 
			this.cMassFlow.DataPropertyName = "MixMassFlowText";
			resources.ApplyResources(this.cMassFlow, "cMassFlow");
			this.cMassFlow.Name = "cMassFlow";
			this.cMassFlow.ReadOnly = true;
			// 
			// cCalcMassFlow
			// 
			this.cCalcMassFlow.DataPropertyName = "CalcMixMassFlowText";
			resources.ApplyResources(this.cCalcMassFlow, "cCalcMassFlow");
			this.cCalcMassFlow.Name = "cCalcMassFlow";
			this.cCalcMassFlow.ReadOnly = true;
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.gbFeed);
			this.panel1.Name = "panel1";
			// 
			// MultiMixerProperties
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.feedMassFlowUnitControl);
			this.Name = "MultiMixerProperties";
			this.Leave += new System.EventHandler(this.MultiMixerProperties_Leave);
			this.Controls.SetChildIndex(this.descriptionTextBox, 0);
			this.Controls.SetChildIndex(this.PropertyName, 0);
			this.Controls.SetChildIndex(this.feedMassFlowUnitControl, 0);
			this.Controls.SetChildIndex(this.panel1, 0);
			this.gbFeed.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dgvFeeds)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.bsFeeds)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Button removeButton;
		private UnitControl feedMassFlowUnitControl;
		private System.Windows.Forms.Button bMoveUp;
		private System.Windows.Forms.Button bAdd;
		private System.Windows.Forms.Button bEdit;
		private System.Windows.Forms.Button bMoveDown;
		private System.Windows.Forms.GroupBox gbFeed;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.DataGridView dgvFeeds;
		private System.Windows.Forms.BindingSource bsFeeds;
		private System.Windows.Forms.DataGridViewTextBoxColumn cName;
		private System.Windows.Forms.DataGridViewTextBoxColumn cMassFlow;
		private System.Windows.Forms.DataGridViewTextBoxColumn cCalcMassFlow;
	}
}
