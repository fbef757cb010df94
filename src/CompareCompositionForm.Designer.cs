namespace BelneLia.Ethylene.Downstream
{
  partial class CompareCompositionForm
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose( bool disposing )
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( CompareCompositionForm ) );
      this.statusStrip1 = new System.Windows.Forms.StatusStrip();
      this.StatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
      this.tabControl1 = new System.Windows.Forms.TabControl();
      this.tabPage2 = new System.Windows.Forms.TabPage();
      this.MatchList = new System.Windows.Forms.ListView();
      this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
      this.tabPage3 = new System.Windows.Forms.TabPage();
      this.ComponentList = new System.Windows.Forms.ListView();
      this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
      this.panel1 = new System.Windows.Forms.Panel();
      this.NumberPlots = new System.Windows.Forms.NumericUpDown();
      this.UpdateButton = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.closestPlot = new BelneLia.ProcessTools.Plotter.AxPlotContainer();
      this.statusStrip1.SuspendLayout();
      this.tabControl1.SuspendLayout();
      this.tabPage2.SuspendLayout();
      this.tabPage3.SuspendLayout();
      this.panel1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize) (this.NumberPlots)).BeginInit();
      ((System.ComponentModel.ISupportInitialize) (this.closestPlot)).BeginInit();
      this.SuspendLayout();
      // 
      // statusStrip1
      // 
      this.statusStrip1.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.StatusLabel} );
      resources.ApplyResources( this.statusStrip1, "statusStrip1" );
      this.statusStrip1.Name = "statusStrip1";
      // 
      // StatusLabel
      // 
      this.StatusLabel.Name = "StatusLabel";
      resources.ApplyResources( this.StatusLabel, "StatusLabel" );
      // 
      // tabControl1
      // 
      this.tabControl1.Controls.Add( this.tabPage2 );
      this.tabControl1.Controls.Add( this.tabPage3 );
      resources.ApplyResources( this.tabControl1, "tabControl1" );
      this.tabControl1.Name = "tabControl1";
      this.tabControl1.SelectedIndex = 0;
      this.tabControl1.SelectedIndexChanged += new System.EventHandler( this.tabControl1_SelectedIndexChanged );
      // 
      // tabPage2
      // 
      this.tabPage2.Controls.Add( this.MatchList );
      resources.ApplyResources( this.tabPage2, "tabPage2" );
      this.tabPage2.Name = "tabPage2";
      this.tabPage2.UseVisualStyleBackColor = true;
      // 
      // MatchList
      // 
      this.MatchList.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2} );
      resources.ApplyResources( this.MatchList, "MatchList" );
      this.MatchList.FullRowSelect = true;
      this.MatchList.MultiSelect = false;
      this.MatchList.Name = "MatchList";
      this.MatchList.UseCompatibleStateImageBehavior = false;
      this.MatchList.View = System.Windows.Forms.View.Details;
      // 
      // columnHeader1
      // 
      resources.ApplyResources( this.columnHeader1, "columnHeader1" );
      // 
      // columnHeader2
      // 
      resources.ApplyResources( this.columnHeader2, "columnHeader2" );
      // 
      // tabPage3
      // 
      this.tabPage3.Controls.Add( this.ComponentList );
      this.tabPage3.Controls.Add( this.panel1 );
      resources.ApplyResources( this.tabPage3, "tabPage3" );
      this.tabPage3.Name = "tabPage3";
      this.tabPage3.UseVisualStyleBackColor = true;
      // 
      // ComponentList
      // 
      resources.ApplyResources( this.ComponentList, "ComponentList" );
      this.ComponentList.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.ComponentList.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5,
            this.columnHeader6} );
      this.ComponentList.FullRowSelect = true;
      this.ComponentList.MultiSelect = false;
      this.ComponentList.Name = "ComponentList";
      this.ComponentList.UseCompatibleStateImageBehavior = false;
      this.ComponentList.View = System.Windows.Forms.View.Details;
      this.ComponentList.SelectedIndexChanged += new System.EventHandler( this.ComponentList_SelectedIndexChanged );
      // 
      // columnHeader5
      // 
      resources.ApplyResources( this.columnHeader5, "columnHeader5" );
      // 
      // columnHeader6
      // 
      resources.ApplyResources( this.columnHeader6, "columnHeader6" );
      // 
      // panel1
      // 
      this.panel1.Controls.Add( this.NumberPlots );
      this.panel1.Controls.Add( this.UpdateButton );
      this.panel1.Controls.Add( this.label1 );
      this.panel1.Controls.Add( this.closestPlot );
      resources.ApplyResources( this.panel1, "panel1" );
      this.panel1.Name = "panel1";
      // 
      // NumberPlots
      // 
      resources.ApplyResources( this.NumberPlots, "NumberPlots" );
      this.NumberPlots.Maximum = new decimal( new int[] {
            36,
            0,
            0,
            0} );
      this.NumberPlots.Minimum = new decimal( new int[] {
            4,
            0,
            0,
            0} );
      this.NumberPlots.Name = "NumberPlots";
      this.NumberPlots.Value = new decimal( new int[] {
            16,
            0,
            0,
            0} );
      // 
      // UpdateButton
      // 
      resources.ApplyResources( this.UpdateButton, "UpdateButton" );
      this.UpdateButton.Name = "UpdateButton";
      this.UpdateButton.UseVisualStyleBackColor = true;
      this.UpdateButton.Click += new System.EventHandler( this.UpdateButton_Click );
      // 
      // label1
      // 
      resources.ApplyResources( this.label1, "label1" );
      this.label1.Name = "label1";
      // 
      // closestPlot
      // 
      resources.ApplyResources( this.closestPlot, "closestPlot" );
      this.closestPlot.Name = "closestPlot";
      this.closestPlot.OcxState = ((System.Windows.Forms.AxHost.State) (resources.GetObject( "closestPlot.OcxState" )));
      // 
      // CompareCompositionForm
      // 
      resources.ApplyResources( this, "$this" );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add( this.tabControl1 );
      this.Controls.Add( this.statusStrip1 );
      this.Name = "CompareCompositionForm";
      this.Shown += new System.EventHandler( this.CompareCompositionForm_Shown );
      this.statusStrip1.ResumeLayout( false );
      this.statusStrip1.PerformLayout();
      this.tabControl1.ResumeLayout( false );
      this.tabPage2.ResumeLayout( false );
      this.tabPage3.ResumeLayout( false );
      this.panel1.ResumeLayout( false );
      this.panel1.PerformLayout();
      ((System.ComponentModel.ISupportInitialize) (this.NumberPlots)).EndInit();
      ((System.ComponentModel.ISupportInitialize) (this.closestPlot)).EndInit();
      this.ResumeLayout( false );
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.StatusStrip statusStrip1;
    private System.Windows.Forms.ToolStripStatusLabel StatusLabel;
    private System.Windows.Forms.TabControl tabControl1;
    private System.Windows.Forms.TabPage tabPage2;
    private System.Windows.Forms.ListView MatchList;
    private System.Windows.Forms.ColumnHeader columnHeader1;
    private System.Windows.Forms.ColumnHeader columnHeader2;
    private System.Windows.Forms.TabPage tabPage3;
    private System.Windows.Forms.Panel panel1;
    private BelneLia.ProcessTools.Plotter.AxPlotContainer closestPlot;
    private System.Windows.Forms.ListView ComponentList;
    private System.Windows.Forms.ColumnHeader columnHeader5;
    private System.Windows.Forms.ColumnHeader columnHeader6;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button UpdateButton;
    private System.Windows.Forms.NumericUpDown NumberPlots;
  }
}
