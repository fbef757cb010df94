using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Config;
using BelneLia.Ethylene.Database;
using BelneLia.Ethylene.Downstream.Bias;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Furnace;


namespace BelneLia.Ethylene.Downstream
   {
   /// <summary>
   /// Downstream Flowsheet editing control which encapsulates the Flowsheet Tool Strip on the Plant Design dialog.  Also contains the FlowsheetModel and supports the exchange of information between the user interface, the flowsheet controls, the data model and the LP Optimiser.
   /// </summary>
   /// <seealso cref="DownstreamDialog"/>
   public partial class DownstreamFlowsheet2Form : UserControl
      {
      /// <summary>
      /// Flowsheet model contained within this control.
      /// </summary>
      private FlowsheetModel _flowsheetModel;

      /// <summary>
      /// Restricts re-entrancy to the flowsheet update code.
      /// </summary>
      private bool _inFlowsheetUpdate;

      /// <summary>
      /// Node held in the cut buffer.
      /// </summary>
      private EquipmentNodeBase _cut;

      /// <summary>
      /// Node currently being edited.
      /// </summary>
      private EquipmentNodeBase _editing;

      /// <summary>
      /// Control contained on the right panel for editing
      /// </summary>
      private Control _editor;

      /// <summary>
      /// Spray quench context menu option.
      /// </summary>
      private MenuItem _miQuench;

      /// <summary>
      /// Text of the "Find Unit" menu item used to restore this when needed.
      /// </summary>
      private string _findUnitText;

      /// <summary>
      /// Restricts re-entrancy to the selected model state processing.
      /// </summary>
      private bool _inProcessFlowsheetState;

      /// <summary>
      /// The error list.
      /// </summary>
      private ErrorCollection _errorList = new ErrorCollection();

      /// <summary>
      /// Restricts re-entrancy to the problem check code.
      /// </summary>
      private bool _inProblemCheck;

      /// <summary>
      /// Image used for the _solver button when the solver is running.
      /// </summary>
      private Image _runOffImage = Resources.RunOff;

      /// <summary>
      /// Image used for the _solver button when the solver is off.
      /// </summary>
      private Image _runOnImage = Resources.RunOn;

      /// <summary>
      /// Image used for the _solver button when the solver detected an error.
      /// </summary>
      private Image _runErrorImage = Resources.RunError;

      /// <summary>
      /// Creates an instance of the <see cref="DownstreamFlowsheet2Form"/> class.
      /// </summary>
      public DownstreamFlowsheet2Form()
         {
         this.InitializeComponent();

         // Every separator item is owner drawn. MenuItemMeasureItem and MenuItemDrawItem use the
         // bitmap kept in the item's Tag.
         this.contextMenu.MenuItems.Add(this.CreateSeparatorItem(Resources.DeMethanizerName, Resources.Column_CH4, this.tsmiCH4_Click, false));
         this.contextMenu.MenuItems.Add(this.CreateSeparatorItem(Resources.DeEthanizerName, Resources.Column_C2H6, this.tsmiC2H6_Click, false));
         this.contextMenu.MenuItems.Add(this.CreateSeparatorItem(Resources.DePropanizerName, Resources.Column_C3H8, this.tsmiC3H8_Click, false));
         this.contextMenu.MenuItems.Add(this.CreateSeparatorItem(Resources.DeButanizerName, Resources.Column_C4H10, this.tsmiC4H10_Click, false));

         // Passing newColumn = true starts a new column in the menu. The separators are grouped as
         // column towers, splitters, generic columns, and dryers and separators.
         this.contextMenu.MenuItems.Add(this.CreateSeparatorItem(Resources.H2CH4SplitterName, Resources.Column, this.tsmiH2CH4Splitter_Click, true));
         this.contextMenu.MenuItems.Add(this.CreateSeparatorItem(Resources.C2SplitterName, Resources.Column, this.tsmiC2Splitter_Click, false));
         this.contextMenu.MenuItems.Add(this.CreateSeparatorItem(Resources.C3SplitterName, Resources.Column, this.tsmiC3Splitter_Click, false));
         this.contextMenu.MenuItems.Add(this.CreateSeparatorItem(Resources.GasolineSplitterName, Resources.Column, this.tsmiGasolineSplitter_Click, false));

         this.contextMenu.MenuItems.Add(this.CreateSeparatorItem(Resources.GenericColumnName, Resources.Column2, this.tsmiGeneral_Click, true));
         this.contextMenu.MenuItems.Add(this.CreateSeparatorItem(Resources.ImpurityColumnName, Resources.Column2, this.tsmiImpurity_Click, false));

         this.contextMenu.MenuItems.Add(this.CreateSeparatorItem(Resources.DryerName, Resources.Dryer, this.tsmiDryer_Click, true));
         this.contextMenu.MenuItems.Add(this.CreateSeparatorItem(Resources.AcidGasSeparatorName, Resources.Dryer, this.tsmiAcidGasSeparator_Click, false));
         // The quench item is kept in a field so UpdateButtons can enable or disable it with the
         // other single-stream units.
         this.contextMenu.MenuItems.Add(this._miQuench = this.CreateSeparatorItem(Resources.SprayQuenchName, Resources.Spray, this.tsmiQuench_Click, false));

         // Keeps the designer's first entry, the Find Unit prompt, before any code clears the
         // list. The View menu puts it back each time it opens.
         this._findUnitText = this.selectStripDropDownButton.Items[0].ToString();
         // Selecting the prompt here happens while the list has a single item, so the selection
         // handler ignores it.
         this.selectStripDropDownButton.SelectedIndex = 0;

         ECHelpSupport.SetSchedulerHelpTopic(this, "Plant_Design_Dialog");
         }

      /// <summary>
      /// Convenience method which creates a menu item with an owner drawn icon.
      /// </summary>
      /// <param name="name">The display name for the menu item</param>
      /// <param name="icon">The icon for the menu item</param>
      /// <param name="handler">The event handler for the Menu Item Click event</param>
      /// <param name="newColumn">True if the item should be displayed starting a new column</param>
      /// <returns>The created menu item</returns>
      private MenuItem CreateSeparatorItem(string name, Bitmap icon, EventHandler handler, bool newColumn)
         {
         MenuItem mi = new MenuItem
            {
            Text = name,
            Tag = icon
            };

         mi.Click += handler;
         // OwnerDraw makes Windows raise MeasureItem and DrawItem for this item instead of drawing
         // its text.
         mi.OwnerDraw = true;
         mi.MeasureItem += this.MenuItemMeasureItem;
         mi.DrawItem += this.MenuItemDrawItem;
         // BarBreak starts a new menu column with this item.
         mi.BarBreak = newColumn;

         return mi;
         }

      /// <summary>
      /// Gets the flowsheet control itself.
      /// </summary>
      /// <value>
      /// The flowsheet.
      /// </value>
      public FlowsheetControl Flowsheet
         {
         get { return this.flowsheetControl; }
         }

      /// <summary>
      /// Gets and sets the selected equipment node.
      /// </summary>
      /// <value>
      /// The selected equipment.
      /// </value>
      public EquipmentNodeBase SelectedEquipment
         {
         get { return this.flowsheetControl.SelectedEquipment; }
         set { this.flowsheetControl.SelectedEquipment = value; }
         }

      /// <summary>
      /// Gets the tool strip control.
      /// </summary>
      /// <value>
      /// The tool strip.
      /// </value>
      public ToolStrip ToolStrip
         {
         get { return this.toolStrip; }
         }

      /// <summary>
      /// Gets and sets the splitter position.
      /// </summary>
      /// <value>
      /// The splitter.
      /// </value>
      public int Splitter
         {
         get { return this.splitContainer1.SplitterDistance; }
         set { this.splitContainer1.SplitterDistance = value; }
         }

      /// <summary>
      /// Gets the list of problems.
      /// </summary>
      /// <returns>A list of problems</returns>
      public List<string> GetProblems()
         {
         List<string> problems = new List<string>();

         foreach (object o in this.tscbErrors.Items)
            {
            // Returns the text of every entry in the errors list, including any entries that are
            // not error items.
            problems.Add(o.ToString());
            }

         return problems;
         }

      /// <summary>
      /// Draws a menu item.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">DrawItem event arguments.</param>
      private void MenuItemDrawItem(object sender, DrawItemEventArgs e)
         {
         e.DrawBackground();
         if ((e.State & DrawItemState.Selected) != 0)
            {
            e.DrawFocusRectangle();
            }

         MenuItem mi = sender as MenuItem;
         if (mi != null)
            {
            // The icon is drawn 4 pixels in from the left edge. The text starts 4 pixels after the
            // icon.
            int x = e.Bounds.Left + 4;

            Bitmap bm = mi.Tag as Bitmap;
            if (bm != null)
               {
               // Centres the icon vertically. For a 24-pixel row and a 16-pixel bitmap, (Top +
               // Bottom - 16) / 2 leaves 4 pixels above the icon.
               e.Graphics.DrawImage(bm, new Rectangle(x, (e.Bounds.Top + e.Bounds.Bottom - bm.Height) / 2, bm.Width, bm.Height));
               x += bm.Width + 4;
               }

            // The text is measured with the control's font but drawn with the event's font. Both
            // are used to place the text.
            SizeF size = e.Graphics.MeasureString(mi.Text, this.Font);
            e.Graphics.DrawString(mi.Text, e.Font, new SolidBrush(e.ForeColor), x, ((e.Bounds.Top + e.Bounds.Bottom - size.Height) / 2));
            }
         }

      /// <summary>
      /// Measures a menu item.
      /// </summary>
      /// <param name="sender">The menu item.</param>
      /// <param name="e">MeasureItem event arguments.</param>
      private void MenuItemMeasureItem(object sender, MeasureItemEventArgs e)
         {
         MenuItem mi = sender as MenuItem;
         if (mi != null)
            {
            Bitmap bm = mi.Tag as Bitmap;
            if (bm != null)
               {
               // Starts from the bitmap size. An item without a bitmap starts from the values the
               // event supplies.
               e.ItemHeight = bm.Height;
               e.ItemWidth = bm.Width;
               }

            SizeF size = e.Graphics.MeasureString(mi.Text, this.Font);
            // Width is bitmap plus text plus 8 pixels of padding. For example, a 16-pixel icon and
            // text 60 pixels wide give 16 + 60 + 8 = 84.
            e.ItemWidth += (int)Math.Ceiling(size.Width) + 8;
            // Height is the taller of bitmap and text plus 8. For example, max(16, 13) + 8 = 24.
            e.ItemHeight = Math.Max(e.ItemHeight, (int)Math.Ceiling(size.Height)) + 8;
            }
         }

      /// <summary>
      /// Removes the current node view control.
      /// </summary>
      private void ClearEditor()
         {
         if (this._editor != null)
            {
            // Clearing the panel detaches the editor before it is disposed. After this, _editor is
            // always null.
            this.editPanel.Controls.Clear();
            //In .NET 4.0 when a parent removes the child the OnControlRemoved event is not firing.
            this.editPanel.DoOnControlRemoved(new ControlEventArgs(this._editor));
            this._editor.Dispose();
            }

         this._editor = null;
         }

      /// <summary>
      /// Gets or sets the flowsheet model.
      /// </summary>
      /// <value>
      /// The flowsheet model.
      /// </value>
      public FlowsheetModel FlowsheetModel
         {
         get
            {
            return this._flowsheetModel;
            }

         set
            {
            // Repeated setting of the same model is prevented so that we can set the current model from multiple dialogs without
            //  excessive overhead.
            // We still need to refresh the flowsheet when re-displaying a model, hence the additional check against the root node.
            if (this._flowsheetModel != value || (value != null && value.Root != this.flowsheetControl.Root))
               {
               this._flowsheetModel = value;
               // The node being edited belonged to the previous model, so it and its editor are
               // dropped.
               this._editing = null;

               this.ClearEditor();

               if (this._flowsheetModel != null)
                  {
                  this.flowsheetControl.Root = this._flowsheetModel.Root;
                  // A newly shown model always starts on its design case.
                  this._flowsheetModel.CurrentKey = this._flowsheetModel.DesignKey;
                  }

               // The recycle menu is rebuilt even when the new model is null. In that case the
               // recycle items from the previous model are removed.
               this.ResetFlowsheetModel();
               this.ProcessFlowsheetState();
               // This also runs CheckProblems, so an automatic solver mode solves the new model at
               // once.
               this.SetSolverMenuItems();

               // All four file dialogs open in the current working folder.
               this.saveModelDialog.InitialDirectory = this.saveFileDialog.InitialDirectory = this.openFileDialog.InitialDirectory = this.saveRecycleDialog.InitialDirectory = DBSupport.WorkingFolder(null);
               }
            }
         }

      /// <summary>
      /// Updates the status of the toolbar buttons.
      /// </summary>
      private void UpdateButtons()
         {
         // Check that we have a statefully valid model.
         if (this._flowsheetModel == null ||
             this._flowsheetModel.Root == null)
            {
            // With no model or no root the buttons are left as they were, and no problem check
            // runs.
            return;
            }

         // The root node and feed nodes are never edited from here, so selecting one of them
         // counts as no selection.
         bool nodeIsSelected = this.flowsheetControl.SelectedEquipment != null &&
             this.flowsheetControl.SelectedEquipment != this._flowsheetModel.Root &&
             !(this.flowsheetControl.SelectedEquipment is EquipmentFeedNode);

         // First every editing command is set from the selection alone. The rules below then
         // narrow this down for the selected node's edit behaviour.
         this.tsmiCut2.Enabled = this.tsmiPaste2.Enabled = this.tsmiInsert2.Enabled = this.tsmiPaste.Enabled = this.tsmiInsertUpstream.Enabled = this.tsmiDeleteBranch.Enabled = this.tsmiDelete2.Enabled = this.tsmiCutBranch.Enabled = this.tsbDown.Enabled = this.tsbUp.Enabled = this.tsddbRecycle.Enabled = this.tsddbOtherItems.Enabled = this.tsddbSeparators.Enabled = nodeIsSelected;

         if (nodeIsSelected)
            {
            // We are allowed to replace the node with a full equipment node if it is a replaceable end node.
            bool belowTip = this.flowsheetControl.SelectedEquipment.IsReplaceableEndNode();

            // Separators drop down button
            this.tsmiSplitter.Enabled = this.tsddbSeparators.Enabled = (this.flowsheetControl.SelectedEquipment.EditBehaviour() & EquipmentNodeEditBehaviour.CanReplace) != 0 &&
                (belowTip || this.flowsheetControl.SelectedEquipment.NumberStreams <= 2);

            // Other items drop down button
            this._miQuench.Enabled =
                this.tsmiCooler.Enabled =
                this.tsmiCompressor.Enabled =
                this.tsmiCost.Enabled =
                this.tsmiMultipleConstraints.Enabled =
                this.tsmiInternalStream.Enabled =
                this.tsmiConstraint.Enabled =
                this.tsmiMixer.Enabled =
                this.tsmiReactor.Enabled = (this.flowsheetControl.SelectedEquipment.EditBehaviour() & EquipmentNodeEditBehaviour.CanReplace) != 0 &&
                (belowTip || this.flowsheetControl.SelectedEquipment.NumberStreams == 1);

            // The Other Items button is enabled when at least one of its drop-down items is
            // enabled, so it follows the item states set just above.
            CheckMenusEnabled(this.tsddbOtherItems);

            // Recycles drop down button
            this.tsddbRecycle.Enabled = (this.flowsheetControl.SelectedEquipment.EditBehaviour() & EquipmentNodeEditBehaviour.CanReplace) != 0 && belowTip;

            // Insert upstream menu items.
            this.tsmiInsert2.Enabled = this.tsmiInsertUpstream.Enabled =
                                             (this.flowsheetControl.SelectedEquipment.EditBehaviour() & EquipmentNodeEditBehaviour.CanInsertUpstream) != 0;

            this.tsmiCut2.Enabled = this.tsmiCutBranch.Enabled =
                this.tsmiDelete2.Enabled = this.tsmiDeleteBranch.Enabled = (this.flowsheetControl.SelectedEquipment.EditBehaviour() & EquipmentNodeEditBehaviour.CanDelete) != 0;

            // Paste needs a branch in the cut buffer and a node that may be replaced.
            this.tsmiPaste2.Enabled = this.tsmiPaste.Enabled = (this.flowsheetControl.SelectedEquipment.EditBehaviour() & EquipmentNodeEditBehaviour.CanReplace) != 0 && this._cut != null;

            // Up and Down #1 and #2 buttons.
            this.tsbDown.Enabled = (this.flowsheetControl.SelectedEquipment.EditBehaviour() & EquipmentNodeEditBehaviour.CanReplace) != 0 &&
                                   this.flowsheetControl.SelectedEquipment.Upstream != null &&
                                   this.flowsheetControl.SelectedEquipment.MyStreamNumber < this.flowsheetControl.SelectedEquipment.Upstream.NumberStreams - 1;
            // Moving is limited to the sibling streams of one upstream node. With 3 streams,
            // position 0 can only move down, position 2 can only move up, and position 1 can move
            // either way.
            this.tsbUp.Enabled = (this.flowsheetControl.SelectedEquipment.EditBehaviour() & EquipmentNodeEditBehaviour.CanReplace) != 0 &&
                                 this.flowsheetControl.SelectedEquipment.Upstream != null && this.flowsheetControl.SelectedEquipment.MyStreamNumber > 0;
            }

         // Display menu items.
         this.cmsFlowsheet.Enabled = this.tsddbOtherActions.Enabled;

         // Update solution status on button press.
         this.CheckProblems();

         // Exactly one overlay item is checked, matching the control's current overlay mode.
         this.tsmiSingleComponent.Checked = this.flowsheetControl.OverlayMode == OverlayMode.Single;
         this.tsmiNormal.Checked = this.flowsheetControl.OverlayMode == OverlayMode.None;
         this.tsmiAllComponents.Checked = this.flowsheetControl.OverlayMode == OverlayMode.Multiple;
         }


      /// <summary>
      /// Checks at the drop down menus to see if the parent button needs to be enabled.
      /// </summary>
      /// <param name="button">The button.</param>
      private static void CheckMenusEnabled(ToolStripDropDownButton button)
         {
         foreach (ToolStripItem tsi in button.DropDownItems)
            {
            if (tsi.Enabled)
               {
               button.Enabled = true;
               return;
               }
            }

         button.Enabled = false;
         }

      /// <summary>
      /// Checks the problems.
      /// </summary>
      private void CheckProblems()
         {
         this.CheckProblems(false);
         }

      /// <summary>
      /// Check all reasons for rejecting the current flowsheet and / or process results, and update the error list.
      /// </summary>
      public void ResolveAll()
         {
         // Shares the _inProblemCheck flag with CheckProblems, so neither a full resolve nor a
         // single solve can start while the other is running.
         if (this._inProblemCheck)
            {
            return;
            }

         this._inProblemCheck = true;
         try
            {
            // The error list holds only the messages from this run. Messages from earlier checks
            // are discarded.
            this._errorList.Clear();

            DBProgressDialog.ShowDBProgressDialog(this);
            this.tscbErrors.Items.Clear();
            // The "Solving" text is shown and the tool strip repainted before the blocking solve,
            // because the UI is not repainted during it.
            this.tscbErrors.Text = Resources.Solving;
            this.toolStrip.Refresh();

            using (new WaitCursor(this.ParentForm))
               {
               this.tscbErrors.BeginUpdate();

               int iterations = 0;

               // Equations are cleared once before the scenario loop. Each scenario then builds
               // its own equations from the same clean start.
               this._flowsheetModel.ClearEquations();

               DateTime nowTime = DateTime.Now;

               // Each key is one scenario. Each one is solved in turn and counted as one step.
               foreach (object key in this._flowsheetModel.Keys)
                  {
                  // Add the current scenario to the error list.
                  this._errorList.Add(new ErrorItem(MessageType.Status, string.Format(CultureInfo.CurrentCulture, "Simulating {0}.", key.ToString()), null));

                  DBProgressDialog.IncrementProgressDialog("Simulating " + key.ToString());

                  // Switching the current key selects which scenario the solver works on. After
                  // the loop, CurrentKey is left on the last key.
                  this._flowsheetModel.CurrentKey = key;

                  // The solve option set on the model decides the first pass. An option value not
                  // listed here skips the first pass and goes straight to the closed-recycle pass
                  // below.
                  switch (this._flowsheetModel.OrionSolveOptions)
                     {
                     case EthylenePlantSolveOption.LPOptimiserSimulation:
                        // First attempt at LP
                        if (this._flowsheetModel.SimulateOrSolve(this._errorList.EquipmentNodeErrorDelegate, SolverSetting.LPOptimiser) == MessageType.Error)
                           {
                           // Clear out all the LP variables which may cause infeasibility
                           this._flowsheetModel.ClearEquations();

                           // When the LP solve reports an error, the sequential fallback runs only
                           // if the plant setting allows it. The equations have already been
                           // cleared either way.
                           if (this._flowsheetModel.PlantSettings.ExecuteNonLPIfLPFails)
                              {
                              // Use Simulate Sequentially with recycles whether or not they are shown open or closed.
                              this._flowsheetModel.SimulateOrSolve(this._errorList.EquipmentNodeErrorDelegate, SolverSetting.SequentialRecycle);
                              }
                           }

                        break;

                     case EthylenePlantSolveOption.Sequential:
                        this._flowsheetModel.SimulateOrSolve(this._errorList.EquipmentNodeErrorDelegate, SolverSetting.Sequential);
                        break;

                     case EthylenePlantSolveOption.IterativeSequentialSimulation:
                        this._flowsheetModel.SimulateOrSolve(this._errorList.EquipmentNodeErrorDelegate, SolverSetting.SequentialRecycle);
                        break;
                     }

                  // There doesn't appear to be a downside to doing all closed sequential solving.
                  this._flowsheetModel.SimulateOrSolve(this._errorList.EquipmentNodeErrorDelegate, SolverSetting.SequentialRecycle);
                  // Each key counts as one step, whichever solve passes ran for it.
                  iterations++;
                  }

               TimeSpan duration = DateTime.Now - nowTime;
               // Gives the average time per step. For example, 4 steps in 10.0 seconds is reported
               // as 2.50 sec/step.
               this._errorList.Add(new ErrorItem(MessageType.Status, string.Format(CultureInfo.CurrentCulture, "Simulated {0} steps in {1:f1} seconds ({2:f2} sec/step).", iterations, duration.TotalSeconds, duration.TotalSeconds / iterations), null));

               this.tscbErrors.Text = this._errorList.ProblemMessage(this.tscbErrors.Items);
               this.tscbErrors.Enabled = this.statusMessagesToolStripMenuItem.Enabled = true;
               }
            }
         finally
            {
            // The progress dialog is closed and the guard released even if a solve throws an
            // exception.
            DBProgressDialog.CloseProgressDialog();
            this._inProblemCheck = false;
            this.tscbErrors.EndUpdate();
            }
         }

      /// <summary>
      /// Check all reasons for rejecting the current flowsheet.
      /// </summary>
      /// <param name="forceSolve">if set to <c>true</c> [force solve].</param>
      private void CheckProblems(bool forceSolve)
         {
         if (this._inProblemCheck)
            {
            return;
            }

         SolverSetting setting = this.FlowsheetModel.SolverSetting;
         // In Manual and LP modes a normal check does not solve; only the idle run image is shown.
         // The solver button passes forceSolve = true to run the solver in those modes too.
         if (!forceSolve &&
             (setting == SolverSetting.Manual ||
              setting == SolverSetting.LPOptimiser))
            {
            this.SetRunButtonImage(this._runOffImage);
            return;
            }

         this.tscbErrors.Items.Clear();
         // The tool strip is refreshed so that "Solving" is painted before the solve blocks the UI
         // thread.
         this.tscbErrors.Text = Resources.Solving;
         this.toolStrip.Refresh();

         using (new WaitCursor(this.ParentForm))
            {
            this.tscbErrors.BeginUpdate();
            this._inProblemCheck = true;
            try
               {
               // This overload takes the whole error list and returns the most severe message type
               // found.
               MessageType msgType = this._flowsheetModel.SimulateOrSolve(this._errorList);
               this.tscbErrors.Text = this._errorList.ProblemMessage(this.tscbErrors.Items);
               this.tscbErrors.Enabled = this.tscbErrors.Items.Count > 0;

               // The comparison relies on the order of MessageType: any value up to and including
               // Warning counts as a successful run.
               if (msgType <= MessageType.Warning)
                  {
                  this.SetRunButtonImage(this._runOnImage);
                  }
               else
                  {
                  this.SetRunButtonImage(this._runErrorImage);
                  }

               // The status messages item is enabled only when the error list has entries.
               this.statusMessagesToolStripMenuItem.Enabled = this._errorList.Count > 0;
               }
            finally
               {
               this._inProblemCheck = false;
               // EndUpdate is always paired with the BeginUpdate above, even when the solve throws
               // an exception.
               this.tscbErrors.EndUpdate(); // Finish modifications to the combo list
               }

            // Let the current property editor check for problems too.
            if (this._editor != null)
               {
               BaseProperties baseProperties = this._editor as BaseProperties;
               if (baseProperties != null)
                  {
                  // After the flowsheet check, the open property editor checks its own fields
                  // against the new results.
                  baseProperties.CheckForProblems();
                  }
               }
            }
         }

      /// <summary>
      /// Flowsheet changed.  Regenerates the display.
      /// </summary>
      public void FlowsheetChanged()
         {
         // Guards against re-entry, because regenerating the control and updating the buttons can
         // call back here.
         if (this._inFlowsheetUpdate || this.IsDisposed)
            {
            return;
            }

         this._inFlowsheetUpdate = true;
         try
            {
            // Repeat the check here because the "IsDisposed" check isn't reliable.
            if (this._flowsheetModel != null && this._flowsheetModel.Root != null)
               {
               this.flowsheetControl.Regenerate();
               // Recycle nodes may have been added or removed, so the recycle menu is rebuilt each
               // time the flowsheet changes.
               this.ResetFlowsheetModel();
               // UpdateButtons also runs CheckProblems, so in an automatic solver mode every
               // change to the flowsheet is solved again.
               this.UpdateButtons();
               }
            }
         finally
            {
            this._inFlowsheetUpdate = false;
            }
         }

      /// <summary>
      /// Handles the Click event of the generic split button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiGeneral_Click(object sender, EventArgs e)
         {
         // The generic column is created with 2 streams.
         this.ReplaceNode(new VariableSplitNode(this._flowsheetModel, 2));
         }

      /// <summary>
      /// Handles the Click event of the Impurity button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiImpurity_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new ImpuritySplitterNode(this._flowsheetModel));
         }

      /// <summary>
      /// Replaces the current node with the given node.
      /// </summary>
      /// <param name="newNode">The new node.</param>
      private void ReplaceNode(EquipmentNodeBase newNode)
         {
         EquipmentNodeBase node = this.flowsheetControl.SelectedEquipment;
         if (node == null || node == this._flowsheetModel.Root)
            {
            return;
            }

         // End nodes shouldn't reconnect the downstream because they aren't really allowed to have one connected.
         if (node.IsReplaceableEndNode())
            {
            this.DoReplaceNode(newNode, false);
            }
         else
            {
            this.DoReplaceNode(newNode, true);
            }

         // The old node is deleted only after DoReplaceNode has put the new node in its upstream
         // slot and moved its downstream links across. Deleting it first would lose its position
         // and the links that were moved.
         node.DeleteNode(false);
         // Any replacement marks the model both dirty and design-changed.
         this._flowsheetModel.IsDirty = this._flowsheetModel.IsDesignChanged = true;
         }

      /// <summary>
      /// Does the replace node.
      /// </summary>
      /// <param name="newNode">The new node.</param>
      /// <param name="reconnectDownstream">if set to <c>true</c> [reconnect downstream].</param>
      private void DoReplaceNode(EquipmentNodeBase newNode, bool reconnectDownstream)
         {
         EquipmentNodeBase node = this.flowsheetControl.SelectedEquipment;
         // The new node takes over the old node's feed stream before it is attached.
         newNode.EquipmentFeedStream = node.EquipmentFeedStream;
         // The new node takes over the old node's stream position on the same upstream node.
         node.Upstream.Attach(node.MyStreamNumber, newNode);
         if (reconnectDownstream)
            {
            // Downstream links are moved for the smaller of the two stream counts. For example,
            // when an old node with 3 streams is replaced by a new node with 2, streams 0 and 1
            // move across and stream 2 stays on the old node.
            for (int i = 0; i < node.NumberStreams && i < newNode.NumberStreams; ++i)
               {
               newNode.Attach(i, node.Downstream[i]);
               }
            }

         newNode.EnsureValidNames();
         // The flowsheet is regenerated before the new node is selected, so the selection refers
         // to a node the control has already drawn.
         this.FlowsheetChanged();
         this.flowsheetControl.SelectedEquipment = newNode;
         // Changing the structure invalidates any LP equations built for the previous flowsheet.
         this._flowsheetModel.ClearEquations();
         }

      /// <summary>
      /// Handles the Click event of the CH4 button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiCH4_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new DemethanizerNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the C2H6 button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiC2H6_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new DeethanizerNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the C3H8 button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiC3H8_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new DepropanizerNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the C4H10 button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiC4H10_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new DebutanizerNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the Yield Adjuster button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiYieldAdjuster_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new YieldNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the H2CH4 Splitter button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiH2CH4Splitter_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new H2SplitterNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the C2 Splitter button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiC2Splitter_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new C2SplitterNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the C3 Splitter button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiC3Splitter_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new C3SplitterNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the Gasoline Splitter button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiGasolineSplitter_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new GasolineSplitterNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the AcidGas Separator button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiAcidGasSeparator_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new AcidGasSplitterNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the Quench button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiQuench_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new QuenchNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the Splitter button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiSplitter_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new StreamSplitNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the Multistream Splitter button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiMultistreamSplitter_Click(object sender, EventArgs e)
      {
         this.ReplaceNode(new MultiStreamSplitNode(this._flowsheetModel));
      }

      /// <summary>
      /// Handles the Click event of the Compressor button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiCompressor_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new CompressorNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the Internal Stream button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiInternalStream_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new InternalStreamNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the Internal Recycle button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiInternalRecycle_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new InternalRecycleNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the Generic Product button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiGenericProduct_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new ProductNode(this._flowsheetModel, Resources.ProductName));
         }

      /// <summary>
      /// Handles the Click event of the Recycle button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void RecycleToolStripMenuItem_Click(object sender, EventArgs e)
         {
         // The recycle key comes from the Tag set in ResetFlowsheetModel.
         this.ReplaceNode(new RecycleNode(this._flowsheetModel, (string)((ToolStripItem)sender).Tag));
         }

      /// <summary>
      /// Handles the Click event of the Reactor button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiReactor_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new ReactorNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the MultiReactor button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiMultiReactor_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new MultiReactorNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the Fed Reactor button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiFedReactor_Click(object sender, EventArgs e)
      {
         this.ReplaceNode(new FedMultiReactorNode(this._flowsheetModel));
      }

      /// <summary>
      /// Handles the Click event of the Mixer button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiMixer_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new MixingNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the MultiMixer button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiMultiMixer_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new MultiMixerNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the Cooler button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiCooler_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new CoolerNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the FlowsheetClick event of the flowsheetControl control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="BelneLia.Ethylene.Downstream.PropertyEditors.FlowsheetClickEventArgs"/> instance containing the event data.</param>
      private void flowsheetControl_FlowsheetClick(object sender, FlowsheetClickEventArgs e)
         {
         this.ProcessFlowsheetState();
         }

      /// <summary>
      /// The only thing that can happen in the selected node state update is clearing the overlay mode.  Anything that sets the overlay mode needs to reset the selected node to null after a call to FlowsheetChanged (which preserves the selected node).
      /// </summary>
      private void ProcessFlowsheetState()
         {
         // Guards against re-entry. Setting OverlayMode or regenerating the control can raise
         // events that lead back here.
         if (this._inProcessFlowsheetState)
            {
            return;
            }

         this._inProcessFlowsheetState = true;

         try
            {
            EquipmentNodeBase node = this.flowsheetControl.SelectedEquipment;
            bool redisplayRequired = false;
            if (node != null)
               {
               // Selecting a node always leaves overlay mode. The overlay component is reset to -1
               // (none) and the flowsheet is regenerated later in this method.
               if (this.flowsheetControl.OverlayMode != OverlayMode.None)
                  {
                  this.flowsheetControl.OverlayMode = OverlayMode.None;
                  this.flowsheetControl.OverlayComponentGraphic = -1;
                  redisplayRequired = true;
                  }
               }

            // Any previous editor is always disposed before a new one is created, even when the
            // same node is selected again.
            if (this._editor != null)
               {
               this.ClearEditor();
               if (this._editing != null)
                  {
                  this._editing = null;
                  }
               }

            if (node != null)
               {
               // The node decides which editor control it uses, if any. When CreateControl returns
               // null, _editing stays null and the right panel is left empty.
               this._editor = node.CreateControl(EditModes.Design);

               BaseProperties baseProperties = this._editor as BaseProperties;
               if (baseProperties != null)
                  {
                  // Refresh the flowsheet when the property editor requests it.
                  baseProperties.FlowsheetNeedsUpdating += this.propertyEditor_FlowsheetNeedsUpdating;
                  }

               if (this._editor != null)
                  {
                  this._editing = node;

                  this.editPanel.Controls.Add(this._editor);
                  this._editor.Dock = DockStyle.Fill;
                  }
               }

            // The regeneration is done after the editor swap, so the redrawn flowsheet no longer
            // shows the overlay.
            if (redisplayRequired)
               {
               this.flowsheetControl.Regenerate();
               }

            // UpdateButtons also calls CheckProblems, so in the automatic solver modes every
            // change of selection runs the solver again.
            this.UpdateButtons();
            }
         finally
            {
            this._inProcessFlowsheetState = false;
            }
         }

      /// <summary>
      /// Update the flowsheet when the control which triggered this process requests it.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void propertyEditor_FlowsheetNeedsUpdating(object sender, EventArgs e)
         {
         // The event may arrive after this control has been disposed. In that case the request is
         // ignored.
         if (!this.IsDisposed)
            {
            this.FlowsheetChanged();
            }
         }

      /// <summary>
      /// Resets the flowsheet model.
      /// </summary>
      private void ResetFlowsheetModel()
         {
         // Update recycles once the model has been loaded            
         int i = this.tsddbRecycle.DropDownItems.Count - 1;
         // Walks back from the last item and removes every item after tsmiRecycleSeparator, so the
         // separator must stay in this drop-down. The items before it come from the designer; the
         // items after it are rebuilt here from the model's recycles each time.
         while (this.tsddbRecycle.DropDownItems[i] != this.tsmiRecycleSeparator)
            {
            this.tsddbRecycle.DropDownItems.RemoveAt(i--);
            }

         if (this._flowsheetModel != null)
            {
            if (this._flowsheetModel.Recycles != null && this._flowsheetModel.Recycles.Count > 0)
               {
               foreach (string key in this._flowsheetModel.Recycles.Keys)
                  {
                  ToolStripMenuItem tsmi = new ToolStripMenuItem();
                  tsmi.Image = this.tsddbRecycle.Image;
                  // The text shows the recycle key and its value, for example "A : B". The Tag
                  // keeps the bare key, which RecycleToolStripMenuItem_Click passes to the new
                  // RecycleNode.
                  tsmi.Text = key + " : " + this._flowsheetModel.Recycles[key];
                  tsmi.Tag = key;
                  tsmi.Click += this.RecycleToolStripMenuItem_Click;

                  tsmi.ImageScaling = ToolStripItemImageScaling.None;

                  this.tsddbRecycle.DropDownItems.Add(tsmi);
                  this.tsddbRecycle.Visible = true;
                  }
               }
            }

         // The separator is shown only when at least one recycle item follows it. With no model,
         // or an empty recycle list, it is the last item and is hidden.
         this.tsmiRecycleSeparator.Visible = this.tsddbRecycle.DropDownItems[this.tsddbRecycle.DropDownItems.Count - 1] != this.tsmiRecycleSeparator;
         }

      /// <summary>
      /// Handles the Load event of the DownstreamFlowsheet2Form control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void DownstreamFlowsheet2Form_Load(object sender, EventArgs e)
      {
         // Together the two minimum sizes need 650 pixels plus the splitter width. The control's
         // minimum width of 700 set in the designer leaves room for both.
         this.splitContainer1.Panel1MinSize = 150;
         this.splitContainer1.Panel2MinSize = 500;
      }

      /// <summary>
      /// Handles the Click event of the ToolStip button which inserts a new node upstream of the current one.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiInsertUpstream_Click(object sender, EventArgs e)
         {
         if (this.flowsheetControl.SelectedEquipment != null && this.flowsheetControl.SelectedEquipment != this._flowsheetModel.Root)
            {
            ToDo2Node newNode = new ToDo2Node(this._flowsheetModel);
            // The inserted node takes over the selected node's feed stream name.
            newNode.FeedStreamName = this.flowsheetControl.SelectedEquipment.FeedStreamName;

            // The new node is attached to the upstream slot first. The selected node is then
            // attached under stream 0 of the new node, so it stays in the tree throughout.
            this.flowsheetControl.SelectedEquipment.Upstream.Attach(this.flowsheetControl.SelectedEquipment.MyStreamNumber, newNode);
            newNode.Attach(0, this.flowsheetControl.SelectedEquipment);

            newNode.EnsureValidNames();

            this.FlowsheetChanged();
            this.flowsheetControl.SelectedEquipment = newNode;
            // Inserting a node changes the structure, so LP equations built earlier are discarded.
            this._flowsheetModel.ClearEquations();
            }
         }

      /// <summary>
      /// Handles the Click event of the Delete Branch button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiDeleteBranch_Click(object sender, EventArgs e)
         {
         EquipmentNodeBase current = this.flowsheetControl.SelectedEquipment;
         if (current != null && current != this._flowsheetModel.Root)
            {
            // The node we will need to reset the displayed node to if anything gets replaced.
            EquipmentNodeBase replaced = null;

            if (current.IsReplaceableEndNode())
               {
               // "low" end nodes already terminate a branch of the flowsheet, so quick deletion is OK.
               ToDoNode node = new ToDoNode(this._flowsheetModel);
               replaced = node;
               this.ReplaceNode(node);

               current.DeleteNode(false);
               }
            else
               {
               // Ask the user which downstream node, if any, replaces the deleted node.
               EquipmentNodeBase deleted;
               // The dialog returns the downstream node, if any, that should take the deleted
               // node's place. Cancel leaves the flowsheet unchanged.
               if (DeleteNodeActionForm.Display(this, current, out deleted) == DialogResult.OK)
                  {
                  if (deleted == null)
                     {
                     ToDoNode node = new ToDoNode(this._flowsheetModel);
                     replaced = node;
                     this.DoReplaceNode(node, true);

                     current.DeleteNode(true);
                     }
                  else
                     {
                     // Connect deleted upstream replaces current on tree            
                     current.Upstream.Attach(current.MyStreamNumber, replaced = deleted);

                     // Update the model so that others using it know about the changes.
                     this._flowsheetModel.ClearEquations();

                     // Delete the current node, which removes its links to other nodes so that deleted can be properly redisplayed.
                     current.DeleteNode(false);
                     }
                  }
               }

            // Now replace both the model and the displayed node tree with replaced
            if (replaced != null)
               {
               // The node now in the slot gets valid names and is selected after the flowsheet is
               // regenerated.
               replaced.EnsureValidNames();
               this.FlowsheetChanged();
               this.flowsheetControl.SelectedEquipment = replaced;
               }
            }
         }

      /// <summary>
      /// Handles the Click event of the Cut Branch button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiCutBranch_Click(object sender, EventArgs e)
         {
         EquipmentNodeBase node = this.flowsheetControl.SelectedEquipment;
         if (node != null)
            {
            // If we have a cut node in the buffer, delete it from the tree
            if (this._cut != null)
               {
               // The cut buffer holds one branch at a time. A branch cut earlier and never pasted
               // is deleted when a new cut is made.
               this._cut.DeleteNode(true);
               }

            // First node in, replaces the original on the tree
            this._cut = node;

            // Buffered node detaches from the tree with this replacement
            this.DoReplaceNode(new ToDoNode(this._flowsheetModel), true);
            }
         }

      /// <summary>
      /// Handles the Click event of the Paste button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiPaste_Click(object sender, EventArgs e)
         {
         // A branch can be pasted only onto a replaceable end node. The menu item is enabled only
         // while the buffer holds a branch (see UpdateButtons).
         if (this.flowsheetControl.SelectedEquipment != null && this.flowsheetControl.SelectedEquipment.IsReplaceableEndNode())
            {
            // Push the cut node into the tree
            this.DoReplaceNode(this._cut, false);

            // If we replace the current node, we don't need to detach it from the display (see CutBranch_Click)
            this._cut = null;

            // Don't need to change the display because we used FlowsheetChanged above which restores the tree from the model.
            }
         }

      /// <summary>
      /// Handles the Click event of the Constraint button.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiConstraint_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new ConstraintNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the SelectedIndexChanged event of the errorsComboBox control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void errorsComboBox_SelectedIndexChanged(object sender, EventArgs e)
      {
         if (this.tscbErrors.SelectedItem != null)
         {
            // The More entry is matched by reference, so it must be the same Resources.More string
            // instance that was put in the list. Every other entry is cast to ErrorItem, and its
            // node is selected.
            if (this.tscbErrors.SelectedItem == (object)Resources.More)
            {
               this.ShowStatus();
            }
            else
            {
               this.flowsheetControl.SelectedEquipment = ((ErrorItem)this.tscbErrors.SelectedItem).Item;
            }
         }
      }


      /// <summary>
      /// Handles the Click event of toolStripButtonUp control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiUp_Click(object sender, EventArgs e)
         {
         // Move the selected node up one stream position.
         EquipmentNodeBase node = this.flowsheetControl.SelectedEquipment;
         // Relies on tsbUp being enabled only when the node has an upstream node and
         // MyStreamNumber > 0 (see UpdateButtons). The node swaps places with its neighbour at
         // stream MyStreamNumber - 1.
         int minusOne = node.MyStreamNumber;

         // Put the neighbouring node into the current stream position at the upstream node
         node.Upstream.Attach(minusOne, node.Upstream.Downstream[minusOne - 1]);

         // Put the selected node into the position of the node we overwrote, retaining the upstream attachment
         node.Upstream.Attach(minusOne - 1, node);
         this.FlowsheetChanged();
         }

      /// <summary>
      /// Handles the Click event of the BtnDown control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiDown_Click(object sender, EventArgs e)
         {
         // Move the selected node down one stream position.
         EquipmentNodeBase node = this.flowsheetControl.SelectedEquipment;
         // Relies on tsbDown being enabled only when MyStreamNumber is below the upstream node's
         // last stream. The node swaps places with its neighbour at stream MyStreamNumber + 1.
         int plusOne = node.MyStreamNumber;

         // Put the neighbouring node into the current stream position at the upstream node
         node.Upstream.Attach(plusOne, node.Upstream.Downstream[plusOne + 1]);

         // Put the selected node into the position of the node we overwrote, retaining the upstream attachment
         node.Upstream.Attach(plusOne + 1, node);
         this.FlowsheetChanged();
         }

      /// <summary>
      /// Handle the Single Component menu item
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiSingleComponent_Click(object sender, EventArgs e)
         {
         // The selection is cleared before the overlay mode is set. ProcessFlowsheetState resets
         // the overlay to None whenever a node is selected, so the other order would undo the new
         // mode at once.
         this.flowsheetControl.OverlayComponentGraphic = -1;
         this.flowsheetControl.SelectedEquipment = null;
         this.flowsheetControl.OverlayMode = OverlayMode.Single;
         // Called with no node selected, this clears any node editor and updates the buttons
         // without touching the overlay mode.
         this.ProcessFlowsheetState();

         ComponentChartCtrl ctrl = new ComponentChartCtrl();

         ctrl.Caption = this.tsmiSingleComponent.Text;
         ctrl.Normalisation.SelectedItem = this.flowsheetControl.OverlayNormalisation;
         ctrl.ComponentSelector.InitialiseList();
         ctrl.ComponentSelector.SelectedIndexChanged += this.ctrl_SelectedIndexChanged;
         ctrl.Normalisation.SelectedIndexChanged += this.ctrl_SelectedIndexChanged;

         // The chart control replaces whatever editor ProcessFlowsheetState left behind. The old
         // editor is disposed.
         this.ClearEditor();
         this._editor = ctrl;

         this.editPanel.Controls.Add(this._editor);
         this._editor.Dock = DockStyle.Fill;

         // Redraws the flowsheet with the new overlay mode and refreshes the menu check marks in
         // UpdateButtons.
         this.FlowsheetChanged();
         }

      /// <summary>
      /// Display the Overlays
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void ctrl_SelectedIndexChanged(object sender, EventArgs e)
         {
         ComponentChartCtrl chart = this._editor as ComponentChartCtrl;
         if (chart != null)
            {
            if (chart.ComponentSelector.SelectedComponent != null)
               {
               // Converts the component's CompositionIndex to the overlay index by subtracting
               // one, so CompositionIndex 1 becomes overlay index 0. An overlay index of -1 means
               // no component is shown.
               this.flowsheetControl.OverlayComponentGraphic = chart.ComponentSelector.SelectedComponent.CompositionIndex - 1;
               }
            else
               {
               this.flowsheetControl.OverlayComponentGraphic = -1;
               }

            this.flowsheetControl.OverlayNormalisation = chart.ComponentChartNormalisation;
            this.FlowsheetChanged();
            }
         }

      /// <summary>
      /// All the graphs layered on top of each other in flowsheet view
      /// </summary>
      /// <param name="sender">The button sending the event.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiAllComponents_Click(object sender, EventArgs e)
         {
         // As in tsmiSingleComponent_Click, the selection is cleared before the mode is set, so
         // ProcessFlowsheetState keeps the Multiple overlay.
         this.flowsheetControl.OverlayComponentGraphic = -1;
         this.flowsheetControl.SelectedEquipment = null;
         this.flowsheetControl.OverlayMode = OverlayMode.Multiple;

         this.ProcessFlowsheetState();

         ComponentChartCtrl ctrl = new ComponentChartCtrl();

         ctrl.Caption = this.tsmiAllComponents.Text;
         ctrl.Normalisation.SelectedItem = this.flowsheetControl.OverlayNormalisation;

         ctrl.ComponentSelector.InitialiseList();

         ctrl.ComponentSelector.SelectedIndexChanged += this.ctrl_SelectedIndexChanged;
         ctrl.Normalisation.SelectedIndexChanged += this.ctrl_SelectedIndexChanged;
         ctrl.ComponentSelector.SortOrderChanged += this.ctrl_SortOrderChanged;
         // Called directly once so that OverlayOrder matches the selector's initial order before
         // any user reordering.
         this.ctrl_SortOrderChanged(ctrl, null);

         this.ClearEditor();
         this._editor = ctrl;

         this.editPanel.Controls.Add(this._editor);
         this._editor.Dock = DockStyle.Fill;

         this.FlowsheetChanged();
         }

      /// <summary>
      /// Reordering the stacking
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void ctrl_SortOrderChanged(object sender, EventArgs e)
         {
         ComponentChartCtrl chart = this._editor as ComponentChartCtrl;
         if (chart != null)
            {
            for (int i = 0; i < this.flowsheetControl.OverlayOrder.Count; ++i)
               {
               // Maps each display position i to a component index taken from the selector. The
               // number of positions comes from OverlayOrder, not from the selector.
               this.flowsheetControl.OverlayOrder[i] = chart.ComponentSelector.IndexAtPosition(i);
               }

            this.FlowsheetChanged();
            }
         }

      /// <summary>
      /// If the window isn't minimised, ensure the width of the drop down box.
      /// </summary>
      private void ResetDropDownWidth()
         {
         if (this.ParentForm != null && this.ParentForm.WindowState != FormWindowState.Minimized)
            {
            // The errors list drops down from the combo box's left edge to 2 pixels short of the
            // control's right edge. For example, 900 - 600 - 2 = 298. The width is left as it is
            // while the parent form is minimised.
            this.tscbErrors.DropDownWidth = (this.ClientSize.Width - this.tscbErrors.Bounds.Left) - 2;
            }
         }

      /// <summary>
      /// Handles the Click event of the tsmiNormal control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiNormal_Click(object sender, EventArgs e)
         {
         this.flowsheetControl.OverlayMode = OverlayMode.None;
         // The flowsheet is regenerated before the chart editor is disposed, so the overlay is
         // gone from the drawing first.
         this.FlowsheetChanged();
         this.ClearEditor();
         }

      /// <summary>
      /// Handle the insertion of a dryer node.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiDryer_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new DryerNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the DropDownOpening event of the tsddbSeparators control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsddbSeparators_DropDownOpening(object sender, EventArgs e)
         {
         // The separators list is a classic owner-drawn ContextMenu, not the button's own
         // drop-down. It is shown just below the button, overlapping it by 2 pixels.
         this.contextMenu.Show(this.toolStrip, new Point(this.tsddbSeparators.Bounds.Left, this.tsddbSeparators.Bounds.Bottom - 2));
         }

      /// <summary>
      /// Handles the Click event of the productCompositionsToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void productCompositionsToolStripMenuItem_Click(object sender, EventArgs e)
         {
         CompositionPlotDlg rv = new CompositionPlotDlg();
         rv.Show(this.ParentForm);
         // Collects every ProductNode under the root and plots each one's calculated full mass
         // composition. The plot window is shown first and its data set afterwards.
         EquipmentNodeCollection products = EquipmentNodeDataSupport.BuildNodeList(typeof(ProductNode), this._flowsheetModel.Root, false);
         DatumCollection idc = new DatumCollection("ProductNodes", Resources.ProductNodes, Resources.ProductNodes, null, this._flowsheetModel);
         foreach (EquipmentNodeBase node in products)
            {
            idc.AddDatum(node.CalculatedFullMassCompositionDatum);
            }

         rv.CompositionPlot.SetDatums(idc);
         }

      /// <summary>
      /// Handles the Click event of the multipleConstraintsToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void multipleConstraintsToolStripMenuItem_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new MultiConstraintNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the costToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void costToolStripMenuItem_Click(object sender, EventArgs e)
         {
         this.ReplaceNode(new CostNode(this._flowsheetModel));
         }

      /// <summary>
      /// Handles the Click event of the copyFlowsheetToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void copyFlowsheetToolStripMenuItem_Click(object sender, EventArgs e)
         {
         this.flowsheetControl.CopyToClipboard();
         }

      /// <summary>
      /// Handles the Click event of the normalToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void normalToolStripMenuItem_Click(object sender, EventArgs e)
         {
         this.flowsheetControl.DrawMode = DrawMode.Normal;
         }

      /// <summary>
      /// Handles the Click event of the plainToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void plainToolStripMenuItem_Click(object sender, EventArgs e)
         {
         this.flowsheetControl.DrawMode = DrawMode.Plain;
         }

      /// <summary>
      /// Handles the Click event of the orionToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void orionToolStripMenuItem_Click(object sender, EventArgs e)
         {
         this.flowsheetControl.DrawMode = DrawMode.Orion;
         }

      /// <summary>
      /// Handles the Click event of the toolStrip control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void toolStrip_Click(object sender, EventArgs e)
         {
         // Move the focus back to this control.
         BelneLia.Common.Library.Support.Refocus(this);
         }

      /// <summary>
      /// Handles the Click event of the tsmiCloseRecycles control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiCloseRecycles_Click(object sender, EventArgs e)
         {
         if (CloseRecycleDlg.ShowDialog(this.ParentForm, this._flowsheetModel) == DialogResult.OK)
            {
            // After the recycle settings change, the automatic sequential modes are switched to
            // Manual. This stops a solve from running at once on the new recycle setup.
            if (this._flowsheetModel.SolverSetting == SolverSetting.Sequential ||
                this._flowsheetModel.SolverSetting == SolverSetting.SequentialRecycle)
               {
               // If the current solver is sequential, turn off solving.
               this._flowsheetModel.SolverSetting = SolverSetting.Manual;
               this.SetSolverMenuItems();
               }
            }
         }

      /// <summary>
      /// Compare two nodes
      /// </summary>
      /// <param name="x">Node one.</param>
      /// <param name="y">Node two.</param>
      /// <returns>0 if they are equal</returns>
      private int CompareEquipmentNodeNames(EquipmentNodeBase x, EquipmentNodeBase y)
         {
         // A result of 0 means the names are equal ignoring case, not that x and y are the same
         // node.
         return string.Compare(x.Name, y.Name, true, CultureInfo.CurrentCulture);
         }

      /// <summary>
      /// Build the Nodes available on the Flowsheet
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void selectStripDropDownButton_DropDownOpening(object sender, EventArgs e)
         {
         // The prompt is drawn in italic grey text. Real node names are shown in the regular
         // control text style.
         this.selectStripDropDownButton.Font = new Font(this.selectStripDropDownButton.Font, FontStyle.Regular);
         this.selectStripDropDownButton.ForeColor = SystemColors.ControlText;

         List<EquipmentNodeBase> nodes = new List<EquipmentNodeBase>();

         foreach (EquipmentNodeBase node in this._flowsheetModel)
            {
            nodes.Add(node);
            }

         // If the current displayed root is a connectable sub-flowsheet we also need to add its "external surroundings" which
         // are furnace/heater nodes, a manifold node and any feed nodes.
         if (this._flowsheetModel.Root.IsValidSubFlowsheet)
            {
            // Add the manifold and furnace nodes.
            nodes.Add(this._flowsheetModel.Root.ManifoldNode);
            foreach (EquipmentNodeBase node in this._flowsheetModel.Root.FurnaceNodes)
               {
               nodes.Add(node);
               }

            foreach (EquipmentNodeBase node in this._flowsheetModel.Root.FeedNodes)
               {
               nodes.Add(node);
               }
            }

         // Sorts names in a case-insensitive way, by the current culture. Nodes with equal names
         // are all kept.
         nodes.Sort(this.CompareEquipmentNodeNames);

         this.selectStripDropDownButton.BeginUpdate();
         try
            {
            this.selectStripDropDownButton.Items.Clear();
            foreach (EquipmentNodeBase item in nodes)
               {
               this.selectStripDropDownButton.Items.Add(item);
               }
            }
         finally
            {
            this.selectStripDropDownButton.EndUpdate();
            }
         }

      /// <summary>
      /// Display the selected Equipment Node
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void selectStripDropDownButton_SelectedIndexChanged(object sender, EventArgs e)
      {
         // With only the Find Unit prompt in the list (count 1), changes of selection are ignored.
         // This covers the prompt being reselected when the View menu opens.
         if (this.selectStripDropDownButton.SelectedItem != null && this.selectStripDropDownButton.Items.Count > 1)
         {
            this.flowsheetControl.DrawMode = DrawMode.Normal;
            // Jumping to a unit switches back to normal drawing before selecting it.
            this.flowsheetControl.SelectedEquipment = this.selectStripDropDownButton.SelectedItem as EquipmentNodeBase;

            this.tsddbView.HideDropDown();

            if (this._editor != null)
            {
               this._editor.Focus();
            }
         }
      }

      /// <summary>
      /// Handles the DropDownOpening event of the tsddbView control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsddbView_DropDownOpening(object sender, EventArgs e)
         {
         // Show the 'Find Unit' prompt in italic in case the node names happen to look the same 
         this.selectStripDropDownButton.Font = new Font(this.selectStripDropDownButton.Font, FontStyle.Italic);
         this.selectStripDropDownButton.ForeColor = SystemColors.GrayText;

         // Each time the View menu opens, the list goes back to the single Find Unit prompt. The
         // list of units is built only when the combo box itself is dropped down.
         this.selectStripDropDownButton.Items.Clear();
         this.selectStripDropDownButton.Items.Add(this._findUnitText);
         this.selectStripDropDownButton.SelectedIndex = 0;
         }

      /// <summary>
      /// Handles the Click event of the solverConfigurationToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void solverConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
         {
         // Return to the normal drawing mode.
         this.flowsheetControl.DrawMode = DrawMode.Normal;

         // Clear the current editor
         if (this._editor != null)
            {
            this.ClearEditor();
            if (this._editing != null)
               {
               this._editing = null;
               }
            }

         // The solver editor is not tied to a node, so the selection and _editing are both
         // cleared.
         this.flowsheetControl.SelectedEquipment = null;

         // Create a new solver editor
         SolverProperties ep = new SolverProperties();
         ep.SetModel(this._flowsheetModel);
         ep.FlowsheetNeedsUpdating += this.propertyEditor_FlowsheetNeedsUpdating;

         this._editor = ep;
         this._editing = null;

         this.editPanel.Controls.Add(this._editor);
         this._editor.Dock = DockStyle.Fill;
         this._editor.Focus();
         }

      /// <summary>
      /// Handle the click event of the _Expand and Collapse "Flowsheet Information" button.
      /// </summary>
      /// <param name="sender">The control which was clicked.</param>
      /// <param name="e">Details of the event.</param>
      private void expandCollapseToolStripButton_Click(object sender, EventArgs e)
         {
         if (this.splitContainer1.Panel2Collapsed)
            {
            this.splitContainer1.Panel2Collapsed = false;
            this.expandCollapseToolStripButton.Image = Resources.ShiftRight;
            }
         else
            {
            this.splitContainer1.Panel2Collapsed = true;
            this.expandCollapseToolStripButton.Image = Resources.ShiftLeft;
            }
         }

      /// <summary>
      /// Handles the DropDownOpening event of the toolStripDropDownButton2 control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void toolStripDropDownButton2_DropDownOpening(object sender, EventArgs e)
         {
         // Clearing LP equations is offered only when the model has equations and the preference
         // to reuse them is on.
         this.tsmiClearLPEquations.Enabled = this.FlowsheetModel.HasEquations && SolverPreferences.ReuseEquations;
         }

      /// <summary>
      /// Handles the <see cref="E:MouseDown" /> event.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.Windows.Forms.MouseEventArgs"/> instance containing the event data.</param>
      private void tsbSolver_MouseDown(object sender, MouseEventArgs e)
         {
         // Shows the running image from the mouse press until CheckProblems sets the result image
         // after the solve.
         this.SetRunButtonImage(this._runOnImage);
         }

      /// <summary>
      /// Handles the Click event of the tsbSolver control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsbSolver_Click(object sender, EventArgs e)
         {
         this.CheckProblems(true);
         }

      /// <summary>
      /// Sets the image behind the _solver button.
      /// </summary>
      /// <param name="image">The image.</param>
      private void SetRunButtonImage(Image image)
         {
         this.tsbSolver.Image = image;
         }

      /// <summary>
      /// Sets the check on the current rollover menu item for the _solver 
      /// according to the status of SolverSetting. 
      /// </summary>
      internal void SetSolverMenuItems()
         {
         if (this.FlowsheetModel == null)
            {
            return;
            }

         SolverSetting setting = this.FlowsheetModel.SolverSetting;

         // Exactly one solver mode item is checked. The tooltip of the run button describes that
         // mode.
         switch (setting)
            {
            case SolverSetting.Manual:
               this.tsmiSolveManualSequential.Checked = true;
               this.tsmiSolveAutoSequential.Checked = this.tsmiSolveAutoSequentialClose.Checked = this.tsmiSolveManualLP.Checked = false;
               this.tsbSolver.ToolTipText = Resources.SolveTipManual;
               break;

            case SolverSetting.Sequential:
               this.tsmiSolveAutoSequential.Checked = true;
               this.tsmiSolveManualSequential.Checked = this.tsmiSolveAutoSequentialClose.Checked = this.tsmiSolveManualLP.Checked = false;
               this.tsbSolver.ToolTipText = Resources.SolverTipAuto;
               break;

            case SolverSetting.SequentialRecycle:
               this.tsmiSolveAutoSequentialClose.Checked = true;
               this.tsmiSolveAutoSequential.Checked = this.tsmiSolveManualSequential.Checked = this.tsmiSolveManualLP.Checked = false;
               this.tsbSolver.ToolTipText = Resources.SolverTipAutoClose;
               break;

            case SolverSetting.LPOptimiser:
               this.tsmiSolveManualLP.Checked = true;
               this.tsmiSolveAutoSequential.Checked = this.tsmiSolveAutoSequentialClose.Checked = this.tsmiSolveManualSequential.Checked = false;
               this.tsbSolver.ToolTipText = Resources.SolverTipOptimising;
               break;
            }

         // Updates the run button for the new mode, then runs CheckProblems. Choosing an automatic
         // mode therefore solves at once.
         this.SetSolverButton();
         this.CheckProblems();
         }

      /// <summary>
      /// Solver Button
      /// </summary>
      private void SetSolverButton()
         {
         if (this.FlowsheetModel != null)
            {
            SolverSetting setting = this.FlowsheetModel.SolverSetting;
            // In Manual and LP modes the run button is enabled and starts a solve. In the
            // automatic modes solving follows each change, so the button is disabled.
            if (setting == SolverSetting.Manual || setting == SolverSetting.LPOptimiser)
               {
               this.SetRunButtonImage(this._runOffImage);
               this.tsbSolver.Enabled = true;
               }
            else
               {
               this.SetRunButtonImage(this._runOnImage);
               this.tsbSolver.Enabled = false;
               }
            }
         }

      /// <summary>
      /// Handle the Solver Off Menu Item
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiSolverOff_Click(object sender, EventArgs e)
         {
         this.FlowsheetModel.SolverSetting = SolverSetting.Manual;
         this.SetSolverMenuItems();
         }

      /// <summary>
      /// Handle the Sequential menu item.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiSequential_Click(object sender, EventArgs e)
         {
         this.FlowsheetModel.SolverSetting = SolverSetting.Sequential;
         this.SetSolverMenuItems();
         }

      /// <summary>
      /// Handle the close recycles menu item event.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiSequentialRecycle_Click(object sender, EventArgs e)
         {
         this.FlowsheetModel.SolverSetting = SolverSetting.SequentialRecycle;
         this.SetSolverMenuItems();
         }

      /// <summary>
      /// Handle the LP Menu item event.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiLPOptimiser_Click(object sender, EventArgs e)
         {
         this.FlowsheetModel.SolverSetting = SolverSetting.LPOptimiser;
         this.SetSolverMenuItems();
         }

      /// <summary>
      /// Handles the Click event of the exportToFileToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void exportToFileToolStripMenuItem_Click(object sender, EventArgs e)
         {
         if (this.saveFileDialog.ShowDialog(this) == DialogResult.OK)
            {
            this._flowsheetModel.Save(this.saveFileDialog.FileName, FlowsheetModel.SaveOptions.All);
            }
         }

      /// <summary>
      /// Handles the Click event of the statusMessagesToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void statusMessagesToolStripMenuItem_Click(object sender, EventArgs e)
      {
         this.ShowStatus();
      }

      /// <summary>
      /// Shows the status.
      /// </summary>
      private void ShowStatus()
      {
         // With an empty error list no status window opens. The window is modeless and selects a
         // node on the flowsheet when asked to.
         if (this._errorList.Count > 0)
         {
            PlantStatusForm psf = new PlantStatusForm();
            foreach (ErrorItem error in this._errorList)
            {
               psf.Add(error);
            }

            psf.SelectNode += this.SelectNode;
            psf.Show(this);
         }
      }

      /// <summary>
      /// Selects the node.
      /// </summary>
      /// <param name="node">The node.</param>
      private void SelectNode(EquipmentNodeBase node)
         {
         // A null node from the status window leaves the current selection as it is.
         if (node != null)
            {
            this.flowsheetControl.SelectedEquipment = node;
            }
         }

      /// <summary>
      /// Handles the Click event of the importFromFileToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void importFromFileToolStripMenuItem_Click(object sender, EventArgs e)
         {
         string prevBank = null;

         // If the current node is a sub-flowsheet, it will get replaced silently with content from the input file.  
         // However the name of the furnace bank is associated with the FlowsheetRootNode instead.
         // This furnace bank name then needs to be applied to the loaded node tree.
         if (this._flowsheetModel.Root.IsValidSubFlowsheet)
            {
            // The furnace bank name is held on the root node, which Load replaces. It is read
            // before loading so it can be applied to the new tree.
            prevBank = this._flowsheetModel.Root.Name;
            }

         if (this.openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
            this._flowsheetModel.Load(this.openFileDialog.FileName);

            this.flowsheetControl.Root = this._flowsheetModel.Root;
            // The user is asked only when a bank name was saved and the loaded root's name differs
            // from it, ignoring case. Answering No keeps the bank name from the file.
            if (!string.IsNullOrEmpty(prevBank) &&
                string.Compare(this._flowsheetModel.Root.Name, prevBank, true, CultureInfo.InvariantCulture) != 0)
               {
               // Haven't checked to see whether or not it is actually a valid bank name yet.
               if (Support.MessageBoxShow(this, string.Format(CultureInfo.CurrentCulture, Resources.FurnaceBankNameDifferent, this._flowsheetModel.Root.Name, prevBank), Resources.FurnaceBankNameDifferentCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                  {
                  this._flowsheetModel.SelectFurnaceBank(prevBank);
                  }
               }

            // An import always marks the model dirty and design-changed, whether or not the bank
            // was changed.
            this._flowsheetModel.IsDirty = this._flowsheetModel.IsDesignChanged = true;
            }
         }

      /// <summary>
      /// Handles the Click event of the associateFurnaceBankToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void associateFurnaceBankToolStripMenuItem_Click(object sender, EventArgs e)
         {
         string prevBank = this._flowsheetModel.Root.IsValidSubFlowsheet ? this._flowsheetModel.Root.Name : null;
         // Offers the current bank name as the default only when the root is a sub-flowsheet.
         string bankName = SelectFurnaceBankForm.Select(this, prevBank);
         // A null or empty result leaves the bank unchanged. The display is still refreshed and
         // the equations cleared.
         if (!string.IsNullOrEmpty(bankName))
            {
            this._flowsheetModel.SelectFurnaceBank(bankName);
            }

         this.flowsheetControl.Root = this._flowsheetModel.Root;
         this.FlowsheetChanged();
         // Changing the bank changes the flowsheet, so LP equations built earlier are discarded.
         this._flowsheetModel.ClearEquations();
         }

      /// <summary>
      /// Handles the Click event of the updateDatabaseToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void updateDatabaseToolStripMenuItem_Click(object sender, EventArgs e)
         {
         this._flowsheetModel.SaveToDB(FlowsheetModel.SaveOptions.Database);
         }

      /// <summary>
      /// Handles the Click event of the constraintsToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void constraintsToolStripMenuItem_Click(object sender, EventArgs e)
         {
         FurnaceLimitReview flr = new FurnaceLimitReview();
         flr.AddControlTab(new PlantLimitReviewControl(this._flowsheetModel), this._flowsheetModel.Name);
         flr.Show(this);
         }

      /// <summary>
      /// Handles the Click event of the equipmentEquationsToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void equipmentEquationsToolStripMenuItem_Click(object sender, EventArgs e)
         {
         if (this.flowsheetControl.SelectedEquipment != null)
            {
            this._flowsheetModel.ReportOnNodeEquations(this.flowsheetControl.SelectedEquipment);
            }
         }

      /// <summary>
      /// Handles the DropDown event of the tscbErrors control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tscbErrors_DropDown(object sender, EventArgs e)
         {
         this.ResetDropDownWidth();
         }

      /// <summary>
      /// Handles the DropDownClosed event of the tscbErrors control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tscbErrors_DropDownClosed(object sender, EventArgs e)
         {
         // The status text reset is posted to run after the drop-down has finished closing, so the
         // summary text is written after the combo box has updated its own text.
         this.BeginInvoke(new MethodInvoker(this.ResetStatusText));
         }

      /// <summary>
      /// Resets the status text.
      /// </summary>
      private void ResetStatusText()
         {
         // Passing null rebuilds only the summary text and leaves the list items as they are.
         this.tscbErrors.Text = this._errorList.ProblemMessage(null);
         }

      /// <summary>
      /// Handles the Click event of the tsmiClearLPEquations control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiClearLPEquations_Click(object sender, EventArgs e)
         {
         this.FlowsheetModel.ClearEquations();
         }

      /// <summary>
      /// Handles the Click event of the exportModelToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void exportModelToolStripMenuItem_Click(object sender, EventArgs e)
         {
         this.saveModelDialog.FileName = this._flowsheetModel.Name;
         if (this.saveModelDialog.ShowDialog(this) == DialogResult.OK)
            {
            try
               {
               EquipmentNodeEquationSupport eqs = new EquipmentNodeEquationSupport(this._flowsheetModel.Root);
               eqs.BuildMode = EquipmentNodeEquationSupport.EquationBuildMode.PIMS;

               // The equations are built before the output format is checked. An unknown extension
               // therefore fails only after the build.
               eqs.Build(null);
               // The extension is compared in lowercase, so ".MPS" and ".mps" are treated the
               // same. Both ".xlp" and ".xslp" produce an XSLP file.
               switch (Path.GetExtension(this.saveModelDialog.FileName).ToLowerInvariant())
                  {
                  case ".mps":
                     using (new WaitCursor(this))
                        {
                        eqs.SaveMpsFile(this.saveModelDialog.FileName);
                        }

                     break;

                  case ".xlp":
                  case ".xslp":
                     using (new WaitCursor(this))
                        {
                        eqs.SaveXslpFile(this.saveModelDialog.FileName);
                        }

                     break;

                  // When no extension was typed, the dialog's filter choice decides the format and
                  // the matching extension is added to the file name.
                  case "":
                     if (this.saveModelDialog.FilterIndex == 1)
                        {
                        using (new WaitCursor(this))
                           {
                           eqs.SaveXslpFile(this.saveModelDialog.FileName + ".xlp");
                           }
                        }
                     else if (this.saveModelDialog.FilterIndex == 2)
                        {
                        using (new WaitCursor(this))
                           {
                           eqs.SaveMpsFile(this.saveModelDialog.FileName + ".mps");
                           }
                        }
                     else
                        {
                        Support.MessageBoxShow(this, Resources.UnknownFileType, Resources.ExportFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // Returns early so the ExportComplete message is not shown after the
                        // unknown-type error.
                        return;
                        }

                     break;

                  default:
                     Support.MessageBoxShow(this, Resources.UnknownFileType, Resources.ExportFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
                     return;
                  }

               Support.MessageBoxShow(this, Resources.ExportComplete, Resources.ExportComplete, MessageBoxButtons.OK, MessageBoxIcon.Information);
               }
            catch (Exception ex)
               {
               // Any failure during the build or the save is shown to the user instead of being
               // passed up to the caller.
               Support.MessageBoxShow(this, ex.Message, Resources.ExportFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
               }
            }
         }

      /// <summary>
      /// Handles the Click event of the configurationManagerToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void configurationManagerToolStripMenuItem_Click(object sender, EventArgs e)
         {
         ParameterEditorDlg.DisplayModalDialog(this, this._flowsheetModel, EditModes.Configuration);
         // The editing dialog may leave a different case selected, so the model is returned to its
         // design case afterwards.
         this._flowsheetModel.CurrentKey = this._flowsheetModel.DesignKey;
         }

      /// <summary>
      /// Handles the Click event of the scenarioManagerToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void scenarioManagerToolStripMenuItem_Click(object sender, EventArgs e)
         {
         ParameterEditorDlg.DisplayModalDialog(this, this._flowsheetModel, EditModes.Scenario);
         // The editing dialog may leave a different case selected, so the model is returned to its
         // design case afterwards.
         this._flowsheetModel.CurrentKey = this._flowsheetModel.DesignKey;
         }

      /// <summary>
      /// Handles the Click event of the biasToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void biasToolStripMenuItem_Click(object sender, EventArgs e)
         {
         using (BiasEditor editor = new BiasEditor())
            {
            editor.SetFlowsheetModel(this._flowsheetModel);
            if (editor.ShowDialog(this) == DialogResult.OK)
               {
               // The flowsheet is refreshed only when the bias editor is confirmed with OK.
               this.FlowsheetChanged();
               }
            }
         }

      /// <summary>
      /// Handles the Click event of the tsmiExportRecycleFractions control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsmiExportRecycleFractions_Click(object sender, EventArgs e)
         {
         EquipmentNodeCollection recycles = EquipmentNodeDataSupport.BuildNodeList(typeof(RecycleNode), this._flowsheetModel.Root, false);
         this.saveRecycleDialog.InitialDirectory = DBSupport.WorkingFolder(null);
         // If there are no recycle nodes, the save dialog is never shown and no file is written.
         if (recycles.Count > 0 && this.saveRecycleDialog.ShowDialog(this.ParentForm) == DialogResult.OK)
            {
            using (XmlWriter xw = XmlWriter.Create(this.saveRecycleDialog.FileName))
               {
               // Writes the XML declaration with standalone="yes".
               xw.WriteStartDocument(true);
               xw.WriteStartElement("splitDefinitions");
               foreach (RecycleNode node in recycles)
                  {
                  xw.WriteStartElement("splitDefinition");
                  xw.WriteAttributeString("name", node.Name);

                  // Climbs from the recycle node to the node attached directly to the root, which
                  // is the top of the branch the recycle sits in. That node's flow is the base for
                  // every fraction in this split definition.
                  EquipmentNodeBase before = node;
                  while (before.Upstream != this._flowsheetModel.Root)
                     {
                     before = before.Upstream;
                     }

                  MassFlowCollection nmf = node.CalculatedCurrentFullMassComposition;
                  MassFlowCollection bmf = before.CalculatedCurrentFullMassComposition;

                  for (int i = 0; i < nmf.Count; ++i)
                     {
                     double val = 0.0;
                     // A component with zero flow at the top of the branch keeps a fraction of 0,
                     // so the division never runs on a zero base.
                     if (bmf[i] != 0)
                        {
                        // The split fraction is the recycle flow divided by the branch-top flow
                        // for the same component. For example, 30 recycled out of 120 at the top
                        // of the branch gives 0.25.
                        val = (nmf[i] / bmf[i]);
                        }

                     // Components with a zero fraction are left out, so a split element is written
                     // only for non-zero fractions. A recycle with no flow at all produces an
                     // empty splitDefinition with just its name.
                     if (val != 0)
                        {
                        xw.WriteStartElement("split");
                        // The component name is looked up by the same index i used for the mass
                        // flow collections. This relies on both collections following the order of
                        // ComponentList.SpyroList.
                        xw.WriteAttributeString("component", ComponentList.SpyroList.Components[i].Component);
                        // Values are written with the invariant culture, so the decimal separator
                        // is always "." whatever the user's regional settings.
                        xw.WriteAttributeString("value", val.ToString(CultureInfo.InvariantCulture));
                        xw.WriteEndElement();
                        }
                     }

                  xw.WriteEndElement();
                  }

               xw.WriteEndElement();
               xw.WriteEndDocument();
               }
            }
         }

      /// <summary>
      /// Handles the SplitterMoved event of the splitContainer1 control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.Windows.Forms.SplitterEventArgs"/> instance containing the event data.</param>
      private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
         {
         }

      /// <summary>
      /// Handles the Click event of the setEstimatedFlowsFromCurrentActualFlowsToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void setEstimatedFlowsFromCurrentActualFlowsToolStripMenuItem_Click(object sender, EventArgs e)
         {
         this._flowsheetModel.UpdateEstimatesFromActuals();
         }

      /// <summary>
      /// Handles the Click event of the tsbHelp control.
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void tsbHelp_Click(object sender, EventArgs e)
         {
         ECHelpSupport.ShowSchedulerHelpTopic(this, "Plant_Design_Dialog");
         }

      /// <summary>
      /// Handles the Click event of the scheduleAnalysisToolStripMenuItem control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
      private void scheduleAnalysisToolStripMenuItem_Click(object sender, EventArgs e)
         {
         ParameterEditorDlg.DisplayModalDialog(this, this._flowsheetModel, EditModes.Analysis, true);
         // The analysis dialog may leave a different case selected, so the model is returned to
         // its design case afterwards.
         this._flowsheetModel.CurrentKey = this._flowsheetModel.DesignKey;
         }
      }
   }
