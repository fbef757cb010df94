namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
  #region namespaces


  #endregion

  public partial class FBFeedManifoldProperties
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FBFeedManifoldProperties));
      this.decFurnaceBank = new DatumEditorCtrl();
      this.bReconfigure = new System.Windows.Forms.Button();
      this.lNoFurnaceBank = new System.Windows.Forms.Label();
      this.bEditLineUps = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // descriptionTextBox
      // 
      resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
      // 
      // decFurnaceBank
      // 
      resources.ApplyResources(this.decFurnaceBank, "decFurnaceBank");
      this.decFurnaceBank.CurrentDisplayMode = DisplayMode.Edit;
      this.decFurnaceBank.CurrentEditMode = EditModes.Design;
      this.decFurnaceBank.Filter = EditorFilter.DesignTime;
      this.decFurnaceBank.FlowsheetModel = null;
      this.decFurnaceBank.MultiKey = false;
      this.decFurnaceBank.Name = "decFurnaceBank";
      this.decFurnaceBank.PrimaryKey = null;
      this.decFurnaceBank.RootCollection = null;
      this.decFurnaceBank.SelectedKey = null;
      // 
      // bReconfigure
      // 
      resources.ApplyResources(this.bReconfigure, "bReconfigure");
      this.bReconfigure.Name = "bReconfigure";
      this.bReconfigure.UseVisualStyleBackColor = true;
      this.bReconfigure.Click += new System.EventHandler(this.bReconfigure_Click);
      // 
      // lNoFurnaceBank
      // 
      resources.ApplyResources(this.lNoFurnaceBank, "lNoFurnaceBank");
      this.lNoFurnaceBank.ForeColor = System.Drawing.Color.Red;
      this.lNoFurnaceBank.Name = "lNoFurnaceBank";
      // 
      // bEditLineUps
      // 
      resources.ApplyResources(this.bEditLineUps, "bEditLineUps");
      this.bEditLineUps.Name = "bEditLineUps";
      this.bEditLineUps.UseVisualStyleBackColor = true;
      this.bEditLineUps.Click += new System.EventHandler(this.bEditLineUps_Click);
      // 
      // FBFeedManifoldProperties
      // 
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.bEditLineUps);
      this.Controls.Add(this.decFurnaceBank);
      this.Controls.Add(this.bReconfigure);
      this.Controls.Add(this.lNoFurnaceBank);
      this.Name = "FBFeedManifoldProperties";
      this.Controls.SetChildIndex(this.lNoFurnaceBank, 0);
      this.Controls.SetChildIndex(this.bReconfigure, 0);
      this.Controls.SetChildIndex(this.decFurnaceBank, 0);
      this.Controls.SetChildIndex(this.PropertyName, 0);
      this.Controls.SetChildIndex(this.descriptionTextBox, 0);
      this.Controls.SetChildIndex(this.bEditLineUps, 0);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private DatumEditorCtrl decFurnaceBank;
    private System.Windows.Forms.Button bReconfigure;
    private System.Windows.Forms.Label lNoFurnaceBank;
    private System.Windows.Forms.Button bEditLineUps;
  }
}
