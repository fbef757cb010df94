/*
 * A drop-down selector for one equipment node of a flowsheet model, with buttons that open a tree
 * popup and a flowsheet popup and a button that clears the choice. Setting FlowsheetModel fills
 * the combo box with the model's nodes, sorted by name, and drops the current node when a
 * different model is given. Every route to a choice (combo box, either popup, clear button) goes
 * through the Equipment setter. That setter keeps _node, the combo box selection and the clear
 * button in step, and raises EquipmentChanged only when the node reference changes.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    public class NodeSelectCtrl : System.Windows.Forms.UserControl
    {
        private EquipmentNodeBase _node;
        private FlowsheetModel _flowsheetModel;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button treeButton;
        private System.Windows.Forms.Button sheetButton;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ComboBox comboBox;
        private System.Windows.Forms.Button clearButton;

        public NodeSelectCtrl()
        {
            InitializeComponent();
        }
        public EquipmentNodeBase Equipment
        {
            get { return _node; }
            set
            {
                // The comparison is by reference, so assigning the same node again does nothing
                // and raises no event.
                if (!ReferenceEquals(value, _node))
                {
                    // _node is assigned before the combo box is updated, so during that nested call
                    // it already holds the new value and the event fires only from this outer call.
                    _node = value;

                    if (value == null)
                    {
                        comboBox.SelectedItem = null;
                        clearButton.Enabled = false;
                    }
                    else
                    {
                        comboBox.SelectedItem = value;
                        // With a node but no model, the clear button is left as it was; the
                        // FlowsheetModel setter sets it once a model is assigned.
                        if (_flowsheetModel != null)
                            clearButton.Enabled = true;
                    }

                    if (EquipmentChanged != null)
                        EquipmentChanged(this, new EventArgs());
                }
            }
        }
        /// <summary>
        /// Returns the combo box's text rather than the control's own text, and has no setter.
        /// </summary>
        public string Text
        {
            get { return comboBox.Text; }
        }

        private int CompareEquipmentNodeNames(EquipmentNodeBase x, EquipmentNodeBase y)
        {
            // Case-insensitive in the current culture, so "pump" and "Pump" compare as 0, and
            // their relative order after Sort is not fixed.
            return String.Compare(x.Name, y.Name, true, System.Globalization.CultureInfo.CurrentCulture);
        }
        
        /// <summary>
        /// Rebuilds the combo box list from _flowsheetModel; with no model the list ends up empty.
        /// </summary>
        private void LoadNames()
        {
            List<EquipmentNodeBase> names = new List<EquipmentNodeBase>();
            if (_flowsheetModel != null)
            {
                foreach (EquipmentNodeBase n in _flowsheetModel)
                    names.Add(n);
                // The root's manifold, furnace and feed nodes are offered only when the root is a
                // valid subflowsheet. They join the model's own nodes before the single sort.
                if (_flowsheetModel.Root.IsValidSubFlowsheet)
                {
                    names.Add(_flowsheetModel.Root.ManifoldNode);
                    foreach (EquipmentNodeBase n in _flowsheetModel.Root.FurnaceNodes)
                        names.Add(n);
                    foreach (EquipmentNodeBase n in _flowsheetModel.Root.FeedNodes)
                        names.Add(n);
                }
                names.Sort(CompareEquipmentNodeNames);
            }
            // BeginUpdate stops repainting while the items are replaced, and the finally block
            // makes EndUpdate run even if adding an item throws.
            comboBox.BeginUpdate();
            try
            {
                // Clearing the items leaves the combo box with no selection without raising
                // SelectedIndexChanged, so Equipment keeps its node, and the FlowsheetModel setter
                // selects it again.
                comboBox.Items.Clear();
                foreach (EquipmentNodeBase n in names)
                    comboBox.Items.Add(n);
            }
            finally { comboBox.EndUpdate(); }
        }

        public FlowsheetModel FlowsheetModel
        {
            get { return _flowsheetModel; }
            set
            {
                if (value == null)
                {
                    // Clearing Equipment first raises EquipmentChanged if a node was chosen.
                    Equipment = null;
                    treeButton.Enabled = sheetButton.Enabled = clearButton.Enabled =  false;
                    comboBox.Items.Clear();
                }
                else
                {
                    // Reassigning the same model keeps the chosen node, which is selected again
                    // after the list is reloaded; a different model drops it.
                    if (!ReferenceEquals(value, _flowsheetModel))
                    {
                        Equipment = null;
                    }
                    treeButton.Enabled = sheetButton.Enabled = true;
                    clearButton.Enabled = _node != null;
                }
                // LoadNames reads _flowsheetModel, so the field must be set before that call.
                _flowsheetModel = value;
                LoadNames();
                if (_node != null)
                    comboBox.SelectedItem = _node;
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            // The tool tip's associations are removed and the field set to null whether or not
            // disposing is true; the null check makes a second call skip this step.
            if (toolTip1 != null)
            {
                toolTip1.RemoveAll();
                toolTip1 = null;
            }

            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NodeSelectCtrl));
            this.treeButton = new System.Windows.Forms.Button();
            this.sheetButton = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.clearButton = new System.Windows.Forms.Button();
            this.comboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            resources.ApplyResources(this.treeButton, "treeButton");
            this.treeButton.Name = "treeButton";
            this.toolTip1.SetToolTip(this.treeButton, resources.GetString("treeButton.ToolTip"));
            this.treeButton.UseVisualStyleBackColor = true;
            this.treeButton.Click += new System.EventHandler(this.treeButton_Click);
            resources.ApplyResources(this.sheetButton, "sheetButton");
            this.sheetButton.FlatAppearance.BorderSize = 0;
            this.sheetButton.Name = "sheetButton";
            this.toolTip1.SetToolTip(this.sheetButton, resources.GetString("sheetButton.ToolTip"));
            this.sheetButton.UseVisualStyleBackColor = true;
            this.sheetButton.Click += new System.EventHandler(this.sheetButton_Click);
            resources.ApplyResources(this.clearButton, "clearButton");
            this.clearButton.FlatAppearance.BorderSize = 0;
            this.clearButton.Name = "clearButton";
            this.toolTip1.SetToolTip(this.clearButton, resources.GetString("clearButton.ToolTip"));
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            resources.ApplyResources(this.comboBox, "comboBox");
            this.comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox.FormattingEnabled = true;
            this.comboBox.Name = "comboBox";
            this.comboBox.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectedIndexChanged);
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.comboBox);
            this.Controls.Add(this.clearButton);
            this.Controls.Add(this.sheetButton);
            this.Controls.Add(this.treeButton);
            this.Name = "NodeSelectCtrl";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Raised when the equipment property has changed.
        /// </summary>
        public event System.EventHandler EquipmentChanged;
        private void treeButton_Click(object sender, System.EventArgs e)
        {
            EquipmentTreePopup popup = new EquipmentTreePopup();
            popup.FlowsheetModel = _flowsheetModel;
            popup.Selected = _node;
            popup.NodeSelected += new EventHandler(popup_NodeSelected);
            // Places the popup just under this control in screen coordinates, with the control's
            // width and the popup's own height. For example, a control 200 wide and 24 high at
            // screen point (100, 300) gives bounds (100, 324, 200, popup.Height).
            Rectangle Bounds = this.RectangleToScreen(new Rectangle(0, this.Height, this.Width, popup.Height));
            popup.SetBounds(Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
            popup.Show(this);
        }

        /// <summary>
        /// Both popups pass the chosen node as sender; any other sender is ignored and Equipment is
        /// left unchanged.
        /// </summary>
        private void popup_NodeSelected(object sender, EventArgs e)
        {
            if (sender is EquipmentNodeBase)
            {
                this.Equipment = (EquipmentNodeBase)sender;
            }
        }

        private void sheetButton_Click(object sender, System.EventArgs e)
        {
            EquipmentFlowsheetPopup popup = new EquipmentFlowsheetPopup();
            popup.FlowsheetModel = _flowsheetModel;
            popup.Selected = _node;
            popup.NodeSelected += new EventHandler(popup_NodeSelected);
            // Only the position is set, directly below the control, so this popup keeps its own
            // size.
            popup.Location = this.PointToScreen(new Point(0, this.Height));
            popup.Show(this);
        }

        private void comboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The as cast turns an empty selection into null, which clears Equipment.
            Equipment = comboBox.SelectedItem as EquipmentNodeBase;
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            // Going through the setter updates the combo box and the clear button and raises
            // EquipmentChanged.
            Equipment = null;
        }
    }
}
