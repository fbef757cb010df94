/*
 * Stacks a caption, a normalisation drop-down and a component selector. The constructor fills the
 * drop-down with every ComponentChartNormalisation value and selects the first one, so the typed
 * property can be read straight away.
 */
using System;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// The panel of the flowsheet's composition overlays: a caption, the normalisation of the
    /// charts and the component selector.
    /// </summary>
    public class ComponentChartCtrl : UserControl
    {
        private Label captionLabel;
        private ComboBox normalisationComboBox;
        private ComponentSelectorCtrl componentSelector;

        public ComponentChartCtrl()
        {
            InitializeComponent();
            foreach (ComponentChartNormalisation value in Enum.GetValues(typeof(ComponentChartNormalisation)))
                normalisationComboBox.Items.Add(value);
            normalisationComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Docking is applied from the last control added, so the caption goes on top, the
        /// drop-down below it, and the selector fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.captionLabel = new Label();
            this.normalisationComboBox = new ComboBox();
            this.componentSelector = new ComponentSelectorCtrl();
            this.SuspendLayout();
            this.captionLabel.Dock = DockStyle.Top;
            this.captionLabel.Height = 22;
            this.captionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.normalisationComboBox.Dock = DockStyle.Top;
            this.normalisationComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.componentSelector.Dock = DockStyle.Fill;
            this.Controls.Add(this.componentSelector);
            this.Controls.Add(this.normalisationComboBox);
            this.Controls.Add(this.captionLabel);
            this.Name = "ComponentChartCtrl";
            this.Size = new System.Drawing.Size(250, 400);
            this.ResumeLayout(false);
        }

        public string Caption
        {
            get { return captionLabel.Text; }
            set { captionLabel.Text = value; }
        }

        public ComponentSelectorCtrl ComponentSelector
        {
            get { return componentSelector; }
        }

        public ComboBox Normalisation
        {
            get { return normalisationComboBox; }
        }

        /// <summary>
        /// The cast works because the drop-down's items are the enum values added in the
        /// constructor.
        /// </summary>
        public ComponentChartNormalisation ComponentChartNormalisation
        {
            get { return (ComponentChartNormalisation)normalisationComboBox.SelectedItem; }
        }
    }
}
