/*
 * Property editor for a multi-stream splitter: a read-only grid bound to the node's SplitStreams
 * list, buttons to add, edit, remove and reorder streams, and a read-only calculated feed flow
 * display. SetEquipment binds the grid and subscribes to the node's datum changes so the rows
 * refresh when values change, and Clear removes that subscription. Grid row indexes are used
 * directly as indexes into SplitStreams. After a reorder, the stream that ends up last is forced
 * to fixed flow with a fixed value, which matches the stream editor's handling of the last stream.
 */
using System;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    /// <summary>
    /// Allows the user to view and edit the properties of a multi-stream splitter.
    /// </summary>
    public class MultiStreamSplitterProperties : BaseProperties
    {
        private MultiStreamSplitNode _node;
        private DatumCollection _editDatums;
        /// <summary>
        /// Kept so that Clear can unsubscribe the same delegate instance that SetEquipment added.
        /// </summary>
        private DatumChangedHandler _datumChangedHandler;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button removeButton;
        private UnitControl feedMassFlowUnitControl;
        private System.Windows.Forms.Button bMoveUp;
        private System.Windows.Forms.Button bAdd;
        private System.Windows.Forms.Button bEdit;
        private System.Windows.Forms.Button bMoveDown;
        private System.Windows.Forms.GroupBox gbStreams;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.DataGridView dgvStreams;
        private System.Windows.Forms.BindingSource bsStreams;
        private System.Windows.Forms.DataGridViewTextBoxColumn cName;
        private System.Windows.Forms.DataGridViewTextBoxColumn cMassFlow;
        private System.Windows.Forms.DataGridViewTextBoxColumn cCalcMassFlow;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiStreamSplitterProperties"/> class.
        /// </summary>
        public MultiStreamSplitterProperties()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the equipment.
        /// </summary>
        /// <param name="node">The node.</param>
        public void SetEquipment(MultiStreamSplitNode node)
        {
            // Base setup runs first, then the flow display and the grid are bound to this node.
            base.SetEquipment(node);
            _node = node;
            feedMassFlowUnitControl.Datum = _node.CalculatedFeedFlowRateDatum;

            // Binding the node's list directly keeps grid row N aligned with SplitStreams[N],
            // which SelectedSplitStream depends on.
            bsStreams.DataSource = node.SplitStreams;

            _editDatums = _node.Datums;

            if (_editDatums != null)
            {
                if (_datumChangedHandler == null)
                {
                    _datumChangedHandler = Datums_ValueChangedCallback;
                }

                // Any datum change in the node re-reads all bound rows, so the mass flow columns
                // stay current.
                _editDatums.DatumChangedCallback += _datumChangedHandler;
            }

            UpdateButtons();
        }

        private void Datums_ValueChangedCallback(Datum datum, DatumChangedEventArgs e)
        {
            // Passing false re-reads the row values only, because the list's structure has not
            // changed.
            bsStreams.ResetBindings(false);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        protected override void Clear()
        {
            // Does nothing when SetEquipment never ran or the node had no datum collection.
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

        /// <summary>
        /// Gets or sets the index of the selected.
        /// </summary>
        /// <value>The index of the selected.</value>
        private int SelectedIndex
        {
            get
            {
                // Returns -1 when the grid has no current row, for example while it is empty.
                if ((dgvStreams.CurrentRow == null) || (dgvStreams.CurrentRow.Index < 0))
                {
                    return -1;
                }

                return dgvStreams.CurrentRow.Index;
            }

            set
            {
                // Out-of-range values are ignored. Moving the current cell to column 1 of the row
                // raises CurrentCellChanged, which reruns UpdateButtons.
                if ((value >= 0) && (value < dgvStreams.RowCount))
                {
                    dgvStreams.CurrentCell = dgvStreams[1, value];
                }
            }
        }

        /// <summary>
        /// Updates the buttons.
        /// </summary>
        private void UpdateButtons()
        {
            // With nothing selected, focus moves to Add, but only when this control itself has
            // focus.
            if ((SelectedSplitStream == null) && Focused)
            {
                bAdd.Select();
            }

            removeButton.Enabled = bEdit.Enabled = SelectedSplitStream != null;
            // Remove needs a selection that is not the last row and more than two rows: with 3
            // rows, index 1 can be removed but index 2 cannot, and with 2 rows neither can.
            removeButton.Enabled = removeButton.Enabled
                && (SelectedIndex < (dgvStreams.Rows.Count - 1))
                && dgvStreams.RowCount > 2;
            // Up needs a row above and down needs a row below; both also require a selection,
            // which they read through bEdit.Enabled.
            bMoveUp.Enabled = bEdit.Enabled && (SelectedIndex > 0);
            bMoveDown.Enabled =
                bEdit.Enabled && (SelectedIndex < (dgvStreams.Rows.Count - 1));
        }

        /// <summary>
        /// Gets the selected split stream.
        /// </summary>
        private SplitterStream SelectedSplitStream
        {
            get
            {
                if ((dgvStreams.CurrentRow == null) || (dgvStreams.CurrentRow.Index < 0))
                {
                    return null;
                }

                // The row index is used directly in SplitStreams, so the grid and the bound list
                // must stay in the same order.
                return _node.SplitStreams[dgvStreams.CurrentRow.Index];
            }
        }

        private void bEdit_Click(object sender, EventArgs e)
        {
            var splitter = SelectedSplitStream;
            // The dialog edits the selected stream in place; the final false argument marks it as
            // an existing stream.
            if (SplitterStreamDlg.EditSplitStream(
                    ParentForm,
                    _node,
                    splitter,
                    (EditMode == EditorMode.FullDesign),
                    false) == DialogResult.OK)
            {
                UpdateButtons();
                _node.FlowsheetModel.IsDesignChanged = true;
                DoFlowsheetNeedsUpdating();
                // Refreshes only the current row, so the edited values show without a full rebind.
                bsStreams.ResetCurrentItem();
            }
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            var splitter = new SplitterStream();
            // The stream is added to the node before the dialog opens, so it is already part of
            // the node while being edited; any result other than OK removes it again and leaves
            // the list unchanged.
            _node.AddSplitStream(splitter);
            if (SplitterStreamDlg.EditSplitStream(
                    ParentForm,
                    _node,
                    splitter,
                    (EditMode == EditorMode.FullDesign),
                    true) != DialogResult.OK)
            {
                _node.RemoveSplitStream(splitter);
                return;
            }

            UpdateButtons();
            _node.FlowsheetModel.IsDesignChanged = true;
            DoFlowsheetNeedsUpdating();
            bsStreams.ResetCurrentItem();
        }

        private void removeButton_Click(object sender, EventArgs e)
        {
            // There is no confirmation step; the button's enable rules keep it off the last row
            // and off lists of two rows or fewer.
            var splitter = SelectedSplitStream;

            _node.RemoveSplitStream(splitter);
            UpdateButtons();
            _node.FlowsheetModel.IsDesignChanged = true;
            DoFlowsheetNeedsUpdating();
        }

        /// <summary>
        /// Handles the SelectedValueChanged event of the FeedList control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void FeedList_SelectedValueChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// Handles the Leave event of the MultiMixerProperties control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void MultiMixerProperties_Leave(object sender, EventArgs e)
        {
            // Leaving the editor notifies the flowsheet even when nothing has changed.
            DoFlowsheetNeedsUpdating();
        }

        /// <summary>
        /// Called when the mode changed.
        /// </summary>
        protected override void EditModeChanged()
        {
            base.EditModeChanged();

            // Button states are updated only once a node has been bound by SetEquipment.
            if (_node != null)
            {
                UpdateButtons();
            }
        }

        private void bMoveUp_Click(object sender, EventArgs e)
        {
            var splitStream = SelectedSplitStream;
            var idx = SelectedIndex;

            // A move is done as a remove followed by an insert at the neighbouring index, and then
            // the moved row is selected again.
            _node.RemoveSplitStream(splitStream);
            _node.InsertSplitStream(splitStream, idx - 1);

            SelectedIndex = idx - 1;

            // If the moved stream was last, the stream it swapped with is now last: with 4 rows,
            // moving index 3 up puts the former index 2 stream at index 3, and that stream is
            // fixed.
            if (idx == (dgvStreams.RowCount - 1))
            {
                EnsureLastStreamFixed();
            }

            UpdateButtons();
            bAdd.Focus();
            DoFlowsheetNeedsUpdating();
        }

        private void bMoveDown_Click(object sender, EventArgs e)
        {
            var splitStream = SelectedSplitStream;
            var idx = SelectedIndex;

            _node.RemoveSplitStream(splitStream);
            _node.InsertSplitStream(splitStream, idx + 1);

            SelectedIndex = idx + 1;

            // If the stream moves into the last slot it is fixed: with 4 rows, moving index 2 down
            // puts it at index 3.
            if ((idx + 1) == (dgvStreams.RowCount - 1))
            {
                EnsureLastStreamFixed();
            }

            UpdateButtons();
            bAdd.Focus();
            DoFlowsheetNeedsUpdating();
        }

        /// <summary>
        /// Ensures that the last stream after a move is fixed flow.
        /// </summary>
        private void EnsureLastStreamFixed()
        {
            // Needs at least one stream. The last stream gets fixed-flow type and a fixed value,
            // the same stream the split stream editor disables.
            var lastStream = _node.SplitStreams[_node.SplitStreams.Count - 1];

            lastStream.SplitterType = SplitType.FixedFlow;
            lastStream.SchedulableSplitValue = SplitFlowValueType.Fixed;
        }

        private void dgvFeeds_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            // Rows added through binding also refresh the button states.
            UpdateButtons();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Runs whether or not disposing is true, and clears the tooltip registrations before
            // the base class disposes.
            if (toolTip1 != null)
            {
                toolTip1.RemoveAll();
                toolTip1 = null;
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiStreamSplitterProperties));
            this.removeButton = new System.Windows.Forms.Button();
            this.feedMassFlowUnitControl = new UnitControl();
            this.bMoveUp = new System.Windows.Forms.Button();
            this.bAdd = new System.Windows.Forms.Button();
            this.bEdit = new System.Windows.Forms.Button();
            this.bMoveDown = new System.Windows.Forms.Button();
            this.gbStreams = new System.Windows.Forms.GroupBox();
            this.dgvStreams = new System.Windows.Forms.DataGridView();
            this.cName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cMassFlow = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cCalcMassFlow = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.bsStreams = new System.Windows.Forms.BindingSource(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.gbStreams.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvStreams)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bsStreams)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            // 
            // removeButton
            // 
            resources.ApplyResources(this.removeButton, "removeButton");
            this.removeButton.Name = "removeButton";
            this.toolTip1.SetToolTip(this.removeButton, resources.GetString("removeButton.ToolTip"));
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // feedMassFlowUnitControl
            // 
            resources.ApplyResources(this.feedMassFlowUnitControl, "feedMassFlowUnitControl");
            this.feedMassFlowUnitControl.Name = "feedMassFlowUnitControl";
            this.feedMassFlowUnitControl.Prompt = "Feed mass flow";
            this.feedMassFlowUnitControl.ReadOnly = true;
            this.feedMassFlowUnitControl.Value = double.NaN;
            // 
            // bMoveUp
            // 
            resources.ApplyResources(this.bMoveUp, "bMoveUp");
            this.bMoveUp.Name = "bMoveUp";
            this.toolTip1.SetToolTip(this.bMoveUp, resources.GetString("bMoveUp.ToolTip"));
            this.bMoveUp.UseVisualStyleBackColor = true;
            this.bMoveUp.Click += new System.EventHandler(this.bMoveUp_Click);
            // 
            // bAdd
            // 
            resources.ApplyResources(this.bAdd, "bAdd");
            this.bAdd.Name = "bAdd";
            this.toolTip1.SetToolTip(this.bAdd, resources.GetString("bAdd.ToolTip"));
            this.bAdd.UseVisualStyleBackColor = true;
            this.bAdd.Click += new System.EventHandler(this.addButton_Click);
            // 
            // bEdit
            // 
            resources.ApplyResources(this.bEdit, "bEdit");
            this.bEdit.Name = "bEdit";
            this.toolTip1.SetToolTip(this.bEdit, resources.GetString("bEdit.ToolTip"));
            this.bEdit.UseVisualStyleBackColor = true;
            this.bEdit.Click += new System.EventHandler(this.bEdit_Click);
            // 
            // bMoveDown
            // 
            resources.ApplyResources(this.bMoveDown, "bMoveDown");
            this.bMoveDown.Name = "bMoveDown";
            this.toolTip1.SetToolTip(this.bMoveDown, resources.GetString("bMoveDown.ToolTip"));
            this.bMoveDown.UseVisualStyleBackColor = true;
            this.bMoveDown.Click += new System.EventHandler(this.bMoveDown_Click);
            // 
            // gbStreams
            // 
            this.gbStreams.Controls.Add(this.dgvStreams);
            this.gbStreams.Controls.Add(this.bMoveDown);
            this.gbStreams.Controls.Add(this.removeButton);
            this.gbStreams.Controls.Add(this.bEdit);
            this.gbStreams.Controls.Add(this.bMoveUp);
            this.gbStreams.Controls.Add(this.bAdd);
            resources.ApplyResources(this.gbStreams, "gbStreams");
            this.gbStreams.Name = "gbStreams";
            this.gbStreams.TabStop = false;
            // 
            // dgvStreams
            // 
            this.dgvStreams.AllowUserToAddRows = false;
            this.dgvStreams.AllowUserToDeleteRows = false;
            resources.ApplyResources(this.dgvStreams, "dgvStreams");
            this.dgvStreams.AutoGenerateColumns = false;
            this.dgvStreams.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvStreams.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.cName,
            this.cMassFlow,
            this.cCalcMassFlow});
            this.dgvStreams.DataSource = this.bsStreams;
            this.dgvStreams.Name = "dgvStreams";
            this.dgvStreams.ReadOnly = true;
            this.dgvStreams.RowHeadersVisible = false;
            this.dgvStreams.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvStreams.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.dgvFeeds_RowsAdded);
            this.dgvStreams.CurrentCellChanged += new System.EventHandler(this.FeedList_SelectedValueChanged);
            // 
            // cName
            // 
            this.cName.DataPropertyName = "Name";
            resources.ApplyResources(this.cName, "cName");
            this.cName.Name = "cName";
            this.cName.ReadOnly = true;
            // 
            // cMassFlow
            // 
            this.cMassFlow.DataPropertyName = "MassFlowText";
            resources.ApplyResources(this.cMassFlow, "cMassFlow");
            this.cMassFlow.Name = "cMassFlow";
            this.cMassFlow.ReadOnly = true;
            // 
            // cCalcMassFlow
            // 
            this.cCalcMassFlow.DataPropertyName = "CalcMassFlowText";
            resources.ApplyResources(this.cCalcMassFlow, "cCalcMassFlow");
            this.cCalcMassFlow.Name = "cCalcMassFlow";
            this.cCalcMassFlow.ReadOnly = true;
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.gbStreams);
            this.panel1.Name = "panel1";
            // 
            // MultiStreamSplitterProperties
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.feedMassFlowUnitControl);
            this.Name = "MultiStreamSplitterProperties";
            this.Leave += new System.EventHandler(this.MultiMixerProperties_Leave);
            this.Controls.SetChildIndex(this.descriptionTextBox, 0);
            this.Controls.SetChildIndex(this.PropertyName, 0);
            this.Controls.SetChildIndex(this.feedMassFlowUnitControl, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.gbStreams.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvStreams)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bsStreams)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
