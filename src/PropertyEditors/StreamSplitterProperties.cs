/*
 * Edits a StreamSplitNode. SetEquipment selects the flow-value-type button from
 * SchedulableSplitValue, then UpdateDatumGrid binds the node's datums to the datum editor and
 * subscribes a callback that requests a flowsheet update. Two radio groups write back to the node:
 * fixed flow versus fixed ratio sets SplitterType, and fixed, schedulable or limited sets
 * SchedulableSplitValue. Both refresh the grid and mark the design changed when a flowsheet model
 * is attached. Clear removes the subscription, and the split-type buttons are editable only in
 * FullDesign mode, checked again whenever the edit mode changes.
 */
using System;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	/// <summary>
	/// Property editor for a stream splitter.
	/// </summary>
	public class StreamSplitterProperties : BaseProperties
	{
		#region Members
		private StreamSplitNode _node;
		/// <summary>
		/// The collection that was subscribed to, kept so Clear can unsubscribe from that same
		/// instance.
		/// </summary>
		private DatumCollection _editDatums;
		/// <summary>
		/// Cached so that the delegate Clear removes is the one that was added.
		/// </summary>
		private DatumChangedHandler _datumChangedHandler;

		private System.Windows.Forms.Panel pMixType;
		private System.Windows.Forms.Label lInfoText;
		private DatumEditorCtrl decDatums;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.RadioButton rbLimited;
		private System.Windows.Forms.RadioButton rbSchedulable;
		private System.Windows.Forms.RadioButton rbFixed;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.RadioButton rbFixedFlow;
		private System.Windows.Forms.RadioButton rbFixedRatio;
		private System.Windows.Forms.Label lFlowValueType;
		#endregion
		#region Construction
		public StreamSplitterProperties() : base()
		{
			InitializeComponent();
		}
		#endregion
		#region Public Methods
		/// <summary>
		///		Called to allow the editor to work with the specified equipment.
		/// </summary>
		/// <param name="node">The equipment to work with.</param>
		public virtual void SetEquipment(StreamSplitNode node)
		{
			if( node == null )
			{
				throw new ArgumentNullException("node");
			}

			_node = node;

			// Always remember to let the base know that equipment has been set.
			base.SetEquipment(node);
			
			// Each assignment that changes a check state raises FlowValue_CheckedChanged, so
			// loading a node can itself set IsDesignChanged when a flowsheet model is attached.
			rbFixed.Checked = (_node.SchedulableSplitValue == SplitFlowValueType.Fixed);
			rbSchedulable.Checked = (_node.SchedulableSplitValue == SplitFlowValueType.Schedulable);
			rbLimited.Checked = (_node.SchedulableSplitValue == SplitFlowValueType.Limited);

			UpdateDatumGrid();
		}
		#endregion
		#region Private Methods
		private void UpdateDatumGrid()
		{
			// Without a flowsheet model the datum grid stays unbound, but the split-type buttons
			// are still updated.
			if (_node.FlowsheetModel != null )
			{
				decDatums.FlowsheetModel = _node.FlowsheetModel;
				decDatums.PrimaryKey = _node.FlowsheetModel.DesignKey;

				_editDatums = _node.Datums;

				decDatums.RootCollection = _editDatums;
				decDatums.ExpandAll();

				if (_editDatums != null)
				{
					if (_datumChangedHandler == null)
					{
						_datumChangedHandler = new DatumChangedHandler(Datums_DatumChangedCallback);
					}

					_editDatums.DatumChangedCallback += _datumChangedHandler;
				}
			}

			UpdateButtons();
		}
		
		private void Datums_DatumChangedCallback(Datum datum, DatumChangedEventArgs e)
		{
			// The base decides which datum changes matter, and only those trigger a flowsheet
			// update.
			if( DatumChangeRequiresUpdate( e ) )
			{
				DoFlowsheetNeedsUpdating();
			}
		}

		/// <summary>
		/// Only the datum subscription and collection are dropped; _node is left set.
		/// </summary>
		protected override void Clear()
		{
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

		//Note : This function was added so as to allow the split on
		//the stream splitter control to be uneditable if the edit mode
		//is not Full Design
		private void UpdateButtons()
		{
			// Any SplitterType other than FixedFlow shows as fixed ratio. Setting Checked can
			// re-enter through rbFixedFlow_CheckedChanged and SetSplitterType, but the nested
			// UpdateButtons finds the states already matching, so the recursion stops.
			rbFixedFlow.Checked = (_node.SplitterType == SplitType.FixedFlow);
			rbFixedRatio.Checked = !rbFixedFlow.Checked;

			rbFixedFlow.Enabled = rbFixedRatio.Enabled = (EditMode == EditorMode.FullDesign);				
		}

		private void rbFixedFlow_CheckedChanged(object sender, EventArgs e)
		{
			SetSplitterType();
		}

		/// <summary>
		/// Both split buttons share this handler, so it runs for the unchecked button as well as
		/// the checked one. The fixed-flow state alone decides the type.
		/// </summary>
		private void SetSplitterType()
		{
			if( rbFixedFlow.Checked )
			{
				_node.SplitterType = SplitType.FixedFlow;
			}
			else
			{
				_node.SplitterType = SplitType.FixedFraction;
			}

			// The design is marked changed only when a flowsheet model is attached.
			if (_node.FlowsheetModel != null)
			{
				_node.FlowsheetModel.IsDesignChanged = true;
			}

			// update button enabled/checked state.
			UpdateButtons();
			decDatums.RefreshGrid();
		}
		#endregion
		#region Message Handlers
		/// <summary>
		/// Leaving the editor writes the flow-value type again and requests a flowsheet update even
		/// if nothing was changed.
		/// </summary>
		private void StreamSplitterProperties_Leave(object sender, EventArgs e)
		{
			UpdateFlowValueType();
			DoFlowsheetNeedsUpdating();
		}
		#endregion
		protected override void EditModeChanged()
		{
			base.EditModeChanged ();

			if( _node != null )
			{
				UpdateButtons();
			}
		}
		private void FlowValue_CheckedChanged(object sender, System.EventArgs e)
		{		
			UpdateFlowValueType();
		}

		/// <summary>
		/// If no button is checked, SchedulableSplitValue keeps its value, but the grid is still
		/// refreshed and the design still marked changed.
		/// </summary>
		private void UpdateFlowValueType()
		{
			if( rbSchedulable.Checked )
			{
				_node.SchedulableSplitValue = SplitFlowValueType.Schedulable;
			}
			else if( rbLimited.Checked )
			{
				_node.SchedulableSplitValue = SplitFlowValueType.Limited;
			}
			else if( rbFixed.Checked )
			{
				_node.SchedulableSplitValue = SplitFlowValueType.Fixed;
			}

			decDatums.RefreshGrid();
			if (_node.FlowsheetModel != null)
			{
				_node.FlowsheetModel.IsDesignChanged = true;
			}
		}
		#region implementation
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private System.ComponentModel.IContainer components;


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StreamSplitterProperties));
			this.pMixType = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.rbLimited = new System.Windows.Forms.RadioButton();
			this.rbSchedulable = new System.Windows.Forms.RadioButton();
			this.rbFixed = new System.Windows.Forms.RadioButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.rbFixedFlow = new System.Windows.Forms.RadioButton();
			this.rbFixedRatio = new System.Windows.Forms.RadioButton();
			this.lFlowValueType = new System.Windows.Forms.Label();
			this.lInfoText = new System.Windows.Forms.Label();
			this.decDatums = new DatumEditorCtrl();
			this.pMixType.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// descriptionTextBox
			// 
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			// 
			// pMixType
			// 
			resources.ApplyResources(this.pMixType, "pMixType");
			this.pMixType.Controls.Add(this.panel2);
			this.pMixType.Controls.Add(this.panel1);
			this.pMixType.Controls.Add(this.lFlowValueType);
			this.pMixType.Name = "pMixType";
			// 
			// panel2
			// 
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Controls.Add(this.rbLimited);
			this.panel2.Controls.Add(this.rbSchedulable);
			this.panel2.Controls.Add(this.rbFixed);
			this.panel2.Name = "panel2";
			// 
			// rbLimited
			// 
			resources.ApplyResources(this.rbLimited, "rbLimited");
			this.rbLimited.Name = "rbLimited";
			this.rbLimited.UseVisualStyleBackColor = true;
			this.rbLimited.CheckedChanged += new System.EventHandler(this.FlowValue_CheckedChanged);
			// 
			// rbSchedulable
			// 
			resources.ApplyResources(this.rbSchedulable, "rbSchedulable");
			this.rbSchedulable.Name = "rbSchedulable";
			this.rbSchedulable.UseVisualStyleBackColor = true;
			this.rbSchedulable.CheckedChanged += new System.EventHandler(this.FlowValue_CheckedChanged);
			// 
			// rbFixed
			// 
			resources.ApplyResources(this.rbFixed, "rbFixed");
			this.rbFixed.Checked = true;
			this.rbFixed.Name = "rbFixed";
			this.rbFixed.TabStop = true;
			this.rbFixed.UseVisualStyleBackColor = true;
			this.rbFixed.CheckedChanged += new System.EventHandler(this.FlowValue_CheckedChanged);
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Controls.Add(this.rbFixedFlow);
			this.panel1.Controls.Add(this.rbFixedRatio);
			this.panel1.Name = "panel1";
			// 
			// rbFixedFlow
			// 
			resources.ApplyResources(this.rbFixedFlow, "rbFixedFlow");
			this.rbFixedFlow.Checked = true;
			this.rbFixedFlow.Name = "rbFixedFlow";
			this.rbFixedFlow.TabStop = true;
			this.rbFixedFlow.UseVisualStyleBackColor = true;
			this.rbFixedFlow.CheckedChanged += new System.EventHandler(this.rbFixedFlow_CheckedChanged);
			// 
			// rbFixedRatio
			// 
			resources.ApplyResources(this.rbFixedRatio, "rbFixedRatio");
			this.rbFixedRatio.Name = "rbFixedRatio";
			this.rbFixedRatio.UseVisualStyleBackColor = true;
			this.rbFixedRatio.CheckedChanged += new System.EventHandler(this.rbFixedFlow_CheckedChanged);
			// 
			// lFlowValueType
			// 
			resources.ApplyResources(this.lFlowValueType, "lFlowValueType");
			this.lFlowValueType.Name = "lFlowValueType";
			// 
			// lInfoText
			// 
			resources.ApplyResources(this.lInfoText, "lInfoText");
			this.lInfoText.Name = "lInfoText";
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
			// StreamSplitterProperties
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.lInfoText);
			this.Controls.Add(this.decDatums);
			this.Controls.Add(this.pMixType);
			this.Name = "StreamSplitterProperties";
			this.Leave += new System.EventHandler(this.StreamSplitterProperties_Leave);
			this.Controls.SetChildIndex(this.pMixType, 0);
			this.Controls.SetChildIndex(this.descriptionTextBox, 0);
			this.Controls.SetChildIndex(this.decDatums, 0);
			this.Controls.SetChildIndex(this.lInfoText, 0);
			this.Controls.SetChildIndex(this.PropertyName, 0);
			this.pMixType.ResumeLayout(false);
			this.pMixType.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.panel2.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		#endregion
	}
}
