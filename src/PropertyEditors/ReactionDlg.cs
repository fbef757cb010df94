/*
 * Modal dialog that edits one ReactantCollection of a reactor node in place through a
 * ReactionPropertiesCtrl. EditReaction snapshots the reaction as XML into a memory stream and
 * shows the dialog. When the result is anything but OK, it reads the snapshot back into the
 * reaction. Callers therefore get either the edited reaction or the unchanged one, together with
 * the dialog result.
 */
using System;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    /// <summary>
    /// Dialog for editing a single reaction of a reactor node.
    /// </summary>
    public class ReactionDlg : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private BelneLia.Ethylene.Downstream.PropertyEditors.ReactionPropertiesCtrl reactionPropertiesCtrl1;
        private System.Windows.Forms.Button bOK;
        private System.Windows.Forms.Button bCancel;

        public ReactionDlg()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Throws ArgumentNullException for a null reaction or node. The returned result lets the
        /// caller choose follow-up work, such as regenerating a description on OK.
        /// </summary>
        public static DialogResult EditReaction(System.Windows.Forms.IWin32Window parent, EquipmentNodeBase node,
            ReactantCollection reaction, EquipmentNodeErrorDelegate errorHandler)
        {
            if (reaction == null)
                throw new ArgumentNullException("reaction");
            if (node == null)
                throw new ArgumentNullException("node");

            // Save the current properties so that we can revert if cancel is pressed
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                if (String.IsNullOrEmpty((node.FlowsheetModel.CurrentKey as KeyBase).ReadWriteKey))
                    (node.FlowsheetModel.CurrentKey as KeyBase).ReadWriteKey = "Key1";
                
                // Write out the xml representation of the node
                using (System.Xml.XmlWriter w = System.Xml.XmlWriter.Create(ms))
                {
                    w.WriteStartDocument(true);
                    w.WriteStartElement("reaction");
                    reaction.WriteXml(w);
                    w.WriteEndElement();
                    w.WriteEndDocument();
                }
                // The writer has already been disposed, and the stream is rewound so the snapshot
                // can be read from its start if it has to be restored.
                ms.Position = 0;
                DialogResult result;
                using (ReactionDlg reactionDlg = new ReactionDlg())
                {
                    // The control gets the live reaction, so edits reach it directly while the
                    // dialog is open.
                    reactionDlg.reactionPropertiesCtrl1.SetEquipment(node, errorHandler, reaction);
                    result = reactionDlg.ShowDialog(parent);
                }
                // Cancel, closing the window, or any other non-OK result reloads the reaction from
                // the snapshot's reaction element.
                if (result != DialogResult.OK)
                {
                    // Restore the original node
                    System.Xml.XPath.XPathDocument xpDoc = new System.Xml.XPath.XPathDocument(ms);
                    System.Xml.XPath.XPathNavigator nav = xpDoc.CreateNavigator();
                    nav = nav.SelectSingleNode("reaction");
                    reaction.ReadXml(nav);
                }
                return result;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }



        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReactionDlg));
            this.panel1 = new System.Windows.Forms.Panel();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.reactionPropertiesCtrl1 = new BelneLia.Ethylene.Downstream.PropertyEditors.ReactionPropertiesCtrl();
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
            this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.bOK, "bOK");
            this.bOK.Name = "bOK";
            this.bOK.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.bCancel, "bCancel");
            this.bCancel.Name = "bCancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // reactionPropertiesCtrl1
            // 
            resources.ApplyResources(this.reactionPropertiesCtrl1, "reactionPropertiesCtrl1");
            this.reactionPropertiesCtrl1.Name = "reactionPropertiesCtrl1";
            // 
            // ReactionDlg
            // 
            this.AcceptButton = this.bOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bCancel;
            this.Controls.Add(this.reactionPropertiesCtrl1);
            this.Controls.Add(this.panel1);
            this.Name = "ReactionDlg";
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }

}
