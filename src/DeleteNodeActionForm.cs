/*
 * Shows a modal list asking which downstream node of a node being deleted takes its place, and
 * returns the choice through the out parameter of Display. A fixed first entry stands for deleting
 * the whole branch. Display fills the list, runs the dialog and reads the selection after it
 * closes, so that first entry comes back as a null replacement.
 */
using System.Windows.Forms;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Asks which of the downstream nodes of a node being deleted takes its place; the first
    /// choice deletes the whole branch and leaves a placeholder.
    /// </summary>
    public class DeleteNodeActionForm : Form
    {
        private Label lPrompt;
        private ListBox lbChoices;
        private Button bOK;
        private Button bCancel;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteNodeActionForm"/> class.
        /// </summary>
        public DeleteNodeActionForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the choices for deleting <paramref name="node"/>.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="node">The node to delete.</param>
        /// <param name="replacement">The downstream node chosen to take the node's place, or null
        /// when the whole branch goes.</param>
        /// <returns>OK when a choice was made.</returns>
        public static DialogResult Display(DownstreamFlowsheet2Form parent, EquipmentNodeBase node, out EquipmentNodeBase replacement)
        {
            using (DeleteNodeActionForm dlg = new DeleteNodeActionForm())
            {
                dlg.lPrompt.Text = "Delete " + node.Name + ". Which downstream node takes its place?";
                // Index 0 is a string, not a node, so the as-cast after the dialog turns it into a
                // null replacement.
                dlg.lbChoices.Items.Add("None: delete the whole branch");
                foreach (EquipmentNodeBase downstream in node.Downstream)
                {
                    if (downstream != null && !(downstream is ToDoNode))
                    {
                        dlg.lbChoices.Items.Add(downstream);
                    }
                }

                // Preselecting index 0 means pressing OK straight away deletes the whole branch.
                dlg.lbChoices.SelectedIndex = 0;
                DialogResult result = dlg.ShowDialog(parent);
                // This is read even after Cancel, so callers must check the returned result before
                // using replacement.
                replacement = dlg.lbChoices.SelectedItem as EquipmentNodeBase;
                return result;
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lPrompt = new System.Windows.Forms.Label();
            this.lbChoices = new System.Windows.Forms.ListBox();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lPrompt
            // 
            this.lPrompt.Location = new System.Drawing.Point(12, 9);
            this.lPrompt.Name = "lPrompt";
            this.lPrompt.Size = new System.Drawing.Size(320, 32);
            // 
            // lbChoices
            // 
            this.lbChoices.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lbChoices.DisplayMember = "Name";
            this.lbChoices.Location = new System.Drawing.Point(12, 44);
            this.lbChoices.Name = "lbChoices";
            this.lbChoices.Size = new System.Drawing.Size(320, 121);
            this.lbChoices.DoubleClick += new System.EventHandler(this.lbChoices_DoubleClick);
            // 
            // bOK
            // 
            this.bOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOK.Location = new System.Drawing.Point(176, 176);
            this.bOK.Name = "bOK";
            this.bOK.Size = new System.Drawing.Size(75, 23);
            this.bOK.Text = "OK";
            this.bOK.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(257, 176);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // DeleteNodeActionForm
            // 
            this.AcceptButton = this.bOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(344, 211);
            this.Controls.Add(this.lPrompt);
            this.Controls.Add(this.lbChoices);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "DeleteNodeActionForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Delete branch";
            this.ResumeLayout(false);
        }

        #endregion

        private void lbChoices_DoubleClick(object sender, System.EventArgs e)
        {
            // On a modal form, setting DialogResult closes it, so a double-click accepts the entry
            // just as OK does.
            DialogResult = DialogResult.OK;
        }
    }
}
