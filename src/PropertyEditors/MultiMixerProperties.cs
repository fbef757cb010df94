/*
 * Edits a multi-mixer node. Its feed streams are listed in a read-only grid bound to the node's
 * MixingStreams, and the user can add, edit, remove and reorder them. Adding and editing go
 * through MixerStreamDlg. Add, edit and remove mark the flowsheet design as changed, and every
 * change calls DoFlowsheetNeedsUpdating. SetEquipment subscribes to the node's datum changes so
 * the grid refreshes, and Clear unsubscribes. The current grid row index is used directly as an
 * index into MixingStreams, so grid order and list order must match.
 */
using System;
using System.Windows.Forms;


namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	/// <summary>
	/// Summary description for MultiMixerProperties.
	/// </summary>
	public partial class MultiMixerProperties : BaseProperties
	{
		#region Members

		private MultiMixerNode _node;
		private DatumCollection _editDatums;
		/// <summary>
		/// Created once and reused across SetEquipment calls; Clear sets it back to null.
		/// </summary>
		DatumChangedHandler _datumChangedHandler = null;
		#endregion

		#region Construction

		public MultiMixerProperties() 
		{
			InitializeComponent();
		}
		#endregion

		#region Data binding

		public void SetEquipment(MultiMixerNode node)
		{
			base.SetEquipment(node);
			_node = node;
			feedMassFlowUnitControl.Datum = _node.CalculatedFeedFlowRateDatum;

			// Binding the node's list directly means that adding, removing and inserting streams
			// on the node shows up in the grid.
			bsFeeds.DataSource = node.MixingStreams ;

			_editDatums = _node.Datums;
			// The node is subscribed only if it has datums. The handler is remembered so Clear can
			// remove exactly the same delegate.
			if (_editDatums != null)
			{
				if (_datumChangedHandler == null)
					_datumChangedHandler = new DatumChangedHandler(Datums_ValueChangedCallback);
				_editDatums.DatumChangedCallback += _datumChangedHandler;
			}
			UpdateButtons();
		}

		/// <summary>
		/// Event handler called when a datum (other than the one being directly edited) has changed
		/// (such as the prompt for a datum). Note that this may happen when the stream composition
		/// datum changes; however, this method updates everything based on datums, hence the
		/// composition update occurs in the same action.
		/// </summary>
		/// <param name="datum">the datum that changed</param>
		/// <param name="e">the EventArgs for the change</param>
		private void Datums_ValueChangedCallback(Datum datum, DatumChangedEventArgs e)
		{
			// Passing false re-reads the row values without a schema change, so the flow columns
			// show the new datum values.
			bsFeeds.ResetBindings(false);
		}
		#endregion

		#region Datums

		/// <summary>
		/// Override to prepare for reloading of data
		/// </summary>
		protected override void Clear()
		{
			// Removing the handler from the datums it was added to means an old node no longer
			// calls back into this editor.
			if (_editDatums != null)
			{
				if (_datumChangedHandler != null)
				{
					_editDatums.DatumChangedCallback -= _datumChangedHandler;
					_datumChangedHandler = null;
				}
				_editDatums = null;
			}
		}
		#endregion
		#region Button handling

		/// <summary>
		/// The getter returns -1 when there is no current row. The setter ignores out-of-range
		/// values and moves the selection by making column 1 of that row the current cell.
		/// </summary>
		private int SelectedIndex
		{
			get
			{
				if (dgvFeeds.CurrentRow == null || dgvFeeds.CurrentRow.Index < 0)
				{
					return -1;
				}
				else 
				{
					return dgvFeeds.CurrentRow.Index ;
				}
			}
			set
			{
				if (value >= 0 && value < dgvFeeds.RowCount)
				{
					dgvFeeds.CurrentCell = dgvFeeds[1, value];
				}
			}
		}

		private void UpdateButtons()
		{
			// When nothing is selected and the editor has focus, focus moves to the Add button.
			if (SelectedMixStream == null && Focused)
				bAdd.Select();

			removeButton.Enabled = bEdit.Enabled = SelectedMixStream != null;
			// Move up needs a selection that is not the first row, and move down one that is not
			// the last. With three rows and index 2 selected, Down is disabled because 2 < 2 is
			// false.
			bMoveUp.Enabled = removeButton.Enabled && SelectedIndex > 0;
			bMoveDown.Enabled = removeButton.Enabled && SelectedIndex < dgvFeeds.Rows.Count - 1;
		}
		#endregion

		#region Selected mixer feed 

		private MixerFeedStream SelectedMixStream
		{
			get
			{ 
				if (dgvFeeds.CurrentRow == null || dgvFeeds.CurrentRow.Index < 0)
				{
					return null;
				}
				else
				{
					return _node.MixingStreams[dgvFeeds.CurrentRow.Index];
				}
			}
		}

		#endregion

		#region Events
		private void bEdit_Click(object sender, EventArgs e)
		{
			MixerFeedStream stream = SelectedMixStream;
			// The last argument is false for an existing stream; the add path passes true.
			if (MixerStreamDlg.EditMixStream(ParentForm, _node, stream, EditMode == EditorMode.FullDesign, false) == DialogResult.OK)
			{
				UpdateButtons();
				_node.FlowsheetModel.IsDesignChanged = true;
				DoFlowsheetNeedsUpdating();
				bsFeeds.ResetCurrentItem();
			}
		}

		private void addButton_Click(object sender, EventArgs e)
		{
			// The stream is added to the node before the dialog opens, and its name comes from the
			// count that now includes it. With two feeds already, the new one is named MF3. If the
			// dialog is cancelled, the stream is removed again.
			MixerFeedStream stream = new MixerFeedStream();
			_node.AddMixStream(stream);

			stream.MixStreamName = "MF" + (_node.MixingStreams.Count);
			if (MixerStreamDlg.EditMixStream(ParentForm, _node, stream, EditMode == EditorMode.FullDesign, true) != DialogResult.OK)
			{
				_node.RemoveMixStream(stream);
			}
			else
			{
				UpdateButtons();
				_node.FlowsheetModel.IsDesignChanged = true;
				DoFlowsheetNeedsUpdating();
				bsFeeds.ResetCurrentItem();
			}
		}

		private void removeButton_Click(object sender, EventArgs e)
		{
			MixerFeedStream stream = SelectedMixStream;
			// No null check is done here; UpdateButtons disables this button whenever nothing is
			// selected.
			_node.RemoveMixStream(stream);
			UpdateButtons();
			_node.FlowsheetModel.IsDesignChanged = true;
			DoFlowsheetNeedsUpdating();
		}

		private void FeedList_SelectedValueChanged(object sender, EventArgs e)
		{
			UpdateButtons();
		}

		private void MultiMixerProperties_Leave(object sender, EventArgs e)
		{
			DoFlowsheetNeedsUpdating();
		}

		protected override void EditModeChanged()
		{
			base.EditModeChanged ();
			
			// _node is null until SetEquipment runs, so the buttons are only updated once a node
			// is bound.
			if (_node != null)
			{
				UpdateButtons();
			}
		}

		private void bMoveUp_Click(object sender, EventArgs e)
		{
			var s = SelectedMixStream;
			var index = SelectedIndex;
			// The internal-stream link is read before removal and set again afterwards, so the
			// moved stream keeps it. For example, moving up from index 2 re-inserts the stream at
			// index 1 and selects row 1.
			var stream = s.InternalStreamNode;
			_node.RemoveMixStream(s);
			s.InternalStreamNode  = stream;
			_node.InsertMixStream(s, index - 1);
			SelectedIndex = index - 1;
			UpdateButtons();
			bAdd.Focus();
			DoFlowsheetNeedsUpdating();
		}

		private void bMoveDown_Click(object sender, EventArgs e)
		{
			var s = SelectedMixStream;
			var index = SelectedIndex;
			// This works the same way as moving up, but inserts the stream at index + 1 and
			// selects that row.
			var stream = s.InternalStreamNode;
			_node.RemoveMixStream(s);
			s.InternalStreamNode = stream;
			_node.InsertMixStream(s, index + 1);
			SelectedIndex = index + 1;
			UpdateButtons();
			bAdd.Focus();
			DoFlowsheetNeedsUpdating();
		}

		private void dgvFeeds_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
		{
			UpdateButtons();
		}

		#endregion

		#region Clean up
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			// The tooltip is cleared and released whether or not disposing is true.
			if (toolTip1 != null)
			{
				toolTip1.RemoveAll();
				toolTip1 = null;
			}
			base.Dispose(disposing);
		}
		#endregion
	}

	/// <summary>
	/// A panel that exposes the protected OnControlRemoved, so outside code can raise
	/// ControlRemoved for a given control.
	/// </summary>
	public class EditorPanel:Panel
	{
		public void DoOnControlRemoved(ControlEventArgs e)
		{
			base.OnControlRemoved (e);
		}
	}
}
