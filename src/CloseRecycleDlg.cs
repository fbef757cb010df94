/*
 * Runs the iterative convergence of recycle streams in a flowsheet model, both from a Windows
 * Forms dialog and from static calls without a UI. ShowDialog copies the model's PlantSettings
 * into the controls, clears the recycle estimated flows before and after, and restores the model's
 * CurrentKey when the dialog ends. The Run button and the public CloseRecycles overloads both go
 * through InternalCloseRecycles. Each pass of that loop picks a damping factor, calls the model's
 * CloseRecycles and Simulate, and measures the largest recycle error. The loop stops on
 * convergence, on a failed simulation, or at the iteration limit. Editing a control writes the
 * value straight back into PlantSettings and resets Run so the next press starts afresh.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Forms;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths;


namespace BelneLia.Ethylene.Downstream
{
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class CloseRecycleDlg: Form
    {
        #pragma warning disable DE0006    // avoid warnings for this class

        #region Construction
        public CloseRecycleDlg()
        {
            InitializeComponent();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Assigning control values raises their ValueChanged and CheckedChanged handlers, which
        /// write back into PlantSettings through _flowsheetModel, so the field must be set first.
        /// Convergence is stored as a fraction and shown as a percent, so 0.001 appears as 0.1.
        /// NumericUpDown throws if a stored value lies outside a control's Minimum–Maximum range;
        /// iterations, for example, must lie between 1 and 50.
        /// </summary>
        public void SetModel(FlowsheetModel model)
        {
            _flowsheetModel = model;
            nudIterations.Value = _flowsheetModel.PlantSettings.CloseRecyclesIterations;
            nudConvergence.Value = (decimal)(100.0 * _flowsheetModel.PlantSettings.CloseRecyclesConvergence);
            nudDamping.Value = (decimal)_flowsheetModel.PlantSettings.CloseRecyclesDamping;
            cbRenormalise.Checked = _flowsheetModel.PlantSettings.CloseRecyclesRenormalise;
            // The inner assignment sets rbNested from the setting, and its result is negated for
            // rbSimultaneous, so exactly one of the two is checked.
            rbSimultaneous.Checked = !(rbNested.Checked = _flowsheetModel.PlantSettings.NestedInternalRecycles);
        }
        #endregion

        #region ShowDialog
        public static DialogResult ShowDialog(IWin32Window parent, FlowsheetModel flowsheetModel)
        {
            if (flowsheetModel == null)
            {
                throw new ArgumentNullException("flowsheetModel");
            }
            return ShowDialog(parent, flowsheetModel, flowsheetModel.CurrentKey);
        }

        /// <summary>
        /// The model's CurrentKey is saved before the dialog and restored in finally, even if
        /// SetModel or the dialog throws. The chosen key is only applied in the Shown handler.
        /// Recycle records are cleared on entry and again on exit, so estimates built up across
        /// Continue presses never outlive the dialog.
        /// </summary>
        public static DialogResult ShowDialog(IWin32Window parent, FlowsheetModel flowsheetModel, object key)
        {
            if (flowsheetModel == null)
            {
                throw new ArgumentNullException("flowsheetModel");
            }
            ClearRecycleFlowRecord(flowsheetModel);
            using (CloseRecycleDlg dlg = new CloseRecycleDlg())
            {
                object currentKey = flowsheetModel.CurrentKey;
                try
                {
                    dlg._key = key;
                    try
                    {
                        dlg.SetModel(flowsheetModel);
                        dlg.ShowDialog(parent);
                    }
                    finally
                    {
                        ClearRecycleFlowRecord(flowsheetModel);
                    }
                }
                finally
                {
                    flowsheetModel.CurrentKey = currentKey;
                }
                // OK means at least one run reached the end of InternalCloseRecycles without
                // throwing, whichever button closed the form.
                return dlg._fClosed ? DialogResult.OK : DialogResult.Cancel;
            }
        }

        void bRun_Click(object sender, EventArgs e)
        {
            RunSimulations();
        }

        /// <summary>
        /// The first press, or the first press after a parameter edit, clears the log and the
        /// iteration count. Continue presses keep adding to _count, so numbering carries on. This
        /// calls InternalCloseRecycles directly rather than CloseRecycles, so recycle estimates are
        /// not cleared between presses.
        /// </summary>
        private void RunSimulations()
        {
            bool canContinue = true;
            string exceptionMsg = "";
            double convergenceError = 0.0;

            try
            {
                if (!_continue)
                {
                    lbLog.Items.Clear();
                    _count = 0;
                }
                tbResult.Text = Downstream.Properties.Resources.Simulating;
                bClose.Enabled = false;
                string resultTxt;
                InternalCloseRecycles(_flowsheetModel, lbLog, null, ref _count, ref canContinue, ref exceptionMsg, ref convergenceError, out resultTxt);
                _fClosed = true;
                tbResult.Text = resultTxt;
                bRun.Text = Downstream.Properties.Resources.Continue;
                // canContinue is still true only if the iteration limit was reached without
                // converging and without a fatal error, so Run stays enabled as Continue.
                bRun.Enabled = canContinue;
                _continue = true;
                if (canContinue)
                {
                    // In that case resultTxt is empty and is replaced by the limit message, which
                    // shows the last error as a percent (0.0025 shows as 0.25).
                    tbResult.Text = String.Format(CultureInfo.CurrentCulture, Downstream.Properties.Resources.IterationLimitReached, 100.0 * convergenceError);
                }
            }
            catch (Exception ex)
            {
                // Reached only by exceptions the inner catches do not handle, such as one from the
                // model's CloseRecycles; after that, Run cannot be pressed again.
                bRun.Enabled = false;
                tbResult.Text = String.Format(CultureInfo.CurrentCulture, Downstream.Properties.Resources.UnexpectedError, ex.Message);
            }
            finally
            {
                bClose.Enabled = true;
            }
        }
        #endregion

        #region Open and Close Recycles
        /// <summary>
        /// This overload is for callers without a UI: there is no log box, the count starts at
        /// zero, and the text outputs are discarded.
        /// </summary>
        public static MessageType CloseRecycles(FlowsheetModel flowsheetModel, EquipmentNodeErrorDelegate errors)
        {
            int iterationCount = 0;
            bool canContinue = true;
            double convergenceError = 0.0;
            string exceptionMsg = "";
            string resultTxt;
            return CloseRecycles(flowsheetModel, null, errors, ref iterationCount, ref canContinue, ref exceptionMsg, ref convergenceError, out resultTxt);
        }

        /// <summary>
        /// Does nothing unless the root is a valid subflowsheet. Among the root's feed nodes, only
        /// RecycleStreamNode instances have their estimated composition flow set to null.
        /// </summary>
        private static void ClearRecycleFlowRecord(FlowsheetModel flowsheetModel)
        {
            if (flowsheetModel.Root.IsValidSubFlowsheet)
            {
                foreach (FeedNodeBase feedNode in flowsheetModel.Root.FeedNodes)
                {
                    RecycleStreamNode recycleNode;
                    if ((recycleNode = feedNode as RecycleStreamNode) != null)
                    {
                        recycleNode.RecycleEstimatedCompositionFlow = null;
                    }
                }
            }
        }

        /// <summary>
        /// The clears before and after make every call start with no stored estimate and leave none
        /// behind, even when the loop throws.
        /// </summary>
        public static MessageType CloseRecycles(FlowsheetModel flowsheetModel, ListBox logBox, EquipmentNodeErrorDelegate errors, ref int totalCount,
            ref bool canContinue, ref string exceptionMsg, ref double convergenceError, out string resultTxt)
        {
            if (flowsheetModel == null)
            {
                throw new ArgumentNullException("flowsheetModel");
            }
            try
            {
                ClearRecycleFlowRecord(flowsheetModel);
                return InternalCloseRecycles(flowsheetModel, logBox, errors, ref totalCount, ref canContinue, ref exceptionMsg, ref convergenceError, out resultTxt);
            }
            finally
            {
                ClearRecycleFlowRecord(flowsheetModel);
            }
        }

        private static MessageType InternalCloseRecycles(FlowsheetModel flowsheetModel, ListBox logBox, EquipmentNodeErrorDelegate errors, ref int totalCount,
            ref bool canContinue, ref string exceptionMsg, ref double convergenceError, out string resultTxt)
        {
            //
            // Main recycle convergence loop
            //
            MessageType msgType = 0;
            ErrorCollection errorList = null;
            resultTxt = "";
            int maxIterations = flowsheetModel.PlantSettings.CloseRecyclesIterations;
            double convergence = flowsheetModel.PlantSettings.CloseRecyclesConvergence;
            double gain = flowsheetModel.PlantSettings.CloseRecyclesDamping;
            // Pass i writes lastErrors[i] and lastErrors[i + 1] by ref, so the array needs one
            // slot more than the iteration count.
            double[] lastErrors = new double[maxIterations + 1];
            for (int iterations = 0; iterations < maxIterations; ++iterations)
            {
                msgType = 0;
                try
                {
                    ++totalCount;
                    if (logBox != null)
                    {
                        logBox.Items.Add(String.Format(CultureInfo.CurrentCulture, Downstream.Properties.Resources.Iteration, totalCount));
                    }

                    // Calculate new damping coefficient
                    double dampingFactor = 1.0;
                    // This branch runs only on passes 2, 5, 8 and so on, so indices i-2 to i are
                    // always valid. For example, with errors 0.4, 0.2 and 0.1, delta1 = -0.2 and
                    // contraction = 0.5. With a gain of 0.5, the factor is 1 + 0.5·0.5/0.5 = 1.5.
                    // The two guards skip the update when either divisor is within the convergence
                    // tolerance; on all other passes the factor stays at 1.0.
                    if (iterations % 3 == 2)  // every third iteration
                    {
                        double delta1 = lastErrors[iterations - 1] - lastErrors[iterations - 2];
                        if (Math.Abs(delta1) > convergence)
                        {
                            double contraction = (lastErrors[iterations] - lastErrors[iterations - 1]) / delta1;
                            if (Math.Abs(1.0 - contraction) > convergence)
                            {
                                dampingFactor = 1.0 + gain * contraction / (1.0 - contraction);
                            }
                        }
                    }

                    // Recycle estimator
                    flowsheetModel.CloseRecycles(dampingFactor);

                    // Simulate for new estimate
                    errorList = new ErrorCollection();
                    try
                    {
                        msgType = EquipmentNodeBase.CombineErrors(msgType, flowsheetModel.Simulate(errorList.EquipmentNodeErrorDelegate));
                        // convergenceError is updated only if Simulate returns normally; after an
                        // exception it keeps the previous pass's value.
                        convergenceError = flowsheetModel.MaxRecycleError(errorList.EquipmentNodeErrorDelegate, ref lastErrors[iterations], ref lastErrors[iterations + 1]);
                    }
                    catch (SimulationException smex)
                    {
                        exceptionMsg = String.Format(CultureInfo.CurrentCulture, Downstream.Properties.Resources.SimulationFailed, smex.Message);
                        // A SimulationException carries the equipment node, which is passed with
                        // the message; other exceptions report no node.
                        errorList.EquipmentNodeErrorDelegate((MessageType)SimulatorMessageType.Error, exceptionMsg, smex.EquipmentNode);
                        resultTxt = exceptionMsg + "\r\n" + Downstream.Properties.Resources.CannotContinue;
                        canContinue = false;  // fatal error
                        msgType = EquipmentNodeBase.CombineErrors(msgType, (MessageType)SimulatorMessageType.Error);
                    }
                    catch (Exception ex)
                    {
                        exceptionMsg = String.Format(CultureInfo.CurrentCulture, Downstream.Properties.Resources.SimulationFailed, ex.Message);
                        errorList.EquipmentNodeErrorDelegate((MessageType)SimulatorMessageType.Error, exceptionMsg, null);
                        resultTxt = exceptionMsg + "\r\n" + Downstream.Properties.Resources.CannotContinue;
                        canContinue = false;  // fatal error
                        msgType = EquipmentNodeBase.CombineErrors(msgType, (MessageType)SimulatorMessageType.Error);
                    }
                    finally
                    {
                        // Runs even after a caught failure, so the messages of the failing pass
                        // still reach the log.
                        if (logBox != null)
                        {
                            foreach (object o in errorList)
                            {
                                logBox.Items.Add(o);
                            }
                        }
                    }
                }
                finally
                {
                    // This check sits in finally so it also runs after a caught failure. In that
                    // case canContinue is already false, so a fatal pass is never reported as
                    // converged.
                    if (canContinue && convergenceError < convergence)
                    {
                        resultTxt = Downstream.Properties.Resources.RecyclesConverged;
                        canContinue = false;  // converged
                    }
                    if (logBox != null)
                    {
                        logBox.Items.Add("");
                    }
                }
                // The loop ends on convergence or a fatal error; at the iteration limit it falls
                // through with canContinue still true.
                if (!canContinue)
                {
                    break;
                }
            }
            //
            // Reporting
            //
            if (errors != null && errorList != null)
            {
                // Only the last pass's errors are replayed to the caller. Earlier passes' messages
                // appear only in the log box.
                errorList.Replay(errors);
            }
            // The returned message type also reflects only the last pass.
            return msgType;
        }
        #endregion

        void CloseRecycleDlg_Shown(object sender, EventArgs e)
        {
            _flowsheetModel.CurrentKey = _key;
        }

        void nudIterations_ValueChanged(object sender, EventArgs e)
        {
            _flowsheetModel.PlantSettings.CloseRecyclesIterations = (int)nudIterations.Value;
            ParameterChanged();
        }

        /// <summary>
        /// The next Run clears the log and restarts the count. Recycle estimates from earlier runs
        /// are not cleared here.
        /// </summary>
        private void ParameterChanged()
        {
            bRun.Enabled = true;
            bRun.Text = Downstream.Properties.Resources.Start;
            _continue = false;
        }

        private void nudConvergence_ValueChanged(object sender, EventArgs e)
        {
            // Converts the displayed percent back to a fraction, so 0.1 becomes 0.001.
            _flowsheetModel.PlantSettings.CloseRecyclesConvergence = (double)nudConvergence.Value / 100.0;
            ParameterChanged();
        }

        private void nudDamping_ValueChanged(object sender, EventArgs e)
        {
            _flowsheetModel.PlantSettings.CloseRecyclesDamping = (double)nudDamping.Value;
            ParameterChanged();
        }

        private void cbRenormalise_CheckedChanged(object sender, EventArgs e)
        {
            _flowsheetModel.PlantSettings.CloseRecyclesRenormalise = cbRenormalise.Checked;
            ParameterChanged();
        }

        private void rbNested_CheckedChanged(object sender, EventArgs e)
        {
            _flowsheetModel.PlantSettings.NestedInternalRecycles = rbNested.Checked;
            ParameterChanged();
        }

        #region Designer Code

        /// <summary>
        /// _fClosed is set once a run completes. _continue makes the next Run keep the log and
        /// count. _key is the CurrentKey to apply once the form is shown.
        /// </summary>
        bool _fClosed, _continue;
        FlowsheetModel _flowsheetModel;
        int _count;
        object _key;

        /// <summary>
        /// Disposes the designer container, then the form, which disposes its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel pBottom;
        private System.Windows.Forms.GroupBox gbParameters;
        private System.Windows.Forms.GroupBox gbLog;
        private System.Windows.Forms.ListBox lbLog;
        private System.Windows.Forms.Button bRun;
        private System.Windows.Forms.Button bClose;
        private System.Windows.Forms.TextBox tbResult;
        private System.Windows.Forms.Label lPercent;
        private System.Windows.Forms.NumericUpDown nudConvergence;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown nudIterations;
        private System.Windows.Forms.Label lMaxIterations;
        private System.Windows.Forms.NumericUpDown nudDamping;
        private System.Windows.Forms.Label lDamping;
        private System.Windows.Forms.CheckBox cbRenormalise;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton rbSimultaneous;
        private System.Windows.Forms.RadioButton rbNested;
        private System.Windows.Forms.Label lInternalRecycleSolve;

        
        #region Windows Form Designer generated code

        /// <summary>
        /// Each control's initial value is set before its change handler is attached. Because of
        /// that order, building the form never calls a handler while _flowsheetModel is still null.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CloseRecycleDlg));
            this.pBottom = new System.Windows.Forms.Panel();
            this.tbResult = new System.Windows.Forms.TextBox();
            this.bRun = new System.Windows.Forms.Button();
            this.bClose = new System.Windows.Forms.Button();
            this.gbParameters = new System.Windows.Forms.GroupBox();
            this.cbRenormalise = new System.Windows.Forms.CheckBox();
            this.nudDamping = new System.Windows.Forms.NumericUpDown();
            this.lDamping = new System.Windows.Forms.Label();
            this.lPercent = new System.Windows.Forms.Label();
            this.nudConvergence = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.nudIterations = new System.Windows.Forms.NumericUpDown();
            this.lMaxIterations = new System.Windows.Forms.Label();
            this.gbLog = new System.Windows.Forms.GroupBox();
            this.lbLog = new System.Windows.Forms.ListBox();
            this.lInternalRecycleSolve = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rbNested = new System.Windows.Forms.RadioButton();
            this.rbSimultaneous = new System.Windows.Forms.RadioButton();
            this.pBottom.SuspendLayout();
            this.gbParameters.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudDamping)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudConvergence)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudIterations)).BeginInit();
            this.gbLog.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pBottom
            // 
            this.pBottom.Controls.Add(this.tbResult);
            this.pBottom.Controls.Add(this.bRun);
            this.pBottom.Controls.Add(this.bClose);
            resources.ApplyResources(this.pBottom, "pBottom");
            this.pBottom.Name = "pBottom";
            // 
            // tbResult
            // 
            this.tbResult.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.tbResult, "tbResult");
            this.tbResult.Name = "tbResult";
            this.tbResult.ReadOnly = true;
            // 
            // bRun
            // 
            resources.ApplyResources(this.bRun, "bRun");
            this.bRun.Name = "bRun";
            this.bRun.UseVisualStyleBackColor = true;
            this.bRun.Click += new System.EventHandler(this.bRun_Click);
            // 
            // bClose
            // 
            this.bClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.bClose, "bClose");
            this.bClose.Name = "bClose";
            this.bClose.UseVisualStyleBackColor = true;
            // 
            // gbParameters
            // 
            this.gbParameters.Controls.Add(this.panel1);
            this.gbParameters.Controls.Add(this.lInternalRecycleSolve);
            this.gbParameters.Controls.Add(this.cbRenormalise);
            this.gbParameters.Controls.Add(this.nudDamping);
            this.gbParameters.Controls.Add(this.lDamping);
            this.gbParameters.Controls.Add(this.lPercent);
            this.gbParameters.Controls.Add(this.nudConvergence);
            this.gbParameters.Controls.Add(this.label1);
            this.gbParameters.Controls.Add(this.nudIterations);
            this.gbParameters.Controls.Add(this.lMaxIterations);
            resources.ApplyResources(this.gbParameters, "gbParameters");
            this.gbParameters.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.gbParameters.Name = "gbParameters";
            this.gbParameters.TabStop = false;
            // 
            // cbRenormalise
            // 
            resources.ApplyResources(this.cbRenormalise, "cbRenormalise");
            this.cbRenormalise.Name = "cbRenormalise";
            this.cbRenormalise.UseVisualStyleBackColor = true;
            this.cbRenormalise.CheckedChanged += new System.EventHandler(this.cbRenormalise_CheckedChanged);
            // 
            // nudDamping
            // 
            this.nudDamping.DecimalPlaces = 2;
            this.nudDamping.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            resources.ApplyResources(this.nudDamping, "nudDamping");
            this.nudDamping.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudDamping.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudDamping.Name = "nudDamping";
            this.nudDamping.Value = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this.nudDamping.ValueChanged += new System.EventHandler(this.nudDamping_ValueChanged);
            // 
            // lDamping
            // 
            resources.ApplyResources(this.lDamping, "lDamping");
            this.lDamping.Name = "lDamping";
            // 
            // lPercent
            // 
            resources.ApplyResources(this.lPercent, "lPercent");
            this.lPercent.Name = "lPercent";
            // 
            // nudConvergence
            // 
            this.nudConvergence.DecimalPlaces = 4;
            this.nudConvergence.Increment = new decimal(new int[] {
            2,
            0,
            0,
            262144});
            resources.ApplyResources(this.nudConvergence, "nudConvergence");
            this.nudConvergence.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudConvergence.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            262144});
            this.nudConvergence.Name = "nudConvergence";
            this.nudConvergence.Value = new decimal(new int[] {
            1,
            0,
            0,
            196608});
            this.nudConvergence.ValueChanged += new System.EventHandler(this.nudConvergence_ValueChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // nudIterations
            // 
            resources.ApplyResources(this.nudIterations, "nudIterations");
            this.nudIterations.Maximum = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.nudIterations.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudIterations.Name = "nudIterations";
            this.nudIterations.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudIterations.ValueChanged += new System.EventHandler(this.nudIterations_ValueChanged);
            // 
            // lMaxIterations
            // 
            resources.ApplyResources(this.lMaxIterations, "lMaxIterations");
            this.lMaxIterations.Name = "lMaxIterations";
            // 
            // gbLog
            // 
            this.gbLog.Controls.Add(this.lbLog);
            resources.ApplyResources(this.gbLog, "gbLog");
            this.gbLog.Name = "gbLog";
            this.gbLog.TabStop = false;
            // 
            // lbLog
            // 
            this.lbLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.lbLog, "lbLog");
            this.lbLog.FormattingEnabled = true;
            this.lbLog.Name = "lbLog";
            this.lbLog.SelectionMode = System.Windows.Forms.SelectionMode.None;
            // 
            // lInternalRecycleSolve
            // 
            resources.ApplyResources(this.lInternalRecycleSolve, "lInternalRecycleSolve");
            this.lInternalRecycleSolve.Name = "lInternalRecycleSolve";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rbSimultaneous);
            this.panel1.Controls.Add(this.rbNested);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // rbNested
            // 
            resources.ApplyResources(this.rbNested, "rbNested");
            this.rbNested.Checked = true;
            this.rbNested.Name = "rbNested";
            this.rbNested.TabStop = true;
            this.rbNested.UseVisualStyleBackColor = true;
            this.rbNested.CheckedChanged += new System.EventHandler(this.rbNested_CheckedChanged);
            // 
            // rbSimultaneous
            // 
            resources.ApplyResources(this.rbSimultaneous, "rbSimultaneous");
            this.rbSimultaneous.Name = "rbSimultaneous";
            this.rbSimultaneous.UseVisualStyleBackColor = true;
            // 
            // CloseRecycleDlg
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbLog);
            this.Controls.Add(this.gbParameters);
            this.Controls.Add(this.pBottom);
            this.Name = "CloseRecycleDlg";
            this.Shown += new System.EventHandler(this.CloseRecycleDlg_Shown);
            this.pBottom.ResumeLayout(false);
            this.pBottom.PerformLayout();
            this.gbParameters.ResumeLayout(false);
            this.gbParameters.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudDamping)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudConvergence)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudIterations)).EndInit();
            this.gbLog.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
