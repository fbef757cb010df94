/*
 * Runs a wizard that fits the chosen bias values of a flowsheet model so that selected outputs
 * match user targets across chosen cases. SetInfo must be called first: it fills the bias list,
 * the output tree and the case list from a BiasEditor and its model. Each page's Enter handler,
 * and every change to a list, sets OkToProceed, which drives the Previous, Next and Finish
 * buttons. The prepare step copies and solves each checked case into a temporary OptimiserKey and
 * builds the target grid. The optimise step reads that grid into a Targetter, runs it in a
 * progress dialog, and writes accepted results back as new cell values.
 */
using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Database;
using BelneLia.Ethylene.Downstream.Optimisation;
using BelneLia.Ethylene.Downstream.Properties;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Downstream.Bias
{
  public partial class BiasOptimise : Form
  {
    /// <summary>
    /// Set only in SetInfo, so every page that uses the editor or model needs SetInfo to have run
    /// before the form is shown.
    /// </summary>
    private BiasEditor _editor;
    private FlowsheetModel _model;

    public event WizardTabChangedHandler TabChanged;

    /// <summary>
    /// Gates the Next and Finish buttons through UpdateButtons; the page checks and list handlers
    /// keep rewriting it.
    /// </summary>
    private bool _okToProceed= true;
    /// <summary>
    /// Set by any change to the bias, case or output selection, and cleared only once
    /// updateValuesButton_Click finishes, so changing a selection makes the prepare step run again.
    /// </summary>
    private bool _needToPrepare = true;

    /// <summary>
    /// Temporary keys this form adds to the model; ClearOptimiserKeys removes them from the model
    /// before each prepare and when the form closes.
    /// </summary>
    private List<OptimiserKey> _myKeys= new List<OptimiserKey>();
   
    /// <summary>
    /// Collects equipment errors from the solves in the prepare step; it is cleared before each
    /// case is solved.
    /// </summary>
    private ErrorCollection _errorList = new ErrorCollection();

    public BiasOptimise()
    {
      InitializeComponent();
      // Sets the wizard's page order. The completion page comes last and is shown once an
      // optimisation is accepted.
      tabControl.Controls.Clear();
      tabControl.Controls.Add(this.tpWelcome);
      // Bias selection comes before output selection here, which differs from the order the
      // designer adds the pages.
      tabControl.Controls.Add(this.tpSelectBias);
      tabControl.Controls.Add(this.tpOutputs);
      tabControl.Controls.Add(this.tpCases);
      tabControl.Controls.Add(this.tpPrepareKeys);
      tabControl.Controls.Add(this.tpTarget);
      tabControl.Controls.Add(this.tpOptions);
      tabControl.Controls.Add(this.tpOptimisationComplete);
    }

    internal TabControl TabControl
    {
      get { return this.tabControl; }
    }

    public bool OkToProceed
    {
      get { return _okToProceed;}
      set
      {
        // The buttons are refreshed only when the value changes; tpOptimisationComplete_Enter sets
        // the field directly and calls UpdateButtons itself.
        if (_okToProceed != value)
        {
          _okToProceed = value;
          UpdateButtons();
        }
      }
    }

    /// <summary>
    /// Example with eight pages: on page index 6, Previous is enabled, Next is enabled only if
    /// _okToProceed, and Finish stays off because Finish needs index 7. The progress box then shows
    /// 7 of the 8 set as Upper in SetInfo.
    /// </summary>
    public void UpdateButtons()
    {
      this.buttonPrevious.Enabled = (this.TabControl.SelectedIndex > 0);
      this.buttonNext.Enabled = (this.TabControl.SelectedIndex < this.TabControl.TabPages.Count - 1) && _okToProceed;
      this.buttonFinish.Enabled = (this.TabControl.SelectedIndex == this.TabControl.TabPages.Count - 1) && _okToProceed;
      this.wizardProgressBox.Value = this.TabControl.SelectedIndex + 1;
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.Cancel;
      this.Close();
    }

    /// <summary>
    /// Closing here, or through Cancel, raises FormClosed, which deletes the temporary keys from
    /// the model.
    /// </summary>
    private void buttonFinish_Click(object sender, EventArgs e)
    {
      this.DialogResult = DialogResult.OK;
      this.Close();
    }

    private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (this.TabControl.SelectedTab != null)
        this.titleLabel.Text = this.TabControl.SelectedTab.Text;
      else
        this.titleLabel.Text = null;

      // Subscribers receive this form in the event arguments, so they can read the newly selected
      // page.
      if (TabChanged != null)
        TabChanged(this, new WizardTabChangedArgs(this));

      this.UpdateButtons();
    }

    public string Title
    {
      get { return this.titleLabel.Text; }
      set { this.titleLabel.Text = value; }
    }

    private void buttonNext_Click(object sender, EventArgs e)
    {
      // No bounds check is needed because UpdateButtons disables Next on the last page and
      // Previous on the first. The new page's Enter handler then runs its check.
      this.tabControl.SelectedIndex++;
    }

    private void buttonPrevious_Click(object sender, EventArgs e)
    {
      this.tabControl.SelectedIndex--;
    }

    private void BiasOptimise_Shown(object sender, EventArgs e)
    {
      this.tabControl.SelectedIndex = 0;
      this.titleLabel.Text = this.tabControl.SelectedTab.Text;
      if (!this.DesignMode)
      {
        // The side panel is as wide as a tab header plus 4 pixels. For example, a header height of
        // 20 gives edge 24, so the title label starts at x 24 and is 24 plus the top panel height
        // tall, covering the tab headers.
        int edge = this.TabControl.ItemSize.Height + 4;
        this.sidePanel.Width = edge;
        this.titleLabel.SetBounds(edge, 0, this.ClientSize.Width - this.sidePanel.Width, edge + this.topPanel.Height);
        this.titleLabel.BringToFront();
      }
      this.UpdateButtons();
    }

    /// <summary>
    /// Builds the output tree recursively. A datum is listed if it is not a parameter datum, or if
    /// it is a parameter datum flagged Intermediate. Datum types other than the three handled below
    /// are skipped.
    /// </summary>
    private void AddDatums(TreeNodeCollection nodes, DatumCollection datums)
    {
      foreach (Datum datum in datums.DatumList)
      {
        BaseParameterDatum parameterDatum= datum as BaseParameterDatum;
        if (parameterDatum == null || (parameterDatum.Behaviour & DatumBehaviour.Intermediate) == DatumBehaviour.Intermediate)
        {
          DoubleScalarDatum doubleScalarDatum = datum as DoubleScalarDatum;
          MassFlowCompositionDatum vectorDatum = datum as MassFlowCompositionDatum;
          DatumCollection collectionDatum = datum as DatumCollection;
          if (doubleScalarDatum != null)
            nodes.Add(new OptimiserScalarTreeNode(doubleScalarDatum));
          else if (vectorDatum != null)
          {
            // A composition datum becomes a plain group node with one selectable child per
            // component. The component count comes from CompositionDataCollection.Components, not
            // from the datum.
            TreeNode node = new TreeNode(datum.Name);
            int n = CompositionDataCollection.Components.Count;
            for (int i = 0; i < n; i++)
              node.Nodes.Add(new OptimiserVectorTreeNode(vectorDatum, i));
            nodes.Add(node);
          }
          else if (collectionDatum != null)
          {
            // Nested collections add a plain group node. Plain nodes are not
            // OptimiserBaseTreeNode, so they cannot be added as targets.
            TreeNode node= new TreeNode(datum.Name);
            this.AddDatums(node.Nodes, collectionDatum);
            nodes.Add(node);
          }
        }
      }
    }


    /// <summary>
    /// Fills the wizard from the editor's biases, the model's datums and the model's keys, stepping
    /// the progress dialog after each stage. The finally block restores the cursor and closes the
    /// dialog even if scanning throws.
    /// </summary>
    public void SetInfo(BiasEditor editor)
    {
      DBProgressDialog.ShowDBProgressDialog(this, Resources.ScanningModel);
      WaitCursor.BeginWait(this);
      try
      {
        Application.DoEvents();

        _editor = editor;
        _model = _editor.Model;
        DBProgressDialog.IncrementProgressDialog();
        
        foreach (BiasEditor.BiasParam param in _editor.Biases)
        {
          biasCheckedListBox.Items.Add(param);
        }
        DBProgressDialog.IncrementProgressDialog();

        DatumCollection datums = _model.AllDatums;
        // The collection returned by AllDatums is cleared after the tree is built, even when
        // AddDatums throws.
        try
        {
          AddDatums(outputTree.Nodes, datums);
        }
        finally
        {
          datums.ClearAllDatums();
          datums = null;
        }
        DBProgressDialog.IncrementProgressDialog();

        // Only design, config and solve keys are offered as cases; other key types in the model
        // are ignored.
        foreach (Object o in _model.Keys)
        {
          if (o is DesignKey || o is ConfigKey || o is SolveKey)
            caseCheckedListBox.Items.Add(o);
        }
        DBProgressDialog.IncrementProgressDialog();

        // One progress step per page, matching the Value of SelectedIndex plus 1 set in
        // UpdateButtons.
        wizardProgressBox.Upper = this.TabControl.Controls.Count;
        // Forces every page and its visible children to be created now, including pages the user
        // has not yet opened.
        foreach (Control c in this.tabControl.Controls)
        {
          c.CreateControl();
        }
      }
      finally
      {
        WaitCursor.EndWait(this);
        DBProgressDialog.CloseProgressDialog();
      }
    }


    private static void SetChecks(CheckedListBox listBox, bool state)
    {
      for (int i = 0; i < listBox.Items.Count; i++)
        listBox.SetItemChecked(i, state);
    }

    /// <summary>
    /// The page check runs after every item has been set, so it sees the final checked count.
    /// </summary>
    private void selectAllBiasButton_Click(object sender, EventArgs e)
    {
      SetChecks(this.biasCheckedListBox, true);
      _needToPrepare = true;
      tpSelectBiasCheck(null, null);
    }

    private void selectNoBiasButton_Click(object sender, EventArgs e)
    {
      SetChecks(biasCheckedListBox, false);
      _needToPrepare = true;
      tpSelectBiasCheck(null, null);
    }

    private void selectAllCase_Click(object sender, EventArgs e)
    {
      SetChecks(this.caseCheckedListBox, true);
      _needToPrepare = true;
      tpCasesCheck(null, null);
    }

    private void selectNoCaseButton_Click(object sender, EventArgs e)
    {
      SetChecks(caseCheckedListBox, false);
      _needToPrepare = true;
      tpCasesCheck(null, null);
    }

    /// <summary>
    /// Also wired to the tree's DoubleClick. Only OptimiserBaseTreeNode leaves are added, and a
    /// node already in the list is not added twice.
    /// </summary>
    private void addTargetButton_Click(object sender, EventArgs e)
    {
      if (outputTree.SelectedNode is OptimiserBaseTreeNode && !outputListBox.Items.Contains(outputTree.SelectedNode))
      {
        outputListBox.Items.Add(outputTree.SelectedNode);
        _needToPrepare= true;
        tpOutputsCheck(null, null);
      }
    }

    /// <summary>
    /// Also wired to the list's DoubleClick; a click on empty space leaves nothing selected and
    /// changes nothing.
    /// </summary>
    private void removeTargetButton_Click(object sender, EventArgs e)
    {
      if (outputListBox.SelectedItem != null)
      {
        outputListBox.Items.Remove(outputListBox.SelectedItem);
        _needToPrepare = true;
        tpOutputsCheck(null, null);
      }
    }

    private void tpPrepareKeysCheck(object sender, EventArgs e)
    {
      // The update button needs at least one item in each of the bias, case and output lists. Next
      // stays off until a prepare has completed since the last selection change.
      updateValuesButton.Enabled = biasCheckedListBox.Items.Count > 0 && caseCheckedListBox.Items.Count > 0 && outputListBox.Items.Count > 0;
      OkToProceed = !_needToPrepare;
    }

    /// <summary>
    /// ItemCheck is raised before the check state changes, so the count seen here is the old one.
    /// The MouseUp and KeyUp handlers call tpCasesCheck again after the change.
    /// </summary>
    private void caseCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
    {
      _needToPrepare = true;
      tpCasesCheck(null, null);
    }

    /// <summary>
    /// Replaces the temporary keys with fresh ones: each checked case is copied into a new
    /// OptimiserKey and solved. The grid is then rebuilt with three columns per key. The form is
    /// disabled throughout and re-enabled in the finally block, including after a failed solve.
    /// </summary>
    private void updateValuesButton_Click(object sender, EventArgs e)
    {
      this.Enabled = false;
      try
      {
        this.updateValueProgressBox.Value = 0;
        // Each case steps the progress box twice, after copying and after solving, and building
        // the grid steps it once more. For example, 3 cases give an Upper of 7.
        this.updateValueProgressBox.Upper = this.caseCheckedListBox.CheckedItems.Count * 2 + 1;
        _needToPrepare = true;

        ClearOptimiserKeys();
        foreach (KeyBase key in caseCheckedListBox.CheckedItems)
        {
          updateValueProgressBox.Prefix = Resources.Copying;
          this.Refresh();
          Application.DoEvents();
          // The new key is made current before the copy, so the solve below works on the copy.
          OptimiserKey myKey = new OptimiserKey(key);
          _myKeys.Add(myKey);
          _model.AddKey(myKey);
          _model.CurrentKey = myKey;
          _model.CopyKey(key, myKey, false);

          updateValueProgressBox.Prefix = Resources.Solving;
          _errorList.Clear();
          updateValueProgressBox.Increment();
          this.Refresh();
          Application.DoEvents();
          // Any result at or above Error is treated as a failed solve. The form is re-enabled and
          // the method stops with _needToPrepare still true, so the wizard cannot move on.
          if ((int)CloseRecycleDlg.CloseRecycles(_model, _errorList.EquipmentNodeErrorDelegate) >= (int)Furnace.MessageType.Error)
          {
            Enabled = true;
            // The counter is tested after each error line is added, so up to eleven error lines
            // appear before the ellipsis.
            int maxCount = 10;
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.CurrentCulture, Resources.FailedToSolve, key.ToString());
            sb.AppendLine(string.Empty);
            foreach (ErrorItem item in _errorList)
            {
              if (item.Type >= Furnace.MessageType.Error)
              {
                sb.AppendLine("\r\n" + item.ToString());
                if (maxCount-- == 0)
                {
                  sb.Append(@"...");
                  break;
                }
              }
            }
            Support.MessageBoxShow(this, sb.ToString(), Resources.LPSolutionFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
          }
          updateValueProgressBox.Increment();
          Application.DoEvents();
        }

        updateValueProgressBox.Prefix = Resources.BuildingTargetGrid;
        this.Refresh();
        Application.DoEvents();
        this.targetGridView.Rows.Clear();
        // Only the three fixed columns (equipment, datum, units) are kept; per-key columns from an
        // earlier prepare are removed.
        while (targetGridView.Columns.Count > 3)
          targetGridView.Columns.RemoveAt(3);

        foreach (OptimiserBaseTreeNode node in outputListBox.Items)
        {
          // The row index matches the item's position in outputListBox. The loop below and
          // DoOptimise, through the row Tag, both rely on this.
          int row= targetGridView.Rows.Add(new object[] { node.EquipmentName, node.DatumName, node.Units == null ? string.Empty : node.Units.Display.ExternalUnit });
          targetGridView.Rows[row].Tag= node;
        }
        int targetTextColumn = 3;
        // For key k the columns are Actual at 3+3k, Target at 4+3k and Weight at 5+3k. For
        // example, the second key uses columns 6, 7 and 8.
        foreach (OptimiserKey key in _myKeys)
        {
          DataGridViewColumn currentColumn = new DataGridViewTextBoxColumn();
          currentColumn.Name = key.ToString() + ".Actual";
          currentColumn.ReadOnly = true;
          currentColumn.HeaderText = key.ToString() + "\r\n" + Resources.Actual;
          currentColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
          // Actual cells are read-only and borrow the shaded style of the equipment column.
          currentColumn.DefaultCellStyle = this.targetGridView.Columns[0].DefaultCellStyle;
          currentColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
          targetGridView.Columns.Add(currentColumn);

          currentColumn = new DataGridViewTextBoxColumn();
          currentColumn.Name = key.ToString() + ".Target";
          currentColumn.HeaderText = key.ToString() + "\r\n" + Resources.Target;
          currentColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
          currentColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
          targetGridView.Columns.Add(currentColumn);


          currentColumn = new DataGridViewTextBoxColumn();
          currentColumn.Name = key.ToString() + ".Weight";
          currentColumn.HeaderText = key.ToString() + "\r\n" + Resources.Weight;
          currentColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
          currentColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
          targetGridView.Columns.Add(currentColumn);

          for (int row= 0; row < outputListBox.Items.Count; row++)
          {
            OptimiserBaseTreeNode node = (OptimiserBaseTreeNode)outputListBox.Items[row];
            // Actual and Target both start at the value just solved, and every weight starts at
            // 1.0.
            targetGridView.Rows[row].Cells[targetTextColumn].Value = node.GetDisplay(key);
            targetGridView.Rows[row].Cells[targetTextColumn + 1].Value = node.GetDisplay(key);
            targetGridView.Rows[row].Cells[targetTextColumn + 2].Value = 1.0;
          }
          
          targetTextColumn += 3;
        }
        updateValueProgressBox.Increment();
        updateValueProgressBox.Prefix = Resources.Completed;
        Application.DoEvents();
      }
      finally
      {
        Enabled = true;
      }

      // Reached only when every case solved; the early return on failure leaves _needToPrepare
      // true.
      _needToPrepare = false;
      OkToProceed = true;
      UpdateButtons();
    }

    /// <summary>
    /// Safe to call repeatedly, since the list is emptied after the keys are deleted from the
    /// model.
    /// </summary>
    private void ClearOptimiserKeys()
    {
      foreach (OptimiserKey key in _myKeys)
      {
        _model.DeleteKey(key);
      }
      _myKeys.Clear();
    }

    private void BiasOptimise_FormClosed(object sender, FormClosedEventArgs e)
    {
      ClearOptimiserKeys();
    }

    /// <summary>
    /// Group nodes and other plain TreeNodes disable the add button.
    /// </summary>
    private void outputTree_AfterSelect(object sender, TreeViewEventArgs e)
    {
      this.addTargetButton.Enabled = e.Node is OptimiserBaseTreeNode;
    }

    private void optimiseButton_Click(object sender, EventArgs e)
    {
      DoOptimise();
    }

    /// <summary>
    /// Goal callback for the Targetter. It applies the current trial values to the bias variables,
    /// solves each temporary key, and records every output's value in Achieved.
    /// </summary>
    private bool CalculateOutputs(Targetter optimiser)
    {
      ErrorCollection errors = new ErrorCollection();
      for (int v = 0; v < optimiser.VariableCount; v++)
        optimiser.Variable[v].SetValue(optimiser.Final[v]);

      // g runs over keys and then outputs, in the same order DoOptimise adds goals. For example,
      // with 2 keys and 3 outputs, the second key fills Achieved[3] to Achieved[5].
      int g = 0;
      for (int index = 0; index < _myKeys.Count; index++)
      {
        errors.Clear();
        // Switching the current key triggers a solve. When the first key is already current it is
        // still solved, so its outputs reflect the values just set.
        if (_model.CurrentKey != _myKeys[index])
        {
          _model.CurrentKey = _myKeys[index];
          CloseRecycleDlg.CloseRecycles(_model, errors.EquipmentNodeErrorDelegate);
        }
        else if (index == 0)
        {
           CloseRecycleDlg.CloseRecycles(_model, errors.EquipmentNodeErrorDelegate);
        }
        for (int i= 0; i < this.outputListBox.Items.Count; i++)
        {
          optimiser.Achieved[g] = optimiser.Goal[g].GetValue();
          g++;
        }
      }

      return true;
    }

    /// <summary>
    /// Builds one Targetter variable per checked bias, or per shared group, and one goal per key
    /// and output row from the grid. It runs the optimiser in a progress dialog and, on OK, stores
    /// the results as new cell values. The original bias values are always restored afterwards.
    /// </summary>
    private void DoOptimise()
    {
      Dictionary<BiasEditor.BiasParam, double> biasValues = new Dictionary<BiasEditor.BiasParam, double>();
      Targetter targetter = new Targetter();

      using (ProgressForm dlg = new ProgressForm())
      {
        for (int i= 0; i < biasCheckedListBox.CheckedIndices.Count; i++)
        {
          // CheckedIndices index into _editor.Biases, whose order matches the checked list filled
          // in SetInfo.
          BiasEditor.BiasParam bias= (BiasEditor.BiasParam)_editor.Biases[biasCheckedListBox.CheckedIndices[i]];
          biasValues[bias] = bias.GetValue();

          // Determine if this bias is shared with other furnaces in one way or another.
          string sharedBiasKey = null;
          MultiBiasParam multiBias = null;
          // Sharing across all furnaces takes precedence. It groups by function name alone, while
          // sharing by furnace type groups by type name, a space and function name.
          if (furnacesShareCheckBox.Checked)
            sharedBiasKey= bias.Function.Function;
          else if (furnaceTypesShareCheckBox.Checked)
            sharedBiasKey = ((FurnaceNode)bias.Bias.Node).UnderlyingFurnace.TypeName + @" " + bias.Function.Function;

          if (sharedBiasKey == null)
          {
            // All changes independent so add new individual variable.
            targetter.AddVariable(bias, bias.Function.Minimum * (double)this.rangeNumericUpDown.Value * .01, bias.Function.Maximum * (double)this.rangeNumericUpDown.Value * .01);
          }
          else
          {
            // There are a number of changes that are to occur at the same time as a single variable, so create/add to a special variable object.
            for (int j= 0; j < targetter.VariableCount; j++)
            {
              // Linear search for an existing group with the same code. The loop resets multiBias
              // on each miss, so it stays null when there is no match.
              multiBias = targetter.Variable[j] as MultiBiasParam;
              if (multiBias != null && multiBias.Code == sharedBiasKey)
              {
                multiBias.Add(bias);
                break;
              }
              multiBias = null;
            }
            if (multiBias == null)
            {
              multiBias = new MultiBiasParam(sharedBiasKey);
              multiBias.Add(bias);
              // Bounds are the function's limits scaled by the range percentage. For example, with
              // Minimum -10, Maximum 10 and range 20, the bounds are -2 to 2. A group takes its
              // bounds from its first bias.
              targetter.AddVariable(multiBias, bias.Function.Minimum * (double)this.rangeNumericUpDown.Value * .01, bias.Function.Maximum * (double)this.rangeNumericUpDown.Value * .01);
            }
          }
        }

        // Set up optimiser goals.
        for (int index = 0; index < _myKeys.Count; index++)
        {
          OptimiserKey key = _myKeys[index];
          DataGridViewRowCollection rows = targetGridView.Rows;
          for (int i= 0; i < rows.Count; i++)
          {
            DataGridViewRow row = rows[i];
            OptimiserBaseTreeNode node = (OptimiserBaseTreeNode)row.Tag;
            UnitSet units= node.GetUnits(key);
            // Target column for key index is index*3+4 and weight is index*3+5; parsing uses the
            // current culture, as the grid validation does.
            double internalValue = double.Parse(row.Cells[index*3+4].Value.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture);
            // Targets are entered in display units and converted to internal units; a node without
            // units is used as entered.
            if (units != null)
              internalValue = units.Display.Internal(internalValue);
            targetter.AddGoal(key, node, internalValue, double.Parse(row.Cells[index*3+5].Value.ToString(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture));
          }
        }
        targetter.CalculateGoals = new CalculateGoals(CalculateOutputs);

        dlg.SetOptimiser(targetter);
        try
        {
          if (dlg.ShowDialog(this) == DialogResult.OK)
          {
            for (int i = 0; i < targetter.VariableCount; i++)
            {
              double newValue = targetter.Variable[i].GetValue();
              // Every member of a shared group receives the same optimised value.
              MultiBiasParam multiBias = targetter.Variable[i] as MultiBiasParam;
              if (multiBias == null)
                ((BiasEditor.BiasParam)targetter.Variable[i]).SetNewCellValue(newValue);
              else
              {
                foreach (BiasEditor.BiasParam bias in multiBias)
                {
                  bias.SetNewCellValue(newValue);
                }
              }

            }
            // Selecting the completion page runs its Enter handler, which enables Finish.
            tabControl.SelectedTab = this.tpOptimisationComplete;
          }
        }
        finally
        {
          // The optimiser moves the live bias values while it evaluates goals, so they are put
          // back whether the dialog was accepted, cancelled or threw. Accepted results survive
          // only as new cell values.
          foreach (BiasEditor.BiasParam param in biasValues.Keys)
          {
            param.SetValue(biasValues[param]);
          }
        }
      }
    }

    private void tpCasesCheck(object sender, EventArgs e)
    {
      // sender is non-null only for the page's Enter event, so a lone case is ticked automatically
      // when the page opens, but not on other calls.
      if (sender != null && caseCheckedListBox.Items.Count == 1)
        caseCheckedListBox.SetItemChecked(0, true);

      OkToProceed = caseCheckedListBox.CheckedItems.Count > 0;
    }

    private void tpWelcomeCheck(object sender, EventArgs e)
    {
      OkToProceed = true;
    }

    private void tpOutputsCheck(object sender, EventArgs e)
    {
      OkToProceed = outputListBox.Items.Count > 0;
    }

    private void tpSelectBiasCheck(object sender, EventArgs e)
    {
      OkToProceed = this.biasCheckedListBox.CheckedItems.Count > 0;
    }

    private void tpTargetCheck(object sender, EventArgs e)
    {
      OkToProceed = true;
    }

    /// <summary>
    /// The actual, target and weight cells (from column 3 on) are read as numbers when optimising.
    /// </summary>
    private void targetGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
    {
      double value;
      // Columns 0 to 2 are read-only text and skip the check. Cancelling keeps the user in the
      // cell until it holds a number.
      if (e.ColumnIndex >= 3 && !double.TryParse(Convert.ToString(e.FormattedValue, CultureInfo.CurrentCulture), NumberStyles.Any, CultureInfo.CurrentCulture, out value))
      {
        targetGridView.Rows[e.RowIndex].ErrorText = "Enter a number.";
        e.Cancel = true;
      }
      else
      {
        targetGridView.Rows[e.RowIndex].ErrorText = string.Empty;
      }
    }

    /// <summary>
    /// Next stays off on the options page, so the completion page is reached only through a
    /// successful optimisation.
    /// </summary>
    private void tpOptions_Enter(object sender, EventArgs e)
    {
      OkToProceed = false;
    }

    private void biasCheckedListBox_KeyUp(object sender, KeyEventArgs e)
    {
      tpSelectBiasCheck(null, null);
    }

    private void biasCheckedListBox_MouseUp(object sender, MouseEventArgs e)
    {
      tpSelectBiasCheck(null, null);
    }

    /// <summary>
    /// Same pattern as the case list: this sees the old checked count, and MouseUp and KeyUp repeat
    /// the check after the change.
    /// </summary>
    private void biasCheckedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
    {
      _needToPrepare = true;
      tpSelectBiasCheck(null, null);
    }

    private void caseCheckedListBox_KeyUp(object sender, KeyEventArgs e)
    {
      tpCasesCheck(null, null);
    }

    private void caseCheckedListBox_MouseUp(object sender, MouseEventArgs e)
    {
      tpCasesCheck(null, null);
    }

    /// <summary>
    /// Writes the field directly, so the buttons are refreshed even when _okToProceed was already
    /// true.
    /// </summary>
    private void tpOptimisationComplete_Enter(object sender, EventArgs e)
    {
      _okToProceed = true;
      UpdateButtons();
    }


  }
}
