/*
 * Lists a plant's status messages, one row per ErrorItem handed to Add with its type, node name
 * and text, and passes the node of a clicked row back through SelectNode. Each row's Tag keeps its
 * ErrorItem so that the click handler can recover the node.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Modeless list of the status messages of a plant; clicking a message selects the node it
    /// concerns through <see cref="SelectNode"/>.
    /// </summary>
    public class PlantStatusForm : Form
    {
        private ListView lvMessages;
        private ColumnHeader chType;
        private ColumnHeader chNode;
        private ColumnHeader chMessage;
        private Panel panel1;
        private Button bClose;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlantStatusForm"/> class.
        /// </summary>
        public PlantStatusForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised with the node of a message when the message is clicked (null for a message
        /// about the whole flowsheet).
        /// </summary>
        public event Action<EquipmentNodeBase> SelectNode;

        /// <summary>
        /// Adds a message to the list; errors show in red and warnings in blue.
        /// </summary>
        /// <param name="item">The message.</param>
        public void Add(ErrorItem item)
        {
            // A message with no node gets an empty Node cell; the three strings fill the Type,
            // Node and Message columns in that order.
            ListViewItem line = new ListViewItem(new string[] { item.Type.ToString(), item.Item == null ? string.Empty : item.Item.Name, item.Message });
            line.Tag = item;
            // Any type ordered at or above Error turns red, so this depends on the order of the
            // MessageType values; other types keep the default colour.
            if (item.Type >= MessageType.Error)
            {
                line.ForeColor = Color.Red;
            }
            else if (item.Type == MessageType.Warning)
            {
                line.ForeColor = Color.Blue;
            }

            lvMessages.Items.Add(line);
        }

        private void lvMessages_Click(object sender, EventArgs e)
        {
            // Nothing happens without a selection or without a subscriber; MultiSelect is off, so
            // the first selected item is the only one.
            if (lvMessages.SelectedItems.Count > 0 && SelectNode != null)
            {
                SelectNode(((ErrorItem)lvMessages.SelectedItems[0].Tag).Item);
            }
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void PlantStatusForm_Shown(object sender, EventArgs e)
        {
            // Sizes the columns once, to the rows added before the form is shown; rows added later
            // do not resize them.
            lvMessages.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lvMessages = new System.Windows.Forms.ListView();
            this.chType = new System.Windows.Forms.ColumnHeader();
            this.chNode = new System.Windows.Forms.ColumnHeader();
            this.chMessage = new System.Windows.Forms.ColumnHeader();
            this.panel1 = new System.Windows.Forms.Panel();
            this.bClose = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvMessages
            // 
            this.lvMessages.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.chType, this.chNode, this.chMessage });
            this.lvMessages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvMessages.FullRowSelect = true;
            this.lvMessages.HideSelection = false;
            this.lvMessages.MultiSelect = false;
            this.lvMessages.Name = "lvMessages";
            this.lvMessages.View = System.Windows.Forms.View.Details;
            this.lvMessages.Click += new System.EventHandler(this.lvMessages_Click);
            this.chType.Text = "Type";
            this.chType.Width = 80;
            this.chNode.Text = "Node";
            this.chNode.Width = 100;
            this.chMessage.Text = "Message";
            this.chMessage.Width = 400;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.bClose);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(600, 36);
            // 
            // bClose
            // 
            this.bClose.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.bClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bClose.Location = new System.Drawing.Point(516, 6);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(75, 23);
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // PlantStatusForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bClose;
            this.ClientSize = new System.Drawing.Size(600, 300);
            this.Controls.Add(this.lvMessages);
            this.Controls.Add(this.panel1);
            this.Name = "PlantStatusForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Plant status";
            this.Shown += new System.EventHandler(this.PlantStatusForm_Shown);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
