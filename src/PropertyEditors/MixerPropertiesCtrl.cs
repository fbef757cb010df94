/*
 * Edits one feed stream of a multi-mixer. The combo box picks either an internal flowsheet stream
 * or an external stream, the text box holds the stream's name, and the datum editor shows the
 * stream's datums. SetMixStream must be called before anything else. It fills the combo box, sets
 * the flow value type from whether an internal stream is linked, and wires the datum editor.
 * Changes from the combo box, the name box and datum callbacks reach the parent through the
 * DataChanged delegate, but not while SetMixStream is still running.
 */
using System;
using System.Windows.Forms;


namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	/// <summary>
	/// Summary description for MixerPropertiesCtrl.
	/// </summary>
	public partial class MixerPropertiesCtrl : UserControl
	{
		#region Fields

		private MultiMixerNode _node;
		private MixerFeedStream _stream;
		/// <summary>
		/// When false, UpdateButtons disables the source combo, the name box and the
		/// external-stream panel.
		/// </summary>
		private bool _isFullDesignMode;

		private EquipmentNodeCollection internalStreams;
		/// <summary>
		/// True only while SetMixStream runs, so OnDataChanged stays silent during setup.
		/// </summary>
		private bool _initializing;
		private DatumChangedHandler _onDatumChanged;
		private DataChangedHandler _dataChanged;
		#endregion

		#region Construction and destruction

		public MixerPropertiesCtrl()
		{
			InitializeComponent();
		}

		#endregion

		#region Attaching the block
		/// <summary>
		/// Attach to mix stream node
		/// </summary>
		/// <param name="stream">stream to attach to</param>
		/// <param name="isFullDesignMode"></param>
		public void SetMixStream(MixerFeedStream stream, bool isFullDesignMode)
		{
			// The finally block clears _initializing even if setup throws, so later changes are
			// still reported.
			_initializing = true;
			try
			{
				_stream = stream;
				// The cast requires the stream's node to be a MultiMixerNode.
				_node = (MultiMixerNode) stream.Node;
				_isFullDesignMode = (isFullDesignMode);

				cbMixStreamSource.Sorted = true;
				internalStreams = EquipmentNodeDataSupport.BuildInternalStreamList(_node, true);

				// An internal stream is offered only if no other feed of this mixer already uses
				// it. The feed being edited keeps its own link in the list so it can be
				// reselected. For example, if feed A uses S1 and feed B uses S2, editing B shows
				// S2 but not S1.
				foreach (InternalStreamNodeBase internalStream in internalStreams)
				{
					bool allowStream = true;
					foreach (MixerFeedStream existingStream in _node.MixingStreams)
						if (existingStream != stream && existingStream.InternalStreamNode == internalStream)
							allowStream = false;
					if (allowStream)
						cbMixStreamSource.Items.Add(internalStream);
				}

				cbMixStreamSource.Items.Add("< external stream >");

				// Setup writes the flow type back to the stream: Fixed when a stream is linked,
				// Schedulable otherwise. DataChanged is not raised for this because _initializing
				// is still set.
				if (stream.InternalStreamNode != null)
				{
					cbMixStreamSource.SelectedItem = stream.InternalStreamNode;
					_stream.MixFlowValueType = MixingFlowValueType.Fixed;
				}
				else
				{
					cbMixStreamSource.SelectedIndex = 0; // first item is dynamic flow value
					_stream.MixFlowValueType = MixingFlowValueType.Schedulable;
				}

				cbMixStreamSource.ForeColor = tbStreamName.ForeColor = DisplayColour.UserEditable;

				UpdateDatumGrid();
			}
			finally
			{
				_initializing = false;
			}
		}
		#endregion
		#region Update Datum Grid
		private void UpdateDatumGrid()
		{
			// Without a flowsheet model the datum editor is left unbound, but the buttons are
			// still updated.
			if (_node.FlowsheetModel != null)
			{
				decDatums.CurrentEditMode = EditModes.Design;
				decDatums.FlowsheetModel = _node.FlowsheetModel;
				decDatums.PrimaryKey = _node.FlowsheetModel.DesignKey;
				decDatums.RootCollection = _stream.Datums;
				decDatums.ExpandAll();
				_onDatumChanged = new DatumChangedHandler(Datums_DatumChangedCallback);
				// Each call adds a new handler to the stream's datums, so any datum change is
				// passed on through OnDataChanged.
				_stream.Datums.DatumChangedCallback += _onDatumChanged;
			}
			UpdateButtons();
		}

		private void Datums_DatumChangedCallback(Datum datum, DatumChangedEventArgs e)
		{
			// data changed on one of the datums, notify parent form
			OnDataChanged();
		}
		#endregion
		#region Events
		public delegate void DataChangedHandler();

		/// <summary>
		/// This is a single delegate, not an event, so setting it replaces any earlier handler.
		/// </summary>
		public DataChangedHandler DataChanged
		{
			get { return _dataChanged; } 
			set { _dataChanged = value;}
		}

		private void OnDataChanged()
		{
			if (!_initializing && _dataChanged != null)
				_dataChanged();
		}
		#endregion
		#region Update Buttons
		private void UpdateButtons()
		{
			pExternalStream.Enabled = _stream.InternalStreamNode == null;
			tbStreamName.Text = _stream.MixStreamName;
			cbMixStreamSource.Enabled = tbStreamName.Enabled = _isFullDesignMode;
			pExternalStream.Enabled = pExternalStream.Enabled && (_isFullDesignMode);
		}
		#endregion
		#region Events
		private void MixerProperties_Leave(object sender, EventArgs e)
		{
		}

		private void cbMixStreamSource_SelectionChangeCommitted(object sender, EventArgs e)
		{
			// Index 0 is handled as the schedulable, unlinked choice. Any other item is linked as
			// a fixed-flow internal stream, and its MixStreamValue is reset to 0.
			if (cbMixStreamSource.SelectedIndex == 0)
			{
				_stream.MixFlowValueType = MixingFlowValueType.Schedulable;
				if (_stream.InternalStreamNode != null)
					_stream.InternalStreamNode = null;
			}
			else
			{
				_stream.InternalStreamNode = (InternalStreamNodeBase)cbMixStreamSource.SelectedItem;
				_stream.MixStreamValue = 0;
				_stream.MixFlowValueType = MixingFlowValueType.Fixed;
			}
			UpdateButtons();
			decDatums.RefreshGrid();
			// The design is marked as changed before the parent is notified.
			_node.FlowsheetModel.IsDesignChanged = true;
			OnDataChanged();
		}


		private void tbStreamName_Leave(object sender, EventArgs e)
		{
			// The name is trimmed before it is stored. Leaving the box always raises DataChanged,
			// even when the text is unchanged.
			_stream.MixStreamName = tbStreamName.Text.Trim();
			OnDataChanged();
		}
		#endregion
	}
}
