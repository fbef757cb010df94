/*
 * A modal dialog wraps ComponentSelectorCtrl with OK, Cancel and Clear buttons and returns the
 * picked ComponentEntry. The list is filled when the form is first shown. Double-clicking a row
 * closes the form with OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream
{
    public class ComponentSelectorDlg : Form
    {
        private IContainer components;
        private Panel panel1;
        private Button bOK;
        private Button bCancel;
        private ComponentSelectorCtrl componentSelectorCtrl1;
        private Button clearButton;

        public ComponentSelectorDlg()
        {
            InitializeComponent();
        }

        public bool IncludeTotal
        {
            get { return componentSelectorCtrl1.IncludeTotal;}
            set { componentSelectorCtrl1.IncludeTotal = value; }
        }

        private void componentSelectorCtrl1_DoubleClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Returns the selected entry only if the dialog closes with OK; Cancel or closing the
        /// window returns null.
        /// </summary>
        public static ComponentEntry DisplayDialog(IWin32Window parent)
        {
            using (ComponentSelectorDlg dlg = new ComponentSelectorDlg())
            {
                if (dlg.ShowDialog(parent) == DialogResult.OK)
                {
                    return dlg.componentSelectorCtrl1.SelectedComponent;
                }
                return null;
            }
        }

        public ComponentEntry Component
        {
            get { return componentSelectorCtrl1.SelectedComponent; }
            set { componentSelectorCtrl1.SelectedComponent = value; }
        }

        /// <summary>
        /// Because clearButton's DialogResult is OK, clearing also closes the dialog, and
        /// DisplayDialog then returns null.
        /// </summary>
        private void clearButton_Click(object sender, EventArgs e)
        {
            componentSelectorCtrl1.SelectedComponent = null;
        }

        /// <summary>
        /// The list is filled here, so IncludeTotal must be set before the dialog is shown.
        /// </summary>
        private void ComponentSelectorDlg_Shown(object sender, EventArgs e)
        {
            componentSelectorCtrl1.InitialiseList();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ComponentSelectorDlg));
            this.panel1 = new Panel();
            this.clearButton = new Button();
            this.bOK = new Button();
            this.bCancel = new Button();
            this.componentSelectorCtrl1 = new ComponentSelectorCtrl();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.clearButton);
            this.panel1.Controls.Add(this.bOK);
            this.panel1.Controls.Add(this.bCancel);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // clearButton
            // 
            resources.ApplyResources(this.clearButton, "clearButton");
            this.clearButton.DialogResult = DialogResult.OK;
            this.clearButton.Name = "clearButton";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new EventHandler(this.clearButton_Click);
            // 
            // bOK
            // 
            resources.ApplyResources(this.bOK, "bOK");
            this.bOK.DialogResult = DialogResult.OK;
            this.bOK.Name = "bOK";
            this.bOK.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            resources.ApplyResources(this.bCancel, "bCancel");
            this.bCancel.DialogResult = DialogResult.Cancel;
            this.bCancel.Name = "bCancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // componentSelectorCtrl1
            // 
            resources.ApplyResources(this.componentSelectorCtrl1, "componentSelectorCtrl1");
            this.componentSelectorCtrl1.IncludeTotal = false;
            this.componentSelectorCtrl1.Name = "componentSelectorCtrl1";
            this.componentSelectorCtrl1.SelectedComponent = null;
            this.componentSelectorCtrl1.DoubleClick += new EventHandler(this.componentSelectorCtrl1_DoubleClick);
            // 
            // ComponentSelectorDlg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.componentSelectorCtrl1);
            this.Controls.Add(this.panel1);
            this.Name = "ComponentSelectorDlg";
            this.Shown += new EventHandler(this.ComponentSelectorDlg_Shown);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
