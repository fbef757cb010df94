/*
 * Shows one grid row per component, or per lumping component, with the names in column 0. Each
 * further column's Tag holds the collection it reads and writes, or null for a computed percent
 * share. Each setter stores its collection and calls BuildGrid, which rebuilds every column and
 * row from the current state. CellValue turns stored numbers into shown ones (display units,
 * percent), and TakeEntry reverses that for an edit, writes the result into the tagged collection
 * and refreshes the cells that depend on it. _loading is set while the grid is rebuilt or
 * rewritten.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    /// <summary>
    /// The component grid of the property editors: a composition, factors, molecular weights, the
    /// splits of a splitter or of an impurity splitter. The grid edits the collections it is
    /// given in place; mass flows show in display units, fractions as percent.
    /// </summary>
    public class DownstreamBaseGridCtrl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// A registered split stream: an editable split column and a read-only output column,
        /// included by BuildGrid only once Shown is set.
        /// </summary>
        private class StreamColumns
        {
            internal string Name;
            internal CompositionDataCollection Splits;
            internal CompositionDataCollection Outputs;
            internal bool Shown;
        }

        private System.Windows.Forms.DataGridView dgvGrid;
        private GridType _gridType = GridType.Composition;
        private CompositionType _valueType = CompositionType.MassFlow;
        private CompositionType _displayType = CompositionType.Percent;
        private bool _isLumped;
        /// <summary>
        /// Shown read-only beside a lumped composition in the default grid layout.
        /// </summary>
        private CompositionDataCollection _lumpedMolecularWeights;
        private CompositionDataCollection _composition;
        private CompositionDataCollection _factors;
        private CompositionDataCollection _impurity1;
        private CompositionDataCollection _impurity2;
        /// <summary>
        /// Registration order gives both the column order and the index used by DeleteStreamSplit.
        /// </summary>
        private readonly List<StreamColumns> _streams = new List<StreamColumns>();
        private bool _readOnly;
        private bool _loading;

        public DownstreamBaseGridCtrl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.dgvGrid = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dgvGrid)).BeginInit();
            this.SuspendLayout();
            this.dgvGrid.AllowUserToAddRows = false;
            this.dgvGrid.AllowUserToDeleteRows = false;
            this.dgvGrid.AllowUserToResizeRows = false;
            this.dgvGrid.RowHeadersVisible = false;
            this.dgvGrid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvGrid.Name = "dgvGrid";
            this.dgvGrid.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvGrid_CellEndEdit);
            this.dgvGrid.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgvGrid_DataError);
            this.dgvGrid.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dgvGrid_KeyDown);
            this.Controls.Add(this.dgvGrid);
            this.Name = "DownstreamBaseGridCtrl";
            this.Size = new System.Drawing.Size(300, 300);
            ((System.ComponentModel.ISupportInitialize)(this.dgvGrid)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>Called when the user asks to close the grid (Escape).</summary>
        public CloseCalled OnCloseCalled { get; set; }

        public DataGridView DataGrid
        {
            get { return dgvGrid; }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            // Rebuilds so that the grid-wide ReadOnly is applied again; it applies on top of each
            // column's own setting.
            set { _readOnly = value; BuildGrid(); }
        }

        /// <summary>How fractions are shown; mass flows stay in their units.</summary>
        public CompositionType CompositionDisplayType
        {
            get { return _displayType; }
            set { _displayType = value; BuildGrid(); }
        }

        /// <summary>True when every editable cell holds a number.</summary>
        public bool IsValid
        {
            get
            {
                foreach (DataGridViewRow row in dgvGrid.Rows)
                    foreach (DataGridViewCell cell in row.Cells)
                        if (!cell.ReadOnly && cell.ColumnIndex > 0 && !(cell.Value is double))
                            return false;
                return true;
            }
        }

        public void InitialiseGrid(GridType gridType, CompositionType valueType)
        {
            // Keeps the current display type and turns lumping off.
            InitialiseGrid(gridType, valueType, _displayType, false, null);
        }

        public void InitialiseGrid(GridType gridType, CompositionType valueType, CompositionType displayType)
        {
            InitialiseGrid(gridType, valueType, displayType, false, null);
        }

        public void InitialiseGrid(GridType gridType, CompositionType valueType, CompositionType displayType, bool isLumped, CompositionDataCollection lumpedMolecularWeights)
        {
            _gridType = gridType;
            _valueType = valueType;
            _displayType = displayType;
            _isLumped = isLumped;
            _lumpedMolecularWeights = lumpedMolecularWeights;
            // Starts from an empty composition with no factors, impurities or streams; callers set
            // their collections afterwards, and each setter rebuilds the grid.
            _composition = new CompositionDataCollection();
            _factors = null;
            _impurity1 = _impurity2 = null;
            _streams.Clear();
            BuildGrid();
        }

        public void SetComposition(CompositionDataCollection composition)
        {
            _composition = composition;
            BuildGrid();
        }

        public CompositionDataCollection GetComposition()
        {
            return _composition;
        }

        public void SetFactors(CompositionDataCollection factors)
        {
            _factors = factors;
            BuildGrid();
        }

        public CompositionDataCollection GetFactors()
        {
            return _factors;
        }

        /// <summary>The impurity splitter: each stream's fraction of its own total; a blank (NaN) first stream takes the rest.</summary>
        public void SetImpurities(CompositionDataCollection stream1, CompositionDataCollection stream2)
        {
            _impurity1 = stream1;
            _impurity2 = stream2;
            BuildGrid();
        }

        /// <summary>Registers a split stream; its columns show with AddAllStreamSplitColumnsToGrid.</summary>
        public void AddStreamSplitColumns(string name, CompositionDataCollection splits, CompositionDataCollection outputs)
        {
            // Does not rebuild; the stream stays hidden until AddAllStreamSplitColumnsToGrid.
            _streams.Add(new StreamColumns { Name = name, Splits = splits, Outputs = outputs });
        }

        public void AddAllStreamSplitColumnsToGrid()
        {
            foreach (StreamColumns stream in _streams)
                stream.Shown = true;
            BuildGrid();
        }

        /// <summary>Adds a split stream and shows its columns at once.</summary>
        public void AddStreamSplit(string name, SplitCollection splits, MassFlowCollection outputs)
        {
            AddStreamSplitColumns(name, splits, outputs);
            AddAllStreamSplitColumnsToGrid();
        }

        public void DeleteStreamSplit(int index)
        {
            // An out-of-range index removes nothing, but the grid is still rebuilt.
            if (index >= 0 && index < _streams.Count)
                _streams.RemoveAt(index);
            BuildGrid();
        }

        public CompositionDataCollection GetStreamSplits(string name)
        {
            StreamColumns stream = FindStream(name);
            return stream == null ? null : stream.Splits;
        }

        public CompositionDataCollection GetStreamOutputs(string name)
        {
            StreamColumns stream = FindStream(name);
            return stream == null ? null : stream.Outputs;
        }

        private StreamColumns FindStream(string name)
        {
            // Gives the first stream with that name, or null if there is none.
            return _streams.Find(s => s.Name == name);
        }

        private int RowCount
        {
            // Lumped grids take their rows from the lumping list; others take them from the
            // component list.
            get { return _isLumped ? ComponentList.LumpingList.Components.Count : CompositionDataCollection.Components.Count; }
        }

        private string RowName(int index)
        {
            return _isLumped ? ComponentList.LumpingList.Components[index].Component : CompositionDataCollection.Name(index);
        }

        private void BuildGrid()
        {
            _loading = true;
            dgvGrid.SuspendLayout();
            dgvGrid.Rows.Clear();
            dgvGrid.Columns.Clear();
            // The names column is read-only, and its null Tag keeps it out of CellValue.
            AddColumn(Properties.Resources.Composition, true, null);
            switch (_gridType)
            {
                case GridType.Factor:
                    // Falls back to the composition when no factors are set.
                    AddColumn(Properties.Resources.Weight, false, _factors ?? _composition);
                    break;
                case GridType.MolecularWeight:
                    AddColumn(Properties.Resources.MolWt, false, _composition);
                    break;
                case GridType.ImpuritySplit:
                    AddColumn(Properties.Resources.Feed, true, _composition);
                    AddColumn("1 %", false, _impurity1);
                    AddColumn("2 %", false, _impurity2);
                    break;
                case GridType.StreamSplit:
                    AddColumn(Properties.Resources.Feed, true, _composition);
                    foreach (StreamColumns stream in _streams)
                    {
                        if (!stream.Shown)
                            continue;
                        // Each shown stream adds an editable split percentage and then its
                        // read-only outputs.
                        AddColumn(stream.Name + " %", false, stream.Splits);
                        AddColumn(stream.Name, true, stream.Outputs);
                    }
                    break;
                default:
                    AddColumn(Properties.Resources.Composition, false, _composition);
                    if (_isLumped && _lumpedMolecularWeights != null)
                        AddColumn(Properties.Resources.MolWt, true, _lumpedMolecularWeights);
                    // The computed share column, with a null Tag, appears only when mass flows are
                    // held and percent is shown.
                    if (_valueType == CompositionType.MassFlow && _displayType == CompositionType.Percent)
                        AddColumn("%", true, null);
                    break;
            }
            for (int i = 0; i < RowCount; i++)
            {
                int row = dgvGrid.Rows.Add();
                dgvGrid[0, row].Value = RowName(i);
                // Cells are filled only after every column exists, because CellValue reads each
                // column's Tag.
                for (int c = 1; c < dgvGrid.Columns.Count; c++)
                    dgvGrid[c, row].Value = CellValue(c, i);
            }
            dgvGrid.ReadOnly = _readOnly;
            dgvGrid.ResumeLayout();
            _loading = false;
        }

        private void AddColumn(string header, bool readOnly, CompositionDataCollection values)
        {
            // Columns are named c0, c1 and so on; only the value columns get the G6 format.
            int index = dgvGrid.Columns.Add("c" + dgvGrid.Columns.Count.ToString(CultureInfo.InvariantCulture), header);
            DataGridViewColumn column = dgvGrid.Columns[index];
            column.ReadOnly = readOnly;
            column.Tag = values;
            column.SortMode = DataGridViewColumnSortMode.NotSortable;
            if (index > 0)
                column.DefaultCellStyle.Format = "G6";
        }

        /// <summary>A mass flow shows in display units; the held composition follows its value type.</summary>
        private bool IsMassFlow(CompositionDataCollection values)
        {
            // The held composition counts as a flow only in component-flow grids; the factor and
            // molecular weight grids show it unconverted.
            return values is MassFlowCollection || (ReferenceEquals(values, _composition) && IsComponentFlow && _valueType == CompositionType.MassFlow);
        }

        /// <summary>A fraction shows as percent when the display type says so.</summary>
        private bool IsFraction(CompositionDataCollection values)
        {
            return values is CompositionFraction || (ReferenceEquals(values, _composition) && IsComponentFlow && _valueType == CompositionType.Percent);
        }

        private bool IsComponentFlow
        {
            get { return _gridType != GridType.Factor && _gridType != GridType.MolecularWeight; }
        }

        private object CellValue(int column, int index)
        {
            CompositionDataCollection values = dgvGrid.Columns[column].Tag as CompositionDataCollection;
            if (values == null)
            {
                // The share of the total: compositions 20 and 60 give 25 and 75. A zero sum, no
                // composition or a row past its end shows blank instead of dividing.
                if (_composition == null || _composition.Sum == 0 || index >= _composition.Count)
                    return null;
                return 100.0 * _composition[index] / _composition.Sum;
            }
            if (index >= values.Count)
                return null;
            double value = values[index];
            // NaN, such as a blank first impurity stream, shows as an empty cell.
            if (double.IsNaN(value))
                return null;
            if (IsMassFlow(values))
                return Units.MassFlowrate.Display.External(value);
            // A fraction of 0.25 shows as 25 when the display type is Percent; otherwise it shows
            // as stored.
            return IsFraction(values) && _displayType == CompositionType.Percent ? 100.0 * value : value;
        }

        private void dgvGrid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            // Edits in column 0 are never taken.
            if (!_loading && e.ColumnIndex >= 1)
                TakeEntry(e.ColumnIndex, e.RowIndex, dgvGrid[e.ColumnIndex, e.RowIndex].Value);
        }

        /// <summary>A blank or unreadable entry that the cell cannot hold as a number is taken here instead.</summary>
        private void dgvGrid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // The typed text is read before CancelEdit restores the old value, then handled like a
            // normal edit, so a blank first impurity cell can still become NaN.
            object typed = dgvGrid.CurrentCell.EditedFormattedValue;
            dgvGrid.CancelEdit();
            if (!_loading && e.ColumnIndex >= 1)
                TakeEntry(e.ColumnIndex, e.RowIndex, typed);
        }

        private void TakeEntry(int column, int row, object entry)
        {
            DataGridViewCell cell = dgvGrid[column, row];
            CompositionDataCollection values = dgvGrid.Columns[column].Tag as CompositionDataCollection;
            double shown;
            // A blank entry in the first impurity column stores NaN, which leaves that stream to
            // take the rest.
            if (values != null && ReferenceEquals(values, _impurity1) && (entry == null || entry.ToString().Trim().Length == 0))
                shown = double.NaN;
            else if (values == null || row >= values.Count || !TryGetNumber(entry, out shown))
            {
                // A column with no collection, a row past its end or an unparseable entry puts the
                // stored value back in the cell.
                cell.Value = CellValue(column, row);
                return;
            }
            // Reverses CellValue: 25 entered into a percent fraction column stores 0.25, and a
            // mass flow goes back to internal units.
            double value = IsMassFlow(values) ? Units.MassFlowrate.Display.Internal(shown) :
                IsFraction(values) && _displayType == CompositionType.Percent ? shown / 100.0 : shown;
            values[row] = value;
            // A value entered for the second impurity stream sets the first stream's entry in that
            // row to NaN.
            if (ReferenceEquals(values, _impurity2) && _impurity1 != null)
                _impurity1[row] = double.NaN;
            _loading = true;
            // Rewrites every value cell of the row from the stored data, so the cleared first
            // impurity cell and the converted entry show as stored.
            for (int c = 1; c < dgvGrid.Columns.Count; c++)
                dgvGrid[c, row].Value = CellValue(c, row);
            // In the composition grid, the last column is refreshed on every row, because the
            // computed percent share depends on the sum of all rows.
            if (_gridType == GridType.Composition)
                for (int r = 0; r < dgvGrid.Rows.Count; r++)
                    dgvGrid[dgvGrid.Columns.Count - 1, r].Value = CellValue(dgvGrid.Columns.Count - 1, r);
            _loading = false;
        }

        private static bool TryGetNumber(object value, out double number)
        {
            number = 0;
            if (value is double)
            {
                number = (double)value;
                return true;
            }
            // Parses in the current culture with NumberStyles.Float, which allows a sign, a
            // decimal point and an exponent but no thousands separators.
            return value != null && double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out number);
        }

        private void dgvGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape && OnCloseCalled != null)
                OnCloseCalled();
        }
    }
}
