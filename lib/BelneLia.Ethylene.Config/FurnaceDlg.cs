/*
 * Edits one furnace in a modal form. EditFurnace fills the boxes in display units and shows the
 * dialog; on OK it parses the boxes back to internal units, writes them onto the furnace and marks
 * the bank as changed. FurnaceDlg_FormClosing blocks an OK close until each numeric box parses,
 * and this is what lets Read use Double.Parse. Show is shared with FurnaceBankDlg, whose change
 * detection compares the strings it makes.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Config
{
	/// <summary>
	/// Edits the configuration of one furnace of a bank: its description, coils, limits, firing
	/// efficiency and default regression set; its type's limits are shown for reference.
	/// </summary>
	public class FurnaceDlg : Form
	{
		private Label lType;
		private TextBox tbDescription;
		private NumericUpDown nudCoils;
		private TextBox tbMaxTmt;
		private TextBox tbMinFiredDuty;
		private TextBox tbMaxFiredDuty;
		private TextBox tbEfficiency;
		private ComboBox cbRegression;
		private Button bOK;
		private Button bCancel;

		public FurnaceDlg()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows a furnace for editing; on OK the values are written to it and the bank is marked
		/// as changed.
		/// </summary>
		/// <param name="owner">The parent window.</param>
		/// <param name="furnace">The furnace.</param>
		/// <param name="type">The furnace's type, whose limits and regression sets are offered.</param>
		/// <param name="bank">The bank that holds the furnace.</param>
		public static DialogResult EditFurnace(IWin32Window owner, SRFurnace furnace, FurnaceType type, FurnaceBank bank)
		{
			using (FurnaceDlg dlg = new FurnaceDlg())
			{
				dlg.Text = "Furnace " + furnace.Name;
				// The type's feed flowrate range is shown in mass-flow display units, and its
				// steam to hydrocarbon range is shown unscaled.
				dlg.lType.Text = String.Format(CultureInfo.CurrentCulture, "Type {0}: feed {1} to {2} {3}, steam/hydrocarbon {4} to {5}",
					type.Name, Show(Units.MassFlowrate, type.MinFlowrate), Show(Units.MassFlowrate, type.MaxFlowrate), Units.MassFlowrate.Display.ExternalUnit,
					Show(Units.Unity, type.MinSteamHC), Show(Units.Unity, type.MaxSteamHC));
				dlg.tbDescription.Text = furnace.Description;
				// The count is clamped to the control's 1 to 1000 range, because NumericUpDown
				// throws when Value is set outside it; a furnace with 0 coils shows 1.
				dlg.nudCoils.Value = Math.Max(dlg.nudCoils.Minimum, Math.Min(dlg.nudCoils.Maximum, furnace.NumberOfCoils));
				dlg.tbMaxTmt.Text = Show(Units.Temperature, furnace.MaxTmt);
				dlg.tbMinFiredDuty.Text = Show(Units.Duty, furnace.MinFiredDuty);
				dlg.tbMaxFiredDuty.Text = Show(Units.Duty, furnace.MaxFiredDuty);
				dlg.tbEfficiency.Text = Show(Units.FractionPercent, furnace.FiringEfficiency);
				foreach (RegressionDataSet regression in type.RegressedRegressionSets)
					dlg.cbRegression.Items.Add(regression.Name);
				dlg.cbRegression.SelectedItem = furnace.DefaultRegressionName;

				DialogResult result = dlg.ShowDialog(owner);
				if (result == DialogResult.OK)
				{
					furnace.Description = dlg.tbDescription.Text.Trim();
					furnace.NumberOfCoils = (int)dlg.nudCoils.Value;
					furnace.MaxTmt = Read(Units.Temperature, dlg.tbMaxTmt);
					furnace.MinFiredDuty = Read(Units.Duty, dlg.tbMinFiredDuty);
					furnace.MaxFiredDuty = Read(Units.Duty, dlg.tbMaxFiredDuty);
					furnace.FiringEfficiency = Read(Units.FractionPercent, dlg.tbEfficiency);
					// When no set is selected, the furnace keeps its default regression name.
					if (dlg.cbRegression.SelectedItem != null)
						furnace.DefaultRegressionName = (string)dlg.cbRegression.SelectedItem;
					bank.IsDirty = true;
				}
				return result;
			}
		}

		/// <summary>
		/// Converts an internal value to display units and formats it to six significant digits in
		/// the current culture. FurnaceBankDlg compares these strings to detect edits, so both
		/// dialogs must format values alike.
		/// </summary>
		internal static string Show(UnitSet units, double value)
		{
			return units.Display.External(value).ToString("G6", CultureInfo.CurrentCulture);
		}

		private static double Read(UnitSet units, TextBox box)
		{
			return units.Display.Internal(Double.Parse(box.Text, NumberStyles.Float, CultureInfo.CurrentCulture));
		}

		private void FurnaceDlg_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (DialogResult != DialogResult.OK)
				return;
			double value;
			// The boxes are checked in order and the check stops at the first bad one, focusing it
			// for the user; the description is free text and is not checked.
			foreach (TextBox box in new TextBox[] { tbMaxTmt, tbMinFiredDuty, tbMaxFiredDuty, tbEfficiency })
			{
				if (!Double.TryParse(box.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
				{
					MessageBox.Show(this, "Enter a number.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					box.Focus();
					e.Cancel = true;
					return;
				}
			}
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Lays out one caption and its control: rows are 26 pixels apart, the label sits at x 12
		/// and 3 pixels lower, and the control sits at x 168.
		/// </summary>
		private void AddRow(string caption, Control control, int y)
		{
			Label label = new Label();
			label.Location = new System.Drawing.Point(12, y + 3);
			label.Size = new System.Drawing.Size(150, 16);
			label.Text = caption;
			control.Location = new System.Drawing.Point(168, y);
			control.Size = new System.Drawing.Size(200, 20);
			this.Controls.Add(label);
			this.Controls.Add(control);
		}

		private void InitializeComponent()
		{
			this.lType = new System.Windows.Forms.Label();
			this.tbDescription = new System.Windows.Forms.TextBox();
			this.nudCoils = new System.Windows.Forms.NumericUpDown();
			this.tbMaxTmt = new System.Windows.Forms.TextBox();
			this.tbMinFiredDuty = new System.Windows.Forms.TextBox();
			this.tbMaxFiredDuty = new System.Windows.Forms.TextBox();
			this.tbEfficiency = new System.Windows.Forms.TextBox();
			this.cbRegression = new System.Windows.Forms.ComboBox();
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.nudCoils)).BeginInit();
			this.SuspendLayout();
			// 
			// lType
			// 
			this.lType.Location = new System.Drawing.Point(12, 9);
			this.lType.Name = "lType";
			this.lType.Size = new System.Drawing.Size(356, 30);
			this.Controls.Add(this.lType);
			// 
			// rows
			// 
			this.nudCoils.Maximum = 1000;
			this.nudCoils.Minimum = 1;
			this.cbRegression.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.AddRow("Description", this.tbDescription, 44);
			this.AddRow("Number of coils", this.nudCoils, 70);
			this.AddRow("Maximum TMT (" + Units.Temperature.Display.ExternalUnit + ")", this.tbMaxTmt, 96);
			this.AddRow("Minimum fired duty (" + Units.Duty.Display.ExternalUnit + ")", this.tbMinFiredDuty, 122);
			this.AddRow("Maximum fired duty (" + Units.Duty.Display.ExternalUnit + ")", this.tbMaxFiredDuty, 148);
			this.AddRow("Firing efficiency (" + Units.FractionPercent.Display.ExternalUnit + ")", this.tbEfficiency, 174);
			this.AddRow("Default regression set", this.cbRegression, 200);
			// 
			// bOK
			// 
			this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOK.Location = new System.Drawing.Point(212, 236);
			this.bOK.Name = "bOK";
			this.bOK.Size = new System.Drawing.Size(75, 23);
			this.bOK.Text = "OK";
			this.bOK.UseVisualStyleBackColor = true;
			// 
			// bCancel
			// 
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.Location = new System.Drawing.Point(293, 236);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(75, 23);
			this.bCancel.Text = "Cancel";
			this.bCancel.UseVisualStyleBackColor = true;
			// 
			// FurnaceDlg
			// 
			this.AcceptButton = this.bOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.bCancel;
			this.ClientSize = new System.Drawing.Size(380, 271);
			this.Controls.Add(this.bOK);
			this.Controls.Add(this.bCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FurnaceDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FurnaceDlg_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.nudCoils)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
