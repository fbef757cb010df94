using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    /// <summary>
    /// Dialog for editing a split stream of a multi-stream splitter.
    /// </summary>
    public class SplitterStreamDlg : Form
    {
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button bOK;
        private System.Windows.Forms.Button bCancel;
        private SplitStreamPropertiesCtrl splitStreamPropertiesCtrl1;

        /// <summary>
        /// Initializes a new instance of the <see cref="SplitterStreamDlg"/> class.
        /// </summary>
        public SplitterStreamDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Edits the split stream.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="node">The splitter node that holds the stream.</param>
        /// <param name="splitStream">The split stream.</param>
        /// <param name="isFullDesignMode">if set to <c>true</c> [is full design mode].</param>
        /// <param name="newStream">if set to <c>true</c> [new stream].</param>
        /// <returns>OK when the edits are kept; any other result leaves the stream as it was.</returns>
        public static DialogResult EditSplitStream(
            Form parent,
            MultiStreamSplitNode node,
            SplitterStream splitStream,
            bool isFullDesignMode,
            bool newStream)
        {
            if (splitStream == null)
            {
                throw new ArgumentNullException("splitStream");
            }

            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // As in MixerStreamDlg, the stream is edited in place and restored from this XML
            // snapshot unless the dialog ends with OK.
            using (var memoryStream = new MemoryStream())
            {
                if (string.IsNullOrEmpty((node.FlowsheetModel.CurrentKey as KeyBase).ReadWriteKey))
                {
                    (node.FlowsheetModel.CurrentKey as KeyBase).ReadWriteKey = "Key1";
                }

                using (var writer = XmlWriter.Create(memoryStream))
                {
                    writer.WriteStartDocument(true);
                    writer.WriteStartElement("splitStream");

                    splitStream.WriteXml(writer);

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }

                memoryStream.Position = 0;

                DialogResult result;

                using (var dlg = new SplitterStreamDlg())
                {
                    dlg.bOK.Enabled = newStream;
                    dlg.splitStreamPropertiesCtrl1.SetSplitStream(splitStream, isFullDesignMode);
                    result = dlg.ShowDialog(parent);
                }

                if (result != DialogResult.OK)
                {
                    XPathDocument doc = new XPathDocument(memoryStream);
                    splitStream.ReadXml(doc.CreateNavigator().SelectSingleNode("splitStream"));
                }

                return result;
            }
        }

        /// <summary>
        /// Enables OK once the stream has been changed.
        /// </summary>
        public void UpdateButtons()
        {
            bOK.Enabled = true;
        }

        private void SplitterStreamDlg_Shown(object sender, EventArgs e)
        {
            // Attached only after SetSplitStream has loaded the stream, so loading cannot enable OK.
            splitStreamPropertiesCtrl1.DataChanged = UpdateButtons;
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.splitStreamPropertiesCtrl1 = new SplitStreamPropertiesCtrl();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.bOK);
            this.panel1.Controls.Add(this.bCancel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(484, 36);
            // 
            // bOK
            // 
            this.bOK.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOK.Location = new System.Drawing.Point(316, 6);
            this.bOK.Name = "bOK";
            this.bOK.Size = new System.Drawing.Size(75, 23);
            this.bOK.Text = "OK";
            this.bOK.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(397, 6);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // splitStreamPropertiesCtrl1
            // 
            this.splitStreamPropertiesCtrl1.DataChanged = null;
            this.splitStreamPropertiesCtrl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitStreamPropertiesCtrl1.Name = "splitStreamPropertiesCtrl1";
            // 
            // SplitterStreamDlg
            // 
            this.AcceptButton = this.bOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(484, 400);
            this.Controls.Add(this.splitStreamPropertiesCtrl1);
            this.Controls.Add(this.panel1);
            this.Name = "SplitterStreamDlg";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Split stream";
            this.Shown += new System.EventHandler(this.SplitterStreamDlg_Shown);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
