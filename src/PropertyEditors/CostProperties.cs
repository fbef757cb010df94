/*
 * Edits a cost node whose contribution is a quadratic in feed mass flow. Constant, linear and
 * quadratic coefficients are entered in unit controls, a label shows the resulting equation, and
 * two read-only controls show the node's computed feed flow and contribution. SetEquipment loads
 * the node into the controls. Coefficient edits refresh the label while the value changes, but
 * they are written back to the node only when a control loses focus; problems are then rechecked
 * and outputs recalculated. The cost/value radio pair sets the node's Type.
 */
using System;
using System.Text;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    public partial class CostProperties : BaseProperties
    {
        /// <summary>
        /// Node being edited. After SetEquipment(null) it is null, and coefficient edits are then
        /// neither stored nor used to recalculate outputs.
        /// </summary>
        private CostNode _node;

        public CostProperties()
        {
            InitializeComponent();
        }

        public void SetEquipment(CostNode node)
        {
            _node = node;
            base.SetEquipment(node);

            constantControl.Units = Units.Rate.Display;
            // Linear and quadratic units are derived from the rate and mass-flow unit sets,
            // matching the MassFlow and MassFlow^2 factors shown in the equation label.
            linearControl.Units = UnitSet.FromExistingInverse(Units.Rate, Units.MassFlowrate).Display;
            quadraticControl.Units = UnitSet.FromExistingInverseSquare(Units.Rate, Units.MassFlowrate).Display;
            flowUnitControl.Units = Units.MassFlowrate.Display;
            contributionUnitControl.Units = Units.Rate.Display;
            if (_node != null)
            {
                constantControl.Value = node.ConstantTerm;
                linearControl.Value = node.LinearTerm;
                quadraticControl.Value = node.QuadraticTerm;
                // Any type other than Cost selects the value button. Setting Checked here can
                // raise TypeChanged, which finds the node type already matching and leaves it
                // unchanged.
                switch (_node.Type)
                {
                    case (CostNode.CostType.Cost):
                        costRadioButton.Checked = true; break;
                    default:
                        valueRadioButton.Checked = true; break;
                }
            }

            UpdateEquation();
            UpdateControls();
            UpdateOutput();
        }

        private void constantControl_Leave(object sender, EventArgs e)
        {
            if (_node != null)
            {
                _node.ConstantTerm = constantControl.Value;
            }
            // Rechecked and recalculated after storing, so the contribution reflects the new term.
            CheckForProblems();
            UpdateOutput();
        }

        private void linearControl_Leave(object sender, EventArgs e)
        {
            if (_node != null)
            {
                _node.LinearTerm = linearControl.Value;
            }

            CheckForProblems();
            UpdateOutput();
        }

        protected override void EditModeChanged()
        {
            base.EditModeChanged();

            if (_node != null)
            {
                UpdateControls();
            }
        }

        /// <summary>
        /// Each term that is neither zero nor NaN is appended with its sign split from its
        /// magnitude, formatted to four significant digits; zero or NaN terms are left out. The
        /// constant is shown as stored, while linear and quadratic values pass through their units'
        /// External conversion. Example: a cost node with constant -5, quadratic 0 and a linear
        /// value converting to 0.25 shows "Cost = ... - 5 + 0.25.MassFlow".
        /// </summary>
        private void UpdateEquation()
        {
            double value;
            StringBuilder builder = new StringBuilder();

            if (costRadioButton.Checked)
            {
                builder.Append("Cost");
            }
            else
            {
                builder.Append("Value");
            }

            builder.Append(" = ...");

            value = constantControl.Value;
            if (!Double.IsNaN(value) && value != 0.0)
            {
                builder.AppendFormat(" {0} {1:G4}", value < 0.0 ? "-" : "+", Math.Abs(value));
            }

            value = linearControl.Value;
            if (!Double.IsNaN(value) && value != 0.0)
            {
                builder.AppendFormat(" {0} {1:G4}.MassFlow", value < 0.0 ? "-" : "+", Math.Abs(linearControl.Units.External(value)));
            }

            value = quadraticControl.Value;
            if (!Double.IsNaN(value) && value != 0.0)
            {
                builder.AppendFormat(" {0} {1:G4}.MassFlow^2", value < 0.0 ? "-" : "+", Math.Abs(quadraticControl.Units.External(value)));
            }

            equationLabel.Text = builder.ToString();
        }

        private void UpdateControls()
        {
            // The cost/value choice can be changed only in full design mode.
            costRadioButton.Enabled = valueRadioButton.Enabled = EditMode == EditorMode.FullDesign;
        }

        /// <summary>
        /// Only the cost button has this handler. Checking either button of the pair changes the
        /// cost button's state, so the handler fires for both. The node type and label change only
        /// when the node differs from the selection.
        /// </summary>
        private void TypeChanged(object sender, EventArgs e)
        {
            if (costRadioButton.Checked)
            {
                if (_node.Type == CostNode.CostType.Value)
                {
                    _node.Type = CostNode.CostType.Cost;
                    UpdateEquation();
                }
            }
            else
            {
                if (_node.Type == CostNode.CostType.Cost)
                {
                    _node.Type = CostNode.CostType.Value;
                    UpdateEquation();
                }
            }
            CheckForProblems();
            UpdateOutput();
        }

        /// <summary>
        /// Fires as a coefficient value changes, so the label tracks entries before they are
        /// committed to the node on Leave.
        /// </summary>
        private void CoefficientChanged(object sender, EventArgs e)
        {
            UpdateEquation();
        }

        private void quadraticControl_Leave(object sender, EventArgs e)
        {
            if (_node != null)
            {
                _node.QuadraticTerm = quadraticControl.Value;
            }

            CheckForProblems();
            UpdateOutput();
        }

        /// <summary>
        /// Recalculates the node's derived quantities from the mass flows, reporting errors to
        /// EquipmentNodeDataSupport.EquipmentNodeErrorDump, then shows the current feed flow and
        /// contribution.
        /// </summary>
        private void UpdateOutput()
        {
            if (_node != null)
            {
                _node.CalculateDerivedFromMassFlows(EquipmentNodeDataSupport.EquipmentNodeErrorDump);
                flowUnitControl.Value = _node.CalculatedCurrentFeedFlowRate;
                contributionUnitControl.Value = _node.Contribution;
            }
        }

    }
}
