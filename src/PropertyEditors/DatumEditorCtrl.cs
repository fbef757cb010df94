/*
 * Shows a tree of datums as indented rows of a DataGridView and lets the user edit their values
 * per key. Column 0 holds expand/collapse icons, column 1 the indented name, and each later column
 * is a clone of the cValues template tagged with one key object. SetGrid rebuilds every row from
 * _rootCollection, the filter and the edit mode, and each row's Tag holds a DatumRow linking that
 * grid row to its datum. Typed values run through CellValidating, CellValueValid and CellValidated
 * into CellValueChanged, which writes the datum; datum changes come back through DatumRow
 * callbacks into SetDatumValue and SetCellValue. List datums are edited on a working copy in an
 * overlay panel that is written back when the panel closes, and _inGridUpdate stops validation and
 * callbacks while a rebuild runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Downstream.Properties;
using Bitmap = System.Drawing.Bitmap;
using Color = System.Drawing.Color;
using DataGridView = System.Windows.Forms.DataGridView;
using DataGridViewAutoSizeColumnMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode;
using DataGridViewCell = System.Windows.Forms.DataGridViewCell;
using DataGridViewCellCancelEventArgs = System.Windows.Forms.DataGridViewCellCancelEventArgs;
using DataGridViewCellEventArgs = System.Windows.Forms.DataGridViewCellEventArgs;
using DataGridViewCellFormattingEventArgs = System.Windows.Forms.DataGridViewCellFormattingEventArgs;
using DataGridViewCellMouseEventArgs = System.Windows.Forms.DataGridViewCellMouseEventArgs;
using DataGridViewCellStyle = System.Windows.Forms.DataGridViewCellStyle;
using DataGridViewCellValidatingEventArgs = System.Windows.Forms.DataGridViewCellValidatingEventArgs;
using DataGridViewColumn = System.Windows.Forms.DataGridViewColumn;
using DataGridViewComboBoxCell = System.Windows.Forms.DataGridViewComboBoxCell;
using DataGridViewContentAlignment = System.Windows.Forms.DataGridViewContentAlignment;
using DataGridViewEditingControlShowingEventArgs = System.Windows.Forms.DataGridViewEditingControlShowingEventArgs;
using DataGridViewImageCell = System.Windows.Forms.DataGridViewImageCell;
using DataGridViewImageCellLayout = System.Windows.Forms.DataGridViewImageCellLayout;
using DataGridViewRow = System.Windows.Forms.DataGridViewRow;
using DataGridViewSelectionMode = System.Windows.Forms.DataGridViewSelectionMode;
using DataGridViewTextBoxColumn = System.Windows.Forms.DataGridViewTextBoxColumn;
using EventArgs = System.EventArgs;
using Keys = System.Windows.Forms.Keys;
using UserControl = System.Windows.Forms.UserControl;


// ReSharper disable CheckNamespace
namespace BelneLia.Ethylene.Downstream.PropertyEditors
// ReSharper restore CheckNamespace
{
    public class DatumEditorCtrl : UserControl
    {
        /// <summary>
        /// Supplies the keys, current key, composition mode, solver setting, solver datums and
        /// dirty flag. Once a root collection is shown, many handlers use it without a null check.
        /// </summary>
        private FlowsheetModel _flowsheetModel;
        /// <summary>
        /// The collection whose children become the top-level rows. When it is null, SetGrid leaves
        /// the grid empty.
        /// </summary>
        private DatumCollection _rootCollection;
        /// <summary>
        /// When true, SetGrid adds one column per displayable key with the primary key first, and
        /// that primary column is read-only. Otherwise only the _selectedKey column is shown.
        /// </summary>
        private bool _multiKey;
        /// <summary>
        /// Key of the column the user last picked. It is kept equal to the model's CurrentKey by
        /// SetCurrentCell and header clicks, and in single-key mode it is the only column shown.
        /// </summary>
        private object _selectedKey;
        /// <summary>
        /// Filled lazily from the model's CurrentKey by the PrimaryKey getter, except in Analysis
        /// mode.
        /// </summary>
        private object _primaryKey;
        private DisplayMode _currentDisplayMode;
        /// <summary>
        /// Decides which key types get columns and which datum behaviours may be edited.
        /// </summary>
        private EditModes _currentEditMode = EditModes.Configuration;
        /// <summary>
        /// Rebuilt by BuildDisplayKeyList at the start of every SetGrid. It is used only for the
        /// HideIdentical comparison across keys.
        /// </summary>
        private KeyCollection _displayKeys;
        private EditorFilter _filter = EditorFilter.All;
        /// <summary>
        /// True while SetGrid rebuilds the grid. Validation, commits, SetDatumValue and the
        /// SelectionChanged handler all do nothing while it is set, so the half-built grid is never
        /// written back to the datums.
        /// </summary>
        private bool _inGridUpdate;
        /// <summary>
        /// Sentinel for the root collection: Row is null so insertion starts at row 0, and
        /// IndentCount is -1 so top-level rows get indent 0.
        /// </summary>
        private DatumRow _rootDatumRow;
        /// <summary>
        /// Collections whose children are currently inserted. InsertDatumsInGrid checks it during a
        /// rebuild, so a SetGrid after ClearGrid(false) restores the user's expansions.
        /// </summary>
        private readonly List<DatumCollection> _expandedDatums = new List<DatumCollection>();
        
        /// <summary>
        /// The transparent variants and the blank image go into icon cells. Report also maps the
        /// two opaque variants to "+" and "-".
        /// </summary>
        private Bitmap _blankBitmap = Resources.Blank;
        private Bitmap _collapsedBitmap = Resources.Collapsed;
        private Bitmap _collapsedTransparentBitmap = Resources.CollapsedT;
        private Bitmap _expandedBitmap = Resources.Expanded;
        private Bitmap _expandedTransparentBitmap = Resources.ExpandedT;

        /// <summary>
        /// Header toggle state read by ExpandContractAll. While it equals ExpandAll,
        /// InsertDatumsInGrid recurses into every child collection.
        /// </summary>
        private Expansions _expansion = Expansions.UserDefined;

        /// <summary>
        /// State of the overlay list editor. _listValues is a cloned working copy of the value of
        /// _listDatum at _listKey. It goes back into the datum only when SetListEditor closes the
        /// editor.
        /// </summary>
        private DownstreamBaseGridCtrl _gridCtrl;
        private BaseParameterDatum _listDatum;
        private CompositionDataCollection _listValues;
        private object _listKey;

        /// <summary>
        /// The last current cell that lay in a key column, or null. Its name cell and column header
        /// are highlighted. Clicks in the icon or name columns return to its column.
        /// </summary>
        private DataGridViewCell _currentCell;

        /// <summary>
        /// _inPaste is set while GridSupport.PasteCells runs, so each pasted cell is validated and
        /// committed in dgvDatums_CellValueChanged. _handlingPaste blocks re-entry when that
        /// handler's own writes raise CellValueChanged again.
        /// </summary>
        private bool _inPaste;
        private bool _handlingPaste;

        private IContainer components;
        private DataGridView dgvDatums;
        private EditorPanel pListValues;
        private System.Windows.Forms.DataGridViewImageColumn dataGridViewImageColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.TextBox tbDatumDetails;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel3;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel4;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// The designer adds cIcons, cDatumName and cValues as columns 0, 1 and 2, and the code
        /// depends on those indices. SetGrid removes every column past index 1, cValues included,
        /// and AddColumn adds clones of cValues instead.
        /// </summary>
        private System.Windows.Forms.DataGridViewImageColumn cIcons;
        private DataGridViewTextBoxColumn cDatumName;
        private DataGridViewTextBoxColumn cValues;

        /// <summary>
        /// Swaps in a DataGridViewColumnHeaderIconCell so the expand and contract code can cast the
        /// header and set its Image. The "+" and expand tooltip match the starting UserDefined
        /// state.
        /// </summary>
        public DatumEditorCtrl()
        {
            InitializeComponent();

            cIcons.HeaderCell = new DataGridViewColumnHeaderIconCell();
            cIcons.HeaderText = "+";
            cIcons.ToolTipText = Resources.ClickToExpand;
            cIcons.HeaderCell.Style.BackColor = Color.White;
        }

        /// <summary>
        /// Raised after the description and status labels have been updated, from SetCurrentCell
        /// and from the grid's SelectionChanged handler.
        /// </summary>
        public event SelectedDatumChanged SelectedDatumChanged;
        private void OnSelectedDatumChanged()
        {
            SetDatumDescriptionText();
            if (SelectedDatumChanged != null)
            {
                SelectedDatumChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Finds the datum and key to describe. A single selected cell gives both. Otherwise a
        /// single selected row gives the datum and a single selected column gives the key, which
        /// covers the row and column selection modes of Plot and Trend. Labels show the name, the
        /// behaviour, the key and the datum's state for that key, or " " when a part is missing.
        /// </summary>
        private void SetDatumDescriptionText()
        {
            DatumRow datumRow = null;
            Datum datum = null;
            object key = null;
            if (dgvDatums.SelectedCells.Count == 1)
            {
                datumRow = dgvDatums.Rows[dgvDatums.SelectedCells[0].RowIndex].Tag as DatumRow;
                key = dgvDatums.Columns[dgvDatums.SelectedCells[0].ColumnIndex].Tag;
            }
            else
            {
                if (dgvDatums.SelectedRows.Count == 1)
                {
                    datumRow = dgvDatums.SelectedRows[0].Tag as DatumRow;
                }
                if (dgvDatums.SelectedColumns.Count == 1)
                {
                    key = dgvDatums.SelectedColumns[0].Tag;
                }
            }
            datum = datumRow != null ? datumRow.Datum : null;
            tbDatumDetails.Text = datumRow != null ? datumRow.Datum.Description : string.Empty;

            // Suspended so the four label changes cause a single layout pass in ResumeLayout.
            statusStrip1.SuspendLayout();
            try
            {
                toolStripStatusLabel1.Text = datum != null ? datum.Name : " ";
                toolStripStatusLabel2.Text = datum != null && datum is BaseParameterDatum ? (datum as BaseParameterDatum).Behaviour.ToString() : " ";
                toolStripStatusLabel3.Text = key != null ? key.ToString() : " ";
                toolStripStatusLabel4.Text = datum != null && key != null ? datum.GetDatumState(key).ToString() : " ";
            }
            finally
            {
                statusStrip1.ResumeLayout(true);
            }
        }

        /// <summary>
        /// Filter flags are combined bitwise. Changing them rebuilds the grid so rows are re-tested
        /// by InsertDatumRow.
        /// </summary>
        public EditorFilter Filter
        {
            get { return _filter; }
            set
            {
                if (_filter != value)
                {
                    _filter = value;
                    SetGrid();
                }
            }
        }

        /// <summary>
        /// Each mode sets how the grid selects and whether it can be edited. Edit selects cells
        /// singly and allows editing. Plot selects whole rows, several at once, for SelectedDatums.
        /// Trend selects one whole column, which gives the key.
        /// </summary>
        public DisplayMode CurrentDisplayMode
        {
            get { return _currentDisplayMode; }
            set
            {
                if (_currentDisplayMode != value)
                {
                    _currentDisplayMode = value;
                    switch (_currentDisplayMode)
                    {
                        case DisplayMode.Edit:
                            dgvDatums.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                            dgvDatums.ReadOnly = false;
                            dgvDatums.MultiSelect = false;
                            break;
                        case DisplayMode.Plot:
                            dgvDatums.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                            dgvDatums.ReadOnly = true;
                            dgvDatums.MultiSelect = true;
                            // When switching into a row or column mode with nothing selected, the
                            // current cell's row or column is selected, so SelectedDatums and the
                            // description still have a target.
                            if ((dgvDatums.SelectedRows.Count == 0) && (dgvDatums.CurrentCell != null))
                            {
                                dgvDatums.Rows[dgvDatums.CurrentCell.RowIndex].Selected = true;
                            }
                            break;
                        case DisplayMode.Trend:
                            dgvDatums.SelectionMode = DataGridViewSelectionMode.FullColumnSelect;
                            dgvDatums.ReadOnly = true;
                            dgvDatums.MultiSelect = false;
                            if ((dgvDatums.SelectedColumns.Count == 0) && (dgvDatums.CurrentCell != null))
                            {
                                dgvDatums.Columns[dgvDatums.CurrentCell.ColumnIndex].Selected = true;
                            }
                            break;
                        default:
                            dgvDatums.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                            dgvDatums.ReadOnly = true;
                            dgvDatums.MultiSelect = false;
                            if ((dgvDatums.SelectedRows.Count == 0) && (dgvDatums.CurrentCell != null))
                            {
                                dgvDatums.Rows[dgvDatums.CurrentCell.RowIndex].Selected = true;
                            }
                            break;
                    }
                    // Re-applies each cell's own ReadOnly value from DatumCellIsReadOnly after the
                    // grid-wide flag has changed.
                    SetCellsReadOnly();
                }
            }
        }

        public EditModes CurrentEditMode
        {
            get { return _currentEditMode; }
            set
            {
                if (_currentEditMode != value)
                {
                    _currentEditMode = value;
                    // In Analysis mode the getter no longer refills _primaryKey from the model.
                    // Clearing it here triggers a rebuild through the PrimaryKey setter when it
                    // was set, and SetGrid then runs again.
                    if (_currentEditMode == EditModes.Analysis) PrimaryKey = null;
                    SetGrid();
                }
            }
        }
        /// <summary>
        /// Keeps the primary key plus every model key whose type matches the edit mode: ConfigKey
        /// for Configuration, ScenarioKey for Scenario, SolveKey for Analysis, EquationKey for
        /// EquationSolve. Design matches no type, so only the primary key is kept. Keys are
        /// compared by reference.
        /// </summary>
        private void BuildDisplayKeyList()
        {
            var keyList = new List<object>();
            if (_flowsheetModel != null)
            {
                foreach (var key in _flowsheetModel.Keys)
                {
                    if ((key == PrimaryKey) ||
                        (((key is ConfigKey) && (_currentEditMode == EditModes.Configuration)) ||
                        ((key is ScenarioKey) && (_currentEditMode == EditModes.Scenario)) ||
                        ((key is SolveKey) && (_currentEditMode == EditModes.Analysis)) ||
                        ((key is EquationKey) && (_currentEditMode == EditModes.EquationSolve))))
                    {
                        keyList.Add(key);
                    }
                }
            }
            // Used only by the HideIdentical checks in CanAddDatum and InsertDatumRow.
            _displayKeys = new KeyCollection(keyList);
        }

        public void RefreshGrid()
        {
            SetGrid();
        }

        /// <summary>
        /// Accepts only a key that tags one of the key columns, compared by reference. Any other
        /// key is ignored and _selectedKey stays as it was. In single-key mode that leaves only the
        /// shown key selectable.
        /// </summary>
        public object SelectedKey
        {
            get { return _selectedKey; }
            set
            {
                if (value != _selectedKey)
                {
                    foreach (DataGridViewColumn column in dgvDatums.Columns)
                    {
                        if ((column.Index > 1) && (column.Tag == value))
                        {
                            _selectedKey = value;
                            // Uses the current cell's row. With no current cell it falls back to
                            // row 0, or -1 for an empty grid, in which case the key is stored but
                            // no cell moves.
                            var rowIndex = dgvDatums.CurrentCell == null ? dgvDatums.Rows.Count > 0 ? 0 : -1 : dgvDatums.CurrentCell.RowIndex;
                            if (rowIndex == -1)
                            {
                                return;
                            }
                            // Setting CurrentCell raises CurrentCellChanged, so SetCurrentCell
                            // updates the highlight and the model's CurrentKey.
                            dgvDatums.CurrentCell = dgvDatums[column.Index, rowIndex];
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The setter compares by reference and rebuilds only on a change. The getter may assign
        /// _primaryKey as a side effect.
        /// </summary>
        public object PrimaryKey
        {
            get
            {
                if ((_primaryKey == null) && (_flowsheetModel != null) && (_currentEditMode != EditModes.Analysis))
                {
                    _primaryKey = _flowsheetModel.CurrentKey;
                }
                return _primaryKey;
            }
            set
            {
                if (_primaryKey != value)
                {
                    _primaryKey = value;
                    SetGrid();
                }
            }
        }
        
        /// <summary>
        /// Changing it does not rebuild the grid. It takes effect at the next SetGrid.
        /// </summary>
        public bool MultiKey
        {
            get { return _multiKey; }
            set { _multiKey = value; }
        }

        /// <summary>
        /// Seeds _selectedKey from the model's CurrentKey but does not rebuild, so a RootCollection
        /// or RefreshGrid call has to follow.
        /// </summary>
        public FlowsheetModel FlowsheetModel
        {
            get { return _flowsheetModel; }
            set
            {
                _flowsheetModel = value;
                if (_flowsheetModel != null)
                {
                    _selectedKey = _flowsheetModel.CurrentKey;
                }
            }
        }
        /// <summary>
        /// Builds a new collection of leaf datums. A single selected cell contributes its row;
        /// otherwise every selected row contributes. Returns null when nothing is selected or
        /// nothing was collected.
        /// </summary>
        public DatumCollection SelectedDatums
        {
            get
            {
                if ((dgvDatums.SelectedRows.Count > 0) || (_currentCell != null))
                {
                    var result = new DatumCollection("SelectedDatums", "Selected datums", "Selected datums", null, _flowsheetModel);
                    DatumRow datumRow;
                    if (dgvDatums.SelectedCells.Count == 1)
                    {
                        datumRow = dgvDatums.Rows[dgvDatums.SelectedCells[0].RowIndex].Tag as DatumRow;
                        AddSelectedDatums(result, datumRow);
                    }
                    else
                    {
                        foreach (DataGridViewRow row in dgvDatums.SelectedRows)
                        {
                            datumRow = (DatumRow)row.Tag;
                            if ((datumRow != null) && (datumRow.Datum != null))
                            {
                                AddSelectedDatums(result, datumRow);
                            }
                        }
                    }
                    return result.Count <= 0 ? null : result;
                }
                return null;
            }
        }
        /// <summary>
        /// A leaf row adds its own datum. An expanded collection row adds its shown direct leaf
        /// children and recurses into its expanded child collections. Collapsed collections add
        /// nothing.
        /// </summary>
        private void AddSelectedDatums(DatumCollection result, DatumRow datumRow)
        {
            if (datumRow.CanExpand)
            {
                if (datumRow.IsExpanded)
                {
                    // Scans the subtree below the collection row and stops at the first row whose
                    // indent is not deeper. Example: collection at row 3 with indent 0, leaf A at
                    // 4 (indent 1), expanded B at 5 (indent 1), leaf C at 6 (indent 2), and row 7
                    // at indent 0. A is added, the recursion into B adds C, row 6 is skipped here,
                    // and the scan stops at 7.
                    for (int i = datumRow.Row.Index + 1; i < dgvDatums.Rows.Count; i++)
                    {
                        var row = (DatumRow)dgvDatums.Rows[i].Tag;
                        if (row.IndentCount <= datumRow.IndentCount)
                        {
                            break;
                        }
                        if (row.IndentCount > datumRow.IndentCount + 1)
                        {
                            continue;
                        }
                        if (row.CanExpand)
                        {
                            if (row.IsExpanded)
                            {
                                AddSelectedDatums(result, row);
                            }
                        }
                        else
                        {
                            result.AddDatum(row.Datum);
                        }
                    }
                }
            }
            else
            {
                result.AddDatum(datumRow.Datum);
            }
        }

        /// <summary>
        /// After the rebuild, when the current cell sits in the icon or name column, it moves to
        /// the first key column of row 0. This condition reads CurrentCell.ColumnIndex.
        /// </summary>
        public DatumCollection RootCollection
        {
            get { return _rootCollection; }
            set
            {
                _rootCollection = value;
                SetGrid();
                if ((dgvDatums.Columns.Count > 2) && (dgvDatums.Rows.Count > 0) && (dgvDatums.CurrentCell.ColumnIndex < 2))
                {
                    dgvDatums.CurrentCell = dgvDatums[2, 0];
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch while keeping the user's place. The selected cell's
        /// position is read first and clamped to the new grid at the end. Any open list editor is
        /// committed, rows are cleared while expansions are remembered, every key column is
        /// dropped, the key columns are re-added, and the rows are inserted again.
        /// </summary>
        private void SetGrid()
        {
            try
            {
                BuildDisplayKeyList();
                _inGridUpdate = true;
                int preferredRow = 0;
                int preferredColumn = 0;
                if ((dgvDatums.SelectedCells.Count > 0) && (dgvDatums.SelectedCells[0] != null))
                {
                    preferredRow = dgvDatums.SelectedCells[0].RowIndex;
                    preferredColumn = dgvDatums.SelectedCells[0].ColumnIndex;
                }
                // Closes and commits the overlay list editor before the rows it belongs to are
                // removed.
                SetListEditor(null, null);
                ClearGrid(false);
                while (dgvDatums.Columns.Count > 2)
                {
                    dgvDatums.Columns.RemoveAt(dgvDatums.Columns.Count - 1);
                }
                if (_rootCollection == null)
                {
                    return;
                }
                // In single-key mode the one column uses _selectedKey, falling back to the primary
                // key. With neither, the grid keeps no key column and no rows.
                if (!MultiKey)
                {
                    if (_selectedKey == null)
                    {
                        _selectedKey = PrimaryKey;
                    }
                    if (_selectedKey == null)
                    {
                        return;
                    }
                    AddColumn(_selectedKey);
                }
                else
                {
                    // Multi-key columns follow the same key-type rule as BuildDisplayKeyList, with
                    // the primary key always first.
                    AddColumn(PrimaryKey);
                    foreach (var key in _flowsheetModel.Keys)
                    {
                        if ((key != PrimaryKey) && ((key is ConfigKey && _currentEditMode == EditModes.Configuration) ||
                            (key is ScenarioKey && _currentEditMode == EditModes.Scenario) ||
                            (key is SolveKey && _currentEditMode == EditModes.Analysis) ||
                            (key is EquationKey && _currentEditMode == EditModes.EquationSolve)))
                        {
                            AddColumn(key);
                        }
                    }
                }
                // The root row's Datum setter subscribes to the root collection's change callback.
                // Its DatumEditorCtrl is set after insertion so that callback can reach
                // SetDatumValue.
                _rootDatumRow = new DatumRow
                {
                    Row = null,
                    Datum = _rootCollection,
                    IndentCount = -1,
                    IsExpanded = true
                };
                InsertDatumsInGrid(_rootDatumRow);
                _rootDatumRow.DatumEditorCtrl = this;
                DatumRow dr = null;
                // Solver datums missing from the root are inserted at row 0 with indent 0. The
                // setting datum goes in second, so it ends above the state datum. The Datum setter
                // subscribes only for collections, so CreateChangeHandler subscribes these rows
                // directly.
                if ((_rootCollection != null) && (!_rootCollection.Contains(_flowsheetModel.LastSolverStateDatum)))
                {
                    dr = InsertDatumRow(_flowsheetModel.LastSolverStateDatum, 0, 0);
                    if (dr != null)
                    {
                        dr.CreateChangeHandler();
                    }
                }
                if ((_rootCollection != null) && (!_rootCollection.Contains(_flowsheetModel.LastSolverSettingDatum)))
                {
                    dr = InsertDatumRow(_flowsheetModel.LastSolverSettingDatum, 0, 0);
                    if (dr != null)
                    {
                        dr.CreateChangeHandler();
                    }
                }
                // Clamps the remembered position to the rebuilt grid. Example: row 40 was selected
                // and the filter now leaves 12 rows, so row 11 becomes current. With no rows the
                // index becomes -1 and no cell is set.
                if (preferredRow >= dgvDatums.Rows.Count)
                {
                    preferredRow = dgvDatums.Rows.Count - 1;
                }
                if (preferredColumn >= dgvDatums.Columns.Count)
                {
                    preferredColumn = dgvDatums.Columns.Count - 1;
                }
                if ((preferredRow > -1) && (preferredColumn > -1))
                {
                    dgvDatums.CurrentCell = dgvDatums[preferredColumn, preferredRow];
                }
            }
            finally
            {
                // Runs on the early returns too, so the flag never stays set.
                _inGridUpdate = false;
            }
        }
        /// <summary>
        /// A full clear, which also forgets which collections were expanded.
        /// </summary>
        public void ClearGrid()
        {
            ClearGrid(true);
        }
        /// <summary>
        /// Each DatumRow is detached before its grid row is removed. Clear drops its datum
        /// subscription, so later datum events never reach a removed row.
        /// </summary>
        public void ClearGrid(bool clearExpansionList)
        {
            ListControlClose();

            if (clearExpansionList) _expandedDatums.Clear();
            foreach (DataGridViewRow row in dgvDatums.Rows)
            {
                var datumRow = (DatumRow)row.Tag;
                row.Tag = null;
                if (datumRow != null)
                {
                    datumRow.Clear();
                }
            }
            if (_rootDatumRow != null)
            {
                _rootDatumRow.Clear();
                _rootDatumRow = null;
            }
            dgvDatums.Rows.Clear();
        }

        /// <summary>
        /// The clone keeps the template's style: right-aligned values, Khaki selection and no
        /// sorting. The Tag set here is how every other method maps a column to its key. A null key
        /// adds nothing.
        /// </summary>
        private void AddColumn(object key)
        {
            if (key == null)
            {
                return;
            }
            var dataGridViewColumn = (DataGridViewTextBoxColumn)cValues.Clone();
            // Each key column needs its own heading and its place at the end (Mono's Clone shares
            // the template's heading and copies its display index).
            dataGridViewColumn.HeaderCell = new System.Windows.Forms.DataGridViewColumnHeaderCell();
            dataGridViewColumn.HeaderText = key.ToString();
            dataGridViewColumn.Tag = key;
            dataGridViewColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgvDatums.Columns.Add(dataGridViewColumn);
            // Makes the display order follow the order of addition, so the primary key column
            // comes first in multi-key mode.
            dataGridViewColumn.DisplayIndex = dataGridViewColumn.Index;
        }

        /// <summary>
        /// Inserts the shown children of a collection row directly below it and returns the index
        /// just after the last inserted row, nested rows included. Example: parent at row 5 with
        /// leaf A, remembered collection B holding two leaves, and leaf C. A goes in at 6, B at 7
        /// with its leaves at 8 and 9, C at 10, and 11 is returned.
        /// </summary>
        private int InsertDatumsInGrid(DatumRow datumRow)
        {
            var collection = datumRow.Datum as DatumCollection;
            if (collection == null)
            {
                return 0;
            }
            // The root sentinel has no grid row, so its children start at row 0.
            int rowIndex = datumRow.Row == null ? 0 : datumRow.Row.Index + 1;
            try
            {
                foreach (Datum datum in collection.DatumList)
                {
                    DatumRow row = InsertDatumRow(datum, rowIndex, datumRow.IndentCount + 1);
                    if (row != null)
                    {
                        if (datum is DatumCollection)
                        {
                            // Child collections are expanded only under ExpandAll or when
                            // remembered. A collapsed child takes one row. A rejected child (null
                            // result) takes no row and does not advance the index.
                            if ((_expansion == Expansions.ExpandAll) || (_expandedDatums.Contains(datum as DatumCollection)))
                            {
                                rowIndex = InsertDatumsInGrid(row);
                                // The icon was set while the row was still collapsed, so it is
                                // redrawn after the recursion.
                                SetRowImage(row);
                            }
                            else
                            {
                                rowIndex++;
                            }
                        }
                        else
                        {
                            rowIndex++;
                        }
                    }
                }
            }
            finally
            {
                // Runs even when no child was shown, so the collection is remembered and its row
                // counts as expanded.
                if (!_expandedDatums.Contains(collection))
                {
                    _expandedDatums.Add(collection);
                }
                datumRow.IsExpanded = true;
            }
            return rowIndex;
        }

        /// <summary>
        /// True when every bit of filter is set in _filter and every bit of requiredBehaviour is
        /// set in the datum's behaviour. The datum is cast to BaseParameterDatum.
        /// </summary>
        private bool CanAddDatum(Datum datum, EditorFilter filter, DatumBehaviour requiredBehaviour)
        {
            return ((_filter & filter) == filter) && ((((BaseParameterDatum)datum).Behaviour & requiredBehaviour) == requiredBehaviour);
        }

        /// <summary>
        /// A collection passes when any descendant passes, so an empty collection is hidden. A leaf
        /// is rejected under HideIdentical when its values across the display keys agree within
        /// 1e-6. Otherwise it passes when any one filter and behaviour pair matches; for example,
        /// an Outputs-only filter admits a datum whose behaviour includes Output.
        /// </summary>
        private bool CanAddDatum(Datum datum)
        {
            var collection = datum as DatumCollection;
            if (collection != null)
            {
                foreach (Datum childDatum in collection.DatumList)
                {
                    if (CanAddDatum(childDatum))
                    {
                        return true;
                    }
                }
                return false;
            }
            if (((_filter & EditorFilter.HideIdentical) == EditorFilter.HideIdentical) && (datum.HasIdenticalKeyValues(1e-6, _displayKeys)))
            {
                return false;
            }
            return CanAddDatum(datum, EditorFilter.DesignTime, DatumBehaviour.DesignTime) || 
                CanAddDatum(datum, EditorFilter.Configurable, DatumBehaviour.Configurable) || 
                CanAddDatum(datum, EditorFilter.CalculatedInput, DatumBehaviour.CalculatedInput) || 
                CanAddDatum(datum, EditorFilter.Intermediate, DatumBehaviour.Intermediate) || 
                CanAddDatum(datum, EditorFilter.Outputs, DatumBehaviour.Output) || 
                CanAddDatum(datum, EditorFilter.Schedulable, DatumBehaviour.Schedulable);
        }

        /// <summary>
        /// Returns null without inserting anything when the datum is rejected, and callers rely on
        /// that to keep their row index.
        /// </summary>
        private DatumRow InsertDatumRow(Datum datum, int rowIndex, int indentCount)
        {
            if (datum == null)
            {
                return null;
            }
            // A lumped list datum is shown only in Lumped composition mode and a non-lumped one
            // only in Full mode.
            if ((datum.TypeOfDatum & DatumType.List) == DatumType.List)
            {
                if ((datum as BaseParameterDatum).IsLumped && FlowsheetModel.CompositionMode != CompositionMode.Lumped)
                {
                    return null;
                }
                if (!(datum as BaseParameterDatum).IsLumped && FlowsheetModel.CompositionMode != CompositionMode.Full)
                {
                    return null;
                }
            }
            // With only some filter flags set, the behaviour test applies. With all of them set,
            // only the HideIdentical test can hide a datum.
            if ((_filter & EditorFilter.All) != EditorFilter.All)
            {
                if (!CanAddDatum(datum))
                {
                    return null;
                }
            }
            else if (((_filter & EditorFilter.HideIdentical) == EditorFilter.HideIdentical) && (datum.HasIdenticalKeyValues(1e-6, _displayKeys)))
            {
                return null;
            }
            
            // Inserting shifts every later row down, which is why callers track the returned
            // index.
            dgvDatums.Rows.Insert(rowIndex, 1);
            DataGridViewRow datumDataGridViewRow = dgvDatums.Rows[rowIndex];
            var datumRow = new DatumRow
            {
                DatumEditorCtrl = this,
                Datum = datum,
                IndentCount = indentCount,
                IsExpanded = false,
                Row = datumDataGridViewRow
            };
            // Every handler finds the datum through this Tag.
            datumDataGridViewRow.Tag = datumRow;

            // Each indent level adds "... ", so a datum at indent 2 reads "... ... Name".
            var datumName = new System.Text.StringBuilder();
            for (int count = 0; count < indentCount; count++)
            {
                datumName.Append("... ");
            }
            datumName.Append(datum.Name);
            // Non-list datums whose Units are a UnitSet with a non-empty external display unit get
            // that unit in brackets after the name.
            if ((datum.TypeOfDatum & DatumType.DimensionMask) != DatumType.List)
            {
                var baseParameterDatum = datum as BaseParameterDatum;
                if ((baseParameterDatum != null) && (baseParameterDatum.Units is UnitSet) && (baseParameterDatum.DisplayUnits != null) && (!string.IsNullOrEmpty(baseParameterDatum.DisplayUnits.ExternalUnit)))
                {
                    datumName.Append(" (" + baseParameterDatum.DisplayUnits.ExternalUnit + ")");
                }
            }

            dgvDatums[1, rowIndex].Value = datumName.ToString();
            dgvDatums[1, rowIndex].ToolTipText = datum.Description;
            // Multi-key mode fills every key column. Single-key mode fills only column 2 with
            // _selectedKey.
            if (MultiKey)
            {
                for (int colIndex = 2; colIndex < dgvDatums.Columns.Count; colIndex++)
                {
                    SetCellValue(datum, rowIndex, colIndex, dgvDatums.Columns[colIndex].Tag);
                }
            }
            else
            {
                SetCellValue(datum, rowIndex, 2, _selectedKey);
            }
            // Comes after SetCellValue because that call decides CanExpand, which selects the
            // icon.
            SetRowImage(datumRow);
            return datumRow;
        }

        /// <summary>
        /// Rows that are detached or removed (index below 0) are skipped. Leaves get the blank
        /// image; collections get the expanded or collapsed image.
        /// </summary>
        private void SetRowImage(DatumRow datumRow)
        {
            if ((datumRow == null) || (datumRow.Row == null) || (datumRow.Row.Index < 0))
            {
                return;
            }
            var rowIndex = datumRow.Row.Index;
            if (!datumRow.CanExpand)
            {
                dgvDatums[0, rowIndex].Value = _blankBitmap;
            }
            else if (datumRow.IsExpanded)
            {
                dgvDatums[0, rowIndex].Value = _expandedTransparentBitmap;
            }
            else
            {
                dgvDatums[0, rowIndex].Value = _collapsedTransparentBitmap;
            }
        }

        /// <summary>
        /// Skips the icon and name columns and null inputs. The datum's kind decides the cell:
        /// collections show empty text and mark the row expandable, list datums become image cells
        /// opened by click, and scalars show text or an enum combo box. The cell's ReadOnly is set
        /// last for every kind.
        /// </summary>
        private void SetCellValue(Datum datum, int rowIndex, int colIndex, object key)
        {
            if ((datum == null) || (key == null) || (rowIndex < 0) || (colIndex < 2))
            {
                return;
            }
            var datumRow = (DatumRow)dgvDatums.Rows[rowIndex].Tag;
            DataGridViewCell cell = dgvDatums[colIndex, rowIndex];
            if (datum is DatumCollection)
            {
                cell.Value = "";
                cell.ToolTipText = "";
                datumRow.CanExpand = true;
            }
            else if ((datum.TypeOfDatum & DatumType.DimensionMask) == DatumType.List)
            {
                // A list cell is replaced by an image cell only once. Later refreshes keep the
                // existing image cell.
                if (!(cell is DataGridViewImageCell))
                {
                    Bitmap bitmap = _collapsedTransparentBitmap;
                    cell = new DataGridViewImageCell { Value = bitmap, ImageLayout = DataGridViewImageCellLayout.Normal };
                    cell.ToolTipText = Resources.ClickToEdit;
                    dgvDatums[colIndex, rowIndex] = cell;
                }
                datumRow.CanExpand = false;
                // When the open list editor is showing this datum, its working copy is reloaded
                // from the datum and replaces what the editor holds.
                if (pListValues.Visible && (_gridCtrl != null) && (_listDatum == datum))
                {
                    _listValues = ((CompositionDataCollection)ParameterDatumSupport.GetDatumValue(_listDatum, _listKey)).CloneList();
                    _gridCtrl.SetComposition(_listValues);
                }
            }
            else
            {
                datumRow.CanExpand = false;
                // Only editable enum cells become combo boxes. Read-only enum cells keep plain
                // text.
                if ((datum is EnumScalarDatum) && (!(cell is DataGridViewComboBoxCell)) && (!DatumCellIsReadOnly(datum, key)))
                {
                    var scalarDatum = datum as EnumScalarDatum;
                    var datumComboBoxCell = new DataGridViewComboBoxCell();
                    foreach (var enumString in scalarDatum.EnumStrings)
                    {
                        datumComboBoxCell.Items.Add(enumString);
                    }
                    cell = datumComboBoxCell;
                    dgvDatums[colIndex, rowIndex] = cell;
                }
                // Unknown values show Resources.EmptyText. CellValueChanged treats that text as a
                // request for the default value.
                if (!datum.IsKnown(key))
                {
                    cell.Value = Resources.EmptyText;
                }
                else
                {
                    cell.Value = datum.GetFormattedEditText(key);
                }
            }
            cell.ReadOnly = DatumCellIsReadOnly(datum, key);
        }

        /// <summary>
        /// Refills the combo items from EnumStrings each time editing starts, so the list matches
        /// the datum at that moment.
        /// </summary>
        private void dgvDatums_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            var datumRow = dgvDatums.Rows[e.RowIndex].Tag as DatumRow;
            if (datumRow == null)
            {
                return;
            }
            Datum datum = datumRow.Datum;
            if (datum == null)
            {
                return;
            }
            DataGridViewCell cell = dgvDatums[e.ColumnIndex, e.RowIndex];
            if ((datum is EnumScalarDatum) && (cell is DataGridViewComboBoxCell))
            {
                var scalarDatum = datum as EnumScalarDatum;
                var comboBoxCell = cell as DataGridViewComboBoxCell;

                comboBoxCell.Items.Clear();
                foreach (var enumString in scalarDatum.EnumStrings)
                {
                    comboBoxCell.Items.Add(enumString);
                }
            }
        }

        /// <summary>
        /// Collections are always read-only. A datum's cell is editable only when it is
        /// UserEditable, its masked behaviour fits the edit mode, and the current solver setting is
        /// among its SupportedSolvers. In multi-key mode the primary key column is read-only too.
        /// </summary>
        private bool DatumCellIsReadOnly(Datum datum, object key)
        {
            var result = false;
            if (datum is DatumCollection)
            {
                result = true;
            }
            else
            {
                var pDatum = (BaseParameterDatum)datum;
                var behaviour = pDatum.Behaviour & DatumBehaviour.BehaviourMask;
                switch (CurrentEditMode)
                {
                    case EditModes.Design:
                        result = !pDatum.UserEditable || ((behaviour & DatumBehaviour.DesignTime) != DatumBehaviour.DesignTime);
                        break;
                    case EditModes.Configuration:
                        result = !pDatum.UserEditable || ((behaviour & DatumBehaviour.Configurable) != DatumBehaviour.Configurable);
                        break;
                    case EditModes.Scenario:
                    case EditModes.EquationSolve:
                        // Since && binds tighter than ||, this reads: read-only when not
                        // UserEditable, or when the behaviour has neither CalculatedInput nor
                        // Schedulable. A Schedulable-only datum is editable here.
                        result = !pDatum.UserEditable || ((behaviour & DatumBehaviour.CalculatedInput) != DatumBehaviour.CalculatedInput) && ((behaviour & DatumBehaviour.Schedulable) != DatumBehaviour.Schedulable);
                        break;
                    default:
                        result = true;
                        break;
                }
                // Under the LP optimiser the datum must list LP; under any other setting it must
                // list Sequential.
                if (_flowsheetModel.SolverSetting == SolverSetting.LPOptimiser)
                {
                    result = result || ((datum.SupportedSolvers & SupportedSolvers.LP) != SupportedSolvers.LP);
                }
                else
                {
                    result = result || ((datum.SupportedSolvers & SupportedSolvers.Sequential) != SupportedSolvers.Sequential);
                }
            }
            // Parsed as result || (MultiKey && key == PrimaryKey), comparing keys by reference.
            return result || MultiKey && key == PrimaryKey;
        }

        /// <summary>
        /// Colours only key-column cells of tagged rows. The background follows the cell's ReadOnly
        /// flag. The text colour takes the first match of unknown, error or warning state for the
        /// column's key, else the editable or read-only colour, and selected text gets the same
        /// colour.
        /// </summary>
        private void dgvDatums_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if ((e.ColumnIndex < 2) || (e.RowIndex < 0) || (dgvDatums.Rows[e.RowIndex].Tag == null))
            {
                return;
            }
            DataGridViewCell cell = dgvDatums[e.ColumnIndex, e.RowIndex];
            var datumRow = dgvDatums.Rows[e.RowIndex].Tag as DatumRow;
            if (datumRow == null)
            {
                return;
            }
            Datum datum = datumRow.Datum;
            object key = dgvDatums.Columns[e.ColumnIndex].Tag;

            var fontColor = DisplayColour.ReadOnly;
            var selectedColor = fontColor;
            if (cell.ReadOnly)
            {
                e.CellStyle.BackColor = DisplayColour.ReadOnlyBackground;
            }
            else
            {
                fontColor = selectedColor = DisplayColour.UserEditable;
                e.CellStyle.BackColor = DisplayColour.UserEditableBackground;
            }
            if (!datum.IsKnown(key))
            {
                fontColor = selectedColor = DisplayColour.Unknown;
            }
            else if (datum.HasState(key, DatumState.Error))
            {
                fontColor = selectedColor = DisplayColour.Error;
            }
            else if (datum.HasState(key, DatumState.Warning))
            {
                fontColor = selectedColor = DisplayColour.Warning;
            }
            e.CellStyle.ForeColor = fontColor;
            e.CellStyle.SelectionForeColor = selectedColor;
            // Tells the grid the cell value is already formatted, so it is shown as the text
            // SetCellValue put there.
            e.FormattingApplied = true;
        }

        /// <summary>
        /// Recomputes ReadOnly for every key cell of every tagged row.
        /// </summary>
        internal void SetCellsReadOnly()
        {
            foreach (DataGridViewRow row in dgvDatums.Rows)
            {
                var datumRow = row.Tag as DatumRow;
                if ((datumRow != null) && (datumRow.Datum != null))
                {
                    for (int colIndex = 2; colIndex < dgvDatums.Columns.Count; colIndex++)
                    {
                        dgvDatums[colIndex, row.Index].ReadOnly = DatumCellIsReadOnly(datumRow.Datum, dgvDatums.Columns[colIndex].Tag);
                    }
                }
            }
        }

        /// <summary>
        /// Reached from DatumRow change callbacks with the changed key. Skipped during rebuilds. A
        /// key without a column changes nothing.
        /// </summary>
        internal void SetDatumValue(DatumRow datumRow, object key)
        {
            if ((datumRow == null) || (key == null) || (_inGridUpdate))
            {
                return;
            }
            foreach (DataGridViewColumn col in dgvDatums.Columns)
            {
                if (col.Tag == key)
                {
                    var collection = datumRow.Datum as DatumCollection;
                    // For an expanded collection, the direct children are walked in collection
                    // order alongside the grid rows, and each child's cell for this key is
                    // updated. Children that have no row are passed over because the row's datum
                    // does not match.
                    if ((collection != null) && (datumRow.IsExpanded))
                    {
                        var rowIndex = 0;
                        // For the root the children may not start at row 0, so the first row
                        // holding one of its datums is located.
                        if ((datumRow == _rootDatumRow) && (collection.Count > 0))
                        {
                            for (; rowIndex < dgvDatums.Rows.Count; rowIndex++)
                            {
                                // For the root, the scan finds the row of the first shown child,
                                // skipping the solver rows that may be inserted above it.
                                if (collection.Contains(((DatumRow)dgvDatums.Rows[rowIndex].Tag).Datum))
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            rowIndex = datumRow.Row == null ? 0 : datumRow.Row.Index + 1;
                        }
                        foreach (Datum datum in collection.DatumList)
                        {
                            if (rowIndex >= dgvDatums.Rows.Count)
                            {
                                return;
                            }
                            if ((((DatumRow)dgvDatums.Rows[rowIndex].Tag).Datum == datum))
                            {
                                var indent = ((DatumRow)dgvDatums.Rows[rowIndex].Tag).IndentCount;
                                SetCellValue(datum, rowIndex, col.Index, key);
                                rowIndex++;
                                // Skips the descendants of the child just updated. Example: child
                                // at row 6 with indent 1, descendants at 7 and 8 with indent 2,
                                // next child at 9: the index moves to 7 and then past 7 and 8 to
                                // 9.
                                while ((rowIndex < dgvDatums.Rows.Count) && (((DatumRow)dgvDatums.Rows[rowIndex].Tag).IndentCount > indent))
                                {
                                    rowIndex++;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A leaf or collapsed collection refreshes only its own cell.
                        SetCellValue(datumRow.Datum, datumRow.Row.Index, col.Index, key);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Each removal pulls the next rows up, so every child, if shown, sits directly below the
        /// collection row. RemoveDatumRow removes nothing when the row there holds another datum,
        /// so hidden children are skipped. The collection is then forgotten, and so is every
        /// expanded descendant removed along the way.
        /// </summary>
        private void RemoveDatumsFromGrid(DatumRow datumRow)
        {
            var collection = datumRow.Datum as DatumCollection;
            if (collection == null)
            {
                return;
            }
            foreach (Datum datum in collection.DatumList)
            {
                if (datumRow.Row.Index + 1 >= dgvDatums.Rows.Count)
                {
                    break;
                }
                RemoveDatumRow(datum, datumRow.Row.Index + 1);
            }
            if (_expandedDatums.Contains(collection))
            {
                _expandedDatums.Remove(collection);
            }
            datumRow.IsExpanded = false;
        }

        /// <summary>
        /// An expanded subtree is removed before the row itself. The DatumRow is cleared so it
        /// drops its datum subscription.
        /// </summary>
        private void RemoveDatumRow(Datum datum, int rowIndex)
        {
            var row = (DatumRow)dgvDatums.Rows[rowIndex].Tag;
            if (row.Datum == datum)
            {
                if ((row.CanExpand) && (row.IsExpanded))
                {
                    RemoveDatumsFromGrid(row);
                }
                row.Clear();
                dgvDatums.Rows[rowIndex].Tag = null;
                dgvDatums.Rows.RemoveAt(rowIndex);
            }
        }
        /// <summary>
        /// When the name column is resized, the list panel's left edge moves just past the row
        /// headers, icons and names, so the overlay covers only the key columns. Its width runs to
        /// the grid's right edge minus one pixel.
        /// </summary>
        private void dgvDatums_ColumnWidthChanged(object sender, System.Windows.Forms.DataGridViewColumnEventArgs e)
        {
            if (e.Column.Index == 1)
            {
                // Left is assigned inside the expression and then used in the subtraction.
                var width = dgvDatums.Right - (pListValues.Left = dgvDatums.Left + dgvDatums.RowHeadersWidth + cIcons.Width + cDatumName.Width + 1) - 1;
                if (width > 0)
                {
                    pListValues.Width = width;
                }
            }
        }
        /// <summary>
        /// Keeps the overlay below the column headers and down to the grid's bottom.
        /// </summary>
        private void dgvDatums_ColumnHeadersHeightChanged(object sender, EventArgs e)
        {
            pListValues.Top = dgvDatums.Top + dgvDatums.ColumnHeadersHeight + 1;
            pListValues.Height = dgvDatums.Bottom - pListValues.Top - 1;
        }

        /// <summary>
        /// Always closes any open editor first. Then, when a row and a key are given and the datum
        /// is a list type, opens an editor for that pair. Called with two nulls, it only closes.
        /// </summary>
        private void SetListEditor(DatumRow datumRow, object key)
        {
            if (_gridCtrl != null)
            {
                pListValues.Controls.Remove(_gridCtrl);
                pListValues.DoOnControlRemoved(new System.Windows.Forms.ControlEventArgs(_gridCtrl));

                if (_listDatum != null)
                {
                    // The working copy is written back only when the editor was editable and the
                    // values differ from the datum's stored value. The model is then marked dirty.
                    if (!_gridCtrl.ReadOnly && _listValues != null && !_listValues.IsEqualTo((CompositionDataCollection)ParameterDatumSupport.GetDatumValue(_listDatum, _listKey)))
                    {
                        ParameterDatumSupport.SetDatumValue(_listDatum, _listKey, _listValues);
                        _flowsheetModel.IsDirty = true;
                    }
                    _listDatum = null;
                    _listValues = null;
                    _listKey = null;
                }
                _gridCtrl.Dispose();
                _gridCtrl = null;
            }
            // Closing always re-enables the grid that pListValues_MouseLeave may have disabled.
            pListValues.Visible = false;
            dgvDatums.Enabled = true;
            if ((key != null) && (datumRow != null) && ((datumRow.Datum.TypeOfDatum & DatumType.List) == DatumType.List))
            {
                _listDatum = (BaseParameterDatum)datumRow.Datum;
                GridType gridType;
                CompositionType componentListType;
                CompositionDataCollection lumpedMwList = null;
                bool isLumped = false;
                // The datum type selects the editor's grid type and composition type. Lumped
                // composition datums also pass that key's lumped molecular weights. Other list
                // types open no editor.
                if (_listDatum is MassFlowCompositionDatum)
                {
                    gridType = GridType.Composition;
                    componentListType = CompositionType.MassFlow;
                    isLumped = (_listDatum as MassFlowCompositionDatum).IsLumped;
                    if (isLumped)
                    {
                        lumpedMwList = ((MassFlowCompositionDatum)_listDatum).LumpedMolWeightDatum.GetKeyValue(key);
                    }
                }
                else if (_listDatum is MassFractionCompositionDatum)
                {
                    gridType = GridType.Composition;
                    componentListType = CompositionType.Percent;
                    isLumped = (_listDatum as MassFractionCompositionDatum).IsLumped;
                    if (isLumped)
                    {
                        lumpedMwList = ((MassFractionCompositionDatum)_listDatum).LumpedMolecularWeightDatum.GetKeyValue(key);
                    }
                }
                else if (_listDatum is MassFlowListDatum)
                {
                    gridType = GridType.Composition;
                    componentListType = CompositionType.MassFlow;
                    isLumped = (_listDatum as MassFlowListDatum).IsLumped;
                }
                else if (_listDatum is CompositionFractionListDatum)
                {
                    gridType = GridType.Composition;
                    componentListType = CompositionType.Percent;
                    isLumped = (_listDatum as CompositionFractionListDatum).IsLumped;
                }
                else if (_listDatum is CompositionListDatum)
                {
                    gridType = GridType.MolecularWeight;
                    componentListType = CompositionType.Percent;
                    isLumped = (_listDatum as CompositionListDatum).IsLumped;
                }
                else if (_listDatum is CompositionScalingListDatum)
                {
                    gridType = GridType.Factor;
                    componentListType = CompositionType.MassFlow;
                    isLumped = false;
                }
                else
                {
                    return;
                }
                _listKey = key;
                // Edits go to a clone, so the datum changes only when the editor closes.
                _listValues = ((CompositionDataCollection)ParameterDatumSupport.GetDatumValue(_listDatum, _listKey)).CloneList();
                _gridCtrl = new DownstreamBaseGridCtrl();
                _gridCtrl.DataGrid.MouseLeave += pListValues_MouseLeave;
                // Lets the editor close itself through the same commit path.
                _gridCtrl.OnCloseCalled = ListControlClose;
                _gridCtrl.InitialiseGrid(gridType, componentListType, componentListType, isLumped, lumpedMwList);
                _gridCtrl.SetComposition(_listValues);
                // The list editor uses its own rules and is read-only whenever the grid is, which
                // covers every display mode except Edit. Design mode also needs the primary key
                // column. The other modes need a non-primary column, and Scenario and
                // EquationSolve need the masked behaviour to be exactly Schedulable or exactly
                // CalculatedInput.
                var behaviour = _listDatum.Behaviour & DatumBehaviour.BehaviourMask;
                switch (CurrentEditMode)
                {
                    case EditModes.Design:
                        _gridCtrl.ReadOnly = dgvDatums.ReadOnly || key != PrimaryKey || 
                            !_listDatum.UserEditable || 
                            ((behaviour & DatumBehaviour.DesignTime) != DatumBehaviour.DesignTime);
                        break;
                    case EditModes.Configuration:
                        _gridCtrl.ReadOnly = dgvDatums.ReadOnly || key == PrimaryKey || 
                            !_listDatum.UserEditable || 
                            ((behaviour & DatumBehaviour.Configurable) != DatumBehaviour.Configurable);
                        break;
                    case EditModes.Scenario:
                    case EditModes.EquationSolve:
                        _gridCtrl.ReadOnly = dgvDatums.ReadOnly || key == PrimaryKey || 
                            !_listDatum.UserEditable || 
                            ((behaviour != DatumBehaviour.Schedulable) && (behaviour != DatumBehaviour.CalculatedInput));
                        break;
                    default:
                        _gridCtrl.ReadOnly = dgvDatums.ReadOnly || key == PrimaryKey;
                        break;
                }

                pListValues.Controls.Add(_gridCtrl);
                _gridCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
                pListValues.Visible = true;
                pListValues.Focus();
            }
        }

        /// <summary>
        /// A per-row toggle from a click. It switches to UserDefined and, when the row could
        /// expand, resets the header to "+" so the next header click expands everything.
        /// </summary>
        private bool ExpandCollapseRow(DatumRow datumRow)
        {
            _expansion = Expansions.UserDefined;
            int nextRowIndex;
            if (ExpandCollapseRow(datumRow, _expansion, out nextRowIndex))
            {
                cIcons.HeaderText = "+";
                cIcons.ToolTipText = Resources.ClickToExpand;
                ((DataGridViewColumnHeaderIconCell)cIcons.HeaderCell).Image = _collapsedTransparentBitmap;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Collapses an expanded collection row or expands a collapsed one when the expansion mode
        /// allows it. nextRowIndex is the last row of any newly inserted subtree, otherwise the row
        /// itself. Example: expanding row 3 fills rows 4 to 9, InsertDatumsInGrid returns 10, and 9
        /// comes back. The result is false for leaf rows or a null row.
        /// </summary>
        private bool ExpandCollapseRow(DatumRow datumRow, Expansions expansion, out int nextRowIndex)
        {
            var result = false;
            nextRowIndex = -1;
            if (datumRow != null)
            {
                nextRowIndex = datumRow.Row.Index;
                if (datumRow.CanExpand)
                {
                    if ((datumRow.IsExpanded) && ((expansion == Expansions.ContractAll) || (expansion == Expansions.UserDefined)))
                    {
                        RemoveDatumsFromGrid(datumRow);
                    }
                    else if ((!datumRow.IsExpanded) && ((expansion == Expansions.ExpandAll) || (expansion == Expansions.UserDefined)))
                    {
                        nextRowIndex = InsertDatumsInGrid(datumRow) - 1;
                    }
                    SetRowImage(datumRow);
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// Closes and commits the list editor first. The icon header toggles expand all or contract
        /// all. Another key column header becomes the selected key and the model's CurrentKey. The
        /// current row then moves to that column, and in multi-select mode only the highlight
        /// moves, so the row selection stays.
        /// </summary>
        private void dgvDatums_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            SetListEditor(null, null);
            if (e.ColumnIndex == 0)
            {
                ExpandContractAll();
                return;
            }
            if (e.ColumnIndex > 1 && dgvDatums.Columns[e.ColumnIndex].Tag != _selectedKey)
            {
                _selectedKey = dgvDatums.Columns[e.ColumnIndex].Tag;
                _flowsheetModel.CurrentKey = _selectedKey;
                if (dgvDatums.CurrentCell != null)
                {
                    SetCurrentCell(dgvDatums[e.ColumnIndex, dgvDatums.CurrentCell.RowIndex]);
                    // Outside multi-select mode the grid's current cell moves too. The
                    // CurrentCellChanged this raises finds SetCurrentCell already up to date.
                    if (!dgvDatums.MultiSelect)
                    {
                        dgvDatums.CurrentCell = dgvDatums[e.ColumnIndex, dgvDatums.CurrentCell.RowIndex];
                    }
                } 
            }
        }

        /// <summary>
        /// ExpandAll and ContractAll preset the state that ExpandContractAll acts on.
        /// </summary>
        internal void ExpandAll()
        {
            _expansion = Expansions.ExpandAll;
            ExpandContractAll();
        }

        internal void ContractAll()
        {
            _expansion = Expansions.ContractAll;
            ExpandContractAll();
        }

        /// <summary>
        /// A toggle driven by _expansion. The expand branch leaves the state at ContractAll with
        /// "-" in the header. The contract branch rebuilds with no remembered expansions and
        /// returns to UserDefined with "+".
        /// </summary>
        internal void ExpandContractAll()
        {
            using (new WaitCursor(ParentForm))
            {
                try
                {
                    dgvDatums.SuspendLayout();
                    // Auto-size is off during the bulk change so the name column is not
                    // re-measured for each inserted row. Restoring AllCells in finally sizes it
                    // once.
                    cDatumName.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                    switch (_expansion)
                    {
                        case Expansions.ExpandAll:
                        case Expansions.UserDefined:
                            _expansion = Expansions.ExpandAll;
                            // The row count grows while the loop runs, and the out value moves
                            // rowIndex to the end of each new subtree. While _expansion is
                            // ExpandAll, the recursion opens nested collections too. Rows that
                            // were already expanded return their own index, so their children are
                            // still visited.
                            for (int rowIndex = 0; rowIndex < dgvDatums.Rows.Count; rowIndex++)
                            {
                                ExpandCollapseRow(dgvDatums.Rows[rowIndex].Tag as DatumRow, Expansions.ExpandAll, out rowIndex);
                            }
                            _expansion = Expansions.ContractAll;
                            cIcons.HeaderText = "-";
                            cIcons.ToolTipText = Resources.ClickToContract;
                            ((DataGridViewColumnHeaderIconCell)cIcons.HeaderCell).Image = _expandedTransparentBitmap;
                            if (dgvDatums.CurrentCell != null)
                            {
                                dgvDatums.FirstDisplayedCell = dgvDatums.CurrentCell;
                            }
                            break;
                        case Expansions.ContractAll:
                            // Forgetting the expansions before SetGrid leaves only the top-level
                            // rows.
                            ClearGrid(true);
                            SetGrid();
                            _expansion = Expansions.UserDefined;
                            cIcons.HeaderText = "+";
                            cIcons.ToolTipText = Resources.ClickToExpand;
                            ((DataGridViewColumnHeaderIconCell)cIcons.HeaderCell).Image = _collapsedTransparentBitmap;
                            break;
                    }
                }
                finally
                {
                    cDatumName.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                    dgvDatums.ResumeLayout();
                }   
            }
        }

        /// <summary>
        /// Closes and commits the list editor first. A click in the icon column of a data row
        /// toggles that row. A click in the icon or name column then moves to a key column on the
        /// same row. A click on an image cell opens the list editor for that row and that column's
        /// key.
        /// </summary>
        private void dgvDatums_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            SetListEditor(null, null);
            if (dgvDatums.CurrentCell != null)
            {
                var datumRow = dgvDatums.CurrentRow != null ? (DatumRow)dgvDatums.CurrentRow.Tag : null;
                if ((dgvDatums.CurrentCell.ColumnIndex < 1) && (e.RowIndex >= 0))
                {
                    ExpandCollapseRow(datumRow);
                }
                if (dgvDatums.CurrentCell.ColumnIndex < 2)
                {
                    // Returns to the remembered key column, clamped between column 2 and the last
                    // column. Example: no remembered cell gives 2; a remembered column 5 with only
                    // four columns gives 3.
                    var columnIndex = Math.Min(dgvDatums.ColumnCount - 1, Math.Max(2, _currentCell != null ? _currentCell.ColumnIndex : 2));
                    // In multi-select mode only the highlight moves, so the row selection stays
                    // intact.
                    if (!dgvDatums.MultiSelect)
                    {
                        dgvDatums.CurrentCell = dgvDatums[columnIndex, dgvDatums.CurrentCell.RowIndex];
                    }
                    else
                    {
                        SetCurrentCell(dgvDatums[columnIndex, dgvDatums.CurrentCell.RowIndex]);
                    }
                    return;
                }
                if (dgvDatums.CurrentCell is DataGridViewImageCell)
                {
                    SetListEditor(datumRow, dgvDatums.Columns[dgvDatums.CurrentCell.ColumnIndex].Tag);
                }
            }
        }

        private void dgvDatums_CurrentCellChanged(object sender, EventArgs e)
        {
            SetCurrentCell(dgvDatums.CurrentCell);
        }

        /// <summary>
        /// Moves the highlight: the previous cell's name cell returns to Gainsboro and its header
        /// to the default colour, then the remembered cell's name cell and header turn
        /// PaleGoldenrod. Cells in the icon or name columns are not remembered, so the highlight
        /// stays on the last key cell.
        /// </summary>
        private void SetCurrentCell(DataGridViewCell currentCell)
        {
            if (currentCell != _currentCell)
            {
                // Redraw the headers for the new current cell
                if (_currentCell != null)
                {
                    if (_currentCell.RowIndex >= 0)
                    {
                        dgvDatums[1, _currentCell.RowIndex].Style.BackColor = Color.Gainsboro;
                    }
                    if (_currentCell.ColumnIndex >= 0)
                    {
                        dgvDatums.Columns[_currentCell.ColumnIndex].HeaderCell.Style.BackColor = dgvDatums.ColumnHeadersDefaultCellStyle.BackColor;
                    }
                }
                if ((currentCell == null) || (currentCell.ColumnIndex > 1))
                {
                    _currentCell = currentCell;
                }
                if (_currentCell != null)
                {
                    if (_currentCell.RowIndex >= 0)
                    {
                        dgvDatums[1, _currentCell.RowIndex].Style.BackColor = Color.PaleGoldenrod;
                    }
                    if (_currentCell.ColumnIndex >= 0)
                    {
                        dgvDatums.Columns[_currentCell.ColumnIndex].HeaderCell.Style.BackColor = Color.PaleGoldenrod;
                    }
                    // Keeps the selected key and the model's CurrentKey equal to the highlighted
                    // column.
                    if ((_currentCell.ColumnIndex > 1) && (dgvDatums.Columns[_currentCell.ColumnIndex].Tag != _selectedKey))
                    {
                        _selectedKey = dgvDatums.Columns[_currentCell.ColumnIndex].Tag;
                        _flowsheetModel.CurrentKey = _selectedKey;
                    }
                }
                // Raised for any change of the argument, including clicks in the icon or name
                // columns.
                OnSelectedDatumChanged();
            }
        }

        /// <summary>
        /// Clears the row's error first, so a corrected value removes the message. Skips rebuilds
        /// and read-only cells. A failed check cancels the change, keeps the user in the cell and
        /// leaves ErrorText on the row.
        /// </summary>
        private void dgvDatums_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            dgvDatums.Rows[e.RowIndex].ErrorText = "";
            if (_inGridUpdate || dgvDatums[e.ColumnIndex, e.RowIndex].ReadOnly)
            {
                return;
            }
            if (dgvDatums.CurrentRow.Tag == null)
            {
                return;
            }
            e.Cancel = !CellValueValid(e.ColumnIndex, e.RowIndex, e.FormattedValue.ToString());
        }

        /// <summary>
        /// Checks only scalar datums in key columns while the cell is in edit mode. Otherwise it
        /// returns true. String and enum datums always pass. On failure the row's ErrorText is set.
        /// </summary>
        private bool CellValueValid(int columnIndex, int rowIndex, string valS)
        {
            var result = true;
            if ((columnIndex > 1) && (dgvDatums[columnIndex, rowIndex].IsInEditMode))
            {
                Datum datum = ((DatumRow)dgvDatums.Rows[rowIndex].Tag).Datum;
                double val;
                int ival;
                if ((datum.TypeOfDatum & DatumType.DimensionMask) == DatumType.Scalar)
                {
                    // Empty text passes, because CellValueChanged turns it into the datum's
                    // default value.
                    if (string.IsNullOrEmpty(valS))
                    {
                        return result;
                    }
                    if ((datum.TypeOfDatum & DatumType.TypeMask) == DatumType.Double)
                    {
                        var dblDatum = datum as DoubleScalarDatum;
                        if (!ArithSupport.TryParse(valS, out val))
                        {
                            result = false;
                            dgvDatums.Rows[rowIndex].ErrorText = Resources.InvalidValue;
                            return result;
                        }
                        // Typing the default value clears the cell, so CellValueChanged takes the
                        // default path.
                        if (val == dblDatum.ValueForDefault)
                        {
                            dgvDatums[columnIndex, rowIndex].Value = null;
                            return result;
                        }
                        if (dblDatum.Units != null)
                        {
                            val = dblDatum.CurrentUnits.Display.Internal(val);
                        }
                        // The typed value is in display units and is converted to internal units
                        // before the comparison, since the limits are compared in internal units.
                        // The messages show the limits through GetFormattedString.
                        if (val < dblDatum.MinErrorValue)
                        {
                            result = false;
                            dgvDatums.Rows[rowIndex].ErrorText = string.Format(CultureInfo.CurrentCulture, Resources.DatumBelowMin, dblDatum.GetFormattedString(dblDatum.MinErrorValue));
                            return result;
                        }
                        if (val > dblDatum.MaxErrorValue)
                        {
                            result = false;
                            dgvDatums.Rows[rowIndex].ErrorText = string.Format(CultureInfo.CurrentCulture, Resources.DatumAboveMax, dblDatum.GetFormattedString(dblDatum.MaxErrorValue));
                            return result;
                        }
                    }
                    else if (((datum.TypeOfDatum & DatumType.TypeMask) == DatumType.Integer) && !int.TryParse(valS, NumberStyles.Any, CultureInfo.CurrentCulture, out ival))
                    {
                        result = false;
                        dgvDatums.Rows[rowIndex].ErrorText = Resources.InvalidValue;
                        return result;
                    }
                }
            }
            return result;
        }

        private void dgvDatums_CellValidated(object sender, DataGridViewCellEventArgs e)
        {
            if (_inGridUpdate || dgvDatums[e.ColumnIndex, e.RowIndex].ReadOnly)
            {
                return;
            }
            if (dgvDatums.Rows[e.RowIndex].Tag == null)
            {
                return;
            }
            CellValueChanged(e.ColumnIndex, e.RowIndex);
        }
        /// <summary>
        /// Commits a key-column scalar cell to its datum. Null, empty or EmptyText means the
        /// datum's default value; otherwise the text is parsed by the datum's type. Doubles go to
        /// DisplayValue, so they stay in display units, and integers are parsed with the current
        /// culture.
        /// </summary>
        private void CellValueChanged(int columnIndex, int rowIndex)
        {
            if (columnIndex > 1)
            {
                Datum datum = ((DatumRow)dgvDatums.Rows[rowIndex].Tag).Datum;
                if ((datum.TypeOfDatum & DatumType.DimensionMask) == DatumType.Scalar)
                {
                    var val = dgvDatums[columnIndex, rowIndex].Value != null ? dgvDatums[columnIndex, rowIndex].Value.ToString() : null;
                    var defaultValue = string.IsNullOrEmpty(val) || val == Resources.EmptyText;
                    // The value is written under the datum's own CurrentKey, not the column's Tag.
                    var key = ((BaseParameterDatum)datum).CurrentKey;

                    // BeginUpdate and EndUpdate bracket the write. DatumRow ignores BeginUpdate
                    // events, so the grid is refreshed only after the value is set.
                    datum.BeginUpdate(key);
                    try
                    {
                        if (datum is DoubleScalarDatum)
                        {
                            double realVal;
                            if (defaultValue)
                            {
                                realVal = ((DoubleScalarDatum)datum).ValueForDefault;
                            }
                            else
                            {
                                realVal = ArithSupport.Parse(val);
                            }
                            ((DoubleScalarDatum)datum).DisplayValue = realVal;
                        }
                        else if (datum is EnumScalarDatum)
                        {
                            EnumScalarDatum enumVal = (EnumScalarDatum)datum as EnumScalarDatum;
                            if (defaultValue)
                            {
                                enumVal.SetCurrentValue(enumVal.ValueForDefault);
                            }
                            else
                            {
                                enumVal.SetCurrentValue(val);
                            }
                        }
                        else if (datum is IntegerScalarDatum)
                        {
                            int intVal;
                            if (defaultValue)
                            {
                                intVal = ((IntegerScalarDatum)datum).ValueForDefault;
                            }
                            else
                            {
                                intVal = int.Parse(val, NumberStyles.Any, CultureInfo.CurrentCulture);
                            }
                            ((IntegerScalarDatum)datum).CurrentValue = intVal;
                        }
                        else if (datum is StringScalarDatum)
                        {
                            if (defaultValue)
                            {
                                val = ((StringScalarDatum)datum).ValueForDefault;
                            }
                            ((StringScalarDatum)datum).CurrentValue = val;
                        }
                    }
                    finally
                    {
                        datum.EndUpdate(key, null);
                    }
                }
            }
        }
        /// <summary>
        /// Marks the model dirty whenever an edit ends, changed or not, then commits through the
        /// same path as CellValidated.
        /// </summary>
        private void dgvDatums_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            _flowsheetModel.IsDirty = true;
            dgvDatums.Rows[e.RowIndex].ErrorText = string.Empty;
            dgvDatums_CellValidated(sender, e);
        }
        /// <summary>
        /// Numeric editors start with the raw value in invariant culture rather than the formatted
        /// display text. A double with no known value under the model's CurrentKey starts empty in
        /// the editable colour.
        /// </summary>
        private void dgvDatums_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            var datum = ((DatumRow)dgvDatums.CurrentRow.Tag).Datum;
            if ((datum.TypeOfDatum & DatumType.TypeMask) == DatumType.Double)
            {
                if (!datum.IsKnown(_flowsheetModel.CurrentKey))
                {
                    e.Control.Text = string.Empty;
                    e.CellStyle.ForeColor = DisplayColour.UserEditable;
                    return;
                }
                e.Control.Text = ((DoubleScalarDatum)datum).DisplayValue.ToString(CultureInfo.InvariantCulture);
            }
            else if ((datum.TypeOfDatum & DatumType.TypeMask) == DatumType.Integer)
            {
                e.Control.Text = ((IntegerScalarDatum)datum).CurrentValue.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Rewrites headers from each key's ToString. Only key columns carry a Tag.
        /// </summary>
        internal void RefreshColumnsHeadings()
        {
            foreach (DataGridViewColumn col in dgvDatums.Columns)
            {
                if (col.Tag != null)
                {
                    col.HeaderText = col.Tag.ToString();
                }
            }
        }

        /// <summary>
        /// Ends pending edits in both grids so they validate and commit, then commits and closes
        /// the list editor. Any exception here is swallowed.
        /// </summary>
        private void DatumEditorCtrl_Leave(object sender, EventArgs e)
        {
            try
            {
                if (dgvDatums.IsCurrentCellInEditMode)
                {
                    dgvDatums.EndEdit();
                }
                if (_gridCtrl != null)
                {
                    if (_gridCtrl.DataGrid.IsCurrentCellInEditMode)
                    {
                        _gridCtrl.DataGrid.EndEdit();
                    }
                    ListControlClose();
                }
            }
            catch
            {
                // ignore any errors
            }
        }

        /// <summary>
        /// While an editor is open, the grid stays disabled until the editor's grid reports itself
        /// valid.
        /// </summary>
        private void pListValues_MouseLeave(object sender, EventArgs e)
        {
            dgvDatums.Enabled = !pListValues.Visible || _gridCtrl == null || _gridCtrl.IsValid;
        }

        /// <summary>
        /// Closes the list editor and writes back changed values through SetListEditor.
        /// </summary>
        public void ListControlClose()
        {
            SetListEditor(null, null);
        }

        /// <summary>
        /// Ctrl+C and Ctrl+V go through GridSupport and are marked handled. During the paste,
        /// _inPaste routes each changed cell through dgvDatums_CellValueChanged.
        /// </summary>
        private void dgvDatums_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.C:
                    if (e.Control)
                    {
                        GridSupport.CopyCells(dgvDatums);
                        e.Handled = true;
                    }
                    break;
                case Keys.V:
                    if (e.Control)
                    {
                        try
                        {
                            _inPaste = true;
                            GridSupport.PasteCells(dgvDatums);
                        }
                        finally
                        {
                            _inPaste = false;
                        }
                        e.Handled = true;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Acts only during a paste. A pasted value that fails CellValueValid is undone by
        /// SetDatumValue, which rewrites the cell from the datum for that row's key. A valid one is
        /// committed.
        /// </summary>
        private void dgvDatums_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (_inPaste && !_handlingPaste)
            {
                _handlingPaste = true;
                try
                {
                    if (!CellValueValid(e.ColumnIndex, e.RowIndex, dgvDatums[e.ColumnIndex, e.RowIndex].FormattedValue.ToString()))
                    {
                        SetDatumValue((DatumRow)dgvDatums.Rows[e.RowIndex].Tag, dgvDatums.Columns[e.ColumnIndex].Tag);
                        return;
                    }
                    CellValueChanged(e.ColumnIndex, e.RowIndex);
                }
                finally
                {
                    _handlingPaste = false;
                }
            }
        }

        /// <summary>
        /// Highlights the icon header, or the icon of an expandable row, in orange on hover. The
        /// leave handler restores the default.
        /// </summary>
        private void dgvDatums_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0)
            {
                if (e.RowIndex == -1)
                {
                    dgvDatums.Columns[e.ColumnIndex].HeaderCell.Style.BackColor = Color.Orange;
                }
                else
                {
                    var datumRow = (DatumRow)dgvDatums.Rows[e.RowIndex].Tag;
                    if ((datumRow != null) && (datumRow.CanExpand))
                    {
                        dgvDatums[e.ColumnIndex, e.RowIndex].Style.BackColor = Color.Orange;
                    }
                }
            }
        }

        private void dgvDatums_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0)
            {
                if (e.RowIndex == -1)
                {
                    dgvDatums.Columns[e.ColumnIndex].HeaderCell.Style.BackColor = dgvDatums.DefaultCellStyle.BackColor;
                }
                else
                {
                    var datumRow = (DatumRow)dgvDatums.Rows[e.RowIndex].Tag;
                    if ((datumRow != null) && (datumRow.CanExpand))
                    {
                        dgvDatums[e.ColumnIndex, e.RowIndex].Style.BackColor = dgvDatums.DefaultCellStyle.BackColor;
                    }
                }
            }
        }

        /// <summary>
        /// The bitmap mapping makes the icon cells print as "+" or "-". The blank image has no
        /// mapping.
        /// </summary>
        public void Report(string title)
        {
            DataGridViewSupport.Report(dgvDatums, title, false,
                new DataGridViewSupportBitmapName(_collapsedTransparentBitmap, "+"),
                new DataGridViewSupportBitmapName(_collapsedBitmap, "+"),
                new DataGridViewSupportBitmapName(_expandedBitmap, "-"),
                new DataGridViewSupportBitmapName(_expandedTransparentBitmap, "-")
            );
        }

        /// <summary>
        /// ClearGrid runs whether or not disposing is true, so datum subscriptions are dropped
        /// before the components go.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ClearGrid();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the child controls and wires the grid events. The hard-coded column indices 0, 1
        /// and 2 come from the AddRange order here.
        /// </summary>
        private void InitializeComponent()
        {
            var dataGridViewCellStyle4 = new DataGridViewCellStyle();
            var dataGridViewCellStyle5 = new DataGridViewCellStyle();
            var dataGridViewCellStyle6 = new DataGridViewCellStyle();
            var dataGridViewCellStyle7 = new DataGridViewCellStyle();
            var dataGridViewCellStyle1 = new DataGridViewCellStyle();
            var resources = new ComponentResourceManager(typeof(DatumEditorCtrl));
            var dataGridViewCellStyle2 = new DataGridViewCellStyle();
            var dataGridViewCellStyle3 = new DataGridViewCellStyle();
            dgvDatums = new DataGridView();
            tbDatumDetails = new System.Windows.Forms.TextBox();
            statusStrip1 = new System.Windows.Forms.StatusStrip();
            toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
            toolStripStatusLabel4 = new System.Windows.Forms.ToolStripStatusLabel();
            panel1 = new System.Windows.Forms.Panel();
            dataGridViewImageColumn1 = new System.Windows.Forms.DataGridViewImageColumn();
            dataGridViewTextBoxColumn1 = new DataGridViewTextBoxColumn();
            dataGridViewTextBoxColumn2 = new DataGridViewTextBoxColumn();
            pListValues = new EditorPanel();
            cIcons = new System.Windows.Forms.DataGridViewImageColumn();
            cDatumName = new DataGridViewTextBoxColumn();
            cValues = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)dgvDatums).BeginInit();
            statusStrip1.SuspendLayout();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // dgvDatums
            // 
            dgvDatums.AllowUserToAddRows = false;
            dgvDatums.AllowUserToDeleteRows = false;
            dgvDatums.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            dgvDatums.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvDatums.Columns.AddRange(new DataGridViewColumn[] { cIcons, cDatumName, cValues });
            dataGridViewCellStyle4.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            dataGridViewCellStyle4.ForeColor = Color.Black;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle4.SelectionForeColor = Color.Black;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            dgvDatums.DefaultCellStyle = dataGridViewCellStyle4;
            resources.ApplyResources(dgvDatums, "dgvDatums");
            dgvDatums.MultiSelect = false;
            dgvDatums.Name = "dgvDatums";
            dgvDatums.CellValueChanged += dgvDatums_CellValueChanged;
            dgvDatums.CellBeginEdit += dgvDatums_CellBeginEdit;
            dgvDatums.CellMouseLeave += dgvDatums_CellMouseLeave;
            dgvDatums.ColumnHeaderMouseClick += dgvDatums_ColumnHeaderMouseClick;
            dgvDatums.ColumnHeadersHeightChanged += dgvDatums_ColumnHeadersHeightChanged;
            dgvDatums.CellFormatting += dgvDatums_CellFormatting;
            dgvDatums.CellValidating += dgvDatums_CellValidating;
            dgvDatums.CellMouseEnter += dgvDatums_CellMouseEnter;
            dgvDatums.CellEndEdit += dgvDatums_CellEndEdit;
            dgvDatums.CellClick += dgvDatums_CellClick;
            dgvDatums.EditingControlShowing += dgvDatums_EditingControlShowing;
            dgvDatums.CurrentCellChanged += dgvDatums_CurrentCellChanged;
            // Mono moves the selection only after CurrentCellChanged, so the selected datums are told again.
            dgvDatums.SelectionChanged += (sender, e) => { if (!_inGridUpdate && dgvDatums.SelectedCells.Count > 0) OnSelectedDatumChanged(); };
            dgvDatums.KeyDown += dgvDatums_KeyDown;
            dgvDatums.ColumnWidthChanged += dgvDatums_ColumnWidthChanged;
            // 
            // tbDatumDetails
            // 
            tbDatumDetails.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(tbDatumDetails, "tbDatumDetails");
            tbDatumDetails.Name = "tbDatumDetails";
            tbDatumDetails.ReadOnly = true;
            // 
            // statusStrip1
            // 
            statusStrip1.GripMargin = new System.Windows.Forms.Padding(0);
            statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { toolStripStatusLabel1, toolStripStatusLabel2, toolStripStatusLabel3, toolStripStatusLabel4 });
            statusStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            resources.ApplyResources(statusStrip1, "statusStrip1");
            statusStrip1.Name = "statusStrip1";
            statusStrip1.ShowItemToolTips = true;
            statusStrip1.SizingGrip = false;
            // 
            // toolStripStatusLabel1
            // 
            toolStripStatusLabel1.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Top;
            toolStripStatusLabel1.Margin = new System.Windows.Forms.Padding(0);
            toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(toolStripStatusLabel1, "toolStripStatusLabel1");
            // 
            // toolStripStatusLabel2
            // 
            toolStripStatusLabel2.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top;
            toolStripStatusLabel2.Margin = new System.Windows.Forms.Padding(0);
            toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            resources.ApplyResources(toolStripStatusLabel2, "toolStripStatusLabel2");
            // 
            // toolStripStatusLabel3
            // 
            toolStripStatusLabel3.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top;
            toolStripStatusLabel3.Margin = new System.Windows.Forms.Padding(0);
            toolStripStatusLabel3.Name = "toolStripStatusLabel3";
            resources.ApplyResources(toolStripStatusLabel3, "toolStripStatusLabel3");
            // 
            // toolStripStatusLabel4
            // 
            toolStripStatusLabel4.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left | System.Windows.Forms.ToolStripStatusLabelBorderSides.Top;
            toolStripStatusLabel4.Margin = new System.Windows.Forms.Padding(0);
            toolStripStatusLabel4.Name = "toolStripStatusLabel4";
            resources.ApplyResources(toolStripStatusLabel4, "toolStripStatusLabel4");
            // 
            // panel1
            // 
            panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            panel1.Controls.Add(tbDatumDetails);
            panel1.Controls.Add(statusStrip1);
            resources.ApplyResources(panel1, "panel1");
            panel1.Name = "panel1";
            // 
            // dataGridViewImageColumn1
            // 
            dataGridViewImageColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle5.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle5.NullValue = resources.GetObject("dataGridViewCellStyle5.NullValue");
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Window;
            dataGridViewImageColumn1.DefaultCellStyle = dataGridViewCellStyle5;
            dataGridViewImageColumn1.Frozen = true;
            resources.ApplyResources(dataGridViewImageColumn1, "dataGridViewImageColumn1");
            dataGridViewImageColumn1.Name = "dataGridViewImageColumn1";
            dataGridViewImageColumn1.ReadOnly = true;
            dataGridViewImageColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // dataGridViewTextBoxColumn1
            // 
            dataGridViewTextBoxColumn1.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle6.BackColor = Color.Gainsboro;
            dataGridViewCellStyle6.SelectionBackColor = Color.PaleGoldenrod;
            dataGridViewTextBoxColumn1.DefaultCellStyle = dataGridViewCellStyle6;
            dataGridViewTextBoxColumn1.Frozen = true;
            resources.ApplyResources(dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
            dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            dataGridViewTextBoxColumn1.ReadOnly = true;
            dataGridViewTextBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // dataGridViewTextBoxColumn2
            // 
            dataGridViewTextBoxColumn2.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle7.Alignment = DataGridViewContentAlignment.MiddleRight;
            dataGridViewTextBoxColumn2.DefaultCellStyle = dataGridViewCellStyle7;
            resources.ApplyResources(dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
            dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            dataGridViewTextBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // pListValues
            // 
            resources.ApplyResources(pListValues, "pListValues");
            pListValues.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            pListValues.Name = "pListValues";
            pListValues.MouseLeave += pListValues_MouseLeave;
            // 
            // cIcons
            // 
            cIcons.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.NullValue = resources.GetObject("dataGridViewCellStyle1.NullValue");
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Window;
            cIcons.DefaultCellStyle = dataGridViewCellStyle1;
            cIcons.Frozen = true;
            resources.ApplyResources(cIcons, "cIcons");
            cIcons.Name = "cIcons";
            cIcons.ReadOnly = true;
            cIcons.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // cDatumName
            // 
            cDatumName.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle2.BackColor = Color.Gainsboro;
            dataGridViewCellStyle2.SelectionBackColor = Color.PaleGoldenrod;
            cDatumName.DefaultCellStyle = dataGridViewCellStyle2;
            cDatumName.Frozen = true;
            resources.ApplyResources(cDatumName, "cDatumName");
            cDatumName.Name = "cDatumName";
            cDatumName.ReadOnly = true;
            cDatumName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // cValues
            // 
            cValues.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleRight;
            dataGridViewCellStyle3.SelectionBackColor = Color.Khaki;
            cValues.DefaultCellStyle = dataGridViewCellStyle3;
            resources.ApplyResources(cValues, "cValues");
            cValues.Name = "cValues";
            cValues.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // DatumEditorCtrl
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(pListValues);
            Controls.Add(dgvDatums);
            Controls.Add(panel1);
            Name = "DatumEditorCtrl";
            Leave += DatumEditorCtrl_Leave;
            ((ISupportInitialize)dgvDatums).EndInit();
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// Links one grid row to one datum and carries its indent and expansion state. For
        /// collections, and for rows given CreateChangeHandler, it subscribes to the datum's change
        /// callback and forwards changes to SetDatumValue.
        /// </summary>
        internal class DatumRow
        {
            public DatumEditorCtrl DatumEditorCtrl;
            public bool IsExpanded;
            public bool CanExpand;
            public int IndentCount;
            public DataGridViewRow Row;
            private Datum _datum;
            private DatumChangedHandler _datumChangedHandler;

            /// <summary>
            /// Unsubscribes from the old datum and subscribes to the new one only when it is a
            /// collection. Clear sets it to null, which unsubscribes.
            /// </summary>
            public Datum Datum
            {
                get { return _datum; }
                set
                {
                    if (_datum != value)
                    {
                        if ((_datum != null) && (_datumChangedHandler != null))
                        {
                            _datum.DatumChangedCallback -= _datumChangedHandler;
                        }
                        _datum = value;
                        if ((_datum != null) && (_datum is DatumCollection))
                        {
                            if (_datumChangedHandler == null)
                            {
                                _datumChangedHandler = _datum_ValueChangedCallback;
                            }
                            _datum.DatumChangedCallback += _datumChangedHandler;
                        }
                    }
                }
            }

            /// <summary>
            /// BeginUpdate events are ignored. Other events refresh this row, or its children, for
            /// the changed key.
            /// </summary>
            private void _datum_ValueChangedCallback(Datum datum, DatumChangedEventArgs e)
            {
                if ((e.EventType & DatumEventType.BeginUpdate) == DatumEventType.BeginUpdate)
                {
                    return;
                }
                if (DatumEditorCtrl != null)
                {
                    DatumEditorCtrl.SetDatumValue(this, e.ChangedKey);
                }
            }

            /// <summary>
            /// Drops every link, so a late callback finds no control and the datum no longer holds
            /// this row.
            /// </summary>
            public void Clear()
            {
                Datum = null;
                Row = null;
                DatumEditorCtrl = null;
            }

            /// <summary>
            /// Subscribes whatever the datum's type is. SetGrid uses it for the solver rows.
            /// </summary>
            internal void CreateChangeHandler()
            {
                if (_datum != null)
                {
                    if (_datumChangedHandler == null)
                    {
                        _datumChangedHandler = _datum_ValueChangedCallback;
                    }
                    _datum.DatumChangedCallback += _datumChangedHandler;
                }
            }
        }

        /// <summary>
        /// ExpandAll makes insertion recurse into every collection. ContractAll is the state after
        /// an expand-all, meaning the next toggle contracts. UserDefined is the starting state and
        /// follows per-row toggles.
        /// </summary>
        private enum Expansions
        {
            ExpandAll = 0,
            ContractAll = 1,
            UserDefined = 2,
        }
    }
}
