
/*
 * Edits a mixing node's stream source, external stream name and datums, and writes each change
 * straight back to the node before calling DoFlowsheetNeedsUpdating. SetEquipment must run first.
 * It stores the node, fills the source combo with the node's internal streams plus an external
 * entry, selects the current source and sets the node's flow value type to match, then binds the
 * datum grid. UpdateDatumGrid hooks the node's datum collection so that datum edits can request a
 * flowsheet update, and Clear unhooks it. UpdateButtons decides which controls are enabled from
 * the node's internal stream and the editor mode.
 */
namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	/// <summary>
	/// Summary description for MixerProperties.
	/// </summary>
	public class MixerProperties : BaseProperties
	{
		/// <summary>
		/// Node being edited. SetEquipment sets it, and the event handlers read it without a null
		/// check.
		/// </summary>
		MixingNode					_node;
		EquipmentNodeCollection		internalStreams;
		/// <summary>
		/// The datum collection that is currently hooked, kept so that Clear can remove the handler
		/// from it.
		/// </summary>
		DatumCollection				_editDatums = null;
		/// <summary>
		/// Cached so that the same delegate instance can later be removed from the callback in
		/// Clear.
		/// </summary>
		DatumChangedHandler			_datumChangedHandler = null;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel pExternalStream;
		private System.Windows.Forms.Panel pMixStreamSource;
		private System.Windows.Forms.ComboBox cbMixStreamSource;
		private System.Windows.Forms.Label lMixStreamSource;
		private System.Windows.Forms.Label lStreamName;
		private System.Windows.Forms.TextBox tbStreamName;
		private DatumEditorCtrl decDatums;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public MixerProperties()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public virtual void SetEquipment(MixingNode node)
		{
			_node = node;
			base.SetEquipment (node);

			cbMixStreamSource.Sorted = true;

			// Create an 'external' valid entry in combo box. 
			internalStreams = EquipmentNodeDataSupport.BuildInternalStreamList(node, true);
			foreach (InternalStreamNodeBase stream in internalStreams)
			{
				cbMixStreamSource.Items.Add(stream);
			}
				
			cbMixStreamSource.Items.Add("< external stream >");


			// An existing internal stream makes the mix flow fixed. Without one, the first combo
			// entry is selected and the flow becomes schedulable, which matches how
			// cbMixStreamSource_SelectionChangeCommitted treats index 0.
			if (node.InternalStreamNode != null)
			{
				cbMixStreamSource.SelectedItem = node.InternalStreamNode;
				_node.MixFlowValueType = MixingFlowValueType.Fixed;
			}
			else
			{
				cbMixStreamSource.SelectedIndex = 0;
				_node.MixFlowValueType = MixingFlowValueType.Schedulable;
			}

			cbMixStreamSource.ForeColor = tbStreamName.ForeColor = DisplayColour.UserEditable;

			UpdateDatumGrid();
			
		}


		private void UpdateDatumGrid()
		{
			if (_node.FlowsheetModel != null)
			{
				decDatums.CurrentEditMode = EditModes.Design;
				decDatums.FlowsheetModel = _node.FlowsheetModel;
				decDatums.PrimaryKey = _node.FlowsheetModel.DesignKey;
				_editDatums = _node.Datums;
				decDatums.RootCollection = _editDatums;
				decDatums.ExpandAll();
				if (_editDatums != null)
				{
					if (_datumChangedHandler == null)
						_datumChangedHandler = new DatumChangedHandler(Datums_DatumChangedCallback);
					_editDatums.DatumChangedCallback += _datumChangedHandler;
				}
			}
			UpdateButtons();
			return;
		}


		private void Datums_DatumChangedCallback(Datum datum, DatumChangedEventArgs e)
		{
			// Only changes that DatumChangeRequiresUpdate accepts lead to a flowsheet update; all
			// other changes are ignored.
			if (DatumChangeRequiresUpdate(e))
			{
				DoFlowsheetNeedsUpdating();
				return;
			}
		}



		protected override void Clear()
		{
			if (_editDatums != null)
			{
				if (_datumChangedHandler != null)
				{
					// Unhooking here stops the old datum collection from calling back into this
					// editor after it is cleared.
					_editDatums.DatumChangedCallback -= _datumChangedHandler;
					_datumChangedHandler = null;
				}
				_editDatums = null;
			}
			return;
		}



		private void UpdateButtons()
		{
			pExternalStream.Enabled = _node.InternalStreamNode == null;
			tbStreamName.Text = _node.MixStreamName;

			cbMixStreamSource.Enabled = tbStreamName.Enabled = (this.EditMode == EditorMode.FullDesign);
			pExternalStream.Enabled = pExternalStream.Enabled && (this.EditMode == EditorMode.FullDesign);
		}

		private void MixerProperties_Leave(object sender, System.EventArgs e)
		{
			DoFlowsheetNeedsUpdating();
		}

		private void cbMixStreamSource_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			// Index 0 means no internal source: the flow becomes schedulable and any internal
			// stream link is dropped.
			if (cbMixStreamSource.SelectedIndex == 0)
			{
				_node.MixFlowValueType = MixingFlowValueType.Schedulable;
				if (_node.InternalStreamNode != null)
				{
					_node.InternalStreamNode = null;
				}
			}
			else
			{
				_node.InternalStreamNode = (InternalStreamNodeBase)cbMixStreamSource.SelectedItem;
                // Choosing an internal stream resets the stored mix value to zero and makes the
                // flow type fixed.
                _node.MixStreamValue = 0.0;
				_node.MixFlowValueType = MixingFlowValueType.Fixed;
			}
			UpdateButtons();
			// The grid is refreshed so that the datums reflect the new flow type, and the design
			// is marked as changed.
			decDatums.RefreshGrid();
			_node.FlowsheetModel.IsDesignChanged = true;
			DoFlowsheetNeedsUpdating();
		}

		private void tbStreamName_Leave(object sender, System.EventArgs e)
		{
			// The name is stored trimmed, and the text box forces upper case, so typing " c2 feed
			// " saves "C2 FEED".
			_node.MixStreamName = tbStreamName.Text.Trim();
			DoFlowsheetNeedsUpdating();

		}

		protected override void EditModeChanged()
		{
			base.EditModeChanged();
			// The guard skips control updates while no node has been set.
			if (_node != null)
			{
				UpdateButtons();
			}
		}


		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MixerProperties));
            this.label2 = new System.Windows.Forms.Label();
            this.pExternalStream = new System.Windows.Forms.Panel();
            this.tbStreamName = new System.Windows.Forms.TextBox();
            this.lStreamName = new System.Windows.Forms.Label();
            this.pMixStreamSource = new System.Windows.Forms.Panel();
            this.cbMixStreamSource = new System.Windows.Forms.ComboBox();
            this.lMixStreamSource = new System.Windows.Forms.Label();
            this.decDatums = new DatumEditorCtrl();
            this.pExternalStream.SuspendLayout();
            this.pMixStreamSource.SuspendLayout();
            this.SuspendLayout();
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // pExternalStream
            // 
            resources.ApplyResources(this.pExternalStream, "pExternalStream");
            this.pExternalStream.Controls.Add(this.tbStreamName);
            this.pExternalStream.Controls.Add(this.lStreamName);
            this.pExternalStream.Name = "pExternalStream";
            // 
            // tbStreamName
            // 
            this.tbStreamName.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            resources.ApplyResources(this.tbStreamName, "tbStreamName");
            this.tbStreamName.Name = "tbStreamName";
            this.tbStreamName.Leave += new System.EventHandler(this.tbStreamName_Leave);
            // 
            // lStreamName
            // 
            resources.ApplyResources(this.lStreamName, "lStreamName");
            this.lStreamName.Name = "lStreamName";
            // 
            // pMixStreamSource
            // 
            resources.ApplyResources(this.pMixStreamSource, "pMixStreamSource");
            this.pMixStreamSource.Controls.Add(this.cbMixStreamSource);
            this.pMixStreamSource.Controls.Add(this.lMixStreamSource);
            this.pMixStreamSource.Name = "pMixStreamSource";
            // 
            // cbMixStreamSource
            // 
            this.cbMixStreamSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMixStreamSource.FormattingEnabled = true;
            resources.ApplyResources(this.cbMixStreamSource, "cbMixStreamSource");
            this.cbMixStreamSource.Name = "cbMixStreamSource";
            this.cbMixStreamSource.SelectionChangeCommitted += new System.EventHandler(this.cbMixStreamSource_SelectionChangeCommitted);
            // 
            // lMixStreamSource
            // 
            resources.ApplyResources(this.lMixStreamSource, "lMixStreamSource");
            this.lMixStreamSource.Name = "lMixStreamSource";
            // 
            // decDatums
            // 
            resources.ApplyResources(this.decDatums, "decDatums");
            this.decDatums.CurrentDisplayMode = DisplayMode.Edit;
            this.decDatums.CurrentEditMode = EditModes.Design;
            this.decDatums.Filter = EditorFilter.All;
            this.decDatums.FlowsheetModel = null;
            this.decDatums.MultiKey = false;
            this.decDatums.Name = "decDatums";
            this.decDatums.PrimaryKey = null;
            this.decDatums.RootCollection = null;
            this.decDatums.SelectedKey = null;
            // 
            // MixerProperties
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.pMixStreamSource);
            this.Controls.Add(this.pExternalStream);
            this.Controls.Add(this.decDatums);
            this.Name = "MixerProperties";
            this.Leave += new System.EventHandler(this.MixerProperties_Leave);
            this.Controls.SetChildIndex(this.decDatums, 0);
            this.Controls.SetChildIndex(this.pExternalStream, 0);
            this.Controls.SetChildIndex(this.descriptionTextBox, 0);
            this.Controls.SetChildIndex(this.pMixStreamSource, 0);
            this.Controls.SetChildIndex(this.PropertyName, 0);
            this.pExternalStream.ResumeLayout(false);
            this.pExternalStream.PerformLayout();
            this.pMixStreamSource.ResumeLayout(false);
            this.pMixStreamSource.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		#endregion

	}
}
