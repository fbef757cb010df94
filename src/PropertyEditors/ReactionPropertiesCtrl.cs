/*
 * Edits one reaction, a ReactantCollection, for an equipment node. Index 0 holds the key reactant,
 * which carries the conversion; index 1 holds an optional additional reactant; indexes 2 and up
 * are products. Each button writes its text boxes into the collection. It then calls
 * UpdateReactionInfo, which re-simulates the node, rebuilds the list and the RTF equation,
 * refreshes the C/H/O balance and re-enables buttons, and finally clears the flowsheet's
 * equations. SetEquipment must run before any handler, because the handlers use _node and
 * _reaction.
 */
using System;
using System.Text;
using System.Windows.Forms;

using BelneLia.Ethylene.Common;
using System.Globalization;
using System.Drawing;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    public partial class ReactionPropertiesCtrl : UserControl
    {
        private EquipmentNodeBase _node;
        /// <summary>
        /// Non-null only when the bound node is a FedMultiReactorNode.
        /// </summary>
        private FedMultiReactorNode _fbrNode;
        private ReactantCollection _reaction;
        private EquipmentNodeErrorDelegate _errorHandler;

        public ReactionPropertiesCtrl()
        {
            InitializeComponent();
            // The resize handler ignores its arguments; this call sets the initial visibility of
            // the elemental balance group.
            ReactionPropertiesCtrl_Resize(null, null);
            TextBox textBox = keyConversion;
            TextBox textBox1 = keyStoichiometry;
            Color color;
            Color color1;
            // The chained assignments give all four user-entered text boxes the same editable
            // colour.
            additionalStoichiometry.ForeColor = color1 = productStoichiometry.ForeColor = DisplayColour.UserEditable;
            textBox1.ForeColor = color = color1;
            textBox.ForeColor = color;
        }

        public void SetEquipment(EquipmentNodeBase node, EquipmentNodeErrorDelegate errorHandler, ReactantCollection reaction)
        {
            if (node == null)
                throw new ArgumentNullException("node");
          
            _node = node;
            _fbrNode = node as FedMultiReactorNode;
            // reaction must be non-null, because UpdateReactionInfo reads it at once.
            _reaction = reaction;
            _errorHandler = errorHandler;

            UpdateReactionInfo();

            keyComponentSelectionCtrl.SetValues(node.CalculatedCurrentFullMassComposition);
            additionalComponentSelectionCtrl.SetValues(node.CalculatedCurrentFullMassComposition);
            productComponentSelectionCtrl.SetValues(node.CalculatedCurrentFullMassComposition);

            // A fed reactor with more than one reaction and a feed component index has its
            // additional component fixed to that component, and its selector is disabled.
            if (_fbrNode != null && _fbrNode.Reactions.Count > 1)
            {
                int selection;
                if (_fbrNode.FeedComponentIndex.HasValue)
                {
                    selection = _fbrNode.FeedComponentIndex.Value;
                    additionalComponentSelectionCtrl.Component = CompositionDataCollection.Components[selection];
                    additionalComponentSelectionCtrl.Enabled = false;
                }
            }
        }
        
        /// <summary>
        /// Appends one RTF group for a species. The stoichiometry is omitted when it is 1, and each
        /// run of digits in the formula is put in a subscript group, so "C2H4" with stoichiometry 2
        /// becomes {2 C{\sub 2}H{\sub 4}}.
        /// </summary>
        private static void AddComponent(StringBuilder text, string compound, Double stoichiometry)
        {
            text.Append("{");
            if (stoichiometry != 1)
            {
                text.Append(stoichiometry.ToString(CultureInfo.CurrentCulture));
                text.Append(" ");
            }
            bool sub = false;
            foreach (char c in compound)
            {
                if (char.IsDigit(c))
                {
                    if (!sub)
                    {
                        sub = true;
                        text.Append("{\\sub ");
                    }
                }
                else
                {
                    if (sub)
                    {
                        text.Append("}");
                        sub = false;
                    }
                }
                text.Append(c);
            }
            // Closes a digit run that ends the formula.
            if (sub)
                text.Append("}");
            text.Append("}");
        }

        private void UpdateReactionInfo()
        {
            StringBuilder text = new StringBuilder();
            // Conversion is stored as a fraction and shown as a percentage, so 0.25 displays as
            // 25.
            keyConversion.Text = (_reaction.Conversion * 100).ToString(CultureInfo.CurrentCulture);
            // Any exception from Simulate is discarded so the editor still refreshes; the flows
            // shown below then come from whatever state the node holds.
            try
            {
                _node.Simulate(_errorHandler);
            }
            catch
            { }

            // EndUpdate sits in finally so list redrawing resumes even if building the rows
            // throws.
            reactionsListBox.BeginUpdate();
            try
            {
                text.Append(@"{\rtf1 ");
                reactionsListBox.Items.Clear();
                // Each reactant row shows its stoichiometry, its component, and that component's
                // mass composition at the node and at its first downstream node, formatted to
                // three significant figures.
                if (_reaction.Count > 0)
                {
                    Reactant reactant = _reaction[0];
                    keyComponentSelectionCtrl.ComponentName = reactant.Name;
                    keyStoichiometry.Text = reactant.Stoichiometry.ToString(CultureInfo.CurrentCulture);
                    reactionsListBox.Items.Add(String.Format("{0} ({1})\t{2:G3} -> {3:G3}", keyStoichiometry.Text, keyComponentSelectionCtrl.ComponentDescription, _node.CalculatedCurrentFullMassComposition[reactant.Index], _node.Downstream[0].CalculatedCurrentFullMassComposition[reactant.Index]));
                    AddComponent(text, reactant.Component.Formula, reactant.Stoichiometry);
                }
                // Slot 1 can hold an empty placeholder reactant, which gets no row and no term.
                if (_reaction.Count > 1 && _reaction[1].Component != null)
                {
                    Reactant reactant = _reaction[1];
                    additionalComponentSelectionCtrl.ComponentName = reactant.Name;
                    additionalStoichiometry.Text = reactant.Stoichiometry.ToString(CultureInfo.CurrentCulture);
                    reactionsListBox.Items.Add(String.Format(" + {0} ({1})\t{2:G3} -> {3:G3}", additionalStoichiometry.Text, additionalComponentSelectionCtrl.ComponentDescription, _node.CalculatedCurrentFullMassComposition[reactant.Index], _node.Downstream[0].CalculatedCurrentFullMassComposition[reactant.Index]));
                    text.Append(" + ");
                    AddComponent(text, reactant.Component.Formula, reactant.Stoichiometry);
                }
                // This row separates reactants from products, so the list rows and the collection
                // indexes differ by one or two; ReactantSelection maps them back.
                reactionsListBox.Items.Add(" => (" + keyConversion.Text + "%)");
                text.Append(@" { \u8594 } ");
                // Products start at index 2. The first product gets a blank instead of "+" in the
                // list and no separator in the equation.
                for (int i = 2; i < _reaction.Count; i++)
                {
                    Reactant reactant = _reaction[i];
                    reactionsListBox.Items.Add(String.Format(" {0} {1} ({2})\t{3:G3} -> {4:G3}", i == 2 ? " " : "+", _reaction[i].Stoichiometry, ComponentSelectionCtrl.FormatComponentName(_reaction[i].Component), _node.CalculatedCurrentFullMassComposition[reactant.Index], _node.Downstream[0].CalculatedCurrentFullMassComposition[reactant.Index]));

                    if (i > 2)
                        text.Append(" + ");

                    AddComponent(text, reactant.Component.Formula, reactant.Stoichiometry);
                }
                text.Append("}");
                equationRichTextBox.Rtf = text.ToString();
            }
            finally
            {
                reactionsListBox.EndUpdate();
            }
            leftO.Text = _reaction.ReactantOxygen.ToString(CultureInfo.CurrentCulture);
            leftH.Text = _reaction.ReactantHydrogen.ToString(CultureInfo.CurrentCulture);
            leftC.Text = _reaction.ReactantCarbon.ToString(CultureInfo.CurrentCulture);
            rightO.Text = _reaction.ProductOxygen.ToString(CultureInfo.CurrentCulture);
            rightH.Text = _reaction.ProductHydrogen.ToString(CultureInfo.CurrentCulture);
            rightC.Text = _reaction.ProductCarbon.ToString(CultureInfo.CurrentCulture);
            // The element totals are compared as formatted text. Unbalanced pairs are tinted, and
            // balanced ones take the control's background.
            leftO.BackColor = rightO.BackColor = leftO.Text == rightO.Text ? BackColor : Color.MistyRose;
            leftH.BackColor = rightH.BackColor = leftH.Text == rightH.Text ? BackColor : Color.MistyRose;
            leftC.BackColor = rightC.BackColor = leftC.Text == rightC.Text ? BackColor : Color.MistyRose;

            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // The key reactant (0) and the arrow row or no selection (-1) cannot be removed.
            removeButton.Enabled = ReactantSelection > 0;
            double result;

            // result is reused. Stoichiometry must be positive, conversion must be in (0, 100],
            // and a component must be chosen.
            setKeyButton.Enabled = ArithSupport.TryParse(keyStoichiometry, out result) && result > 0
                && ArithSupport.TryParse(keyConversion.Text, out result) && result > 0 && result <= 100
                && keyComponentSelectionCtrl.Component != null;

            // An additional reactant needs a key reactant first.
            setAdditionalButton.Enabled = _reaction.Count > 0 && ArithSupport.TryParse(additionalStoichiometry, out result)
                && result > 0 && additionalComponentSelectionCtrl.Component != null;

            // Adding a product needs slots 0 and 1 to exist, a positive stoichiometry, a chosen
            // component, and a name not already in the reaction.
            addButton.Enabled = _reaction.Count > 1 && ArithSupport.TryParse(productStoichiometry, out result) && result > 0 &&
                productComponentSelectionCtrl.Component != null && _reaction.FindReactant(productComponentSelectionCtrl.ComponentName) == null;

            // Only product rows (collection index above 1) can be changed.
            changeButton.Enabled = ReactantSelection > 1 && ArithSupport.TryParse(productStoichiometry, out result) && result > 0 &&
                productComponentSelectionCtrl.Component != null;

            // If this changes the box's state, CheckedChanged fires, and its handler marks the
            // design changed.
            cbSchedulableConversion.Checked = _reaction.SchedulableConversion;
        }

        private void setKeyButton_Click(object sender, EventArgs e)
        {
            if (_reaction.Count == 0)
                _reaction.Add(new Reactant());

            _reaction[0].Stoichiometry = ParseDouble(keyStoichiometry);
            _reaction[0].Name = keyComponentSelectionCtrl.ComponentName;
            // Typing 25 stores 0.25. An empty placeholder is then added at index 1 so that
            // products added later land at index 2 and up.
            _reaction.Conversion = ParseDouble(keyConversion) / 100;
            if (_reaction.Count == 1)
                _reaction.Add(new Reactant());

            UpdateReactionInfo();
            _node.FlowsheetModel.ClearEquations();
        }

        private void setAdditionalButton_Click(object sender, EventArgs e)
        {
            if (_reaction.Count < 2)
                _reaction.Add(new Reactant());
            _reaction[1].Stoichiometry = ParseDouble(additionalStoichiometry);
            _reaction[1].Name = additionalComponentSelectionCtrl.ComponentName;
            UpdateReactionInfo();
            _node.FlowsheetModel.ClearEquations();
        }

        /// <summary>
        /// Returns 0 when the text does not parse; the buttons that call this are enabled only when
        /// it does parse.
        /// </summary>
        private static Double ParseDouble(TextBox text)
        {
            Double result;
            if (ArithSupport.TryParse(text, out result))
                return result;

            return 0;
        }


        private void addButton_Click(object sender, EventArgs e)
        {
            Reactant reactant = new Reactant();
            reactant.Stoichiometry = ParseDouble(productStoichiometry);
            reactant.Name = productComponentSelectionCtrl.ComponentName;
            // The reactant is added only if setting its name gave it a component.
            if (reactant.Component != null)
                _reaction.Add(reactant);
            UpdateReactionInfo();
            _node.FlowsheetModel.ClearEquations();
        }

        private void removeButton_Click(object sender, EventArgs e)
        {
            int selection = ReactantSelection;
            // Removing slot 1 puts an empty reactant there instead of shifting the products down
            // from index 2; products are removed outright.
            if (selection == 1)
                _reaction[1] = new Reactant();
            else if (selection > 1)
                _reaction.RemoveAt(selection);
            UpdateReactionInfo();
            _node.FlowsheetModel.ClearEquations();
        }

        private void changeButton_Click(object sender, EventArgs e)
        {
            Reactant reactant = new Reactant();
            // Replaces the whole reactant at the selected product index.
            _reaction[ReactantSelection] = reactant;
            reactant.Stoichiometry = ParseDouble(productStoichiometry);
            reactant.Name = productComponentSelectionCtrl.ComponentName;
            UpdateReactionInfo();
            _node.FlowsheetModel.ClearEquations();
        }

        private void SelectedComponentChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void SelectedTextChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// Converts a list row to a collection index, with -1 for no selection or the arrow row.
        /// With slot 1 filled, rows 0, 1 and 2 are key, additional and arrow, so row 3 maps to 2.
        /// With slot 1 empty, row 1 is the arrow: it becomes 2 and then -1, and row 2 becomes 3 and
        /// then 2.
        /// </summary>
        private Int32 ReactantSelection
        {
            get
            {
                int selection = reactionsListBox.SelectedIndex;

                // correct for case when no additional component is defined
                if (selection > 0 && _reaction.Count > 1 && _reaction[1].Component == null)
                    selection++;

                if (selection == 2)
                    selection = -1;
                else
                if (selection > 2)
                    selection--;
                return selection;
            }
        }

        private void reactionsListBox_SelectedValueChanged(object sender, EventArgs e)
        {
            UpdateButtons();
            int selection = ReactantSelection;
            // Loading a selected product into the product editors lets Change edit it; setting
            // these texts also fires TextChanged, which calls UpdateButtons again.
            if (selection > 1)
            {
                productComponentSelectionCtrl.ComponentName = _reaction[selection].Name;
                productStoichiometry.Text = _reaction[selection].Stoichiometry.ToString(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Hides the group when its bottom reaches the remove button's top.
        /// </summary>
        private void ReactionPropertiesCtrl_Resize(object sender, EventArgs e)
        {
            // Hide the elemental balance group if there isn't enough space
            elementalBalanceGroupBox.Visible = removeButton.Top > elementalBalanceGroupBox.Bottom;
        }

        private void ReactionPropertiesCtrl_Leave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Does nothing until SetEquipment has bound a node.
        /// </summary>
        protected void EditModeChanged()
        {
            if (_node != null)
            {
                UpdateButtons();
            }
        }

        /// <summary>
        /// The checkbox writes straight into the reaction and flags the design as changed, without
        /// clearing equations.
        /// </summary>
        private void cbSchedulableConversion_CheckedChanged(object sender, EventArgs e)
        {
            _reaction.SchedulableConversion = cbSchedulableConversion.Checked;
            _node.FlowsheetModel.IsDesignChanged = true;
        }

    }
}
