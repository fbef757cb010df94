using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// The plant design window: the flowsheet designer on a model, with OK to keep the changes
    /// and Cancel to put the model back as it was (while the model still allows it).
    /// </summary>
    public class PlantDesignForm : Form
    {
        private DownstreamFlowsheet2Form downstreamFlowsheet2Form1;
        private Panel panel1;
        private Button bOK;
        private Button bCancel;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlantDesignForm"/> class.
        /// </summary>
        public PlantDesignForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the model being designed; setting it (again) redisplays the model.
        /// </summary>
        public FlowsheetModel FlowsheetModel
        {
            get { return downstreamFlowsheet2Form1.FlowsheetModel; }
            set { downstreamFlowsheet2Form1.FlowsheetModel = value; }
        }

        /// <summary>
        /// Shows the design window on a model.
        /// </summary>
        /// <param name="parent">The parent window.</param>
        /// <param name="model">The model to design.</param>
        /// <param name="log">Where the outcome is logged.</param>
        /// <param name="shown">Called when the window has been shown, with the form as sender; may be null.</param>
        /// <returns>true when the design was accepted.</returns>
        public static bool EditPlantDesign(IWin32Window parent, FlowsheetModel model, IMessage log, EventHandler shown)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            using (MemoryStream snapshot = new MemoryStream())
            {
                // The model as it was, read back on Cancel.
                using (XmlWriter writer = XmlWriter.Create(snapshot))
                {
                    model.Save(writer, FlowsheetModel.SaveOptions.All);
                }

                // The key objects that the model's data and its callers hold, kept on Cancel.
                List<object> keys = new List<object>(model.Keys);
                bool wasDirty = model.IsDirty;
                bool wasDesignChanged = model.IsDesignChanged;
                model.CanCancel = true;
                DialogResult result;
                EventHandler<EventArgs> updated = null;
                using (PlantDesignForm form = new PlantDesignForm())
                {
                    form.FlowsheetModel = model;
                    updated = delegate { form.bCancel.Enabled = model.CanCancel; };
                    model.Updated += updated;
                    if (shown != null)
                    {
                        form.Shown += shown;
                    }

                    try
                    {
                        result = form.ShowDialog(parent);
                    }
                    finally
                    {
                        model.Updated -= updated;
                        form.FlowsheetModel = null;
                    }
                }

                if (result != DialogResult.OK && model.CanCancel)
                {
                    snapshot.Position = 0;
                    model.Load(new XPathDocument(snapshot).CreateNavigator(), keys);
                    model.IsDirty = wasDirty;
                    model.IsDesignChanged = wasDesignChanged;
                    log.Log(MessageType.Information, "Plant design cancelled: " + model.Name);
                    return false;
                }

                log.Log(MessageType.Information, "Plant design accepted: " + model.Name);
                return true;
            }
        }

        private void PlantDesignForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Once the model can no longer be put back, closing keeps the changes.
            if (DialogResult != DialogResult.OK && !FlowsheetModel.CanCancel)
            {
                DialogResult = DialogResult.OK;
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.downstreamFlowsheet2Form1 = new DownstreamFlowsheet2Form();
            this.panel1 = new System.Windows.Forms.Panel();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // downstreamFlowsheet2Form1
            // 
            this.downstreamFlowsheet2Form1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.downstreamFlowsheet2Form1.FlowsheetModel = null;
            this.downstreamFlowsheet2Form1.Name = "downstreamFlowsheet2Form1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.bOK);
            this.panel1.Controls.Add(this.bCancel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1000, 36);
            // 
            // bOK
            // 
            this.bOK.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOK.Location = new System.Drawing.Point(832, 6);
            this.bOK.Name = "bOK";
            this.bOK.Size = new System.Drawing.Size(75, 23);
            this.bOK.Text = "OK";
            this.bOK.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(913, 6);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // PlantDesignForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 700);
            this.Controls.Add(this.downstreamFlowsheet2Form1);
            this.Controls.Add(this.panel1);
            this.Name = "PlantDesignForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Plant design";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PlantDesignForm_FormClosing);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
