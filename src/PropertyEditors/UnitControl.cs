/*
 * Edits one number: the text box shows the value converted to display units, and committed text is
 * converted back to internal units. A committed change updates the bound datum, if any, and raises
 * DatumChanged, then ValueChanged. Setting Value, Units or Datum from code only refreshes the
 * display and raises neither event.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    /// <summary>
    /// A prompt, a value and its unit. Value is held in internal units and shown in the display
    /// units of Units; when a datum is set, the value and the units come from the datum and an
    /// edit is written back to it.
    /// </summary>
    public class UnitControl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label promptLabel;
        private System.Windows.Forms.TextBox valueTextBox;
        private System.Windows.Forms.Label unitLabel;
        private DoubleScalarDatum _datum;
        private UnitConverter _units;
        /// <summary>
        /// NaN means no value and shows as an empty box.
        /// </summary>
        private double _value = double.NaN;
        /// <summary>
        /// Pixels from the left edge to the value box; the prompt takes the space before it.
        /// </summary>
        private int _separation = 100;

        public event EventHandler ValueChanged;
        public event DatumChangedDelegate DatumChanged;

        public UnitControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.promptLabel = new System.Windows.Forms.Label();
            this.valueTextBox = new System.Windows.Forms.TextBox();
            this.unitLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            this.promptLabel.AutoEllipsis = true;
            this.promptLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.valueTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.valueTextBox.Leave += new System.EventHandler(this.valueTextBox_Leave);
            this.valueTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.valueTextBox_KeyDown);
            this.unitLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.Controls.Add(this.promptLabel);
            this.Controls.Add(this.valueTextBox);
            this.Controls.Add(this.unitLabel);
            this.Size = new System.Drawing.Size(260, 22);
            this.ResumeLayout(false);
        }

        /// <summary>The prompt shown left of the value.</summary>
        public string Prompt
        {
            get { return promptLabel.Text; }
            set { promptLabel.Text = value; }
        }

        /// <summary>Where the value box starts, from the left edge.</summary>
        public int Separation
        {
            get { return _separation; }
            set { _separation = value; LayoutChildren(); }
        }

        public bool ReadOnly
        {
            get { return valueTextBox.ReadOnly; }
            set { valueTextBox.ReadOnly = value; }
        }

        public TextBox TextBox
        {
            get { return valueTextBox; }
        }

        /// <summary>The conversion between the internal value and what is shown.</summary>
        public UnitConverter Units
        {
            get { return _units; }
            set { _units = value; ShowValue(); }
        }

        /// <summary>The value in internal units; NaN shows as an empty box.</summary>
        public double Value
        {
            get { return _value; }
            set { _value = value; ShowValue(); }
        }

        /// <summary>Binds the control to a datum: its display units and current value.</summary>
        public DoubleScalarDatum Datum
        {
            get { return _datum; }
            set
            {
                // Setting Datum to null unbinds it but keeps the last units and value on show.
                _datum = value;
                if (_datum != null)
                {
                    _units = _datum.DisplayUnits;
                    _value = _datum.CurrentValue;
                }
                ShowValue();
            }
        }

        private void ShowValue()
        {
            // Shown in current-culture G6, so the text can be shorter than the stored value.
            valueTextBox.Text = double.IsNaN(_value) ? "" :
                (_units == null ? _value : _units.External(_value)).ToString("G6", CultureInfo.CurrentCulture);
            unitLabel.Text = _units == null ? "" : _units.ExternalUnit;
        }

        /// <summary>
        /// Commits the typed text. Empty text means NaN, and unparseable text is thrown away by
        /// showing the stored value again.
        /// </summary>
        private void TakeText()
        {
            double shown;
            string text = valueTextBox.Text.Trim();
            if (text.Length == 0)
                shown = double.NaN;
            else if (!double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out shown))
            {
                ShowValue();
                return;
            }
            double value = double.IsNaN(shown) || _units == null ? shown : _units.Internal(shown);
            // Equals is used because it treats NaN as equal to NaN: clearing an already empty box
            // raises no events. This also stops Enter followed by Leave from committing twice.
            if (value.Equals(_value))
                return;
            _value = value;
            // The datum is written and DatumChanged raised before the text is redrawn and
            // ValueChanged raised.
            if (_datum != null)
            {
                _datum.CurrentValue = value;
                if (DatumChanged != null)
                    DatumChanged();
            }
            ShowValue();
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }

        private void valueTextBox_Leave(object sender, EventArgs e)
        {
            // Leaving the box and pressing Enter both commit the text.
            TakeText();
        }

        private void valueTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                TakeText();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutChildren();
        }

        private void LayoutChildren()
        {
            // Skips layout until the text box has been created.
            if (valueTextBox == null)
                return;
            int height = valueTextBox.PreferredHeight;
            // The box takes three fifths of the width right of Separation, at least 40. For
            // example, width 260 and separation 100 give a 96-pixel box. The unit label then
            // starts at 199 and is 61 pixels wide.
            int boxWidth = Math.Max(40, (Width - _separation) * 3 / 5);
            promptLabel.SetBounds(0, 0, Math.Max(0, _separation - 3), height);
            valueTextBox.SetBounds(_separation, 0, boxWidth, height);
            unitLabel.SetBounds(_separation + boxWidth + 3, 0, Math.Max(0, Width - _separation - boxWidth - 3), height);
        }
    }
}
