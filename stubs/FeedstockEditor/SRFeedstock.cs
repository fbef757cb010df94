// Stand-in for the feedstock of the furnace simulator (BelneLia.Ethylene.Common.SRFeedstock),
// whose EditFeedstock opens the simulator's own feedstock editor, an outside program that cannot be
// had here. This one keeps the name, characterisation type and full analysis, and EditFeedstock
// shows a plain window with a grid of the components where the percentages of the full analysis
// are typed; OK keeps them (as a full characterisation), Cancel leaves the feedstock as it was.
using System.Drawing;
using System.Windows.Forms;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Common
{
	/// <summary>
	/// A feedstock of the furnace simulator, described by a full analysis (percent of each
	/// component).
	/// </summary>
	public class SRFeedstock
	{
		private readonly FullCharacterisation _fullAnalysis = new FullCharacterisation();

		public string Name { get; set; }

		public CharacterisationType CharacterisationType { get; set; }

		public FullCharacterisation FullAnalysis
		{
			get { return _fullAnalysis; }
		}

		/// <summary>
		/// Lets the user edit the full analysis; true when it was changed (OK).
		/// </summary>
		public bool EditFeedstock(IWin32Window owner, IMessage log)
		{
			double[] fractions = new double[_fullAnalysis.Composition.Count];
			for (int i = 0; i < fractions.Length; i++)
			{
				fractions[i] = _fullAnalysis.Composition[i].ComponentFraction;
			}
			using (Form form = new Form())
			{
				DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false, AllowUserToDeleteRows = false };
				grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Component", HeaderText = "Component", ReadOnly = true });
				grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Description", HeaderText = "Description", ReadOnly = true, Width = 200 });
				grid.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "ComponentFraction", HeaderText = "Mass %" });
				grid.DataSource = _fullAnalysis.Composition;
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
				Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
				buttons.Controls.Add(ok);
				buttons.Controls.Add(cancel);
				form.Controls.Add(grid);
				form.Controls.Add(buttons);
				form.Text = "Feedstock " + Name;
				form.Size = new Size(480, 600);
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				if (form.ShowDialog(owner) == DialogResult.OK)
				{
					CharacterisationType = CharacterisationType.Full;
					log.Log(MessageType.Information, "Feedstock " + Name + " edited.");
					return true;
				}
			}
			for (int i = 0; i < fractions.Length; i++)
			{
				_fullAnalysis.Composition[i].ComponentFraction = fractions[i];
			}
			return false;
		}
	}
}
