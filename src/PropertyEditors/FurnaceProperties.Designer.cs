namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
  #region namespaces


  #endregion

  public partial class FurnaceProperties
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FurnaceProperties));
      this.decFurnace = new DatumEditorCtrl();
      this.bReconfigure = new System.Windows.Forms.Button();
      this.outputStreamLabel = new System.Windows.Forms.Label();
      this.outputStreamComboBox = new System.Windows.Forms.ComboBox();
      this.panel1 = new System.Windows.Forms.Panel();
      this.pOutputStream = new System.Windows.Forms.Panel();
      this.checkFeedButton = new System.Windows.Forms.Button();
      this.contextMenuCompositions = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.tsmiCheckFeedstockBlends = new System.Windows.Forms.ToolStripMenuItem();
      this.tsmiCheckFeedstockAll = new System.Windows.Forms.ToolStripMenuItem();
      this.tsmiCheckProduct = new System.Windows.Forms.ToolStripMenuItem();
      this.panel1.SuspendLayout();
      this.pOutputStream.SuspendLayout();
      this.contextMenuCompositions.SuspendLayout();
      this.SuspendLayout();
      // 
      // descriptionTextBox
      // 
      resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
      // 
      // decFurnace
      // 
      this.decFurnace.CurrentDisplayMode = DisplayMode.Edit;
      this.decFurnace.CurrentEditMode = EditModes.Design;
      resources.ApplyResources(this.decFurnace, "decFurnace");
      this.decFurnace.Filter = EditorFilter.DesignTime;
      this.decFurnace.FlowsheetModel = null;
      this.decFurnace.MultiKey = false;
      this.decFurnace.Name = "decFurnace";
      this.decFurnace.PrimaryKey = null;
      this.decFurnace.RootCollection = null;
      this.decFurnace.SelectedKey = null;
      // 
      // bReconfigure
      // 
      resources.ApplyResources(this.bReconfigure, "bReconfigure");
      this.bReconfigure.Name = "bReconfigure";
      this.bReconfigure.UseVisualStyleBackColor = true;
      this.bReconfigure.Click += new System.EventHandler(this.bReconfigure_Click);
      // 
      // outputStreamLabel
      // 
      resources.ApplyResources(this.outputStreamLabel, "outputStreamLabel");
      this.outputStreamLabel.Name = "outputStreamLabel";
      // 
      // outputStreamComboBox
      // 
      this.outputStreamComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.outputStreamComboBox.FormattingEnabled = true;
      resources.ApplyResources(this.outputStreamComboBox, "outputStreamComboBox");
      this.outputStreamComboBox.Name = "outputStreamComboBox";
      this.outputStreamComboBox.SelectedIndexChanged += new System.EventHandler(this.outputStreamComboBox_SelectedIndexChanged);
      // 
      // panel1
      // 
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.Controls.Add(this.decFurnace);
      this.panel1.Controls.Add(this.pOutputStream);
      this.panel1.Name = "panel1";
      // 
      // pOutputStream
      // 
      this.pOutputStream.Controls.Add(this.outputStreamLabel);
      this.pOutputStream.Controls.Add(this.outputStreamComboBox);
      resources.ApplyResources(this.pOutputStream, "pOutputStream");
      this.pOutputStream.Name = "pOutputStream";
      // 
      // checkFeedButton
      // 
      resources.ApplyResources(this.checkFeedButton, "checkFeedButton");
      this.checkFeedButton.Image = Properties.Resources.DropDownArrow;
      this.checkFeedButton.Name = "checkFeedButton";
      this.checkFeedButton.UseVisualStyleBackColor = true;
      this.checkFeedButton.Click += new System.EventHandler(this.checkFeedButton_Click);
      // 
      // contextMenuCompositions
      // 
      this.contextMenuCompositions.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiCheckFeedstockBlends,
            this.tsmiCheckFeedstockAll,
            this.tsmiCheckProduct});
      this.contextMenuCompositions.Name = "contextMenuStrip1";
      resources.ApplyResources(this.contextMenuCompositions, "contextMenuCompositions");
      // 
      // tsmiCheckFeedstockBlends
      // 
      this.tsmiCheckFeedstockBlends.Name = "tsmiCheckFeedstockBlends";
      resources.ApplyResources(this.tsmiCheckFeedstockBlends, "tsmiCheckFeedstockBlends");
      this.tsmiCheckFeedstockBlends.Click += new System.EventHandler(this.tsmiCheckFeedstockBlends_Click);
      // 
      // tsmiCheckFeedstockAll
      // 
      this.tsmiCheckFeedstockAll.Name = "tsmiCheckFeedstockAll";
      resources.ApplyResources(this.tsmiCheckFeedstockAll, "tsmiCheckFeedstockAll");
      this.tsmiCheckFeedstockAll.Click += new System.EventHandler(this.tsmiCheckFeedstockAll_Click);
      // 
      // tsmiCheckProduct
      // 
      this.tsmiCheckProduct.Name = "tsmiCheckProduct";
      resources.ApplyResources(this.tsmiCheckProduct, "tsmiCheckProduct");
      this.tsmiCheckProduct.Click += new System.EventHandler(this.tsmiCheckProduct_Click);
      // 
      // FurnaceProperties
      // 
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.panel1);
      this.Controls.Add(this.bReconfigure);
      this.Controls.Add(this.checkFeedButton);
      this.Name = "FurnaceProperties";
      this.Controls.SetChildIndex(this.checkFeedButton, 0);
      this.Controls.SetChildIndex(this.bReconfigure, 0);
      this.Controls.SetChildIndex(this.panel1, 0);
      this.Controls.SetChildIndex(this.PropertyName, 0);
      this.Controls.SetChildIndex(this.descriptionTextBox, 0);
      this.panel1.ResumeLayout(false);
      this.pOutputStream.ResumeLayout(false);
      this.pOutputStream.PerformLayout();
      this.contextMenuCompositions.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private DatumEditorCtrl decFurnace;
    private System.Windows.Forms.Button bReconfigure;
    private System.Windows.Forms.Label outputStreamLabel;
    private System.Windows.Forms.ComboBox outputStreamComboBox;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Panel pOutputStream;
    private System.Windows.Forms.Button checkFeedButton;
    private System.Windows.Forms.ContextMenuStrip contextMenuCompositions;
    private System.Windows.Forms.ToolStripMenuItem tsmiCheckFeedstockBlends;
    private System.Windows.Forms.ToolStripMenuItem tsmiCheckFeedstockAll;
    private System.Windows.Forms.ToolStripMenuItem tsmiCheckProduct;
  }
}
