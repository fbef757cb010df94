namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    partial class DatumPlotCtrl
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DatumPlotCtrl));
            this.pControls = new System.Windows.Forms.Panel();
            this.cbShowLimits = new System.Windows.Forms.CheckBox();
            this.rbParameter = new System.Windows.Forms.RadioButton();
            this.rbEquipmentItem = new System.Windows.Forms.RadioButton();
            this.cbSeparatePlots = new System.Windows.Forms.CheckBox();
            this.cbNormalise = new System.Windows.Forms.CheckBox();
            this.pcPlot = new BelneLia.ProcessTools.Plotter.AxPlotContainer();
            this.pControls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcPlot)).BeginInit();
            this.SuspendLayout();
            // 
            // pControls
            // 
            this.pControls.Controls.Add(this.cbShowLimits);
            this.pControls.Controls.Add(this.rbParameter);
            this.pControls.Controls.Add(this.rbEquipmentItem);
            this.pControls.Controls.Add(this.cbSeparatePlots);
            this.pControls.Controls.Add(this.cbNormalise);
            resources.ApplyResources(this.pControls, "pControls");
            this.pControls.Name = "pControls";
            // 
            // cbShowLimits
            // 
            resources.ApplyResources(this.cbShowLimits, "cbShowLimits");
            this.cbShowLimits.Name = "cbShowLimits";
            this.cbShowLimits.UseVisualStyleBackColor = true;
            this.cbShowLimits.CheckedChanged += new System.EventHandler(this.cbShowLimits_CheckedChanged);
            // 
            // rbParameter
            // 
            resources.ApplyResources(this.rbParameter, "rbParameter");
            this.rbParameter.Checked = true;
            this.rbParameter.Name = "rbParameter";
            this.rbParameter.TabStop = true;
            this.rbParameter.UseVisualStyleBackColor = false;
            // 
            // rbEquipmentItem
            // 
            resources.ApplyResources(this.rbEquipmentItem, "rbEquipmentItem");
            this.rbEquipmentItem.Name = "rbEquipmentItem";
            this.rbEquipmentItem.UseVisualStyleBackColor = true;
            this.rbEquipmentItem.CheckedChanged += new System.EventHandler(this.rbEquipmentItem_CheckedChanged);
            // 
            // cbSeparatePlots
            // 
            resources.ApplyResources(this.cbSeparatePlots, "cbSeparatePlots");
            this.cbSeparatePlots.Name = "cbSeparatePlots";
            this.cbSeparatePlots.UseVisualStyleBackColor = true;
            this.cbSeparatePlots.CheckedChanged += new System.EventHandler(this.cbSeparatePlots_CheckedChanged);
            // 
            // cbNormalise
            // 
            resources.ApplyResources(this.cbNormalise, "cbNormalise");
            this.cbNormalise.Name = "cbNormalise";
            this.cbNormalise.UseVisualStyleBackColor = true;
            this.cbNormalise.CheckedChanged += new System.EventHandler(this.cbNormalise_CheckedChanged);
            // 
            // pcPlot
            // 
            resources.ApplyResources(this.pcPlot, "pcPlot");
            this.pcPlot.Name = "pcPlot";
            this.pcPlot.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("pcPlot.OcxState")));
            // 
            // DatumPlotCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pcPlot);
            this.Controls.Add(this.pControls);
            this.Name = "DatumPlotCtrl";
            this.pControls.ResumeLayout(false);
            this.pControls.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pcPlot)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pControls;
        private BelneLia.ProcessTools.Plotter.AxPlotContainer pcPlot;
        private System.Windows.Forms.CheckBox cbNormalise;
        private System.Windows.Forms.CheckBox cbSeparatePlots;
        private System.Windows.Forms.RadioButton rbEquipmentItem;
        private System.Windows.Forms.RadioButton rbParameter;
        private System.Windows.Forms.CheckBox cbShowLimits;
    }
}
