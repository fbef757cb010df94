/*
 * Shows a modal dialog that edits a mixer feed stream in place and undoes the edits unless the
 * user confirms. EditMixStream saves the stream as XML in memory, hands the live object to the
 * embedded properties control, and reads the saved XML back into the stream for any result other
 * than OK. The OK button starts disabled for an existing stream. It becomes enabled through
 * UpdateButtons, which the Shown handler attaches as the control's change callback.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    /// <summary>
    /// Dialog for editing a mixer feed stream.
    /// </summary>
    public class MixerStreamDlg : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button bOK;
        private System.Windows.Forms.Button bCancel;
        private MixerPropertiesCtrl mixerPropertiesCtrl1;

        /// <summary>
        /// Initializes a new instance of the <see cref="MixerStreamDlg"/> class.
        /// </summary>
        public MixerStreamDlg()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Edits the mix stream.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="node">The node.</param>
        /// <param name="mixStream">The mix stream.</param>
        /// <param name="isFullDesignMode">if set to <c>true</c> [is full design mode].</param>
        /// <param name="newStream">if set to <c>true</c> [new stream].</param>
        /// <returns></returns>
        public static DialogResult EditMixStream(
            IWin32Window parent,
            EquipmentNodeBase node,
            MixerFeedStream mixStream,
            bool isFullDesignMode,
            bool newStream)
        {
            if (mixStream == null)
            {
                throw new ArgumentNullException("mixStream");
            }

            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // The saved copy lives only for this call: the same buffer is written, rewound and, if
            // the user does not confirm, read back.
            using (var memoryStream = new MemoryStream())
            {
                // Gives the current key a read-write key when it has none, before the stream is
                // serialized.
                if (string.IsNullOrEmpty((node.FlowsheetModel.CurrentKey as KeyBase).ReadWriteKey))
                {
                    (node.FlowsheetModel.CurrentKey as KeyBase).ReadWriteKey = "Key1";
                }

                // Disposing the writer at the end of this block flushes the XML into the memory
                // stream, and that must happen before the stream is rewound and read.
                using (var writer = XmlWriter.Create(memoryStream))
                {
                    writer.WriteStartDocument(true);
                    writer.WriteStartElement("mixStream");

                    // The stream writes its own content inside a mixStream wrapper element, which
                    // the restore step selects by that name.
                    mixStream.WriteXml(writer);

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }

                // Rewinds the buffer so the restore step parses from the first byte instead of
                // from the end of the written XML.
                memoryStream.Position = 0;

                DialogResult result;

                using (var dlg = new MixerStreamDlg())
                {
                    // A new stream can be accepted as it is, but an existing one cannot be
                    // confirmed until the control reports a change.
                    dlg.bOK.Enabled = newStream;
                    // The control edits the passed object directly, so changes take effect while
                    // the dialog is still open.
                    dlg.mixerPropertiesCtrl1.SetMixStream(mixStream, isFullDesignMode);
                    result = dlg.ShowDialog(parent);
                }

                // Any result other than OK, such as Cancel, reloads the saved XML, so only OK
                // keeps the edits.
                if (result != DialogResult.OK)
                {
                    XPathDocument doc = new XPathDocument(memoryStream);
                    var nav = doc.CreateNavigator();
                    XPathNavigator mixStreamNode = nav.SelectSingleNode("mixStream");
                    mixStream.ReadXml(mixStreamNode);
                }

                return result;
            }
        }

        /// <summary>
        /// Updates the buttons.
        /// </summary>
        public void UpdateButtons()
        {
            // OK is enabled and never disabled again here, so a single change notification is
            // enough to allow confirming.
            bOK.Enabled = true;
        }

        /// <summary>
        /// Handles the Shown event of the MixerStreamDlg control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void MixerStreamDlg_Shown(object sender, EventArgs e)
        {
            // InitializeComponent sets this callback to null and it is attached only once the
            // dialog is shown, so notifications raised while SetMixStream fills the control cannot
            // enable OK.
            mixerPropertiesCtrl1.DataChanged = UpdateButtons;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MixerStreamDlg));
            this.panel1 = new System.Windows.Forms.Panel();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.mixerPropertiesCtrl1 = new MixerPropertiesCtrl();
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
            // mixerPropertiesCtrl1
            // 
            this.mixerPropertiesCtrl1.DataChanged = null;
            resources.ApplyResources(this.mixerPropertiesCtrl1, "mixerPropertiesCtrl1");
            this.mixerPropertiesCtrl1.Name = "mixerPropertiesCtrl1";
            // 
            // MixerStreamDlg
            // 
            this.AcceptButton = this.bOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bCancel;
            this.Controls.Add(this.mixerPropertiesCtrl1);
            this.Controls.Add(this.panel1);
            this.Name = "MixerStreamDlg";
            this.Shown += new System.EventHandler(this.MixerStreamDlg_Shown);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
