/*
 * Property editor for a manifold node. SetEquipment stores the node and passes it to the base
 * editor. UpdateDatumGrid then binds the datum editor to the node's model and datums, and
 * subscribes a handler that asks for a flowsheet update when a change calls for one.
 * UpdateControls sets what the buttons and warning label show from the edit mode and the furnace
 * wrapper's validity. The two buttons open furnace bank dialogs on the parent bank. Clear drops
 * the subscription so the node can be bound again.
 */
namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
  #region namespaces

  using System;
  using System.IO;
  using System.Windows.Forms;
  using BelneLia.Common.Library;
  using BelneLia.Ethylene.Config;

  #endregion

  public partial class FBFeedManifoldProperties : BaseProperties
  {
    #region private fields

    private ManifoldNode _node;
    private DatumCollection _editDatums;
    /// <summary>
    /// A single handler instance is created lazily and reused, so the += in UpdateDatumGrid and the
    /// -= in Clear refer to the same delegate.
    /// </summary>
    private DatumChangedHandler _datumChangedHandler;

    #endregion

    #region constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="FBFeedManifoldProperties"/> class.
    /// </summary>
    public FBFeedManifoldProperties()
    {
      // Set after InitializeComponent, which assigns DesignTime alone; if set earlier, it would be
      // overwritten.
      InitializeComponent();

      // this should be the filter that initially displays
      // set it here for Visual Studio designer
      this.decFurnaceBank.Filter = EditorFilter.DesignTime | EditorFilter.Intermediate;
    }
    #endregion

    #region public virtual methods

    /// <summary>
    /// Sets the equipment
    /// </summary>
    /// <param name="node">The node.</param>
    public virtual void SetEquipment(ManifoldNode node)
    {
      _node = node;

      base.SetEquipment(_node);

      UpdateDatumGrid();
    }

    #endregion

    #region private methods

    /// <summary>
    /// Updates the datum grid.
    /// </summary>
    private void UpdateDatumGrid()
    {
      // With no flowsheet model the grid stays unbound and nothing is subscribed, but the controls
      // are still updated.
      if (null != _node.FlowsheetModel)
      {
        this.decFurnaceBank.FlowsheetModel = _node.FlowsheetModel;
        this.decFurnaceBank.PrimaryKey = _node.FlowsheetModel.DesignKey;

        _editDatums = _node.Datums;
        this.decFurnaceBank.RootCollection = _editDatums;

        if (_editDatums != null)
        {
          if (_datumChangedHandler == null)
          {
            _datumChangedHandler = new DatumChangedHandler(Datums_ValueChangedCallback);
          }
          // Each call adds the handler again, so Clear must run before a repeated bind or the
          // callback fires twice per change.
          _editDatums.DatumChangedCallback += _datumChangedHandler;
        }
      }

      UpdateControls();
    }

    /// <summary>
    /// Updates the controls.
    /// </summary>
    private void UpdateControls()
    {
      if (this.EditMode == EditorMode.RestrictedDesign)
      {
        this.lNoFurnaceBank.Visible = false;
        this.bEditLineUps.Visible = false;
        this.bReconfigure.Visible = false;
      }
      else
      {
        // When the furnace wrapper is invalid, the red warning shows and the line-ups button stays
        // visible but disabled.
        this.lNoFurnaceBank.Visible = !_node.FurnaceWrapper.IsValid;
        this.bEditLineUps.Visible = true;
        this.bReconfigure.Visible = true;

        this.bEditLineUps.Enabled = _node.FurnaceWrapper.IsValid;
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

    #endregion

    #region protected methods

    /// <summary>
    /// base class EditMode Changed function.
    /// </summary>
    protected override void EditModeChanged()
    {
      base.EditModeChanged();

      // If the edit mode changes before SetEquipment has stored a node, the update is skipped
      // because UpdateControls reads _node.
      if (null != _node)
      {
        UpdateControls();
      }
    }

    /// <summary>
    /// base class Clear function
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
      bool runRequired = false;

      FurnaceBankNode fbn = _node.Parent;

      // A null result refreshes only the manifold node's cached objects; runRequired is read only
      // when the dialog returns non-null.
      if (
        BelneLia.Ethylene.Config.FurnaceBankDlg.ConfigureFurnaceBank(
          this.ParentForm, fbn.Name, null,
          new FurnaceBankDlg.SignificantChangeCanClose(OnSignificantChangeClose), out runRequired) != null)
      {
        if (runRequired)
        {
          // The bank state is captured before SelectFurnaceBank and written back after it; then
          // the model is marked dirty and changed, and cancelling is turned off.
          using (MemoryStream ms = fbn.FlowsheetModel.GetFurnaceBankState())
          {
            fbn.FlowsheetModel.SelectFurnaceBank(fbn.Name);
            fbn.FlowsheetModel.SetFurnaceBankState(ms);
            fbn.FlowsheetModel.IsDirty = fbn.FlowsheetModel.IsDesignChanged = true;
            fbn.FlowsheetModel.CanCancel = false;
          }

          // Clear runs first so the handler leaves the current collection before SetEquipment
          // subscribes to the bank's manifold node datums.
          Clear();

          SetEquipment(fbn.ManifoldNode);

          DoFlowsheetNeedsUpdating();
        }
        else
        {
          fbn.RefreshCachedObjects();
          fbn.FlowsheetModel.IsDirty = fbn.FlowsheetModel.IsDesignChanged = true;
        }
      }
      else
      {
        _node.RefreshCachedObjects();
      }

      UpdateControls();
    }

    /// <summary>
    /// Given to the configure dialog as its SignificantChangeCanClose callback; returns true only
    /// when the user answers Yes.
    /// </summary>
    public bool OnSignificantChangeClose()
    {
      if (Support.MessageBoxShow(
        this, Properties.Resources.FurnaceBankChanged,
        Properties.Resources.UpdateFurnaceBank,
        MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
      {
        return true;
      }

      return false;
    }

    private void bEditLineUps_Click(object sender, EventArgs e)
    {
      FurnaceBankNode fbn = _node.Parent;

      // A non-null result refreshes the bank and marks its model dirty and changed; the controls
      // are refreshed either way.
      if (
        FurnaceBankDlg.ConfigureLineUps(this.ParentForm, fbn.Name, null) != null)
      {
        fbn.RefreshCachedObjects();
        fbn.FlowsheetModel.IsDirty = fbn.FlowsheetModel.IsDesignChanged = true;
      }

      UpdateControls();
    }
    #endregion
  }
}
