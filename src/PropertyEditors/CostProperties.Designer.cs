namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    partial class CostProperties
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CostProperties));
            this.linearControl = new BelneLia.Ethylene.Downstream.PropertyEditors.UnitControl();
            this.constantControl = new BelneLia.Ethylene.Downstream.PropertyEditors.UnitControl();
            this.equationLabel = new System.Windows.Forms.Label();
            this.quadraticControl = new BelneLia.Ethylene.Downstream.PropertyEditors.UnitControl();
            this.label3 = new System.Windows.Forms.Label();
            this.costRadioButton = new System.Windows.Forms.RadioButton();
            this.valueRadioButton = new System.Windows.Forms.RadioButton();
            this.contributionUnitControl = new BelneLia.Ethylene.Downstream.PropertyEditors.UnitControl();
            this.flowUnitControl = new BelneLia.Ethylene.Downstream.PropertyEditors.UnitControl();
            this.SuspendLayout();
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            // 
            // PropertyName
            // 
            resources.ApplyResources(this.PropertyName, "PropertyName");
            // 
            // linearControl
            // 
            resources.ApplyResources(this.linearControl, "linearControl");
            this.linearControl.Name = "linearControl";
            this.linearControl.Prompt = "Linear";
            this.linearControl.Value = double.NaN;
            this.linearControl.ValueChanged += new System.EventHandler(this.CoefficientChanged);
            this.linearControl.Leave += new System.EventHandler(this.linearControl_Leave);
            // 
            // constantControl
            // 
            resources.ApplyResources(this.constantControl, "constantControl");
            this.constantControl.Name = "constantControl";
            this.constantControl.Prompt = "Constant";
            this.constantControl.Value = double.NaN;
            this.constantControl.ValueChanged += new System.EventHandler(this.CoefficientChanged);
            this.constantControl.Leave += new System.EventHandler(this.constantControl_Leave);
            // 
            // equationLabel
            // 
            resources.ApplyResources(this.equationLabel, "equationLabel");
            this.equationLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.equationLabel.Name = "equationLabel";
            // 
            // quadraticControl
            // 
            resources.ApplyResources(this.quadraticControl, "quadraticControl");
            this.quadraticControl.Name = "quadraticControl";
            this.quadraticControl.Prompt = "Quadratic";
            this.quadraticControl.Value = double.NaN;
            this.quadraticControl.ValueChanged += new System.EventHandler(this.CoefficientChanged);
            this.quadraticControl.Leave += new System.EventHandler(this.quadraticControl_Leave);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // costRadioButton
            // 
            resources.ApplyResources(this.costRadioButton, "costRadioButton");
            this.costRadioButton.Name = "costRadioButton";
            this.costRadioButton.TabStop = true;
            this.costRadioButton.UseVisualStyleBackColor = true;
            this.costRadioButton.CheckedChanged += new System.EventHandler(this.TypeChanged);
            // 
            // valueRadioButton
            // 
            resources.ApplyResources(this.valueRadioButton, "valueRadioButton");
            this.valueRadioButton.Name = "valueRadioButton";
            this.valueRadioButton.TabStop = true;
            this.valueRadioButton.UseVisualStyleBackColor = true;
            // 
            // contributionUnitControl
            // 
            resources.ApplyResources(this.contributionUnitControl, "contributionUnitControl");
            this.contributionUnitControl.Name = "contributionUnitControl";
            this.contributionUnitControl.Prompt = "Contribution";
            this.contributionUnitControl.ReadOnly = true;
            this.contributionUnitControl.Value = double.NaN;
            // 
            // flowUnitControl
            // 
            resources.ApplyResources(this.flowUnitControl, "flowUnitControl");
            this.flowUnitControl.Name = "flowUnitControl";
            this.flowUnitControl.Prompt = "Feed mass flow";
            this.flowUnitControl.ReadOnly = true;
            this.flowUnitControl.Value = double.NaN;
            // 
            // CostProperties
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.equationLabel);
            this.Controls.Add(this.flowUnitControl);
            this.Controls.Add(this.contributionUnitControl);
            this.Controls.Add(this.constantControl);
            this.Controls.Add(this.costRadioButton);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.valueRadioButton);
            this.Controls.Add(this.linearControl);
            this.Controls.Add(this.quadraticControl);
            this.Name = "CostProperties";
            this.Controls.SetChildIndex(this.descriptionTextBox, 0);
            this.Controls.SetChildIndex(this.quadraticControl, 0);
            this.Controls.SetChildIndex(this.linearControl, 0);
            this.Controls.SetChildIndex(this.valueRadioButton, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.costRadioButton, 0);
            this.Controls.SetChildIndex(this.constantControl, 0);
            this.Controls.SetChildIndex(this.contributionUnitControl, 0);
            this.Controls.SetChildIndex(this.flowUnitControl, 0);
            this.Controls.SetChildIndex(this.equationLabel, 0);
            this.Controls.SetChildIndex(this.PropertyName, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private UnitControl linearControl;
        private UnitControl constantControl;
        private System.Windows.Forms.Label equationLabel;
        private UnitControl quadraticControl;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.RadioButton costRadioButton;
        private System.Windows.Forms.RadioButton valueRadioButton;
        private UnitControl contributionUnitControl;
        private UnitControl flowUnitControl;
    }
}
