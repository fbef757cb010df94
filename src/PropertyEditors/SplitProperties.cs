/*
 * Edits a split node in a form. SetEquipment stores the node, binds the read-only feed-flow and
 * separation-factor controls, and fills a stream-split grid with one set of columns per outgoing
 * stream. The add and delete buttons change the node's stream count first and then mirror that
 * change in the grid. Every edit path, including leaving the grid or the form and changing the
 * separation factor, ends in DoFlowsheetNeedsUpdating. Button and control availability is
 * recomputed from the node's type, stream count and edit mode after each change.
 */
using System;
using System.Globalization;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    public partial class SplitProperties : BaseProperties
    {
        /// <summary>
        /// Stays null until SetEquipment runs, and EditModeChanged checks for that.
        /// </summary>
        private SplitNodeBase _node = null;

        public SplitProperties()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The equipment to be edited.
        /// </summary>
        /// <param name="node">The node</param>
        public void SetEquipment(SplitNodeBase node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // The base class is given the node before it is stored here and before the grid is
            // built from it.
            base.SetEquipment(node);
            _node = node;

            feedtotalMassFlow.Datum = _node.CalculatedFeedFlowRateDatum;
            efficiencyUnitControl.Datum = _node.EfficiencyDatum;
            // Changing the separation factor marks the flowsheet as needing an update, just as
            // grid edits do.
            efficiencyUnitControl.DatumChanged += new DatumChangedDelegate(
                this.DoFlowsheetNeedsUpdating);

            UpdateSplitInfo();
        }

        private void UpdateSplitInfo()
        {

            if (this.DesignMode == true)
            {
                // Don't attempt to do anything at design mode
                // Because itwill be incredibly SLOW, and is not required.
                return;
            }
            // Columns hold mass flows, shown as percent (the third argument of InitialiseGrid).
            InitialiseGrid(
                GridType.StreamSplit, CompositionType.MassFlow);

            Composition = _node.CalculatedCurrentFullMassComposition;

            // Streams[i] is paired with Downstream[i], so both lists must share order and length.
            for (int iLoop = 0; iLoop < _node.Streams.Count; iLoop++)
            {
                SplitCollection splits = _node.Streams[iLoop];
                MassFlowCollection flows = _node.Downstream[iLoop].CalculatedCurrentFullMassComposition;
                string name = _node.Downstream[iLoop].Name;

                AddStreamSplit(name, splits, flows);
            }

            // Per-stream columns are only collected in the loop and are put into the grid together
            // here.
            dbgcGrid.AddAllStreamSplitColumnsToGrid();

            UpdateButtons();
        }

        public void InitialiseGrid(
            GridType gridType,
            CompositionType compositionType)
        {
            dbgcGrid.InitialiseGrid(gridType, compositionType, CompositionType.Percent);
        }

        public void AddStreamSplit(
            string name,
            CompositionDataCollection splits,
            CompositionDataCollection outputs)
        {
            dbgcGrid.AddStreamSplitColumns(name, splits, outputs);
        }

        public CompositionDataCollection GetStreamSplits(string name)
        {
            return dbgcGrid.GetStreamSplits(name);
        }

        public CompositionDataCollection GetStreamOutputs(string name)
        {
            return dbgcGrid.GetStreamOutputs(name);
        }

        public CompositionDataCollection Composition
        {
            get
            {
                return dbgcGrid.GetComposition();
            }
            set
            {
                dbgcGrid.SetComposition(value);
            }
        }

        private void UpdateButtons()
        {
            tbNumberOfStreams.Text = _node.NumberStreams.ToString(CultureInfo.CurrentCulture);
            // Only a VariableSplitNode in full design mode can change its stream count.
            bAdd.Enabled = _node is VariableSplitNode && EditMode == EditorMode.FullDesign;
            // Delete also needs more than two streams, so the buttons never take a node below two.
            // For example, with 3 streams both buttons are enabled; after one delete the count is
            // 2 and delete turns off.
            bDelete.Enabled = bAdd.Enabled && _node.NumberStreams > 2;

            // The separation factor is editable only for exactly two outlets.
            efficiencyUnitControl.Enabled = _node.NumberStreams == 2;
        }

        private void bAdd_Click(object sender, EventArgs e)
        {
            _node.AddStream();
            // After AddStream the new stream is the last one, at index NumberStreams - 1.
            SplitCollection splits = _node.Streams[_node.NumberStreams - 1];
            MassFlowCollection flows = _node.Downstream[_node.NumberStreams - 1].CalculatedCurrentFullMassComposition;
            string name = _node.Downstream[_node.NumberStreams - 1].Name;
            dbgcGrid.AddStreamSplit(name, splits, flows);
            UpdateButtons();

            this.DoFlowsheetNeedsUpdating();
        }

        private void bDelete_Click(object sender, EventArgs e)
        {
            _node.DeleteStream();
            // The count read after deletion equals the old last index. For example, 3 streams
            // become 2, so grid stream 2, the former third, is removed.
            dbgcGrid.DeleteStreamSplit(_node.NumberStreams);
            UpdateButtons();
            this.DoFlowsheetNeedsUpdating();

        }

        private void dbgcGrid_Leave(object sender, EventArgs e)
        {
            // Equations are cleared before the update request, so the flowsheet rebuilds them from
            // the edited splits.
            _node.FlowsheetModel.ClearEquations();
            this.DoFlowsheetNeedsUpdating();
        }

        private void SplitProperties_Leave(object sender, EventArgs e)
        {
            this.DoFlowsheetNeedsUpdating();
        }

        /// <summary>
        /// Called when the edit mode is changed.
        /// </summary>
        protected override void EditModeChanged()
        {
            base.EditModeChanged();

            // The edit mode can change before SetEquipment has given this editor a node.
            if (_node != null)
            {
                UpdateButtons();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            // The tooltip is cleared whether or not disposing is true.
            if (this.toolTip1 != null)
            {
                this.toolTip1.RemoveAll();
                this.toolTip1 = null;
            }

            base.Dispose(disposing);
        }
    }
}
