/*
 * Edits the constraint of a ConstraintNode through a form panel. SetEquipment loads the minimum
 * and maximum, the feed-flow and penalty datums, and the constraint type into the controls, then
 * fills the weights grid and sets the schedulable check boxes. Leaving the limit fields or the
 * grid writes their values back to the constraint. The radio buttons switch the constraint type
 * and enable or disable the grid. Most handlers then call CheckForProblems and RecalculateValue,
 * so the read-only value box follows each edit. The handlers use _node directly, so SetEquipment
 * must run before the user edits anything.
 */
using System;
using System.Windows.Forms;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	/// <summary>
	///		Provides a Property Editor that supports <see cref="ConstraintNode"/>.
	/// </summary>
	public class ConstraintProperties : BaseProperties
	{
		#region properties
		/// <summary>
		/// The node being edited. It stays null until SetEquipment runs, and UpdateGrid,
		/// ExtractFromGrid and EditModeChanged skip their node work while it is null.
		/// </summary>
		private ConstraintNode _node;
		private System.Windows.Forms.GroupBox groupBox1;
		private UnitControl maximumUnitControl;
		private UnitControl minimumUnitControl;
		private RadioButton componentMassFlowRadioButton;
		private RadioButton totalMassFlowRadioButton;
		private Label label2;
		private Label label3;
		private DownstreamBaseGridCtrl downstreamBaseGrid;
		#endregion
		private CheckBox cbSchedulableMinimum;
		private CheckBox cbSchedulableMaximum;
		private UnitControl feedMassUnitControl;
		private UnitControl penaltyUnitControl;
		private UnitControl ValueUnitControl;
		#region construction
		/// <summary>
		///		Constructor.
		/// </summary>
		public ConstraintProperties()
			: base()
		{
			InitializeComponent();
		}
		#endregion

		#region public methods
		/// <summary>
		///		Called to allow the editor to work with the specified equipment.
		/// </summary>
		/// <param name="node">The equipment to work with.</param>
		public void SetEquipment(ConstraintNode node)
		{
			if( node == null )
			{
				throw new ArgumentNullException("node");
			}

			_node = node;

			// Always remember to let the base know that equipment has been set.
			base.SetEquipment(node);

			// Both limits are shown as mass flow rates, whatever the constraint type.
			minimumUnitControl.Units = Units.MassFlowrate.Display;
			maximumUnitControl.Units = Units.MassFlowrate.Display;

			minimumUnitControl.Value = _node.Constraint.MinimumValue;
			maximumUnitControl.Value = _node.Constraint.MaximumValue;
			// The feed-flow and penalty controls are given the datums themselves, not copied
			// values, so no Leave handler here writes them back.
			feedMassUnitControl.Datum = _node.CalculatedFeedFlowRateDatum;
			penaltyUnitControl.Datum = _node.Constraint.PenaltyDatum;
			// The value box takes the feed-flow datum's current units because RecalculateValue
			// writes feed-flow-based numbers into it.
			ValueUnitControl.Units = _node.CalculatedFeedFlowRateDatum.CurrentUnits.Display;
			// Any type other than WeightedComponentMassFlow selects the total button. When a check
			// state actually changes, componentMassFlowRadioButton_CheckedChanged writes the
			// matching type back to the constraint.
			switch(_node.Constraint.ConstraintType)
			{
				case ConstraintType.WeightedComponentMassFlow:
					componentMassFlowRadioButton.Checked = true;
					break;
				case ConstraintType.TotalMassFlow:
				default:
					totalMassFlowRadioButton.Checked = true;
					break;
			}

			// UpdateGrid loads the weights and recalculates the value. UpdateControls then syncs
			// the check boxes with the limit behaviours.
			UpdateGrid();

			UpdateControls();
		}
		#endregion

		#region private methods
		/// <summary>
		/// Only this button's CheckedChanged is wired, so it handles both directions. When it is
		/// unchecked because Total is selected, the type becomes TotalMassFlow and the weights grid
		/// is disabled.
		/// </summary>
		private void componentMassFlowRadioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			if (componentMassFlowRadioButton.Checked)
			{
				downstreamBaseGrid.Enabled = true;
				_node.Constraint.ConstraintType = ConstraintType.WeightedComponentMassFlow;
			}
			else
			{
				downstreamBaseGrid.Enabled = false;
				_node.Constraint.ConstraintType = ConstraintType.TotalMassFlow;
			}

			CheckForProblems();
			RecalculateValue();
		}

		/// <summary>
		/// Limits are committed when focus leaves the field, not on each keystroke.
		/// </summary>
		private void minimumUnitControl_Leave(object sender, System.EventArgs e)
		{
			_node.Constraint.MinimumValue = minimumUnitControl.Value;
			UpdateControls();
		}

		private void maximumUnitControl_Leave(object sender, System.EventArgs e)
		{
			_node.Constraint.MaximumValue = maximumUnitControl.Value;
			UpdateControls();
		}

		private void downstreamBaseGrid_Leave(object sender, EventArgs e)
		{
			ExtractFromGrid();
		}

		private void ConstraintProperties_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// The grid is reset as a factor grid over mass-flow composition before the weights are
		/// loaded.
		/// </summary>
		private void UpdateGrid()
		{
			downstreamBaseGrid.InitialiseGrid(GridType.Factor, CompositionType.MassFlow);
			if (_node != null)
			{
				downstreamBaseGrid.SetFactors(_node.Constraint.Weights);
			}

			RecalculateValue();
		}

		private void ExtractFromGrid()
		{
			if (_node != null)
			{
				// Weights is filled in place from the grid factors, and the constraint keeps the
				// same collection reference.
				_node.Constraint.Weights.CopyFrom(downstreamBaseGrid.GetFactors());
			}

			CheckForProblems();
			RecalculateValue();
		}

		protected override void EditModeChanged()
		{
			base.EditModeChanged ();

			if (_node != null)
			{
				UpdateControls();
			}
		}


		/// <summary>
		/// Each schedulable box is enabled only in FullDesign mode and only when its limit is not
		/// DesignTime, and it is checked only when the limit is Schedulable. For example, in
		/// FullDesign with MinValueBehaviour Configurable, the minimum box is enabled and
		/// unchecked.
		/// </summary>
		private void UpdateControls()
		{
			cbSchedulableMinimum.Enabled = ((EditMode == EditorMode.FullDesign) &&
				(_node.Constraint.MinValueBehaviour != DatumBehaviour.DesignTime));
			// Setting Checked here raises CheckedChanged, which writes a behaviour back. A
			// disabled box keeps the behaviour it has.
			cbSchedulableMinimum.Checked = (_node.Constraint.MinValueBehaviour == DatumBehaviour.Schedulable);

			cbSchedulableMaximum.Enabled = ((EditMode == EditorMode.FullDesign) &&
				(_node.Constraint.MaxValueBehaviour != DatumBehaviour.DesignTime));
			cbSchedulableMaximum.Checked = (_node.Constraint.MaxValueBehaviour == DatumBehaviour.Schedulable);
		}

		private void cbSchedulableMinimum_CheckedChanged(object sender, EventArgs e)
		{
			// Enabled decides first: disabled keeps the behaviour, enabled maps to Schedulable or
			// Configurable by the check state.
			_node.Constraint.MinValueBehaviour = cbSchedulableMinimum.Enabled ? 
				(cbSchedulableMinimum.Checked ? DatumBehaviour.Schedulable : DatumBehaviour.Configurable) : _node.Constraint.MinValueBehaviour;
			CheckForProblems();
		}

		private void cbSchedulableMaximum_CheckedChanged(object sender, EventArgs e)
		{
			// Same mapping as the minimum: a disabled box leaves MaxValueBehaviour as it is.
			_node.Constraint.MaxValueBehaviour = cbSchedulableMaximum.Enabled ? 
				(cbSchedulableMaximum.Checked ? DatumBehaviour.Schedulable : DatumBehaviour.Configurable) : _node.Constraint.MaxValueBehaviour;
			CheckForProblems();
		}

		private void penaltyUnitControl_Leave(object sender, EventArgs e)
		{
			CheckForProblems();
		}

		/// <summary>
		/// For total mass flow, the value is the node's current feed flow. Otherwise it is the sum
		/// of weight times composition for each component index. For example, weights [1, 0.5] with
		/// compositions [10, 4] give 1×10 + 0.5×4 = 12. With zero components the value is 0.
		/// </summary>
		private void RecalculateValue()
		{
			if (_node.Constraint.ConstraintType == ConstraintType.TotalMassFlow)
			{
				ValueUnitControl.Value = _node.CalculatedCurrentFeedFlowRate;
			}
			else
			{
				double val = 0.0;
				for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
				{
					val = val + (_node.Constraint.Weights[i]*_node.CalculatedCurrentFullMassComposition[i]);
				}
				ValueUnitControl.Value = val;
			}
		}
		#endregion
		#region implementation
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are disposed only on an explicit Dispose, not during
			// finalization.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConstraintProperties));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.feedMassUnitControl = new UnitControl();
			this.downstreamBaseGrid = new BelneLia.Ethylene.Downstream.PropertyEditors.DownstreamBaseGridCtrl();
			this.componentMassFlowRadioButton = new System.Windows.Forms.RadioButton();
			this.totalMassFlowRadioButton = new System.Windows.Forms.RadioButton();
			this.maximumUnitControl = new UnitControl();
			this.minimumUnitControl = new UnitControl();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.cbSchedulableMinimum = new System.Windows.Forms.CheckBox();
			this.cbSchedulableMaximum = new System.Windows.Forms.CheckBox();
			this.penaltyUnitControl = new UnitControl();
			this.ValueUnitControl = new UnitControl();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// descriptionTextBox
			// 
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.feedMassUnitControl);
			this.groupBox1.Controls.Add(this.downstreamBaseGrid);
			this.groupBox1.Controls.Add(this.componentMassFlowRadioButton);
			this.groupBox1.Controls.Add(this.totalMassFlowRadioButton);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// feedMassUnitControl
			// 
			resources.ApplyResources(this.feedMassUnitControl, "feedMassUnitControl");
			this.feedMassUnitControl.Name = "feedMassUnitControl";
			this.feedMassUnitControl.Prompt = "Feed mass flow";
			this.feedMassUnitControl.ReadOnly = true;
			this.feedMassUnitControl.Value = double.NaN;
			// 
			// downstreamBaseGrid
			// 
			resources.ApplyResources(this.downstreamBaseGrid, "downstreamBaseGrid");
			this.downstreamBaseGrid.CompositionDisplayType = CompositionType.Percent;
			this.downstreamBaseGrid.Name = "downstreamBaseGrid";
			this.downstreamBaseGrid.OnCloseCalled = null;
			this.downstreamBaseGrid.ReadOnly = false;
			this.downstreamBaseGrid.Leave += new System.EventHandler(this.downstreamBaseGrid_Leave);
			// 
			// componentMassFlowRadioButton
			// 
			resources.ApplyResources(this.componentMassFlowRadioButton, "componentMassFlowRadioButton");
			this.componentMassFlowRadioButton.Name = "componentMassFlowRadioButton";
			this.componentMassFlowRadioButton.UseVisualStyleBackColor = true;
			this.componentMassFlowRadioButton.CheckedChanged += new System.EventHandler(this.componentMassFlowRadioButton_CheckedChanged);
			// 
			// totalMassFlowRadioButton
			// 
			resources.ApplyResources(this.totalMassFlowRadioButton, "totalMassFlowRadioButton");
			this.totalMassFlowRadioButton.Checked = true;
			this.totalMassFlowRadioButton.Name = "totalMassFlowRadioButton";
			this.totalMassFlowRadioButton.TabStop = true;
			this.totalMassFlowRadioButton.UseVisualStyleBackColor = true;
			// 
			// maximumUnitControl
			// 
			resources.ApplyResources(this.maximumUnitControl, "maximumUnitControl");
			this.maximumUnitControl.Name = "maximumUnitControl";
			this.maximumUnitControl.Prompt = "Maximum";
			this.maximumUnitControl.Value = double.NaN;
			this.maximumUnitControl.Leave += new System.EventHandler(this.maximumUnitControl_Leave);
			// 
			// minimumUnitControl
			// 
			resources.ApplyResources(this.minimumUnitControl, "minimumUnitControl");
			this.minimumUnitControl.Name = "minimumUnitControl";
			this.minimumUnitControl.Prompt = "Minimum";
			this.minimumUnitControl.Value = double.NaN;
			this.minimumUnitControl.Leave += new System.EventHandler(this.minimumUnitControl_Leave);
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// cbSchedulableMinimum
			// 
			resources.ApplyResources(this.cbSchedulableMinimum, "cbSchedulableMinimum");
			this.cbSchedulableMinimum.Name = "cbSchedulableMinimum";
			this.cbSchedulableMinimum.UseVisualStyleBackColor = true;
			this.cbSchedulableMinimum.CheckedChanged += new System.EventHandler(this.cbSchedulableMinimum_CheckedChanged);
			// 
			// cbSchedulableMaximum
			// 
			resources.ApplyResources(this.cbSchedulableMaximum, "cbSchedulableMaximum");
			this.cbSchedulableMaximum.Name = "cbSchedulableMaximum";
			this.cbSchedulableMaximum.UseVisualStyleBackColor = true;
			this.cbSchedulableMaximum.CheckedChanged += new System.EventHandler(this.cbSchedulableMaximum_CheckedChanged);
			// 
			// penaltyUnitControl
			// 
			resources.ApplyResources(this.penaltyUnitControl, "penaltyUnitControl");
			this.penaltyUnitControl.Name = "penaltyUnitControl";
			this.penaltyUnitControl.Prompt = "Penalty";
			this.penaltyUnitControl.Value = double.NaN;
			this.penaltyUnitControl.Leave += new System.EventHandler(this.penaltyUnitControl_Leave);
			// 
			// ValueUnitControl
			// 
			resources.ApplyResources(this.ValueUnitControl, "ValueUnitControl");
			this.ValueUnitControl.Name = "ValueUnitControl";
			this.ValueUnitControl.Prompt = "Value";
			this.ValueUnitControl.ReadOnly = true;
			this.ValueUnitControl.Separation = 75;
			this.ValueUnitControl.Value = double.NaN;
			// 
			// ConstraintProperties
			// 
			resources.ApplyResources(this, "$this");
			this.Controls.Add(this.ValueUnitControl);
			this.Controls.Add(this.penaltyUnitControl);
			this.Controls.Add(this.cbSchedulableMaximum);
			this.Controls.Add(this.cbSchedulableMinimum);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.maximumUnitControl);
			this.Controls.Add(this.minimumUnitControl);
			this.Name = "ConstraintProperties";
			this.Load += new System.EventHandler(this.ConstraintProperties_Load);
			this.Controls.SetChildIndex(this.descriptionTextBox, 0);
			this.Controls.SetChildIndex(this.minimumUnitControl, 0);
			this.Controls.SetChildIndex(this.maximumUnitControl, 0);
			this.Controls.SetChildIndex(this.label3, 0);
			this.Controls.SetChildIndex(this.groupBox1, 0);
			this.Controls.SetChildIndex(this.cbSchedulableMinimum, 0);
			this.Controls.SetChildIndex(this.PropertyName, 0);
			this.Controls.SetChildIndex(this.cbSchedulableMaximum, 0);
			this.Controls.SetChildIndex(this.penaltyUnitControl, 0);
			this.Controls.SetChildIndex(this.ValueUnitControl, 0);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion
	}
	
}
