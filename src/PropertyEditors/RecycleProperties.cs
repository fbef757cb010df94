/*
 * Property panel for a RecycleNode. SetEquipment binds the feed flow control and puts the node's
 * recycle name in the combo. It lists the recycle names of the node's flowsheet and shows the
 * composition grid read-only. When the combo loses focus, its text is written back as the node's
 * recycle name and DoFlowsheetNeedsUpdating is called. A selection change only marks the flowsheet
 * design as changed.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	public class RecycleProperties : BaseProperties
	{
		#region Data Members
		private RecycleNode		_node = null;
		private DownstreamBaseGridCtrl	dbgcGrid;
		private UnitControl		feedMassFlowUnitControl;
		private ComboBox		connectsComboBox;
		private Label			label3;
		#endregion

		#region Constructor
		public RecycleProperties()
		{
			InitializeComponent();
		}

		#endregion

		#region Methods
		public void SetEquipment(RecycleNode node)
		{
			base.SetEquipment (node);

			_node = node;
			feedMassFlowUnitControl.Datum = _node.CalculatedFeedFlowRateDatum;
			// The node's current name goes in as text before the list is refilled. A name missing
			// from the list is still shown.
			connectsComboBox.Text = _node.RecycleName;
			connectsComboBox.Items.Clear();
			// The choices are the keys of the flowsheet's Recycles collection.
			foreach(string recycleName in _node.FlowsheetModel.Recycles.Keys)
			{
				connectsComboBox.Items.Add(recycleName);
			}
			UpdateSplitInfo();
		}
		
		private void UpdateSplitInfo()
		{
			if(DesignMode)
				return;

			InitialiseGrid(GridType.Composition, CompositionType.MassFlow);
			dbgcGrid.SetComposition(_node.CalculatedCurrentFullMassComposition);
			dbgcGrid.ReadOnly = true;
		}

		public void InitialiseGrid(GridType gridType, CompositionType compositionType)
		{
			dbgcGrid.InitialiseGrid(gridType, compositionType, CompositionType.Percent);
		}
		#endregion

		#region Event Handlers

		private void connectsComboBox_Leave(object sender, System.EventArgs e)
		{
			// Reads Text rather than the selected item, so a typed name is stored as well as a
			// picked one.
			_node.RecycleName = connectsComboBox.Text;
			DoFlowsheetNeedsUpdating();
		}

		private void connectsComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Only flags the design as changed. The name itself is written when the combo is left.
			_node.FlowsheetModel.IsDesignChanged = true;
		}
		#endregion
        #region Component Designer generated code
        private IContainer		components = null;
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager( typeof( RecycleProperties ) );
			this.dbgcGrid = new DownstreamBaseGridCtrl();
			this.feedMassFlowUnitControl = new UnitControl();
			this.connectsComboBox = new ComboBox();
			this.label3 = new Label();
			this.SuspendLayout();
			// descriptionTextBox
			this.descriptionTextBox.ReadOnly = true;
			resources.ApplyResources( this.descriptionTextBox, "descriptionTextBox" );
			// PropertyName
			this.PropertyName.ReadOnly = true;
			// dbgcGrid
			resources.ApplyResources( this.dbgcGrid, "dbgcGrid" );
			this.dbgcGrid.CompositionDisplayType = CompositionType.Percent;
			this.dbgcGrid.Name = "dbgcGrid";
			this.dbgcGrid.OnCloseCalled = null;
			this.dbgcGrid.ReadOnly = false;
			// feedMassFlowUnitControl
			resources.ApplyResources( this.feedMassFlowUnitControl, "feedMassFlowUnitControl" );
			this.feedMassFlowUnitControl.Name = "feedMassFlowUnitControl";
			this.feedMassFlowUnitControl.Prompt = "Mass flow rate";
			this.feedMassFlowUnitControl.ReadOnly = true;
			this.feedMassFlowUnitControl.Value = double.NaN;
			// connectsComboBox
			this.connectsComboBox.FormattingEnabled = true;
			resources.ApplyResources( this.connectsComboBox, "connectsComboBox" );
			this.connectsComboBox.Name = "connectsComboBox";
			this.connectsComboBox.SelectedIndexChanged += new System.EventHandler( this.connectsComboBox_SelectedIndexChanged );
			this.connectsComboBox.Leave += new System.EventHandler( this.connectsComboBox_Leave );
			// label3
			resources.ApplyResources( this.label3, "label3" );
			this.label3.Name = "label3";
			// RecycleProperties
			resources.ApplyResources( this, "$this" );
			this.Controls.Add( this.dbgcGrid );
			this.Controls.Add( this.label3 );
			this.Controls.Add( this.feedMassFlowUnitControl );
			this.Controls.Add( this.connectsComboBox );
			this.Name = "RecycleProperties";
			this.Controls.SetChildIndex( this.descriptionTextBox, 0 );
			this.Controls.SetChildIndex( this.connectsComboBox, 0 );
			this.Controls.SetChildIndex( this.feedMassFlowUnitControl, 0 );
			this.Controls.SetChildIndex( this.label3, 0 );
			this.Controls.SetChildIndex( this.dbgcGrid, 0 );
			this.Controls.SetChildIndex( this.PropertyName, 0 );
			this.ResumeLayout( false );
			this.PerformLayout();
        }
        #endregion

	}
}
