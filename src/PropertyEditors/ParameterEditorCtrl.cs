/*
 * Hosts a datum grid editor on the left and an optional plot or trend view on the right for one
 * flowsheet model, and drives solving, status reporting and key management from a toolbar. Setting
 * FlowsheetModel subscribes to the model's current-key changes, and SetParameterGrid creates the
 * DatumEditorCtrl and binds it to the current node's datums or to all datums. Edit mode and
 * display mode together pick the single key type that the grid, plots, sorting and change handling
 * work with. Datum changes feed back through a callback into CheckProblems, which may solve the
 * model and refills the status combo box. A nesting counter suppresses those rechecks while the
 * control itself is adding, removing or solving keys.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Furnace;
using BelneLia.Plotter;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Downstream.Bias;
using System.IO;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    /// <summary>
    /// ParameterEditorCtrl control - host control for datum grid and parameter plots etc.
    /// </summary>
    public class ParameterEditorCtrl : UserControl
    {
        /// <summary>
        /// Callback the right-hand plot and trend controls invoke when their close button is
        /// pressed; here it is always bound to OnRightHandControlCloseClick, which returns the view
        /// to Edit mode.
        /// </summary>
        internal delegate void RightHandControlCloseClick();


        /// <summary>
        /// Grid editor, created lazily by SetParameterGrid once a flowsheet model exists, and
        /// disposed and set back to null by Clear.
        /// </summary>
        DatumEditorCtrl _editor;
        private EditModes _currentEditMode = EditModes.Configuration;
        private bool _canCopySolvesToDesign;
        /// <summary>
        /// Key passed to the editor as its primary key; it is null in Analysis mode and otherwise
        /// the model's current key at the time the model was assigned. UpdatePlot puts it first in
        /// the plotted key list.
        /// </summary>
        object _primaryKey;
        /// <summary>
        /// The one key type the grid, plots, sorting and datum-change handling treat as relevant.
        /// SetValidKeyType derives it from the edit mode, or forces TrendKey in Trend display mode.
        /// </summary>
        Type _validKeyType = typeof(ConfigKey);
        FlowsheetModel _flowsheetModel;
        EquipmentNodeBase _currentNode;
        /// <summary>
        /// Datum collection currently bound to the editor, with _datumChangedHandler attached;
        /// EditDatumsClear detaches the handler before this reference is replaced.
        /// </summary>
        DatumCollection _editDatums;
        EquipmentNodeBase _editNode;
        /// <summary>
        /// Created once and reused, so the same delegate instance that was added with += can later
        /// be removed with -=.
        /// </summary>
        DatumChangedHandler _datumChangedHandler;
        /// <summary>
        /// The single control shown in the right-hand panel, either a ParamPlotsCtrl or a
        /// TrendCtrl; UpdatePlot disposes it when the other kind is needed.
        /// </summary>
        Control _rhControl;
        /// <summary>
        /// Nesting counter, not a flag: each guarded section increments it and decrements it in a
        /// finally block, and while it is above zero datum-change callbacks return without
        /// rechecking the flowsheet.
        /// </summary>
        int _inUpdate;
        DisplayMode _displayMode;
        /// <summary>
        /// Re-entry guard for UpdateFilter while it rewrites the check boxes.
        /// </summary>
        bool _inFilterChange;
        /// <summary>
        /// Lazily created constraints window; it is reset to null when that window closes so the
        /// next request builds a fresh one.
        /// </summary>
        FurnaceLimitReview _constraintsForm;
        /// <summary>
        /// Three images for the run button: off (manual check only), on (solving or last solve
        /// succeeded) and error (last solve returned something above Warning).
        /// </summary>
        Image _runOffImage = Downstream.Properties.Resources.RunOff;
        Image _runOnImage = Downstream.Properties.Resources.RunOn;
        Image _runErrorImage = Downstream.Properties.Resources.RunError;
        /// <summary>
        /// Errors collected by the most recent check or solve; it is cleared at the start of each
        /// DoCheckProblems and read by the status combo box and ShowStatus.
        /// </summary>
        ErrorCollection _errorList = new ErrorCollection();

        public ParameterEditorCtrl()
        {
            InitializeComponent();
            // Starts with the right-hand panel hidden, matching the Edit button that the designer
            // marks as checked.
            splitContainer1.Panel2Collapsed = true;
        }

        /// <summary>
        /// Initialise the dialog box
        /// </summary>
        public void Initialize()
        {
            // SetSolverMenuItems runs first so the solver menu and run button reflect the model.
            // Ticking the first filter item and applying EditorFilter.All then sets the grid
            // filter and the filter label text.
            SetSolverMenuItems();
            clbFilterItems.SetItemChecked(0, true);
            UpdateFilter(EditorFilter.All);
        }

        /// <summary>
        /// Determines whether "Copy solve to design" option is visible
        /// </summary>
        public bool CanCopySolvesToDesign
        {
            get
            {
                return _canCopySolvesToDesign;
            }
            set
            {
                // The setter refreshes the buttons at once because SetButtons enables the
                // copy-to-design menu item from this flag.
                _canCopySolvesToDesign = value;
                SetButtons();
            }
        }

        public EditModes CurrentEditMode
        {
            get
            {
                return _currentEditMode;
            }
            set
            {
                // Cleanup is chosen from the old mode before _currentEditMode is overwritten;
                // reversing that order would run the cleanup for the mode being entered instead of
                // the one being left.
                if (value != _currentEditMode)
                {
                    // get rid of the old editor (and its content)
                    if (_editor != null)
                        _editor.ClearGrid(false);

                    switch (_currentEditMode)
                    {
                        // delete scenarios if leaving scenario mode
                        case EditModes.Scenario:
                            // Walks the key list from the end so that deleting entry i does not
                            // shift the indices still to be visited; a forward loop would skip the
                            // key that follows each deleted one.
                            if (_flowsheetModel != null)
                                for (int i = _flowsheetModel.Keys.Count - 1; i >= 0; i--)
                                    if (_flowsheetModel.Keys[i] is ScenarioKey)
                                        _flowsheetModel.DeleteKey(_flowsheetModel.Keys[i]);
                            break;
                        // reset primary key if leaving analysis mode
                        case EditModes.Analysis:
                            _primaryKey = null;
                            break;
                        // Leaving EquationSolve mode deletes every EquationKey in the same
                        // backward walk used for scenarios.
                        case EditModes.EquationSolve:
                            if (_flowsheetModel != null)
                                for (int i = _flowsheetModel.Keys.Count - 1; i >= 0; i--)
                                    if (_flowsheetModel.Keys[i] is EquationKey)
                                        _flowsheetModel.DeleteKey(_flowsheetModel.Keys[i]);
                            break;
                    }

                    // Everything after this line depends on the new mode: the valid key type, the
                    // toolbar label, the button states, a rebuilt grid, and a plot refresh that
                    // also reinitialises the component list.
                    _currentEditMode = value;
                    SetValidKeyType();
                    tslCurrentKey.Text = string.Format(CultureInfo.CurrentCulture, "Current {0}", _currentEditMode.ToString().ToLower(CultureInfo.CurrentCulture));
                    SetButtons();
                    SetParameterGrid();
                    UpdatePlot(true);
                }
            }
        }

        private void SetValidKeyType()
        {
            // Trend display overrides the edit mode, so while trends are shown only TrendKey
            // entries are plotted, sorted or allowed to trigger rechecks.
            if (_displayMode == DisplayMode.Trend)
                _validKeyType = typeof(TrendKey);
            else
            {
                switch (_currentEditMode)
                {
                    case EditModes.Configuration:
                        _validKeyType = typeof(ConfigKey);
                        break;
                    case EditModes.Scenario:
                        _validKeyType = typeof(ScenarioKey);
                        break;
                    case EditModes.Analysis:
                        _validKeyType = typeof(SolveKey);
                        break;
                    case EditModes.EquationSolve:
                        _validKeyType = typeof(EquationKey);
                        break;
                    // Any edit mode other than the four listed falls back to DesignKey.
                    default:
                        _validKeyType = typeof(DesignKey);
                        break;
                }
            }
        }

        public FlowsheetModel FlowsheetModel
        {
            get { return _flowsheetModel; }
            set
            {
                if (_flowsheetModel != value)
                {
                    // The handler is removed from the outgoing model before the swap so that model
                    // can no longer drive this control.
                    if (_flowsheetModel != null)
                        _flowsheetModel.CurrentKeyChanged -= _flowsheetModel_CurrentKeyChanged;

                    _flowsheetModel = value;
                    nscCurrentNode.FlowsheetModel = _flowsheetModel;

                    if (_flowsheetModel != null)
                    {
                        _flowsheetModel.CurrentKeyChanged += _flowsheetModel_CurrentKeyChanged;

                        // Analysis mode deliberately keeps no primary key; every other mode takes
                        // the new model's current key.
                        if (_currentEditMode == EditModes.Analysis)
                            _primaryKey = null;
                        else
                            _primaryKey = _flowsheetModel.CurrentKey;
                    }
                    else
                        _primaryKey = null;

                    // SetSolverMenuItems already ends with CheckProblems, so assigning a model
                    // runs the check twice before the grid is rebuilt. When the value is null only
                    // the grid step does real work, and with no editor it binds nothing.
                    SetSolverMenuItems();
                    SetButtons();
                    CheckProblems();                // status line and run button
                    SetParameterGrid();
                }
            }
        }

        private void _flowsheetModel_CurrentKeyChanged(object sender, EventArgs e)
        {
            // When the model's current key changes, the grid follows it and the solver menu is
            // refreshed, which also reruns the problem check for the new key; the buttons are
            // refreshed even before any editor exists.
            if (_editor != null)
            {
                _editor.SelectedKey = _flowsheetModel.CurrentKey;
                SetSolverMenuItems();
            }
            SetButtons();
        }

        /// <summary>
        /// Null whenever no model is assigned; DoCheckProblems relies on this to skip all checking.
        /// </summary>
        public EquipmentNodeBase RootNode { get { return (_flowsheetModel == null) ? null : _flowsheetModel.Root; } }

        public EquipmentNodeBase CurrentNode
        {
            get { return _currentNode; }
            set
            {
                // Only a real change of node rebuilds the grid and refreshes the plot, so
                // reselecting the same node does nothing.
                if (_currentNode != value)
                {
                    _currentNode = value;
                    SetParameterGrid();

                    // Update the plot to show current node data
                    UpdatePlot(false);
                    SetButtons();
                }
            }
        }

        private void nscCurrentNode_EquipmentChanged(object sender, EventArgs e)
        {
            // Relays the node picker's selection into CurrentNode, which rebuilds the grid for
            // that node.
            CurrentNode = (nscCurrentNode.Equipment);
        }

        // Check the plant flowsheet for completeness ready for manual or automatic run. If automatic, draws errors from other modules
        // into the status line
        private void CheckProblems()
        {
            // Convenience overload that never forces a solve; automatic solver settings still
            // solve.
            CheckProblems(false);
        }

        private void CheckProblems(bool forceSolve)
        {
            // Raising the counter around the whole check stops the datum changes that a solve
            // produces from calling back into CheckProblems recursively.
            _inUpdate++;
            try
            {
                DoCheckProblems(forceSolve);
            }
            finally
            {
                _inUpdate--;
            }
        }
        private void DoCheckProblems(bool forceSolve)
        {
            // With no model or root there is nothing to check, and because this return comes
            // before the try block the status text and buttons are left unchanged.
            if (RootNode == null)
                return;

            try
            {
                _errorList.Clear();

                // Solve keys, and keys that are not of the type currently being edited, are only
                // validated and never solved.
                if (FlowsheetModel.CurrentKey is SolveKey || FlowsheetModel.CurrentKey.GetType() != _validKeyType)
                {
                    // Perform the pre-check only
                    this.FlowsheetModel.PreCheck(_errorList.EquipmentNodeErrorDelegate);
                    this.FlowsheetModel.PostCheck(_errorList.EquipmentNodeErrorDelegate);
                }
                else
                {
                    // Perform a run - show run off until done
                    if (!forceSolve && (this.FlowsheetModel.SolverSetting == SolverSetting.Manual || this.FlowsheetModel.SolverSetting == SolverSetting.LPOptimiser))
                    {
                        SetRunButtonImage(_runOffImage);
                        this.FlowsheetModel.PreCheck(_errorList.EquipmentNodeErrorDelegate);
                        this.FlowsheetModel.PostCheck(_errorList.EquipmentNodeErrorDelegate);
                    }
                    else
                    {
                        // The status is cleared and set to the solving message, and the tool strip
                        // is repainted immediately so that text appears before the solve blocks
                        // the UI thread.
                        tscbStatus.Items.Clear();
                        tscbStatus.Text = Properties.Resources.Solving;
                        toolStrip1.Refresh();
                        using (new WaitCursor(ParentForm))
                        {
                            // Show editing as in progress
                            if (_editDatums != null)
                                _editDatums.BeginUpdate(FlowsheetModel.CurrentKey);

                            try
                            {
                                // Any result up to and including Warning counts as success; any
                                // higher value shows the error image.
                                if (this.FlowsheetModel.SimulateOrSolve(_errorList) <= MessageType.Warning)
                                    SetRunButtonImage(_runOnImage);
                                else
                                    SetRunButtonImage(_runErrorImage);
                            }
                            finally
                            {
                                // Clear in progress
                                if (_editDatums != null)
                                    _editDatums.EndUpdate(FlowsheetModel.CurrentKey, null);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Update status window
                tscbStatus.BeginUpdate();
                try
                {
                    // ProblemMessage refills the combo box's drop-down items and returns the
                    // summary line shown as its text; the Begin/EndUpdate pair limits repainting
                    // while the items change.
                    tscbStatus.Text = _errorList.ProblemMessage(tscbStatus.Items);
                }
                finally
                {
                    tscbStatus.EndUpdate();
                }
                // Buttons are refreshed last, after every branch, because the checks above may
                // change which key is current.
                SetButtons();
            }
        }

        private void ShowStatus()
        {
            // Opens a status window listing every collected error; with no errors nothing is
            // shown.
            if (_errorList.Count > 0)
            {
                PlantStatusForm f = new PlantStatusForm();
                foreach (ErrorItem item in _errorList)
                    f.Add(item);
                f.Show(this);
            }
        }

        private void SetParameterGrid()
        {
            EquipmentNodeBase newNode = _currentNode;

            // An existing editor is reused and only the remembered node is dropped; a new editor
            // is created only when none exists and a model is present, so with neither, only the
            // old datums are released.
            if (_editor != null)
            {
                if (_editNode != null)
                    _editNode = null;
            }
            else if (_flowsheetModel != null)
            {
                _editor = new DatumEditorCtrl();
                pEditor.Controls.Add(_editor);
                _editor.Dock = DockStyle.Fill;
                // The new editor takes the current display mode, multi-key display, the model and
                // its current key before any datums are bound.
                _editor.CurrentDisplayMode = _displayMode;
                _editor.MultiKey = true;
                _editor.FlowsheetModel = _flowsheetModel;
                _editor.SelectedKey = _flowsheetModel.CurrentKey;
                _editor.SelectedDatumChanged += new SelectedDatumChanged(_editor_SelectedDatumChanged);
            }

            // The previous collection must be detached before a new one is bound, otherwise its
            // callback would keep firing into this control.
            EditDatumsClear();
            if (_editor != null)
            {
                _editor.PrimaryKey = _primaryKey;
                _editor.CurrentEditMode = CurrentEditMode;

                // A selected node edits only its own datums; with no node the grid shows the
                // model's whole AllDatums collection.
                if (newNode != null)
                    _editDatums = newNode.Datums;
                else
                    _editDatums = _flowsheetModel == null ? null : _flowsheetModel.AllDatums;

                if (_editDatums != null)
                {
                    if (_datumChangedHandler == null)
                        _datumChangedHandler = new DatumChangedHandler(_editDatums_ValueChangedCallback);
                    // Hooks datum changes so edits in the grid can trigger CheckProblems through
                    // _editDatums_ValueChangedCallback.
                    _editDatums.DatumChangedCallback += _datumChangedHandler;
                }
                _editor.RootCollection = _editDatums;
                _editNode = newNode;
            }
        }

        private void _editor_SelectedDatumChanged(object sender, EventArgs e)
        {
            // Changing the selected rows only matters while plots are shown; trend and edit views
            // ignore it.
            if (_displayMode == DisplayMode.Plot)
                UpdatePlot(false);
        }

        private void UpdatePlot(bool initComponentList)
        {
            switch (_displayMode)
            {
                case DisplayMode.Plot:
                    ParamPlotsCtrl plots = null;
                    // An existing ParamPlotsCtrl is kept; any other right-hand control is removed
                    // from the panel, reported to it as removed, disposed, and replaced.
                    if (_rhControl is ParamPlotsCtrl)
                        plots = _rhControl as ParamPlotsCtrl;
                    else if(_rhControl != null)
                    {
                        rightHandEditorPanel.Controls.Remove(_rhControl);
                        rightHandEditorPanel.DoOnControlRemoved(new ControlEventArgs(_rhControl));
                        _rhControl.Dispose();
                        _rhControl = null;
                    }

                    if (_rhControl == null)
                    {
                        _rhControl = new ParamPlotsCtrl();
                        rightHandEditorPanel.Controls.Add(_rhControl);
                        _rhControl.Dock = DockStyle.Fill;
                        plots = _rhControl as ParamPlotsCtrl;
                        plots.OnCloseClick = new RightHandControlCloseClick(OnRightHandControlCloseClick);
                        // A freshly created plot control always gets its component list
                        // initialised, whatever the caller passed.
                        initComponentList = true;
                    }

                    List<object> filtered = new List<object>();
                    if (_flowsheetModel != null)
                    {
                        // The primary key goes first, followed by every model key whose exact type
                        // matches _validKeyType; subclasses do not match.
                        if (_primaryKey != null)
                            filtered.Add(_primaryKey);
                        foreach (object key in _flowsheetModel.Keys)
                            if (key.GetType() == _validKeyType)
                                filtered.Add(key);
                    }
                    // Plots the datums currently selected in the grid, or none if there is no
                    // editor yet.
                    plots.SetPlotData(new KeyCollection(filtered), _editor == null ? null : _editor.SelectedDatums, _flowsheetModel);

                    if (initComponentList && FlowsheetModel != null)
                    {
                        // Lumped composition mode initialises the component list from the lumping
                        // list; every other mode uses the default list.
                        switch (FlowsheetModel.CompositionMode)
                        {
                            case CompositionMode.Lumped:
                                plots.ComponentPlot.ComponentList.InitialiseList(ComponentList.LumpingList);
                                break;
                            default:
                                plots.ComponentPlot.ComponentList.InitialiseList();
                                break;
                        }
                    }
                    break;
                case DisplayMode.Trend:
                    TrendCtrl trend = null;
                    if (_rhControl is TrendCtrl)
                        trend = _rhControl as TrendCtrl;
                    else if (_rhControl != null)
                    {
                        rightHandEditorPanel.Controls.Remove(_rhControl);
                        rightHandEditorPanel.DoOnControlRemoved(new ControlEventArgs(_rhControl));
                        _rhControl.Dispose();
                        _rhControl = null;
                    }

                    if (_rhControl == null)
                    {
                        _rhControl = new TrendCtrl();
                        rightHandEditorPanel.Controls.Add(_rhControl);
                        _rhControl.Dock = DockStyle.Fill;
                        trend = _rhControl as TrendCtrl;
                        trend.OnCloseClick = new RightHandControlCloseClick(OnRightHandControlCloseClick);
                    }

                    // The trend control is reinitialised on every call with the model, the bound
                    // datums and the edit mode.
                    trend.InitialiseControl(FlowsheetModel, _editDatums, CurrentEditMode);
                    break;
                default:
                    // Edit mode and any other display mode simply hide the right-hand panel
                    // without disposing the control in it.
                    splitContainer1.Panel2Collapsed = true;
                    break;
            }
        }

        private void OnRightHandControlCloseClick()
        {
            // Closing the right-hand view is the same as pressing the Edit button.
            SetDisplayMode(DisplayMode.Edit);
        }

        private void EditDatumsClear()
        {
            if (_editDatums != null)
            {
                if (_datumChangedHandler != null)
                    _editDatums.DatumChangedCallback -= _datumChangedHandler;
                // A collection with no owning Node is emptied before being dropped; collections
                // that belong to a node are left as they are.
                if (_editDatums.Node == null)
                    _editDatums.ClearAllDatums();
                _editDatums = null;
            }
        }

        private void _editDatums_ValueChangedCallback(Datum datum, DatumChangedEventArgs e)
        {
            // Ignores changes to keys of another type, any change made while _inUpdate is above
            // zero, and any event carrying the BeginUpdate flag.
            if (e.ChangedKey.GetType() != _validKeyType ||
                _inUpdate > 0 ||                // don't recheck between datum changes
                (e.EventType & DatumEventType.BeginUpdate) == DatumEventType.BeginUpdate)
                    return;

            // The end of an update that added a key, and any key removal, do not trigger a recheck
            // here; tsbAdd_Click and tsbRemove_Click run CheckProblems themselves.
            if ((((e.EventType & DatumEventType.EndUpdate) == DatumEventType.EndUpdate) && ((e.EventType & DatumEventType.KeyAdded) == DatumEventType.KeyAdded))
                || (((e.EventType & DatumEventType.KeyRemoved) == DatumEventType.KeyRemoved)))
                    return;

            // Only an event that is exactly EndUpdate is skipped; EndUpdate combined with another
            // flag other than KeyAdded still reaches the check below.
            if (e.EventType == DatumEventType.EndUpdate)
                return;

            // A datum change made while trends are shown forces a solve even under the Manual or
            // LPOptimiser settings.
            CheckProblems(_displayMode == DisplayMode.Trend);
        }

        private void SetButtons()
        {
            if (_flowsheetModel == null)
                return;

            // Adding keys, sorting and renaming the current key are all unavailable in Analysis
            // mode.
            tsbAdd.Enabled = tsmiSort.Enabled = tstbCurrentKey.Enabled = !(CurrentEditMode == EditModes.Analysis);
            // Remove also needs more than one key, an existing editor, and a current key that is
            // not the editor's primary key. For example, with two keys where the current one is
            // the primary key, Remove stays disabled.
            tsbRemove.Enabled = tsbAdd.Enabled && _flowsheetModel.Keys.Count > 1 && _editor != null && _flowsheetModel.CurrentKey != _editor.PrimaryKey;

            tstbCurrentKey.Text = _flowsheetModel.CurrentKey.ToString();
            // Design keys can be viewed but not renamed.
            tstbCurrentKey.ReadOnly = _flowsheetModel.CurrentKey is DesignKey;
            tsbScenarioMode.Visible = !(_currentEditMode == EditModes.Scenario);
            tsmiCopyToConfiguration.Enabled = (_currentEditMode == EditModes.Scenario && _flowsheetModel.CurrentKey is ScenarioKey);
            // Copy to design appears only in Analysis mode, on a solve key, when the host has set
            // CanCopySolvesToDesign.
            copyToDesignKeyToolStripMenuItem.Enabled = CanCopySolvesToDesign && _currentEditMode == EditModes.Analysis && _flowsheetModel.CurrentKey is SolveKey;
            toolStrip1.Refresh();
        }

        void SetSolverButton()
        {
            if (FlowsheetModel != null)
            {
                // With a manual or LP setting the run button is usable except on solve keys.
                // Automatic settings solve on every change, so the button only shows the on image
                // and stays disabled.
                switch (FlowsheetModel.SolverSetting)
                {
                    case SolverSetting.Manual:
                    case SolverSetting.LPOptimiser:
                        SetRunButtonImage(_runOffImage);
                        tsbSolver.Enabled = !(_flowsheetModel.CurrentKey is SolveKey);
                        break;
                    default:
                        SetRunButtonImage(_runOnImage);
                        tsbSolver.Enabled = false;
                        break;
                }
            }
        }

        private void tsbAdd_Click(object sender, EventArgs e)
        {
            using (new WaitCursor(ParentForm))
            {
                string baseName;
                KeyBase newKey;

                // Create a key of the appropriate type
                switch (CurrentEditMode)
                {
                    case EditModes.Configuration:
                        newKey = new ConfigKey();
                        break;
                    case EditModes.Scenario:
                        newKey = new ScenarioKey();
                        break;
                    case EditModes.EquationSolve:
                        newKey = new EquationKey();
                        break;
                    // Analysis and any other edit mode have no key type that can be added here;
                    // SetButtons disables the Add button in Analysis mode.
                    default:
                        throw new InvalidOperationException(Properties.Resources.InvalidEditModeToAddKey);
                }

                baseName = CurrentEditMode.ToString();

                // Guarantee a unique name
                int ix = 1;
                bool isUnique = false;
                do
                {
                    isUnique = false;
                    // The name is the edit mode text followed by a counter. For example, with keys
                    // named Scenario 1 and Scenario 2 already present, the loop tries 1, then 2,
                    // and settles on Scenario 3.
                    newKey.Name = baseName + " " + ix.ToString(CultureInfo.InvariantCulture);
                    ix++;

                    foreach (object o in _flowsheetModel.Keys)
                        if (o is KeyBase && newKey != o && newKey.Name == ((KeyBase)o).Name)
                        {
                            // Despite its name, isUnique is set true when a clash is found, and
                            // that keeps the loop going for the next number.
                            isUnique = true;
                            break;
                        }
                } while (isUnique);

                try
                {
                    _inUpdate++;
                    // The new key is filled from the current key. The third argument is false only
                    // when the source is a design or configuration key and the new key is a
                    // configuration key; for example Design to Config passes false and Design to
                    // Scenario passes true.
                    _flowsheetModel.CopyKey(_flowsheetModel.CurrentKey, newKey, !(_flowsheetModel.CurrentKey is DesignKey || _flowsheetModel.CurrentKey is ConfigKey) || !(newKey is ConfigKey));
                    CheckProblems();
                }
                finally
                {
                    _inUpdate--;
                }
                // The grid is rebuilt after _inUpdate drops back, so the new key becomes visible
                // once the copy and the check are complete.
                SetParameterGrid();
                SetButtons();
            }
        }

        private void tsbRemove_Click(object sender, EventArgs e)
        {
            using (new WaitCursor(ParentForm))
            {
                object keyToRemove = _flowsheetModel.CurrentKey;

                // The design key can never be removed; attempting it throws.
                if (keyToRemove is DesignKey)
                    throw new InvalidOperationException(Properties.Resources.CannotDeleteDesignKey);

                // If this is the design editor, switch current key so editor gets cleared
                if (_editor == null)
                    foreach (object o in _flowsheetModel.Keys)
                        if (o is DesignKey)
                        {
                            _flowsheetModel.CurrentKey = o;
                            break;
                        }

                try
                {
                    // The counter stays raised across the delete, recheck and grid rebuild so the
                    // datum changes they cause do not start further checks.
                    _inUpdate++;
                    _flowsheetModel.DeleteKey(keyToRemove);
                    CheckProblems();
                    SetParameterGrid();
                    SetButtons();
                }
                finally
                {
                    _inUpdate--;
                }
            }
        }

        private void tstbCurrentKey_TextChanged(object sender, EventArgs e)
        {
            object currentKey = _flowsheetModel.CurrentKey;
            // Renames the key on every keystroke; the grid's column headings are refreshed only
            // once the box loses focus.
            if (currentKey != null && currentKey is KeyBase)
                ((KeyBase)currentKey).Name = tstbCurrentKey.Text;
        }

        private void tstbCurrentKey_Leave(object sender, EventArgs e)
        {
            if (_editor != null)
                _editor.RefreshColumnsHeadings();
        }

        private void ParameterEditorCtrl_Resize(object sender, EventArgs e)
        {
            // Resize the status combo drop width
            int width = this.toolStripContainer1.TopToolStripPanel.Width - this.tscbStatus.Bounds.Left - 5;
            // Sizes the status drop-down to reach from the combo's left edge to the panel edge,
            // less 5 pixels; for example an 800-pixel panel with the combo at 500 gives 295.
            // Nothing changes while the width would be zero or negative.
            if (width > 0)
            {
                tscbStatus.DropDownWidth = width;
                toolStrip1.Width = Width - 3;
            }
        }

        /// <summary>
        /// Remove all node-related references for garbage collection
        /// </summary>
        internal void Clear()
        {
            // Detaches the datum callback before disposing the editor. Setting FlowsheetModel to
            // null then unhooks the model's key-changed event through the property setter.
            EditDatumsClear();

            if (_editor != null)
            {
                _editor.Dispose();
                _editor = null;
            }

            FlowsheetModel = null;
        }

        private void SetDisplayMode(DisplayMode mode)
        {
            if (mode != _displayMode)
            {
                _displayMode = mode;
                // Edit mode collapses the right-hand panel and every other mode opens it; the Edit
                // and Trend buttons are checked to match.
                tsbEditMode.Checked = splitContainer1.Panel2Collapsed = (_displayMode == DisplayMode.Edit);
                tsbTrendMode.Checked = (_displayMode == DisplayMode.Trend);
                // Entering or leaving Trend changes which key type is valid, so it is recomputed
                // before the editor and plot are updated.
                SetValidKeyType();

                if (_editor != null)
                    _editor.CurrentDisplayMode = mode;

                UpdatePlot(false);
            }
        }

        private void tsbEditMode_Click(object sender, EventArgs e)
        {
            SetDisplayMode(DisplayMode.Edit);
        }

        private void tsbPlotMode_Click(object sender, EventArgs e)
        {
            SetDisplayMode(DisplayMode.Plot);
            UpdatePlot(false);
        }

        private void tsbTrendMode_Click(object sender, EventArgs e)
        {
            SetDisplayMode(DisplayMode.Trend);
        }

        private void FilterChanged(object sender, EventArgs e)
        {
            // Rereads the check boxes without adding any filter bits of its own.
            UpdateFilter(EditorFilter.None);
        }

        private void tsbScenarioMode_Click(object sender, EventArgs e)
        {
            // Get current key. If we're in solve mode, the call to grid will delete the
            // current key. We don't want that.
            object currentKey = _flowsheetModel.CurrentKey;
            try
            {
                _inUpdate++;
                // The modal scenario dialog works on the same model; the raised counter stops the
                // key and datum changes it makes from starting checks in this control.
                ParameterEditorDlg.DisplayModalDialog(ParentForm, _flowsheetModel, EditModes.Scenario);
            }
            finally
            {
                _inUpdate--;
                // Restored in the finally block so the current key comes back even if the dialog
                // throws.
                _flowsheetModel.CurrentKey = currentKey;
                SetParameterGrid();
                SetButtons();
            }
        }

        private void tsbSolver_MouseDown(object sender, MouseEventArgs e)
        {
            // show run on until solve completes
            SetRunButtonImage(_runOnImage);
        }

        private void tsbSolver_Click(object sender, EventArgs e)
        {
            // Forces a solve of the current key even under the Manual or LPOptimiser settings.
            CheckProblems(true);
        }

        private void SetRunButtonImage(Image image)
        {
            tsbSolver.Image = image;
        }

        private void SetSolverMenuItems()
        {
            if (FlowsheetModel == null)
                return;

            switch (FlowsheetModel.SolverSetting)
            {
                // Exactly one solver item is checked, and the run button's tooltip is set to match
                // the setting.
                case SolverSetting.Manual:
                    tsmiSolverOff.Checked = true;
                    tsmiSequential.Checked = tsmiSequentialRecycle.Checked = tsmiLPOptimiser.Checked = false;
                    tsbSolver.ToolTipText = Downstream.Properties.Resources.SolveTipManual;
                    break;
                case SolverSetting.Sequential:
                    tsmiSequential.Checked = true;
                    tsmiSolverOff.Checked = tsmiSequentialRecycle.Checked = tsmiLPOptimiser.Checked = false;
                    tsbSolver.ToolTipText = Downstream.Properties.Resources.SolverTipAuto;
                    break;
                case SolverSetting.SequentialRecycle:
                    tsmiSequentialRecycle.Checked = true;
                    tsmiSolverOff.Checked = tsmiSequential.Checked = tsmiLPOptimiser.Checked = false;
                    tsbSolver.ToolTipText = Downstream.Properties.Resources.SolverTipAutoClose;
                    break;
                case SolverSetting.LPOptimiser:
                    tsmiLPOptimiser.Checked = true;
                    tsmiSequential.Checked = tsmiSequentialRecycle.Checked = tsmiSolverOff.Checked = false;
                    tsbSolver.ToolTipText = Downstream.Properties.Resources.SolverTipOptimising;
                    break;
            }

            // The editor recomputes which cells are read-only whenever the solver menu is
            // refreshed.
            if (_editor != null)
                _editor.SetCellsReadOnly();

            // On solve keys the disabled tooltip replaces whichever one the setting chose.
            if (FlowsheetModel.CurrentKey is SolveKey)
                tsbSolver.ToolTipText = Downstream.Properties.Resources.SolverTipDisabled;

            SetSolverButton();
            // Ends with a recheck, so switching to an automatic setting solves the current key
            // straight away.
            CheckProblems();
        }

        private void tsmiSolverOff_Click(object sender, EventArgs e)
        {
            // Each solver item stores its setting in the model and then rebuilds the menu, button
            // and status from it.
            FlowsheetModel.SolverSetting = SolverSetting.Manual;
            SetSolverMenuItems();
        }

        private void tsmiSequential_Click(object sender, EventArgs e)
        {
            FlowsheetModel.SolverSetting = SolverSetting.Sequential;
            SetSolverMenuItems();
        }

        private void tsmiSequentialRecycle_Click(object sender, EventArgs e)
        {
            FlowsheetModel.SolverSetting = SolverSetting.SequentialRecycle;
            SetSolverMenuItems();
        }

        private void tsmiLPOptimiser_Click(object sender, EventArgs e)
        {
            FlowsheetModel.SolverSetting = SolverSetting.LPOptimiser;
            SetSolverMenuItems();
        }

        private void bSelectFilterItems_Click(object sender, EventArgs e)
        {
            // Shows the checked list as a floating drop-down just below the filter label, at least
            // 120 pixels wide, and captures the mouse so a click outside it can close it.
            clbFilterItems.Left = tbFilterItems.Left;
            clbFilterItems.Top = tbFilterItems.Bottom + 1;
            clbFilterItems.Width = Math.Max(120, tbFilterItems.Width);
            clbFilterItems.Visible = true;
            clbFilterItems.Focus();
            clbFilterItems.Capture = true;
        }

        private void clbFilterItems_Leave(object sender, EventArgs e)
        {
            clbFilterItems.Visible = false;
            // Hiding the list and applying the filter happen together whenever the list loses
            // focus, whether by key, outside click or any other focus change.
            UpdateFilter(EditorFilter.None);
        }

        private void UpdateFilter(EditorFilter filter)
        {
            // Nested calls return at once while the boxes are being rewritten below.
            if (_inFilterChange)
                return;
            try
            {
                _inFilterChange = true;
                // The filter passed in is combined with the ticked boxes, whose indices 0 to 5 map
                // to the flags in the order below. For example, with boxes 0 and 2 ticked the
                // filter gains DesignTime and Configurable.
                if (clbFilterItems.GetItemChecked(0))
                    filter |= EditorFilter.DesignTime;
                if (clbFilterItems.GetItemChecked(1))
                    filter |= EditorFilter.CalculatedInput;
                if (clbFilterItems.GetItemChecked(2))
                    filter |= EditorFilter.Configurable;
                if (clbFilterItems.GetItemChecked(3))
                    filter |= EditorFilter.Schedulable;
                if (clbFilterItems.GetItemChecked(4))
                    filter |= EditorFilter.Intermediate;
                if (clbFilterItems.GetItemChecked(5))
                    filter |= EditorFilter.Outputs;
                // If nothing is ticked and the argument added no bits, the filter falls back to
                // All instead of hiding everything.
                if (filter == 0)
                    filter = EditorFilter.All;
                // The boxes are rewritten from the combined filter before HideIdentical is added,
                // so that flag never affects the ticks.
                SetFilterCheckList(filter);
                // Identical rows are hidden only when the show-identical box is cleared; it starts
                // ticked.
                if (!cbShowIdentical.Checked)
                    filter |= EditorFilter.HideIdentical;
                if (_editor != null)
                    _editor.Filter = filter;
            }
            finally
            {
                _inFilterChange = false;
            }
        }

        private void SetFilterCheckList(EditorFilter filter)
        {
            StringBuilder sb = new StringBuilder();
            clbFilterItems.SetItemChecked(0, (filter & EditorFilter.DesignTime) == EditorFilter.DesignTime);
            clbFilterItems.SetItemChecked(1, (filter & EditorFilter.CalculatedInput) == EditorFilter.CalculatedInput);
            clbFilterItems.SetItemChecked(2, (filter & EditorFilter.Configurable) == EditorFilter.Configurable);
            clbFilterItems.SetItemChecked(3, (filter & EditorFilter.Schedulable) == EditorFilter.Schedulable);
            clbFilterItems.SetItemChecked(4, (filter & EditorFilter.Intermediate) == EditorFilter.Intermediate);
            clbFilterItems.SetItemChecked(5, (filter & EditorFilter.Outputs) == EditorFilter.Outputs);

            // Builds the label text from the ticked item captions joined by commas, for example
            // two ticked items give the first caption, a comma, then the second.
            foreach (object o in clbFilterItems.CheckedItems)
            {
                if (sb.Length > 0)
                    sb.Append(", " + o.ToString());
                else
                    sb.Append(o.ToString());
            }
            tbFilterItems.Text = sb.ToString();
        }

        private void clbFilterItems_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Escape:
                case Keys.Return:
                    // Escape and Return both move focus back to the label, which hides the list
                    // and applies its current ticks through the Leave handler.
                    e.Handled = true;
                    tbFilterItems.Focus();
                    break;
            }
        }

        private void clbFilterItems_MouseDown(object sender, MouseEventArgs e)
        {
            // See if user clicked outside - this should really be a custom control
            if (e.Location.X < 0 || e.Location.X > clbFilterItems.Width || e.Location.Y < 0 || e.Location.Y > clbFilterItems.Height)
            {
                tbFilterItems.Capture = false;
                tbFilterItems.Focus();
            }
        }

        private void bFilterAll_Click(object sender, EventArgs e)
        {
            // The All filter ticks every box whose flag it contains, and moving focus away hides
            // the list if it was open.
            UpdateFilter(EditorFilter.All);
            tbFilterItems.Focus();
        }

        private void clbFilterItems_MouseLeave(object sender, EventArgs e)
        {
            // Keeps the capture while the list is visible, so leaving with the mouse does not stop
            // outside clicks from reaching it.
            clbFilterItems.Capture = clbFilterItems.Visible;
        }

        private void ResetDropDownWidth()
        {
            // Skipped while the parent form is minimized; the drop-down is stretched to the
            // control's client width, less 2 pixels, from the combo's left edge.
            if (ParentForm != null && ParentForm.WindowState != FormWindowState.Minimized)
                tscbStatus.DropDownWidth = ClientSize.Width - tscbStatus.Bounds.Left - 2;      // -2 in case SelectedIndexChanged tries to update it - gets messy
        }

        private void tscbStatus_DropDown(object sender, EventArgs e)
        {
            ResetDropDownWidth();
        }

        private void toolStrip1_Click(object sender, EventArgs e)
        {
            // Make sure any parent container is refocused
            Support.Refocus(this);
        }

        // Show the constraints form
        FurnaceLimitReview ConstraintsForm
        {
            get
            {
                // Created on first use and hooked so that closing the form clears the field.
                if (_constraintsForm == null)
                {
                    _constraintsForm = new FurnaceLimitReview();
                    _constraintsForm.FormClosed += new System.Windows.Forms.FormClosedEventHandler(_constraintsForm_FormClosed);
                }
                return _constraintsForm;
            }
        }
        void _constraintsForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            _constraintsForm = null;
        }

        private void tsbConstraintReport_Click(object sender, EventArgs e)
        {
            FurnaceLimitReview form = ConstraintsForm;
            // Every click adds one more tab to the form, titled with the model name and the
            // current key.
            form.AddControlTab(new PlantLimitReviewControl(_flowsheetModel), _flowsheetModel.Name + ": " + _flowsheetModel.CurrentKey.ToString());
            if (!form.Visible)
                form.Show(this);
            else
            {
                if (form.WindowState == FormWindowState.Minimized)
                    form.WindowState = FormWindowState.Normal;
            }
        }

        private void tscbStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Choosing the More entry from the status drop-down opens the full error list.
            if (tscbStatus.SelectedItem != null && tscbStatus.SelectedItem == Properties.Resources.More)
                ShowStatus();
        }

        private void tscbStatus_DropDownClosed(object sender, EventArgs e)
        {
            // BeginInvoke defers the reset until the combo box has finished its own close
            // handling, so the summary line replaces whatever item was picked.
            BeginInvoke(new MethodInvoker(ResetStatusText));
        }

        private void tscbErrors_DropDownClosed(object sender, EventArgs e)
        {
            BeginInvoke(new MethodInvoker(ResetStatusText));
        }

        private void ResetStatusText()
        {
            // Passing null rebuilds only the summary text and leaves the drop-down items alone.
            tscbStatus.Text = _errorList.ProblemMessage(null);
        }

        private void furnaceSummaryPlotsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StarPlotForm form = new StarPlotForm();
            form.Text = furnaceSummaryPlotsToolStripMenuItem.Text;
            StarPlot plot = form.StarPlot;

            // Create each axis
            StarPlotAxis axis;
            // Each of the first three axes spans every furnace's net minimum and maximum for that
            // quantity.
            axis = plot.Axes.Add("Control");
            foreach (FurnaceNode node in _flowsheetModel.Root.FurnaceNodes)
                axis.RangeIncludes(new double[] { node.NettMinimumControl.CurrentValue, node.NettMaximumControl.CurrentValue });
            axis = plot.Axes.Add("SH ratio");
            foreach (FurnaceNode node in _flowsheetModel.Root.FurnaceNodes)
                axis.RangeIncludes(new double[] { node.NettMinimumSH.CurrentValue, node.NettMaximumSH.CurrentValue });
            axis = plot.Axes.Add("Flowrate");
            foreach (FurnaceNode node in _flowsheetModel.Root.FurnaceNodes)
                axis.RangeIncludes(new double[] { node.NettMinimumFlow.CurrentValue, node.NettMaximumFlow.CurrentValue });
            // Coke thickness and decoke time axes are stretched to include zero; Duty and Max TMT
            // get no explicit range here.
            axis = plot.Axes.Add("Coke thickness"); axis.RangeIncludes(new double[] { 0 });
            plot.Axes.Add("Duty");
            plot.Axes.Add("Max TMT");
            axis = plot.Axes.Add("Decoke time"); axis.RangeIncludes(new double[] { 0 });

            // Setup plots
            plot.Groups.Add("Furnace");
            // All plots share one group named Furnace.
            plot.GroupSpatial1 = plot.GroupSpatial2 = 0;
            plot.OverlayLegend = true;

            // Add each plot
            foreach (FurnaceNode node in _flowsheetModel.Root.FurnaceNodes)
            {
				// One entry per furnace: its name followed by seven values in the same order as
				// the axes added above.
				plot.PlotList.Add(new object[] 
                { 
                    node.Name,
                    node.ActualControl.CurrentValue,
                    node.ActualSH.CurrentValue,
                    node.CalculatedCurrentFeedFlowRate,
                    node.CokeThickness.CurrentValue,
                    node.Duty.CurrentValue,
                    node.ActualMaximumTMT.CurrentValue,
                    node.DecokeTime.CurrentValue                    
                }
				);
            }

            // Set scale
            plot.ScalePlots();
            form.Show(this);
        }

        private void exportDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Saves the whole model with all save options to the chosen file.
            if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
                _flowsheetModel.Save(saveFileDialog.FileName, FlowsheetModel.SaveOptions.All);
        }

        private void reportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_editor != null)
                _editor.Report(ParentForm.Text);
        }

        private void tsmiSortLtr_Click(object sender, EventArgs e)
        {
            // Only keys of the type currently being edited are sorted; the grid is then rebuilt to
            // show the new order.
            _flowsheetModel.SortKeys(ListSortDirection.Ascending, _validKeyType);
            SetParameterGrid();
            SetButtons();
        }

        private void tsmiSortRtl_Click(object sender, EventArgs e)
        {
            _flowsheetModel.SortKeys(ListSortDirection.Descending, _validKeyType);
            SetParameterGrid();
            SetButtons();
        }

        private void tssbPlots_DropDownOpening(object sender, EventArgs e)
        {
            // dynamically generate plots list
            tssbPlots.DropDownItems.Clear();
            tssbPlots.DropDownItems.Add(tsmiAddToPlotViews);
            ParamPlotsCtrl ppc = _rhControl as ParamPlotsCtrl;
            // Adding to plot views needs a plot control that already holds scalar datums.
            tsmiAddToPlotViews.Enabled = ppc != null && ppc.ScalarPlot.Datums != null;
            tssbPlots.DropDownItems.Add(new ToolStripSeparator());
            foreach (PathCollection plotCollection in _flowsheetModel.StandardPlots.Values)
            {
                ToolStripMenuItem menuItem = new ToolStripMenuItem(plotCollection.Name);
                menuItem.Tag = plotCollection;
                menuItem.Click += new EventHandler(standardPlotMenuItem_Click);
                tssbPlots.DropDownItems.Add(menuItem);
            }
            // Public and private sections each get a leading separator only when they contain
            // plots; standard plots always follow the first separator.
            if (_flowsheetModel.PublicPlots.Count > 0)
                tssbPlots.DropDownItems.Add(new ToolStripSeparator());
            foreach (PathCollection plotCollection in _flowsheetModel.PublicPlots.Values)
            {
                ToolStripMenuItem menuItem = new ToolStripMenuItem(plotCollection.Name);
                menuItem.Tag = plotCollection;
                menuItem.Click += new EventHandler(standardPlotMenuItem_Click);
                tssbPlots.DropDownItems.Add(menuItem);
            }
            if (_flowsheetModel.PrivatePlots.Count > 0)
                tssbPlots.DropDownItems.Add(new ToolStripSeparator());
            foreach (PathCollection plotCollection in _flowsheetModel.PrivatePlots.Values)
            {
                ToolStripMenuItem menuItem = new ToolStripMenuItem(plotCollection.Name);
                menuItem.Tag = plotCollection;
                menuItem.Click += new EventHandler(standardPlotMenuItem_Click);
                tssbPlots.DropDownItems.Add(menuItem);
            }
        }

        private void standardPlotMenuItem_Click(object sender, EventArgs e)
        {
            // Create a new plot and initialise with unique items, save plottable datums
            PathCollection plotCollection = (sender as ToolStripItem).Tag as PathCollection;
            List<object> filtered = new List<object>();
            if (_flowsheetModel != null)
            {
                foreach (object key in _flowsheetModel.Keys)
                    if (key.GetType() == _validKeyType || key == _primaryKey)
                        filtered.Add(key);
            }

            ParamPlotsCtrl.ShowDialog(ParentForm, new KeyCollection(filtered), plotCollection, _flowsheetModel);
        }

        private void tssbPlots_ButtonClick(object sender, EventArgs e)
        {
            // Clicking the button part of the split button switches to plot display.
            SetDisplayMode(DisplayMode.Plot);
            UpdatePlot(false);
        }

        private void tsmiAddToPlotViews_Click(object sender, EventArgs e)
        {
            ParamPlotsCtrl ppc = _rhControl as ParamPlotsCtrl;
            // Nothing happens unless a plot control is currently shown.
            if (ppc != null)
                AddPlotViewDlg.DisplayDialog(ParentForm, ppc.ScalarPlot.Datums, _flowsheetModel);
        }

        private void biasToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (BiasEditor editor = new BiasEditor())
            {
                editor.SetFlowsheetModel(_flowsheetModel);
                // Changed bias settings are applied by a forced solve once the dialog is
                // confirmed.
                if (editor.ShowDialog(this) == DialogResult.OK)
                    CheckProblems(true);
            }
        }

        private void tsmiClearLPEquations_Click(object sender, EventArgs e)
        {
            _flowsheetModel.ClearEquations();
        }

        private void tsdbSolver_DropDownOpening(object sender, EventArgs e)
        {
            // Clearing equations is offered only when the model holds equations and the solver
            // preferences reuse them.
            tsmiClearLPEquations.Enabled = (_flowsheetModel != null && _flowsheetModel.HasEquations && SolverPreferences.ReuseEquations);
        }

        private void tsmiCopyToConfiguration_Click(object sender, EventArgs e)
        {
            if (_flowsheetModel.CurrentKey is ScenarioKey)
            {
                // The new configuration key takes the scenario's name, is added to the model, and
                // is then filled with the scenario's data across the whole flowsheet.
                ConfigKey key = new ConfigKey();
                key.Name = (_flowsheetModel.CurrentKey as ScenarioKey).Name;
                _flowsheetModel.AddKey(key);
                ParameterDatumSupport.CopyKeyData(_flowsheetModel.CurrentKey, key, RootNode, true);
                MessageBox.Show(Properties.Resources.ConfigurationCreatedSuccessfully);
            }
        }

        private void exportEquationModelToolStripMenuItem_Click(object sender, EventArgs e)
        {
            saveModelDialog.FileName = _flowsheetModel.Name;
            if (saveModelDialog.ShowDialog(this) == DialogResult.OK)
            {
                try
                {
                    EquipmentNodeEquationSupport support = new EquipmentNodeEquationSupport(_flowsheetModel.Root);
                    // Equations are built in PIMS mode before either file format is written.
                    support.BuildMode = EquipmentNodeEquationSupport.EquationBuildMode.PIMS;
                    support.Build(null);
                    // The extension is compared in lowercase, so .MPS and .mps both write an MPS
                    // file.
                    switch (Path.GetExtension(saveModelDialog.FileName).ToLowerInvariant())
                    {
                        case ".mps":
                            using (new WaitCursor(this))
                                support.SaveMpsFile(saveModelDialog.FileName);
                            break;
                        case ".xlp":
                        case ".xslp":
                            using (new WaitCursor(this))
                                support.SaveXslpFile(saveModelDialog.FileName);
                            break;
                        case "":
                            // A name with no extension takes its format from the dialog filter:
                            // index 1 appends .xlp, and index 2 appends .mps; for example plant
                            // with filter 2 saves plant.mps.
                            if (saveModelDialog.FilterIndex == 1)
                                using (new WaitCursor(this))
                                    support.SaveXslpFile(saveModelDialog.FileName + ".xlp");
                            else if (saveModelDialog.FilterIndex == 2)
                                using (new WaitCursor(this))
                                    support.SaveMpsFile(saveModelDialog.FileName + ".mps");
                            else
                            {
                                Support.MessageBoxShow(this, Properties.Resources.UnknownFileType, Properties.Resources.ExportFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                // Returning here skips the export-complete message.
                                return;
                            }
                            break;
                        default:
                            Support.MessageBoxShow(this, Properties.Resources.UnknownFileType, Properties.Resources.ExportFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                    }
                    Support.MessageBoxShow(this, Properties.Resources.ExportComplete, Properties.Resources.ExportComplete, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception exception)
                {
                    // Any exception from building or saving is reported in a message box instead
                    // of propagating.
                    Support.MessageBoxShow(this, exception.Message, Properties.Resources.ExportFailed, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void tsbHelp_Click(object sender, EventArgs e)
        {
            ECHelpSupport.ShowSchedulerHelpTopic(this, "Plant_Parameters_Dialog_Box");
        }

        private void copyToDesignKeyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_flowsheetModel.CurrentKey is SolveKey && Support.MessageBoxShow(this, Properties.Resources.CopyToDesign, Properties.Resources.CopyToDesignCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                // After a Yes answer, the solve key's data overwrites the design key for the whole
                // flowsheet.
                ParameterDatumSupport.CopyKeyData(_flowsheetModel.CurrentKey, _flowsheetModel.DesignKey, RootNode, true);
                MessageBox.Show(Properties.Resources.CopiedToDesignSuccessfully);
            }
        }

        private void toolStripDropDownButton1_DropDownOpening(object sender, EventArgs e)
        {
            // Populate composition check menus
            furnaceCompositionCheckToolStripMenuItem.DropDownItems.Clear();
            foreach (FurnaceNode node in _flowsheetModel.Root.FurnaceNodes)
            {
                if (node.IsRunning)
                {
                    ToolStripMenuItem menuItem = new ToolStripMenuItem(node.Name);
                    menuItem.ToolTipText = node.Description;

                    ToolStripMenuItem child = new ToolStripMenuItem();
                    child.Tag = node;
                    child.Text = Properties.Resources.FeedAgainstFeedstocksAndBlends;
                    child.Click += new EventHandler(tsmiCheckFeedstockBlends_Click);
                    menuItem.DropDownItems.Add(child);

                    child = new ToolStripMenuItem();
                    child.Tag = node;
                    child.Text = Properties.Resources.FeedAgainstAllCorrelatedCompositions;
                    child.Click += new EventHandler(tsmiCheckFeedstockAll_Click);
                    menuItem.DropDownItems.Add(child);

                    child = new ToolStripMenuItem();
                    child.Tag = node;
                    child.Text = Properties.Resources.ProductAgainstSimulationOutputs;
                    child.Click += new EventHandler(tsmiCheckProduct_Click);
                    menuItem.DropDownItems.Add(child);
                    furnaceCompositionCheckToolStripMenuItem.DropDownItems.Add(menuItem);
                }
            }
            furnaceCompositionCheckToolStripMenuItem.Enabled = furnaceCompositionCheckToolStripMenuItem.DropDownItems.Count > 0;

            // The feed submenu is filled only while it is empty, so it is built on the first
            // opening and kept afterwards.
            if (feedCompositionCheckToolStripMenuItem.DropDownItems.Count == 0)
            {
                foreach (FeedNodeBase node in _flowsheetModel.Root.FeedNodes)
                {
                    ToolStripMenuItem menuItem = new ToolStripMenuItem(node.Name);
                    menuItem.ToolTipText = node.Description;
                    menuItem.Tag = node;
                    menuItem.Click += new EventHandler(checkFeedButton_Click);
                    feedCompositionCheckToolStripMenuItem.DropDownItems.Add(menuItem);
                }
            }
            feedCompositionCheckToolStripMenuItem.Enabled = feedCompositionCheckToolStripMenuItem.DropDownItems.Count > 0;
        }

        void tsmiCheckFeedstockBlends_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem != null)
            {
                FurnaceNode node = menuItem.Tag as FurnaceNode;
                if (node != null)
                {
                    // Copies the furnace's calculated full mass composition and compares it with
                    // the feedstock blends.
                    List<double> values = new List<double>(node.CalculatedCurrentFullMassComposition);
                    CompareCompositionForm.Display(this, node.Name + " " + node.CalculatedFullMassCompositionDatum.Name, values, CompareCompositionForm.CompareTo.Blends, node.Regression);
                }
            }
        }

        void tsmiCheckFeedstockAll_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem != null)
            {
                FurnaceNode node = menuItem.Tag as FurnaceNode;
                if (node != null)
                {
                    // Same copy as the blends check, compared this time with all actual simulation
                    // inputs.
                    List<double> values = new List<double>(node.CalculatedCurrentFullMassComposition);
                    CompareCompositionForm.Display(this, node.Name + " " + node.CalculatedFullMassCompositionDatum.Name, values, CompareCompositionForm.CompareTo.ActualSimulationInputs, node.Regression);
                }
            }
        }

        void tsmiCheckProduct_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem != null)
            {
                FurnaceNode node = menuItem.Tag as FurnaceNode;
                if (node != null)
                {
                    List<double> values = new List<double>(node.OutputMassFlow);
                    // Only the H2O component is adjusted by the product of ActualSH and the
                    // calculated feed flow rate; for example 0.5 and 100 reduce that entry by 50.
                    // Its index in values is taken to match its index in the component list.
                    for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                        if (CompositionDataCollection.Components[i].Component == "H2O")
                            values[i] -= node.ActualSH.CurrentValue * node.CalculatedFeedFlowRateDatum.CurrentValue;
                    CompareCompositionForm.Display(this, node.Name + " " + node.OutputMassComposition.Name, values, CompareCompositionForm.CompareTo.ActualSimulationOutputs, node.Regression);
                }
            }
        }

        void checkFeedButton_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem != null)
            {
                FeedNodeBase node = menuItem.Tag as FeedNodeBase;
                if (node != null)
                {
                    List<double> values = new List<double>(node.EstimatedFullCompositionFraction);
                    // Feed nodes are compared with feedstocks and pass no regression.
                    CompareCompositionForm.Display(this, node.Name, values, CompareCompositionForm.CompareTo.Feedstocks, null);
                }
            }
        }

        private void tsmiViewEquipmentEquations_Click(object sender, EventArgs e)
        {
            if (_editor != null)
            {
                // Multiple rows may select the same equipment - just report once
                List<EquipmentNodeBase> reported = new List<EquipmentNodeBase>();
                // Several selected rows can share one node, so each node's equations are reported
                // only once, in order of first appearance.
                foreach (Datum datum in _editor.SelectedDatums.DatumList)
                    if (datum.Node != null && !reported.Contains(datum.Node))
                        reported.Add(datum.Node);
                foreach (EquipmentNodeBase node in reported)
                    _flowsheetModel.ReportOnNodeEquations(node);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Clear runs first so the editor, datum callback and model subscription are released
            // on both the disposing and finalizer paths.
            Clear();

            if (disposing && (components != null))
                components.Dispose();
            if (toolTip1 != null)
            {
                // Removes every tooltip before the reference is dropped.
                toolTip1.RemoveAll();
                toolTip1 = null;
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer-built layout: the tool strip sits above a split container whose left panel
        /// holds the filter group, the editor panel and the floating filter list, and whose right
        /// panel holds rightHandEditorPanel. The show-identical box and the Sequential solver item
        /// start checked until Initialize and SetSolverMenuItems apply the real state.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParameterEditorCtrl));
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.clbFilterItems = new System.Windows.Forms.CheckedListBox();
            this.pEditor = new BelneLia.Ethylene.Downstream.PropertyEditors.EditorPanel();
            this.gbFilter = new System.Windows.Forms.GroupBox();
            this.tbFilterItems = new System.Windows.Forms.Label();
            this.bFilterAll = new System.Windows.Forms.Button();
            this.bSelectFilterItems = new System.Windows.Forms.Button();
            this.lData = new System.Windows.Forms.Label();
            this.cbShowIdentical = new System.Windows.Forms.CheckBox();
            this.lCurrentNode = new System.Windows.Forms.Label();
            this.nscCurrentNode = new NodeSelectCtrl();
            this.rightHandEditorPanel = new BelneLia.Ethylene.Downstream.PropertyEditors.EditorPanel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbEditMode = new System.Windows.Forms.ToolStripButton();
            this.tssbPlots = new System.Windows.Forms.ToolStripSplitButton();
            this.tsmiAddToPlotViews = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbTrendMode = new System.Windows.Forms.ToolStripButton();
            this.tsbScenarioMode = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.tslCurrentKey = new System.Windows.Forms.ToolStripLabel();
            this.tstbCurrentKey = new System.Windows.Forms.ToolStripTextBox();
            this.tsbAdd = new System.Windows.Forms.ToolStripButton();
            this.tsbRemove = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tsdbSolver = new System.Windows.Forms.ToolStripDropDownButton();
            this.tsmiSequential = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSequentialRecycle = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSolverOff = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiLPOptimiser = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiClearLPEquations = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbSolver = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tslErrors = new System.Windows.Forms.ToolStripLabel();
            this.tscbStatus = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
            this.tsbConstraintReport = new System.Windows.Forms.ToolStripMenuItem();
            this.furnaceSummaryPlotsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.furnaceCompositionCheckToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.feedCompositionCheckToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiViewEquipmentEquations = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.exportDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportEquationModelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.reportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiSort = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSortLtr = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSortRtl = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiCopyToConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToDesignKeyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.advancedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.biasToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.tsbHelp = new System.Windows.Forms.ToolStripButton();
            this.panel3 = new System.Windows.Forms.Panel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.saveModelDialog = new System.Windows.Forms.SaveFileDialog();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.gbFilter.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.splitContainer1);
            resources.ApplyResources(this.toolStripContainer1.ContentPanel, "toolStripContainer1.ContentPanel");
            resources.ApplyResources(this.toolStripContainer1, "toolStripContainer1");
            this.toolStripContainer1.Name = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.clbFilterItems);
            this.splitContainer1.Panel1.Controls.Add(this.pEditor);
            this.splitContainer1.Panel1.Controls.Add(this.gbFilter);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.rightHandEditorPanel);
            // 
            // clbFilterItems
            // 
            this.clbFilterItems.CheckOnClick = true;
            this.clbFilterItems.FormattingEnabled = true;
            this.clbFilterItems.Items.AddRange(new object[] {
            resources.GetString("clbFilterItems.Items"),
            resources.GetString("clbFilterItems.Items1"),
            resources.GetString("clbFilterItems.Items2"),
            resources.GetString("clbFilterItems.Items3"),
            resources.GetString("clbFilterItems.Items4"),
            resources.GetString("clbFilterItems.Items5")});
            resources.ApplyResources(this.clbFilterItems, "clbFilterItems");
            this.clbFilterItems.Name = "clbFilterItems";
            this.clbFilterItems.Leave += new System.EventHandler(this.clbFilterItems_Leave);
            this.clbFilterItems.MouseDown += new System.Windows.Forms.MouseEventHandler(this.clbFilterItems_MouseDown);
            this.clbFilterItems.MouseLeave += new System.EventHandler(this.clbFilterItems_MouseLeave);
            this.clbFilterItems.KeyDown += new System.Windows.Forms.KeyEventHandler(this.clbFilterItems_KeyDown);
            // 
            // pEditor
            // 
            this.pEditor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.pEditor, "pEditor");
            this.pEditor.Name = "pEditor";
            // 
            // gbFilter
            // 
            this.gbFilter.Controls.Add(this.tbFilterItems);
            this.gbFilter.Controls.Add(this.bFilterAll);
            this.gbFilter.Controls.Add(this.bSelectFilterItems);
            this.gbFilter.Controls.Add(this.lData);
            this.gbFilter.Controls.Add(this.cbShowIdentical);
            this.gbFilter.Controls.Add(this.lCurrentNode);
            this.gbFilter.Controls.Add(this.nscCurrentNode);
            resources.ApplyResources(this.gbFilter, "gbFilter");
            this.gbFilter.Name = "gbFilter";
            this.gbFilter.TabStop = false;
            // 
            // tbFilterItems
            // 
            this.tbFilterItems.AutoEllipsis = true;
            this.tbFilterItems.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.tbFilterItems, "tbFilterItems");
            this.tbFilterItems.Name = "tbFilterItems";
            // 
            // bFilterAll
            // 
            resources.ApplyResources(this.bFilterAll, "bFilterAll");
            this.bFilterAll.Name = "bFilterAll";
            this.toolTip1.SetToolTip(this.bFilterAll, resources.GetString("bFilterAll.ToolTip"));
            this.bFilterAll.UseVisualStyleBackColor = true;
            this.bFilterAll.Click += new System.EventHandler(this.bFilterAll_Click);
            // 
            // bSelectFilterItems
            // 
            this.bSelectFilterItems.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.DropDownArrow;
            resources.ApplyResources(this.bSelectFilterItems, "bSelectFilterItems");
            this.bSelectFilterItems.Name = "bSelectFilterItems";
            this.toolTip1.SetToolTip(this.bSelectFilterItems, resources.GetString("bSelectFilterItems.ToolTip"));
            this.bSelectFilterItems.UseVisualStyleBackColor = true;
            this.bSelectFilterItems.Click += new System.EventHandler(this.bSelectFilterItems_Click);
            // 
            // lData
            // 
            resources.ApplyResources(this.lData, "lData");
            this.lData.Name = "lData";
            // 
            // cbShowIdentical
            // 
            resources.ApplyResources(this.cbShowIdentical, "cbShowIdentical");
            this.cbShowIdentical.Checked = true;
            this.cbShowIdentical.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbShowIdentical.Name = "cbShowIdentical";
            this.toolTip1.SetToolTip(this.cbShowIdentical, resources.GetString("cbShowIdentical.ToolTip"));
            this.cbShowIdentical.UseVisualStyleBackColor = true;
            this.cbShowIdentical.CheckedChanged += new System.EventHandler(this.FilterChanged);
            // 
            // lCurrentNode
            // 
            resources.ApplyResources(this.lCurrentNode, "lCurrentNode");
            this.lCurrentNode.Name = "lCurrentNode";
            // 
            // nscCurrentNode
            // 
            this.nscCurrentNode.Equipment = null;
            this.nscCurrentNode.FlowsheetModel = null;
            resources.ApplyResources(this.nscCurrentNode, "nscCurrentNode");
            this.nscCurrentNode.Name = "nscCurrentNode";
            this.nscCurrentNode.EquipmentChanged += new System.EventHandler(this.nscCurrentNode_EquipmentChanged);
            // 
            // rightHandEditorPanel
            // 
            resources.ApplyResources(this.rightHandEditorPanel, "rightHandEditorPanel");
            this.rightHandEditorPanel.Name = "rightHandEditorPanel";
            // 
            // toolStrip1
            // 
            resources.ApplyResources(this.toolStrip1, "toolStrip1");
            this.toolStrip1.GripMargin = new System.Windows.Forms.Padding(0);
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbEditMode,
            this.tssbPlots,
            this.tsbTrendMode,
            this.tsbScenarioMode,
            this.toolStripSeparator2,
            this.tslCurrentKey,
            this.tstbCurrentKey,
            this.tsbAdd,
            this.tsbRemove,
            this.toolStripSeparator3,
            this.tsdbSolver,
            this.tsbSolver,
            this.toolStripSeparator1,
            this.tslErrors,
            this.tscbStatus,
            this.toolStripSeparator5,
            this.toolStripDropDownButton1,
            this.toolStripSeparator6,
            this.tsbHelp});
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Stretch = true;
            this.toolStrip1.Click += new System.EventHandler(this.toolStrip1_Click);
            // 
            // tsbEditMode
            // 
            this.tsbEditMode.Checked = true;
            this.tsbEditMode.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsbEditMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tsbEditMode, "tsbEditMode");
            this.tsbEditMode.Name = "tsbEditMode";
            this.tsbEditMode.Click += new System.EventHandler(this.tsbEditMode_Click);
            // 
            // tssbPlots
            // 
            this.tssbPlots.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tssbPlots.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiAddToPlotViews});
            resources.ApplyResources(this.tssbPlots, "tssbPlots");
            this.tssbPlots.Name = "tssbPlots";
            this.tssbPlots.ButtonClick += new System.EventHandler(this.tssbPlots_ButtonClick);
            this.tssbPlots.DropDownOpening += new System.EventHandler(this.tssbPlots_DropDownOpening);
            // 
            // tsmiAddToPlotViews
            // 
            resources.ApplyResources(this.tsmiAddToPlotViews, "tsmiAddToPlotViews");
            this.tsmiAddToPlotViews.Name = "tsmiAddToPlotViews";
            this.tsmiAddToPlotViews.Click += new System.EventHandler(this.tsmiAddToPlotViews_Click);
            // 
            // tsbTrendMode
            // 
            this.tsbTrendMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tsbTrendMode, "tsbTrendMode");
            this.tsbTrendMode.Name = "tsbTrendMode";
            this.tsbTrendMode.Click += new System.EventHandler(this.tsbTrendMode_Click);
            // 
            // tsbScenarioMode
            // 
            this.tsbScenarioMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tsbScenarioMode, "tsbScenarioMode");
            this.tsbScenarioMode.Name = "tsbScenarioMode";
            this.tsbScenarioMode.Click += new System.EventHandler(this.tsbScenarioMode_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // tslCurrentKey
            // 
            this.tslCurrentKey.Name = "tslCurrentKey";
            resources.ApplyResources(this.tslCurrentKey, "tslCurrentKey");
            // 
            // tstbCurrentKey
            // 
            this.tstbCurrentKey.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tstbCurrentKey.Name = "tstbCurrentKey";
            resources.ApplyResources(this.tstbCurrentKey, "tstbCurrentKey");
            // Mono lays a tool strip text box out at its text box's preferred width, which is 0.
            this.tstbCurrentKey.TextBox.MinimumSize = this.tstbCurrentKey.Size;
            this.tstbCurrentKey.Leave += new System.EventHandler(this.tstbCurrentKey_Leave);
            this.tstbCurrentKey.TextChanged += new System.EventHandler(this.tstbCurrentKey_TextChanged);
            // 
            // tsbAdd
            // 
            this.tsbAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tsbAdd, "tsbAdd");
            this.tsbAdd.Name = "tsbAdd";
            this.tsbAdd.Click += new System.EventHandler(this.tsbAdd_Click);
            // 
            // tsbRemove
            // 
            this.tsbRemove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tsbRemove, "tsbRemove");
            this.tsbRemove.Name = "tsbRemove";
            this.tsbRemove.Click += new System.EventHandler(this.tsbRemove_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // tsdbSolver
            // 
            this.tsdbSolver.AutoToolTip = false;
            this.tsdbSolver.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsdbSolver.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiSequential,
            this.tsmiSequentialRecycle,
            this.tsmiSolverOff,
            this.tsmiLPOptimiser,
            this.toolStripSeparator4,
            this.tsmiClearLPEquations});
            this.tsdbSolver.Name = "tsdbSolver";
            resources.ApplyResources(this.tsdbSolver, "tsdbSolver");
            this.tsdbSolver.DropDownOpening += new System.EventHandler(this.tsdbSolver_DropDownOpening);
            // 
            // tsmiSequential
            // 
            this.tsmiSequential.Checked = true;
            this.tsmiSequential.CheckState = System.Windows.Forms.CheckState.Checked;
            this.tsmiSequential.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiSequential.Name = "tsmiSequential";
            resources.ApplyResources(this.tsmiSequential, "tsmiSequential");
            this.tsmiSequential.Click += new System.EventHandler(this.tsmiSequential_Click);
            // 
            // tsmiSequentialRecycle
            // 
            this.tsmiSequentialRecycle.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiSequentialRecycle.Name = "tsmiSequentialRecycle";
            resources.ApplyResources(this.tsmiSequentialRecycle, "tsmiSequentialRecycle");
            this.tsmiSequentialRecycle.Click += new System.EventHandler(this.tsmiSequentialRecycle_Click);
            // 
            // tsmiSolverOff
            // 
            this.tsmiSolverOff.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiSolverOff.Name = "tsmiSolverOff";
            resources.ApplyResources(this.tsmiSolverOff, "tsmiSolverOff");
            this.tsmiSolverOff.Click += new System.EventHandler(this.tsmiSolverOff_Click);
            // 
            // tsmiLPOptimiser
            // 
            this.tsmiLPOptimiser.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsmiLPOptimiser.Name = "tsmiLPOptimiser";
            resources.ApplyResources(this.tsmiLPOptimiser, "tsmiLPOptimiser");
            this.tsmiLPOptimiser.Click += new System.EventHandler(this.tsmiLPOptimiser_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            // 
            // tsmiClearLPEquations
            // 
            this.tsmiClearLPEquations.Name = "tsmiClearLPEquations";
            resources.ApplyResources(this.tsmiClearLPEquations, "tsmiClearLPEquations");
            this.tsmiClearLPEquations.Click += new System.EventHandler(this.tsmiClearLPEquations_Click);
            // 
            // tsbSolver
            // 
            this.tsbSolver.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tsbSolver.Image = global::BelneLia.Ethylene.Downstream.Properties.Resources.RunOff;
            resources.ApplyResources(this.tsbSolver, "tsbSolver");
            this.tsbSolver.Name = "tsbSolver";
            this.tsbSolver.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tsbSolver_MouseDown);
            this.tsbSolver.Click += new System.EventHandler(this.tsbSolver_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // tslErrors
            // 
            this.tslErrors.Name = "tslErrors";
            resources.ApplyResources(this.tslErrors, "tslErrors");
            // 
            // tscbStatus
            // 
            resources.ApplyResources(this.tscbStatus, "tscbStatus");
            this.tscbStatus.Name = "tscbStatus";
            this.tscbStatus.SelectedIndexChanged += new System.EventHandler(this.tscbStatus_SelectedIndexChanged);
            this.tscbStatus.DropDown += new System.EventHandler(this.tscbStatus_DropDown);
            this.tscbStatus.DropDownClosed += new System.EventHandler(this.tscbStatus_DropDownClosed);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            // 
            // toolStripDropDownButton1
            // 
            this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbConstraintReport,
            this.furnaceSummaryPlotsToolStripMenuItem,
            this.furnaceCompositionCheckToolStripMenuItem,
            this.feedCompositionCheckToolStripMenuItem,
            this.tsmiViewEquipmentEquations,
            this.toolStripMenuItem1,
            this.exportDataToolStripMenuItem,
            this.exportEquationModelToolStripMenuItem,
            this.reportToolStripMenuItem,
            this.toolStripMenuItem2,
            this.tsmiSort,
            this.tsmiCopyToConfiguration,
            this.copyToDesignKeyToolStripMenuItem,
            this.toolStripMenuItem3,
            this.advancedToolStripMenuItem});
            resources.ApplyResources(this.toolStripDropDownButton1, "toolStripDropDownButton1");
            this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            this.toolStripDropDownButton1.DropDownOpening += new System.EventHandler(this.toolStripDropDownButton1_DropDownOpening);
            // 
            // tsbConstraintReport
            // 
            resources.ApplyResources(this.tsbConstraintReport, "tsbConstraintReport");
            this.tsbConstraintReport.Name = "tsbConstraintReport";
            this.tsbConstraintReport.Click += new System.EventHandler(this.tsbConstraintReport_Click);
            // 
            // furnaceSummaryPlotsToolStripMenuItem
            // 
            resources.ApplyResources(this.furnaceSummaryPlotsToolStripMenuItem, "furnaceSummaryPlotsToolStripMenuItem");
            this.furnaceSummaryPlotsToolStripMenuItem.Name = "furnaceSummaryPlotsToolStripMenuItem";
            this.furnaceSummaryPlotsToolStripMenuItem.Click += new System.EventHandler(this.furnaceSummaryPlotsToolStripMenuItem_Click);
            // 
            // furnaceCompositionCheckToolStripMenuItem
            // 
            this.furnaceCompositionCheckToolStripMenuItem.Name = "furnaceCompositionCheckToolStripMenuItem";
            resources.ApplyResources(this.furnaceCompositionCheckToolStripMenuItem, "furnaceCompositionCheckToolStripMenuItem");
            // 
            // feedCompositionCheckToolStripMenuItem
            // 
            this.feedCompositionCheckToolStripMenuItem.Name = "feedCompositionCheckToolStripMenuItem";
            resources.ApplyResources(this.feedCompositionCheckToolStripMenuItem, "feedCompositionCheckToolStripMenuItem");
            // 
            // tsmiViewEquipmentEquations
            // 
            this.tsmiViewEquipmentEquations.Name = "tsmiViewEquipmentEquations";
            resources.ApplyResources(this.tsmiViewEquipmentEquations, "tsmiViewEquipmentEquations");
            this.tsmiViewEquipmentEquations.Click += new System.EventHandler(this.tsmiViewEquipmentEquations_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // exportDataToolStripMenuItem
            // 
            resources.ApplyResources(this.exportDataToolStripMenuItem, "exportDataToolStripMenuItem");
            this.exportDataToolStripMenuItem.Name = "exportDataToolStripMenuItem";
            this.exportDataToolStripMenuItem.Click += new System.EventHandler(this.exportDataToolStripMenuItem_Click);
            // 
            // exportEquationModelToolStripMenuItem
            // 
            this.exportEquationModelToolStripMenuItem.Name = "exportEquationModelToolStripMenuItem";
            resources.ApplyResources(this.exportEquationModelToolStripMenuItem, "exportEquationModelToolStripMenuItem");
            this.exportEquationModelToolStripMenuItem.Click += new System.EventHandler(this.exportEquationModelToolStripMenuItem_Click);
            // 
            // reportToolStripMenuItem
            // 
            resources.ApplyResources(this.reportToolStripMenuItem, "reportToolStripMenuItem");
            this.reportToolStripMenuItem.Name = "reportToolStripMenuItem";
            this.reportToolStripMenuItem.Click += new System.EventHandler(this.reportToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // tsmiSort
            // 
            this.tsmiSort.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiSortLtr,
            this.tsmiSortRtl});
            this.tsmiSort.Name = "tsmiSort";
            resources.ApplyResources(this.tsmiSort, "tsmiSort");
            // 
            // tsmiSortLtr
            // 
            resources.ApplyResources(this.tsmiSortLtr, "tsmiSortLtr");
            this.tsmiSortLtr.Name = "tsmiSortLtr";
            this.tsmiSortLtr.Click += new System.EventHandler(this.tsmiSortLtr_Click);
            // 
            // tsmiSortRtl
            // 
            resources.ApplyResources(this.tsmiSortRtl, "tsmiSortRtl");
            this.tsmiSortRtl.Name = "tsmiSortRtl";
            this.tsmiSortRtl.Click += new System.EventHandler(this.tsmiSortRtl_Click);
            // 
            // tsmiCopyToConfiguration
            // 
            this.tsmiCopyToConfiguration.Name = "tsmiCopyToConfiguration";
            resources.ApplyResources(this.tsmiCopyToConfiguration, "tsmiCopyToConfiguration");
            this.tsmiCopyToConfiguration.Click += new System.EventHandler(this.tsmiCopyToConfiguration_Click);
            // 
            // copyToDesignKeyToolStripMenuItem
            // 
            this.copyToDesignKeyToolStripMenuItem.Name = "copyToDesignKeyToolStripMenuItem";
            resources.ApplyResources(this.copyToDesignKeyToolStripMenuItem, "copyToDesignKeyToolStripMenuItem");
            this.copyToDesignKeyToolStripMenuItem.Click += new System.EventHandler(this.copyToDesignKeyToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            // 
            // advancedToolStripMenuItem
            // 
            this.advancedToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.biasToolStripMenuItem});
            this.advancedToolStripMenuItem.Name = "advancedToolStripMenuItem";
            resources.ApplyResources(this.advancedToolStripMenuItem, "advancedToolStripMenuItem");
            // 
            // biasToolStripMenuItem
            // 
            this.biasToolStripMenuItem.Name = "biasToolStripMenuItem";
            resources.ApplyResources(this.biasToolStripMenuItem, "biasToolStripMenuItem");
            this.biasToolStripMenuItem.Click += new System.EventHandler(this.biasToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            // 
            // tsbHelp
            // 
            this.tsbHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.tsbHelp, "tsbHelp");
            this.tsbHelp.Name = "tsbHelp";
            this.tsbHelp.Click += new System.EventHandler(this.tsbHelp_Click);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.toolStripContainer1);
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Name = "panel3";
            // 
            // saveFileDialog
            // 
            resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
            this.saveFileDialog.SupportMultiDottedExtensions = true;
            // 
            // saveModelDialog
            // 
            resources.ApplyResources(this.saveModelDialog, "saveModelDialog");
            this.saveModelDialog.SupportMultiDottedExtensions = true;
            // 
            // ParameterEditorCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel3);
            this.Name = "ParameterEditorCtrl";
            this.Resize += new System.EventHandler(this.ParameterEditorCtrl_Resize);
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.gbFilter.ResumeLayout(false);
            this.gbFilter.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.ToolTip toolTip1;
        private NodeSelectCtrl nscCurrentNode;
        private System.Windows.Forms.Label lCurrentNode;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private BelneLia.Ethylene.Downstream.PropertyEditors.EditorPanel pEditor;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.GroupBox gbFilter;
        /// <summary>
        /// Toggling this box calls FilterChanged, which adds HideIdentical whenever the box is
        /// cleared.
        /// </summary>
        private System.Windows.Forms.CheckBox cbShowIdentical;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbEditMode;
        private System.Windows.Forms.ToolStripButton tsbTrendMode;
        private System.Windows.Forms.ToolStripButton tsbScenarioMode;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripLabel tslErrors;
        /// <summary>
        /// Shows the summary problem line as its text, with the individual problems in its
        /// drop-down.
        /// </summary>
        private System.Windows.Forms.ToolStripComboBox tscbStatus;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripLabel tslCurrentKey;
        private System.Windows.Forms.ToolStripTextBox tstbCurrentKey;
        private System.Windows.Forms.ToolStripButton tsbAdd;
        private System.Windows.Forms.ToolStripButton tsbRemove;
        private System.Windows.Forms.Label lData;
        private System.Windows.Forms.ToolStripDropDownButton tsdbSolver;
        private System.Windows.Forms.ToolStripMenuItem tsmiSolverOff;
        private System.Windows.Forms.ToolStripMenuItem tsmiSequential;
        private System.Windows.Forms.ToolStripMenuItem tsmiSequentialRecycle;
        private System.Windows.Forms.ToolStripMenuItem tsmiLPOptimiser;
        private System.Windows.Forms.Button bSelectFilterItems;
        /// <summary>
        /// Its six items must stay in the order UpdateFilter and SetFilterCheckList use for indices
        /// 0 to 5.
        /// </summary>
        private System.Windows.Forms.CheckedListBox clbFilterItems;
        private System.Windows.Forms.Button bFilterAll;
        /// <summary>
        /// A Label, not a text box, that shows the ticked filter captions and takes focus when the
        /// list closes.
        /// </summary>
        private System.Windows.Forms.Label tbFilterItems;
        private System.Windows.Forms.ToolStripButton tsbSolver;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
        private System.Windows.Forms.ToolStripMenuItem furnaceSummaryPlotsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exportDataToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsbConstraintReport;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.ToolStripMenuItem reportToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem tsmiSort;
        private System.Windows.Forms.ToolStripMenuItem tsmiSortLtr;
        private System.Windows.Forms.ToolStripMenuItem tsmiSortRtl;
        private System.Windows.Forms.ToolStripSplitButton tssbPlots;
        private System.Windows.Forms.ToolStripMenuItem tsmiAddToPlotViews;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem advancedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem biasToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem tsmiClearLPEquations;
        private System.Windows.Forms.ToolStripMenuItem tsmiCopyToConfiguration;
        /// <summary>
        /// Hosts whichever plot or trend control UpdatePlot creates in _rhControl.
        /// </summary>
        private BelneLia.Ethylene.Downstream.PropertyEditors.EditorPanel rightHandEditorPanel;
        private System.Windows.Forms.ToolStripMenuItem exportEquationModelToolStripMenuItem;
        private System.Windows.Forms.SaveFileDialog saveModelDialog;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripButton tsbHelp;
        private System.Windows.Forms.ToolStripMenuItem copyToDesignKeyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem furnaceCompositionCheckToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem feedCompositionCheckToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsmiViewEquipmentEquations;

    }
}
