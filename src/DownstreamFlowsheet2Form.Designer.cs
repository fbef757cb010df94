using BelneLia.Ethylene.Downstream.PropertyEditors;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Downstream
{
    public partial class DownstreamFlowsheet2Form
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownstreamFlowsheet2Form));
            this.equipmentImages = new System.Windows.Forms.ImageList(this.components);
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.tsddbSeparators = new System.Windows.Forms.ToolStripDropDownButton();
            this.tsddbOtherItems = new System.Windows.Forms.ToolStripDropDownButton();
            this.tsmiMixer = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiMultiMixer = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSplitter = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiMultistreamSplitter = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiReactor = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiFedReactor = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiCompressor = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiCooler = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiConstraint = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiMultipleConstraints = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiCost = new System.Windows.Forms.ToolStripMenuItem();
            this.tsddbRecycle = new System.Windows.Forms.ToolStripDropDownButton();
            this.productStreamToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiInternalStream = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiInternalRecycle = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiRecycleSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbUp = new System.Windows.Forms.ToolStripButton();
            this.tsbDown = new System.Windows.Forms.ToolStripButton();
            this.tsddbOtherActions = new System.Windows.Forms.ToolStripDropDownButton();
            this.tsmiInsertUpstream = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiDeleteBranch = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiCutBranch = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiCopyFlowsheet = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbRecycleSettings = new System.Windows.Forms.ToolStripButton();
            this.toolStripDropDownButton2 = new System.Windows.Forms.ToolStripDropDownButton();
            this.tsmiSolveAutoSequential = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSolveAutoSequentialClose = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSolveManualSequential = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSolveManualLP = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.setEstimatedFlowsFromCurrentActualFlowsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripSeparator();
            this.solverConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiClearLPEquations = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbSolver = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsddbView = new System.Windows.Forms.ToolStripDropDownButton();
            this.selectStripDropDownButton = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiNormal = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSingleComponent = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiAllComponents = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiProductCompositions = new System.Windows.Forms.ToolStripMenuItem();
            this.constraintsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.equipmentEquationsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusMessagesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.configurationManagerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scenarioManagerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scheduleAnalysisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiDisplay = new System.Windows.Forms.ToolStripMenuItem();
            this.normalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.plainToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.orionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripDropDownButtonTools = new System.Windows.Forms.ToolStripDropDownButton();
            this.updateDatabaseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripSeparator();
            this.associateFurnaceBankToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
            this.exportToFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportModelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiExportRecycleFractions = new System.Windows.Forms.ToolStripMenuItem();
            this.importFromFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripSeparator();
            this.advancedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.biasToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripLabel1 = new System.Windows.Forms.ToolStripLabel();
            this.tscbErrors = new System.Windows.Forms.ToolStripComboBox();
            this.expandCollapseToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbHelp = new System.Windows.Forms.ToolStripButton();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.flowsheetControl = new BelneLia.Ethylene.Downstream.PropertyEditors.FlowsheetControl();
            this.cmsFlowsheet = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiInsert2 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiDelete2 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiCut2 = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiPaste2 = new System.Windows.Forms.ToolStripMenuItem();
            this.editPanel = new BelneLia.Ethylene.Downstream.PropertyEditors.EditorPanel();
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveModelDialog = new System.Windows.Forms.SaveFileDialog();
            this.saveRecycleDialog = new System.Windows.Forms.SaveFileDialog();
            this.toolStripMenuItem12 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.cmsFlowsheet.SuspendLayout();
            this.SuspendLayout();
            // 
            // equipmentImages
            // 
            this.equipmentImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("equipmentImages.ImageStream")));
            this.equipmentImages.TransparentColor = System.Drawing.Color.Fuchsia;
            this.equipmentImages.Images.SetKeyName(0, "Product.bmp");
            this.equipmentImages.Images.SetKeyName(1, "Compressor.bmp");
            this.equipmentImages.Images.SetKeyName(2, "Pump.bmp");
            this.equipmentImages.Images.SetKeyName(3, "HeatEx.bmp");
            this.equipmentImages.Images.SetKeyName(4, "Condenser.bmp");
            this.equipmentImages.Images.SetKeyName(5, "Tower1.bmp");
            this.equipmentImages.Images.SetKeyName(6, "Tower2.bmp");
            this.equipmentImages.Images.SetKeyName(7, "Tower3.bmp");
            this.equipmentImages.Images.SetKeyName(8, "Scrubber.bmp");
            this.equipmentImages.Images.SetKeyName(9, "Warning.bmp");
            // 
            // toolStrip
            // 
            resources.ApplyResources(this.toolStrip, "toolStrip");
            this.toolStrip.GripMargin = new System.Windows.Forms.Padding(0);
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsddbSeparators,
            this.tsddbOtherItems,
            this.tsddbRecycle,
            this.toolStripSeparator8,
            this.tsbUp,
            this.tsbDown,
            this.tsddbOtherActions,
            this.toolStripSeparator9,
            this.tsbRecycleSettings,
            this.toolStripDropDownButton2,
            this.tsbSolver,
            this.toolStripSeparator2,
            this.tsddbView,
            this.toolStripDropDownButtonTools,
            this.toolStripSeparator1,
            this.toolStripLabel1,
            this.tscbErrors,
            this.expandCollapseToolStripButton,
            this.toolStripSeparator5,
            this.tsbHelp});
            this.toolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolStrip.Click += new System.EventHandler(this.toolStrip_Click);
            // 
            // tsddbSeparators
            // 
            this.tsddbSeparators.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tsddbSeparators, "tsddbSeparators");
            this.tsddbSeparators.Margin = new System.Windows.Forms.Padding(0);
            this.tsddbSeparators.Name = "tsddbSeparators";
            this.tsddbSeparators.DropDownOpening += new System.EventHandler(this.tsddbSeparators_DropDownOpening);
            // 
            // tsddbOtherItems
            // 
            this.tsddbOtherItems.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsddbOtherItems.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiMixer,
            this.tsmiMultiMixer,
            this.tsmiSplitter,
            this.tsmiMultistreamSplitter,
            this.tsmiReactor,
            this.tsmiFedReactor,
            this.toolStripMenuItem12,
            this.toolStripSeparator4,
            this.tsmiCompressor,
            this.tsmiCooler,
            this.toolStripSeparator6,
            this.tsmiConstraint,
            this.tsmiMultipleConstraints,
            this.tsmiCost});
            resources.ApplyResources(this.tsddbOtherItems, "tsddbOtherItems");
            this.tsddbOtherItems.Name = "tsddbOtherItems";
            // 
            // tsmiMixer
            // 
            this.tsmiMixer.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.Mixer;
            resources.ApplyResources(this.tsmiMixer, "tsmiMixer");
            this.tsmiMixer.Name = "tsmiMixer";
            this.tsmiMixer.Click += new System.EventHandler(this.tsmiMixer_Click);
            // 
            // tsmiMultiMixer
            // 
            this.tsmiMultiMixer.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.Mixer;
            resources.ApplyResources(this.tsmiMultiMixer, "tsmiMultiMixer");
            this.tsmiMultiMixer.Name = "tsmiMultiMixer";
            this.tsmiMultiMixer.Click += new System.EventHandler(this.tsmiMultiMixer_Click);
            // 
            // tsmiSplitter
            // 
            this.tsmiSplitter.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.Splitter;
            resources.ApplyResources(this.tsmiSplitter, "tsmiSplitter");
            this.tsmiSplitter.Name = "tsmiSplitter";
            this.tsmiSplitter.Click += new System.EventHandler(this.tsmiSplitter_Click);
            // 
            // tsmiMultistreamSplitter
            // 
            this.tsmiMultistreamSplitter.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.Splitter;
            resources.ApplyResources(this.tsmiMultistreamSplitter, "tsmiMultistreamSplitter");
            this.tsmiMultistreamSplitter.Name = "tsmiMultistreamSplitter";
            this.tsmiMultistreamSplitter.Click += new System.EventHandler(this.tsmiMultistreamSplitter_Click);
            // 
            // tsmiReactor
            // 
            this.tsmiReactor.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.Reactor;
            resources.ApplyResources(this.tsmiReactor, "tsmiReactor");
            this.tsmiReactor.Name = "tsmiReactor";
            this.tsmiReactor.Click += new System.EventHandler(this.tsmiMultiReactor_Click);
            // 
            // tsmiFedReactor
            // 
            this.tsmiFedReactor.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.Reactor;
            resources.ApplyResources(this.tsmiFedReactor, "tsmiFedReactor");
            this.tsmiFedReactor.Name = "tsmiFedReactor";
            this.tsmiFedReactor.Click += new System.EventHandler(this.tsmiFedReactor_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            // 
            // tsmiCompressor
            // 
            this.tsmiCompressor.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.Compressor;
            resources.ApplyResources(this.tsmiCompressor, "tsmiCompressor");
            this.tsmiCompressor.Name = "tsmiCompressor";
            this.tsmiCompressor.Click += new System.EventHandler(this.tsmiCompressor_Click);
            // 
            // tsmiCooler
            // 
            this.tsmiCooler.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.HeatExchanger;
            resources.ApplyResources(this.tsmiCooler, "tsmiCooler");
            this.tsmiCooler.Name = "tsmiCooler";
            this.tsmiCooler.Click += new System.EventHandler(this.tsmiCooler_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            // 
            // tsmiConstraint
            // 
            this.tsmiConstraint.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.Constraint;
            resources.ApplyResources(this.tsmiConstraint, "tsmiConstraint");
            this.tsmiConstraint.Name = "tsmiConstraint";
            this.tsmiConstraint.Click += new System.EventHandler(this.tsmiConstraint_Click);
            // 
            // tsmiMultipleConstraints
            // 
            this.tsmiMultipleConstraints.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.MultiConstraint;
            resources.ApplyResources(this.tsmiMultipleConstraints, "tsmiMultipleConstraints");
            this.tsmiMultipleConstraints.Name = "tsmiMultipleConstraints";
            this.tsmiMultipleConstraints.Click += new System.EventHandler(this.multipleConstraintsToolStripMenuItem_Click);
            // 
            // tsmiCost
            // 
            this.tsmiCost.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.Cost;
            resources.ApplyResources(this.tsmiCost, "tsmiCost");
            this.tsmiCost.Name = "tsmiCost";
            this.tsmiCost.Click += new System.EventHandler(this.costToolStripMenuItem_Click);
            // 
            // tsddbRecycle
            // 
            this.tsddbRecycle.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.productStreamToolStripMenuItem,
            this.toolStripMenuItem11,
            this.tsmiInternalStream,
            this.tsmiInternalRecycle,
            this.tsmiRecycleSeparator});
            this.tsddbRecycle.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.Product;
            resources.ApplyResources(this.tsddbRecycle, "tsddbRecycle");
            this.tsddbRecycle.Name = "tsddbRecycle";
            // 
            // productStreamToolStripMenuItem
            // 
            resources.ApplyResources(this.productStreamToolStripMenuItem, "productStreamToolStripMenuItem");
            this.productStreamToolStripMenuItem.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.Product;
            this.productStreamToolStripMenuItem.Name = "productStreamToolStripMenuItem";
            this.productStreamToolStripMenuItem.Click += new System.EventHandler(this.tsmiGenericProduct_Click);
            // 
            // toolStripMenuItem11
            // 
            this.toolStripMenuItem11.Name = "toolStripMenuItem11";
            resources.ApplyResources(this.toolStripMenuItem11, "toolStripMenuItem11");
            // 
            // tsmiInternalStream
            // 
            this.tsmiInternalStream.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.InternalStream;
            resources.ApplyResources(this.tsmiInternalStream, "tsmiInternalStream");
            this.tsmiInternalStream.Name = "tsmiInternalStream";
            this.tsmiInternalStream.Click += new System.EventHandler(this.tsmiInternalStream_Click);
            // 
            // tsmiInternalRecycle
            // 
            this.tsmiInternalRecycle.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.InternalRecycle;
            resources.ApplyResources(this.tsmiInternalRecycle, "tsmiInternalRecycle");
            this.tsmiInternalRecycle.Name = "tsmiInternalRecycle";
            this.tsmiInternalRecycle.Click += new System.EventHandler(this.tsmiInternalRecycle_Click);
            // 
            // tsmiRecycleSeparator
            // 
            this.tsmiRecycleSeparator.Name = "tsmiRecycleSeparator";
            resources.ApplyResources(this.tsmiRecycleSeparator, "tsmiRecycleSeparator");
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            resources.ApplyResources(this.toolStripSeparator8, "toolStripSeparator8");
            // 
            // tsbUp
            // 
            this.tsbUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tsbUp, "tsbUp");
            this.tsbUp.Name = "tsbUp";
            this.tsbUp.Click += new System.EventHandler(this.tsmiUp_Click);
            // 
            // tsbDown
            // 
            this.tsbDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tsbDown, "tsbDown");
            this.tsbDown.Name = "tsbDown";
            this.tsbDown.Click += new System.EventHandler(this.tsmiDown_Click);
            // 
            // tsddbOtherActions
            // 
            this.tsddbOtherActions.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsddbOtherActions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiInsertUpstream,
            this.toolStripSeparator3,
            this.tsmiDeleteBranch,
            this.tsmiCutBranch,
            this.tsmiPaste,
            this.toolStripMenuItem1,
            this.tsmiCopyFlowsheet});
            resources.ApplyResources(this.tsddbOtherActions, "tsddbOtherActions");
            this.tsddbOtherActions.Name = "tsddbOtherActions";
            // 
            // tsmiInsertUpstream
            // 
            resources.ApplyResources(this.tsmiInsertUpstream, "tsmiInsertUpstream");
            this.tsmiInsertUpstream.Name = "tsmiInsertUpstream";
            this.tsmiInsertUpstream.Click += new System.EventHandler(this.tsmiInsertUpstream_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // tsmiDeleteBranch
            // 
            resources.ApplyResources(this.tsmiDeleteBranch, "tsmiDeleteBranch");
            this.tsmiDeleteBranch.Name = "tsmiDeleteBranch";
            this.tsmiDeleteBranch.Click += new System.EventHandler(this.tsmiDeleteBranch_Click);
            // 
            // tsmiCutBranch
            // 
            resources.ApplyResources(this.tsmiCutBranch, "tsmiCutBranch");
            this.tsmiCutBranch.Name = "tsmiCutBranch";
            this.tsmiCutBranch.Click += new System.EventHandler(this.tsmiCutBranch_Click);
            // 
            // tsmiPaste
            // 
            resources.ApplyResources(this.tsmiPaste, "tsmiPaste");
            this.tsmiPaste.Name = "tsmiPaste";
            this.tsmiPaste.Click += new System.EventHandler(this.tsmiPaste_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // tsmiCopyFlowsheet
            // 
            resources.ApplyResources(this.tsmiCopyFlowsheet, "tsmiCopyFlowsheet");
            this.tsmiCopyFlowsheet.Name = "tsmiCopyFlowsheet";
            this.tsmiCopyFlowsheet.Click += new System.EventHandler(this.copyFlowsheetToolStripMenuItem_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            resources.ApplyResources(this.toolStripSeparator9, "toolStripSeparator9");
            // 
            // tsbRecycleSettings
            // 
            this.tsbRecycleSettings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbRecycleSettings.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.CloseRecycles;
            resources.ApplyResources(this.tsbRecycleSettings, "tsbRecycleSettings");
            this.tsbRecycleSettings.Name = "tsbRecycleSettings";
            this.tsbRecycleSettings.Click += new System.EventHandler(this.tsmiCloseRecycles_Click);
            // 
            // toolStripDropDownButton2
            // 
            this.toolStripDropDownButton2.AutoToolTip = false;
            this.toolStripDropDownButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripDropDownButton2.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiSolveAutoSequential,
            this.tsmiSolveAutoSequentialClose,
            this.tsmiSolveManualSequential,
            this.tsmiSolveManualLP,
            this.toolStripMenuItem2,
            this.setEstimatedFlowsFromCurrentActualFlowsToolStripMenuItem,
            this.toolStripMenuItem10,
            this.solverConfigurationToolStripMenuItem,
            this.tsmiClearLPEquations});
            this.toolStripDropDownButton2.Name = "toolStripDropDownButton2";
            resources.ApplyResources(this.toolStripDropDownButton2, "toolStripDropDownButton2");
            this.toolStripDropDownButton2.DropDownOpening += new System.EventHandler(this.toolStripDropDownButton2_DropDownOpening);
            // 
            // tsmiSolveAutoSequential
            // 
            this.tsmiSolveAutoSequential.Checked = true;
            this.tsmiSolveAutoSequential.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmiSolveAutoSequential.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiSolveAutoSequential.Name = "tsmiSolveAutoSequential";
            resources.ApplyResources(this.tsmiSolveAutoSequential, "tsmiSolveAutoSequential");
            this.tsmiSolveAutoSequential.Click += new System.EventHandler(this.tsmiSequential_Click);
            // 
            // tsmiSolveAutoSequentialClose
            // 
            this.tsmiSolveAutoSequentialClose.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiSolveAutoSequentialClose.Name = "tsmiSolveAutoSequentialClose";
            resources.ApplyResources(this.tsmiSolveAutoSequentialClose, "tsmiSolveAutoSequentialClose");
            this.tsmiSolveAutoSequentialClose.Click += new System.EventHandler(this.tsmiSequentialRecycle_Click);
            // 
            // tsmiSolveManualSequential
            // 
            this.tsmiSolveManualSequential.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiSolveManualSequential.Name = "tsmiSolveManualSequential";
            resources.ApplyResources(this.tsmiSolveManualSequential, "tsmiSolveManualSequential");
            this.tsmiSolveManualSequential.Click += new System.EventHandler(this.tsmiSolverOff_Click);
            // 
            // tsmiSolveManualLP
            // 
            this.tsmiSolveManualLP.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiSolveManualLP.Name = "tsmiSolveManualLP";
            resources.ApplyResources(this.tsmiSolveManualLP, "tsmiSolveManualLP");
            this.tsmiSolveManualLP.Click += new System.EventHandler(this.tsmiLPOptimiser_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // setEstimatedFlowsFromCurrentActualFlowsToolStripMenuItem
            // 
            this.setEstimatedFlowsFromCurrentActualFlowsToolStripMenuItem.Name = "setEstimatedFlowsFromCurrentActualFlowsToolStripMenuItem";
            resources.ApplyResources(this.setEstimatedFlowsFromCurrentActualFlowsToolStripMenuItem, "setEstimatedFlowsFromCurrentActualFlowsToolStripMenuItem");
            this.setEstimatedFlowsFromCurrentActualFlowsToolStripMenuItem.Click += new System.EventHandler(this.setEstimatedFlowsFromCurrentActualFlowsToolStripMenuItem_Click);
            // 
            // toolStripMenuItem10
            // 
            this.toolStripMenuItem10.Name = "toolStripMenuItem10";
            resources.ApplyResources(this.toolStripMenuItem10, "toolStripMenuItem10");
            // 
            // solverConfigurationToolStripMenuItem
            // 
            resources.ApplyResources(this.solverConfigurationToolStripMenuItem, "solverConfigurationToolStripMenuItem");
            this.solverConfigurationToolStripMenuItem.Name = "solverConfigurationToolStripMenuItem";
            this.solverConfigurationToolStripMenuItem.Click += new System.EventHandler(this.solverConfigurationToolStripMenuItem_Click);
            // 
            // tsmiClearLPEquations
            // 
            this.tsmiClearLPEquations.Name = "tsmiClearLPEquations";
            resources.ApplyResources(this.tsmiClearLPEquations, "tsmiClearLPEquations");
            this.tsmiClearLPEquations.Click += new System.EventHandler(this.tsmiClearLPEquations_Click);
            // 
            // tsbSolver
            // 
            this.tsbSolver.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSolver.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.RunOff;
            resources.ApplyResources(this.tsbSolver, "tsbSolver");
            this.tsbSolver.Name = "tsbSolver";
            this.tsbSolver.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tsbSolver_MouseDown);
            this.tsbSolver.Click += new System.EventHandler(this.tsbSolver_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // tsddbView
            // 
            this.tsddbView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsddbView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectStripDropDownButton,
            this.toolStripMenuItem3,
            this.tsmiNormal,
            this.tsmiSingleComponent,
            this.tsmiAllComponents,
            this.toolStripMenuItem5,
            this.tsmiProductCompositions,
            this.constraintsToolStripMenuItem,
            this.equipmentEquationsToolStripMenuItem,
            this.statusMessagesToolStripMenuItem,
            this.toolStripMenuItem4,
            this.configurationManagerToolStripMenuItem,
            this.scenarioManagerToolStripMenuItem,
            this.scheduleAnalysisToolStripMenuItem,
            this.toolStripMenuItem6,
            this.tsmiDisplay});
            resources.ApplyResources(this.tsddbView, "tsddbView");
            this.tsddbView.Name = "tsddbView";
            this.tsddbView.DropDownOpening += new System.EventHandler(this.tsddbView_DropDownOpening);
            // 
            // selectStripDropDownButton
            // 
            this.selectStripDropDownButton.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.selectStripDropDownButton, "selectStripDropDownButton");
            this.selectStripDropDownButton.ForeColor = System.Drawing.SystemColors.GrayText;
            this.selectStripDropDownButton.Items.AddRange(new object[] {
            resources.GetString("selectStripDropDownButton.Items")});
            this.selectStripDropDownButton.Margin = new System.Windows.Forms.Padding(0);
            this.selectStripDropDownButton.Name = "selectStripDropDownButton";
            this.selectStripDropDownButton.SelectedIndexChanged += new System.EventHandler(this.selectStripDropDownButton_SelectedIndexChanged);
            this.selectStripDropDownButton.DropDown += new System.EventHandler(this.selectStripDropDownButton_DropDownOpening);
            this.selectStripDropDownButton.Click += new System.EventHandler(this.errorsComboBox_SelectedIndexChanged);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            // 
            // tsmiNormal
            // 
            this.tsmiNormal.Checked = true;
            this.tsmiNormal.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmiNormal.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiNormal.Name = "tsmiNormal";
            resources.ApplyResources(this.tsmiNormal, "tsmiNormal");
            this.tsmiNormal.Click += new System.EventHandler(this.tsmiNormal_Click);
            // 
            // tsmiSingleComponent
            // 
            this.tsmiSingleComponent.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiSingleComponent.Name = "tsmiSingleComponent";
            resources.ApplyResources(this.tsmiSingleComponent, "tsmiSingleComponent");
            this.tsmiSingleComponent.Click += new System.EventHandler(this.tsmiSingleComponent_Click);
            // 
            // tsmiAllComponents
            // 
            this.tsmiAllComponents.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiAllComponents.Name = "tsmiAllComponents";
            resources.ApplyResources(this.tsmiAllComponents, "tsmiAllComponents");
            this.tsmiAllComponents.Click += new System.EventHandler(this.tsmiAllComponents_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            resources.ApplyResources(this.toolStripMenuItem5, "toolStripMenuItem5");
            // 
            // tsmiProductCompositions
            // 
            resources.ApplyResources(this.tsmiProductCompositions, "tsmiProductCompositions");
            this.tsmiProductCompositions.Name = "tsmiProductCompositions";
            this.tsmiProductCompositions.Click += new System.EventHandler(this.productCompositionsToolStripMenuItem_Click);
            // 
            // constraintsToolStripMenuItem
            // 
            resources.ApplyResources(this.constraintsToolStripMenuItem, "constraintsToolStripMenuItem");
            this.constraintsToolStripMenuItem.Name = "constraintsToolStripMenuItem";
            this.constraintsToolStripMenuItem.Click += new System.EventHandler(this.constraintsToolStripMenuItem_Click);
            // 
            // equipmentEquationsToolStripMenuItem
            // 
            resources.ApplyResources(this.equipmentEquationsToolStripMenuItem, "equipmentEquationsToolStripMenuItem");
            this.equipmentEquationsToolStripMenuItem.Name = "equipmentEquationsToolStripMenuItem";
            this.equipmentEquationsToolStripMenuItem.Click += new System.EventHandler(this.equipmentEquationsToolStripMenuItem_Click);
            // 
            // statusMessagesToolStripMenuItem
            // 
            resources.ApplyResources(this.statusMessagesToolStripMenuItem, "statusMessagesToolStripMenuItem");
            this.statusMessagesToolStripMenuItem.Name = "statusMessagesToolStripMenuItem";
            this.statusMessagesToolStripMenuItem.Click += new System.EventHandler(this.statusMessagesToolStripMenuItem_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            // 
            // configurationManagerToolStripMenuItem
            // 
            this.configurationManagerToolStripMenuItem.Name = "configurationManagerToolStripMenuItem";
            resources.ApplyResources(this.configurationManagerToolStripMenuItem, "configurationManagerToolStripMenuItem");
            this.configurationManagerToolStripMenuItem.Click += new System.EventHandler(this.configurationManagerToolStripMenuItem_Click);
            // 
            // scenarioManagerToolStripMenuItem
            // 
            this.scenarioManagerToolStripMenuItem.Name = "scenarioManagerToolStripMenuItem";
            resources.ApplyResources(this.scenarioManagerToolStripMenuItem, "scenarioManagerToolStripMenuItem");
            this.scenarioManagerToolStripMenuItem.Click += new System.EventHandler(this.scenarioManagerToolStripMenuItem_Click);
            // 
            // scheduleAnalysisToolStripMenuItem
            // 
            this.scheduleAnalysisToolStripMenuItem.Name = "scheduleAnalysisToolStripMenuItem";
            resources.ApplyResources(this.scheduleAnalysisToolStripMenuItem, "scheduleAnalysisToolStripMenuItem");
            this.scheduleAnalysisToolStripMenuItem.Click += new System.EventHandler(this.scheduleAnalysisToolStripMenuItem_Click);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            resources.ApplyResources(this.toolStripMenuItem6, "toolStripMenuItem6");
            // 
            // tsmiDisplay
            // 
            this.tsmiDisplay.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.normalToolStripMenuItem,
            this.plainToolStripMenuItem,
            this.orionToolStripMenuItem});
            this.tsmiDisplay.Name = "tsmiDisplay";
            resources.ApplyResources(this.tsmiDisplay, "tsmiDisplay");
            // 
            // normalToolStripMenuItem
            // 
            this.normalToolStripMenuItem.Name = "normalToolStripMenuItem";
            resources.ApplyResources(this.normalToolStripMenuItem, "normalToolStripMenuItem");
            this.normalToolStripMenuItem.Click += new System.EventHandler(this.normalToolStripMenuItem_Click);
            // 
            // plainToolStripMenuItem
            // 
            this.plainToolStripMenuItem.Name = "plainToolStripMenuItem";
            resources.ApplyResources(this.plainToolStripMenuItem, "plainToolStripMenuItem");
            this.plainToolStripMenuItem.Click += new System.EventHandler(this.plainToolStripMenuItem_Click);
            // 
            // orionToolStripMenuItem
            // 
            this.orionToolStripMenuItem.Name = "orionToolStripMenuItem";
            resources.ApplyResources(this.orionToolStripMenuItem, "orionToolStripMenuItem");
            this.orionToolStripMenuItem.Click += new System.EventHandler(this.orionToolStripMenuItem_Click);
            // 
            // toolStripDropDownButtonTools
            // 
            this.toolStripDropDownButtonTools.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripDropDownButtonTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.updateDatabaseToolStripMenuItem,
            this.toolStripMenuItem8,
            this.associateFurnaceBankToolStripMenuItem,
            this.toolStripMenuItem7,
            this.exportToFileToolStripMenuItem,
            this.exportModelToolStripMenuItem,
            this.tsmiExportRecycleFractions,
            this.importFromFileToolStripMenuItem,
            this.toolStripMenuItem9,
            this.advancedToolStripMenuItem});
            resources.ApplyResources(this.toolStripDropDownButtonTools, "toolStripDropDownButtonTools");
            this.toolStripDropDownButtonTools.Name = "toolStripDropDownButtonTools";
            // 
            // updateDatabaseToolStripMenuItem
            // 
            resources.ApplyResources(this.updateDatabaseToolStripMenuItem, "updateDatabaseToolStripMenuItem");
            this.updateDatabaseToolStripMenuItem.Name = "updateDatabaseToolStripMenuItem";
            this.updateDatabaseToolStripMenuItem.Click += new System.EventHandler(this.updateDatabaseToolStripMenuItem_Click);
            // 
            // toolStripMenuItem8
            // 
            this.toolStripMenuItem8.Name = "toolStripMenuItem8";
            resources.ApplyResources(this.toolStripMenuItem8, "toolStripMenuItem8");
            // 
            // associateFurnaceBankToolStripMenuItem
            // 
            resources.ApplyResources(this.associateFurnaceBankToolStripMenuItem, "associateFurnaceBankToolStripMenuItem");
            this.associateFurnaceBankToolStripMenuItem.Name = "associateFurnaceBankToolStripMenuItem";
            this.associateFurnaceBankToolStripMenuItem.Click += new System.EventHandler(this.associateFurnaceBankToolStripMenuItem_Click);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            resources.ApplyResources(this.toolStripMenuItem7, "toolStripMenuItem7");
            // 
            // exportToFileToolStripMenuItem
            // 
            resources.ApplyResources(this.exportToFileToolStripMenuItem, "exportToFileToolStripMenuItem");
            this.exportToFileToolStripMenuItem.Name = "exportToFileToolStripMenuItem";
            this.exportToFileToolStripMenuItem.Click += new System.EventHandler(this.exportToFileToolStripMenuItem_Click);
            // 
            // exportModelToolStripMenuItem
            // 
            resources.ApplyResources(this.exportModelToolStripMenuItem, "exportModelToolStripMenuItem");
            this.exportModelToolStripMenuItem.Name = "exportModelToolStripMenuItem";
            this.exportModelToolStripMenuItem.Click += new System.EventHandler(this.exportModelToolStripMenuItem_Click);
            // 
            // tsmiExportRecycleFractions
            // 
            this.tsmiExportRecycleFractions.Name = "tsmiExportRecycleFractions";
            resources.ApplyResources(this.tsmiExportRecycleFractions, "tsmiExportRecycleFractions");
            this.tsmiExportRecycleFractions.Click += new System.EventHandler(this.tsmiExportRecycleFractions_Click);
            // 
            // importFromFileToolStripMenuItem
            // 
            resources.ApplyResources(this.importFromFileToolStripMenuItem, "importFromFileToolStripMenuItem");
            this.importFromFileToolStripMenuItem.Name = "importFromFileToolStripMenuItem";
            this.importFromFileToolStripMenuItem.Click += new System.EventHandler(this.importFromFileToolStripMenuItem_Click);
            // 
            // toolStripMenuItem9
            // 
            this.toolStripMenuItem9.Name = "toolStripMenuItem9";
            resources.ApplyResources(this.toolStripMenuItem9, "toolStripMenuItem9");
            // 
            // advancedToolStripMenuItem
            // 
            this.advancedToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.biasToolStripMenuItem});
            this.advancedToolStripMenuItem.Name = "advancedToolStripMenuItem";
            resources.ApplyResources(this.advancedToolStripMenuItem, "advancedToolStripMenuItem");
            // 
            // biasToolStripMenuItem
            // 
            this.biasToolStripMenuItem.Name = "biasToolStripMenuItem";
            resources.ApplyResources(this.biasToolStripMenuItem, "biasToolStripMenuItem");
            this.biasToolStripMenuItem.Click += new System.EventHandler(this.biasToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            resources.ApplyResources(this.toolStripLabel1, "toolStripLabel1");
            // 
            // tscbErrors
            // 
            resources.ApplyResources(this.tscbErrors, "tscbErrors");
            this.tscbErrors.Name = "tscbErrors";
            this.tscbErrors.SelectedIndexChanged += new System.EventHandler(this.errorsComboBox_SelectedIndexChanged);
            this.tscbErrors.DropDown += new System.EventHandler(this.tscbErrors_DropDown);
            this.tscbErrors.DropDownClosed += new System.EventHandler(this.tscbErrors_DropDownClosed);
            // 
            // expandCollapseToolStripButton
            // 
            this.expandCollapseToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.expandCollapseToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.expandCollapseToolStripButton.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.ShiftRight;
            resources.ApplyResources(this.expandCollapseToolStripButton, "expandCollapseToolStripButton");
            this.expandCollapseToolStripButton.Name = "expandCollapseToolStripButton";
            this.expandCollapseToolStripButton.Click += new System.EventHandler(this.expandCollapseToolStripButton_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            // 
            // tsbHelp
            // 
            this.tsbHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tsbHelp, "tsbHelp");
            this.tsbHelp.Name = "tsbHelp";
            this.tsbHelp.Click += new System.EventHandler(this.tsbHelp_Click);
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.flowsheetControl);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.editPanel);
            this.splitContainer1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer1_SplitterMoved);
            // 
            // flowsheetControl
            // 
            this.flowsheetControl.ContextMenuStrip = this.cmsFlowsheet;
            resources.ApplyResources(this.flowsheetControl, "flowsheetControl");
            this.flowsheetControl.DrawMode = BelneLia.Ethylene.Downstream.DrawMode.Normal;
            this.flowsheetControl.IsNavigator = false;
            this.flowsheetControl.Name = "flowsheetControl";
            this.flowsheetControl.OverlayComponentGraphic = -1;
            this.flowsheetControl.OverlayMode = BelneLia.Ethylene.Downstream.PropertyEditors.OverlayMode.None;
            this.flowsheetControl.OverlayNormalisation = BelneLia.Ethylene.Downstream.ComponentChartNormalisation.StreamComposition;
            this.flowsheetControl.Root = null;
            this.flowsheetControl.SelectedEquipment = null;
            this.flowsheetControl.FlowsheetClick += new System.EventHandler<BelneLia.Ethylene.Downstream.PropertyEditors.FlowsheetClickEventArgs>(this.flowsheetControl_FlowsheetClick);
            // 
            // cmsFlowsheet
            // 
            this.cmsFlowsheet.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiInsert2,
            this.tsSeparator,
            this.tsmiDelete2,
            this.tsmiCut2,
            this.tsmiPaste2});
            this.cmsFlowsheet.Name = "cmsFlowsheet";
            resources.ApplyResources(this.cmsFlowsheet, "cmsFlowsheet");
            // 
            // tsmiInsert2
            // 
            resources.ApplyResources(this.tsmiInsert2, "tsmiInsert2");
            this.tsmiInsert2.Name = "tsmiInsert2";
            this.tsmiInsert2.Click += new System.EventHandler(this.tsmiInsertUpstream_Click);
            // 
            // tsSeparator
            // 
            this.tsSeparator.Name = "tsSeparator";
            resources.ApplyResources(this.tsSeparator, "tsSeparator");
            // 
            // tsmiDelete2
            // 
            resources.ApplyResources(this.tsmiDelete2, "tsmiDelete2");
            this.tsmiDelete2.Name = "tsmiDelete2";
            this.tsmiDelete2.Click += new System.EventHandler(this.tsmiDeleteBranch_Click);
            // 
            // tsmiCut2
            // 
            resources.ApplyResources(this.tsmiCut2, "tsmiCut2");
            this.tsmiCut2.Name = "tsmiCut2";
            this.tsmiCut2.Click += new System.EventHandler(this.tsmiCutBranch_Click);
            // 
            // tsmiPaste2
            // 
            resources.ApplyResources(this.tsmiPaste2, "tsmiPaste2");
            this.tsmiPaste2.Name = "tsmiPaste2";
            this.tsmiPaste2.Click += new System.EventHandler(this.tsmiPaste_Click);
            // 
            // editPanel
            // 
            resources.ApplyResources(this.editPanel, "editPanel");
            this.editPanel.Name = "editPanel";
            // 
            // saveFileDialog
            // 
            resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
            this.saveFileDialog.SupportMultiDottedExtensions = true;
            // 
            // openFileDialog
            // 
            resources.ApplyResources(this.openFileDialog, "openFileDialog");
            this.openFileDialog.SupportMultiDottedExtensions = true;
            // 
            // saveModelDialog
            // 
            resources.ApplyResources(this.saveModelDialog, "saveModelDialog");
            this.saveModelDialog.SupportMultiDottedExtensions = true;
            // 
            // saveRecycleDialog
            // 
            this.saveRecycleDialog.DefaultExt = "splitdefinition.xml";
            this.saveRecycleDialog.FileName = "recycle.SplitDefinitions.xml";
            resources.ApplyResources(this.saveRecycleDialog, "saveRecycleDialog");
            this.saveRecycleDialog.SupportMultiDottedExtensions = true;
            // 
            // toolStripMenuItem12
            // 
            this.toolStripMenuItem12.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.Yield;
            resources.ApplyResources(this.toolStripMenuItem12, "toolStripMenuItem12");
            this.toolStripMenuItem12.Name = "toolStripMenuItem12";
            this.toolStripMenuItem12.Click += new System.EventHandler(this.tsmiYieldAdjuster_Click);
            // 
            // DownstreamFlowsheet2Form
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip);
            this.MinimumSize = new System.Drawing.Size(700, 300);
            this.Name = "DownstreamFlowsheet2Form";
            this.Load += new System.EventHandler(this.DownstreamFlowsheet2Form_Load);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.cmsFlowsheet.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Flowsheet image list.
        /// </summary>
        private ImageList equipmentImages;

        /// <summary>
        /// Flowsheet tool editing buttons.
        /// </summary>
        private ToolStrip toolStrip;

        /// <summary>
        /// Separators drop down button.
        /// </summary>
        private ToolStripDropDownButton tsddbSeparators;

        /// <summary>
        /// Context menu listing the separator nodes.
        /// </summary>
        private ContextMenu contextMenu;

        /// <summary>
        /// Recycle node menu.
        /// </summary>
        private ToolStripDropDownButton tsddbRecycle;

        /// <summary>
        /// The Right Hand panel.
        /// </summary>
        private EditorPanel editPanel;

        /// <summary>
        /// The left panel control containing most of the interesting stuff.
        /// </summary>
        private FlowsheetControl flowsheetControl;

        /// <summary>
        /// Drop down menu containing other actions (in the same place there is a popup menu).
        /// </summary>
        private ToolStripDropDownButton tsddbOtherActions;

        /// <summary>
        /// Part of the "Other actions" menu.
        /// </summary>
        private ToolStripMenuItem tsmiInsertUpstream;

        /// <summary>
        /// Part of the "Other actions" menu.
        /// </summary>
        private ToolStripSeparator toolStripSeparator3;

        /// <summary>
        /// Part of the "Other actions" menu.
        /// </summary>
        private ToolStripMenuItem tsmiDeleteBranch;

        /// <summary>
        /// Part of the "Other actions" menu.
        /// </summary>
        private ToolStripMenuItem tsmiCutBranch;

        /// <summary>
        /// Part of the "Other actions" menu.
        /// </summary>
        private ToolStripMenuItem tsmiPaste;

        /// <summary>
        /// Button for swapping a downstream node up a stream.
        /// </summary>
        private ToolStripButton tsbUp;

        /// <summary>
        /// Button for swapping a downstream node down a stream.
        /// </summary>
        private ToolStripButton tsbDown;

        /// <summary>
        /// The "View" menu.
        /// </summary>
        private ToolStripDropDownButton tsddbView;

        /// <summary>
        /// Part of the toolbar.
        /// </summary>
        private ToolStripSeparator toolStripSeparator2;

        /// <summary>
        /// List of the problems found by the solver.
        /// </summary>
        private ToolStripComboBox tscbErrors;

        /// <summary>
        /// Allows the hiding of one or other of the flowsheet screens.
        /// </summary>
        private SplitContainer splitContainer1;

        /// <summary>
        /// Part of the "Other actions" context menu.
        /// </summary>
        private ContextMenuStrip cmsFlowsheet;

        /// <summary>
        /// Part of the "Other actions" context menu.
        /// </summary>
        private ToolStripMenuItem tsmiInsert2;

        /// <summary>
        /// Part of the "Other actions" context menu.
        /// </summary>
        private ToolStripSeparator tsSeparator;

        /// <summary>
        /// Part of the "Other actions" context menu.
        /// </summary>
        private ToolStripMenuItem tsmiDelete2;

        /// <summary>
        /// Part of the "Other actions" context menu.
        /// </summary>
        private ToolStripMenuItem tsmiCut2;

        /// <summary>
        /// Part of the "Other actions" context menu.
        /// </summary>
        private ToolStripMenuItem tsmiPaste2;

        /// <summary>
        /// Item within the scheduler providing the ability to view product compositions in another form.
        /// </summary>
        private ToolStripMenuItem tsmiProductCompositions;

        /// <summary>
        /// Part of the "Other actions" context menu.
        /// </summary>
        private ToolStripSeparator toolStripMenuItem1;

        /// <summary>
        /// Item within the scheduler providing the ability to copy the flowsheet to the clipboard.
        /// </summary>
        private ToolStripMenuItem tsmiCopyFlowsheet;

        /// <summary>
        /// Part of the toolbar.
        /// </summary>
        private ToolStripSeparator toolStripSeparator8;

        /// <summary>
        /// Part of the toolbar.
        /// </summary>
        private ToolStripSeparator toolStripSeparator9;

        /// <summary>
        /// Drop down list of nodes.
        /// </summary>
        private ToolStripComboBox selectStripDropDownButton;

        /// <summary>
        /// Part of the "View" menu.
        /// </summary>
        private ToolStripSeparator toolStripMenuItem3;

        /// <summary>
        /// Sub-menu selecting the drawing mode.
        /// </summary>
        private ToolStripMenuItem tsmiDisplay;

        /// <summary>
        /// Item within the scheduler to toggle the drawing mode to normal drawing.
        /// </summary>
        private ToolStripMenuItem normalToolStripMenuItem;

        /// <summary>
        /// Item within the scheduler to toggle the drawing mode to normal drawing in "plain" form.
        /// </summary>
        private ToolStripMenuItem plainToolStripMenuItem;

        /// <summary>
        /// Item within the scheduler to toggle the drawing mode to normal drawing in "Orion" form.
        /// </summary>
        private ToolStripMenuItem orionToolStripMenuItem;

        /// <summary>
        /// Part of the "View" menu.
        /// </summary>
        private ToolStripSeparator toolStripMenuItem5;

        /// <summary>
        /// button which collapses or expands the editor panel.
        /// </summary>
        private ToolStripButton expandCollapseToolStripButton;

        /// <summary>
        /// Button which runs the solver.
        /// </summary>
        private ToolStripButton tsbSolver;

        /// <summary>
        /// Toolstrip button to show the close recycles dialog
        /// </summary>
        private ToolStripButton tsbRecycleSettings;

        /// <summary>
        /// Drop Down Button for file options within the scheduler.
        /// </summary>
        private ToolStripDropDownButton toolStripDropDownButtonTools;

        /// <summary>
        /// Part of the "File" menu.
        /// </summary>
        private ToolStripMenuItem exportToFileToolStripMenuItem;

        /// <summary>
        /// Part of the "File" menu.
        /// </summary>
        private SaveFileDialog saveFileDialog;

        /// <summary>
        /// Part of the "File" menu.
        /// </summary>
        private OpenFileDialog openFileDialog;

        /// <summary>
        /// Part of the "View" menu.
        /// </summary>
        private ToolStripMenuItem statusMessagesToolStripMenuItem;

        /// <summary>
        /// Part of the "View" menu.
        /// </summary>
        private ToolStripSeparator toolStripMenuItem6;

        /// <summary>
        /// Part of the "File" menu.
        /// </summary>
        private ToolStripMenuItem importFromFileToolStripMenuItem;

        /// <summary>
        /// Part of the "File" menu.
        /// </summary>
        private ToolStripMenuItem associateFurnaceBankToolStripMenuItem;

        /// <summary>
        /// Part of the "File" menu.
        /// </summary>
        private ToolStripSeparator toolStripMenuItem7;

        /// <summary>
        /// Part of the "File" menu.
        /// </summary>
        private ToolStripMenuItem updateDatabaseToolStripMenuItem;

        /// <summary>
        /// Part of the "File" menu.
        /// </summary>
        private ToolStripSeparator toolStripMenuItem8;

        /// <summary>
        /// Part of the "View" menu.
        /// </summary>
        private ToolStripMenuItem constraintsToolStripMenuItem;

        /// <summary>
        /// Part of the "View" menu.
        /// </summary>
        private ToolStripMenuItem equipmentEquationsToolStripMenuItem;

        /// <summary>
        /// Part of the "Solver" menu.
        /// </summary>
        private ToolStripDropDownButton toolStripDropDownButton2;

        /// <summary>
        /// The simulate sequentially option
        /// </summary>
        private ToolStripMenuItem tsmiSolveManualSequential;

        /// <summary>
        /// The LP optimiser option.
        /// </summary>
        private ToolStripMenuItem tsmiSolveManualLP;

        /// <summary>
        /// Constantly running sequential solver.
        /// </summary>
        private ToolStripMenuItem tsmiSolveAutoSequential;

        /// <summary>
        /// Constantly running sequential solver with recycles closed.
        /// </summary>
        private ToolStripMenuItem tsmiSolveAutoSequentialClose;

        /// <summary>
        /// Button to change the overlay behaviour on the Flowsheet to None
        /// </summary>
        private ToolStripMenuItem tsmiNormal;

        /// <summary>
        /// Button to change the overlay behaviour on the Flowsheet to Single
        /// </summary>
        private ToolStripMenuItem tsmiSingleComponent;

        /// <summary>
        /// Button to change the overlay behaviour on the Flowsheet to Multiple
        /// </summary>
        private ToolStripMenuItem tsmiAllComponents;

        /// <summary>
        /// Part of the "Solver" menu.
        /// </summary>
        private ToolStripSeparator toolStripMenuItem2;

        /// <summary>
        /// Adds or edits solver configuration to the editor window.
        /// </summary>
        private ToolStripMenuItem solverConfigurationToolStripMenuItem;

        /// <summary>
        /// Clears point-in-time LP files.
        /// </summary>
        private ToolStripMenuItem tsmiClearLPEquations;

        /// <summary>
        /// Output and launch point for the current state LP file
        /// </summary>
        private ToolStripMenuItem exportModelToolStripMenuItem;

        /// <summary>
        /// Opens a save dialog so that the LP output can be saved where it is needed.
        /// </summary>
        private SaveFileDialog saveModelDialog;

        /// <summary>
        /// Part of the "View" menu.
        /// </summary>
        private ToolStripSeparator toolStripMenuItem4;

        /// <summary>
        /// Configuration manager menu item.
        /// </summary>
        private ToolStripMenuItem configurationManagerToolStripMenuItem;

        /// <summary>
        /// Scenario manager menu item.
        /// </summary>
        private ToolStripMenuItem scenarioManagerToolStripMenuItem;

        /// <summary>
        /// Advanced item menu item.
        /// </summary>
        private ToolStripMenuItem advancedToolStripMenuItem;

        /// <summary>
        /// Bias editor menu item.
        /// </summary>
        private ToolStripMenuItem biasToolStripMenuItem;

        /// <summary>
        /// Separate the "Advanced" menu from the other items in the "File" menu.
        /// </summary>
        private ToolStripSeparator toolStripMenuItem9;

        /// <summary>
        /// Dump recycle fraction for import into e.g. the distillation column scheduler.
        /// </summary>
        private ToolStripMenuItem tsmiExportRecycleFractions;

        /// <summary>
        /// Save dialog for the recycle fractions.
        /// </summary>
        private SaveFileDialog saveRecycleDialog;

        /// <summary>
        /// Part of the toolbar.
        /// </summary>
        private ToolStripSeparator toolStripSeparator1;

        /// <summary>
        /// Label the first material balance check error or problem present.
        /// </summary>
        private ToolStripLabel toolStripLabel1;

        /// <summary>
        /// Get back the estimates from the tag values to the estimates.
        /// </summary>
        private ToolStripMenuItem setEstimatedFlowsFromCurrentActualFlowsToolStripMenuItem;

        /// <summary>
        /// Part of the "Solver" menu.
        /// </summary>
        private ToolStripSeparator toolStripMenuItem10;

        /// <summary>
        /// Separator before the recycle items of the "Recycles" menu.
        /// </summary>
        private ToolStripSeparator tsmiRecycleSeparator;

        /// <summary>
        /// Part of the "Recycles" menu.
        /// </summary>
        private ToolStripMenuItem productStreamToolStripMenuItem;

        /// <summary>
        /// Part of the "Recycles" menu.
        /// </summary>
        private ToolStripSeparator toolStripMenuItem11;

        /// <summary>
        /// Part of the "Recycles" menu.
        /// </summary>
        private ToolStripMenuItem tsmiInternalStream;

        /// <summary>
        /// Part of the "Recycles" menu.
        /// </summary>
        private ToolStripMenuItem tsmiInternalRecycle;

        /// <summary>
        /// Part of the toolbar.
        /// </summary>
        private ToolStripSeparator toolStripSeparator5;

        /// <summary>
        /// Help button on the toolbar.
        /// </summary>
        private ToolStripButton tsbHelp;

        /// <summary>
        /// Run an analysis (scalings only at present) on this flowsheet
        /// </summary>
        private ToolStripMenuItem scheduleAnalysisToolStripMenuItem;

        private ToolStripDropDownButton tsddbOtherItems;
        private ToolStripMenuItem tsmiMixer;
        private ToolStripMenuItem tsmiMultiMixer;
        private ToolStripMenuItem tsmiSplitter;
        private ToolStripMenuItem tsmiReactor;
        private ToolStripMenuItem tsmiFedReactor;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem tsmiCompressor;
        private ToolStripMenuItem tsmiCooler;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem tsmiConstraint;
        private ToolStripMenuItem tsmiMultipleConstraints;
        private ToolStripMenuItem tsmiCost;
        private ToolStripMenuItem tsmiMultistreamSplitter;
        private ToolStripMenuItem toolStripMenuItem12;

    }
}
