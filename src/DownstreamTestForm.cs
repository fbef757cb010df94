/*
 * Hosts a DownstreamFlowsheet2Form for testing. It creates a FlowsheetModel when the form is first
 * shown, hands it to the embedded flowsheet control, and offers menu commands that load or save
 * the model, build and solve its equations in different modes, produce reports, upload to the
 * database, and run a batch exploration of solver settings read from a text file. The Log, Debug
 * and FlowsheetModel setters push the shared _log and _debug values into the model whenever one
 * exists. Most handlers dereference _flowsheetModel directly, so they depend on Shown having run
 * first. FormClosing disposes the model and clears the field.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BelneLia.Ethylene.Furnace;
using System.Reflection;
using System.IO;
using System.Globalization;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Maths.Xlp;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using BelneLia.Ethylene.Downstream.Simulator;
using BelneLia.Ethylene.Database;

namespace BelneLia.Ethylene.Downstream {
    public partial class DownstreamTestForm : System.Windows.Forms.Form {
        // Store theese to allow us to recreate the model for debug purposes
        private FlowsheetModel _flowsheetModel;
        /// <summary>
        /// Passed to the model's constructor in Shown and then replaced by the model's own Log. The
        /// settings exploration writes its progress messages here.
        /// </summary>
        private IMessage _log;
        /// <summary>
        /// Stored and returned only by the Solver property. None of the handlers in this form read
        /// it.
        /// </summary>
        private IEthyleneFurnaceBlock _solver;
        /// <summary>
        /// When it is non-empty at Shown, it becomes the name of the model's root node.
        /// </summary>
        private string _furnaceBank;

        /// <summary>
        /// Copied into the model by the Debug and FlowsheetModel setters.
        /// </summary>
        private bool _debug = false;

        public DownstreamTestForm() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// With no model present, the setter only stores the value.
        /// </summary>
        public bool Debug { 
            get{ return _debug; } 
            set { 
                _debug = value;
                if(_flowsheetModel != null) {
                    _flowsheetModel.Debug = _debug;
                }
            } 
        }

        /// <summary>
        /// The setter copies the current _log and _debug into the assigned model, so a model
        /// supplied from outside takes on this form's logging and debug state. It does not pass the
        /// model to the embedded flowsheet control. Assigning null only clears the field.
        /// </summary>
        public FlowsheetModel FlowsheetModel {
            get{ return _flowsheetModel; }
            set { 
                _flowsheetModel = value;
                if(_flowsheetModel != null) {
                    _flowsheetModel.Log = _log;
                    _flowsheetModel.Debug = _debug;
                }
            }
        }

        /// <summary>
        /// The new sink reaches the model immediately if one exists. Otherwise it is used when the
        /// model is assigned or created.
        /// </summary>
        public IMessage Log { 
            get{ return _log; } 
            set { 
                _log = value;
                if(_flowsheetModel != null){
                    _flowsheetModel.Log = _log;
                }
            } 
        }

        public IEthyleneFurnaceBlock Solver{ 
            get{ return _solver; } 
            set{_solver = value;}
        }

        public string FurnaceBank { get { return _furnaceBank; } set { _furnaceBank = value; } }

        /// <summary>
        /// Closes only after the user confirms with OK, and FormClosing then disposes the model.
        /// </summary>
        private void bClose_Click(object sender, System.EventArgs e) {
            if(Support.MessageBoxShow(this, "Confirm close designer ?", "Confirmation", MessageBoxButtons.OKCancel, MessageBoxIcon.Question)
               == DialogResult.OK) {
                Close();
            }
        }

        private void loadButton_Click(object sender, System.EventArgs e) {
            // Loads into the existing model instead of creating a new one, so its log and debug
            // settings carry over.
            if(openFileDialog.ShowDialog(this) == DialogResult.OK) {
                // Kill the model during the transition
                downstreamFlowsheet2Form1.FlowsheetModel = null;
                _flowsheetModel.Load(openFileDialog.FileName);
                downstreamFlowsheet2Form1.FlowsheetModel = _flowsheetModel;
                // Keeps both dialogs pointing at the same file, so a following save defaults to
                // the file just loaded.
                saveFileDialog.FileName = openFileDialog.FileName;
                // Keeps the title text before its first '-', trimmed, and appends the file name.
                // For example, "Designer - plantA" followed by loading "plantB.xml" gives
                // "Designer - plantB". Appending "-" before IndexOf makes a title with no hyphen
                // keep its full text, so "Designer" becomes "Designer - plantB".
                this.Text = this.Text.Substring(0, (this.Text + "-").IndexOf('-')).Trim() + " - " + Path.GetFileNameWithoutExtension(openFileDialog.FileName);
            }
        }

        private void saveButton_Click(object sender, System.EventArgs e) {
            if(saveFileDialog.ShowDialog(this) == DialogResult.OK) {
                // Saves with SaveOptions.All. Copying the name into openFileDialog matters because
                // the connection and node-editor displays derive the plant name from
                // openFileDialog.FileName.
                _flowsheetModel.Save(saveFileDialog.FileName, FlowsheetModel.SaveOptions.All);
                openFileDialog.FileName = saveFileDialog.FileName;
            }
        }

        private void orionReportToolStripMenuItem_Click(object sender, EventArgs e) {
            // Passes the root node, the flowsheet's bitmap and the control's current problems to
            // the connection report.
            EquipmentNodeOrionSupport.ConnectionReport(_flowsheetModel.Root, downstreamFlowsheet2Form1.Flowsheet.Bitmap, downstreamFlowsheet2Form1.GetProblems());
        }

        private void equationReportToolStripMenuItem_Click(object sender, EventArgs e) {
            // Builds the equations with the extra false argument and reports on them without
            // solving.
            EquipmentNodeEquationSupport nodeEquationSupport = new EquipmentNodeEquationSupport(_flowsheetModel.Root);

            nodeEquationSupport.Build(null, false);
            nodeEquationSupport.ReportForOrion();
        }

        private void equationSolveToolStripMenuItem_Click(object sender, EventArgs e) {
            DoSolve(true);
        }

        private void solvenoLumpsToolStripMenuItem_Click(object sender, EventArgs e) {
            DoSolve(false);
        }

        /// <summary>
        /// lumps=true builds in PIMS (lumped) mode and false in Plant mode.
        /// </summary>
        private void DoSolve(bool lumps) {
            // The outer finally closes the progress dialog even if building or solving throws. The
            // inner finally releases the solver equations once the support object exists, whether
            // or not Solve succeeded.
            DBProgressDialog.ShowDBProgressDialog(this, "Solving equations...");
            try {
                EquipmentNodeEquationSupport nodeEquationSupport = new EquipmentNodeEquationSupport(_flowsheetModel.Root);
                try {
                    DBProgressDialog.IncrementProgressDialog("Building equations.");
                    nodeEquationSupport.BuildMode = lumps ? EquipmentNodeEquationSupport.EquationBuildMode.PIMS : EquipmentNodeEquationSupport.EquationBuildMode.Plant;
                    nodeEquationSupport.Build(null);
                    // Debug is switched on only after Build, so it affects the solve and report
                    // steps.
                    nodeEquationSupport.Debug = true;
                    // Collects the messages logged during Solve so they can go into the solution
                    // report, together with the two temporary log files.
                    MessageLogCollector log = new MessageLogCollector();
                    DBProgressDialog.IncrementProgressDialog("Solving equations.");
                    nodeEquationSupport.Log = log;
                    nodeEquationSupport.Solve(null);
                    DBProgressDialog.IncrementProgressDialog("Generating report.");
                    nodeEquationSupport.ReportOnSolution(null, log.Messages, false, null, "XSLP control log", DBSupport.TemporaryFile("XSLP_Control.log"), "XPress solution log", DBSupport.TemporaryFile("xpress.log"));
                    DBProgressDialog.IncrementProgressDialog("Tidying up.");
                } finally {
                    nodeEquationSupport.ReleaseSolverEquations();
                }
            } finally {
                DBProgressDialog.CloseProgressDialog();
            }
        }

        /// <summary>
        /// This handler and the next two differ only in the EditModes value. Each one restores the
        /// design key after the modal editor closes and refreshes the control's solver menu items,
        /// since the editor may have changed the configuration.
        /// </summary>
        private void configurationsToolStripMenuItem_Click(object sender, EventArgs e) {
            ParameterEditorDlg.DisplayModalDialog(this, _flowsheetModel, EditModes.Configuration);
            // Set this to our DESIGN key (there's no setting for changing the key)
            _flowsheetModel.CurrentKey = _flowsheetModel.DesignKey;
            downstreamFlowsheet2Form1.SetSolverMenuItems();
        }

        private void scenariosToolStripMenuItem_Click(object sender, EventArgs e) {
            ParameterEditorDlg.DisplayModalDialog(this, _flowsheetModel, EditModes.Scenario);
            // Set this to our DESIGN key (there's no setting for changing the key)
            _flowsheetModel.CurrentKey = _flowsheetModel.DesignKey;
            downstreamFlowsheet2Form1.SetSolverMenuItems();
        }

        private void analysisToolStripMenuItem_Click(object sender, EventArgs e) {
            ParameterEditorDlg.DisplayModalDialog(this, _flowsheetModel, EditModes.Analysis);
            // Set this to our DESIGN key (there's no setting for changing the key)
            _flowsheetModel.CurrentKey = _flowsheetModel.DesignKey;
            downstreamFlowsheet2Form1.SetSolverMenuItems();
        }

        private void DownstreamTestForm_Shown(object sender, EventArgs e) {
            // The model is only created here, so the field stays null until the form has been
            // shown. It is constructed with the current log, and without one the form takes the
            // model's message sink.
            _flowsheetModel = new FlowsheetModel(_log, null);
            _log = _flowsheetModel.Log;
            // An empty or null bank name leaves the root node's name unchanged.
            if (!string.IsNullOrEmpty(_furnaceBank)) {
                _flowsheetModel.Root.Name = _furnaceBank;
            }
            // Assigned only after the root has been renamed, so the control shows the final name.
            downstreamFlowsheet2Form1.FlowsheetModel = _flowsheetModel;

            // Merge our toolstrip with that of the downstreamFlowsheet2Form1
            ToolStripManager.Merge(toolStrip1, downstreamFlowsheet2Form1.ToolStrip);
        }

        private void algeraicReportToolStripMenuItem_Click(object sender, EventArgs e) {
            // Builds with default arguments and solves, then reports the equations.
            EquipmentNodeEquationSupport nodeEquationSupport = new EquipmentNodeEquationSupport(_flowsheetModel.Root);

            nodeEquationSupport.Build(null);
            nodeEquationSupport.Solve(null);
            nodeEquationSupport.ReportEquations();
        }

        private void executeTestsToolStripMenuItem_Click(object sender, EventArgs e) {
            // The test selection dialog is shown modally and disposed when it closes.
            using (Form frmTestSelect = new TestSelect()) {
                frmTestSelect.ShowDialog(this);
            }
        }

        private void toolStripMenuItem2_Click(object sender, EventArgs e) {
            // Captures the furnace bank parameters before reselecting the bank by the root's name,
            // then restores them. Reselecting therefore keeps the current furnace parameters. The
            // stream is disposed only after the restore.
            using (MemoryStream furnaceParams = _flowsheetModel.GetFurnaceBankState()) {
                _flowsheetModel.SelectFurnaceBank(_flowsheetModel.Root.Name);
                _flowsheetModel.SetFurnaceBankState(furnaceParams);
            }
            // Tells the control the flowsheet changed, so it redraws after the reselection.
            downstreamFlowsheet2Form1.FlowsheetChanged();
        }

        private void tsmiUploadFurnaceBank_Click(object sender, EventArgs e) {
            // Does nothing, without any message, when there is no furnace wrapper or no database
            // connection.
            if (_flowsheetModel.FurnaceWrapper != null && DBSupport.DBIsConnected) {
                OrionUIDatabase orionUIDatabase = new OrionUIDatabase();
                orionUIDatabase.Connect(DBSupport.OrionDB);
                orionUIDatabase.UploadFurnaceBanks(false);
            }
        }

        private void displayconnectionToolStripMenuItem_Click(object sender, EventArgs e) {
            EthylenePlantAdaptor adaptor = new EthylenePlantAdaptor();

            // The plant name is the last opened or saved file name without its extension. The
            // "connections" argument selects what the adaptor displays.
            adaptor.SelectPlant(Path.GetFileNameWithoutExtension(openFileDialog.FileName), _flowsheetModel);
            adaptor.Display(this.Handle, "connections");
        }

        private void DownstreamTestForm_FormClosing(object sender, FormClosingEventArgs e) {
            // The null check makes repeated closing attempts harmless. Setting the field to null
            // stops later handlers from using a disposed model.
            if (_flowsheetModel != null) {
                _flowsheetModel.Dispose();
                _flowsheetModel = null;
            }
        }

        private void toolStripMenuItemUploadPlant_Click(object sender, EventArgs e) {
            // We don't want to upload a subflowsheet - doesn't make sense
            if (_flowsheetModel.Root.IsValidSubFlowsheet && Support.MessageBoxShow(this, "This will upload the current plant model to the database named as \"" + _flowsheetModel.Root.Name + "\".", "Confirm upload", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK) {
                // We don't want the name to be used for the file name - so take a copy and restore at the end
                string flowsheetFileName = _flowsheetModel.Name;
                // The model's Name is swapped for the root's name only for the database save. The
                // finally block restores it even if SaveToDB throws, so later file saves keep the
                // file name.
                try {
                    _flowsheetModel.Name = _flowsheetModel.Root.Name;
                    _flowsheetModel.SaveToDB(FlowsheetModel.SaveOptions.Database);
                } finally {
                    _flowsheetModel.Name = flowsheetFileName;
                }
            }
        }

        private void debugToolStripMenuItem_CheckedChanged(object sender, EventArgs e) {
            // Writes straight to the model rather than through the Debug property, so _debug is
            // left unchanged.
            _flowsheetModel.Debug = debugToolStripMenuItem.Checked;
        }

        private void optimiserToolStripMenuItem_Click(object sender, EventArgs e) {
        }

        private void checkPIMSToolStripMenuItem_Click(object sender, EventArgs e) {
            List<string> messages = new List<string>();

            // PIMS build mode with default Build arguments. The generated file is checked by an
            // executable located relative to the executing assembly, and the collected messages
            // are reported through ReportSquare.
            EquipmentNodeEquationSupport nodeEquationSupport = new EquipmentNodeEquationSupport(_flowsheetModel.Root) { BuildMode = EquipmentNodeEquationSupport.EquationBuildMode.PIMS };

            nodeEquationSupport.Build(null);
            string pimsFile = DBSupport.TemporaryFile("Pims.Test.xlp");
            nodeEquationSupport.SaveXslpFile(pimsFile);
            EquationCheck.PimsCheckout(pimsFile, Support.RelativeFile(Assembly.GetExecutingAssembly(), @"..\Refs\OOMFStandalone\OOMF.exe"), messages);
            nodeEquationSupport.ReportSquare("PIMS check for " + _flowsheetModel.Name, messages);
        }

        private void tsmiDisplayNodeEditor_Click(object sender, EventArgs e) {
            if (downstreamFlowsheet2Form1.SelectedEquipment == null) {
                return;
            }

            EthylenePlantAdaptor adaptor = new EthylenePlantAdaptor();

            adaptor.SelectPlant(Path.GetFileNameWithoutExtension(openFileDialog.FileName), _flowsheetModel);
            adaptor.Display(this.Handle, "design," + downstreamFlowsheet2Form1.SelectedEquipment.Name);
        }

        private void solvePIMSToolStripMenuItem_Click(object sender, EventArgs e) {
            // Repeats the check performed by checkPIMS, then writes an HTML-style report. Its
            // first section holds the check messages and its second holds the solver result, the
            // elapsed time and the new part of the control log.
            Report report = new Report();
            List<string> messages = new List<string>();

            EquipmentNodeEquationSupport nodeEquationSupport = new EquipmentNodeEquationSupport(_flowsheetModel.Root);
            nodeEquationSupport.BuildMode = EquipmentNodeEquationSupport.EquationBuildMode.PIMS;
            nodeEquationSupport.Build(null);
            string pimsFile = DBSupport.TemporaryFile("Pims.Test.xlp");
            nodeEquationSupport.SaveXslpFile(pimsFile);
            EquationCheck.PimsCheckout(pimsFile, Support.RelativeFile(Assembly.GetExecutingAssembly(), @"..\Refs\OOMFStandalone\OOMF.exe"), messages);
            report.DocumentBegin("PIMS solve for " + _flowsheetModel.Name);
            report.SectionBegin("OOMF solve");
            report.XmlWriter.WriteStartElement("pre");
            foreach (string message in messages) {
                report.Text(message);
                report.NewLine();
            }
            report.XmlWriter.WriteEndElement();
            report.SectionEnd();
            report.SectionBegin("XPRESS solve");
            string xslpLog = System.IO.Path.Combine(DBSupport.TemporaryFolder, "XSLP_Control.log");
            // -1 marks that no log existed before the solve.
            long xslpLogSize = -1;
            if (System.IO.File.Exists(xslpLog)) {
                xslpLogSize = new FileInfo(xslpLog).Length;
            }
            // Wall-clock timing through DateTime.Now. The TimeSpan difference is written with its
            // default formatting.
            DateTime solverTimer = DateTime.Now;
            report.Para(XlpSolver.ErrorMessage(nodeEquationSupport.Solver.Solve()));
            report.Para(string.Format("Solve took {0}.", DateTime.Now - solverTimer));
            // Reads the log only if it grew during this solve. For example, 1200 bytes before and
            // 1500 after gives 300 > 0, so reading starts at position 1200. When there was no
            // earlier log, the -1 makes any existing file count as grown.
            if (System.IO.File.Exists(xslpLog) && (new FileInfo(xslpLog).Length - xslpLogSize) > 0) {
                // FileShare.ReadWrite lets the file open while another writer still holds it.
                using (FileStream fs = File.Open(xslpLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    // Skips the log text from earlier runs, so the report holds only the lines
                    // this solve appended; with no earlier log it holds the whole log.
                    fs.Position = Math.Max(0, xslpLogSize);
                    using (StreamReader line = new StreamReader(fs)) {
                        report.XmlWriter.WriteStartElement("pre");
                        report.Text(line.ReadToEnd());
                        report.XmlWriter.WriteEndElement();
                    }
                }
            }
            report.SectionEnd();
            report.DocumentEnd();
            report.Show();
        }

        /// <summary>
        /// Each input line has the form "code,key=value,...". The first field is a label, and each
        /// later field sets one solver setting. Fields without '=' are ignored. Results are written
        /// as a tab-separated file named after the input file with ".log" appended.
        /// </summary>
        private void exploreSolverSettingsToolStripMenuItem_Click(object sender, EventArgs e) {
            string[] allLines;
            string reportFile;
            HighResolutionTimer timer = new HighResolutionTimer();
            ErrorCollection errorCollection;

            using (OpenFileDialog openFileDlg = new OpenFileDialog()) {
                openFileDlg.Title = "Select settings exploration file";
                if (openFileDlg.ShowDialog(this) != DialogResult.OK) {
                    return;
                }
                allLines = File.ReadAllLines(openFileDlg.FileName);
                reportFile = openFileDlg.FileName + ".log";
            }

            errorCollection = new ErrorCollection();

            // The header row is written once. It writes Code, one blank column for each
            // comma-separated field of the first input line after the code, Time, then one column
            // per furnace node and one per scalar solver output.
            using (StreamWriter sw = File.CreateText(reportFile)) {
                sw.Write("Code");
                // The header uses only the first input line. For example, "A1,maxIter=50" splits
                // into 2 fields, giving "Code\t\tTime\t". This lines up with each row's
                // "A1\tmaxIter=50\t<time>" so that the time falls under Time.
                foreach (string parameter in allLines[0].Split(',')) {
                    sw.Write("\t");
                }
                sw.Write("Time\t");
                foreach (FurnaceNode furnaceNode in _flowsheetModel.Root.FurnaceNodes) {
                    sw.Write(furnaceNode.Name);
                    sw.Write("\t");
                }

                // Only DoubleScalarDatum entries get columns. The row loop below applies the same
                // filter in the same order, so values stay under their headings.
                foreach (Datum datum in (_flowsheetModel.Root.Datums.FindParameterDatum("solverOutputs", true) as DatumCollection)) {
                    if (datum is DoubleScalarDatum) {
                        sw.Write(datum.Name);
                        sw.Write("\t");
                    }
                }
                sw.WriteLine("Errors"); // Therefore need a tab when writing rows of results
            }

            foreach (string line in allLines) {
                // Defaults are restored before each line, so settings from earlier lines do not
                // carry over.
                _flowsheetModel.PlantSettings.ResetSolverSettingsToDefault();
                string code = null;
                foreach (string setting in line.Split(',')) {
                    if (code == null) {
                        code = setting;
                    } else {
                        int index = setting.IndexOf('=');
                        if (index >= 0) {
                            // For example, "maxIter=50" sets SolverSettings["maxIter"] to "50".
                            // Everything after the first '=' becomes the value.
                            _flowsheetModel.PlantSettings.SolverSettings[setting.Substring(0, index)] = setting.Substring(index + 1);
                        }
                    }
                }

                // Each line is solved twice. The first pass clears the equations to rebuild them,
                // and the second pass reuses them. Each line therefore produces two result rows
                // with the same leading fields.
                for (int reuseModels = 0; reuseModels < 2; reuseModels++) {
                    _log.Log(MessageType.Debug, "Exploring " + code);
                    // Errors are cleared per pass, so each row lists only its own solve's errors.
                    errorCollection.Clear();
                    if (reuseModels == 0) {
                        _flowsheetModel.ClearEquations();
                    }
                    timer.Start();
                    _flowsheetModel.Solve(errorCollection.EquipmentNodeErrorDelegate);
                    double elapsedTime = timer.Stop();

                    using (StreamWriter sw = File.AppendText(reportFile)) {
                        // Turning the commas into tabs puts the code and each setting into their
                        // own columns, matching the header.
                        sw.Write(line.Replace(',', '\t'));
                        sw.Write("\t");
                        sw.Write(elapsedTime.ToString());
                        foreach (FurnaceNode furnaceNode in _flowsheetModel.Root.FurnaceNodes) {
                            sw.Write("\t");
                            // Invariant culture keeps the decimal separator as '.' whatever the
                            // user's locale.
                            sw.Write(furnaceNode.CalculatedCurrentFeedFlowRate.ToString(CultureInfo.InvariantCulture));
                        }

                        foreach (Datum datum in (_flowsheetModel.Root.Datums.FindParameterDatum("solverOutputs", true) as DatumCollection)) {
                            if (datum is DoubleScalarDatum) {
                                sw.Write("\t");
                                sw.Write(((DoubleScalarDatum)datum).CurrentValue.ToString(CultureInfo.InvariantCulture));
                            }
                        }

                        // Errors go in as many trailing columns as there are errors, after the
                        // single Errors heading.
                        foreach (ErrorItem err in errorCollection) {
                            sw.Write("\t");
                            sw.Write(err.ToString());
                        }
                        sw.WriteLine("");
                    }
                    // An empty milestone entry marks the end of each pass in the log.
                    _log.Log(MessageType.Milestone, "");
                }
            }
        }

        private void displayXMLToolStripMenuItem_Click(object sender, EventArgs e) {
            // Shows the model's constraint data as plain text in a message box.
            MessageBox.Show(_flowsheetModel.GetConstraintData());

        }


        private void resimulateAllMenuItem_Click(object sender, EventArgs e) {
            // Asks the embedded control to resolve the whole flowsheet.
            downstreamFlowsheet2Form1.ResolveAll();
        }
    }
}
