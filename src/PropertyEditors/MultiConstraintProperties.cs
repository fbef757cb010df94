/*
 * Edits a constraint made of weighted terms, each tied to a piece of equipment and a component,
 * along with its minimum and maximum limits, their schedulable flags and a penalty. SetEquipment
 * must run first, because nearly every handler reads _node without a null check; it loads the
 * limits, fills the term list and works out the total. Selecting a row copies its term into the
 * editing controls, and the Add, Update and Remove buttons write those controls back into both the
 * constraint and the list, clear the model's equations and recompute the total. The total is the
 * sum of the weighted values that each row keeps in the Tag of its last column.
 */
using BelneLia.Ethylene.Common;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
  public class MultiConstraintProperties : BaseProperties
  {
    /// <summary>
    /// Set only by SetEquipment, and dereferenced unguarded by the button, checkbox, leave and
    /// update handlers.
    /// </summary>
    private MultiConstraintNode _node;
    private UnitControl maximumUnitControl;
    private UnitControl minimumUnitControl;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.CheckBox cbSchedulableMinimum;
    private System.Windows.Forms.CheckBox cbSchedulableMaximum;
    private System.Windows.Forms.GroupBox itemGroupBox;
    private NodeSelectCtrl nodeSelectCtrl;
    private System.Windows.Forms.Button removeButton;
    private System.Windows.Forms.Button updateButton;
    private System.Windows.Forms.Button addButton;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.ListView termListView;
    private System.Windows.Forms.ColumnHeader columnHeader1;
    private System.Windows.Forms.ColumnHeader columnHeader2;
    private System.Windows.Forms.ColumnHeader columnHeader3;
    /// <summary>
    /// The selected list row whose Tag is the term being edited, or null when nothing is selected;
    /// Remove and Update act on it.
    /// </summary>
    private ListViewItem _item;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox weightTextBox;
    private ComponentSelectionCtrl componentSelectionCtrl1;
    private System.Windows.Forms.ColumnHeader columnHeader4;
    private System.Windows.Forms.ColumnHeader columnHeader5;
    private UnitControl penaltyUnitControl;
    private UnitControl valueUnitControl;
    private System.ComponentModel.IContainer components = null;

    public MultiConstraintProperties()
    {
      // This call is required by the Windows.Forms Designer.
      InitializeComponent();
    }

    public void SetEquipment(MultiConstraintNode node)
    {
      _node = node;
      base.SetEquipment(node);
      this.nodeSelectCtrl.FlowsheetModel = node.FlowsheetModel;
      this.nodeSelectCtrl.Equipment = node;
      this.minimumUnitControl.Units = Units.MassFlowrate.Display;
      this.maximumUnitControl.Units = Units.MassFlowrate.Display;
      // The limits are shown in mass flow display units, and the leave handlers write them back
      // unchanged.
      this.minimumUnitControl.Value = _node.Constraint.MinimumValue;
      this.maximumUnitControl.Value = _node.Constraint.MaximumValue;
      this.penaltyUnitControl.Datum = _node.Constraint.PenaltyDatum;
      // RecalculateValue converts the summed total from these units back to internal units.
      this.valueUnitControl.Units = _node.CalculatedFeedFlowRateDatum.CurrentUnits.Display;
      this.termListView.BeginUpdate();
      try
      {
        // Each row is built with its weighted value in the last column's Tag, which
        // RecalculateValue relies on.
        foreach (MultipleConstraintItem item in _node.Constraint)
        {
          this.termListView.Items.Add(ConvertConstraintItemToListItem(item));
        }
      }
      finally
      {
        this.termListView.EndUpdate();
      }
      RecalculateValue();
      UpdateControls();
      UpdateButtons();
    }

    private void minimumUnitControl_Leave(object sender, System.EventArgs e)
    {
      this._node.Constraint.MinimumValue = minimumUnitControl.Value;
      UpdateButtons();
      CheckForProblems();
    }

    private void maximumUnitControl_Leave(object sender, System.EventArgs e)
    {
      this._node.Constraint.MaximumValue = maximumUnitControl.Value;
      UpdateButtons();
      CheckForProblems();
    }

    /// <summary>
    /// This can be called before SetEquipment, so it skips the refresh while _node is null, since
    /// UpdateControls would dereference it.
    /// </summary>
    protected override void EditModeChanged()
    {
      base.EditModeChanged ();
      if (_node != null)
      {
        UpdateControls();
      }
    }

    private void UpdateControls()
    {
      // A box is editable only in full design mode when its behaviour is not design-time, and it
      // shows as checked only for Schedulable.
      this.cbSchedulableMinimum.Enabled = this.EditMode == EditorMode.FullDesign && this._node.Constraint.MinValueBehaviour != DatumBehaviour.DesignTime;
      this.cbSchedulableMinimum.Checked = this._node.Constraint.MinValueBehaviour == DatumBehaviour.Schedulable ;
      this.cbSchedulableMaximum.Enabled = this.EditMode == EditorMode.FullDesign && this._node.Constraint.MaxValueBehaviour != DatumBehaviour.DesignTime;
      this.cbSchedulableMaximum.Checked = this._node.Constraint.MaxValueBehaviour == DatumBehaviour.Schedulable ;
    }

    private void UpdateButtons()
    {
      // can only update if there is an equipment node set on the list
      // element and enough other  information.
      double testValue;
      // Add needs a chosen equipment node and weight text that parses as a number; Update also
      // needs a selected row.
      this.addButton.Enabled = (this.nodeSelectCtrl.Equipment != null && double.TryParse(this.weightTextBox.Text, out testValue));
      this.removeButton.Enabled = (this._item != null);
      this.updateButton.Enabled = (addButton.Enabled && removeButton.Enabled);
      // The schedulable checkboxes are refreshed the same way as in UpdateControls, so every
      // button refresh also re-syncs them.
      this.cbSchedulableMinimum.Enabled = (this.EditMode == EditorMode.FullDesign && this._node.Constraint.MinValueBehaviour != DatumBehaviour.DesignTime);
      this.cbSchedulableMinimum.Checked = (this._node.Constraint.MinValueBehaviour == DatumBehaviour.Schedulable);
      this.cbSchedulableMaximum.Enabled = (this.EditMode == EditorMode.FullDesign && this._node.Constraint.MaxValueBehaviour != DatumBehaviour.DesignTime);
      this.cbSchedulableMaximum.Checked = (this._node.Constraint.MaxValueBehaviour == DatumBehaviour.Schedulable);
    }

    private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      // possible to have an empty selection, so need to clear down everything
      if (this.termListView.SelectedItems.Count == 0)
      {
        this._item = null;
      }
      else
      {
        this._item = this.termListView.SelectedItems[0];
      }
      // Clearing the controls when the selection is empty leaves Add disabled until equipment and
      // a weight are entered again.
      if (this._item == null)
      {
        nodeSelectCtrl.Equipment = null;
        componentSelectionCtrl1.Component = null;
        weightTextBox.Text = string.Empty ;
      }
      else
      {
        var item = this._item.Tag as MultipleConstraintItem;
        nodeSelectCtrl.Equipment = item.EquipmentNode;
        componentSelectionCtrl1.ComponentName = item.Component;
        // G4 keeps four significant digits, so a weight of 1.23456 shows as 1.235, and that shown
        // text is what Update parses back.
        weightTextBox.Text = item.Weight.ToString("G4", System.Globalization.CultureInfo.CurrentCulture);
      }
      UpdateButtons();
    }

    private void removeButton_Click(object sender, System.EventArgs e)
    {
      if (this._item != null)
      {
        var item = this._item.Tag as MultipleConstraintItem;
        // The term is removed from the constraint and from the list, and _item is cleared so
        // Remove and Update become disabled.
        this._node.Constraint.Remove(item);
        this.termListView.Items.Remove(_item);
        this._item = null;
        this._node.FlowsheetModel.ClearEquations();
      }
      this.RecalculateValue();
      this.CheckForProblems();
      this.UpdateButtons();
    }

    private void updateButton_Click(object sender, System.EventArgs e)
    {
      // The existing term object is changed in place, so the constraint sees the new weight,
      // equipment and component without being re-added.
      var item = this._item.Tag as MultipleConstraintItem;
      this.ConvertControlsToConstraintItem(item);
      var newListItem = ConvertConstraintItemToListItem(item);
      // The rebuilt row goes in at the old row's index before the old row is removed, so the term
      // keeps its place in the list.
      this.termListView.Items.Insert(this._item.Index, newListItem);
      this.termListView.Items.Remove(this._item);
      // Selecting the new row runs listView1_SelectedIndexChanged, which points _item at it and
      // reloads the editing controls.
      newListItem.Selected = true;
      this._node.FlowsheetModel.ClearEquations();
      this.RecalculateValue();
      this.UpdateButtons();
      this.CheckForProblems();
    }

    private void addButton_Click(object sender, System.EventArgs e)
    {
      // A null argument makes a new term, which is added to both the list and the constraint.
      var item = this.ConvertControlsToConstraintItem(null);
      var newListItem = this.ConvertConstraintItemToListItem(item);
      this.termListView.Items.Add(newListItem);
      this._node.Constraint.Add(item);
      this._node.FlowsheetModel.ClearEquations();
      newListItem.Selected = true;
      this.RecalculateValue();
      this.CheckForProblems();
      this.UpdateButtons();
    }

    private MultipleConstraintItem ConvertControlsToConstraintItem(MultipleConstraintItem item)
    {
      if (item == null)
      {
        item = new MultipleConstraintItem();
      }
      // NumberStyles.Any accepts at least everything the TryParse check in UpdateButtons accepts,
      // so enabled buttons parse here without failing.
      item.Weight = double.Parse(this.weightTextBox.Text, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture);
      item.EquipmentNode = this.nodeSelectCtrl.Equipment;
      item.Component = this.componentSelectionCtrl1.ComponentName;
      return item;
    }

    private ListViewItem ConvertConstraintItemToListItem(MultipleConstraintItem item)
    {
      double weightValue = 0.0;
      var newListItem = new ListViewItem();
      newListItem.Text = item.EquipmentName;
      // A term with no component is labelled as total flow.
      newListItem.SubItems.Add(item.Component ?? "Total flow");
      newListItem.SubItems.Add(item.Weight.ToString("G4", System.Globalization.CultureInfo.CurrentCulture));

      // try to find the appropriate element from the drop down
      var node = _node.FlowsheetModel.FindEquipmentName(item.EquipmentName);
      // Equipment is looked up by name; if it is not found, or the component is not found, the
      // measured value stays 0 and so does the weighted value.
      if (node != null)
      {
        if (item.Component == EquipmentNodeDataSupport.TotalMassFlowComponentEntry.Component)
        {
          // For the total mass flow entry the measured value is the node's current feed flow rate,
          // converted to display units.
          weightValue = node.CalculatedFullMassCompositionDatum.CurrentUnits.Display.External(node.CalculatedCurrentFeedFlowRate);
        }
        else
        {
          // Otherwise the component's position in the shared component list picks the matching
          // entry of the node's current mass composition.
          for (int n = 0; n < CompositionDataCollection.Components.Count; n++)
          {
            if (CompositionDataCollection.Components[n].Component == item.Component)
            {
              weightValue = node.CalculatedFullMassCompositionDatum.CurrentUnits.Display.External(node.CalculatedCurrentFullMassComposition[n]);
              break;
            }
          }
        }
      }

      newListItem.SubItems.Add(weightValue.ToString("G4", System.Globalization.CultureInfo.CurrentCulture));
      // The weighted value is the measured value times the weight, for example 1.5 times a weight
      // of 2 gives 3.
      weightValue *= item.Weight;
      // total the constraint value in both the program and the list
      newListItem.SubItems.Add(weightValue.ToString("G4", System.Globalization.CultureInfo.CurrentCulture));
      // The unrounded weighted value is kept as a boxed double so RecalculateValue can sum exact
      // numbers instead of the G4 text.
      newListItem.SubItems[newListItem.SubItems.Count - 1].Tag = weightValue;
      newListItem.Tag = item;
      return newListItem;
    }

    private void componentSelectionCtrl1_ComponentSelected(object sender, System.EventArgs e)
    {
      UpdateButtons();
    }

    private void nodeSelectCtrl_EquipmentChanged(object sender, System.EventArgs e)
    {
      UpdateButtons();
    }

    private void weightTextBox_TextChanged(object sender, System.EventArgs e)
    {
      UpdateButtons();
    }

    private void cbSchedulableMinimum_CheckedChanged(object sender, System.EventArgs e)
    {
      // A disabled box keeps the behaviour, a checked enabled box maps to Schedulable, and an
      // unchecked enabled box to Configurable. Setting Checked in code from UpdateControls or
      // UpdateButtons also runs this handler when the state changes.
      this._node.Constraint.MinValueBehaviour = this.cbSchedulableMinimum.Enabled ?
        this.cbSchedulableMinimum.Checked ? DatumBehaviour.Schedulable : DatumBehaviour.Configurable : this._node.Constraint.MinValueBehaviour;
      // The design is marked as changed even when a disabled box leaves the behaviour as it was.
      this._node.FlowsheetModel.IsDesignChanged = true;
      CheckForProblems();
    }

    private void cbSchedulableMaximum_CheckedChanged(object sender, System.EventArgs e)
    {
      // This works like the minimum handler but for the maximum behaviour: a disabled box keeps
      // the behaviour, and an enabled box maps checked to Schedulable and unchecked to
      // Configurable.
      this._node.Constraint.MaxValueBehaviour = this.cbSchedulableMaximum.Enabled ?
        this.cbSchedulableMaximum.Checked ? DatumBehaviour.Schedulable : DatumBehaviour.Configurable : this._node.Constraint.MaxValueBehaviour ;
      this._node.FlowsheetModel.IsDesignChanged = true;
      CheckForProblems();
    }

    private void penaltyUnitControl_Leave(object sender, System.EventArgs e)
    {
      CheckForProblems();
    }

    /// <summary>
    /// Sums the weighted values of all rows, for example 3 and 4.5 give 7.5, and an empty list
    /// gives 0.
    /// </summary>
    private void RecalculateValue()
    {
      double total = 0.0;
      for (int i = 0; i < termListView.Items.Count; i++)
      {
        // The cast assumes that every row was built by ConvertConstraintItemToListItem, since only
        // those rows carry a double in this Tag.
        total += (double)(termListView.Items[i].SubItems[termListView.Items[i].SubItems.Count - 1].Tag);
      }
      // The total is held in display units, so it is converted to internal units before it is
      // assigned.
      valueUnitControl.Value = valueUnitControl.Units.Internal(total);
    }
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // Only a managed dispose releases the designer container; the base class is disposed in both
      // cases.
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiConstraintProperties));
      this.maximumUnitControl = new BelneLia.Ethylene.Downstream.PropertyEditors.UnitControl();
      this.minimumUnitControl = new BelneLia.Ethylene.Downstream.PropertyEditors.UnitControl();
      this.label2 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.cbSchedulableMinimum = new System.Windows.Forms.CheckBox();
      this.cbSchedulableMaximum = new System.Windows.Forms.CheckBox();
      this.itemGroupBox = new System.Windows.Forms.GroupBox();
      this.componentSelectionCtrl1 = new BelneLia.Ethylene.Downstream.PropertyEditors.ComponentSelectionCtrl();
      this.label5 = new System.Windows.Forms.Label();
      this.weightTextBox = new System.Windows.Forms.TextBox();
      this.nodeSelectCtrl = new BelneLia.Ethylene.Downstream.PropertyEditors.NodeSelectCtrl();
      this.removeButton = new System.Windows.Forms.Button();
      this.updateButton = new System.Windows.Forms.Button();
      this.addButton = new System.Windows.Forms.Button();
      this.label4 = new System.Windows.Forms.Label();
      this.termListView = new System.Windows.Forms.ListView();
      this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
      this.penaltyUnitControl = new BelneLia.Ethylene.Downstream.PropertyEditors.UnitControl();
      this.valueUnitControl = new BelneLia.Ethylene.Downstream.PropertyEditors.UnitControl();
      this.itemGroupBox.SuspendLayout();
      this.SuspendLayout();
      // 
      // descriptionTextBox
      // 
      resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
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
      // itemGroupBox
      // 
      resources.ApplyResources(this.itemGroupBox, "itemGroupBox");
      this.itemGroupBox.Controls.Add(this.componentSelectionCtrl1);
      this.itemGroupBox.Controls.Add(this.label5);
      this.itemGroupBox.Controls.Add(this.weightTextBox);
      this.itemGroupBox.Controls.Add(this.nodeSelectCtrl);
      this.itemGroupBox.Controls.Add(this.removeButton);
      this.itemGroupBox.Controls.Add(this.updateButton);
      this.itemGroupBox.Controls.Add(this.addButton);
      this.itemGroupBox.Controls.Add(this.label4);
      this.itemGroupBox.Name = "itemGroupBox";
      this.itemGroupBox.TabStop = false;
      // 
      // componentSelectionCtrl1
      // 
      this.componentSelectionCtrl1.ComponentName = "";
      this.componentSelectionCtrl1.IncludeTotal = true;
      resources.ApplyResources(this.componentSelectionCtrl1, "componentSelectionCtrl1");
      this.componentSelectionCtrl1.Name = "componentSelectionCtrl1";
      this.componentSelectionCtrl1.Prompt = "Component";
      this.componentSelectionCtrl1.Separation = 88;
      this.componentSelectionCtrl1.ComponentSelected += new System.EventHandler(this.componentSelectionCtrl1_ComponentSelected);
      // 
      // label5
      // 
      resources.ApplyResources(this.label5, "label5");
      this.label5.Name = "label5";
      // 
      // weightTextBox
      // 
      resources.ApplyResources(this.weightTextBox, "weightTextBox");
      this.weightTextBox.Name = "weightTextBox";
      this.weightTextBox.TextChanged += new System.EventHandler(this.weightTextBox_TextChanged);
      // 
      // nodeSelectCtrl
      // 
      this.nodeSelectCtrl.Equipment = null;
      this.nodeSelectCtrl.FlowsheetModel = null;
      resources.ApplyResources(this.nodeSelectCtrl, "nodeSelectCtrl");
      this.nodeSelectCtrl.Name = "nodeSelectCtrl";
      this.nodeSelectCtrl.EquipmentChanged += new System.EventHandler(this.nodeSelectCtrl_EquipmentChanged);
      // 
      // removeButton
      // 
      resources.ApplyResources(this.removeButton, "removeButton");
      this.removeButton.Name = "removeButton";
      this.removeButton.UseVisualStyleBackColor = true;
      this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
      // 
      // updateButton
      // 
      resources.ApplyResources(this.updateButton, "updateButton");
      this.updateButton.Name = "updateButton";
      this.updateButton.UseVisualStyleBackColor = true;
      this.updateButton.Click += new System.EventHandler(this.updateButton_Click);
      // 
      // addButton
      // 
      resources.ApplyResources(this.addButton, "addButton");
      this.addButton.Name = "addButton";
      this.addButton.UseVisualStyleBackColor = true;
      this.addButton.Click += new System.EventHandler(this.addButton_Click);
      // 
      // label4
      // 
      resources.ApplyResources(this.label4, "label4");
      this.label4.Name = "label4";
      // 
      // termListView
      // 
      resources.ApplyResources(this.termListView, "termListView");
      this.termListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5});
      this.termListView.FullRowSelect = true;
      this.termListView.GridLines = true;
      this.termListView.Name = "termListView";
      this.termListView.UseCompatibleStateImageBehavior = false;
      this.termListView.View = System.Windows.Forms.View.Details;
      this.termListView.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
      // 
      // columnHeader1
      // 
      resources.ApplyResources(this.columnHeader1, "columnHeader1");
      // 
      // columnHeader2
      // 
      resources.ApplyResources(this.columnHeader2, "columnHeader2");
      // 
      // columnHeader3
      // 
      resources.ApplyResources(this.columnHeader3, "columnHeader3");
      // 
      // columnHeader4
      // 
      resources.ApplyResources(this.columnHeader4, "columnHeader4");
      // 
      // columnHeader5
      // 
      resources.ApplyResources(this.columnHeader5, "columnHeader5");
      // 
      // penaltyUnitControl
      // 
      resources.ApplyResources(this.penaltyUnitControl, "penaltyUnitControl");
      this.penaltyUnitControl.Name = "penaltyUnitControl";
      this.penaltyUnitControl.Prompt = "Penalty";
      this.penaltyUnitControl.Value = double.NaN;
      this.penaltyUnitControl.Leave += new System.EventHandler(this.penaltyUnitControl_Leave);
      // 
      // valueUnitControl
      // 
      resources.ApplyResources(this.valueUnitControl, "valueUnitControl");
      this.valueUnitControl.Name = "valueUnitControl";
      this.valueUnitControl.Prompt = "Value:";
      this.valueUnitControl.ReadOnly = true;
      this.valueUnitControl.Value = double.NaN;
      // 
      // MultiConstraintProperties
      // 
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.valueUnitControl);
      this.Controls.Add(this.penaltyUnitControl);
      this.Controls.Add(this.termListView);
      this.Controls.Add(this.itemGroupBox);
      this.Controls.Add(this.cbSchedulableMaximum);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.cbSchedulableMinimum);
      this.Controls.Add(this.label3);
      this.Controls.Add(this.maximumUnitControl);
      this.Controls.Add(this.minimumUnitControl);
      this.Name = "MultiConstraintProperties";
      this.Controls.SetChildIndex(this.descriptionTextBox, 0);
      this.Controls.SetChildIndex(this.minimumUnitControl, 0);
      this.Controls.SetChildIndex(this.maximumUnitControl, 0);
      this.Controls.SetChildIndex(this.label3, 0);
      this.Controls.SetChildIndex(this.cbSchedulableMinimum, 0);
      this.Controls.SetChildIndex(this.label2, 0);
      this.Controls.SetChildIndex(this.PropertyName, 0);
      this.Controls.SetChildIndex(this.cbSchedulableMaximum, 0);
      this.Controls.SetChildIndex(this.itemGroupBox, 0);
      this.Controls.SetChildIndex(this.termListView, 0);
      this.Controls.SetChildIndex(this.penaltyUnitControl, 0);
      this.Controls.SetChildIndex(this.valueUnitControl, 0);
      this.itemGroupBox.ResumeLayout(false);
      this.itemGroupBox.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
  }
}
