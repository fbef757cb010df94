/*
 * Shows a modal list of the catalogue's furnace bank names, preselects the one matching the
 * caller's name (ignoring case) or else the first, and returns the chosen name on OK or null
 * otherwise.
 */
using System;
using System.Windows.Forms;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Config
{
	/// <summary>
	/// Chooses a furnace bank from the catalogue.
	/// </summary>
	public class SelectFurnaceBankForm : Form
	{
		private Label lPrompt;
		private ListBox lbBanks;
		private Button bOK;
		private Button bCancel;

		public SelectFurnaceBankForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shows the furnace banks of the catalogue, the current one (if any) selected.
		/// </summary>
		/// <param name="owner">The parent window.</param>
		/// <param name="current">The name of the bank selected at the start, or null.</param>
		/// <returns>The name of the bank chosen, or null when the dialog is cancelled.</returns>
		public static string Select(IWin32Window owner, string current)
		{
			using (SelectFurnaceBankForm form = new SelectFurnaceBankForm())
			{
				foreach (string name in ECSupport.FurnaceBankNames)
				{
					int index = form.lbBanks.Items.Add(name);
					// A null or unmatched current name matches nothing here, so the first bank is
					// picked below.
					if (String.Compare(name, current, StringComparison.OrdinalIgnoreCase) == 0)
						form.lbBanks.SelectedIndex = index;
				}
				if (form.lbBanks.SelectedIndex < 0 && form.lbBanks.Items.Count > 0)
					form.lbBanks.SelectedIndex = 0;
				// With an empty catalogue OK stays disabled, so the dialog can only be cancelled.
				form.bOK.Enabled = form.lbBanks.Items.Count > 0;

				if (form.ShowDialog(owner) != DialogResult.OK)
					return null;
				// Items existing means one was preselected, so this is non-null after OK.
				return (string)form.lbBanks.SelectedItem;
			}
		}

		private void lbBanks_DoubleClick(object sender, EventArgs e)
		{
			// Setting DialogResult closes the modal dialog as if OK were pressed.
			if (lbBanks.SelectedItem != null)
				DialogResult = DialogResult.OK;
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.lPrompt = new System.Windows.Forms.Label();
			this.lbBanks = new System.Windows.Forms.ListBox();
			this.bOK = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lPrompt
			// 
			this.lPrompt.Location = new System.Drawing.Point(12, 9);
			this.lPrompt.Name = "lPrompt";
			this.lPrompt.Size = new System.Drawing.Size(280, 16);
			this.lPrompt.Text = "Furnace banks";
			// 
			// lbBanks
			// 
			this.lbBanks.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.lbBanks.Location = new System.Drawing.Point(12, 28);
			this.lbBanks.Name = "lbBanks";
			this.lbBanks.Size = new System.Drawing.Size(280, 160);
			this.lbBanks.DoubleClick += new System.EventHandler(this.lbBanks_DoubleClick);
			// 
			// bOK
			// 
			this.bOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOK.Location = new System.Drawing.Point(136, 198);
			this.bOK.Name = "bOK";
			this.bOK.Size = new System.Drawing.Size(75, 23);
			this.bOK.Text = "OK";
			this.bOK.UseVisualStyleBackColor = true;
			// 
			// bCancel
			// 
			this.bCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.Location = new System.Drawing.Point(217, 198);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(75, 23);
			this.bCancel.Text = "Cancel";
			this.bCancel.UseVisualStyleBackColor = true;
			// 
			// SelectFurnaceBankForm
			// 
			this.AcceptButton = this.bOK;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.bCancel;
			this.ClientSize = new System.Drawing.Size(304, 233);
			this.Controls.Add(this.lPrompt);
			this.Controls.Add(this.lbBanks);
			this.Controls.Add(this.bOK);
			this.Controls.Add(this.bCancel);
			this.MinimizeBox = false;
			this.Name = "SelectFurnaceBankForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Select furnace bank";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
