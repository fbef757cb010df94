using System.Windows.Forms;
using System.Xml.XPath;
using System.IO;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	#region PropertyDlg class
	/// <summary>
	/// Dialog hosting the property editor of an equipment node.
	/// </summary>
    public class PropertyDlg : System.Windows.Forms.Form
    {
        #region Data
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button bOK;
        private System.Windows.Forms.Button bCancel;
        private EditorPanel pEditor;
        #endregion

        #region Initialisation and Termination
		/// <summary>
		/// Constructor - This is a dialog box containing a property window, an OK and a Cancel button.
        /// OK and Cancel buttons add no further functionality, just using the natural .Net dialog 
        /// box return. 
		/// </summary>
        public PropertyDlg()
        {
            InitializeComponent();
		}
        #endregion

        #region Public Methods
        /// <summary>
        /// Show a dialog containing the appropriate information for the specified unit 
        /// operation and allow the properties to be updated. The function returns false 
        /// and no changes are made to the data if the user cancels the dialog.
        /// </summary>
        /// <param name="parent">Owning window</param>
        /// <param name="node">The node to be displayed/modified</param>
        /// <returns>True if the properties have been updated</returns>
        public static bool DisplayDialog(IWin32Window parent, EquipmentNodeBase node)
        {
            // With no node there is nothing to edit, and no dialog is shown.
            if (node == null)
                return false;
            
            // Save the current properties so that we can revert if cancel is pressed
            DialogResult result;
            // The snapshot is taken before CurrentKey is switched, so it is written under the
            // caller's key.
            using (MemoryStream ms = new MemoryStream())
            {
                // Write out the xml representation of the node
                using (System.Xml.XmlWriter w = System.Xml.XmlWriter.Create(ms))
                {
                    // The node's XML is wrapped in a "node" element, which the restore step
                    // selects again before ReadXml. Disposing the writer flushes it into ms, and
                    // XmlWriter.Create leaves the stream open by default.
                    w.WriteStartDocument(true);
                    w.WriteStartElement("node");
                    node.WriteXml(w);
                    w.WriteEndElement();
                    w.WriteEndDocument();
                }

                // Force current key to refer to design so that changes are
                // permitted.
                object key = node.FlowsheetModel.CurrentKey;
                // The caller's key is put back in finally, even if creating or showing the dialog
                // throws.
                try
                {
                    node.FlowsheetModel.CurrentKey = node.FlowsheetModel.DesignKey;
                    // Create a dialog box containing the property window and configure 
                    // it appropriately.
                    using (PropertyDlg dlg = new PropertyDlg())
                    {
                        EditorPanel pEditor = dlg.pEditor;

                        // The control must derive from BaseProperties, otherwise the as-cast
                        // yields null and the next line throws NullReferenceException. As a child
                        // of the dialog, it is disposed along with it.
                        Control ctrl = node.CreateControl(EditModes.Design);
                        (ctrl as BaseProperties).EditMode = BaseProperties.EditorMode.RestrictedDesign;

                        pEditor.Controls.Add(ctrl);
                        ctrl.Dock = DockStyle.Fill;

                        result = dlg.ShowDialog(parent);
                    }
                }
                finally
                {
                    node.FlowsheetModel.CurrentKey = key;
                }
                // On OK the edits already applied to the node are kept and nothing is read back.
                if (result == DialogResult.OK)
                {
                    return true;
                }


                // Restore the original node
                ms.Position = 0;
                // The stream was rewound just above, so the snapshot is read from its start.
                XPathDocument xpDoc = new XPathDocument(ms);
                XPathNavigator nav = xpDoc.CreateNavigator();
                nav = nav.SelectSingleNode("node");
                node.ReadXml(nav);
            }

            // OK was not selected we have the original result in place
            return false;
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertyDlg));
            this.panel1 = new System.Windows.Forms.Panel();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.pEditor = new EditorPanel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.bOK);
            this.panel1.Controls.Add(this.bCancel);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // bOK
            // 
            resources.ApplyResources(this.bOK, "bOK");
            this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOK.Name = "bOK";
            this.bOK.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            resources.ApplyResources(this.bCancel, "bCancel");
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Name = "bCancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // pEditor
            // 
            resources.ApplyResources(this.pEditor, "pEditor");
            this.pEditor.Name = "pEditor";
            // 
            // PropertyDlg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pEditor);
            this.Controls.Add(this.panel1);
            this.Name = "PropertyDlg";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Dispose
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }
        #endregion
    }
	#endregion
}
