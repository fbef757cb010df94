/*
 * Asks for a plot view name and a public or private choice, then stores the given datums under
 * that name. DisplayDialog shows the form modally, and the form's FormClosing handler checks the
 * name against the model's views before OK can close it. On OK, DisplayDialog builds a path for
 * each datum and adds the set to the public or private plots. A name that is empty after trimming,
 * or already used, keeps the dialog open.
 */
using System.Windows.Forms;
using BelneLia.Ethylene.Downstream.PropertyEditors;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Saves the datums of a plot as a named plot view of the model: public views are saved with
    /// the plant, private ones on this computer.
    /// </summary>
    public class AddPlotViewDlg : Form
    {
        private FlowsheetModel _model;

        private Label lName;
        private TextBox tbName;
        private RadioButton rbPublic;
        private RadioButton rbPrivate;
        private Button bOK;
        private Button bCancel;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddPlotViewDlg"/> class.
        /// </summary>
        public AddPlotViewDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Asks for the name of the view and adds the datums to the model's plot views under it.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="datums">The datums plotted.</param>
        /// <param name="model">The model that keeps the view.</param>
        public static void DisplayDialog(Form parent, DatumCollection datums, FlowsheetModel model)
        {
            using (AddPlotViewDlg dlg = new AddPlotViewDlg())
            {
                // The model must be set before ShowDialog, because the closing check reads its
                // standard, public and private views.
                dlg._model = model;
                if (dlg.ShowDialog(parent) != DialogResult.OK)
                {
                    return;
                }

                PathCollection paths = new PathCollection();
                // The name is trimmed the same way as in the closing check, so the stored name is
                // the one that was validated.
                paths.Name = dlg.tbName.Text.Trim();
                DatumCollection allDatums = model.AllDatums;
                try
                {
                    foreach (Datum datum in datums.DatumList)
                    {
                        paths.Add(ParameterDatumSupport.BuildDatumPath(datum, allDatums));
                    }
                }
                finally
                {
                    // The collection from AllDatums is cleared whether or not building a path
                    // throws.
                    allDatums.ClearAllDatums();
                }

                if (dlg.rbPublic.Checked)
                {
                    model.PublicPlots.AddPathList(paths);
                    // Only a public view marks the model dirty; a private view leaves IsDirty
                    // unchanged.
                    model.IsDirty = true;
                }
                else
                {
                    model.PrivatePlots.AddPathList(paths);
                }
            }
        }

        private void AddPlotViewDlg_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A view needs a name that no standard, public or private view has yet.
            string name = tbName.Text.Trim();
            // Cancel and Escape set DialogResult to Cancel, so they close the form without this
            // check; setting e.Cancel keeps the dialog open.
            if (DialogResult == DialogResult.OK &&
                (name.Length == 0 || _model.StandardPlots.ContainsKey(name) || _model.PublicPlots.ContainsKey(name) || _model.PrivatePlots.ContainsKey(name)))
            {
                MessageBox.Show(this, "Enter a name that no plot view has yet.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lName = new System.Windows.Forms.Label();
            this.tbName = new System.Windows.Forms.TextBox();
            this.rbPublic = new System.Windows.Forms.RadioButton();
            this.rbPrivate = new System.Windows.Forms.RadioButton();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lName
            // 
            this.lName.Location = new System.Drawing.Point(12, 15);
            this.lName.Name = "lName";
            this.lName.Size = new System.Drawing.Size(60, 16);
            this.lName.Text = "Name";
            // 
            // tbName
            // 
            this.tbName.Location = new System.Drawing.Point(78, 12);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(220, 20);
            // 
            // rbPublic
            // 
            this.rbPublic.Checked = true;
            this.rbPublic.Location = new System.Drawing.Point(78, 40);
            this.rbPublic.Name = "rbPublic";
            this.rbPublic.Size = new System.Drawing.Size(220, 20);
            this.rbPublic.Text = "Public (saved with the plant)";
            // 
            // rbPrivate
            // 
            this.rbPrivate.Location = new System.Drawing.Point(78, 62);
            this.rbPrivate.Name = "rbPrivate";
            this.rbPrivate.Size = new System.Drawing.Size(220, 20);
            this.rbPrivate.Text = "Private (this computer only)";
            // 
            // bOK
            // 
            this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOK.Location = new System.Drawing.Point(142, 94);
            this.bOK.Name = "bOK";
            this.bOK.Size = new System.Drawing.Size(75, 23);
            this.bOK.Text = "OK";
            this.bOK.UseVisualStyleBackColor = true;
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(223, 94);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            // 
            // AddPlotViewDlg
            // 
            this.AcceptButton = this.bOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(312, 129);
            this.Controls.Add(this.lName);
            this.Controls.Add(this.tbName);
            this.Controls.Add(this.rbPublic);
            this.Controls.Add(this.rbPrivate);
            this.Controls.Add(this.bOK);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddPlotViewDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add to plot views";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AddPlotViewDlg_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
