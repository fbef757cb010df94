/*
 * Property editor for a furnace node. SetEquipment stores the node and fills the output stream
 * list from the parent's downstream streams. It then selects the node's current outlet and binds
 * the datum editor to the node's datums, with a handler that asks for a flowsheet update. Choosing
 * another stream writes it back to the node. Reconfigure opens the furnace dialog, and the check
 * menu compares the node's feed or product composition against blends, simulation inputs or
 * simulation outputs.
 */
namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
  #region namespaces

  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Windows.Forms;

  #endregion

  public partial class FurnaceProperties : BaseProperties
  {
    #region private fields

    private FurnaceNode _node;
    private DatumCollection _editDatums;
    private DatumChangedHandler _datumChangedHandler;

    #endregion

    #region constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="FurnaceProperties"/> class.
    /// </summary>
    public FurnaceProperties()
    {
      InitializeComponent();

      // this should be the filter that initially displays
      // set it here for Visual Studio designer
      this.decFurnace.Filter = EditorFilter.DesignTime | EditorFilter.Intermediate;
    }
    #endregion

    #region public virtual methods

    /// <summary>
    /// Sets the equipment.
    /// </summary>
    /// <param name="node">The node.</param>
    /// <exception cref="ArgumentNullException"><c>node</c> is <see langword="null"/>.</exception>
    public virtual void SetEquipment(FurnaceNode node)
    {
      // A null node throws at once, before any field or control is touched.
      if (node == null)
      {
        throw new System.ArgumentNullException("node");
      }

      // _node is set before the combo box is filled, because selecting an index below raises
      // SelectedIndexChanged, and its handler reads _node.
      _node = node;

      base.SetEquipment(_node);

      // Items are numbered from 1, so stream index 0 shows as "1: " plus its name, and item i
      // still matches stream index i.
      for (int i = 0; i < node.Parent.NumberStreams; i++)
      {
        this.outputStreamComboBox.Items.Add(
          string.Format(CultureInfo.CurrentCulture, "{0}: {1}", i + 1, node.Parent.Downstream[i].Name));
      }

      // An OutletStream outside zero to item count minus one, such as -1, or 3 with three streams,
      // leaves nothing selected.
      if (node.OutletStream >= 0 && node.OutletStream < this.outputStreamComboBox.Items.Count)
      {
        this.outputStreamComboBox.SelectedIndex = node.OutletStream;
      }

      // With zero or one stream there is no choice, so the whole output stream panel is hidden.
      if (node.Parent.NumberStreams < 2)
      {
        this.pOutputStream.Visible = false;
      }

      UpdateDatumGrid();
    }

    #endregion

    #region private methods

    /// <summary>
    /// Updates the datum grid.
    /// </summary>
    private void UpdateDatumGrid()
    {
      if (null != _node.FlowsheetModel)
      {
        this.decFurnace.FlowsheetModel = _node.FlowsheetModel;
        this.decFurnace.PrimaryKey = _node.FlowsheetModel.DesignKey;

        _editDatums = _node.Datums;
        this.decFurnace.RootCollection = _editDatums;

        if (_editDatums != null)
        {
          if (_datumChangedHandler == null)
          {
            _datumChangedHandler = new DatumChangedHandler(Datums_ValueChangedCallback);
          }
          // Each call adds the handler again; Clear removes it.
          _editDatums.DatumChangedCallback += _datumChangedHandler;
        }
      }

      UpdateControls();
    }

    #endregion

    #region protected methods

    /// <summary>
    /// base class EditMode Changed function.
    /// </summary>
    protected override void EditModeChanged()
    {
      base.EditModeChanged();

      if (null != _node)
      {
        UpdateControls();
      }
    }

    /// <summary>
    /// Updates the controls.
    /// </summary>
    private void UpdateControls()
    {
      // Restricted design hides the reconfigure button; every other mode shows it.
      if (this.EditMode == EditorMode.RestrictedDesign)
      {
        this.bReconfigure.Visible = false;
      }
      else
      {
        this.bReconfigure.Visible = true;
      }
    }

    /// <summary>
    /// Datums_s the value changed callback.
    /// </summary>
    /// <param name="datum">The datum.</param>
    /// <param name="e">The <see cref="DatumChangedEventArgs" /> instance containing the event data.</param>
    private void Datums_ValueChangedCallback(Datum datum, DatumChangedEventArgs e)
    {
      if (DatumChangeRequiresUpdate(e))
      {
        DoFlowsheetNeedsUpdating();
      }
    }

    /// <summary>
    /// base class Clear function.
    /// </summary>
    protected override void Clear()
    {
      if (_editDatums != null)
      {
        if (_datumChangedHandler != null)
        {
          _editDatums.DatumChangedCallback -= _datumChangedHandler;
        }

        _editDatums = null;
      }
    }
    #endregion

    #region event handlers
    private void bReconfigure_Click(object sender, EventArgs e)
    {
      // On OK the parent's cached objects are refreshed and only IsDesignChanged is set on the
      // model.
      if (Config.FurnaceDlg.EditFurnace(
        this.ParentForm,
        _node.UnderlyingFurnace,
        _node.UnderlyingFurnace.Type,
        _node.UnderlyingFurnace.FurnaceBank) == DialogResult.OK)
      {
        UpdateControls();
        _node.Parent.RefreshCachedObjects();
        _node.FlowsheetModel.IsDesignChanged = true;
      }
    }
    #endregion

    private void outputStreamComboBox_SelectedIndexChanged(object sender, EventArgs e)
    {
      // SelectedIndex is -1 when nothing is selected. The node is written only for a real index
      // that differs from its outlet, but a flowsheet update is requested every time.
      if (this.outputStreamComboBox.SelectedIndex >= 0 &&
        this.outputStreamComboBox.SelectedIndex != _node.OutletStream)
      {
        _node.OutletStream = this.outputStreamComboBox.SelectedIndex;
      }

      DoFlowsheetNeedsUpdating();
    }

    private void tsmiCheckFeedstockBlends_Click(object sender, EventArgs e)
    {
      List<double> massComps = new List<double>(_node.CalculatedCurrentFullMassComposition);

      CompareCompositionForm.Display(this,
        _node.Name + " " + _node.CalculatedFullMassCompositionDatum.Name,
        massComps, CompareCompositionForm.CompareTo.Blends,
        _node.Regression);
    }

    private void checkFeedButton_Click(object sender, EventArgs e)
    {
      // The point is relative to the button, so the menu opens at its bottom-left corner.
      contextMenuCompositions.Show(checkFeedButton, new System.Drawing.Point(0, checkFeedButton.Height));
    }

    private void tsmiCheckFeedstockAll_Click(object sender, EventArgs e)
    {
      List<double> massComps = new List<double>(_node.CalculatedCurrentFullMassComposition);

      CompareCompositionForm.Display(this,
        _node.Name + " " + _node.CalculatedFullMassCompositionDatum.Name,
        massComps, CompareCompositionForm.CompareTo.ActualSimulationInputs,
        _node.Regression);
    }

    private void tsmiCheckProduct_Click(object sender, EventArgs e)
    {
      // The output flows are copied, so the water adjustment below leaves the node's own values
      // unchanged.
      List<double> massComps = new List<double>(_node.OutputMassFlow);

      // Component and flow indexes are taken to line up. The H2O entry is reduced by ActualSH's
      // current value times the calculated feed flow rate: 0.5 and 100 subtract 50.
      for (int icmp = 0; icmp < CompositionDataCollection.Components.Count; icmp++)
      {
        if (CompositionDataCollection.Components[icmp].Component == "H2O")
        {
          massComps[icmp] -= (_node.ActualSH.CurrentValue * _node.CalculatedFeedFlowRateDatum.CurrentValue);
        }
      }

      CompareCompositionForm.Display(this,
        _node.Name + " " + _node.OutputMassComposition.Name,
        massComps, CompareCompositionForm.CompareTo.ActualSimulationOutputs,
        _node.Regression);
    }
  }
}
