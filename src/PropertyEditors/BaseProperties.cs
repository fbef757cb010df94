namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;

    /// <summary>
    /// A control that will display a charge's properties.
    /// </summary>
    public class BaseProperties : UserControl
    {
        /// <summary>
        /// What node we are displaying properties for now.
        /// </summary>
        private EquipmentNodeBase _node;

        /// <summary>
        /// What handler we are using for the error returning delegate.
        /// </summary>
        private EquipmentNodeErrorDelegate _errorHandler;

        /// <summary>
        /// Enum for the two layout greyness modes.
        /// </summary>
        public enum EditorMode
        {
            /// <summary>
            /// The full design view.
            /// </summary>
            FullDesign = 0,

            /// <summary>
            /// The restricted design view.
            /// </summary>
            RestrictedDesign = 1
        }

        /// <summary>
        /// What editor mode we are in. Defaults to full design mode (worst mode).
        /// </summary>
        private EditorMode _editorMode;

        /// <summary>
        /// .Net Designer's code holder.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Property name label, or Name: label, was property.
        /// Different in derviced class at least.
        /// </summary>
        private Label label1;

        /// <summary>
        /// Tool tip.
        /// </summary>
        private ToolTip toolTip1;

        /// <summary>
        /// Property name label.
        /// </summary>
        private Label label2;

        /// <summary>
        /// Our description area, protected so that <see cref="FurnaceBankProperties"/> can hide it.
        /// </summary>
        protected internal TextBox descriptionTextBox;

        /// <summary>
        /// Our property name box, protected so that <see cref="FurnaceBankProperties"/> can control tab order.
        /// </summary>
        protected internal TextBox PropertyName;

        /// <summary>
        /// Panel for anticipated stream issues.
        /// </summary>
        private Panel pBottom;

        /// <summary>
        /// Problems area.
        /// </summary>
        private ListBox errorLabel;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseProperties"/> class.
        /// </summary>
        public BaseProperties()
        {
            // Designer setup must come first; the colour logic below reads the ReadOnly state it
            // sets.
            this.InitializeComponent();

            // Hook our error handler.
            this._errorHandler = new EquipmentNodeErrorDelegate(this.FoundProblem);

            // Unglaue us from display at design time, but viewable at run-time.
            if (!this.DesignMode)
            {
                // The border is dropped at run time only; in the designer it stays so the empty
                // list box can be seen.
                this.errorLabel.BorderStyle = BorderStyle.None;
            }

            // Force greyness to the correct colour, as we are deviating from the
            // standard in furnace bank mode! It's a caluger, but it gets the
            // job done.
            if (this.PropertyName.ReadOnly)
            {
                // Colours follow the designer's ReadOnly state here; EditModeChanged keeps them in
                // step later.
                this.PropertyName.ForeColor = DisplayColour.ReadOnly;
            }
            else
            {
                this.PropertyName.ForeColor = DisplayColour.UserEditable;
            }

            if (this.descriptionTextBox.ReadOnly)
            {
                this.descriptionTextBox.ForeColor = DisplayColour.ReadOnly;
            }
            else
            {
                this.descriptionTextBox.ForeColor = DisplayColour.UserEditable;
            }
        }

        /// <summary>
        /// Gets the delegate we're using for node error handling.
        /// </summary>
        protected EquipmentNodeErrorDelegate ErrorHandler
        {
            get
            {
                return this._errorHandler;
            }
        }

        /// <summary>
        /// Gets what node we are presenting this information for.
        /// </summary>
        public EquipmentNodeBase Node
        {
            get
            {
                return this._node;
            }
        }

        /// <summary>
        /// Gets the tool tip object to reference by derived classes.
        /// </summary>
        protected ToolTip ToolTip
        {
            [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", Justification = "Correct here :)")]
            get
            {
                return this.toolTip1;
            }
        }

        /// <summary>
        /// Gets or sets the mode we are in, which greys some controls.
        /// </summary>
        [Category("Behavior")]
        public EditorMode EditMode
        {
            get
            {
                return this._editorMode;
            }

            set
            {
                this._editorMode = value;
                this.EditModeChanged();
            }
        }

        /// <summary>
        /// Occurs when the equipment information has changed such that any
        /// visual rendering needs updating - i.e. in most cases we don't really want that :).
        /// </summary>
        [Category("Action")]
        [Description("Occurs when the equipment information has changed such that any visual rendering needs updating.")]
        public event EventHandler FlowsheetNeedsUpdating;

        /// <summary>
        /// Protected version of event raising; also calls problem detection..
        /// </summary>
        protected void DoFlowsheetNeedsUpdating()
        {
            // Listeners are not told while simulating, but the problem list is always refreshed.
            if (!EquipmentNodeDataSupport.IsSimulating && this.FlowsheetNeedsUpdating != null)
            {
                this.FlowsheetNeedsUpdating(this, new EventArgs());
            }

            this.CheckForProblems();
        }

        /// <summary>
        /// Set what object is being displayed.
        /// </summary>
        /// <param name="node">Chosen node.</param>
        public void SetEquipment(EquipmentNodeBase node)
        {
            this._node = node;
            if (this._node != null)
            {
                // The name is normalised on the node itself when it is shown, so just displaying a
                // node can change it.
                this._node.Name = this._node.GetValidNodeName();
                this.PropertyName.Text = this._node.Name;
                this.descriptionTextBox.Text = this._node.Description;
            }

            // Runs for a null node too, which just empties the problem list.
            this.CheckForProblems();
        }

        /// <summary>
        /// Catch errors, we're just dropping them in a label.
        /// </summary>
        /// <param name="type">The message type.</param>
        /// <param name="message">The text.</param>
        /// <param name="node">The node that discovered the problem.</param>
        private void FoundProblem(BelneLia.Ethylene.Furnace.MessageType type, string message, EquipmentNodeBase node)
        {
            // Problems from every node the checks report on go into the one list; the node
            // argument is not shown.
            this.errorLabel.Items.Add(message + " [" + type.ToString() + "]");
        }

        /// <summary>
        /// Clears our errors and re-tests the node.
        /// </summary>
        public void CheckForProblems()
        {
            // Cleared first so the pre- and post-check results replace the old list instead of
            // adding to it.
            this.errorLabel.Items.Clear();
            if (this._node != null)
            {
                this._node.PreCheck(this._errorHandler);
                this._node.PostCheck(this._errorHandler);
            }
        }

        /// <summary>
        /// User has just finished looking at the name property.
        /// </summary>
        /// <param name="sender">The name edit area.</param>
        /// <param name="e">Standard event data.</param>
        private void PropertyName_Leave(object sender, EventArgs e)
        {
            if (this._node != null)
            {
                // The name box forces upper case, so the stored name is upper case and trimmed.
                this._node.Name = this.PropertyName.Text.Trim(); // Set the node's name to what we just entered.
                this.DoFlowsheetNeedsUpdating();
            }
        }

        /// <summary>
        /// Called to invertigate what the edit mode has been set to, and adjust
        /// the display to suit.
        /// </summary>
        protected virtual void EditModeChanged()
        {
            // Only the name box follows the edit mode here; derived classes may lock more by
            // overriding.
            this.PropertyName.ReadOnly = this._editorMode == EditorMode.FullDesign ? false : true;
            if (this.PropertyName.ReadOnly)
            {
                this.PropertyName.ForeColor = DisplayColour.ReadOnly;
            }
            else
            {
                this.PropertyName.ForeColor = DisplayColour.UserEditable;
            }
        }

        /// <summary>
        /// End of editing the description.
        /// </summary>
        /// <param name="sender">The caption.</param>
        /// <param name="e">Standard event data.</param>
        private void DescriptionTextBox_Leave(object sender, System.EventArgs e)
        {
            if (this._node != null)
            {
                // A description change only re-checks problems; it never asks for the flowsheet to
                // be redrawn.
                this._node.Description = this.descriptionTextBox.Text.Trim();
                this.CheckForProblems();
            }
        }

        /// <summary>
        /// Fix the design key when we're entered into.
        /// </summary>
        /// <param name="sender">The control we entered.</param>
        /// <param name="e">Event data.</param>
        private void BaseProperties_Enter(object sender, EventArgs e)
        {
            this.EnsureDesignKey();
        }

        /// <summary>
        /// Ensure the design key is in place.
        /// </summary>
        protected void EnsureDesignKey()
        {
            // Entering the editor switches the model back to the design key, so edits land on the
            // design data rather than on a run's key.
            if (this._node != null && this._node.FlowsheetModel != null && this._node.FlowsheetModel.CurrentKey != this._node.FlowsheetModel.DesignKey)
            {
                // This needs to be here to restore the moved key from whereever it has left off.
                this._node.FlowsheetModel.CurrentKey = this._node.FlowsheetModel.DesignKey;
            }
        }

        /// <summary>
        /// When the design changes, do we need to redisplay? We don't if this is DesignTime and we're Simulating.
        /// </summary>
        /// <param name="e">Details of change that has occurred so we can work out whether the event is relevant.</param>
        /// <returns>True if we need to respond to the change, false if we don't care about it (i.e. are in the middle of a run).</returns>
        protected bool DatumChangeRequiresUpdate(DatumChangedEventArgs e)
        {
            // Only listen to design time flag, not simulation keys.
            if (e.ChangedKey != this._node.FlowsheetModel.DesignKey)
            {
                return false;
            }

             // Do not care about events with this flag. We only get this flag when beginning an update.
            if ((e.EventType & DatumEventType.BeginUpdate) == DatumEventType.BeginUpdate)
            {
                return false;
            }

            // Ignore remove key events, and add key events with an end update. Because the designer fires remove key, end update; so
            // we don't want to update then when no changes have been made. (If we did update there we would lose the
            // active page!) The designer fires remove key, begin update, begin update, begin update, .., end update, add key.
            if (((e.EventType & DatumEventType.EndUpdate) == DatumEventType.EndUpdate
                && (e.EventType & DatumEventType.KeyAdded) == DatumEventType.KeyAdded)
                || (e.EventType & DatumEventType.KeyRemoved) == DatumEventType.KeyRemoved)
            {
                return false;
            }

            // Only an exact EndUpdate with no other flags lands here; combined flags go on to the
            // DesignTime check.
            if (e.EventType == DatumEventType.EndUpdate)
            {
                // If we're stopping an update that has been going for a while, do nothing both during
                // run and at design.
                return false;
            }

            // Check for design time. We only listen to changes for the design environment here, because because the
            // last clause (if not disabled) covers anything else, and redisplay less often. We also only get
            // DesignTime when the engine decides to flush its cache to the design - i.e. changes do not get here
            // immediately during a run, but the cache is flushed during updates (i.e. option set updating).
            if ((e.DatumBehaviour & DatumBehaviour.DesignTime) != DatumBehaviour.DesignTime)
            {
                return false;
            }

            // Start an update. If we got this flag then we knew it wasn't a DesignTime-only change, i.e. there were
            // options being run, and therefore we need to check whether we are updating for every run. An example of
            // where this is the case is when a recycle option has been made in the furnace tab, but not in the H/C ratio.
            return true;
        }

        /// <summary>
        /// Clean up our shell.
        /// </summary>
        /// <param name="disposing">Is this a call to dispose rather than natural destruction?</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Derived classes clean up through Clear before the designer's components are
                // disposed.
                this.Clear();
            }

            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            // As in the flowsheet control, the tooltip is emptied even during finalisation.
            if (this.toolTip1 != null)
            {
                this.toolTip1.RemoveAll();
                this.toolTip1 = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// A derived class should fill this so that we can clean up after ourselves. This is called
        /// _before_ the designer's clutter is cleaned up.
        /// </summary>
        protected virtual void Clear()
        {
        }

        /// <summary>
        /// .Net Designer-use only.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseProperties));
            this.label1 = new System.Windows.Forms.Label();
            this.PropertyName = new System.Windows.Forms.TextBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.label2 = new System.Windows.Forms.Label();
            this.descriptionTextBox = new System.Windows.Forms.TextBox();
            this.pBottom = new System.Windows.Forms.Panel();
            this.errorLabel = new System.Windows.Forms.ListBox();
            this.pBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // PropertyName
            // 
            this.PropertyName.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            resources.ApplyResources(this.PropertyName, "PropertyName");
            this.PropertyName.Name = "PropertyName";
            this.PropertyName.Leave += new System.EventHandler(this.PropertyName_Leave);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            this.descriptionTextBox.Name = "descriptionTextBox";
            this.descriptionTextBox.Leave += new System.EventHandler(this.DescriptionTextBox_Leave);
            // 
            // pBottom
            // 
            this.pBottom.Controls.Add(this.errorLabel);
            resources.ApplyResources(this.pBottom, "pBottom");
            this.pBottom.Name = "pBottom";
            // 
            // errorLabel
            // 
            resources.ApplyResources(this.errorLabel, "errorLabel");
            this.errorLabel.BackColor = System.Drawing.SystemColors.Control;
            this.errorLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.errorLabel.ForeColor = System.Drawing.Color.Red;
            this.errorLabel.FormattingEnabled = true;
            this.errorLabel.Name = "errorLabel";
            this.errorLabel.SelectionMode = System.Windows.Forms.SelectionMode.None;
            // 
            // BaseProperties
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.descriptionTextBox);
            this.Controls.Add(this.PropertyName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pBottom);
            this.MinimumSize = new System.Drawing.Size(500, 0);
            this.Name = "BaseProperties";
            this.Enter += new System.EventHandler(this.BaseProperties_Enter);
            this.pBottom.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
