/*
 * A WinForms property panel that edits one FurnaceBankNode. SetEquipment copies the node's mass
 * flow, feed cost, outlet pressure, stream count and normalised composition into the child
 * controls. Leave handlers write the mass flow and grid composition back to the node and raise
 * DoFlowsheetNeedsUpdating. Buttons change the output stream count within 1 to 5, or open the
 * reconfiguration dialog and then reload the panel. SetEquipment must run before any handler
 * fires, because only EditModeChanged checks _node for null.
 */
namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    using BelneLia.Common.Library;
    using BelneLia.Ethylene.Common;

    using BelneLia.Ethylene.Config;

    #endregion

    // ReSharper disable InconsistentNaming
    /// <summary>
    /// FurnaceBankProperties that is used to set the FurnaceBank properties.
    /// </summary>
    public class FurnaceBankProperties : BaseProperties
    {
        #region Fields
        /// <summary>
        /// The edited node, set by SetEquipment before the base call and the refresh helpers, all
        /// of which read it.
        /// </summary>
        private FurnaceBankNode _node;
        /// <summary>
        /// Owns errorProvider1, which is created with this container, and is disposed in Dispose.
        /// </summary>
        private IContainer components = null;

        private UnitControl massFlowUnitControl;
        private DownstreamBaseGridCtrl dbgcGrid;
        private UnitControl feedCostUnitControl;
        private Button bReconfigure;
        private UnitControl ucOutletPressure;
        private ErrorProvider errorProvider1;
        private Label label3;
        private Button bAddOutput;
        private TextBox numberStreamsTextBox;
        private Button bRemoveOutput;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FurnaceBankProperties"/> class.
        /// </summary>
        public FurnaceBankProperties()
        {
            this.InitializeComponent();
            // Set after InitializeComponent, because the control does not exist until then.
            this.massFlowUnitControl.Units = Units.MassFlowrate.Display;
        }

        #region Public Methods
        /// <summary>
        /// Loads the supplied equipment to the control.
        /// </summary>
        /// <param name="node">The FurnaceBank to load.</param>
        public virtual void SetEquipment(FurnaceBankNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Must be assigned before base.SetEquipment and the Update helpers, because they and
            // later event handlers read _node.
            this._node = node;
            base.SetEquipment(node);
            // Mass flow is copied by value, unlike the two Datum-bound controls below, so
            // massFlowUnitControl_Leave has to write it back to the node by hand.
            this.massFlowUnitControl.Value = node.EstimatedTotalMassFlowDatum.CurrentValue;
            this.feedCostUnitControl.Datum = node.FeedCost;
            this.ucOutletPressure.Datum = node.OutletPressure;
            this.numberStreamsTextBox.Text = node.NumberStreams.ToString(System.Globalization.CultureInfo.CurrentCulture);
            // Only the icon position is set here; UpdateControls decides whether an error is
            // shown.
            this.errorProvider1.SetIconAlignment(this.bReconfigure, ErrorIconAlignment.MiddleLeft);

            // These refresh the stream count, the grid and the enabled and read-only states, in
            // that order, from the node just stored.
            this.UpdateStreamCount();
            this.UpdateCompositionInfo();
            this.UpdateControls();

            // Once the bank is valid, the name can no longer be edited from this panel.
            if (_node.IsValidSubFlowsheet)
            {
                this.PropertyName.ReadOnly = true;
            }
        }

        private void UpdateStreamCount()
        {
            this.numberStreamsTextBox.Text = this._node.NumberStreams.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// This handler is also wired to feedCostUnitControl.Leave, yet it only reads
        /// massFlowUnitControl. A NaN value, the designer default, leaves the node's estimate
        /// unchanged, but the composition is still pushed and an update is still raised.
        /// </summary>
        private void massFlowUnitControl_Leave(object sender, EventArgs e)
        {
            //Update the subFlowsheet with the values from the init flowsheet.
            var sfsValue = this.massFlowUnitControl.Value;
            if (!Double.IsNaN(sfsValue))
            {
                _node.EstimatedTotalMassFlowDatum.CurrentValue = sfsValue;
            }
            this.UpdateMassFlows();
            DoFlowsheetNeedsUpdating();
        }

        private void UpdateCompositionInfo()
        {
            // Skipped at design time, because there is no node to read.
            if (this.DesignMode)
            {
                return;
            }
            //Calculate the composition for the control and normalise it.  
            this.InitialiseGrid(GridType.Composition, CompositionType.Percent);
            // Read from the grid after InitialiseGrid, so the collection has the grid's component
            // count and order.
            var ctrl_comp = this.Composition;

            //Calculate the composition from the flowsheet and normalise it.
            var fsCurrent = _node.EstimatedCurrentFullComposition;
            var total = 0.0;
            // Only the first ctrl_comp.Count entries of fsCurrent are summed. For example, values
            // 2, 3 and 5 give a total of 10 and fractions 0.2, 0.3 and 0.5, which sum to 1.
            for (int n = 0; n < ctrl_comp.Count; n++)
            {
                total += fsCurrent[n];
            }
            // With a zero or negative total, no division takes place and the grid keeps whatever
            // InitialiseGrid left in the collection.
            if (total > 0)
            {
                for (int n = 0; n < ctrl_comp.Count; n++)
                {
                    ctrl_comp[n] = fsCurrent[n] / total;
                }
            }
            this.Composition = ctrl_comp;
        }

        /// <summary>
        /// Initialises the feed compositions info grid.
        /// </summary>
        /// <param name="gridType">Type of the grid to initialise.</param>
        /// <param name="compositionType">Type of the composition.</param>
        public void InitialiseGrid(GridType gridType, CompositionType compositionType)
        {
            this.dbgcGrid.InitialiseGrid(gridType, compositionType);
        }

        /// <summary>
        /// Gets the FurnaceBank composition from the grid.
        /// </summary>
        public CompositionDataCollection Composition
        {
            // Each get builds the collection from the grid's current cells. Edits to it reach the
            // grid only through the setter.
            get
            {
                return this.dbgcGrid.GetComposition();
            }
            set
            {
                this.dbgcGrid.SetComposition(value);
            }
        }
        #endregion

        /// <summary>
        /// Leaving the grid copies its composition into the node and flags the flowsheet for
        /// recalculation.
        /// </summary>
        private void dbgcGrid_Leave(object sender, EventArgs e)
        {
            UpdateMassFlows();
            DoFlowsheetNeedsUpdating();
        }

        private void UpdateMassFlows()
        {
            //Update the subFlowsheet with the values from the init flowsheet.
            CompositionDataCollection comp = this.Composition;
            var fraction = _node.EstimatedCurrentFullComposition;
            try
            {
                // BeginUpdate and EndUpdate bracket the element writes; the finally block ensures
                // EndUpdate still runs if an index throws. The values are copied as they are,
                // without normalising.
                fraction.BeginUpdate();
                for (int i = 0; i < comp.Count; i++)
                {
                    fraction[i] = comp[i];
                }
            }
            finally
            {
                fraction.EndUpdate();
            }
        }

        /// <summary>
        /// Leaving the whole panel also flags the flowsheet, whichever child control was edited.
        /// </summary>
        private void FurnaceBankProperties_Leave(object sender, EventArgs e)
        {
            DoFlowsheetNeedsUpdating();
        }

        /// <summary>
        /// Software Edit Mode has changed. 
        /// </summary>
        /// <remarks>Call the base classes EditModeChanged and then update the control EditModel.</remarks>
        protected override void EditModeChanged()
        {
            base.EditModeChanged();

            // The edit mode can change before SetEquipment has stored a node, and UpdateControls
            // dereferences _node.
            if (_node != null)
            {
                this.UpdateControls();
            }
        }

        #region Private Helpers
        private void UpdateControls()
        {
            DownstreamBaseGridCtrl gridControl = dbgcGrid;
            bool valid;
            // A chained assignment: when the sub-flowsheet is valid, the feed cost, the mass flow
            // and the grid all become read-only. The outlet pressure control is not included.
            feedCostUnitControl.ReadOnly = massFlowUnitControl.ReadOnly =
                valid = _node.IsValidSubFlowsheet;
            gridControl.ReadOnly = valid;

            // Keeps the stream count between 1 and 5. For example, at 5 streams Add is disabled,
            // and at 1 stream Remove is disabled.
            bAddOutput.Enabled = _node.NumberStreams < 5;
            bRemoveOutput.Enabled = _node.NumberStreams > 1;

            // Reconfiguration is hidden only in RestrictedDesign mode and shown in every other
            // mode.
            if (this.EditMode == EditorMode.RestrictedDesign)
            {
                bReconfigure.Visible = false;
            }
            else
            {
                bReconfigure.Visible = true;
            }

            // The error icon is cleared once the bank is valid. It is set only in FullDesign mode, so
            // other modes keep whatever icon was there before.
            if (_node.IsValidSubFlowsheet)
            {
                errorProvider1.SetError(bReconfigure, string.Empty);
            }
            else if (EditMode == EditorMode.FullDesign)
            {
                errorProvider1.SetError(bReconfigure, Downstream.Properties.Resources.NoFurnaceBankHasBeenConfigured);
            }
        }

        private void bReconfigure_Click(object sender, EventArgs e)
        {
            //reconfigure the Furnace Bank
            bool significantChange;
            // OnSignificantChangeClose is passed in so the dialog can ask before discarding
            // changes. A null result is treated as a cancel.
            var result = FurnaceBankDlg.ConfigureFurnaceBank(
                                ParentForm,
                                _node.Name,
                                null,
                                OnSignificantChangeClose,
                                out significantChange);
            if (result != null)
            {
                // A significant change or dirty lineups rebuild the bank through the flowsheet
                // model and reload this panel.
                if (significantChange || result.LineupsAreDirty)
                {
                    // The bank state is captured before SelectFurnaceBank and restored after it.
                    // The using block disposes the state once it has been restored.
                    using (var currentStreamer = _node.FlowsheetModel.GetFurnaceBankState())
                    {
                        //Remove the existing Furnace Bank and default Feeds.
                        _node.FlowsheetModel.SelectFurnaceBank(_node.Name);

                        //Restore the state that was cached... Do not create a new FurnaceBank unless
                        //confiured!
                        _node.FlowsheetModel.SetFurnaceBankState(currentStreamer);

                        _node.FlowsheetModel.IsDirty = _node.FlowsheetModel.IsDesignChanged = true;
                        // After a rebuild, the flowsheet can no longer be cancelled.
                        _node.FlowsheetModel.CanCancel = false;
                    }

                    // Reloads every control from the rebuilt node and then flags the flowsheet.
                    SetEquipment(this._node);
                    DoFlowsheetNeedsUpdating();
                }
                else
                {
                    // For a minor change, only the cached objects are refreshed and the design is
                    // marked changed, without reloading the panel.
                    _node.RefreshCachedObjects();
                    _node.FlowsheetModel.IsDirty = _node.FlowsheetModel.IsDesignChanged = true;
                }
            }
            else
            {
                // Even on cancel, the caches are refreshed, because the dialog may have touched
                // shared objects.
                _node.RefreshCachedObjects();
            }

            // Runs on every path so that the read-only states, the button states and the error
            // icon match the node's new validity.
            UpdateControls();
        }

        /// <summary>
        /// Check that the user wants to continue with discarding the changes made in the Furnace Bank.
        /// </summary>
        /// <returns>True if the user wants to close.</returns>
        public bool OnSignificantChangeClose()
        {
            // Returns true only when the user answers Yes.
            return Support.MessageBoxShow(
                this,
                Downstream.Properties.Resources.FurnaceBankChanged,
                Downstream.Properties.Resources.UpdateFurnaceBank,
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        #endregion

        private void bAddOutput_Click(object sender, EventArgs e)
        {
            // No upper bound is checked here; the limit relies on bAddOutput being disabled at 5
            // streams.
            _node.SetNumberStreams(_node.NumberStreams + 1);
            UpdateStreamCount();
            UpdateControls();
            DoFlowsheetNeedsUpdating();
        }

        private void bRemoveOutput_Click(object sender, EventArgs e)
        {

            bool connectionToSubFlowsheet = false;
            // This repeats the button's enabled rule, so that at least one stream always remains.
            if (_node.NumberStreams <= 1)
            {
                //Cannot delete any more, because at least one stream must exist.
                return;
            }
            else
            {
                if (!(_node.Downstream[_node.NumberStreams - 1] is ToDoNode) &&
                    DialogResult.OK != Support.MessageBoxShow(
                    this,
                    "Removing this stream will delete the connected downstream portion of the flowsheet.\r\n\r\nPlease confirm this.",
                    "Confirm remove stream",
                    MessageBoxButtons.OKCancel,
                    MessageBoxIcon.Question))
                {
                    //The user does not want to delte the stream...
                    return;
                }
            }

            //Update the furnaces connected to this object, to the first stream.
            _node.SetNumberStreams(_node.NumberStreams - 1);
            // Furnaces whose outlet index is now out of range move to stream 0. For example, going
            // from 3 streams to 2, a furnace on stream 2 moves to 0, while one on stream 1 stays.
            foreach (FurnaceNode btc in _node.FurnaceNodes)
            {
                if (btc.OutletStream >= _node.NumberStreams)
                {
                    btc.OutletStream = 0;
                    connectionToSubFlowsheet = true;
                }
            }
            // One message is shown, however many furnaces were moved.
            if (connectionToSubFlowsheet)
            {
                Support.MessageBoxShow(this,
                    "Furnaces connected to this output stream have been reassigned to the first stream.",
                    "Connections updated");
            }

            UpdateStreamCount();
            UpdateControls();
            DoFlowsheetNeedsUpdating();
        }

        #region Component Designer generated code

        /// <summary>
        /// Disposes the designer container, and with it errorProvider1, before the base class
        /// disposes the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
            this.components = new Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FurnaceBankProperties));
            this.massFlowUnitControl = new UnitControl();
            this.dbgcGrid = new DownstreamBaseGridCtrl();
            this.feedCostUnitControl = new UnitControl();
            this.bReconfigure = new Button();
            this.ucOutletPressure = new UnitControl();
            this.errorProvider1 = new ErrorProvider(this.components);
            this.label3 = new Label();
            this.numberStreamsTextBox = new TextBox();
            this.bAddOutput = new Button();
            this.bRemoveOutput = new Button();
            ((ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            // 
            // massFlowUnitControl
            // 
            resources.ApplyResources(this.massFlowUnitControl, "massFlowUnitControl");
            this.massFlowUnitControl.Name = "massFlowUnitControl";
            this.massFlowUnitControl.Prompt = "Typical mass flow";
            this.massFlowUnitControl.Value = Double.NaN;
            this.massFlowUnitControl.Leave += new EventHandler(this.massFlowUnitControl_Leave);
            // 
            // dbgcGrid
            // 
            resources.ApplyResources(this.dbgcGrid, "dbgcGrid");
            this.dbgcGrid.CompositionDisplayType = CompositionType.Percent;
            this.dbgcGrid.Name = "dbgcGrid";
            this.dbgcGrid.OnCloseCalled = null;
            this.dbgcGrid.ReadOnly = false;
            this.dbgcGrid.Leave += new System.EventHandler(this.dbgcGrid_Leave);
            // 
            // feedCostUnitControl
            // 
            resources.ApplyResources(this.feedCostUnitControl, "feedCostUnitControl");
            this.feedCostUnitControl.Name = "feedCostUnitControl";
            this.feedCostUnitControl.Prompt = "Feed cost";
            this.feedCostUnitControl.Value = Double.NaN;
            this.feedCostUnitControl.Leave += new EventHandler(this.massFlowUnitControl_Leave);
            // 
            // bReconfigure
            // 
            resources.ApplyResources(this.bReconfigure, "bReconfigure");
            this.bReconfigure.Name = "bReconfigure";
            this.bReconfigure.UseVisualStyleBackColor = true;
            this.bReconfigure.Click += new System.EventHandler(this.bReconfigure_Click);
            // 
            // ucOutletPressure
            // 
            resources.ApplyResources(this.ucOutletPressure, "ucOutletPressure");
            this.ucOutletPressure.Name = "ucOutletPressure";
            this.ucOutletPressure.Prompt = "Outlet pressure";
            this.ucOutletPressure.Value = Double.NaN;
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // numberStreamsTextBox
            // 
            resources.ApplyResources(this.numberStreamsTextBox, "numberStreamsTextBox");
            this.numberStreamsTextBox.Name = "numberStreamsTextBox";
            this.numberStreamsTextBox.ReadOnly = true;
            // 
            // bAddOutput
            // 
            resources.ApplyResources(this.bAddOutput, "bAddOutput");
            this.bAddOutput.Name = "bAddOutput";
            this.bAddOutput.UseVisualStyleBackColor = true;
            this.bAddOutput.Click += new System.EventHandler(this.bAddOutput_Click);
            // 
            // bRemoveOutput
            // 
            resources.ApplyResources(this.bRemoveOutput, "bRemoveOutput");
            this.bRemoveOutput.Name = "bRemoveOutput";
            this.bRemoveOutput.UseVisualStyleBackColor = true;
            this.bRemoveOutput.Click += new System.EventHandler(this.bRemoveOutput_Click);
            // 
            // FurnaceBankProperties
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.bRemoveOutput);
            this.Controls.Add(this.bAddOutput);
            this.Controls.Add(this.numberStreamsTextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.ucOutletPressure);
            this.Controls.Add(this.bReconfigure);
            this.Controls.Add(this.feedCostUnitControl);
            this.Controls.Add(this.dbgcGrid);
            this.Controls.Add(this.massFlowUnitControl);
            this.Name = "FurnaceBankProperties";
            this.Leave += new System.EventHandler(this.FurnaceBankProperties_Leave);
            this.Controls.SetChildIndex(this.descriptionTextBox, 0);
            this.Controls.SetChildIndex(this.massFlowUnitControl, 0);
            this.Controls.SetChildIndex(this.dbgcGrid, 0);
            this.Controls.SetChildIndex(this.PropertyName, 0);
            this.Controls.SetChildIndex(this.feedCostUnitControl, 0);
            this.Controls.SetChildIndex(this.bReconfigure, 0);
            this.Controls.SetChildIndex(this.ucOutletPressure, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.numberStreamsTextBox, 0);
            this.Controls.SetChildIndex(this.bAddOutput, 0);
            this.Controls.SetChildIndex(this.bRemoveOutput, 0);
            ((ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
