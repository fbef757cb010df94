/*
 * Edits a catalogue furnace bank in three tabs: furnace data, feed-header allocations per furnace,
 * and line-ups. The static entry points look the bank up, fill the grids through SetBank, show the
 * dialog modally and return the bank on OK. Rows and columns carry their furnace or header in Tag.
 * FurnaceBankDlg_FormClosing compares the cells with the bank and writes back only what differs,
 * asking the canClose callback first when connections changed. Line-up edits go through LineUpDlg
 * and reach the bank at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Config
{
	/// <summary>
	/// Configures a furnace bank of the catalogue: its furnaces, how they are connected to the
	/// feed headers, and its line-ups. The bank is edited in place, so the changes reach every
	/// user of the bank and are saved with it (it is marked as changed).
	/// </summary>
	public class FurnaceBankDlg : Form
	{
		/// <summary>
		/// Asked before a significant change (one that rebuilds the plant) is accepted; false
		/// keeps the dialog open.
		/// </summary>
		public delegate bool SignificantChangeCanClose();

		private FurnaceBank _bank;
		private SignificantChangeCanClose _canClose;
		/// <summary>
		/// True when any furnace's header allocations differ from the bank at an OK close; read
		/// only after ShowDialog returns OK.
		/// </summary>
		private bool _significantChange;

		private TabControl tabControl;
		private TabPage tpFurnaces;
		private TabPage tpConnections;
		private TabPage tpLineUps;
		private DataGridView dgvFurnaces;
		private DataGridView dgvConnections;
		private ListBox lbLineUps;
		private Button bEditLineUp;
		private Button bDefaultLineUp;
		private Panel buttonPanel;
		private Button bOK;
		private Button bCancel;

		public FurnaceBankDlg()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Configures the named bank.
		/// </summary>
		/// <param name="owner">The parent window.</param>
		/// <param name="furnaceBankName">The name of the bank in the catalogue.</param>
		/// <param name="log">Where the changes are logged; may be null.</param>
		/// <param name="canClose">Asked before a significant change is accepted; may be null.</param>
		/// <param name="significantChange">Whether the furnace header connections changed, so
		/// the plant built from the bank must be rebuilt.</param>
		/// <returns>The bank, or null when the dialog was cancelled or there is no such bank.</returns>
		public static FurnaceBank ConfigureFurnaceBank(IWin32Window owner, string furnaceBankName, IMessage log, SignificantChangeCanClose canClose, out bool significantChange)
		{
			significantChange = false;
			FurnaceBank bank = ECSupport.GetFurnaceBankByName(furnaceBankName);
			if (bank == null)
				return null;
			using (FurnaceBankDlg dlg = new FurnaceBankDlg())
			{
				dlg.SetBank(bank, canClose, true);
				if (dlg.ShowDialog(owner) != DialogResult.OK)
					return null;
				significantChange = dlg._significantChange;
			}
			// IsDirty is read after the dialog closes, so a bank already marked as changed before
			// it opened is logged too.
			if (log != null && bank.IsDirty)
				log.Log(MessageType.Information, "Furnace bank reconfigured: " + bank.Name);
			return bank;
		}

		/// <summary>
		/// Shows the line-ups of the named bank for editing.
		/// </summary>
		/// <param name="owner">The parent window.</param>
		/// <param name="furnaceBankName">The name of the bank in the catalogue.</param>
		/// <param name="log">Where the changes are logged; may be null.</param>
		/// <returns>The bank, or null when the dialog was cancelled or there is no such bank.</returns>
		public static FurnaceBank ConfigureLineUps(IWin32Window owner, string furnaceBankName, IMessage log)
		{
			FurnaceBank bank = ECSupport.GetFurnaceBankByName(furnaceBankName);
			if (bank == null)
				return null;
			using (FurnaceBankDlg dlg = new FurnaceBankDlg())
			{
				dlg.SetBank(bank, null, false);
				if (dlg.ShowDialog(owner) != DialogResult.OK)
					return null;
			}
			// Edits accepted in LineUpDlg and default line-ups added here are already in the bank,
			// so they stay even when this dialog is cancelled and null is returned.
			if (log != null && bank.LineupsAreDirty)
				log.Log(MessageType.Information, "Furnace bank line-ups changed: " + bank.Name);
			return bank;
		}

		private void SetBank(FurnaceBank bank, SignificantChangeCanClose canClose, bool wholeBank)
		{
			_bank = bank;
			_canClose = canClose;
			Text = (wholeBank ? "Furnace bank " : "Line-ups of ") + bank.Name;
			// With tpFurnaces gone, FormClosing writes nothing from the grids, though they are
			// still filled below.
			if (!wholeBank)
			{
				tabControl.TabPages.Remove(tpFurnaces);
				tabControl.TabPages.Remove(tpConnections);
			}

			foreach (SRFurnace furnace in bank.Furnaces)
			{
				// The cell order must follow the column order from InitializeComponent (3 coils, 4
				// max TMT, 5 and 6 min and max fired duty, 7 efficiency), because FormClosing
				// reads the cells back by index.
				DataGridViewRow row = dgvFurnaces.Rows[dgvFurnaces.Rows.Add(furnace.Name, furnace.TypeName, furnace.Description, furnace.NumberOfCoils.ToString(CultureInfo.CurrentCulture),
					FurnaceDlg.Show(Units.Temperature, furnace.MaxTmt), FurnaceDlg.Show(Units.Duty, furnace.MinFiredDuty),
					FurnaceDlg.Show(Units.Duty, furnace.MaxFiredDuty), FurnaceDlg.Show(Units.FractionPercent, furnace.FiringEfficiency))];
				row.Tag = furnace;
			}

			foreach (FeedHeader header in bank.FeedHeaders)
			{
				DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
				column.HeaderText = header.Name;
				column.Tag = header;
				dgvConnections.Columns.Add(column);
			}
			foreach (SRFurnace furnace in bank.Furnaces)
			{
				DataGridViewRow row = dgvConnections.Rows[dgvConnections.Rows.Add()];
				row.Tag = furnace;
				row.Cells[0].Value = furnace.Name;
				// Column 0 holds the name, so header columns start at 1. A missing allocation
				// shows 0, and G6 shows 0.3333333 as 0.333333.
				for (int i = 1; i < dgvConnections.Columns.Count; i++)
					row.Cells[i].Value = HeaderAllocation(furnace, (FeedHeader)dgvConnections.Columns[i].Tag).ToString("G6", CultureInfo.CurrentCulture);
			}

			FillLineUps();
		}

		/// <summary>
		/// The list keeps the order of _bank.LineUps, so a list index is also an index into
		/// LineUps; Edit is disabled when the list is empty.
		/// </summary>
		private void FillLineUps()
		{
			lbLineUps.Items.Clear();
			foreach (LineUp lineUp in _bank.LineUps)
				lbLineUps.Items.Add(lineUp.Name);
			if (lbLineUps.Items.Count > 0)
				lbLineUps.SelectedIndex = 0;
			bEditLineUp.Enabled = lbLineUps.Items.Count > 0;
		}

		private double HeaderAllocation(SRFurnace furnace, FeedHeader header)
		{
			// No connection info, or no allocation to this header, gives 0, so a missing
			// allocation and a 0 cell compare equal in FormClosing.
			FurnaceHeaderInfo info = _bank.FurnaceHeaderConnections.GetFurnaceHeaderInfo(furnace.Name);
			if (info != null)
				foreach (FeedHeaderAllocation allocation in info.FeedHeaderAllocations)
					if (allocation.FeedHeader == header)
						return allocation.Allocation;
			return 0;
		}

		private static double Number(object text)
		{
			return Double.Parse(Convert.ToString(text, CultureInfo.CurrentCulture), NumberStyles.Float, CultureInfo.CurrentCulture);
		}

		private void Grid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			DataGridView grid = (DataGridView)sender;
			double value;
			// Read-only columns and furnace columns 0 to 2 take any text. Any other cell must
			// parse as a number in the current culture, or the edit stays open with a row error.
			if (!grid.Columns[e.ColumnIndex].ReadOnly && (grid != dgvFurnaces || e.ColumnIndex > 2) &&
				!Double.TryParse(Convert.ToString(e.FormattedValue, CultureInfo.CurrentCulture), NumberStyles.Float, CultureInfo.CurrentCulture, out value))
			{
				grid.Rows[e.RowIndex].ErrorText = "Enter a number.";
				e.Cancel = true;
			}
			else
				grid.Rows[e.RowIndex].ErrorText = string.Empty;
		}

		private void bEditLineUp_Click(object sender, EventArgs e)
		{
			if (lbLineUps.SelectedIndex >= 0)
				LineUpDlg.ShowDlg(this, _bank, _bank.LineUps[lbLineUps.SelectedIndex], true);
		}

		private void bDefaultLineUp_Click(object sender, EventArgs e)
		{
			// The list is refilled so its indices stay aligned with LineUps.
			_bank.GenerateDefaultLineUp();
			FillLineUps();
		}

		private void FurnaceBankDlg_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (DialogResult != DialogResult.OK || !tabControl.TabPages.Contains(tpFurnaces))
				return;

			// The new header allocations of each furnace whose connections changed.
			Dictionary<SRFurnace, List<FeedHeaderAllocation>> connections = new Dictionary<SRFurnace, List<FeedHeaderAllocation>>();
			// One differing cell puts the furnace's whole new list in connections, with the zero
			// cells left out. For example, cells A 0.5, B 0, C 0.5 against stored A 0.5, B 0.5
			// give the list A 0.5, C 0.5.
			foreach (DataGridViewRow row in dgvConnections.Rows)
			{
				SRFurnace furnace = (SRFurnace)row.Tag;
				List<FeedHeaderAllocation> allocations = new List<FeedHeaderAllocation>();
				bool changed = false;
				for (int i = 1; i < dgvConnections.Columns.Count; i++)
				{
					FeedHeader header = (FeedHeader)dgvConnections.Columns[i].Tag;
					double value = Number(row.Cells[i].Value);
					changed |= value != HeaderAllocation(furnace, header);
					if (value != 0)
						allocations.Add(new FeedHeaderAllocation(header, value));
				}
				if (changed)
					connections[furnace] = allocations;
			}

			// The callback is asked before anything is written, so a refusal leaves the bank
			// untouched and the dialog open; the flag is worked out again at the next close.
			_significantChange = connections.Count > 0;
			if (_significantChange && _canClose != null && !_canClose())
			{
				e.Cancel = true;
				return;
			}

			foreach (KeyValuePair<SRFurnace, List<FeedHeaderAllocation>> connection in connections)
			{
				// Connection info is created when the furnace has none, and its allocations are
				// replaced wholesale, not merged.
				FurnaceHeaderInfo info = _bank.FurnaceHeaderConnections.GetFurnaceHeaderInfo(connection.Key.Name);
				if (info == null)
				{
					info = new FurnaceHeaderInfo(connection.Key);
					_bank.FurnaceHeaderConnections.Furnaces.Add(info);
				}
				info.FeedHeaderAllocations.Clear();
				info.FeedHeaderAllocations.AddRange(connection.Value);
			}

			bool furnacesChanged = false;
			foreach (DataGridViewRow row in dgvFurnaces.Rows)
			{
				SRFurnace furnace = (SRFurnace)row.Tag;
				// The numeric cells of each row are parsed and converted to internal units first.
				// The coil count is truncated, so 3.7 becomes 3.
				string description = Convert.ToString(row.Cells[2].Value, CultureInfo.CurrentCulture).Trim();
				int coils = (int)Number(row.Cells[3].Value);
				double maxTmt = Units.Temperature.Display.Internal(Number(row.Cells[4].Value));
				double minDuty = Units.Duty.Display.Internal(Number(row.Cells[5].Value));
				double maxDuty = Units.Duty.Display.Internal(Number(row.Cells[6].Value));
				double efficiency = Units.FractionPercent.Display.Internal(Number(row.Cells[7].Value));
				// Values are compared as shown, so an untouched row writes nothing back.
				if (description != furnace.Description || coils != furnace.NumberOfCoils ||
					Convert.ToString(row.Cells[4].Value, CultureInfo.CurrentCulture) != FurnaceDlg.Show(Units.Temperature, furnace.MaxTmt) ||
					Convert.ToString(row.Cells[5].Value, CultureInfo.CurrentCulture) != FurnaceDlg.Show(Units.Duty, furnace.MinFiredDuty) ||
					Convert.ToString(row.Cells[6].Value, CultureInfo.CurrentCulture) != FurnaceDlg.Show(Units.Duty, furnace.MaxFiredDuty) ||
					Convert.ToString(row.Cells[7].Value, CultureInfo.CurrentCulture) != FurnaceDlg.Show(Units.FractionPercent, furnace.FiringEfficiency))
				{
					furnace.Description = description;
					furnace.NumberOfCoils = coils;
					furnace.MaxTmt = maxTmt;
					furnace.MinFiredDuty = minDuty;
					furnace.MaxFiredDuty = maxDuty;
					furnace.FiringEfficiency = efficiency;
					furnacesChanged = true;
				}
			}

			// An OK with nothing changed leaves IsDirty as it was.
			if (_significantChange || furnacesChanged)
				_bank.IsDirty = true;
		}

		#region Windows Form Designer generated code

		private static DataGridView NewGrid(string name, params string[] columns)
		{
			DataGridView grid = new DataGridView();
			grid.AllowUserToAddRows = false;
			grid.AllowUserToDeleteRows = false;
			grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			grid.Dock = DockStyle.Fill;
			grid.Name = name;
			grid.RowHeadersVisible = false;
			foreach (string column in columns)
				grid.Columns.Add(column.Replace(" ", ""), column);
			return grid;
		}

		/// <summary>
		/// bCancel does not cause validation, so Cancel still closes the dialog while a cell fails
		/// Grid_CellValidating.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tpFurnaces = new System.Windows.Forms.TabPage();
			this.tpConnections = new System.Windows.Forms.TabPage();
			this.tpLineUps = new System.Windows.Forms.TabPage();
			this.dgvFurnaces = NewGrid("dgvFurnaces", "Furnace", "Type", "Description", "Coils",
				"Max TMT (" + Units.Temperature.Display.ExternalUnit + ")", "Min fired duty (" + Units.Duty.Display.ExternalUnit + ")",
				"Max fired duty (" + Units.Duty.Display.ExternalUnit + ")", "Firing efficiency (" + Units.FractionPercent.Display.ExternalUnit + ")");
			this.dgvConnections = NewGrid("dgvConnections", "Furnace");
			this.lbLineUps = new System.Windows.Forms.ListBox();
			this.bEditLineUp = new System.Windows.Forms.Button();
			this.bDefaultLineUp = new System.Windows.Forms.Button();
			this.buttonPanel = new System.Windows.Forms.Panel();
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.tabControl.SuspendLayout();
			this.buttonPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Controls.Add(this.tpFurnaces);
			this.tabControl.Controls.Add(this.tpConnections);
			this.tabControl.Controls.Add(this.tpLineUps);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Name = "tabControl";
			// 
			// tpFurnaces
			// 
			this.tpFurnaces.Controls.Add(this.dgvFurnaces);
			this.tpFurnaces.Name = "tpFurnaces";
			this.tpFurnaces.Text = "Furnaces";
			this.dgvFurnaces.Columns[0].ReadOnly = true;
			this.dgvFurnaces.Columns[1].ReadOnly = true;
			this.dgvFurnaces.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.Grid_CellValidating);
			// 
			// tpConnections
			// 
			this.tpConnections.Controls.Add(this.dgvConnections);
			this.tpConnections.Name = "tpConnections";
			this.tpConnections.Text = "Feed header connections";
			this.dgvConnections.Columns[0].ReadOnly = true;
			this.dgvConnections.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.Grid_CellValidating);
			// 
			// tpLineUps
			// 
			this.tpLineUps.Controls.Add(this.lbLineUps);
			this.tpLineUps.Controls.Add(this.bEditLineUp);
			this.tpLineUps.Controls.Add(this.bDefaultLineUp);
			this.tpLineUps.Name = "tpLineUps";
			this.tpLineUps.Text = "Line-ups";
			this.lbLineUps.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.lbLineUps.Location = new System.Drawing.Point(6, 6);
			this.lbLineUps.Name = "lbLineUps";
			this.lbLineUps.Size = new System.Drawing.Size(500, 290);
			this.lbLineUps.DoubleClick += new System.EventHandler(this.bEditLineUp_Click);
			this.bEditLineUp.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.bEditLineUp.Location = new System.Drawing.Point(514, 6);
			this.bEditLineUp.Name = "bEditLineUp";
			this.bEditLineUp.Size = new System.Drawing.Size(110, 23);
			this.bEditLineUp.Text = "Edit...";
			this.bEditLineUp.UseVisualStyleBackColor = true;
			this.bEditLineUp.Click += new System.EventHandler(this.bEditLineUp_Click);
			this.bDefaultLineUp.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.bDefaultLineUp.Location = new System.Drawing.Point(514, 35);
			this.bDefaultLineUp.Name = "bDefaultLineUp";
			this.bDefaultLineUp.Size = new System.Drawing.Size(110, 23);
			this.bDefaultLineUp.Text = "Add default";
			this.bDefaultLineUp.UseVisualStyleBackColor = true;
			this.bDefaultLineUp.Click += new System.EventHandler(this.bDefaultLineUp_Click);
			// 
			// buttonPanel
			// 
			this.buttonPanel.Controls.Add(this.bOK);
			this.buttonPanel.Controls.Add(this.bCancel);
			this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.buttonPanel.Name = "buttonPanel";
			this.buttonPanel.Size = new System.Drawing.Size(640, 36);
			// 
			// bOK
			// 
			this.bOK.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOK.Location = new System.Drawing.Point(472, 6);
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
			this.bCancel.Location = new System.Drawing.Point(553, 6);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(75, 23);
			this.bCancel.Text = "Cancel";
			this.bCancel.UseVisualStyleBackColor = true;
			// 
			// FurnaceBankDlg
			// 
			this.AcceptButton = this.bOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.bCancel;
			this.ClientSize = new System.Drawing.Size(640, 380);
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.buttonPanel);
			this.Name = "FurnaceBankDlg";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FurnaceBankDlg_FormClosing);
			this.tabControl.ResumeLayout(false);
			this.buttonPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
