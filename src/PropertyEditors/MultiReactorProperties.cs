/*
 * Property editor for a multi-reactor node. It lists the node's reactions and lets the user add,
 * edit, remove and reorder them. When the node is a FedMultiReactorNode, it also shows the second
 * feed's name, costs, flow and reactant excess. SetEquipment must run before the buttons are used,
 * since the handlers read _node. The list box is rebuilt from _node.Reactions after every reaction
 * change, so its indices match the node's collection, and ReactionSelection depends on that. Each
 * edit sets IsDesignChanged on the flowsheet model, but typing in the second-feed name defers
 * DoFlowsheetNeedsUpdating until the box loses focus.
 */
using System.Windows.Forms;
namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    /// <summary>
    /// Defines the UnitControl to display or modify value for a multi reaction furnace definition
    /// </summary>
    public class MultiReactorProperties : BaseProperties
    {
        #region Data
        /// <summary>
        /// The node being edited, set by SetEquipment and read by the reaction and second-feed
        /// handlers.
        /// </summary>
        private MultiReactorNode _node;
        /// <summary>
        /// _node as a FedMultiReactorNode, or null when it is not one; only the second-feed
        /// handlers use it, and their group box is hidden when it is null.
        /// </summary>
        private FedMultiReactorNode _fmrNode;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button removeButton;
        private UnitControl feedMassFlowUnitControl;
        private System.Windows.Forms.Button bMoveUp;
        private System.Windows.Forms.Button bAdd;
        private System.Windows.Forms.Button bEdit;
        private System.Windows.Forms.Button bMoveDown;
        private System.Windows.Forms.ListBox reactionsListBox;
        private System.Windows.Forms.GroupBox gbReactions;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.GroupBox gbSecondFeed;
        private UnitControl ucSecondTotalFlow;
        private UnitControl ucReactantExcess;
        private UnitControl ucSecondTotalCost;
        private UnitControl ucSecondFeedCost;
        private System.Windows.Forms.TextBox tbSecondName;
        private System.Windows.Forms.Label lSecondName;
        #endregion
        #region Initialisation and Termination
        /// <summary>
        /// Constructor
        /// </summary>
        public MultiReactorProperties()
            : base()
        {
            InitializeComponent();
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Populates the dialog with data from the specified equipment
        /// </summary>
        /// <param name="node"></param>
        public void SetEquipment(MultiReactorNode node)
        {
            base.SetEquipment(node);
            // _node and _fmrNode are assigned before tbSecondName.Text is set, because that
            // assignment can raise TextChanged, whose handler writes through both fields.
            _node = node;
            if((_fmrNode = node as FedMultiReactorNode)!=null)
            {
                gbSecondFeed.Visible = true;
                tbSecondName.Text = _fmrNode.ReactantStreamName;
                tbSecondName.ForeColor = DisplayColour.UserEditable;
                tbSecondName.BackColor = DisplayColour.UserEditableBackground;
                ucSecondFeedCost.Datum = _fmrNode.ReactantStreamCostDatum;
                ucSecondTotalCost.Datum = _fmrNode.ReactantStreamTotalCostDatum;
                ucSecondTotalFlow.Datum = _fmrNode.ReactantMassFlowDatum;
                ucReactantExcess.Datum = _fmrNode.ReactantExcessDatum;
            }
            else
            {
                gbSecondFeed.Visible = false;
            }
            // The list is filled before UpdateButtons, which enables buttons from the current
            // selection.
            UpdateReactionInfo();
            UpdateButtons();
            feedMassFlowUnitControl.Datum = _node.CalculatedFeedFlowRateDatum;

        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Rebuilds the list box from _node.Reactions so list indices match the collection. It
        /// keeps the previous selected index and selects the first reaction when nothing was
        /// selected and the list is not empty; on an empty list the index stays -1. BeginUpdate,
        /// with EndUpdate in finally, suppresses repainting while the items are replaced, even if
        /// an add throws.
        /// </summary>
        private void UpdateReactionInfo()
        {
            reactionsListBox.BeginUpdate();
            try
            {
                int oldselection = reactionsListBox.SelectedIndex;
                reactionsListBox.Items.Clear();
                foreach (ReactantCollection reaction in _node.Reactions)
                {
                    reactionsListBox.Items.Add(reaction);
                }
                if (oldselection < 0 && reactionsListBox.Items.Count > 0)
                    oldselection = 0;
                reactionsListBox.SelectedIndex = oldselection;
            }
            finally
            {
                reactionsListBox.EndUpdate();
            }
        }
        /// <summary>
        /// Edit and Remove need a selection; Move Up also needs it not to be first, and Move Down
        /// not to be last. With three reactions and index 2 selected, Move Up is enabled and Move
        /// Down is not, since 2 &lt; 3 - 1 is false.
        /// </summary>
        private void UpdateButtons()
        {
            removeButton.Enabled = bEdit.Enabled = ReactionSelection != null;
            bMoveUp.Enabled = removeButton.Enabled && reactionsListBox.SelectedIndex > 0;
            bMoveDown.Enabled = removeButton.Enabled && reactionsListBox.SelectedIndex < reactionsListBox.Items.Count - 1;
        }
        /// <summary>
        /// Maps the list box index directly into _node.Reactions, which holds only while
        /// UpdateReactionInfo keeps both in the same order; returns null when nothing is selected.
        /// </summary>
        private ReactantCollection ReactionSelection
        {
            get
            {
                return reactionsListBox.SelectedIndex < 0 ? null :
                    _node.Reactions[reactionsListBox.SelectedIndex];
            }
        }

        private void bEdit_Click(object sender, System.EventArgs e)
        {
            ReactantCollection reaction = ReactionSelection;
            // ReactionDlg edits the reaction in place and restores it itself when the dialog is
            // not accepted, so only the accepted case regenerates the description; the design is
            // marked changed either way.
            if (ReactionDlg.EditReaction(ParentForm, _node, reaction, ErrorHandler) == DialogResult.OK)
                reaction.GenerateConversionDescription();
            UpdateReactionInfo();
            UpdateButtons();

            _node.FlowsheetModel.IsDesignChanged = true;
            DoFlowsheetNeedsUpdating();
        }
        private void addButton_Click(object sender, System.EventArgs e)
        {
            // The new reaction joins the node before the dialog opens so it is edited as part of
            // the node, and is taken out again if the dialog is not accepted.
            ReactantCollection reaction = new ReactantCollection();
            _node.AddReaction(reaction);
            if (ReactionDlg.EditReaction(ParentForm, _node, reaction, ErrorHandler) != DialogResult.OK)
                _node.RemoveReaction(reaction);
            else
            {
                reaction.GenerateConversionDescription();
                reactionsListBox.Items.Add(reaction);
            }
            UpdateReactionInfo();
            UpdateButtons();

            _node.FlowsheetModel.IsDesignChanged = true;
            DoFlowsheetNeedsUpdating();
        }
        private void removeButton_Click(object sender, System.EventArgs e)
        {
            ReactantCollection reaction = ReactionSelection;
            // The node is changed first; the rebuild that follows takes the list contents from the
            // node's collection.
            _node.RemoveReaction(reaction);
            reactionsListBox.Items.Remove(reaction);
            UpdateReactionInfo();
            UpdateButtons();
            _node.FlowsheetModel.IsDesignChanged = true;
            DoFlowsheetNeedsUpdating();
        }
        #endregion
        #region Event Handler Overrides
        private void reactionsListBox_SelectedValueChanged(object sender, System.EventArgs e)
        {
            UpdateButtons();
        }

        private void ReactorProperties_Leave(object sender, System.EventArgs e)
        {
            DoFlowsheetNeedsUpdating();
        }

        /// <summary>
        /// _node is null until SetEquipment runs, so the button update is skipped before then.
        /// </summary>
        protected override void EditModeChanged()
        {
            base.EditModeChanged();
            if (_node != null)
                UpdateButtons();
        }

        private void bMoveUp_Click(object sender, System.EventArgs e)
        {
            ReactantCollection reaction = ReactionSelection;
            // Moves the reaction by removing it and reinserting it one place earlier. With [A, B,
            // C] and C at index 2, removal gives [A, B] and insertion at 1 gives [A, C, B]; index
            // 1 is then selected so the moved reaction stays selected.
            int oldIndex = reactionsListBox.SelectedIndex;
            _node.RemoveReaction(reaction);
            _node.InsertReaction(reaction, oldIndex - 1);
            UpdateReactionInfo();
            reactionsListBox.SelectedIndex = oldIndex - 1;
            UpdateButtons();
            _node.FlowsheetModel.IsDesignChanged = true;
            DoFlowsheetNeedsUpdating();

            // Focus goes to the Add button, which stays enabled, since the clicked move button may
            // just have been disabled by UpdateButtons at either end of the list.
            bAdd.Focus();
        }

        private void bMoveDown_Click(object sender, System.EventArgs e)
        {
            ReactantCollection reaction = ReactionSelection;
            // Mirror of the move-up case; Move Down is only enabled above the last item, so
            // oldIndex + 1 is at most the count left after the removal.
            int oldIndex = reactionsListBox.SelectedIndex;
            _node.RemoveReaction(reaction);
            _node.InsertReaction(reaction, oldIndex + 1);
            UpdateReactionInfo();
            reactionsListBox.SelectedIndex = oldIndex + 1;
            UpdateButtons();
            _node.FlowsheetModel.IsDesignChanged = true;
            DoFlowsheetNeedsUpdating();

            bAdd.Focus();
        }

        private void tbSecondName_TextChanged(object sender, System.EventArgs e)
        {
            // Only marks the design changed; the flowsheet update waits for tbSecondName_Leave, so
            // it does not run on every keystroke.
            _fmrNode.ReactantStreamName = tbSecondName.Text;
            _node.FlowsheetModel.IsDesignChanged = true;
        }

        /// <summary>
        /// Shared by the editable reactant-excess and feed-cost controls; the read-only total cost
        /// and flow controls are not wired to it.
        /// </summary>
        private void ucSecondFeed_DatumChanged()
        {
            _node.FlowsheetModel.IsDesignChanged = true;
            DoFlowsheetNeedsUpdating();
        }

        private void tbSecondName_Leave(object sender, System.EventArgs e)
        {
            DoFlowsheetNeedsUpdating();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            // The tooltip is emptied and released on every Dispose call, whether or not disposing
            // is true.
            if (toolTip1 != null)
            {
                toolTip1.RemoveAll();
                toolTip1 = null;
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultiReactorProperties));
            this.reactionsListBox = new System.Windows.Forms.ListBox();
            this.removeButton = new System.Windows.Forms.Button();
            this.feedMassFlowUnitControl = new UnitControl();
            this.bMoveUp = new System.Windows.Forms.Button();
            this.bAdd = new System.Windows.Forms.Button();
            this.bEdit = new System.Windows.Forms.Button();
            this.bMoveDown = new System.Windows.Forms.Button();
            this.gbReactions = new System.Windows.Forms.GroupBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.gbSecondFeed = new System.Windows.Forms.GroupBox();
            this.tbSecondName = new System.Windows.Forms.TextBox();
            this.lSecondName = new System.Windows.Forms.Label();
            this.ucSecondTotalFlow = new UnitControl();
            this.ucReactantExcess = new UnitControl();
            this.ucSecondTotalCost = new UnitControl();
            this.ucSecondFeedCost = new UnitControl();
            this.gbReactions.SuspendLayout();
            this.panel1.SuspendLayout();
            this.gbSecondFeed.SuspendLayout();
            this.SuspendLayout();
            // 
            // descriptionTextBox
            // 
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            // 
            // reactionsListBox
            // 
            resources.ApplyResources(this.reactionsListBox, "reactionsListBox");
            this.reactionsListBox.BackColor = System.Drawing.SystemColors.Window;
            this.reactionsListBox.DisplayMember = "Equation";
            this.reactionsListBox.Name = "reactionsListBox";
            this.reactionsListBox.ValueMember = "Equation";
            this.reactionsListBox.SelectedValueChanged += new System.EventHandler(this.reactionsListBox_SelectedValueChanged);
            // 
            // removeButton
            // 
            resources.ApplyResources(this.removeButton, "removeButton");
            this.removeButton.Name = "removeButton";
            this.toolTip1.SetToolTip(this.removeButton, resources.GetString("removeButton.ToolTip"));
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // feedMassFlowUnitControl
            // 
            resources.ApplyResources(this.feedMassFlowUnitControl, "feedMassFlowUnitControl");
            this.feedMassFlowUnitControl.Name = "feedMassFlowUnitControl";
            this.feedMassFlowUnitControl.Prompt = "Feed mass flow";
            this.feedMassFlowUnitControl.ReadOnly = true;
            this.feedMassFlowUnitControl.Value = double.NaN;
            // 
            // bMoveUp
            // 
            resources.ApplyResources(this.bMoveUp, "bMoveUp");
            this.bMoveUp.Name = "bMoveUp";
            this.toolTip1.SetToolTip(this.bMoveUp, resources.GetString("bMoveUp.ToolTip"));
            this.bMoveUp.UseVisualStyleBackColor = true;
            this.bMoveUp.Click += new System.EventHandler(this.bMoveUp_Click);
            // 
            // bAdd
            // 
            resources.ApplyResources(this.bAdd, "bAdd");
            this.bAdd.Name = "bAdd";
            this.toolTip1.SetToolTip(this.bAdd, resources.GetString("bAdd.ToolTip"));
            this.bAdd.UseVisualStyleBackColor = true;
            this.bAdd.Click += new System.EventHandler(this.addButton_Click);
            // 
            // bEdit
            // 
            resources.ApplyResources(this.bEdit, "bEdit");
            this.bEdit.Name = "bEdit";
            this.toolTip1.SetToolTip(this.bEdit, resources.GetString("bEdit.ToolTip"));
            this.bEdit.UseVisualStyleBackColor = true;
            this.bEdit.Click += new System.EventHandler(this.bEdit_Click);
            // 
            // bMoveDown
            // 
            resources.ApplyResources(this.bMoveDown, "bMoveDown");
            this.bMoveDown.Name = "bMoveDown";
            this.toolTip1.SetToolTip(this.bMoveDown, resources.GetString("bMoveDown.ToolTip"));
            this.bMoveDown.UseVisualStyleBackColor = true;
            this.bMoveDown.Click += new System.EventHandler(this.bMoveDown_Click);
            // 
            // gbReactions
            // 
            this.gbReactions.Controls.Add(this.reactionsListBox);
            this.gbReactions.Controls.Add(this.bMoveDown);
            this.gbReactions.Controls.Add(this.removeButton);
            this.gbReactions.Controls.Add(this.bEdit);
            this.gbReactions.Controls.Add(this.bMoveUp);
            this.gbReactions.Controls.Add(this.bAdd);
            resources.ApplyResources(this.gbReactions, "gbReactions");
            this.gbReactions.Name = "gbReactions";
            this.gbReactions.TabStop = false;
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.gbReactions);
            this.panel1.Controls.Add(this.gbSecondFeed);
            this.panel1.Name = "panel1";
            // 
            // gbSecondFeed
            // 
            this.gbSecondFeed.Controls.Add(this.tbSecondName);
            this.gbSecondFeed.Controls.Add(this.lSecondName);
            this.gbSecondFeed.Controls.Add(this.ucSecondTotalFlow);
            this.gbSecondFeed.Controls.Add(this.ucReactantExcess);
            this.gbSecondFeed.Controls.Add(this.ucSecondTotalCost);
            this.gbSecondFeed.Controls.Add(this.ucSecondFeedCost);
            resources.ApplyResources(this.gbSecondFeed, "gbSecondFeed");
            this.gbSecondFeed.Name = "gbSecondFeed";
            this.gbSecondFeed.TabStop = false;
            // 
            // tbSecondName
            // 
            this.tbSecondName.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            resources.ApplyResources(this.tbSecondName, "tbSecondName");
            this.tbSecondName.Name = "tbSecondName";
            this.tbSecondName.TextChanged += new System.EventHandler(this.tbSecondName_TextChanged);
            this.tbSecondName.Leave += new System.EventHandler(this.tbSecondName_Leave);
            // 
            // lSecondName
            // 
            resources.ApplyResources(this.lSecondName, "lSecondName");
            this.lSecondName.Name = "lSecondName";
            // 
            // ucSecondTotalFlow
            // 
            resources.ApplyResources(this.ucSecondTotalFlow, "ucSecondTotalFlow");
            this.ucSecondTotalFlow.Name = "ucSecondTotalFlow";
            this.ucSecondTotalFlow.Prompt = "Mass flow";
            this.ucSecondTotalFlow.ReadOnly = true;
            this.ucSecondTotalFlow.Value = double.NaN;
            // 
            // ucReactantExcess
            // 
            resources.ApplyResources(this.ucReactantExcess, "ucReactantExcess");
            this.ucReactantExcess.Name = "ucReactantExcess";
            this.ucReactantExcess.Prompt = "Reactant excess";
            this.ucReactantExcess.Value = double.NaN;
            this.ucReactantExcess.DatumChanged += new DatumChangedDelegate(this.ucSecondFeed_DatumChanged);
            // 
            // ucSecondTotalCost
            // 
            resources.ApplyResources(this.ucSecondTotalCost, "ucSecondTotalCost");
            this.ucSecondTotalCost.Name = "ucSecondTotalCost";
            this.ucSecondTotalCost.Prompt = "Total cost";
            this.ucSecondTotalCost.ReadOnly = true;
            this.ucSecondTotalCost.Value = double.NaN;
            // 
            // ucSecondFeedCost
            // 
            resources.ApplyResources(this.ucSecondFeedCost, "ucSecondFeedCost");
            this.ucSecondFeedCost.Name = "ucSecondFeedCost";
            this.ucSecondFeedCost.Prompt = "Cost";
            this.ucSecondFeedCost.Value = double.NaN;
            this.ucSecondFeedCost.DatumChanged += new DatumChangedDelegate(this.ucSecondFeed_DatumChanged);
            // 
            // MultiReactorProperties
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.feedMassFlowUnitControl);
            this.Name = "MultiReactorProperties";
            this.Leave += new System.EventHandler(this.ReactorProperties_Leave);
            this.Controls.SetChildIndex(this.descriptionTextBox, 0);
            this.Controls.SetChildIndex(this.PropertyName, 0);
            this.Controls.SetChildIndex(this.feedMassFlowUnitControl, 0);
            this.Controls.SetChildIndex(this.panel1, 0);
            this.gbReactions.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.gbSecondFeed.ResumeLayout(false);
            this.gbSecondFeed.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
