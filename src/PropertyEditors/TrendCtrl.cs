/*
 * Lets the user choose one or two configurable scalar inputs and a set of output datums from a
 * flowsheet, give each input a minimum, maximum and point count, and pass them to a TrendPlotCtrl
 * that plots the trend in a new or reused tab. InitialiseControl must run first: it stores the
 * flowsheet and then assigns InputDatums and OutputDatums, whose setters rebuild the two filtered
 * trees. The selected inputs, the list of chosen outputs and _canSelectInputDatum2 are shared
 * state read by SetOutputDatumButtons, which also calls SetInputDatumButtons, so a single call
 * after any change refreshes every button. Plot tabs are added to tcTrends after the fixed inputs
 * and outputs tabs and are removed through each plot's delete event.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BelneLia.Ethylene.Downstream.Properties;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    public class TrendCtrl : UserControl
    {
        /// <summary>
        /// Read during input tree building for SolverSetting and, when setting default ranges, for
        /// CurrentKey, so it must be assigned before InputDatums.
        /// </summary>
        private FlowsheetModel _flowsheet;
        private DatumCollection _outputDatums;
        private DatumCollection _inputDatums;

        // Input datums
        private DoubleScalarDatum _inputDatum1;
        /// <summary>
        /// Only settable once datum 1 is set and no list output is chosen; while non-null, list
        /// outputs cannot be added.
        /// </summary>
        private DoubleScalarDatum _inputDatum2;

        // If an output datum contains a list then a second input datum cannot be selected.
        private bool _canSelectInputDatum2 = true;

        private EditModes _editMode;
        /// <summary>
        /// The plot reused by Generate when New Tab is unchecked; set to null whenever any plot is
        /// deleted, so the next Generate opens a fresh tab.
        /// </summary>
        private TrendPlotCtrl _plot;
        /// <summary>
        /// Invoked with no arguments when the close panel is clicked; may be null.
        /// </summary>
        private ParameterEditorCtrl.RightHandControlCloseClick _onCloseClick;

        private IContainer components;
        private TabControl tcTrends;
        private TabPage tpInputs;
        private TreeView tvInputDatums;
        private Panel pInputs;
        private TabPage tpOutputs;
        private GroupBox gbDatum1;
        private Button bDatum1Set;
        private TextBox tbDatum1Name;
        private UnitControl ucDatum1Min;
        private GroupBox gbDatum2;
        private NumericUpDown nudDatum2Points;
        private Label label1;
        private UnitControl ucDatum2Max;
        private UnitControl ucDatum2Min;
        private Button bDatum2Clear;
        private TextBox tbDatum2Name;
        private NumericUpDown nudDatum1Points;
        private Label lDatum1Points;
        private UnitControl ucDatum1Max;
        private Button bDatum2Set;
        private TreeView tvOutputDatums;
        private Panel pOutputDatums;
        private GroupBox gbSelectedOutputs;
        private Button bAdd;
        private Button bRemove;
        private ListBox lbOutputs;
        private GroupBox gbPlotOptions;
        private Button bGenerate;
        private CheckBox cbNewTab;
        private CheckBox cbNormalise;
        private CheckBox cbMultiGraph;
        private Button bClear;
        private ToolTip toolTip1;
        private CheckBox cbShowErrors;
        private GroupBox gbTrends;
        private Panel pCloseTrends;

        public TrendCtrl()
        {
            // The unit controls' inner text boxes are hooked so a typed minimum or maximum is
            // defaulted or clamped as soon as focus leaves it.
            InitializeComponent();
            ucDatum1Min.TextBox.Leave += ucDatum1Min_TextBoxLeave;
            ucDatum1Max.TextBox.Leave += ucDatum1Max_TextBoxLeave;
            ucDatum2Min.TextBox.Leave += ucDatum2Min_TextBoxLeave;
            ucDatum2Max.TextBox.Leave += ucDatum2Max_TextBoxLeave;
        }

        public EditModes EditMode
        {
            get { return _editMode; }
            set { _editMode = value; }
        }

        public DatumCollection OutputDatums
        {
            get { return _outputDatums; }
            set
            {
                // Replacing the collection also empties the chosen outputs list through
                // ClearOutputs, so outputs from an earlier collection are never kept.
                _outputDatums = value;
                SetOutputDatumTree();
            }
        }

        public DatumCollection InputDatums
        {
            get { return _inputDatums; }
            set
            {
                _inputDatums = value;
                SetInputDatumTree();
            }
        }

        /// <summary>
        /// The flowsheet is stored before InputDatums is set because the input tree filter reads
        /// its solver setting; outputs are the flowsheet's AllDatums, or null when there is no
        /// flowsheet.
        /// </summary>
        public void InitialiseControl(FlowsheetModel flowsheet, DatumCollection inputs, EditModes editMode)
        {
            EditMode = editMode;
            _flowsheet = flowsheet;
            InputDatums = inputs;
            OutputDatums = _flowsheet != null ? _flowsheet.AllDatums : null;
        }

        private void SetInputDatumTree()
        {
            // Selected inputs are reset first, since they may not exist in the new tree.
            ClearInputs();
            tvInputDatums.Nodes.Clear();
            if (InputDatums == null)
                return;
            AddInputTreeNodes(tvInputDatums.Nodes, InputDatums);
        }

        /// <summary>
        /// Builds a node for the datum and adds it to parentNodes only if the datum, or any
        /// descendant, is a usable input, returning whether it did. For example, a collection
        /// holding one read-only scalar and one configurable scalar that supports Sequential, under
        /// a non-LP solver, gets added with a single child.
        /// </summary>
        private bool AddInputTreeNodes(TreeNodeCollection parentNodes, Datum datum)
        {
            var node = new TreeNode();
            var hasValidChild = false;
            // if its a collection then add the children of the collection if valid
            if (datum is DatumCollection)
            {
                foreach (var child in ((DatumCollection)datum).DatumList)
                {
                    // The recursive call comes before the OR so every child is visited; with
                    // hasValidChild first, the first valid child would short-circuit the rest.
                    hasValidChild = AddInputTreeNodes(node.Nodes, child) || hasValidChild;
                }
            }
            else if (datum is DoubleScalarDatum)
            {
                // Must be only configurable, i.e. not Input, Output or Intermediate
                hasValidChild = !DatumIsReadOnly(datum as BaseParameterDatum) 
                    && ((_flowsheet.SolverSetting == SolverSetting.LPOptimiser 
                    && (datum.SupportedSolvers & SupportedSolvers.LP) == SupportedSolvers.LP)
                    || (_flowsheet.SolverSetting != SolverSetting.LPOptimiser 
                    && (datum.SupportedSolvers & SupportedSolvers.Sequential) == SupportedSolvers.Sequential));
            }
            // A leaf is kept only if it is editable and configurable and supports the solver
            // family in use: the LP flag under LPOptimiser, the Sequential flag otherwise; datums
            // that are neither collections nor scalars stay false and are dropped.
            if (hasValidChild)
            {
                node.Name = datum.InstanceId;
                node.Text = datum.Name;
                node.ToolTipText = datum.Description;
                node.Tag = datum;
                parentNodes.Add(node);
            }
            return hasValidChild;
        }

        private void ClearInputs()
        {
            SetInputDatum1(null);
            SetInputDatum2(null);
        }

        /// <summary>
        /// The default range is 90% to 110% of the datum's value at the flowsheet's current key,
        /// held within MinErrorValue and MaxErrorValue. For example, value 50 with limits 0 and 100
        /// gives 45 and 55, while value 95 gives 85.5 and min(104.5, 100) = 100.
        /// </summary>
        private void SetInputDatum1(DoubleScalarDatum datum)
        {
            _inputDatum1 = datum;
            if (_inputDatum1 == null)
            {
                // A NaN minimum also keeps Generate disabled, because SetOutputDatumButtons tests
                // it.
                tbDatum1Name.Text = "";
                ucDatum1Min.Value = double.NaN;
                ucDatum1Min.Units = null;
                ucDatum1Min.Enabled = false;
                ucDatum1Max.Value = double.NaN;
                ucDatum1Max.Units = null;
                ucDatum1Max.Enabled = false;
                nudDatum1Points.Enabled = false;
            }
            else
            {
                tbDatum1Name.Text = _inputDatum1.ToString();
                ucDatum1Min.Units = datum.Units == null ? null : datum.CurrentUnits.Display;
                ucDatum1Min.Value = Math.Max(0.9 * datum.GetKeyValue(_flowsheet.CurrentKey), datum.MinErrorValue);
                ucDatum1Min.Enabled = true;
                ucDatum1Max.Units = datum.Units == null ? null : datum.CurrentUnits.Display;
                ucDatum1Max.Value = Math.Min(1.1 * datum.GetKeyValue(_flowsheet.CurrentKey), datum.MaxErrorValue);
                ucDatum1Max.Enabled = true;
                nudDatum1Points.Enabled = true;
            }
            // Generate and Add depend on the selected inputs, so buttons are refreshed after every
            // change.
            SetOutputDatumButtons();
        }

        private void SetInputDatum2(DoubleScalarDatum datum)
        {
            // A non-null second input makes SetOutputDatumButtons refuse list outputs.
            _inputDatum2 = datum;
            if (_inputDatum2 == null)
            {
                tbDatum2Name.Text = "";
                ucDatum2Min.Value = double.NaN;
                ucDatum2Min.Units = null;
                ucDatum2Min.Enabled = false;
                ucDatum2Max.Value = double.NaN;
                ucDatum2Max.Units = null;
                ucDatum2Max.Enabled = false;
                nudDatum2Points.Enabled = false;
            }
            else
            {
                tbDatum2Name.Text = _inputDatum2.ToString();
                ucDatum2Min.Units = datum.Units == null ? null : datum.CurrentUnits.Display;
                ucDatum2Min.Value = Math.Max(0.9 * datum.GetKeyValue(_flowsheet.CurrentKey), datum.MinErrorValue);
                ucDatum2Min.Enabled = true;
                ucDatum2Max.Units = datum.Units == null ? null : datum.CurrentUnits.Display;
                ucDatum2Max.Value = Math.Min(1.1 * datum.GetKeyValue(_flowsheet.CurrentKey), datum.MaxErrorValue);
                ucDatum2Max.Enabled = true;
                nudDatum2Points.Enabled = true;
            }
            SetOutputDatumButtons();
        }

        /// <summary>
        /// A null datum counts as read-only, so a scalar that is not a BaseParameterDatum (the
        /// caller's cast yields null) is excluded; the behaviour bits are masked before the
        /// Configurable flag is tested.
        /// </summary>
        private static bool DatumIsReadOnly(BaseParameterDatum datum)
        {
            if (datum == null)
                return true;
            var dataBehaviour = datum.Behaviour & DatumBehaviour.BehaviourMask;
            return !datum.UserEditable || !((dataBehaviour & DatumBehaviour.Configurable) == DatumBehaviour.Configurable);
        }

        private void SetOutputDatumTree()
        {
            ClearOutputs();
            tvOutputDatums.Nodes.Clear();
            if (OutputDatums == null)
                return;
            AddOutputTreeNodes(tvOutputDatums.Nodes, OutputDatums);
        }

        /// <summary>
        /// Mirrors AddInputTreeNodes for outputs: collections and mass flow composition datums are
        /// expanded into their item datums, and a leaf is kept when its masked behaviour is exactly
        /// Output or Intermediate.
        /// </summary>
        private bool AddOutputTreeNodes(TreeNodeCollection parentNodes, Datum datum)
        {
            var node = new TreeNode();
            var hasValidChild = false;
            if (datum is DatumCollection)
            {
                foreach (var child in ((DatumCollection)datum).DatumList)
                {
                    hasValidChild = AddOutputTreeNodes(node.Nodes, child) || hasValidChild;
                }
            }
            else if (datum is MassFlowCompositionDatum)
            {
                var mfcDatum = datum as MassFlowCompositionDatum;
                for (var index = 0; index < mfcDatum.Count; index++)
                    hasValidChild = AddOutputTreeNodes(node.Nodes, mfcDatum.GetItemDatum(index)) || hasValidChild;
            }
            else
            {
                hasValidChild = ((datum as BaseParameterDatum).Behaviour & DatumBehaviour.BehaviourMask) == DatumBehaviour.Output ||
                                ((datum as BaseParameterDatum).Behaviour & DatumBehaviour.BehaviourMask) == DatumBehaviour.Intermediate;
            }
            if (hasValidChild)
            {
                node.Name = datum.InstanceId;
                node.Text = datum.Name;
                node.ToolTipText = datum.Description;
                node.Tag = datum;
                parentNodes.Add(node);
            }
            return hasValidChild;
        }

        private void ClearOutputs()
        {
            lbOutputs.Items.Clear();
            // No outputs remain, so no list output blocks a second input.
            _canSelectInputDatum2 = true;
        }

        private void SetInputDatumButtons()
        {
            // Set for datum 1 needs a scalar node selected; Set for datum 2 also needs datum 1
            // already set and no list output chosen; Clear only needs datum 2 set.
            bDatum1Set.Enabled = (tvInputDatums.SelectedNode != null && tvInputDatums.SelectedNode.Tag is DoubleScalarDatum);
            bDatum2Set.Enabled = bDatum1Set.Enabled && _inputDatum1 != null && _canSelectInputDatum2;
            bDatum2Clear.Enabled = _inputDatum2 != null;
        }

        private void tvInputDatums_AfterSelect(object sender, TreeViewEventArgs e)
        {
            SetInputDatumButtons();
        }

        private void bDatum1Set_Click(object sender, EventArgs e)
        {
            // The button is only enabled for a DoubleScalarDatum tag, so the cast normally
            // succeeds.
            SetInputDatum1(tvInputDatums.SelectedNode.Tag as DoubleScalarDatum);
        }

        private void bDatum2Set_Click(object sender, EventArgs e)
        {
            SetInputDatum2(tvInputDatums.SelectedNode.Tag as DoubleScalarDatum);
        }

        private void bDatum2Clear_Click(object sender, EventArgs e)
        {
            SetInputDatum2(null);
        }

        private void tvOutputDatums_AfterSelect(object sender, TreeViewEventArgs e)
        {
            SetOutputDatumButtons();
        }

        /// <summary>
        /// Add allows any scalar, and a list of doubles only while no second input is set; with no
        /// output node selected, Add keeps its previous state. Generate needs datum 1, a non-NaN
        /// minimum and at least one output.
        /// </summary>
        private void SetOutputDatumButtons()
        {
            if (tvOutputDatums.SelectedNode != null)
            {
                var datum = tvOutputDatums.SelectedNode.Tag as Datum;
                if (datum == null)
                    bAdd.Enabled = false;
                else if (datum is DoubleScalarDatum)
                    bAdd.Enabled = true;
                else if (_inputDatum2 == null && ((datum.TypeOfDatum & DatumType.List) == DatumType.List) &&
                         (datum.TypeOfDatum & DatumType.TypeMask) == DatumType.Double)
                    bAdd.Enabled = true;
                else
                    bAdd.Enabled = false;
            }
            bRemove.Enabled = lbOutputs.SelectedItems.Count > 0;
            bGenerate.Enabled = _inputDatum1 != null && !double.IsNaN(ucDatum1Min.Value) && lbOutputs.Items.Count > 0;
            SetInputDatumButtons();
        }

        private void bRemove_Click(object sender, EventArgs e)
        {
            // Walks the selection backwards because each removal shrinks SelectedItems; a forward
            // index would skip items.
            for (var index = lbOutputs.SelectedItems.Count - 1; index >= 0; index--)
                lbOutputs.Items.Remove(lbOutputs.SelectedItems[index]);

            // Recalculate whether any remaining datums are lists
            _canSelectInputDatum2 = true;
            // The flag is rebuilt from the remaining items, since the removed one may have been
            // the only list.
            foreach (var item in lbOutputs.Items)
            {
                if ((((Datum)item).TypeOfDatum & DatumType.List) == DatumType.List)
                {
                    _canSelectInputDatum2 = false;
                    break;
                }
            }

            SetOutputDatumButtons();
        }

        private void bAdd_Click(object sender, EventArgs e)
        {
            var datum = tvOutputDatums.SelectedNode.Tag as Datum;
            AddOutput(datum);
        }

        private void AddOutput(Datum datum)
        {
            // Contains keeps the list free of duplicates; a duplicate still refreshes the buttons.
            if (!lbOutputs.Items.Contains(datum))
            {
                lbOutputs.Items.Add(datum);
                
                // Check whether the newly added datum is a list so that we don't allow a second input
                // to be selected.
                if ((datum.TypeOfDatum & DatumType.List) == DatumType.List)
                    _canSelectInputDatum2 = false;
            }
            SetOutputDatumButtons();
        }

        /// <summary>
        /// Get an existing TrendPlotCtrl in a TabPage or create a new one for use in the
        /// other methods on this class.
        /// </summary>
        private TrendPlotCtrl GetPlotCtrl()
        {
            TabPage tab;
            // A new tab is made when New Tab is checked or no plot exists; otherwise the current
            // plot's parent tab is reused and its plot regenerated.
            if (cbNewTab.Checked || _plot == null)
            {
                // Create a new Tab Page to contain the Trend Plot Control
                tab = new TabPage(Resources.TrendResults);
                _plot = new TrendPlotCtrl();
                _plot.DeletePlotClick += plot_DeletePlotClick;
                tab.Controls.Add(_plot);
                _plot.Dock = DockStyle.Fill;
                tcTrends.TabPages.Add(tab);
            }
            else
                tab = (TabPage)_plot.Parent;

            // Make the TabPage active and return the Trend Plot Control
            tcTrends.SelectedTab = tab;
            tcTrends.Refresh();
            return _plot;
        }

        /// <summary>
        /// Empties and removes the tab hosting the plot that raised the event; _plot is nulled even
        /// if a different plot was current.
        /// </summary>
        private void plot_DeletePlotClick(object sender, EventArgs e)
        {
            if (sender is TrendPlotCtrl)
            {
                var tab = (TabPage)(sender as Control).Parent;
                tab.Controls.Clear();
                _plot = null;

                // Select the previous tab before the current one is removed.
                var index = tcTrends.TabPages.IndexOf(tab);
                // Plot tabs sit after the two fixed tabs, so their index is at least 2 and the
                // previous tab always exists.
                if (index > 0)
                {
                    tcTrends.SelectedIndex = index - 1;
                }
                tcTrends.TabPages.Remove(tab);
            }
        }

        private void bGenerate_Click(object sender, EventArgs e)
        {
            // The trend control will locate the existing plot control as appropriate
            // controlled by the setting of the check box control
            var plot = GetPlotCtrl();

            // When no second input is set, datum 2 is passed as null with NaN bounds; point counts
            // come from the up-downs, limited to 2 to 50.
            plot.GeneratePlot(_flowsheet,
                              _inputDatum1, ucDatum1Min.Value, ucDatum1Max.Value, (int)nudDatum1Points.Value,
                              _inputDatum2, ucDatum2Min.Value, ucDatum2Max.Value, (int)nudDatum2Points.Value,
                              lbOutputs.Items, cbMultiGraph.Checked, cbNormalise.Checked, cbShowErrors.Checked);
        }

        private void lbOutputs_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetOutputDatumButtons();
        }

        /// <summary>
        /// On leaving the box, a NaN entry brings back the default minimum and a value below
        /// MinErrorValue is raised to it; the minimum is not checked against the maximum.
        /// </summary>
        private void ucDatum1Min_TextBoxLeave(object sender, EventArgs e)
        {
            if (_inputDatum1 != null)
            {
                if (double.IsNaN(ucDatum1Min.Value))
                {
                    ucDatum1Min.Value = Math.Max(0.9*_inputDatum1.GetKeyValue(_flowsheet.CurrentKey),
                                                 _inputDatum1.MinErrorValue);
                }
                else if (ucDatum1Min.Value < _inputDatum1.MinErrorValue)
                {
                    ucDatum1Min.Value = _inputDatum1.MinErrorValue;
                }
            }
        }

        /// <summary>
        /// Same rule for the maximum: NaN restores 110% of the current value, and anything above
        /// MaxErrorValue is lowered to it.
        /// </summary>
        private void ucDatum1Max_TextBoxLeave(object sender, EventArgs e)
        {
            if (_inputDatum1 != null)
            {
                if (double.IsNaN(ucDatum1Max.Value))
                {
                    ucDatum1Max.Value = Math.Min(1.1*_inputDatum1.GetKeyValue(_flowsheet.CurrentKey),
                                                 _inputDatum1.MaxErrorValue);
                }
                else if (ucDatum1Max.Value > _inputDatum1.MaxErrorValue)
                {
                    ucDatum1Max.Value = _inputDatum1.MaxErrorValue;
                }
            }
        }

        /// <summary>
        /// Same rule as datum 1's minimum, applied to the second input.
        /// </summary>
        private void ucDatum2Min_TextBoxLeave(object sender, EventArgs e)
        {
            if (_inputDatum2 != null)
            {
                if (double.IsNaN(ucDatum2Min.Value))
                {
                    ucDatum2Min.Value = Math.Max(0.9*_inputDatum2.GetKeyValue(_flowsheet.CurrentKey),
                                                 _inputDatum2.MinErrorValue);
                }
                else if (ucDatum2Min.Value < _inputDatum2.MinErrorValue)
                {
                    ucDatum2Min.Value = _inputDatum2.MinErrorValue;
                }
            }
        }

        /// <summary>
        /// Same rule as datum 1's maximum, applied to the second input.
        /// </summary>
        private void ucDatum2Max_TextBoxLeave(object sender, EventArgs e)
        {
            if (_inputDatum2 != null)
            {
                if (double.IsNaN(ucDatum2Max.Value))
                {
                    ucDatum2Max.Value = Math.Min(1.1*_inputDatum2.GetKeyValue(_flowsheet.CurrentKey),
                                                 _inputDatum2.MaxErrorValue);
                }
                else if (ucDatum2Max.Value > _inputDatum2.MaxErrorValue)
                {
                    ucDatum2Max.Value = _inputDatum2.MaxErrorValue;
                }
            }
        }

        private void bClear_Click(object sender, EventArgs e)
        {
            // Clearing every output lifts the list restriction on a second input.
            lbOutputs.Items.Clear();
            _canSelectInputDatum2 = true;
            SetOutputDatumButtons();
        }

        /// <summary>
        /// Double-click fills the first empty slot, judged by the name boxes; a non-scalar node
        /// gives a null cast, which just clears that slot.
        /// </summary>
        private void tvInputDatums_DoubleClick(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(tbDatum1Name.Text))
                SetInputDatum1(tvInputDatums.SelectedNode.Tag as DoubleScalarDatum);
            else if (string.IsNullOrEmpty(tbDatum2Name.Text) && _canSelectInputDatum2)
                SetInputDatum2(tvInputDatums.SelectedNode.Tag as DoubleScalarDatum);
        }

        /// <summary>
        /// Reuses the Add button's rules, so double-click never adds what Add would refuse.
        /// </summary>
        private void tvOutputDatums_DoubleClick(object sender, EventArgs e)
        {
            // Only respond to a double click if the datum is able to be added.
            if (bAdd.Enabled)
                AddOutput(tvOutputDatums.SelectedNode.Tag as Datum);
        }

        /// <summary>
        /// These four handlers swap the close panel's image for pressed, hover and normal states.
        /// </summary>
        private void pCloseTrends_MouseDown(object sender, MouseEventArgs e)
        {
            pCloseTrends.BackgroundImage = Resources.SubtleCloseDown;
        }

        private void pCloseTrends_MouseEnter(object sender, EventArgs e)
        {
            pCloseTrends.BackgroundImage = Resources.SubtleCloseOver;
        }

        private void pCloseTrends_MouseLeave(object sender, EventArgs e)
        {
            pCloseTrends.BackgroundImage = Resources.SubtleClose;
        }

        private void pCloseTrends_MouseUp(object sender, MouseEventArgs e)
        {
            pCloseTrends.BackgroundImage = Resources.SubtleCloseOver;
        }

        internal ParameterEditorCtrl.RightHandControlCloseClick OnCloseClick
        {
            get { return _onCloseClick; }
            set { _onCloseClick = value; }
        }

        private void pCloseTrends_Click(object sender, EventArgs e)
        {
            // The owner supplies the close action through OnCloseClick; nothing happens if none is
            // set.
            if (OnCloseClick != null)
                OnCloseClick();
        }

        /// <summary>
        /// Calls ClearAllDatums only on a collection whose Node is null, then drops the reference
        /// through the field so the output tree is not rebuilt.
        /// </summary>
        internal void Clear()
        {
            if (_outputDatums != null && _outputDatums.Node == null)
                _outputDatums.ClearAllDatums();
            _outputDatums = null;
        }

        protected override void Dispose(bool disposing)
        {
            // The close callback and outputs are released before designer components and tooltips
            // are disposed.
            _onCloseClick = null;
            Clear();
            if (disposing && components != null)
                components.Dispose();
            if (toolTip1 != null)
            {
                toolTip1.RemoveAll();
                toolTip1 = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Point up-downs range from 2 to 50 with a default of 10, unit controls start as NaN so
        /// Generate stays disabled until an input is set, Show Errors starts checked, and the
        /// outputs list allows multi-select for Remove.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(TrendCtrl));
            tcTrends = new TabControl();
            tpInputs = new TabPage();
            tvInputDatums = new TreeView();
            pInputs = new Panel();
            gbDatum2 = new GroupBox();
            bDatum2Set = new Button();
            nudDatum2Points = new NumericUpDown();
            label1 = new Label();
            ucDatum2Max = new UnitControl();
            ucDatum2Min = new UnitControl();
            bDatum2Clear = new Button();
            tbDatum2Name = new TextBox();
            gbDatum1 = new GroupBox();
            nudDatum1Points = new NumericUpDown();
            lDatum1Points = new Label();
            ucDatum1Max = new UnitControl();
            ucDatum1Min = new UnitControl();
            bDatum1Set = new Button();
            tbDatum1Name = new TextBox();
            tpOutputs = new TabPage();
            tvOutputDatums = new TreeView();
            pOutputDatums = new Panel();
            gbPlotOptions = new GroupBox();
            cbShowErrors = new CheckBox();
            cbNewTab = new CheckBox();
            cbNormalise = new CheckBox();
            cbMultiGraph = new CheckBox();
            bGenerate = new Button();
            gbSelectedOutputs = new GroupBox();
            bClear = new Button();
            bAdd = new Button();
            bRemove = new Button();
            lbOutputs = new ListBox();
            toolTip1 = new ToolTip(components);
            pCloseTrends = new Panel();
            gbTrends = new GroupBox();
            tcTrends.SuspendLayout();
            tpInputs.SuspendLayout();
            pInputs.SuspendLayout();
            gbDatum2.SuspendLayout();
            ((ISupportInitialize)nudDatum2Points).BeginInit();
            gbDatum1.SuspendLayout();
            ((ISupportInitialize)nudDatum1Points).BeginInit();
            tpOutputs.SuspendLayout();
            pOutputDatums.SuspendLayout();
            gbPlotOptions.SuspendLayout();
            gbSelectedOutputs.SuspendLayout();
            gbTrends.SuspendLayout();
            SuspendLayout();
            // 
            // tcTrends
            // 
            tcTrends.Controls.Add(tpInputs);
            tcTrends.Controls.Add(tpOutputs);
            resources.ApplyResources(tcTrends, "tcTrends");
            tcTrends.Name = "tcTrends";
            tcTrends.SelectedIndex = 0;
            // 
            // tpInputs
            // 
            tpInputs.Controls.Add(tvInputDatums);
            tpInputs.Controls.Add(pInputs);
            resources.ApplyResources(tpInputs, "tpInputs");
            tpInputs.Name = "tpInputs";
            // 
            // tvInputDatums
            // 
            resources.ApplyResources(tvInputDatums, "tvInputDatums");
            tvInputDatums.HideSelection = false;
            tvInputDatums.Name = "tvInputDatums";
            tvInputDatums.DoubleClick += new EventHandler(tvInputDatums_DoubleClick);
            tvInputDatums.AfterSelect += new TreeViewEventHandler(tvInputDatums_AfterSelect);
            // 
            // pInputs
            // 
            pInputs.Controls.Add(gbDatum2);
            pInputs.Controls.Add(gbDatum1);
            resources.ApplyResources(pInputs, "pInputs");
            pInputs.Name = "pInputs";
            // 
            // gbDatum2
            // 
            resources.ApplyResources(gbDatum2, "gbDatum2");
            gbDatum2.Controls.Add(bDatum2Set);
            gbDatum2.Controls.Add(nudDatum2Points);
            gbDatum2.Controls.Add(label1);
            gbDatum2.Controls.Add(ucDatum2Max);
            gbDatum2.Controls.Add(ucDatum2Min);
            gbDatum2.Controls.Add(bDatum2Clear);
            gbDatum2.Controls.Add(tbDatum2Name);
            gbDatum2.Name = "gbDatum2";
            gbDatum2.TabStop = false;
            // 
            // bDatum2Set
            // 
            resources.ApplyResources(bDatum2Set, "bDatum2Set");
            bDatum2Set.Name = "bDatum2Set";
            toolTip1.SetToolTip(bDatum2Set, resources.GetString("bDatum2Set.ToolTip"));
            bDatum2Set.UseVisualStyleBackColor = true;
            bDatum2Set.Click += new EventHandler(bDatum2Set_Click);
            // 
            // nudDatum2Points
            // 
            resources.ApplyResources(nudDatum2Points, "nudDatum2Points");
            nudDatum2Points.Maximum = new decimal(new int[] { 50, 0, 0, 0 });
            nudDatum2Points.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
            nudDatum2Points.Name = "nudDatum2Points";
            toolTip1.SetToolTip(nudDatum2Points, resources.GetString("nudDatum2Points.ToolTip"));
            nudDatum2Points.Value = new decimal(new int[] { 10, 0, 0, 0 });
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // ucDatum2Max
            // 
            resources.ApplyResources(ucDatum2Max, "ucDatum2Max");
            ucDatum2Max.Name = "ucDatum2Max";
            ucDatum2Max.Prompt = "Maximum";
            ucDatum2Max.Separation = 51;
            toolTip1.SetToolTip(ucDatum2Max, resources.GetString("ucDatum2Max.ToolTip"));
            ucDatum2Max.Value = double.NaN;
            // 
            // ucDatum2Min
            // 
            resources.ApplyResources(ucDatum2Min, "ucDatum2Min");
            ucDatum2Min.Name = "ucDatum2Min";
            ucDatum2Min.Prompt = "Minimum";
            ucDatum2Min.Separation = 51;
            toolTip1.SetToolTip(ucDatum2Min, resources.GetString("ucDatum2Min.ToolTip"));
            ucDatum2Min.Value = double.NaN;
            // 
            // bDatum2Clear
            // 
            resources.ApplyResources(bDatum2Clear, "bDatum2Clear");
            bDatum2Clear.Name = "bDatum2Clear";
            toolTip1.SetToolTip(bDatum2Clear, resources.GetString("bDatum2Clear.ToolTip"));
            bDatum2Clear.UseVisualStyleBackColor = true;
            bDatum2Clear.Click += new EventHandler(bDatum2Clear_Click);
            // 
            // tbDatum2Name
            // 
            resources.ApplyResources(tbDatum2Name, "tbDatum2Name");
            tbDatum2Name.Name = "tbDatum2Name";
            tbDatum2Name.ReadOnly = true;
            // 
            // gbDatum1
            // 
            resources.ApplyResources(gbDatum1, "gbDatum1");
            gbDatum1.Controls.Add(nudDatum1Points);
            gbDatum1.Controls.Add(lDatum1Points);
            gbDatum1.Controls.Add(ucDatum1Max);
            gbDatum1.Controls.Add(ucDatum1Min);
            gbDatum1.Controls.Add(bDatum1Set);
            gbDatum1.Controls.Add(tbDatum1Name);
            gbDatum1.Name = "gbDatum1";
            gbDatum1.TabStop = false;
            // 
            // nudDatum1Points
            // 
            resources.ApplyResources(nudDatum1Points, "nudDatum1Points");
            nudDatum1Points.Maximum = new decimal(new int[] { 50, 0, 0, 0 });
            nudDatum1Points.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
            nudDatum1Points.Name = "nudDatum1Points";
            toolTip1.SetToolTip(nudDatum1Points, resources.GetString("nudDatum1Points.ToolTip"));
            nudDatum1Points.Value = new decimal(new int[] { 10, 0, 0, 0 });
            // 
            // lDatum1Points
            // 
            resources.ApplyResources(lDatum1Points, "lDatum1Points");
            lDatum1Points.Name = "lDatum1Points";
            // 
            // ucDatum1Max
            // 
            resources.ApplyResources(ucDatum1Max, "ucDatum1Max");
            ucDatum1Max.Name = "ucDatum1Max";
            ucDatum1Max.Prompt = "Maximum";
            ucDatum1Max.Separation = 51;
            toolTip1.SetToolTip(ucDatum1Max, resources.GetString("ucDatum1Max.ToolTip"));
            ucDatum1Max.Value = double.NaN;
            // 
            // ucDatum1Min
            // 
            resources.ApplyResources(ucDatum1Min, "ucDatum1Min");
            ucDatum1Min.Name = "ucDatum1Min";
            ucDatum1Min.Prompt = "Minimum";
            ucDatum1Min.Separation = 51;
            toolTip1.SetToolTip(ucDatum1Min, resources.GetString("ucDatum1Min.ToolTip"));
            ucDatum1Min.Value = double.NaN;
            // 
            // bDatum1Set
            // 
            resources.ApplyResources(bDatum1Set, "bDatum1Set");
            bDatum1Set.Name = "bDatum1Set";
            toolTip1.SetToolTip(bDatum1Set, resources.GetString("bDatum1Set.ToolTip"));
            bDatum1Set.UseVisualStyleBackColor = true;
            bDatum1Set.Click += new EventHandler(bDatum1Set_Click);
            // 
            // tbDatum1Name
            // 
            resources.ApplyResources(tbDatum1Name, "tbDatum1Name");
            tbDatum1Name.Name = "tbDatum1Name";
            tbDatum1Name.ReadOnly = true;
            // 
            // tpOutputs
            // 
            tpOutputs.Controls.Add(tvOutputDatums);
            tpOutputs.Controls.Add(pOutputDatums);
            resources.ApplyResources(tpOutputs, "tpOutputs");
            tpOutputs.Name = "tpOutputs";
            // 
            // tvOutputDatums
            // 
            resources.ApplyResources(tvOutputDatums, "tvOutputDatums");
            tvOutputDatums.HideSelection = false;
            tvOutputDatums.Name = "tvOutputDatums";
            tvOutputDatums.DoubleClick += new EventHandler(tvOutputDatums_DoubleClick);
            tvOutputDatums.AfterSelect += new TreeViewEventHandler(tvOutputDatums_AfterSelect);
            // 
            // pOutputDatums
            // 
            pOutputDatums.Controls.Add(gbPlotOptions);
            pOutputDatums.Controls.Add(gbSelectedOutputs);
            resources.ApplyResources(pOutputDatums, "pOutputDatums");
            pOutputDatums.Name = "pOutputDatums";
            // 
            // gbPlotOptions
            // 
            resources.ApplyResources(gbPlotOptions, "gbPlotOptions");
            gbPlotOptions.Controls.Add(cbShowErrors);
            gbPlotOptions.Controls.Add(cbNewTab);
            gbPlotOptions.Controls.Add(cbNormalise);
            gbPlotOptions.Controls.Add(cbMultiGraph);
            gbPlotOptions.Controls.Add(bGenerate);
            gbPlotOptions.Name = "gbPlotOptions";
            gbPlotOptions.TabStop = false;
            // 
            // cbShowErrors
            // 
            resources.ApplyResources(cbShowErrors, "cbShowErrors");
            cbShowErrors.Checked = true;
            cbShowErrors.CheckState = CheckState.Checked;
            cbShowErrors.Name = "cbShowErrors";
            toolTip1.SetToolTip(cbShowErrors, resources.GetString("cbShowErrors.ToolTip"));
            cbShowErrors.UseVisualStyleBackColor = true;
            // 
            // cbNewTab
            // 
            resources.ApplyResources(cbNewTab, "cbNewTab");
            cbNewTab.Name = "cbNewTab";
            toolTip1.SetToolTip(cbNewTab, resources.GetString("cbNewTab.ToolTip"));
            cbNewTab.UseVisualStyleBackColor = true;
            // 
            // cbNormalise
            // 
            resources.ApplyResources(cbNormalise, "cbNormalise");
            cbNormalise.Name = "cbNormalise";
            toolTip1.SetToolTip(cbNormalise, resources.GetString("cbNormalise.ToolTip"));
            cbNormalise.UseVisualStyleBackColor = true;
            // 
            // cbMultiGraph
            // 
            resources.ApplyResources(cbMultiGraph, "cbMultiGraph");
            cbMultiGraph.Name = "cbMultiGraph";
            toolTip1.SetToolTip(cbMultiGraph, resources.GetString("cbMultiGraph.ToolTip"));
            cbMultiGraph.UseVisualStyleBackColor = true;
            // 
            // bGenerate
            // 
            resources.ApplyResources(bGenerate, "bGenerate");
            bGenerate.Name = "bGenerate";
            toolTip1.SetToolTip(bGenerate, resources.GetString("bGenerate.ToolTip"));
            bGenerate.UseVisualStyleBackColor = true;
            bGenerate.Click += new EventHandler(bGenerate_Click);
            // 
            // gbSelectedOutputs
            // 
            gbSelectedOutputs.Controls.Add(bClear);
            gbSelectedOutputs.Controls.Add(bAdd);
            gbSelectedOutputs.Controls.Add(bRemove);
            gbSelectedOutputs.Controls.Add(lbOutputs);
            resources.ApplyResources(gbSelectedOutputs, "gbSelectedOutputs");
            gbSelectedOutputs.Name = "gbSelectedOutputs";
            gbSelectedOutputs.TabStop = false;
            // 
            // bClear
            // 
            resources.ApplyResources(bClear, "bClear");
            bClear.Name = "bClear";
            toolTip1.SetToolTip(bClear, resources.GetString("bClear.ToolTip"));
            bClear.UseVisualStyleBackColor = true;
            bClear.Click += new EventHandler(bClear_Click);
            // 
            // bAdd
            // 
            resources.ApplyResources(bAdd, "bAdd");
            bAdd.Name = "bAdd";
            toolTip1.SetToolTip(bAdd, resources.GetString("bAdd.ToolTip"));
            bAdd.UseVisualStyleBackColor = true;
            bAdd.Click += new EventHandler(bAdd_Click);
            // 
            // bRemove
            // 
            resources.ApplyResources(bRemove, "bRemove");
            bRemove.Name = "bRemove";
            toolTip1.SetToolTip(bRemove, resources.GetString("bRemove.ToolTip"));
            bRemove.UseVisualStyleBackColor = true;
            bRemove.Click += new EventHandler(bRemove_Click);
            // 
            // lbOutputs
            // 
            resources.ApplyResources(lbOutputs, "lbOutputs");
            lbOutputs.FormattingEnabled = true;
            lbOutputs.Name = "lbOutputs";
            lbOutputs.SelectionMode = SelectionMode.MultiExtended;
            lbOutputs.SelectedIndexChanged += new EventHandler(lbOutputs_SelectedIndexChanged);
            // 
            // pCloseTrends
            // 
            resources.ApplyResources(pCloseTrends, "pCloseTrends");
            pCloseTrends.Name = "pCloseTrends";
            toolTip1.SetToolTip(pCloseTrends, resources.GetString("pCloseTrends.ToolTip"));
            pCloseTrends.MouseLeave += new EventHandler(pCloseTrends_MouseLeave);
            pCloseTrends.Click += new EventHandler(pCloseTrends_Click);
            pCloseTrends.MouseDown += new MouseEventHandler(pCloseTrends_MouseDown);
            pCloseTrends.MouseEnter += new EventHandler(pCloseTrends_MouseEnter);
            pCloseTrends.MouseUp += new MouseEventHandler(pCloseTrends_MouseUp);
            // 
            // gbTrends
            // 
            gbTrends.Controls.Add(pCloseTrends);
            gbTrends.Controls.Add(tcTrends);
            resources.ApplyResources(gbTrends, "gbTrends");
            gbTrends.Name = "gbTrends";
            gbTrends.TabStop = false;
            // 
            // TrendCtrl
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(gbTrends);
            MinimumSize = new Size(400, 351);
            Name = "TrendCtrl";
            tcTrends.ResumeLayout(false);
            tpInputs.ResumeLayout(false);
            pInputs.ResumeLayout(false);
            gbDatum2.ResumeLayout(false);
            gbDatum2.PerformLayout();
            ((ISupportInitialize)nudDatum2Points).EndInit();
            gbDatum1.ResumeLayout(false);
            gbDatum1.PerformLayout();
            ((ISupportInitialize)nudDatum1Points).EndInit();
            tpOutputs.ResumeLayout(false);
            pOutputDatums.ResumeLayout(false);
            gbPlotOptions.ResumeLayout(false);
            gbPlotOptions.PerformLayout();
            gbSelectedOutputs.ResumeLayout(false);
            gbTrends.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
