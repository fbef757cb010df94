/*
 * Runs an optimiser modally on the UI thread and shows its progress. SetOptimiser must be called
 * before the form is shown, because the Shown handler starts Execute at once and listens to
 * Progress only for the length of the run. Each Progress callback redraws the evaluation count and
 * values. It then pumps messages so that a Cancel click can be handled, and returns false once
 * cancelled to ask the optimiser to stop. The dialog ends OK only when Execute returns true and no
 * cancel was asked for. It ends Cancel otherwise, and Abort after an exception, whose message is
 * shown.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream.Optimisation
{
    /// <summary>
    /// Runs a <see cref="Targetter"/> when shown and shows its progress: the evaluations made and
    /// the best values of its variables and goals so far. Cancel stops the run; the dialog
    /// result is OK only when the optimiser ran to its end.
    /// </summary>
    public class ProgressForm : Form
    {
        private Targetter _optimiser;
        /// <summary>
        /// Set by the Cancel button, then read by the progress handler and again when the run ends.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// True only while Execute is under way, so that Cancel knows whether to close the dialog
        /// itself.
        /// </summary>
        private bool _running;

        private Label lStatus;
        private ListView lvValues;
        private ColumnHeader chName;
        private ColumnHeader chValue;
        private ColumnHeader chTarget;
        private ColumnHeader chUnits;
        private Button bCancel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressForm"/> class.
        /// </summary>
        public ProgressForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the optimiser that the dialog runs when it is shown.
        /// </summary>
        /// <param name="optimiser">The optimiser, with its variables, goals and CalculateGoals set.</param>
        public void SetOptimiser(Targetter optimiser)
        {
            _optimiser = optimiser;
        }

        private void ProgressForm_Shown(object sender, EventArgs e)
        {
            // The run is made on this thread, as the goals are calculated by solving the model;
            // the progress handler keeps the window (and Cancel) alive between evaluations.
            _optimiser.Progress += Optimiser_Progress;
            _running = true;
            try
            {
                bool completed = _optimiser.Execute();
                ShowValues();
                // A cancel pressed during the last callback still gives Cancel, even if Execute
                // reports completion.
                DialogResult = completed && !_cancelled ? DialogResult.OK : DialogResult.Cancel;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                DialogResult = DialogResult.Abort;
            }
            finally
            {
                _running = false;
                // The handler is removed even after an exception, so the optimiser never calls
                // back into a closed form.
                _optimiser.Progress -= Optimiser_Progress;
            }
        }

        private bool Optimiser_Progress(Targetter optimiser)
        {
            ShowValues();
            // Without this pump, the Cancel click would not be handled until the run had finished.
            Application.DoEvents();
            return !_cancelled;
        }

        private void ShowValues()
        {
            lStatus.Text = string.Format(CultureInfo.CurrentCulture, "Evaluations: {0}", _optimiser.CallCount);
            lvValues.BeginUpdate();
            try
            {
                lvValues.Items.Clear();
                for (int i = 0; i < _optimiser.VariableCount; i++)
                {
                    // Variables have no target; NaN leaves that cell empty.
                    AddLine(_optimiser.Variable[i], _optimiser.Final[i], double.NaN);
                }

                for (int i = 0; i < _optimiser.GoalCount; i++)
                {
                    AddLine(_optimiser.Goal[i], _optimiser.Achieved[i], _optimiser.Target[i]);
                }
            }
            finally
            {
                lvValues.EndUpdate();
            }
        }

        private void AddLine(ITargetValue value, double current, double target)
        {
            UnitSet units = value.GetUnits();
            // Converts to display units when there are any, then formats to five significant
            // digits; for example, 1234.5678 shows as 1234.6.
            Func<double, string> show = v => double.IsNaN(v) ? string.Empty : (units == null ? v : units.Display.External(v)).ToString("G5", CultureInfo.CurrentCulture);
            lvValues.Items.Add(new ListViewItem(new string[] { value.GetName(), show(current), show(target), units == null ? string.Empty : units.Display.ExternalUnit }));
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            // While running, the request is passed to the optimiser through the progress handler.
            _cancelled = true;
            // The button has no DialogResult of its own, so the dialog is closed here only when no
            // run is active. During a run, the Shown handler sets the result once Execute returns.
            if (!_running)
            {
                DialogResult = DialogResult.Cancel;
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lStatus = new System.Windows.Forms.Label();
            this.lvValues = new System.Windows.Forms.ListView();
            this.chName = new System.Windows.Forms.ColumnHeader();
            this.chValue = new System.Windows.Forms.ColumnHeader();
            this.chTarget = new System.Windows.Forms.ColumnHeader();
            this.chUnits = new System.Windows.Forms.ColumnHeader();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lStatus
            // 
            this.lStatus.Location = new System.Drawing.Point(12, 9);
            this.lStatus.Name = "lStatus";
            this.lStatus.Size = new System.Drawing.Size(400, 18);
            this.lStatus.Text = "Starting...";
            // 
            // lvValues
            // 
            this.lvValues.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lvValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.chName, this.chValue, this.chTarget, this.chUnits });
            this.lvValues.FullRowSelect = true;
            this.lvValues.Location = new System.Drawing.Point(12, 30);
            this.lvValues.Name = "lvValues";
            this.lvValues.Size = new System.Drawing.Size(480, 220);
            this.lvValues.View = System.Windows.Forms.View.Details;
            this.chName.Text = "Variable or goal";
            this.chName.Width = 220;
            this.chValue.Text = "Value";
            this.chValue.Width = 90;
            this.chTarget.Text = "Target";
            this.chTarget.Width = 90;
            this.chUnits.Text = "Units";
            this.chUnits.Width = 60;
            // 
            // bCancel
            // 
            this.bCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.bCancel.Location = new System.Drawing.Point(417, 258);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // ProgressForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(504, 293);
            this.ControlBox = false;
            this.Controls.Add(this.lStatus);
            this.Controls.Add(this.lvValues);
            this.Controls.Add(this.bCancel);
            this.Name = "ProgressForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Optimising";
            this.Shown += new System.EventHandler(this.ProgressForm_Shown);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
