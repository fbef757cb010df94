
namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    partial class ReactionPropertiesCtrl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReactionPropertiesCtrl));
            this.reactionsListBox = new System.Windows.Forms.ListBox();
            this.removeButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cbSchedulableConversion = new System.Windows.Forms.CheckBox();
            this.keyComponentSelectionCtrl = new ComponentSelectionCtrl();
            this.setKeyButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.keyStoichiometry = new System.Windows.Forms.TextBox();
            this.keyConversion = new System.Windows.Forms.TextBox();
            this.gbAdditionalComponent = new System.Windows.Forms.GroupBox();
            this.additionalComponentSelectionCtrl = new ComponentSelectionCtrl();
            this.setAdditionalButton = new System.Windows.Forms.Button();
            this.additionalStoichiometry = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.gbProducts = new System.Windows.Forms.GroupBox();
            this.productComponentSelectionCtrl = new ComponentSelectionCtrl();
            this.changeButton = new System.Windows.Forms.Button();
            this.addButton = new System.Windows.Forms.Button();
            this.productStoichiometry = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.elementalBalanceGroupBox = new System.Windows.Forms.GroupBox();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.rightH = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.leftH = new System.Windows.Forms.TextBox();
            this.rightC = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.rightO = new System.Windows.Forms.TextBox();
            this.leftC = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.leftO = new System.Windows.Forms.TextBox();
            this.equationRichTextBox = new System.Windows.Forms.RichTextBox();
            this.groupBox1.SuspendLayout();
            this.gbAdditionalComponent.SuspendLayout();
            this.gbProducts.SuspendLayout();
            this.elementalBalanceGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // reactionsListBox
            // 
            resources.ApplyResources(this.reactionsListBox, "reactionsListBox");
            this.reactionsListBox.BackColor = System.Drawing.SystemColors.Window;
            this.reactionsListBox.FormattingEnabled = true;
            this.reactionsListBox.Name = "reactionsListBox";
            this.reactionsListBox.SelectedValueChanged += new System.EventHandler(this.reactionsListBox_SelectedValueChanged);
            // 
            // removeButton
            // 
            resources.ApplyResources(this.removeButton, "removeButton");
            this.removeButton.Name = "removeButton";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.cbSchedulableConversion);
            this.groupBox1.Controls.Add(this.keyComponentSelectionCtrl);
            this.groupBox1.Controls.Add(this.setKeyButton);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label12);
            this.groupBox1.Controls.Add(this.keyStoichiometry);
            this.groupBox1.Controls.Add(this.keyConversion);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // cbSchedulableConversion
            // 
            resources.ApplyResources(this.cbSchedulableConversion, "cbSchedulableConversion");
            this.cbSchedulableConversion.Name = "cbSchedulableConversion";
            this.cbSchedulableConversion.UseVisualStyleBackColor = true;
            this.cbSchedulableConversion.CheckedChanged += new System.EventHandler(this.cbSchedulableConversion_CheckedChanged);
            // 
            // keyComponentSelectionCtrl
            // 
            resources.ApplyResources(this.keyComponentSelectionCtrl, "keyComponentSelectionCtrl");
            this.keyComponentSelectionCtrl.ComponentName = "";
            this.keyComponentSelectionCtrl.IncludeTotal = false;
            this.keyComponentSelectionCtrl.Name = "keyComponentSelectionCtrl";
            this.keyComponentSelectionCtrl.Prompt = "Component";
            this.keyComponentSelectionCtrl.Separation = 99;
            this.keyComponentSelectionCtrl.ComponentSelected += new System.EventHandler(this.SelectedComponentChanged);
            // 
            // setKeyButton
            // 
            resources.ApplyResources(this.setKeyButton, "setKeyButton");
            this.setKeyButton.Name = "setKeyButton";
            this.setKeyButton.UseVisualStyleBackColor = true;
            this.setKeyButton.Click += new System.EventHandler(this.setKeyButton_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // keyStoichiometry
            // 
            resources.ApplyResources(this.keyStoichiometry, "keyStoichiometry");
            this.keyStoichiometry.Name = "keyStoichiometry";
            this.keyStoichiometry.TextChanged += new System.EventHandler(this.SelectedTextChanged);
            // 
            // keyConversion
            // 
            resources.ApplyResources(this.keyConversion, "keyConversion");
            this.keyConversion.Name = "keyConversion";
            this.keyConversion.TextChanged += new System.EventHandler(this.SelectedTextChanged);
            // 
            // gbAdditionalComponent
            // 
            resources.ApplyResources(this.gbAdditionalComponent, "gbAdditionalComponent");
            this.gbAdditionalComponent.Controls.Add(this.additionalComponentSelectionCtrl);
            this.gbAdditionalComponent.Controls.Add(this.setAdditionalButton);
            this.gbAdditionalComponent.Controls.Add(this.additionalStoichiometry);
            this.gbAdditionalComponent.Controls.Add(this.label4);
            this.gbAdditionalComponent.Name = "gbAdditionalComponent";
            this.gbAdditionalComponent.TabStop = false;
            // 
            // additionalComponentSelectionCtrl
            // 
            resources.ApplyResources(this.additionalComponentSelectionCtrl, "additionalComponentSelectionCtrl");
            this.additionalComponentSelectionCtrl.ComponentName = "";
            this.additionalComponentSelectionCtrl.IncludeTotal = false;
            this.additionalComponentSelectionCtrl.Name = "additionalComponentSelectionCtrl";
            this.additionalComponentSelectionCtrl.Prompt = "Component";
            this.additionalComponentSelectionCtrl.Separation = 99;
            this.additionalComponentSelectionCtrl.ComponentSelected += new System.EventHandler(this.SelectedComponentChanged);
            // 
            // setAdditionalButton
            // 
            resources.ApplyResources(this.setAdditionalButton, "setAdditionalButton");
            this.setAdditionalButton.Name = "setAdditionalButton";
            this.setAdditionalButton.UseVisualStyleBackColor = true;
            this.setAdditionalButton.Click += new System.EventHandler(this.setAdditionalButton_Click);
            // 
            // additionalStoichiometry
            // 
            resources.ApplyResources(this.additionalStoichiometry, "additionalStoichiometry");
            this.additionalStoichiometry.Name = "additionalStoichiometry";
            this.additionalStoichiometry.TextChanged += new System.EventHandler(this.SelectedTextChanged);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // gbProducts
            // 
            resources.ApplyResources(this.gbProducts, "gbProducts");
            this.gbProducts.Controls.Add(this.productComponentSelectionCtrl);
            this.gbProducts.Controls.Add(this.changeButton);
            this.gbProducts.Controls.Add(this.addButton);
            this.gbProducts.Controls.Add(this.productStoichiometry);
            this.gbProducts.Controls.Add(this.label6);
            this.gbProducts.Name = "gbProducts";
            this.gbProducts.TabStop = false;
            // 
            // productComponentSelectionCtrl
            // 
            resources.ApplyResources(this.productComponentSelectionCtrl, "productComponentSelectionCtrl");
            this.productComponentSelectionCtrl.ComponentName = "";
            this.productComponentSelectionCtrl.IncludeTotal = false;
            this.productComponentSelectionCtrl.Name = "productComponentSelectionCtrl";
            this.productComponentSelectionCtrl.Prompt = "Component:";
            this.productComponentSelectionCtrl.Separation = 99;
            this.productComponentSelectionCtrl.ComponentSelected += new System.EventHandler(this.SelectedComponentChanged);
            // 
            // changeButton
            // 
            resources.ApplyResources(this.changeButton, "changeButton");
            this.changeButton.Name = "changeButton";
            this.changeButton.UseVisualStyleBackColor = true;
            this.changeButton.Click += new System.EventHandler(this.changeButton_Click);
            // 
            // addButton
            // 
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.Name = "addButton";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // productStoichiometry
            // 
            resources.ApplyResources(this.productStoichiometry, "productStoichiometry");
            this.productStoichiometry.Name = "productStoichiometry";
            this.productStoichiometry.TextChanged += new System.EventHandler(this.SelectedTextChanged);
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // elementalBalanceGroupBox
            // 
            resources.ApplyResources(this.elementalBalanceGroupBox, "elementalBalanceGroupBox");
            this.elementalBalanceGroupBox.Controls.Add(this.label13);
            this.elementalBalanceGroupBox.Controls.Add(this.label14);
            this.elementalBalanceGroupBox.Controls.Add(this.rightH);
            this.elementalBalanceGroupBox.Controls.Add(this.label9);
            this.elementalBalanceGroupBox.Controls.Add(this.leftH);
            this.elementalBalanceGroupBox.Controls.Add(this.rightC);
            this.elementalBalanceGroupBox.Controls.Add(this.label10);
            this.elementalBalanceGroupBox.Controls.Add(this.rightO);
            this.elementalBalanceGroupBox.Controls.Add(this.leftC);
            this.elementalBalanceGroupBox.Controls.Add(this.label11);
            this.elementalBalanceGroupBox.Controls.Add(this.leftO);
            this.elementalBalanceGroupBox.Name = "elementalBalanceGroupBox";
            this.elementalBalanceGroupBox.TabStop = false;
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.Name = "label14";
            // 
            // rightH
            // 
            resources.ApplyResources(this.rightH, "rightH");
            this.rightH.Name = "rightH";
            this.rightH.ReadOnly = true;
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // leftH
            // 
            resources.ApplyResources(this.leftH, "leftH");
            this.leftH.Name = "leftH";
            this.leftH.ReadOnly = true;
            // 
            // rightC
            // 
            resources.ApplyResources(this.rightC, "rightC");
            this.rightC.Name = "rightC";
            this.rightC.ReadOnly = true;
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // rightO
            // 
            resources.ApplyResources(this.rightO, "rightO");
            this.rightO.Name = "rightO";
            this.rightO.ReadOnly = true;
            // 
            // leftC
            // 
            resources.ApplyResources(this.leftC, "leftC");
            this.leftC.Name = "leftC";
            this.leftC.ReadOnly = true;
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // leftO
            // 
            resources.ApplyResources(this.leftO, "leftO");
            this.leftO.Name = "leftO";
            this.leftO.ReadOnly = true;
            // 
            // equationRichTextBox
            // 
            resources.ApplyResources(this.equationRichTextBox, "equationRichTextBox");
            this.equationRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.equationRichTextBox.Name = "equationRichTextBox";
            this.equationRichTextBox.ReadOnly = true;
            this.equationRichTextBox.TabStop = false;
            // 
            // ReactionPropertiesCtrl
            // 
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.elementalBalanceGroupBox);
            this.Controls.Add(this.reactionsListBox);
            this.Controls.Add(this.gbProducts);
            this.Controls.Add(this.equationRichTextBox);
            this.Controls.Add(this.gbAdditionalComponent);
            this.Controls.Add(this.groupBox1);
            this.Name = "ReactionPropertiesCtrl";
            resources.ApplyResources(this, "$this");
            this.Leave += new System.EventHandler(this.ReactionPropertiesCtrl_Leave);
            this.Resize += new System.EventHandler(this.ReactionPropertiesCtrl_Resize);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.gbAdditionalComponent.ResumeLayout(false);
            this.gbAdditionalComponent.PerformLayout();
            this.gbProducts.ResumeLayout(false);
            this.gbProducts.PerformLayout();
            this.elementalBalanceGroupBox.ResumeLayout(false);
            this.elementalBalanceGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListBox reactionsListBox;
        private System.Windows.Forms.Button removeButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button setKeyButton;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox keyStoichiometry;
        private System.Windows.Forms.TextBox keyConversion;
        private System.Windows.Forms.GroupBox gbAdditionalComponent;
        private System.Windows.Forms.Button setAdditionalButton;
        private System.Windows.Forms.TextBox additionalStoichiometry;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox gbProducts;
        private System.Windows.Forms.Button changeButton;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.TextBox productStoichiometry;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox elementalBalanceGroupBox;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox rightH;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox leftH;
        private System.Windows.Forms.TextBox rightC;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox rightO;
        private System.Windows.Forms.TextBox leftC;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox leftO;
        private System.Windows.Forms.RichTextBox equationRichTextBox;
        private ComponentSelectionCtrl keyComponentSelectionCtrl;
        private ComponentSelectionCtrl additionalComponentSelectionCtrl;
        private ComponentSelectionCtrl productComponentSelectionCtrl;
        private System.Windows.Forms.CheckBox cbSchedulableConversion;
    }
}
