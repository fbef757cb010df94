/*
 * Runs regression tests over flowsheet files from a "Test" folder and reports their outputs and
 * differences. When the form is shown it lists every "*.flowsheet.xml" file there and ticks those
 * that have a same-named copy in the "Reference" subfolder. Start takes each ticked file through
 * loading, drawing, checking, simulating, building and solving equations, saving and a PIMS
 * export, and writes each output next to the input. Most text and HTML outputs are compared line
 * by line with their Reference copies. Index.html links every output and lists the collected
 * errors.
 */
namespace BelneLia.Ethylene.Downstream {
    using BelneLia.Common.Library;
    using BelneLia.Ethylene.Common;
    using BelneLia.Ethylene.Database;
    using BelneLia.Ethylene.Downstream.Properties;
    using BelneLia.Ethylene.Furnace;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    public class TestSelect : Form {
        /// <summary>
        /// Folder that holds the test flowsheets and receives every output; the constructor sets it
        /// and it always ends in "Test".
        /// </summary>
        private string _location;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckedListBox filesListBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button clearButton1;
        private System.Windows.Forms.Button allButton;
        private System.Windows.Forms.Button startButton;
        private System.Windows.Forms.Button stopButton;
        private System.Windows.Forms.Button closeButton;
        private BelneLia.Common.Library.ProgressBox progressBox;
        public TestSelect() {
            this.InitializeComponent();
            // Starts from the path that Support.RelativeFile returns for the executing assembly
            // with an empty file name.
            this._location = Support.RelativeFile(Assembly.GetExecutingAssembly(), "");
            // The fallbacks run only when that folder has no Test subfolder. "\bin\debug" is
            // tested before "\debug" because any path that ends with the first also ends with the
            // second.
            if (!Directory.Exists(Path.Combine(this._location, "Test"))) {
                if (this._location.EndsWith("\\bin\\debug", StringComparison.InvariantCultureIgnoreCase)) {
                    // Goes up two levels and then into a sibling folder named after the assembly,
                    // e.g. C:\work\Proj\bin\Debug with Tool.exe becomes C:\work\Proj\..\Tool, that
                    // is C:\work\Tool.
                    this._location = Path.GetDirectoryName(Path.GetDirectoryName(this._location)) + "\\..\\" + Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
                } else if (this._location.EndsWith("\\debug", StringComparison.InvariantCultureIgnoreCase)) {
                    // E.g. C:\work\Debug with Tool.exe becomes C:\work\Tool.
                    this._location = Path.Combine(Path.GetDirectoryName(this._location), Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location));
                }
            }
            // "Test" is appended even when no fallback matched, so TestSelect_Shown's
            // Directory.GetFiles throws DirectoryNotFoundException if the folder is still missing.
            this._location = Path.Combine(this._location, "Test");
            this.label1.Text = this._location;
        }
        /// <summary>
        /// Writes one index cell whose link holds only the file name, which works because
        /// Index.html and all outputs are saved in the same folder. Returns the count of difference
        /// rows, or 0 when no difference report is passed.
        /// </summary>
        private int LinkTo(Report index, Report difference, string text, string fileName) {
            int result = 0;
            index.CellBegin();
            index.LinkTo(text, Path.GetFileName(fileName));
            if (difference != null) {
                result = TestSelect.Diff(text, fileName, difference);
            }
            index.CellEnd();
            return result;
        }
        private static int Diff(string title, string fileName, Report differenceReport) {
            // The reference is the same file name under a "Reference" subfolder of the file's own
            // folder, e.g. Test\x.Solution.html is compared with Test\Reference\x.Solution.html.
            return TestSelect.Diff(title, fileName, Path.Combine(Path.Combine(Path.GetDirectoryName(fileName), "Reference"), Path.GetFileName(fileName)), differenceReport);
        }
        /// <summary>
        /// Returns true only if the text has at least one non-whitespace character; null or empty
        /// returns false. Diff uses it so blocks made only of blank lines are not reported.
        /// </summary>
        private static bool SignificantString(string text) {
            if (!string.IsNullOrEmpty(text)) {
                string text2 = text;
                for (int i = 0; i < text2.Length; i++) {
                    char c = text2[i];
                    if (!char.IsWhiteSpace(c)) {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Input1 is the new file and Input2 the reference. Returns 0 with no output when there is
        /// no report or when either file is missing, so an output that has no reference copy yet
        /// counts as matching.
        /// </summary>
        private static int Diff(string title, string fileName, string referenceFile, Report differenceReport) {
            int result = 0;
            if (differenceReport != null) {
                if (File.Exists(fileName) && File.Exists(referenceFile)) {
                    Difference difference = new Difference();
                    // .html and .htm files are read through the StripTags importer, other files
                    // through the Text importer.
                    if (!fileName.EndsWith(".html", StringComparison.InvariantCultureIgnoreCase) && !fileName.EndsWith(".htm", StringComparison.InvariantCultureIgnoreCase)) {
                        difference.Input1.AddFromTextFile(fileName, new DifferenceImporter(DifferenceInput.Text));
                        difference.Input2.AddFromTextFile(referenceFile, new DifferenceImporter(DifferenceInput.Text));
                    } else {
                        difference.Input1.AddFromTextFile(fileName, new DifferenceImporter(DifferenceInput.StripTags));
                        difference.Input2.AddFromTextFile(referenceFile, new DifferenceImporter(DifferenceInput.StripTags));
                    }
                    difference.Compare();
                    // The section and table are written only when Compare found at least one
                    // delta. Each delta then adds at most one row and adds 1 to the result.
                    if (difference.Output.Count > 0) {
                        differenceReport.SectionBegin(title);
                        differenceReport.TableBegin();
                        foreach (DifferenceDelta current in difference.Output) {
                            if (current.IsAdd) {
                                // This loop only looks for the first significant line in the
                                // range. Once it finds one, it writes the whole range from Start2
                                // to Stop2 as one row and breaks.
                                for (int i = current.Start2; i <= current.Stop2; i++) {
                                    if (TestSelect.SignificantString(difference.Input2[i].ToString())) {
                                        differenceReport.RowBegin();
                                        differenceReport.Cell("+");
                                        // The position column reads "- : n": no line in the new
                                        // file and line n in the reference.
                                        differenceReport.Cell("- : " + current.Start2.ToString(CultureInfo.CurrentCulture));
                                        differenceReport.CellBegin();
                                        // Add and delete rows span the two text columns that a
                                        // change row fills separately.
                                        differenceReport.XmlWriter.WriteAttributeString("colspan", "2");
                                        for (int j = current.Start2; j <= current.Stop2; j++) {
                                            if (j > current.Start2) {
                                                differenceReport.Break();
                                            }
                                            differenceReport.Text(difference.Input2[j].ToString());
                                        }
                                        differenceReport.CellEnd();
                                        differenceReport.RowEnd();
                                        result++;
                                        break;
                                    }
                                }
                            } else {
                                if (current.IsDelete) {
                                    for (int j = current.Start1; j <= current.Stop1; j++) {
                                        if (TestSelect.SignificantString(difference.Input1[j].ToString())) {
                                            differenceReport.RowBegin();
                                            differenceReport.Cell("-");
                                            // "n : -" means line n in the new file and nothing in
                                            // the reference.
                                            differenceReport.Cell(current.Start1.ToString(CultureInfo.CurrentCulture) + " : -");
                                            differenceReport.CellBegin();
                                            differenceReport.XmlWriter.WriteAttributeString("colspan", "2");
                                            for (int k = current.Start1; k <= current.Stop1; k++) {
                                                if (k > current.Start1) {
                                                    differenceReport.Break();
                                                }
                                                differenceReport.Text(difference.Input1[k].ToString());
                                            }
                                            differenceReport.CellEnd();
                                            differenceReport.RowEnd();
                                            result++;
                                            break;
                                        }
                                    }
                                } else {
                                    // A change is reported only if both sides have a significant
                                    // line, so a change where either side is only whitespace adds
                                    // no row.
                                    for (int k = current.Start1; k <= current.Stop1; k++) {
                                        if (TestSelect.SignificantString(difference.Input1[k].ToString())) {
                                            for (int l = current.Start2; l <= current.Stop2; l++) {
                                                if (TestSelect.SignificantString(difference.Input2[l].ToString())) {
                                                    differenceReport.RowBegin();
                                                    differenceReport.Cell("-");
                                                    // Both start positions are shown, new file first.
                                                    // Below, the new lines and the reference lines go
                                                    // into separate cells.
                                                    differenceReport.Cell(current.Start1.ToString(CultureInfo.CurrentCulture) + " : " + current.Start2.ToString(CultureInfo.CurrentCulture));
                                                    differenceReport.CellBegin();
                                                    for (int m = current.Start1; m <= current.Stop1; m++) {
                                                        if (m > current.Start1) {
                                                            differenceReport.Break();
                                                        }
                                                        differenceReport.Text(difference.Input1[m].ToString());
                                                    }
                                                    differenceReport.CellEnd();
                                                    differenceReport.CellBegin();
                                                    for (int n = current.Start2; n <= current.Stop2; n++) {
                                                        if (n > current.Start2) {
                                                            differenceReport.Break();
                                                        }
                                                        differenceReport.Text(difference.Input2[n].ToString());
                                                    }
                                                    differenceReport.CellEnd();
                                                    differenceReport.RowEnd();
                                                    result++;
                                                    break;
                                                }
                                            }
                                            // Ends the search after the first significant new-file
                                            // line, whether or not a row was written.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        differenceReport.TableEnd();
                        differenceReport.SectionEnd();
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// The list is filled here rather than in the constructor. Because filesListBox is sorted
        /// by Title, item order differs from the files array, so the second loop reads the items
        /// back instead of using that array.
        /// </summary>
        private void TestSelect_Shown(object sender, EventArgs e) {
            string[] files = Directory.GetFiles(this._location, "*.flowsheet.xml");
            for (int i = 0; i < files.Length; i++) {
                string name = files[i];
                this.filesListBox.Items.Add(new TestSelect.FileName(Path.GetFileName(name)));
            }
            for (int j = 0; j < this.filesListBox.Items.Count; j++) {
                // A test is ticked by default only when Reference holds a file with the same name
                // as the flowsheet.
                if (File.Exists(Path.Combine(Path.Combine(this._location, "Reference"), Path.GetFileName(((TestSelect.FileName)this.filesListBox.Items[j]).Filename)))) {
                    this.filesListBox.SetItemChecked(j, true);
                }
            }
        }
        private void clearButton1_Click(object sender, EventArgs e) {
            for (int i = 0; i < this.filesListBox.Items.Count; i++) {
                this.filesListBox.SetItemChecked(i, false);
            }
        }
        private void allButton_Click(object sender, EventArgs e) {
            for (int i = 0; i < this.filesListBox.Items.Count; i++) {
                this.filesListBox.SetItemChecked(i, true);
            }
        }
        private void closeButton_Click(object sender, EventArgs e) {
            this.Close();
        }
        /// <summary>
        /// Does not interrupt the current step. RunTests reads a disabled stop button as a stop
        /// request, and it checks this after DoEvents at the start of each ticked file, so the file
        /// in progress runs to completion.
        /// </summary>
        private void stopButton_Click(object sender, EventArgs e) {
            this.progressBox.Suffix = "Stopping...";
            this.stopButton.Enabled = false;
        }
        private void startButton_Click(object sender, EventArgs e) {
            // Stop must be enabled before RunTests is called, or the loop would stop at the first
            // ticked file.
            this.stopButton.Enabled = true;
            Button button = this.closeButton;
            Button button2 = this.startButton;
            Button button3 = this.allButton;
            bool flag;
            // The chained assignments set the list, Clear, All, Start and Close to disabled,
            // leaving only Stop active during the run.
            this.clearButton1.Enabled = (flag = (this.filesListBox.Enabled = false));
            bool enabled;
            button3.Enabled = (enabled = flag);
            bool flag2;
            button2.Enabled = (flag2 = enabled);
            button.Enabled = flag2;
            try {
                // A null pattern runs every ticked file. The index opens only if RunTests returns,
                // while the finally block re-enables the controls either way.
                this.RunTests(null);
                Report.Open(Path.Combine(this._location, "Index.html"));
            } finally {
                this.stopButton.Enabled = false;
                Button button4 = this.closeButton;
                Button button5 = this.startButton;
                Button button6 = this.allButton;
                this.clearButton1.Enabled = (flag = (this.filesListBox.Enabled = true));
                button6.Enabled = (enabled = flag);
                button5.Enabled = (flag2 = enabled);
                button4.Enabled = flag2;
            }
        }
        /// <summary>
        /// Runs every ticked file whose title matches test (all when test is null) and returns the
        /// error messages. flag records whether any test ran at all.
        /// </summary>
        private List<string> RunTests(Regex test) {
            bool flag = false;
            List<string> list = new List<string>();
            Report report = new Report();
            report.DocumentBegin("Test index");
            report.SectionBegin("Result links");
            report.TableBegin();
            this.progressBox.Value = 0.0;
            // The bar goes up to the number of ticked files. It is incremented for each ticked
            // file before the pattern filter, so skipped files still move it.
            this.progressBox.Upper = (double)this.filesListBox.CheckedIndices.Count;
            for (int i = 0; i < this.filesListBox.Items.Count; i++) {
                if (this.filesListBox.GetItemChecked(i)) {
                    try {
                        int num = 0;
                        // Selecting the item shows which test is current. DoEvents lets a Stop
                        // click be handled before the check below.
                        this.filesListBox.SelectedIndex = i;
                        Application.DoEvents();
                        if (!this.stopButton.Enabled) {
                            break;
                        }
                        this.progressBox.Increment();
                        if (test == null || test.IsMatch(this.filesListBox.Items[i].ToString())) {
                            flag = true;
                            string prefix = this.filesListBox.Items[i].ToString() + " : ";
                            this.progressBox.Suffix = prefix + "creating report";
                            string text = Path.Combine(this._location, ((TestSelect.FileName)this.filesListBox.Items[i]).Filename);
                            Report report2 = new Report();
                            report2.DocumentBegin("Differences");
                            report.RowBegin();
                            // Removes the 14 characters of ".flowsheet.xml" to give the base path
                            // for all outputs, e.g. Test\Crude_feed.flowsheet.xml gives
                            // Test\Crude_feed and then Test\Crude_feed.Solution.html.
                            string str = text.Substring(0, text.Length - 14);
                            this.progressBox.Suffix = prefix + "loading plant model";
                            FlowsheetModel flowsheetModel = new FlowsheetModel(null, null);
                            try {
                                flowsheetModel.Load(text);
                                // The first link compares the input flowsheet itself with its
                                // Reference copy.
                                num += this.LinkTo(report, report2, Path.GetFileName(text), text);
                                this.progressBox.Suffix = prefix + "creating flowsheet image";
                                string text2;
                                flowsheetModel.GetImage().Save(text2 = str + ".png", ImageFormat.Png);
                                num += this.LinkTo(report, null, "Diagram", text2);
                                this.progressBox.Suffix = prefix + "checking flowsheet";
                                // This check report stays open while the model is simulated.
                                // PreCheck errors are written now and PostCheck errors are added
                                // after Simulate, before the report is ended and saved.
                                Report report3 = new Report();
                                report3.IncludeFooter = false;
                                report3.DocumentBegin("Flowsheet check");
                                using (EquipmentNodeErrorReport equipmentNodeErrorReport = new EquipmentNodeErrorReport(report3)) {
                                    flowsheetModel.PreCheck(new EquipmentNodeErrorDelegate(equipmentNodeErrorReport.ErrorReport));
                                }
                                this.progressBox.Suffix = prefix + "checking simulation";
                                Report report4 = new Report();
                                report4.IncludeFooter = false;
                                report4.DocumentBegin("Simulation check");
                                using (EquipmentNodeErrorReport equipmentNodeErrorReport2 = new EquipmentNodeErrorReport(report4)) {
                                    flowsheetModel.Simulate(new EquipmentNodeErrorDelegate(equipmentNodeErrorReport2.ErrorReport));
                                }
                                report4.DocumentEnd();
                                string text3;
                                // The Simulate report is saved and compared before the Check
                                // report, because the Check report needs PostCheck, which runs
                                // after simulation.
                                report4.Save(text3 = str + ".Plant.Simulate.html");
                                num += this.LinkTo(report, report2, "Simulate", text3);
                                using (EquipmentNodeErrorReport equipmentNodeErrorReport3 = new EquipmentNodeErrorReport(report3)) {
                                    flowsheetModel.PostCheck(new EquipmentNodeErrorDelegate(equipmentNodeErrorReport3.ErrorReport));
                                }
                                report3.DocumentEnd();
                                report3.Save(text3 = str + ".Plant.Check.html");
                                num += this.LinkTo(report, report2, "Check", text3);
                                this.progressBox.Suffix = prefix + "reporting on Orion connections";
                                Report report5 = new Report();
                                report5.IncludeFooter = false;
                                report5.DocumentBegin(Resources.FlowsheetConnections);
                                EquipmentNodeOrionSupport.ConnectionReport(report5, flowsheetModel.Root, null, null);
                                report5.DocumentEnd();
                                report5.Save(text3 = str + ".Orion connections.html");
                                num += this.LinkTo(report, report2, "Connections", text3);
                                // The first equation pass releases any solvers, builds the
                                // equations while logging to the collector, solves, writes the
                                // reports, re-solves, saves the model and exports solver files.
                                // Its finally block releases the solvers even if a step throws.
                                EquipmentNodeEquationSupport equipmentNodeEquationSupport = new EquipmentNodeEquationSupport(flowsheetModel.Root);
                                try {
                                    equipmentNodeEquationSupport.ReleaseSolverAll();
                                    MessageLogCollector messageLogCollector = new MessageLogCollector(null);
                                    this.progressBox.Suffix = prefix + "building equations";
                                    equipmentNodeEquationSupport.Log = messageLogCollector;
                                    equipmentNodeEquationSupport.Build(null, true);
                                    this.progressBox.Suffix = prefix + "reporting on equations generated";
                                    equipmentNodeEquationSupport.ReportOnXslpVariablesEquations(text3 = str + ".Equations.Xslp.html", messageLogCollector.Messages, false);
                                    num += this.LinkTo(report, report2, "Xslp", text3);
                                    this.progressBox.Suffix = prefix + "solving equations";
                                    // The previous logs are removed before solving, so the log
                                    // files that the solution report lists below come from this
                                    // solve.
                                    File.Delete(DBSupport.TemporaryFile("XSLP_Control.log"));
                                    File.Delete(DBSupport.TemporaryFile("xpress.log"));
                                    equipmentNodeEquationSupport.Solve(null);
                                    this.progressBox.Suffix = prefix + "generating algebraic equations";
                                    equipmentNodeEquationSupport.ReportAlgebraicEquations(text3 = str + ".Equations.Algebraic.txt");
                                    num += this.LinkTo(report, report2, "Algebraic", text3);
                                    this.progressBox.Suffix = prefix + "generating solution report";
                                    equipmentNodeEquationSupport.ReportOnSolution(text3 = str + ".Solution.html", messageLogCollector.Messages, false, null, new string[] {
                                        "XSLP control log",
                                        DBSupport.TemporaryFile("XSLP_Control.log"),
                                        "XPress solution log",
                                        DBSupport.TemporaryFile("xpress.log")
                                    });
                                    num += this.LinkTo(report, report2, "Solution", text3);
                                    equipmentNodeEquationSupport.ReSolve(null);
                                    this.progressBox.Suffix = prefix + "saving plant model";
                                    // The saved model is written after ReSolve.
                                    flowsheetModel.Save(text3 = str + ".save.xml", FlowsheetModel.SaveOptions.All);
                                    // The saved model's link is not compared with Reference.
                                    // Instead the next line compares it with the input flowsheet
                                    // as a "Persistence" section, which checks that a load and
                                    // save round trip keeps the file.
                                    this.LinkTo(report, null, "Save", text3);
                                    num += TestSelect.Diff("Persistence", text3, text, report2);
                                    this.progressBox.Suffix = prefix + "generating MPS file";
                                    equipmentNodeEquationSupport.Solver.SaveMpsFile(text3 = str + ".mps");
                                    num += this.LinkTo(report, report2, "MPS text", text3);
                                    this.progressBox.Suffix = prefix + "generating XSLP file";
                                    equipmentNodeEquationSupport.Solver.SaveXslpFile(text3 = str + ".xslp");
                                    // Binary output is linked but never compared.
                                    num += this.LinkTo(report, null, "XSLP binary", text3);
                                    // Equation-build messages are reported as errors for this
                                    // test, each prefixed with the test title.
                                    foreach (string current in messageLogCollector.Messages) {
                                        list.Add(prefix + current);
                                    }
                                } finally {
                                    equipmentNodeEquationSupport.ReleaseSolverAll();
                                }
                                // A second pass on a fresh support object builds in PIMS mode. Its
                                // .pims.mps and .pims.xlp files are neither linked nor compared,
                                // and the .xlp is run through PimsCheckout with OOMF.exe found
                                // relative to the Test folder.
                                equipmentNodeEquationSupport = new EquipmentNodeEquationSupport(flowsheetModel.Root);
                                try {
                                    equipmentNodeEquationSupport.BuildMode = EquipmentNodeEquationSupport.EquationBuildMode.PIMS;
                                    equipmentNodeEquationSupport.Build(null);
                                    equipmentNodeEquationSupport.SaveMpsFile(text3 = str + ".pims.mps");
                                    equipmentNodeEquationSupport.SaveXslpFile(text3 = str + ".pims.xlp");
                                    TestSelect.PimsCheckout(text3, prefix, Path.Combine(this._location, "..\\..\\Refs\\OOMFStandalone\\OOMF.exe"), list);
                                } finally {
                                    equipmentNodeEquationSupport.ReleaseSolverAll();
                                }
                                this.progressBox.Suffix = prefix + "difference report";
                                report2.Save(text3 = str + ".difference.html");
                                // num sums only the compared links, so the Save and Differences
                                // links add nothing. The difference report is saved even when num
                                // is 0, but is linked only when it is not.
                                if (num == 0) {
                                    report.Cell("No differences");
                                } else {
                                    this.LinkTo(report, null, "Differences", text3);
                                }
                            } finally {
                                // Ending the row here keeps the index table well formed when a
                                // step throws. The exception then reaches the catch below, and the
                                // model is disposed either way.
                                report.RowEnd();
                                flowsheetModel.Dispose();
                            }
                            this.progressBox.Suffix = "Completed test.";
                        }
                    } catch (Exception ex) {
                        // A failure is recorded against that file and the loop carries on with the
                        // next ticked file.
                        list.Add(ex.Message + " processing " + this.filesListBox.Items[i].ToString());
                    }
                }
            }
            this.progressBox.Suffix = "Completed.";
            // Covers no ticked files, no title matching the pattern, and a stop before the first
            // file.
            if (!flag) {
                list.Add("No tests executed.");
            }
            report.TableEnd();
            report.SectionEnd();
            report.SectionBegin("Errors");
            if (list.Count > 0) {
                report.BulletBegin();
                foreach (string current2 in list) {
                    report.Item(current2);
                }
                report.BulletEnd();
            } else {
                report.Para("No errors found.");
            }
            report.SectionEnd();
            report.DocumentEnd();
            // Index.html is overwritten on every run.
            report.Save(Path.Combine(this._location, "Index.html"));
            return list;
        }
        /// <summary>
        /// Runs every test that the form ticks by default. DoEvents after Show lets the Shown event
        /// fill and tick the list before Start is clicked, and Start runs the whole set before
        /// Close is clicked.
        /// </summary>
        public static void DoAllTests(IWin32Window parent) {
            using (TestSelect testSelect = new TestSelect()) {
                Application.DoEvents();
                testSelect.Show(parent);
                Application.DoEvents();
                testSelect.startButton.PerformClick();
                Application.DoEvents();
                testSelect.closeButton.PerformClick();
                Application.DoEvents();
            }
        }
        /// <summary>
        /// Runs the ticked tests whose titles match the case-insensitive pattern and returns their
        /// errors without opening the index. Titles use spaces for underscores and a capital first
        /// letter.
        /// </summary>
        public static List<string> DoTestWithErrors(string test) {
            List<string> result;
            using (TestSelect testSelect = new TestSelect()) {
                Application.DoEvents();
                testSelect.Show(null);
                Application.DoEvents();
                // Set directly because RunTests treats a disabled stop button as a stop request
                // and Start's handler is not used here.
                testSelect.stopButton.Enabled = true;
                result = testSelect.RunTests(new Regex(test, RegexOptions.IgnoreCase));
                testSelect.closeButton.PerformClick();
                Application.DoEvents();
            }
            return result;
        }
        /// <summary>
        /// Feeds OOMF a script that loads the xlpadap library, adds the model as block b1, selects
        /// the DMO solver and analyzes degrees of freedom. Any problems found are added to errors
        /// with the test prefix.
        /// </summary>
        private static void PimsCheckout(string xlpFileName, string prefix, string oomfPath, List<string> errors) {
            using (Process process = new Process()) {
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                // OOMF's own folder is added to PATH, and the working directory is the model's
                // folder so the script can name the model by file name alone.
                process.StartInfo.EnvironmentVariables["PATH"] = process.StartInfo.EnvironmentVariables["PATH"] + ";" + Path.GetDirectoryName(oomfPath);
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(xlpFileName);
                process.StartInfo.FileName = oomfPath;
                process.Start();
                process.StandardInput.WriteLine("load lib \"xlpadap\"");
                process.StandardInput.WriteLine("add block b1 as xlpadap(\"model=" + Path.GetFileName(xlpFileName) + "\")");
                process.StandardInput.WriteLine("solver DMO");
                process.StandardInput.WriteLine("analyze dof");
                process.StandardInput.WriteLine("quit");
                // Closing standard input marks the end of the script.
                process.StandardInput.Close();
                // If the process is still running after 10 seconds, the loop below still reads
                // until the output stream ends.
                process.WaitForExit(10000);
                List<string> list = new List<string>();
                while (!process.StandardOutput.EndOfStream) {
                    list.Add(process.StandardOutput.ReadLine());
                }
                bool flag = false;
                // A "problem is square" line, with any whitespace between the words, must appear
                // somewhere in the output, or the matrix is reported as not square.
                Regex regex = new Regex("problem\\s+is\\s+square", RegexOptions.IgnoreCase);
                foreach (string current in list) {
                    if (!flag && regex.IsMatch(current)) {
                        flag = true;
                    }
                    // Only lines that do not start with a space are examined. Any of them that
                    // contains "error" or "fail" in any case is recorded. A line starting "Problem
                    // has" is recorded unless it contains " 0 ", e.g. "Problem has 3 ..." is
                    // flagged and "Problem has 0 ..." passes.
                    if (!current.StartsWith(" ")) {
                        if (current.ToLowerInvariant().Contains("error")) {
                            errors.Add(prefix + current);
                        } else if (current.ToLowerInvariant().Contains("fail")) {
                            errors.Add(prefix + current);
                        } else if (current.StartsWith("Problem has") && !current.Contains(" 0 ")) {
                            errors.Add(prefix + "Non-zero degrees of freedom. " + current);
                        }
                    }
                }
                if (!flag) {
                    errors.Add(prefix + " PIMS matrix not square.");
                }
            }
        }
        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Creates the controls and takes their layout and text from the form's resources. The list
        /// box sorts its items and ticks them on a single click, and the Shown handler that fills
        /// it is attached here.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(TestSelect));
            this.filesListBox = new System.Windows.Forms.CheckedListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.clearButton1 = new System.Windows.Forms.Button();
            this.allButton = new System.Windows.Forms.Button();
            this.startButton = new System.Windows.Forms.Button();
            this.stopButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.progressBox = new ProgressBox();
            base.SuspendLayout();
            componentResourceManager.ApplyResources(this.filesListBox, "filesListBox");
            this.filesListBox.CheckOnClick = true;
            this.filesListBox.FormattingEnabled = true;
            this.filesListBox.Name = "filesListBox";
            this.filesListBox.Sorted = true;
            this.filesListBox.ThreeDCheckBoxes = true;
            componentResourceManager.ApplyResources(this.label1, "label1");
            this.label1.AutoEllipsis = true;
            this.label1.Name = "label1";
            componentResourceManager.ApplyResources(this.clearButton1, "clearButton1");
            this.clearButton1.Name = "clearButton1";
            this.clearButton1.UseVisualStyleBackColor = true;
            this.clearButton1.Click += new System.EventHandler(this.clearButton1_Click);
            componentResourceManager.ApplyResources(this.allButton, "allButton");
            this.allButton.Name = "allButton";
            this.allButton.UseVisualStyleBackColor = true;
            this.allButton.Click += new System.EventHandler(this.allButton_Click);
            componentResourceManager.ApplyResources(this.startButton, "startButton");
            this.startButton.Name = "startButton";
            this.startButton.UseVisualStyleBackColor = true;
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            componentResourceManager.ApplyResources(this.stopButton, "stopButton");
            this.stopButton.Name = "stopButton";
            this.stopButton.UseVisualStyleBackColor = true;
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            componentResourceManager.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            componentResourceManager.ApplyResources(this.progressBox, "progressBox");
            this.progressBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.progressBox.LineColour = System.Drawing.Color.Blue;
            this.progressBox.Name = "progressBox";
            this.progressBox.OverflowColour = System.Drawing.SystemColors.Control;
            this.progressBox.Upper = 0.0;
            componentResourceManager.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.Controls.Add(this.progressBox);
            base.Controls.Add(this.closeButton);
            base.Controls.Add(this.stopButton);
            base.Controls.Add(this.startButton);
            base.Controls.Add(this.allButton);
            base.Controls.Add(this.clearButton1);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.filesListBox);
            base.Name = "TestSelect";
            this.Shown += new System.EventHandler(this.TestSelect_Shown);
            base.ResumeLayout(false);
        }
        /// <summary>
        /// List item that keeps the flowsheet's file name and displays a readable title. That title
        /// is what the list sorts on and what RunTests matches the pattern against.
        /// </summary>
        private class FileName {
            internal string Filename;
            internal string Title;
            internal FileName(string name) {
                this.Filename = name;
                // Drops the 14 characters of ".flowsheet.xml", turns underscores into spaces and
                // capitalizes the first letter, e.g. "crude_feed.flowsheet.xml" becomes "Crude
                // feed". A file named only ".flowsheet.xml" leaves an empty title, and Title[0]
                // then throws.
                this.Title = name.Substring(0, name.Length - 14).Replace('_', ' ');
                this.Title = char.ToUpper(this.Title[0], CultureInfo.CurrentCulture).ToString() + this.Title.Substring(1);
            }
            public override string ToString() {
                return this.Title;
            }
        }
    }
}
