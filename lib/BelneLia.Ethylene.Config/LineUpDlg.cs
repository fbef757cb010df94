/*
 * Shows one line-up of a bank as a grid with a row per furnace: column 0 is the name, column 1 a
 * regression-set choice, and from column 2 on one column per feed stream holding that furnace's
 * allocation. Rows carry their FurnaceLineUp and stream columns their FeedStream in Tag. When the
 * grid is editable and closed with OK, each row is rebuilt into a new FurnaceLineUp that replaces
 * the old one in place, and the bank is flagged as changed.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Config
{
	/// <summary>
	/// Shows a line-up of a furnace bank: for each furnace its regression set and the share of
	/// each feed stream it takes (as a fraction); editable on request.
	/// </summary>
	public class LineUpDlg : Form
	{
		private DataGridView dgvFurnaces;
		private DataGridViewTextBoxColumn colFurnace;
		private DataGridViewComboBoxColumn colRegression;
		private Panel buttonPanel;
		private Button bOK;
		private Button bCancel;

		public LineUpDlg()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the line-up; when it may be edited, the edits accepted with OK replace the
		/// furnaces' line-ups and mark the bank's line-ups as changed.
		/// </summary>
		/// <param name="owner">The parent window.</param>
		/// <param name="bank">The bank of the line-up.</param>
		/// <param name="lineUp">The line-up.</param>
		/// <param name="editable">Whether the line-up may be edited.</param>
		public static void ShowDlg(IWin32Window owner, FurnaceBank bank, LineUp lineUp, bool editable)
		{
			using (LineUpDlg dlg = new LineUpDlg())
			{
				dlg.Text = "Line-up " + lineUp.Name + " (" + lineUp.LineUpType + ")";
				foreach (FeedStream stream in bank.FeedStreams)
				{
					DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
					column.HeaderText = stream.Name;
					column.Tag = stream;
					dlg.dgvFurnaces.Columns.Add(column);
				}
				foreach (FurnaceLineUp furnaceLineUp in lineUp.FurnaceLineUps)
				{
					DataGridViewRow row = dlg.dgvFurnaces.Rows[dlg.dgvFurnaces.Rows.Add()];
					row.Tag = furnaceLineUp;
					row.Cells[0].Value = furnaceLineUp.Furnace.Name;
					DataGridViewComboBoxCell regression = (DataGridViewComboBoxCell)row.Cells[1];
					// The empty entry lets a furnace with no regression name show one, since a
					// combo-box cell's value must be among its items; it is read back as an empty
					// string, not null.
					regression.Items.Add(string.Empty);
					foreach (RegressionDataSet set in furnaceLineUp.Furnace.Type.RegressedRegressionSets)
						regression.Items.Add(set.Name);
					regression.Value = furnaceLineUp.RegressionName ?? string.Empty;
					for (int i = 2; i < dlg.dgvFurnaces.Columns.Count; i++)
						row.Cells[i].Value = Allocation(furnaceLineUp, (FeedStream)dlg.dgvFurnaces.Columns[i].Tag).ToString("G6", CultureInfo.CurrentCulture);
				}
				// Read-only mode hides OK and relabels Cancel as Close, and the OK branch also
				// checks editable.
				dlg.dgvFurnaces.ReadOnly = !editable;
				dlg.colFurnace.ReadOnly = true;
				dlg.bOK.Visible = editable;
				dlg.bCancel.Text = editable ? "Cancel" : "Close";

				if (dlg.ShowDialog(owner) == DialogResult.OK && editable)
				{
					foreach (DataGridViewRow row in dlg.dgvFurnaces.Rows)
					{
						FurnaceLineUp old = (FurnaceLineUp)row.Tag;
						FurnaceLineUp edited = new FurnaceLineUp(old.Furnace, (string)row.Cells[1].Value);
						for (int i = 2; i < dlg.dgvFurnaces.Columns.Count; i++)
						{
							FeedStream stream = (FeedStream)dlg.dgvFurnaces.Columns[i].Tag;
							double value = Double.Parse(Convert.ToString(row.Cells[i].Value, CultureInfo.CurrentCulture), NumberStyles.Float, CultureInfo.CurrentCulture);
							FeedStreamAllocation allocation = Find(old, stream);
							// A zero is kept only when the stream had an allocation before, so an
							// existing allocation cleared to 0 stays as 0 with its lock, while a
							// new zero is not added. New allocations start unlocked.
							if (value != 0 || allocation != null)
								edited.FeedStreamAllocations.Add(new FeedStreamAllocation(stream, value, allocation != null && allocation.IsLocked));
						}
						// The new entry replaces the old one at its index, so the furnace order in
						// the line-up is kept.
						lineUp.FurnaceLineUps[lineUp.FurnaceLineUps.IndexOf(old)] = edited;
					}
					bank.IsDirty = bank.LineupsAreDirty = true;
				}
			}
		}

		private static FeedStreamAllocation Find(FurnaceLineUp furnaceLineUp, FeedStream stream)
		{
			foreach (FeedStreamAllocation allocation in furnaceLineUp.FeedStreamAllocations)
				if (allocation.FeedStream == stream)
					return allocation;
			return null;
		}

		private static double Allocation(FurnaceLineUp furnaceLineUp, FeedStream stream)
		{
			// A stream with no allocation counts as 0.
			FeedStreamAllocation allocation = Find(furnaceLineUp, stream);
			return allocation == null ? 0 : allocation.Allocation;
		}

		private void dgvFurnaces_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			double value;
			// Only stream columns are checked, and each must hold a number in the current culture,
			// which lets Double.Parse succeed on OK; bCancel skips validation.
			if (e.ColumnIndex >= 2 && !Double.TryParse(Convert.ToString(e.FormattedValue, CultureInfo.CurrentCulture), NumberStyles.Float, CultureInfo.CurrentCulture, out value))
			{
				dgvFurnaces.Rows[e.RowIndex].ErrorText = "Enter a fraction.";
				e.Cancel = true;
			}
			else
				dgvFurnaces.Rows[e.RowIndex].ErrorText = string.Empty;
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.dgvFurnaces = new System.Windows.Forms.DataGridView();
			this.colFurnace = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.colRegression = new System.Windows.Forms.DataGridViewComboBoxColumn();
			this.buttonPanel = new System.Windows.Forms.Panel();
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.dgvFurnaces)).BeginInit();
			this.buttonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// dgvFurnaces
			// 
			this.dgvFurnaces.AllowUserToAddRows = false;
			this.dgvFurnaces.AllowUserToDeleteRows = false;
			this.dgvFurnaces.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.dgvFurnaces.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.colFurnace, this.colRegression });
			this.dgvFurnaces.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dgvFurnaces.Name = "dgvFurnaces";
			this.dgvFurnaces.RowHeadersVisible = false;
			this.dgvFurnaces.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.dgvFurnaces_CellValidating);
			this.colFurnace.HeaderText = "Furnace";
			this.colFurnace.Name = "colFurnace";
			this.colRegression.HeaderText = "Regression set";
			this.colRegression.Name = "colRegression";
			// 
			// buttonPanel
			// 
			this.buttonPanel.Controls.Add(this.bOK);
			this.buttonPanel.Controls.Add(this.bCancel);
			this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonPanel.Name = "buttonPanel";
			this.buttonPanel.Size = new System.Drawing.Size(600, 36);
			// 
			// bOK
			// 
			this.bOK.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOK.Location = new System.Drawing.Point(432, 6);
			this.bOK.Name = "bOK";
			this.bOK.Size = new System.Drawing.Size(75, 23);
			this.bOK.Text = "OK";
			this.bOK.UseVisualStyleBackColor = true;
			// 
			// bCancel
			// 
			this.bCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.bCancel.CausesValidation = false;
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.Location = new System.Drawing.Point(513, 6);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(75, 23);
			this.bCancel.Text = "Cancel";
			this.bCancel.UseVisualStyleBackColor = true;
			// 
			// LineUpDlg
			// 
			this.AcceptButton = this.bOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.bCancel;
			this.ClientSize = new System.Drawing.Size(600, 300);
			this.Controls.Add(this.dgvFurnaces);
			this.Controls.Add(this.buttonPanel);
			this.Name = "LineUpDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		#endregion
	}
}
