/*
 * Edits the single reaction of a reactor node, held in _node.Reaction as slot 0 for the key
 * reactant with its conversion, slot 1 for an optional additional reactant, and slots 2 onward for
 * products. SetEquipment binds the node and loads the three component pickers. Each edit button
 * writes into the reaction, then calls UpdateReactionInfo, which re-simulates, rebuilds the list
 * box, the RTF equation and the O/H/C balance, and ends in UpdateButtons. The list box hides an
 * empty slot 1 and inserts a conversion row, so ReactantSelection maps rows back to slot indices.
 */
using System;
using System.Windows.Forms;
using BelneLia.Ethylene.Common;
using System.Text;
using System.Globalization;
using System.Drawing;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	/// <summary>
	/// Properties for the reactor model.
	/// </summary>
	public partial class ReactorProperties: BaseProperties
	{
		/// <summary>
		/// Null until SetEquipment runs; the event handlers use it without a null check, and only
		/// EditModeChanged guards against it.
		/// </summary>
		ReactorNode _node;

		public ReactorProperties()
		{
			this.InitializeComponent();
			// Runs the resize handler once after layout so the elemental balance group's
			// visibility matches the initial size.
			this.ReactorProperties_Resize( null, null );
		}

		public void SetEquipment( ReactorNode node )
		{
			if( node == null )
				throw new ArgumentNullException( "node" );

			// _node must be assigned before UpdateReactionInfo, which reads it throughout.
			base.SetEquipment( node );
			_node = node;

			UpdateReactionInfo();
			this.feedMassFlowUnitControl.Datum = _node.CalculatedFeedFlowRateDatum; 

			// Load the component lists
			this.keyComponentSelectionCtrl.SetValues( node.CalculatedCurrentFullMassComposition );
			this.additionalComponentSelectionCtrl.SetValues( node.CalculatedCurrentFullMassComposition );
			this.productComponentSelectionCtrl.SetValues( node.CalculatedCurrentFullMassComposition );
		}

		/// <summary>
		/// Builds an RTF group for one species, omits a coefficient of exactly 1.0, and subscripts
		/// each run of digits; for example, "C2H4" with stoichiometry 2 becomes "{2 C{\sub 2}H{\sub
		/// 4}}".
		/// </summary>
		private static void AddComponent( StringBuilder text, string compound, double stoichiometry )
		{
			text.Append( "{" );
			if( stoichiometry != 1.0 )
			{
				text.Append( stoichiometry.ToString( CultureInfo.CurrentCulture ) );
				text.Append( " " );
			}
			bool sub = false;
			foreach( char c in compound )
			{
				if( char.IsDigit( c ) )
				{
					if( !sub )
					{
						sub = true;
						text.Append( "{\\sub " );
					}
				}
				else if( sub )
				{
					text.Append( "}" );
					sub = false;
				}
				text.Append( c );
			}
			if( sub )
				text.Append( "}" );
			text.Append( "}" );
		}

        private void UpdateReactionInfo()
        {
            ReactantCollection r = _node.Reaction;
            Reactant rct;

            StringBuilder eqnText = new StringBuilder();
            // Conversion is stored as a fraction and shown as a percentage, so 0.85 is shown as
            // "85".
            keyConversion.Text = (_node.Reaction.Conversion * 100.0).ToString(System.Globalization.CultureInfo.CurrentCulture);
            try
            {
                // Simulation errors are swallowed so the display still refreshes; the composition
                // values read below come from whatever state the node holds afterwards.
                _node.Simulate(ErrorHandler);
            }
            catch
            {
            }

            reactionsListBox.BeginUpdate();
            try
            {
                eqnText.Append(@"{\rtf1 ");

                reactionsListBox.Items.Clear();
                // Row 0 is always the key reactant; each row shows stoichiometry, component and
                // mass fraction before and after the reactor.
                if (r.Count > 0)
                {
                    rct = r[0];
                    this.keyComponentSelectionCtrl.ComponentName = rct.Name;
                    this.keyStoichiometry.Text = rct.Stoichiometry.ToString(CultureInfo.CurrentCulture);
                    reactionsListBox.Items.Add(string.Format("{0} ({1})\t{2:G3} -> {3:G3}", keyStoichiometry.Text, keyComponentSelectionCtrl.ComponentDescription, _node.CalculatedCurrentFullMassComposition[rct.Index], _node.Downstream[0].CalculatedCurrentFullMassComposition[rct.Index]));
                    AddComponent(eqnText, rct.Component.Formula, rct.Stoichiometry);
                }
                // Slot 1 gets a row only when it has a component, which is the gap that
                // ReactantSelection corrects for.
                if (r.Count > 1 && r[1].Component != null)
                {
                    rct = r[1];
                    this.additionalComponentSelectionCtrl.ComponentName = rct.Name;
                    this.additionalStoichiometry.Text = rct.Stoichiometry.ToString(CultureInfo.CurrentCulture);
                    reactionsListBox.Items.Add(string.Format(" + {0} ({1})\t{2:G3} -> {3:G3}", additionalStoichiometry.Text, additionalComponentSelectionCtrl.ComponentDescription, _node.CalculatedCurrentFullMassComposition[rct.Index], _node.Downstream[0].CalculatedCurrentFullMassComposition[rct.Index]));
                    eqnText.Append(" + ");
                    AddComponent(eqnText, rct.Component.Formula, rct.Stoichiometry);
                }
                // The conversion row is added even when the reaction has no reactants.
                reactionsListBox.Items.Add(" => (" + keyConversion.Text + "%)");
                eqnText.Append(" { \\u8594 } ");
                // Products start at slot 2; the first product row gets a blank where later ones
                // get "+".
                for (int i = 2; i < r.Count; i++)
                {
                    rct = r[i];
                    reactionsListBox.Items.Add(string.Format(" {0} {1} ({2})\t{3:G3} -> {4:G3}", (i == 2 ? " " : "+"),
                            r[i].Stoichiometry, ComponentSelectionCtrl.FormatComponentName( r[i].Component ),
                            _node.CalculatedCurrentFullMassComposition[rct.Index], _node.Downstream[0].CalculatedCurrentFullMassComposition[rct.Index]));
                    if (i > 2)
                        eqnText.Append(" + ");
                    AddComponent(eqnText, rct.Component.Formula, rct.Stoichiometry);
                }

                eqnText.Append("}");
                equationRichTextBox.Rtf = eqnText.ToString();
            }
            finally
            {
                reactionsListBox.EndUpdate();
            }

            this.leftO.Text = r.ReactantOxygen.ToString( CultureInfo.CurrentCulture );
            this.leftH.Text = r.ReactantHydrogen.ToString( CultureInfo.CurrentCulture );
            this.leftC.Text = r.ReactantCarbon.ToString( CultureInfo.CurrentCulture );
            this.rightO.Text = r.ProductOxygen.ToString( CultureInfo.CurrentCulture );
            this.rightH.Text = r.ProductHydrogen.ToString( CultureInfo.CurrentCulture );
            this.rightC.Text = r.ProductCarbon.ToString( CultureInfo.CurrentCulture );
            // Each element balance is compared as formatted text, and an unequal pair is shaded
            // MistyRose on both sides.
            this.leftO.BackColor = this.rightO.BackColor = leftO.Text == rightO.Text ? this.BackColor : Color.MistyRose;
            this.leftH.BackColor = this.rightH.BackColor = leftH.Text == rightH.Text ? this.BackColor : Color.MistyRose;
            this.leftC.BackColor = this.rightC.BackColor = leftC.Text == rightC.Text ? this.BackColor : Color.MistyRose;

            UpdateButtons();
            DoFlowsheetNeedsUpdating();
        }

        /// <summary>
        /// Enables each action only when its inputs parse and are valid, then applies the edit-mode
        /// limits on top.
        /// </summary>
        private void UpdateButtons()
        {
            removeButton.Enabled = this.ReactantSelection > 0;
            double d;
            double conv;
            // The key reactant needs stoichiometry above zero, a conversion in (0, 100] percent
            // and a resolved component.
            setKeyButton.Enabled = keyStoichiometry.TryParse(out d) && d > 0.0 && ArithSupport.TryParse(keyConversion.Text, out conv) && conv > 0.0 && conv <= 100.0 &&
                keyComponentSelectionCtrl.Component != null;
            setAdditionalButton.Enabled = _node.Reaction.Count > 0 && additionalStoichiometry.TryParse(out d) && d > 0.0 &&
                additionalComponentSelectionCtrl.Component != null;
            // Products can be added only once slots 0 and 1 exist, and only if the component isn't
            // already in the reaction.
            addButton.Enabled = _node.Reaction.Count > 1 && productStoichiometry.TryParse(out d) && d > 0.0 &&
                productComponentSelectionCtrl.Component != null && _node.Reaction.FindReactant(productComponentSelectionCtrl.ComponentName) == null;
            changeButton.Enabled = this.ReactantSelection > 1 && productStoichiometry.TryParse(out d) && d > 0.0 && productComponentSelectionCtrl.Component != null;
            // Writing Checked raises CheckedChanged when the value differs, which writes it back
            // to the model and marks the design changed.
            this.cbSchedulableConversion.Checked = _node.Reaction.SchedulableConversion;
            // Outside FullDesign, conversion and the set-key button stay editable while removal,
            // component choice and stoichiometry are locked.
            removeButton.Enabled = removeButton.Enabled && EditMode == EditorMode.FullDesign;
            keyComponentSelectionCtrl.Enabled = cbSchedulableConversion.Enabled = keyStoichiometry.Enabled = EditMode == EditorMode.FullDesign;
            gbProducts.Enabled = gbAdditionalComponent.Enabled = EditMode == EditorMode.FullDesign;
        }

        private void setKeyButton_Click( object sender, EventArgs e )
        {
            // Creates slot 0 on first use, then always ensures slot 1 exists so that products
            // begin at slot 2.
            if( _node.Reaction.Count == 0 )
                _node.Reaction.Add( new Reactant() );
            _node.Reaction[ 0 ].Stoichiometry = ParseDouble( keyStoichiometry );
            _node.Reaction[ 0 ].Name = keyComponentSelectionCtrl.ComponentName;
            // The percentage is converted back to a fraction, so "85" becomes 0.85; ParseDouble
            // yields 0 on unparsable text.
            _node.Reaction.Conversion = ParseDouble( keyConversion ) / 100.0;
            if( _node.Reaction.Count == 1 )
                _node.Reaction.Add( new Reactant() );
            UpdateReactionInfo();
            _node.FlowsheetModel.ClearEquations();
        }

        private void setAdditionalButton_Click( object sender, EventArgs e )
        {
            // The button is enabled only when slot 0 exists, so a single Add is enough to create
            // slot 1.
            if( _node.Reaction.Count < 2 )
                _node.Reaction.Add( new Reactant() );
            _node.Reaction[ 1 ].Stoichiometry = ParseDouble( additionalStoichiometry );
            _node.Reaction[ 1 ].Name = additionalComponentSelectionCtrl.ComponentName;
            UpdateReactionInfo();
            _node.FlowsheetModel.ClearEquations();
        }

        private static double ParseDouble( TextBox text )
        {
            double result;
            if( text.TryParse( out result ) )
                return result;
            return 0.0;
        }

        private void addButton_Click( object sender, EventArgs e )
        {
            Reactant r = new Reactant();
            r.Stoichiometry = ParseDouble( productStoichiometry );
            r.Name = productComponentSelectionCtrl.ComponentName;
            // The reactant is appended only if its name resolves to a component; the display
            // refreshes either way.
            if( r.Component != null )
                _node.Reaction.Add( r );
            UpdateReactionInfo();
            _node.FlowsheetModel.ClearEquations();
        }

        private void removeButton_Click( object sender, EventArgs e )
        {
            int selection = this.ReactantSelection;
            // Slot 1 is reset to an empty reactant rather than removed, so products keep starting
            // at slot 2; a selection of 0 or -1 changes nothing.
            if( selection == 1 )
            {
                ReactantCollection r = _node.Reaction;
                r[ 1 ] = new Reactant();
            }
            else if( selection > 1 )
            {
                _node.Reaction.RemoveAt( selection );
            }
            UpdateReactionInfo();
            _node.FlowsheetModel.ClearEquations();
        }

        private void changeButton_Click( object sender, EventArgs e )
        {
            Reactant r = new Reactant();
            // The selected slot is replaced, and the button is enabled only for selections above
            // 1, meaning products.
            _node.Reaction[ ReactantSelection ] = r;
            r.Stoichiometry = ParseDouble( productStoichiometry );
            r.Name = productComponentSelectionCtrl.ComponentName;
            UpdateReactionInfo();
            _node.FlowsheetModel.ClearEquations();
        }

        private void SelectedComponentChanged( object sender, EventArgs e )
        {
            this.UpdateButtons();
        }

        /// <summary>
        /// Invoked by the TextChanged event of key and additional stoichiometry, key conversion,
        /// and product addition stoichiometry. Called as a side effect of selecting various fields.
        /// </summary>
        private void SelectedTextChanged( object sender, EventArgs e )
        {
            this.UpdateButtons();
        }

        /// <summary>
        /// Correct for the gap because we don't display empty reaction components.
        /// </summary>
		private int ReactantSelection
		{
			get
			{
				// With slot 1 hidden, rows are key, conversion, products; so row 2 becomes 3 and
				// then slot 2. With it shown, row 3 becomes slot 2. Either way the conversion row
				// maps to -1.
				int r = this.reactionsListBox.SelectedIndex;
                if( r > 0 && _node.Reaction.Count > 1 && _node.Reaction[ 1 ].Component == null )
                    r++;
                if( r == 2 )
					r = -1;
                else if( r > 2 )
					r--;
				return r;
			}
		}
		
		private void reactionsListBox_SelectedValueChanged( object sender, EventArgs e )
		{
			this.UpdateButtons();
			// Selecting a product row copies its name and stoichiometry into the product editors
			// for use by the change button.
			int index = this.ReactantSelection;
			if( index > 1 )
			{
				this.productComponentSelectionCtrl.ComponentName = _node.Reaction[ index ].Name;
                this.productStoichiometry.Text = _node.Reaction[index].Stoichiometry.ToString(CultureInfo.CurrentCulture);
			}
        }

        private void ReactorProperties_Resize( object sender, EventArgs e )
        {
            // The balance group is shown only when it fits above the remove button.
            this.elementalBalanceGroupBox.Visible = this.removeButton.Top > this.elementalBalanceGroupBox.Bottom;
        }

        private void ReactorProperties_Leave( object sender, EventArgs e )
        {
            // Leaving the editor regenerates the reaction's conversion description before flagging
            // the flowsheet for update.
            _node.Reaction.GenerateConversionDescription();
            DoFlowsheetNeedsUpdating();
        }

        protected override void EditModeChanged()
        {
            base.EditModeChanged();
            // Edit mode can change before SetEquipment, when UpdateButtons would fail on a null
            // node.
            if( _node != null )
                UpdateButtons();
        }

        private void cbSchedulableConversion_CheckedChanged( object sender, EventArgs e )
        {
            // Marks the design changed so the flowsheet picks up the new schedulable setting.
            _node.Reaction.SchedulableConversion = this.cbSchedulableConversion.Checked;
            _node.FlowsheetModel.IsDesignChanged = true;
        }
    }
}
