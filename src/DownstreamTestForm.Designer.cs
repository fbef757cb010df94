namespace BelneLia.Ethylene.Downstream {
    partial class DownstreamTestForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownstreamTestForm));
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.debugToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.loadToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiUploadFurnaceBank = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItemUploadPlant = new System.Windows.Forms.ToolStripMenuItem();
            this.constraintsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.displayXMLToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.orionReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.parameterEditorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configurationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scenariosToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.analysisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.equationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.equationReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.algeraicReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.equationSolveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.solvenoLumpsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkPIMSToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.solvePIMSToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.executeTestsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.exploreSolverSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optimiserToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.displayconnectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiDisplayNodeEditor = new System.Windows.Forms.ToolStripMenuItem();
            this.resimulateAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.panel1 = new System.Windows.Forms.Panel();
            this.button1 = new System.Windows.Forms.Button();
            this.downstreamFlowsheet2Form1 = new BelneLia.Ethylene.Downstream.DownstreamFlowsheet2Form();
            this.contextMenuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.debugToolStripMenuItem,
            this.toolStripMenuItem4,
            this.loadToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.toolStripSeparator2,
            this.toolStripMenuItem2,
            this.tsmiUploadFurnaceBank,
            this.toolStripMenuItemUploadPlant,
            this.constraintsToolStripMenuItem,
            this.toolStripSeparator3,
            this.orionReportToolStripMenuItem,
            this.parameterEditorToolStripMenuItem,
            this.equationsToolStripMenuItem,
            this.optimiserToolStripMenuItem,
            this.toolStripMenuItem3,
            this.displayconnectionToolStripMenuItem,
            this.tsmiDisplayNodeEditor,
            this.resimulateAllMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            // 
            // debugToolStripMenuItem
            // 
            this.debugToolStripMenuItem.CheckOnClick = true;
            this.debugToolStripMenuItem.Name = "debugToolStripMenuItem";
            resources.ApplyResources(this.debugToolStripMenuItem, "debugToolStripMenuItem");
            this.debugToolStripMenuItem.CheckedChanged += new System.EventHandler(this.debugToolStripMenuItem_CheckedChanged);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            // 
            // loadToolStripMenuItem
            // 
            this.loadToolStripMenuItem.Name = "loadToolStripMenuItem";
            resources.ApplyResources(this.loadToolStripMenuItem, "loadToolStripMenuItem");
            this.loadToolStripMenuItem.Click += new System.EventHandler(this.loadButton_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            resources.ApplyResources(this.saveToolStripMenuItem, "saveToolStripMenuItem");
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveButton_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            this.toolStripMenuItem2.Click += new System.EventHandler(this.toolStripMenuItem2_Click);
            // 
            // tsmiUploadFurnaceBank
            // 
            this.tsmiUploadFurnaceBank.Name = "tsmiUploadFurnaceBank";
            resources.ApplyResources(this.tsmiUploadFurnaceBank, "tsmiUploadFurnaceBank");
            this.tsmiUploadFurnaceBank.Click += new System.EventHandler(this.tsmiUploadFurnaceBank_Click);
            // 
            // toolStripMenuItemUploadPlant
            // 
            this.toolStripMenuItemUploadPlant.Name = "toolStripMenuItemUploadPlant";
            resources.ApplyResources(this.toolStripMenuItemUploadPlant, "toolStripMenuItemUploadPlant");
            this.toolStripMenuItemUploadPlant.Click += new System.EventHandler(this.toolStripMenuItemUploadPlant_Click);
            // 
            // constraintsToolStripMenuItem
            // 
            this.constraintsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.displayXMLToolStripMenuItem});
            this.constraintsToolStripMenuItem.Name = "constraintsToolStripMenuItem";
            resources.ApplyResources(this.constraintsToolStripMenuItem, "constraintsToolStripMenuItem");
            // 
            // displayXMLToolStripMenuItem
            // 
            this.displayXMLToolStripMenuItem.Name = "displayXMLToolStripMenuItem";
            resources.ApplyResources(this.displayXMLToolStripMenuItem, "displayXMLToolStripMenuItem");
            this.displayXMLToolStripMenuItem.Click += new System.EventHandler(this.displayXMLToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // orionReportToolStripMenuItem
            // 
            this.orionReportToolStripMenuItem.Name = "orionReportToolStripMenuItem";
            resources.ApplyResources(this.orionReportToolStripMenuItem, "orionReportToolStripMenuItem");
            this.orionReportToolStripMenuItem.Click += new System.EventHandler(this.orionReportToolStripMenuItem_Click);
            // 
            // parameterEditorToolStripMenuItem
            // 
            this.parameterEditorToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.configurationsToolStripMenuItem,
            this.scenariosToolStripMenuItem,
            this.analysisToolStripMenuItem});
            this.parameterEditorToolStripMenuItem.Name = "parameterEditorToolStripMenuItem";
            resources.ApplyResources(this.parameterEditorToolStripMenuItem, "parameterEditorToolStripMenuItem");
            // 
            // configurationsToolStripMenuItem
            // 
            this.configurationsToolStripMenuItem.Name = "configurationsToolStripMenuItem";
            resources.ApplyResources(this.configurationsToolStripMenuItem, "configurationsToolStripMenuItem");
            this.configurationsToolStripMenuItem.Click += new System.EventHandler(this.configurationsToolStripMenuItem_Click);
            // 
            // scenariosToolStripMenuItem
            // 
            this.scenariosToolStripMenuItem.Name = "scenariosToolStripMenuItem";
            resources.ApplyResources(this.scenariosToolStripMenuItem, "scenariosToolStripMenuItem");
            this.scenariosToolStripMenuItem.Click += new System.EventHandler(this.scenariosToolStripMenuItem_Click);
            // 
            // analysisToolStripMenuItem
            // 
            this.analysisToolStripMenuItem.Name = "analysisToolStripMenuItem";
            resources.ApplyResources(this.analysisToolStripMenuItem, "analysisToolStripMenuItem");
            this.analysisToolStripMenuItem.Click += new System.EventHandler(this.analysisToolStripMenuItem_Click);
            // 
            // equationsToolStripMenuItem
            // 
            this.equationsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.equationReportToolStripMenuItem,
            this.algeraicReportToolStripMenuItem,
            this.equationSolveToolStripMenuItem,
            this.solvenoLumpsToolStripMenuItem,
            this.checkPIMSToolStripMenuItem,
            this.solvePIMSToolStripMenuItem,
            this.toolStripMenuItem1,
            this.executeTestsToolStripMenuItem,
            this.toolStripMenuItem5,
            this.exploreSolverSettingsToolStripMenuItem});
            this.equationsToolStripMenuItem.Name = "equationsToolStripMenuItem";
            resources.ApplyResources(this.equationsToolStripMenuItem, "equationsToolStripMenuItem");
            // 
            // equationReportToolStripMenuItem
            // 
            this.equationReportToolStripMenuItem.Name = "equationReportToolStripMenuItem";
            resources.ApplyResources(this.equationReportToolStripMenuItem, "equationReportToolStripMenuItem");
            this.equationReportToolStripMenuItem.Click += new System.EventHandler(this.equationReportToolStripMenuItem_Click);
            // 
            // algeraicReportToolStripMenuItem
            // 
            this.algeraicReportToolStripMenuItem.Name = "algeraicReportToolStripMenuItem";
            resources.ApplyResources(this.algeraicReportToolStripMenuItem, "algeraicReportToolStripMenuItem");
            this.algeraicReportToolStripMenuItem.Click += new System.EventHandler(this.algeraicReportToolStripMenuItem_Click);
            // 
            // equationSolveToolStripMenuItem
            // 
            this.equationSolveToolStripMenuItem.Name = "equationSolveToolStripMenuItem";
            resources.ApplyResources(this.equationSolveToolStripMenuItem, "equationSolveToolStripMenuItem");
            this.equationSolveToolStripMenuItem.Click += new System.EventHandler(this.equationSolveToolStripMenuItem_Click);
            // 
            // solvenoLumpsToolStripMenuItem
            // 
            this.solvenoLumpsToolStripMenuItem.Name = "solvenoLumpsToolStripMenuItem";
            resources.ApplyResources(this.solvenoLumpsToolStripMenuItem, "solvenoLumpsToolStripMenuItem");
            this.solvenoLumpsToolStripMenuItem.Click += new System.EventHandler(this.solvenoLumpsToolStripMenuItem_Click);
            // 
            // checkPIMSToolStripMenuItem
            // 
            this.checkPIMSToolStripMenuItem.Name = "checkPIMSToolStripMenuItem";
            resources.ApplyResources(this.checkPIMSToolStripMenuItem, "checkPIMSToolStripMenuItem");
            this.checkPIMSToolStripMenuItem.Click += new System.EventHandler(this.checkPIMSToolStripMenuItem_Click);
            // 
            // solvePIMSToolStripMenuItem
            // 
            this.solvePIMSToolStripMenuItem.Name = "solvePIMSToolStripMenuItem";
            resources.ApplyResources(this.solvePIMSToolStripMenuItem, "solvePIMSToolStripMenuItem");
            this.solvePIMSToolStripMenuItem.Click += new System.EventHandler(this.solvePIMSToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // executeTestsToolStripMenuItem
            // 
            this.executeTestsToolStripMenuItem.Name = "executeTestsToolStripMenuItem";
            resources.ApplyResources(this.executeTestsToolStripMenuItem, "executeTestsToolStripMenuItem");
            this.executeTestsToolStripMenuItem.Click += new System.EventHandler(this.executeTestsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            resources.ApplyResources(this.toolStripMenuItem5, "toolStripMenuItem5");
            // 
            // exploreSolverSettingsToolStripMenuItem
            // 
            this.exploreSolverSettingsToolStripMenuItem.Name = "exploreSolverSettingsToolStripMenuItem";
            resources.ApplyResources(this.exploreSolverSettingsToolStripMenuItem, "exploreSolverSettingsToolStripMenuItem");
            this.exploreSolverSettingsToolStripMenuItem.Click += new System.EventHandler(this.exploreSolverSettingsToolStripMenuItem_Click);
            // 
            // optimiserToolStripMenuItem
            // 
            this.optimiserToolStripMenuItem.Name = "optimiserToolStripMenuItem";
            resources.ApplyResources(this.optimiserToolStripMenuItem, "optimiserToolStripMenuItem");
            this.optimiserToolStripMenuItem.Click += new System.EventHandler(this.optimiserToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            // 
            // displayconnectionToolStripMenuItem
            // 
            this.displayconnectionToolStripMenuItem.Name = "displayconnectionToolStripMenuItem";
            resources.ApplyResources(this.displayconnectionToolStripMenuItem, "displayconnectionToolStripMenuItem");
            this.displayconnectionToolStripMenuItem.Click += new System.EventHandler(this.displayconnectionToolStripMenuItem_Click);
            // 
            // tsmiDisplayNodeEditor
            // 
            this.tsmiDisplayNodeEditor.Name = "tsmiDisplayNodeEditor";
            resources.ApplyResources(this.tsmiDisplayNodeEditor, "tsmiDisplayNodeEditor");
            this.tsmiDisplayNodeEditor.Click += new System.EventHandler(this.tsmiDisplayNodeEditor_Click);
            // 
            // resimulateAllMenuItem
            // 
            this.resimulateAllMenuItem.Name = "resimulateAllMenuItem";
            resources.ApplyResources(this.resimulateAllMenuItem, "resimulateAllMenuItem");
            this.resimulateAllMenuItem.Click += new System.EventHandler(this.resimulateAllMenuItem_Click);
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripDropDownButton1.DropDown = this.contextMenuStrip1;
            resources.ApplyResources(this.toolStripDropDownButton1, "toolStripDropDownButton1");
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            // 
            // openFileDialog
            // 
            resources.ApplyResources(this.openFileDialog, "openFileDialog");
            this.openFileDialog.SupportMultiDottedExtensions = true;
            // 
            // saveFileDialog
            // 
            resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
            this.saveFileDialog.SupportMultiDottedExtensions = true;
            // 
            // toolStrip1
            // 
            this.toolStrip1.ContextMenuStrip = this.contextMenuStrip1;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSeparator1,
            this.toolStripDropDownButton1});
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.Name = "toolStrip1";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.button1);
            this.panel1.Name = "panel1";
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.bClose_Click);
            // 
            // downstreamFlowsheet2Form1
            // 
            resources.ApplyResources(this.downstreamFlowsheet2Form1, "downstreamFlowsheet2Form1");
            this.downstreamFlowsheet2Form1.FlowsheetModel = null;
            this.downstreamFlowsheet2Form1.MinimumSize = new System.Drawing.Size(550, 300);
            this.downstreamFlowsheet2Form1.Name = "downstreamFlowsheet2Form1";
            this.downstreamFlowsheet2Form1.SelectedEquipment = null;
            this.downstreamFlowsheet2Form1.Splitter = 233;
            // 
            // DownstreamTestForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.downstreamFlowsheet2Form1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "DownstreamTestForm";
            this.Shown += new System.EventHandler(this.DownstreamTestForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DownstreamTestForm_FormClosing);
            this.contextMenuStrip1.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private BelneLia.Ethylene.Downstream.DownstreamFlowsheet2Form downstreamFlowsheet2Form1;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem loadToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem orionReportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem parameterEditorToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem equationsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem equationReportToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem equationSolveToolStripMenuItem;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem algeraicReportToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem executeTestsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem tsmiUploadFurnaceBank;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem displayconnectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem configurationsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem scenariosToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem analysisToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem solvenoLumpsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemUploadPlant;
        private System.Windows.Forms.ToolStripMenuItem debugToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem optimiserToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem checkPIMSToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsmiDisplayNodeEditor;
        private System.Windows.Forms.ToolStripMenuItem solvePIMSToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resimulateAllMenuItem;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem exploreSolverSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem constraintsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem displayXMLToolStripMenuItem;
    }
}
