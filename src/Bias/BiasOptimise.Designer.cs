namespace BelneLia.Ethylene.Downstream.Bias
{
  partial class BiasOptimise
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

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BiasOptimise));
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
      this.buttonNext = new System.Windows.Forms.Button();
      this.imageList1 = new System.Windows.Forms.ImageList(this.components);
      this.buttonFinish = new System.Windows.Forms.Button();
      this.buttonHelp = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.tabControl = new System.Windows.Forms.TabControl();
      this.tpWelcome = new System.Windows.Forms.TabPage();
      this.label2 = new System.Windows.Forms.Label();
      this.tpOutputs = new System.Windows.Forms.TabPage();
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.outputTree = new System.Windows.Forms.TreeView();
      this.outputListBox = new System.Windows.Forms.ListBox();
      this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
      this.addTargetButton = new System.Windows.Forms.Button();
      this.removeTargetButton = new System.Windows.Forms.Button();
      this.label3 = new System.Windows.Forms.Label();
      this.tpSelectBias = new System.Windows.Forms.TabPage();
      this.biasCheckedListBox = new System.Windows.Forms.CheckedListBox();
      this.selectNoBiasButton = new System.Windows.Forms.Button();
      this.selectAllBiasButton = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.tpCases = new System.Windows.Forms.TabPage();
      this.selectNoCaseButton = new System.Windows.Forms.Button();
      this.selectAllCaseButton = new System.Windows.Forms.Button();
      this.caseCheckedListBox = new System.Windows.Forms.CheckedListBox();
      this.label5 = new System.Windows.Forms.Label();
      this.tpPrepareKeys = new System.Windows.Forms.TabPage();
      this.updateValueProgressBox = new BelneLia.Common.Library.ProgressBox();
      this.updateValuesButton = new System.Windows.Forms.Button();
      this.label8 = new System.Windows.Forms.Label();
      this.tpTarget = new System.Windows.Forms.TabPage();
      this.targetGridView = new System.Windows.Forms.DataGridView();
      this.EquipmentColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.DatumColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.UnitsColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.label4 = new System.Windows.Forms.Label();
      this.tpOptions = new System.Windows.Forms.TabPage();
      this.label10 = new System.Windows.Forms.Label();
      this.rangeNumericUpDown = new System.Windows.Forms.NumericUpDown();
      this.label9 = new System.Windows.Forms.Label();
      this.optimiseButton = new System.Windows.Forms.Button();
      this.label7 = new System.Windows.Forms.Label();
      this.furnacesShareCheckBox = new System.Windows.Forms.CheckBox();
      this.furnaceTypesShareCheckBox = new System.Windows.Forms.CheckBox();
      this.label6 = new System.Windows.Forms.Label();
      this.tpOptimisationComplete = new System.Windows.Forms.TabPage();
      this.label11 = new System.Windows.Forms.Label();
      this.titleLabel = new System.Windows.Forms.Label();
      this.sidePanel = new System.Windows.Forms.Panel();
      this.buttonPrevious = new System.Windows.Forms.Button();
      this.buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
      this.wizardProgressBox = new BelneLia.Common.Library.ProgressBox();
      this.topPanel = new System.Windows.Forms.Panel();
      this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.tabControl.SuspendLayout();
      this.tpWelcome.SuspendLayout();
      this.tpOutputs.SuspendLayout();
      this.tableLayoutPanel1.SuspendLayout();
      this.flowLayoutPanel3.SuspendLayout();
      this.tpSelectBias.SuspendLayout();
      this.tpCases.SuspendLayout();
      this.tpPrepareKeys.SuspendLayout();
      this.tpTarget.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.targetGridView)).BeginInit();
      this.tpOptions.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.rangeNumericUpDown)).BeginInit();
      this.tpOptimisationComplete.SuspendLayout();
      this.buttonPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // buttonNext
      // 
      this.buttonNext.BackColor = System.Drawing.SystemColors.ButtonFace;
      resources.ApplyResources(this.buttonNext, "buttonNext");
      this.buttonNext.ImageList = this.imageList1;
      this.buttonNext.Name = "buttonNext";
      this.buttonNext.UseVisualStyleBackColor = false;
      this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
      // 
      // imageList1
      // 
      this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
      this.imageList1.TransparentColor = System.Drawing.Color.Fuchsia;
      this.imageList1.Images.SetKeyName(0, "BuilderDialog_add.bmp");
      this.imageList1.Images.SetKeyName(1, "BuilderDialog_remove.bmp");
      // 
      // buttonFinish
      // 
      this.buttonFinish.BackColor = System.Drawing.SystemColors.ButtonFace;
      resources.ApplyResources(this.buttonFinish, "buttonFinish");
      this.buttonFinish.Name = "buttonFinish";
      this.buttonFinish.UseVisualStyleBackColor = false;
      this.buttonFinish.Click += new System.EventHandler(this.buttonFinish_Click);
      // 
      // buttonHelp
      // 
      this.buttonHelp.BackColor = System.Drawing.SystemColors.ButtonFace;
      resources.ApplyResources(this.buttonHelp, "buttonHelp");
      this.buttonHelp.Name = "buttonHelp";
      this.buttonHelp.UseVisualStyleBackColor = false;
      // 
      // buttonCancel
      // 
      this.buttonCancel.BackColor = System.Drawing.SystemColors.ButtonFace;
      resources.ApplyResources(this.buttonCancel, "buttonCancel");
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.UseVisualStyleBackColor = false;
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // tabControl
      // 
      resources.ApplyResources(this.tabControl, "tabControl");
      this.tabControl.Controls.Add(this.tpWelcome);
      this.tabControl.Controls.Add(this.tpOutputs);
      this.tabControl.Controls.Add(this.tpSelectBias);
      this.tabControl.Controls.Add(this.tpCases);
      this.tabControl.Controls.Add(this.tpPrepareKeys);
      this.tabControl.Controls.Add(this.tpTarget);
      this.tabControl.Controls.Add(this.tpOptions);
      this.tabControl.Controls.Add(this.tpOptimisationComplete);
      this.tabControl.Name = "tabControl";
      this.tabControl.SelectedIndex = 0;
      this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
      // 
      // tpWelcome
      // 
      this.tpWelcome.Controls.Add(this.label2);
      resources.ApplyResources(this.tpWelcome, "tpWelcome");
      this.tpWelcome.Name = "tpWelcome";
      this.tpWelcome.UseVisualStyleBackColor = true;
      this.tpWelcome.Enter += new System.EventHandler(this.tpWelcomeCheck);
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.Name = "label2";
      // 
      // tpOutputs
      // 
      this.tpOutputs.Controls.Add(this.tableLayoutPanel1);
      this.tpOutputs.Controls.Add(this.label3);
      resources.ApplyResources(this.tpOutputs, "tpOutputs");
      this.tpOutputs.Name = "tpOutputs";
      this.tpOutputs.UseVisualStyleBackColor = true;
      this.tpOutputs.Enter += new System.EventHandler(this.tpOutputsCheck);
      // 
      // tableLayoutPanel1
      // 
      resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
      this.tableLayoutPanel1.Controls.Add(this.outputTree, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.outputListBox, 2, 0);
      this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel3, 1, 0);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      // 
      // outputTree
      // 
      resources.ApplyResources(this.outputTree, "outputTree");
      this.outputTree.Name = "outputTree";
      this.outputTree.DoubleClick += new System.EventHandler(this.addTargetButton_Click);
      this.outputTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.outputTree_AfterSelect);
      // 
      // outputListBox
      // 
      resources.ApplyResources(this.outputListBox, "outputListBox");
      this.outputListBox.FormattingEnabled = true;
      this.outputListBox.Name = "outputListBox";
      this.outputListBox.DoubleClick += new System.EventHandler(this.removeTargetButton_Click);
      // 
      // flowLayoutPanel3
      // 
      resources.ApplyResources(this.flowLayoutPanel3, "flowLayoutPanel3");
      this.flowLayoutPanel3.Controls.Add(this.addTargetButton);
      this.flowLayoutPanel3.Controls.Add(this.removeTargetButton);
      this.flowLayoutPanel3.Name = "flowLayoutPanel3";
      // 
      // addTargetButton
      // 
      resources.ApplyResources(this.addTargetButton, "addTargetButton");
      this.addTargetButton.Name = "addTargetButton";
      this.addTargetButton.UseVisualStyleBackColor = true;
      this.addTargetButton.Click += new System.EventHandler(this.addTargetButton_Click);
      // 
      // removeTargetButton
      // 
      resources.ApplyResources(this.removeTargetButton, "removeTargetButton");
      this.removeTargetButton.Name = "removeTargetButton";
      this.removeTargetButton.UseVisualStyleBackColor = true;
      this.removeTargetButton.Click += new System.EventHandler(this.removeTargetButton_Click);
      // 
      // label3
      // 
      resources.ApplyResources(this.label3, "label3");
      this.label3.Name = "label3";
      // 
      // tpSelectBias
      // 
      this.tpSelectBias.Controls.Add(this.biasCheckedListBox);
      this.tpSelectBias.Controls.Add(this.selectNoBiasButton);
      this.tpSelectBias.Controls.Add(this.selectAllBiasButton);
      this.tpSelectBias.Controls.Add(this.label1);
      resources.ApplyResources(this.tpSelectBias, "tpSelectBias");
      this.tpSelectBias.Name = "tpSelectBias";
      this.tpSelectBias.UseVisualStyleBackColor = true;
      this.tpSelectBias.Enter += new System.EventHandler(this.tpSelectBiasCheck);
      // 
      // biasCheckedListBox
      // 
      resources.ApplyResources(this.biasCheckedListBox, "biasCheckedListBox");
      this.biasCheckedListBox.CheckOnClick = true;
      this.biasCheckedListBox.FormattingEnabled = true;
      this.biasCheckedListBox.Name = "biasCheckedListBox";
      this.biasCheckedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.biasCheckedListBox_ItemCheck);
      this.biasCheckedListBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.biasCheckedListBox_MouseUp);
      this.biasCheckedListBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.biasCheckedListBox_KeyUp);
      // 
      // selectNoBiasButton
      // 
      resources.ApplyResources(this.selectNoBiasButton, "selectNoBiasButton");
      this.selectNoBiasButton.Name = "selectNoBiasButton";
      this.selectNoBiasButton.UseVisualStyleBackColor = true;
      this.selectNoBiasButton.Click += new System.EventHandler(this.selectNoBiasButton_Click);
      // 
      // selectAllBiasButton
      // 
      resources.ApplyResources(this.selectAllBiasButton, "selectAllBiasButton");
      this.selectAllBiasButton.Name = "selectAllBiasButton";
      this.selectAllBiasButton.UseVisualStyleBackColor = true;
      this.selectAllBiasButton.Click += new System.EventHandler(this.selectAllBiasButton_Click);
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.Name = "label1";
      // 
      // tpCases
      // 
      this.tpCases.Controls.Add(this.selectNoCaseButton);
      this.tpCases.Controls.Add(this.selectAllCaseButton);
      this.tpCases.Controls.Add(this.caseCheckedListBox);
      this.tpCases.Controls.Add(this.label5);
      resources.ApplyResources(this.tpCases, "tpCases");
      this.tpCases.Name = "tpCases";
      this.tpCases.UseVisualStyleBackColor = true;
      this.tpCases.Enter += new System.EventHandler(this.tpCasesCheck);
      // 
      // selectNoCaseButton
      // 
      resources.ApplyResources(this.selectNoCaseButton, "selectNoCaseButton");
      this.selectNoCaseButton.Name = "selectNoCaseButton";
      this.selectNoCaseButton.UseVisualStyleBackColor = true;
      this.selectNoCaseButton.Click += new System.EventHandler(this.selectNoCaseButton_Click);
      // 
      // selectAllCaseButton
      // 
      resources.ApplyResources(this.selectAllCaseButton, "selectAllCaseButton");
      this.selectAllCaseButton.Name = "selectAllCaseButton";
      this.selectAllCaseButton.UseVisualStyleBackColor = true;
      this.selectAllCaseButton.Click += new System.EventHandler(this.selectAllCase_Click);
      // 
      // caseCheckedListBox
      // 
      resources.ApplyResources(this.caseCheckedListBox, "caseCheckedListBox");
      this.caseCheckedListBox.CheckOnClick = true;
      this.caseCheckedListBox.FormattingEnabled = true;
      this.caseCheckedListBox.Name = "caseCheckedListBox";
      this.caseCheckedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.caseCheckedListBox_ItemCheck);
      this.caseCheckedListBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.caseCheckedListBox_MouseUp);
      this.caseCheckedListBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.caseCheckedListBox_KeyUp);
      // 
      // label5
      // 
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      // 
      // tpPrepareKeys
      // 
      this.tpPrepareKeys.Controls.Add(this.updateValueProgressBox);
      this.tpPrepareKeys.Controls.Add(this.updateValuesButton);
      this.tpPrepareKeys.Controls.Add(this.label8);
      resources.ApplyResources(this.tpPrepareKeys, "tpPrepareKeys");
      this.tpPrepareKeys.Name = "tpPrepareKeys";
      this.tpPrepareKeys.UseVisualStyleBackColor = true;
      this.tpPrepareKeys.Enter += new System.EventHandler(this.tpPrepareKeysCheck);
      // 
      // updateValueProgressBox
      // 
      resources.ApplyResources(this.updateValueProgressBox, "updateValueProgressBox");
      this.updateValueProgressBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.updateValueProgressBox.LineColour = System.Drawing.Color.Blue;
      this.updateValueProgressBox.Name = "updateValueProgressBox";
      this.updateValueProgressBox.Upper = 0D;
      // 
      // updateValuesButton
      // 
      resources.ApplyResources(this.updateValuesButton, "updateValuesButton");
      this.updateValuesButton.Name = "updateValuesButton";
      this.updateValuesButton.UseVisualStyleBackColor = true;
      this.updateValuesButton.Click += new System.EventHandler(this.updateValuesButton_Click);
      // 
      // label8
      // 
      resources.ApplyResources(this.label8, "label8");
      this.label8.Name = "label8";
      // 
      // tpTarget
      // 
      this.tpTarget.Controls.Add(this.targetGridView);
      this.tpTarget.Controls.Add(this.label4);
      resources.ApplyResources(this.tpTarget, "tpTarget");
      this.tpTarget.Name = "tpTarget";
      this.tpTarget.UseVisualStyleBackColor = true;
      this.tpTarget.Enter += new System.EventHandler(this.tpTargetCheck);
      // 
      // targetGridView
      // 
      this.targetGridView.AllowUserToAddRows = false;
      this.targetGridView.AllowUserToDeleteRows = false;
      this.targetGridView.AllowUserToResizeRows = false;
      resources.ApplyResources(this.targetGridView, "targetGridView");
      this.targetGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
      dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
      dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
      dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
      dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      this.targetGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
      this.targetGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.targetGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.EquipmentColumn,
            this.DatumColumn,
            this.UnitsColumn});
      dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
      dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
      dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
      dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
      this.targetGridView.DefaultCellStyle = dataGridViewCellStyle2;
      this.targetGridView.MultiSelect = false;
      this.targetGridView.Name = "targetGridView";
      this.targetGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
      this.targetGridView.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.targetGridView_CellValidating);
      // 
      // EquipmentColumn
      // 
      this.EquipmentColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
      dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.ControlLight;
      this.EquipmentColumn.DefaultCellStyle = dataGridViewCellStyle3;
      resources.ApplyResources(this.EquipmentColumn, "EquipmentColumn");
      this.EquipmentColumn.Name = "EquipmentColumn";
      this.EquipmentColumn.ReadOnly = true;
      // 
      // DatumColumn
      // 
      this.DatumColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
      dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.ControlLight;
      this.DatumColumn.DefaultCellStyle = dataGridViewCellStyle4;
      resources.ApplyResources(this.DatumColumn, "DatumColumn");
      this.DatumColumn.Name = "DatumColumn";
      this.DatumColumn.ReadOnly = true;
      // 
      // UnitsColumn
      // 
      this.UnitsColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
      dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.ControlLight;
      this.UnitsColumn.DefaultCellStyle = dataGridViewCellStyle5;
      resources.ApplyResources(this.UnitsColumn, "UnitsColumn");
      this.UnitsColumn.Name = "UnitsColumn";
      this.UnitsColumn.ReadOnly = true;
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // tpOptions
      // 
      this.tpOptions.Controls.Add(this.label10);
      this.tpOptions.Controls.Add(this.rangeNumericUpDown);
      this.tpOptions.Controls.Add(this.label9);
      this.tpOptions.Controls.Add(this.optimiseButton);
      this.tpOptions.Controls.Add(this.label7);
      this.tpOptions.Controls.Add(this.furnacesShareCheckBox);
      this.tpOptions.Controls.Add(this.furnaceTypesShareCheckBox);
      this.tpOptions.Controls.Add(this.label6);
      resources.ApplyResources(this.tpOptions, "tpOptions");
      this.tpOptions.Name = "tpOptions";
      this.tpOptions.UseVisualStyleBackColor = true;
      this.tpOptions.Enter += new System.EventHandler(this.tpOptions_Enter);
      // 
      // label10
      // 
      resources.ApplyResources(this.label10, "label10");
      this.label10.Name = "label10";
      // 
      // rangeNumericUpDown
      // 
      resources.ApplyResources(this.rangeNumericUpDown, "rangeNumericUpDown");
      this.rangeNumericUpDown.Maximum = new decimal(new int[] {
            50,
            0,
            0,
            0});
      this.rangeNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this.rangeNumericUpDown.Name = "rangeNumericUpDown";
      this.rangeNumericUpDown.Value = new decimal(new int[] {
            20,
            0,
            0,
            0});
      // 
      // label9
      // 
      resources.ApplyResources(this.label9, "label9");
      this.label9.Name = "label9";
      // 
      // optimiseButton
      // 
      resources.ApplyResources(this.optimiseButton, "optimiseButton");
      this.optimiseButton.Name = "optimiseButton";
      this.optimiseButton.UseVisualStyleBackColor = true;
      this.optimiseButton.Click += new System.EventHandler(this.optimiseButton_Click);
      // 
      // label7
      // 
      resources.ApplyResources(this.label7, "label7");
      this.label7.Name = "label7";
      // 
      // furnacesShareCheckBox
      // 
      resources.ApplyResources(this.furnacesShareCheckBox, "furnacesShareCheckBox");
      this.furnacesShareCheckBox.Name = "furnacesShareCheckBox";
      this.furnacesShareCheckBox.UseVisualStyleBackColor = true;
      // 
      // furnaceTypesShareCheckBox
      // 
      resources.ApplyResources(this.furnaceTypesShareCheckBox, "furnaceTypesShareCheckBox");
      this.furnaceTypesShareCheckBox.Name = "furnaceTypesShareCheckBox";
      this.furnaceTypesShareCheckBox.UseVisualStyleBackColor = true;
      // 
      // label6
      // 
      resources.ApplyResources(this.label6, "label6");
      this.label6.Name = "label6";
      // 
      // tpOptimisationComplete
      // 
      this.tpOptimisationComplete.Controls.Add(this.label11);
      resources.ApplyResources(this.tpOptimisationComplete, "tpOptimisationComplete");
      this.tpOptimisationComplete.Name = "tpOptimisationComplete";
      this.tpOptimisationComplete.UseVisualStyleBackColor = true;
      this.tpOptimisationComplete.Enter += new System.EventHandler(this.tpOptimisationComplete_Enter);
      // 
      // label11
      // 
      resources.ApplyResources(this.label11, "label11");
      this.label11.Name = "label11";
      // 
      // titleLabel
      // 
      resources.ApplyResources(this.titleLabel, "titleLabel");
      this.titleLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.titleLabel.ForeColor = System.Drawing.SystemColors.MenuHighlight;
      this.titleLabel.Name = "titleLabel";
      // 
      // sidePanel
      // 
      this.sidePanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
      resources.ApplyResources(this.sidePanel, "sidePanel");
      this.sidePanel.Name = "sidePanel";
      // 
      // buttonPrevious
      // 
      this.buttonPrevious.BackColor = System.Drawing.SystemColors.ButtonFace;
      resources.ApplyResources(this.buttonPrevious, "buttonPrevious");
      this.buttonPrevious.ImageList = this.imageList1;
      this.buttonPrevious.Name = "buttonPrevious";
      this.buttonPrevious.UseVisualStyleBackColor = false;
      this.buttonPrevious.Click += new System.EventHandler(this.buttonPrevious_Click);
      // 
      // buttonPanel
      // 
      resources.ApplyResources(this.buttonPanel, "buttonPanel");
      this.buttonPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
      this.buttonPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.buttonPanel.Controls.Add(this.buttonPrevious);
      this.buttonPanel.Controls.Add(this.buttonNext);
      this.buttonPanel.Controls.Add(this.buttonFinish);
      this.buttonPanel.Controls.Add(this.buttonHelp);
      this.buttonPanel.Controls.Add(this.buttonCancel);
      this.buttonPanel.Controls.Add(this.wizardProgressBox);
      this.buttonPanel.Name = "buttonPanel";
      // 
      // wizardProgressBox
      // 
      resources.ApplyResources(this.wizardProgressBox, "wizardProgressBox");
      this.wizardProgressBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.wizardProgressBox.LineColour = System.Drawing.Color.Blue;
      this.wizardProgressBox.Name = "wizardProgressBox";
      this.wizardProgressBox.Upper = 0D;
      // 
      // topPanel
      // 
      this.topPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
      resources.ApplyResources(this.topPanel, "topPanel");
      this.topPanel.Name = "topPanel";
      // 
      // dataGridViewTextBoxColumn1
      // 
      resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
      this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
      // 
      // dataGridViewTextBoxColumn2
      // 
      resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
      this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
      // 
      // BiasOptimise
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.titleLabel);
      this.Controls.Add(this.tabControl);
      this.Controls.Add(this.sidePanel);
      this.Controls.Add(this.buttonPanel);
      this.Controls.Add(this.topPanel);
      this.Name = "BiasOptimise";
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.BiasOptimise_FormClosed);
      this.Shown += new System.EventHandler(this.BiasOptimise_Shown);
      this.tabControl.ResumeLayout(false);
      this.tpWelcome.ResumeLayout(false);
      this.tpWelcome.PerformLayout();
      this.tpOutputs.ResumeLayout(false);
      this.tpOutputs.PerformLayout();
      this.tableLayoutPanel1.ResumeLayout(false);
      this.tableLayoutPanel1.PerformLayout();
      this.flowLayoutPanel3.ResumeLayout(false);
      this.tpSelectBias.ResumeLayout(false);
      this.tpSelectBias.PerformLayout();
      this.tpCases.ResumeLayout(false);
      this.tpCases.PerformLayout();
      this.tpPrepareKeys.ResumeLayout(false);
      this.tpTarget.ResumeLayout(false);
      this.tpTarget.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.targetGridView)).EndInit();
      this.tpOptions.ResumeLayout(false);
      this.tpOptions.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.rangeNumericUpDown)).EndInit();
      this.tpOptimisationComplete.ResumeLayout(false);
      this.tpOptimisationComplete.PerformLayout();
      this.buttonPanel.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.Button buttonNext;
    private System.Windows.Forms.ImageList imageList1;
    private System.Windows.Forms.Button buttonFinish;
    private System.Windows.Forms.Button buttonHelp;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.TabControl tabControl;
    private System.Windows.Forms.Label titleLabel;
    private System.Windows.Forms.Panel sidePanel;
    private System.Windows.Forms.Button buttonPrevious;
    private System.Windows.Forms.FlowLayoutPanel buttonPanel;
    private System.Windows.Forms.TabPage tpSelectBias;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.TabPage tpWelcome;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.TabPage tpOutputs;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.ListBox outputListBox;
    private System.Windows.Forms.Button removeTargetButton;
    private System.Windows.Forms.Button addTargetButton;
    private System.Windows.Forms.TreeView outputTree;
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
    private System.Windows.Forms.TabPage tpTarget;
    private System.Windows.Forms.DataGridView targetGridView;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.TabPage tpOptions;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Button optimiseButton;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.CheckBox furnacesShareCheckBox;
    private System.Windows.Forms.CheckBox furnaceTypesShareCheckBox;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
    private System.Windows.Forms.Button selectNoBiasButton;
    private System.Windows.Forms.Button selectAllBiasButton;
    private System.Windows.Forms.Panel topPanel;
    private System.Windows.Forms.TabPage tpCases;
    private System.Windows.Forms.CheckedListBox caseCheckedListBox;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Button selectNoCaseButton;
    private System.Windows.Forms.Button selectAllCaseButton;
    private System.Windows.Forms.TabPage tpPrepareKeys;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.Button updateValuesButton;
    private BelneLia.Common.Library.ProgressBox updateValueProgressBox;
    private BelneLia.Common.Library.ProgressBox wizardProgressBox;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.CheckedListBox biasCheckedListBox;
    private System.Windows.Forms.DataGridViewTextBoxColumn EquipmentColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn DatumColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn UnitsColumn;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.NumericUpDown rangeNumericUpDown;
    private System.Windows.Forms.TabPage tpOptimisationComplete;
    private System.Windows.Forms.Label label11;
  }
}
