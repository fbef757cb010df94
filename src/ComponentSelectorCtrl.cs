/*
 * A WinForms user control lists chemical components in a details ListView and lets the user pick
 * one. InitialiseList fills one row per ComponentEntry, with an optional total-flow row at the
 * top, and stores each entry in its row's Tag. It then sizes every column except Description to
 * fit its text and gives Description the remaining width. Column clicks and the sort box re-order
 * the rows through ListViewSupport and raise SortOrderChanged. Selection, click and double-click
 * are passed on as the control's own events.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using System.Globalization;
using BelneLia.Ethylene.Downstream.Properties;

namespace BelneLia.Ethylene.Downstream
{
    public class ComponentSelectorCtrl : UserControl
    {
        private IContainer components;
        private Panel pSortBy;
        private ListView lvComponents;
        private ColumnHeader cIndex;
        private ColumnHeader cName;
        private ColumnHeader cDescription;
        private ColumnHeader cMolWt;
        private ColumnHeader cFormula;
        private ColumnHeader cLump;
        private ColumnHeader cCategory;
        private TextBox tbSortBy;
        private Label label1;

        public ComponentSelectorCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When true, InitialiseList puts a total-mass-flow row above the components; it takes
        /// effect only on the next InitialiseList call.
        /// </summary>
        bool _includeTotal;

        public bool IncludeTotal
        {
            get { return _includeTotal; }
            set { _includeTotal = value; }
        }

        public void InitialiseList()
        {
            // Fills the list from ComponentList.SpyroList.
            InitialiseList(ComponentList.SpyroList);
        }

        public void InitialiseList(ComponentList componentList)
        {
            lvComponents.BeginUpdate();
            try
            {
                lvComponents.Items.Clear();
                if (_includeTotal)
                {
                    // Every row must hold seven cells, one per column, because the width pass
                    // below reads SubItems[index] for each column of each row.
                    ComponentEntry ce1 = EquipmentNodeDataSupport.TotalMassFlowComponentEntry;

                    ListViewItem item1 = new ListViewItem("-");
                    item1.Tag = ce1;
                    item1.SubItems.Add(ce1.Component);
                    item1.SubItems.Add(ce1.Description);
                    item1.SubItems.Add("-");
                    item1.SubItems.Add("-");
                    item1.SubItems.Add("-");
                    item1.SubItems.Add("-");
                    lvComponents.Items.Add(item1);
                }
                ComponentEntry ce = null;

                // Only this exact LumpingList instance counts as a lump list, since the test is by
                // reference; rows from any other list show their CompositionIndex.
                bool isLumpingList = ReferenceEquals(componentList, ComponentList.LumpingList);
                int lumpIndex = 1;

                foreach (ComponentEntry entry in componentList.Components)
                {
                    string indexText;
                    if (isLumpingList)
                    {
                        // Lumps are numbered by list position from 1, so the third lump shows "3".
                        indexText = lumpIndex.ToString(CultureInfo.CurrentCulture);
                        lumpIndex++;
                    }
                    else
                    {
                        indexText = entry.CompositionIndex.ToString(CultureInfo.CurrentCulture);
                    }

                    ListViewItem item = new ListViewItem(indexText);
                    item.Tag = entry;
                    item.SubItems.Add(entry.Component);
                    item.SubItems.Add(entry.Description);

                    if (isLumpingList)
                    {
                        // Lumps have no formula, molecular weight, parent lump or category
                        item.SubItems.Add("-");
                        item.SubItems.Add("-");
                        item.SubItems.Add("-");
                        item.SubItems.Add("-");
                    }
                    else
                    {
                        item.SubItems.Add(entry.Formula);
                        item.SubItems.Add(entry.MolecularWeight.ToString("N2", CultureInfo.CurrentCulture));

                        string parentLump;
                        // The parent lump is the component's own name unless lumping is allowed
                        // and LumpingList finds a parent for it.
                        if (!entry.AllowLumping)
                        {
                            parentLump = entry.Component;
                        }
                        else
                        {
                            ce = ComponentList.LumpingList.GetParentLumpByComponentName(entry.Component);
                            if (ce != null)
                            {
                                parentLump = ce.Component;
                            }
                            else
                            {
                                parentLump = entry.Component;
                            }
                        }

                        item.SubItems.Add(parentLump);
                        item.SubItems.Add(entry.ComponentType.ToString());
                    }
                    lvComponents.Items.Add(item);
                }

                // Work out the column widths of the fixed width columns.
                // The description column does not have a fixed width but expands to fill the space

                _fixedWidths = 0;
                // For each fixed column, the width is the larger of the header text and its widest
                // cell, rounded up, plus 10 pixels of padding. For example, a 30.2 px header and a
                // 47.6 px widest cell give 48 + 10 = 58, which is added to _fixedWidths.
                using (Graphics graphics = Graphics.FromHwnd(this.Handle))
                {
                    for (int index = 0; index < lvComponents.Columns.Count; index++)
                    {
                        if (index != _descriptionColumn)
                        {
                            int width = (int)Math.Ceiling(graphics.MeasureString(lvComponents.Columns[index].Text, lvComponents.Font).Width);
                            for (int index1 = 0; index1 < lvComponents.Items.Count; index1++)
                            {
                                width = Math.Max(width, (int)Math.Ceiling(graphics.MeasureString(lvComponents.Items[index1].SubItems[index].Text, lvComponents.Font).Width));
                            }
                            width += 10;
                            lvComponents.Columns[index].Width = width;
                            _fixedWidths += width;
                        }
                    }
                }

                // Runs after _fixedWidths is complete so that Description gets the width the other
                // columns leave.
                SetWidth();
            }
            finally
            {
                lvComponents.EndUpdate();
            }
        }

        /// <summary>
        /// Gives the Description column the client width minus all fixed columns and one more
        /// pixel; with a 600 px client and 420 px fixed, it gets 179. Called after filling and on
        /// every resize.
        /// </summary>
        private void SetWidth()
        {
            // size the description column:
            lvComponents.Columns[_descriptionColumn].Width = lvComponents.ClientSize.Width - _fixedWidths - 1;
        }

        int _fixedWidths;
        /// <summary>
        /// Index of the Description column; it must match the column order set in
        /// InitializeComponent, where Description is the third column.
        /// </summary>
        readonly int _descriptionColumn = 2;

        string _sortColumnText = Resources.Index;
        /// <summary>
        /// The last clicked column, reused when the sort box is emptied.
        /// </summary>
        int _sortColumnNumber;

        /// <summary>
        /// Get the text describing the sort order.
        /// </summary>
        /// <remarks>
        /// Returns the text of the column last clicked for sorting
        /// </remarks>
        public string SortColumnText
        {
            get { return _sortColumnText; }
        }


        /// <summary>
        /// When the sort box held text, clearing it first fires tbSortBy_TextChanged, which sorts
        /// on the previous column before the clicked column is applied.
        /// </summary>
        private void lvComponents_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            tbSortBy.Clear();
            ListViewSupport.ColumnSorter(lvComponents, e.Column);
            _sortColumnText = lvComponents.Columns[e.Column].Text;
            _sortColumnNumber = e.Column;
            if (SortOrderChanged != null)
            {
                SortOrderChanged(this, e);
            }

        }

        /// <summary>
        /// Empty text goes back to sorting by the last clicked column without raising
        /// SortOrderChanged; any other text sorts by similarity to it and raises the event.
        /// </summary>
        private void tbSortBy_TextChanged(object sender, EventArgs e)
        {
            if (tbSortBy.Text.Length == 0)
            {
                ListViewSupport.ColumnSorter(lvComponents, _sortColumnNumber);
            }
            else
            {
                ListViewSupport.SortByTextSimilarity(lvComponents, tbSortBy.Text);
                if (SortOrderChanged != null)
                {
                    SortOrderChanged(this, e);
                }
            }
        }

        public ListView ComponentListView
        {
            get { return lvComponents; }
        }

        /// <summary>
        /// The getter returns the Tag of the first selected row, or null. The setter matches rows
        /// by Component name, so a different ComponentEntry instance with the same name still
        /// selects its row; null deselects every row.
        /// </summary>
        public ComponentEntry SelectedComponent
        {
            get
            {
                return lvComponents.SelectedItems.Count == 0 ? null : (ComponentEntry)lvComponents.SelectedItems[0].Tag;
            }
            set
            {
                for (int index = 0; index < lvComponents.Items.Count; index++)
                {
                    lvComponents.Items[index].Selected = (value != null && ((ComponentEntry)lvComponents.Items[index].Tag).Component == value.Component);
                }
            }
        }

        public event EventHandler SelectedIndexChanged;
        public event EventHandler SortOrderChanged;
        private void lvComponents_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, e);
            }
        }

        /// <summary>
        /// Passes list clicks on through OnClick, so handlers attached to this control's Click and
        /// DoubleClick events fire.
        /// </summary>
        private void lvComponents_Click(object sender, EventArgs e)
        {
            this.OnClick(e);
        }

        private void lvComponents_DoubleClick(object sender, EventArgs e)
        {
            this.OnDoubleClick(e);
        }

        /// <summary>
        /// Returns the selected component in the list
        /// </summary>
        /// <param name="position">The list position</param>
        /// <returns>The component entry or null if the position is invalid</returns>
        public ComponentEntry ComponentAtPosition(int position)
        {
            if (position < 0 || position >= lvComponents.Items.Count)
            {
                return null;
            }
            return (ComponentEntry)lvComponents.Items[position].Tag;
        }

        /// <summary>
        /// Returns the zero based component index of the specified component
        /// </summary>
        /// <param name="position">The list position</param>
        /// <returns>The zero based index or -1 if the position is invalid</returns>
        public int IndexAtPosition(int position)
        {
            if (position < 0 || position >= lvComponents.Items.Count)
            {
                return -1;
            }
            int index;
            if (!int.TryParse(lvComponents.Items[position].Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out index))
            {
                return -1;
            }
            return index - 1;
        }

        private void lvComponents_Resize(object sender, EventArgs e)
        {
            SetWidth();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ComponentSelectorCtrl));
            this.pSortBy = new Panel();
            this.tbSortBy = new TextBox();
            this.lvComponents = new ListView();
            this.cIndex = new ColumnHeader();
            this.cName = new ColumnHeader();
            this.cDescription = new ColumnHeader();
            this.cFormula = new ColumnHeader();
            this.cMolWt = new ColumnHeader();
            this.cLump = new ColumnHeader();
            this.cCategory = new ColumnHeader();
            this.label1 = new Label();
            this.pSortBy.SuspendLayout();
            this.SuspendLayout();
            // 
            // pSortBy
            // 
            resources.ApplyResources(this.pSortBy, "pSortBy");
            this.pSortBy.Controls.Add(this.label1);
            this.pSortBy.Controls.Add(this.tbSortBy);
            this.pSortBy.Name = "pSortBy";
            // 
            // tbSortBy
            // 
            resources.ApplyResources(this.tbSortBy, "tbSortBy");
            this.tbSortBy.Name = "tbSortBy";
            this.tbSortBy.TextChanged += new EventHandler(this.tbSortBy_TextChanged);
            // 
            // lvComponents
            // 
            this.lvComponents.Activation = ItemActivation.OneClick;
            this.lvComponents.Columns.AddRange(new ColumnHeader[] {
                this.cIndex,
                this.cName,
                this.cDescription,
                this.cFormula,
                this.cMolWt,
                this.cLump,
                this.cCategory});
            resources.ApplyResources(this.lvComponents, "lvComponents");
            this.lvComponents.FullRowSelect = true;
            this.lvComponents.HideSelection = false;
            this.lvComponents.MultiSelect = false;
            this.lvComponents.Name = "lvComponents";
            this.lvComponents.UseCompatibleStateImageBehavior = false;
            this.lvComponents.View = View.Details;
            this.lvComponents.Resize += new EventHandler(this.lvComponents_Resize);
            this.lvComponents.SelectedIndexChanged += new EventHandler(this.lvComponents_SelectedIndexChanged);
            this.lvComponents.DoubleClick += new EventHandler(this.lvComponents_DoubleClick);
            this.lvComponents.ColumnClick += new ColumnClickEventHandler(this.lvComponents_ColumnClick);
            this.lvComponents.Click += new EventHandler(this.lvComponents_Click);
            // 
            // columns
            // 
            resources.ApplyResources(this.cIndex, "cIndex");
            resources.ApplyResources(this.cName, "cName");
            resources.ApplyResources(this.cDescription, "cDescription");
            resources.ApplyResources(this.cFormula, "cFormula");
            resources.ApplyResources(this.cMolWt, "cMolWt");
            resources.ApplyResources(this.cLump, "cLump");
            resources.ApplyResources(this.cCategory, "cCategory");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // ComponentSelectorCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.lvComponents);
            this.Controls.Add(this.pSortBy);
            this.Name = "ComponentSelectorCtrl";
            this.pSortBy.ResumeLayout(false);
            this.pSortBy.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
