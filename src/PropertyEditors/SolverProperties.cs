/*
 * Edits a model's solver configuration. SetModel must come first, because every handler uses
 * _model. It fills the check boxes from the static SolverPreferences, the grid from the plant's
 * SolverSettings, and the list, by reflection, from the public instance fields of the plant's
 * SolverLPSettings. Each edit writes back at once, clears the model's equations and calls
 * DoFlowsheetNeedsUpdating; only the plant settings also mark the model dirty. _loading is set
 * while controls are filled, so the change handlers ignore those updates.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    /// <summary>
    /// Solver configuration editor: the process-wide <see cref="SolverPreferences"/>, the plant's
    /// solver settings (saved with the plant) and, read-only, the LP settings of the application
    /// configuration.
    /// </summary>
    public class SolverProperties : BaseProperties
    {
        /// <summary>
        /// Null until SetModel; the handlers dereference it without checking.
        /// </summary>
        private FlowsheetModel _model;
        private bool _loading;

        private GroupBox gbPreferences;
        private CheckBox cbConnectInternalStreams;
        private CheckBox cbLabelStreams;
        private CheckBox cbReuseEquations;
        private Label lSettings;
        private DataGridView dgvSettings;
        private DataGridViewTextBoxColumn colKey;
        private DataGridViewTextBoxColumn colValue;
        private Button bReset;
        private ListView lvLPSettings;
        private ColumnHeader chLPName;
        private ColumnHeader chLPValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolverProperties"/> class.
        /// </summary>
        public SolverProperties()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the solver configuration of a model.
        /// </summary>
        /// <param name="model">The flowsheet model.</param>
        public void SetModel(FlowsheetModel model)
        {
            _model = model;
            _loading = true;
            try
            {
                // The name and description are fixed and read-only for this pseudo-item.
                this.PropertyName.Text = "SOLVER";
                this.PropertyName.ReadOnly = this.descriptionTextBox.ReadOnly = true;
                this.descriptionTextBox.Text = "Solver configuration of " + model.Name;
                cbConnectInternalStreams.Checked = SolverPreferences.ConnectInternalStreams;
                cbLabelStreams.Checked = SolverPreferences.LabelStreams;
                cbReuseEquations.Checked = SolverPreferences.ReuseEquations;
                FillSettings();

                lvLPSettings.Items.Clear();
                // Only public instance fields are listed, not properties; string arrays are joined
                // with commas, and other values are converted in the current culture, so a null
                // shows as an empty string.
                foreach (FieldInfo field in typeof(SolverLPSettings).GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object value = field.GetValue(model.PlantSettings.SolverLPSettings);
                    string text = value is string[] ? string.Join(",", (string[])value) : Convert.ToString(value, CultureInfo.CurrentCulture);
                    lvLPSettings.Items.Add(new ListViewItem(new string[] { field.Name, text }));
                }
            }
            finally
            {
                _loading = false;
            }
        }

        private void FillSettings()
        {
            dgvSettings.Rows.Clear();
            // One row per key, in the order the Keys collection enumerates them; the key column is
            // read-only.
            foreach (string key in _model.PlantSettings.SolverSettings.Keys)
            {
                dgvSettings.Rows.Add(key, _model.PlantSettings.SolverSettings[key]);
            }
        }

        private void Preference_CheckedChanged(object sender, EventArgs e)
        {
            if (_loading)
                return;

            // All three preferences are copied whichever box changed.
            SolverPreferences.ConnectInternalStreams = cbConnectInternalStreams.Checked;
            SolverPreferences.LabelStreams = cbLabelStreams.Checked;
            SolverPreferences.ReuseEquations = cbReuseEquations.Checked;
            // Equations built under the old preferences are not reused.
            _model.ClearEquations();
            // The model is not marked dirty here, because these values go to SolverPreferences
            // rather than to the plant settings.
            DoFlowsheetNeedsUpdating();
        }

        private void dgvSettings_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Only value-cell changes count; header rows and the key column are ignored.
            if (_loading || e.RowIndex < 0 || e.ColumnIndex != colValue.Index)
                return;

            DataGridViewRow row = dgvSettings.Rows[e.RowIndex];
            // The cell's value is stored as an invariant-culture string under the key shown in the
            // same row.
            _model.PlantSettings.SolverSettings[(string)row.Cells[colKey.Index].Value] = Convert.ToString(row.Cells[colValue.Index].Value, CultureInfo.InvariantCulture);
            // The solver takes the settings when its equations are built.
            _model.ClearEquations();
            _model.IsDirty = true;
            DoFlowsheetNeedsUpdating();
        }

        private void bReset_Click(object sender, EventArgs e)
        {
            // Resets first, then refills under _loading, so that filling the rows does not write
            // each value back through CellValueChanged.
            _model.PlantSettings.ResetSolverSettingsToDefault();
            _loading = true;
            try
            {
                FillSettings();
            }
            finally
            {
                _loading = false;
            }

            _model.ClearEquations();
            _model.IsDirty = true;
            DoFlowsheetNeedsUpdating();
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.gbPreferences = new System.Windows.Forms.GroupBox();
            this.cbConnectInternalStreams = new System.Windows.Forms.CheckBox();
            this.cbLabelStreams = new System.Windows.Forms.CheckBox();
            this.cbReuseEquations = new System.Windows.Forms.CheckBox();
            this.lSettings = new System.Windows.Forms.Label();
            this.dgvSettings = new System.Windows.Forms.DataGridView();
            this.colKey = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.bReset = new System.Windows.Forms.Button();
            this.lvLPSettings = new System.Windows.Forms.ListView();
            this.chLPName = new System.Windows.Forms.ColumnHeader();
            this.chLPValue = new System.Windows.Forms.ColumnHeader();
            this.gbPreferences.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSettings)).BeginInit();
            this.SuspendLayout();
            // 
            // gbPreferences
            // 
            this.gbPreferences.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.gbPreferences.Controls.Add(this.cbConnectInternalStreams);
            this.gbPreferences.Controls.Add(this.cbLabelStreams);
            this.gbPreferences.Controls.Add(this.cbReuseEquations);
            this.gbPreferences.Location = new System.Drawing.Point(3, 54);
            this.gbPreferences.Name = "gbPreferences";
            this.gbPreferences.Size = new System.Drawing.Size(494, 88);
            this.gbPreferences.Text = "Preferences";
            this.cbConnectInternalStreams.Location = new System.Drawing.Point(10, 18);
            this.cbConnectInternalStreams.Name = "cbConnectInternalStreams";
            this.cbConnectInternalStreams.Size = new System.Drawing.Size(300, 20);
            this.cbConnectInternalStreams.Text = "Connect internal streams";
            this.cbConnectInternalStreams.CheckedChanged += new System.EventHandler(this.Preference_CheckedChanged);
            this.cbLabelStreams.Location = new System.Drawing.Point(10, 40);
            this.cbLabelStreams.Name = "cbLabelStreams";
            this.cbLabelStreams.Size = new System.Drawing.Size(300, 20);
            this.cbLabelStreams.Text = "Label streams";
            this.cbLabelStreams.CheckedChanged += new System.EventHandler(this.Preference_CheckedChanged);
            this.cbReuseEquations.Location = new System.Drawing.Point(10, 62);
            this.cbReuseEquations.Name = "cbReuseEquations";
            this.cbReuseEquations.Size = new System.Drawing.Size(300, 20);
            this.cbReuseEquations.Text = "Reuse equations";
            this.cbReuseEquations.CheckedChanged += new System.EventHandler(this.Preference_CheckedChanged);
            // 
            // lSettings
            // 
            this.lSettings.Location = new System.Drawing.Point(3, 148);
            this.lSettings.Name = "lSettings";
            this.lSettings.Size = new System.Drawing.Size(300, 16);
            this.lSettings.Text = "Solver settings (saved with the plant)";
            // 
            // dgvSettings
            // 
            this.dgvSettings.AllowUserToAddRows = false;
            this.dgvSettings.AllowUserToDeleteRows = false;
            this.dgvSettings.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.dgvSettings.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvSettings.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.colKey, this.colValue });
            this.dgvSettings.Location = new System.Drawing.Point(3, 166);
            this.dgvSettings.Name = "dgvSettings";
            this.dgvSettings.RowHeadersVisible = false;
            this.dgvSettings.Size = new System.Drawing.Size(494, 140);
            this.dgvSettings.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvSettings_CellValueChanged);
            this.colKey.HeaderText = "Setting";
            this.colKey.Name = "colKey";
            this.colKey.ReadOnly = true;
            this.colValue.HeaderText = "Value";
            this.colValue.Name = "colValue";
            // 
            // bReset
            // 
            this.bReset.Location = new System.Drawing.Point(3, 310);
            this.bReset.Name = "bReset";
            this.bReset.Size = new System.Drawing.Size(120, 23);
            this.bReset.Text = "Reset to defaults";
            this.bReset.UseVisualStyleBackColor = true;
            this.bReset.Click += new System.EventHandler(this.bReset_Click);
            // 
            // lvLPSettings
            // 
            this.lvLPSettings.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lvLPSettings.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.chLPName, this.chLPValue });
            this.lvLPSettings.FullRowSelect = true;
            this.lvLPSettings.Location = new System.Drawing.Point(3, 340);
            this.lvLPSettings.Name = "lvLPSettings";
            this.lvLPSettings.Size = new System.Drawing.Size(494, 60);
            this.lvLPSettings.View = System.Windows.Forms.View.Details;
            this.chLPName.Text = "LP setting (application configuration)";
            this.chLPName.Width = 260;
            this.chLPValue.Text = "Value";
            this.chLPValue.Width = 200;
            // 
            // SolverProperties
            // 
            this.Controls.Add(this.gbPreferences);
            this.Controls.Add(this.lSettings);
            this.Controls.Add(this.dgvSettings);
            this.Controls.Add(this.bReset);
            this.Controls.Add(this.lvLPSettings);
            this.Name = "SolverProperties";
            this.Size = new System.Drawing.Size(500, 457);
            this.Controls.SetChildIndex(this.gbPreferences, 0);
            this.Controls.SetChildIndex(this.lSettings, 0);
            this.Controls.SetChildIndex(this.dgvSettings, 0);
            this.Controls.SetChildIndex(this.bReset, 0);
            this.Controls.SetChildIndex(this.lvLPSettings, 0);
            this.gbPreferences.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvSettings)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
