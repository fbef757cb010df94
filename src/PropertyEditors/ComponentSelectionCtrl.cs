/*
 * Shows a label and a drop-down list of the components in CompositionDataCollection.Components,
 * each optionally followed by its flow, and can put a total entry first. When the total entry is
 * present, every combo index is shifted by one against the component list; Component converts
 * between the two in both directions. LoadList rebuilds the whole list whenever the values or
 * IncludeTotal change and keeps the previous raw index. While it runs, _loading stops
 * ComponentSelected from firing. LayoutChildren places the label in the first Separation pixels
 * and the combo after them.
 */
using System;
using System.Globalization;

using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    /// <summary>
    /// A prompt and a drop-down of the components, each shown with its flow from SetValues, and
    /// optionally a leading total entry.
    /// </summary>
    public class ComponentSelectionCtrl : System.Windows.Forms.UserControl
    {
        private System.Windows.Forms.Label promptLabel;
        private System.Windows.Forms.ComboBox componentComboBox;
        /// <summary>
        /// Flows indexed like Components; while null, the list shows names only.
        /// </summary>
        private CompositionDataCollection _values;
        private bool _includeTotal;
        /// <summary>
        /// X position in pixels where the combo starts; the label gets this width less 3.
        /// </summary>
        private int _separation = 100;
        /// <summary>
        /// Set while LoadList clears and refills the combo, so the index changes this causes do not
        /// raise ComponentSelected.
        /// </summary>
        private bool _loading;

        public event EventHandler ComponentSelected;

        public ComponentSelectionCtrl()
        {
            InitializeComponent();
            // Fills the names at once, before any SetValues call.
            LoadList();
        }

        private void InitializeComponent()
        {
            this.promptLabel = new System.Windows.Forms.Label();
            this.componentComboBox = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            this.promptLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.componentComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.componentComboBox.SelectedIndexChanged += new System.EventHandler(this.componentComboBox_SelectedIndexChanged);
            this.Controls.Add(this.promptLabel);
            this.Controls.Add(this.componentComboBox);
            this.Size = new System.Drawing.Size(300, 22);
            this.ResumeLayout(false);
        }

        public string Prompt
        {
            get { return promptLabel.Text; }
            set { promptLabel.Text = value; }
        }

        public int Separation
        {
            get { return _separation; }
            set { _separation = value; LayoutChildren(); }
        }

        /// <summary>Puts the total mass flow entry ahead of the components.</summary>
        public bool IncludeTotal
        {
            get { return _includeTotal; }
            // Rebuilds so that the total row is added or removed at index 0.
            set { _includeTotal = value; LoadList(); }
        }

        /// <summary>The flows shown beside the component names.</summary>
        public void SetValues(MassFlowCollection values)
        {
            _values = values;
            LoadList();
        }

        /// <summary>The selected component; the shared total entry for the total, null for none.</summary>
        public ComponentEntry Component
        {
            get
            {
                // With the total row, combo index 0 gives -1 and so the total entry, and combo
                // index 3 gives component 2. Without it, no selection (-1) gives null.
                int index = componentComboBox.SelectedIndex - (_includeTotal ? 1 : 0);
                if (index == -1 && _includeTotal)
                    return EquipmentNodeDataSupport.TotalMassFlowComponentEntry;
                return index < 0 ? null : CompositionDataCollection.Components[index];
            }
            set
            {
                // Null maps to -2, the total entry to -1, and any other entry to its position in
                // the component list.
                int index = value == null ? -2 : value == EquipmentNodeDataSupport.TotalMassFlowComponentEntry ? -1 : CompositionDataCollection.Components.IndexOf(value);
                // Index -2, or -1 when no total row exists, clears the selection; otherwise the
                // index is shifted past the total row. For example, component 2 becomes combo
                // index 3.
                componentComboBox.SelectedIndex = index < -1 || (index == -1 && !_includeTotal) ? -1 : index + (_includeTotal ? 1 : 0);
            }
        }

        /// <summary>The selected component's name; setting an unknown name clears the selection.</summary>
        public string ComponentName
        {
            get
            {
                ComponentEntry entry = Component;
                return entry == null ? null : entry.Component;
            }
            set
            {
                // The total's name is checked first, but the loop overwrites found on every match,
                // so the last component with an equal name wins. No match leaves null, which
                // Component turns into no selection.
                ComponentEntry found = value == EquipmentNodeDataSupport.TotalMassFlowComponentEntry.Component ? EquipmentNodeDataSupport.TotalMassFlowComponentEntry : null;
                foreach (ComponentEntry entry in CompositionDataCollection.Components)
                    if (entry.Component == value)
                        found = entry;
                Component = found;
            }
        }

        public string ComponentDescription
        {
            get { return FormatComponentName(Component); }
        }

        /// <summary>A component as shown to the user: its name and formula.</summary>
        public static string FormatComponentName(ComponentEntry component)
        {
            if (component == null)
                return string.Empty;
            // Leaves out the formula when it is empty or equal to the name, so the same text is
            // never shown twice.
            if (string.IsNullOrEmpty(component.Formula) || component.Formula == component.Component)
                return component.Component;
            return component.Component + " " + component.Formula;
        }

        private void LoadList()
        {
            // Read before Items.Clear resets the selection.
            int selected = componentComboBox.SelectedIndex;
            _loading = true;
            componentComboBox.BeginUpdate();
            componentComboBox.Items.Clear();
            if (_includeTotal)
                componentComboBox.Items.Add(_values == null ? EquipmentNodeDataSupport.TotalMassFlowComponentEntry.Component :
                    string.Format(CultureInfo.CurrentCulture, "{0} ({1:G4})", EquipmentNodeDataSupport.TotalMassFlowComponentEntry.Component, _values.Sum));
            for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
            {
                string name = FormatComponentName(CompositionDataCollection.Components[i]);
                // When values has fewer entries than the component list, the trailing components
                // show their names only.
                componentComboBox.Items.Add(_values == null || i >= _values.Count ? name :
                    string.Format(CultureInfo.CurrentCulture, "{0} ({1:G4})", name, _values[i]));
            }
            componentComboBox.EndUpdate();
            // The old index is restored only if it is still in range; for example, index 5 with 4
            // items clears the selection.
            componentComboBox.SelectedIndex = selected < componentComboBox.Items.Count ? selected : -1;
            _loading = false;
        }

        private void componentComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_loading && ComponentSelected != null)
                ComponentSelected(this, e);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutChildren();
        }

        private void LayoutChildren()
        {
            // Returns while the controls do not exist yet.
            if (componentComboBox == null)
                return;
            // With width 300 and separation 100, the label spans 0 to 97 and the combo starts at
            // 100 with width 200; the combo never gets narrower than 40.
            promptLabel.SetBounds(0, 0, Math.Max(0, _separation - 3), componentComboBox.Height);
            componentComboBox.SetBounds(_separation, 0, Math.Max(40, Width - _separation), componentComboBox.Height);
        }
    }
}
