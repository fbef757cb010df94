/*
 * User control that edits one stream of a multi-stream splitter: two radio groups choose the split
 * type and the flow value type, and a datum editor shows the stream's datums. SetSplitStream must
 * be called first; it loads the radio buttons and the grid from the stream. After that, each radio
 * change writes straight back to the stream, raises DataChanged and, when a flowsheet model
 * exists, marks the design as changed. The last stream in the node's list is shown with its radio
 * panel and datum editor disabled.
 */
using System;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    public partial class SplitStreamPropertiesCtrl : UserControl
    {
        /// <summary>
        /// Parameterless callback raised whenever this control changes the stream's data.
        /// </summary>
        public delegate void DataChangedHandler();

        private MultiStreamSplitNode _node;
        private SplitterStream _splitStream;
        private bool _isFullDesignMode;
        private DatumCollection _editDatums;
        private DatumChangedHandler _onDatumChanged;
        private DataChangedHandler _dataChanged;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pSplitType;
        private DatumEditorCtrl decDatums;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.RadioButton rbLimited;
        private System.Windows.Forms.RadioButton rbSchedulable;
        private System.Windows.Forms.RadioButton rbFixed;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton rbFixedFlow;
        private System.Windows.Forms.RadioButton rbFixedRatio;
        private System.Windows.Forms.Label lFlowValueType;

        /// <summary>
        /// Initializes a new instance of the <see cref="SplitStreamPropertiesCtrl"/> class.
        /// </summary>
        public SplitStreamPropertiesCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the split stream.
        /// </summary>
        /// <param name="splitStream">The split stream.</param>
        /// <param name="isFullDesignMode">if set to <c>true</c> [is full design mode].</param>
        public virtual void SetSplitStream(SplitterStream splitStream, bool isFullDesignMode)
        {
            if (splitStream == null)
            {
                throw new ArgumentNullException("splitStream");
            }

            _splitStream = splitStream;
            // The stream's node must be a MultiStreamSplitNode, since _node is used in the steps
            // below.
            _node = splitStream.Node as MultiStreamSplitNode;
            _isFullDesignMode = isFullDesignMode;

            // Setting Checked raises CheckedChanged when the state actually changes, so
            // UpdateFlowValueType can run here, write the same value back, raise DataChanged and
            // set IsDesignChanged.
            rbFixed.Checked = _splitStream.SchedulableSplitValue == SplitFlowValueType.Fixed;
            rbSchedulable.Checked = _splitStream.SchedulableSplitValue == SplitFlowValueType.Schedulable;
            rbLimited.Checked = _splitStream.SchedulableSplitValue == SplitFlowValueType.Limited;
            UpdateDatumGrid();

            // The last stream's split settings cannot be edited here; this is the counterpart of
            // EnsureLastStreamFixed in the splitter editor.
            if (_node.SplitStreams.IndexOf(_splitStream) == (_node.SplitStreams.Count - 1))
            {
                pSplitType.Enabled = false;
                decDatums.Enabled = false;
            }
        }

        private void UpdateDatumGrid()
        {
            // Without a flowsheet model the grid stays empty and no datum subscription is made,
            // but the split-type radio buttons are still updated.
            if (_node.FlowsheetModel != null)
            {
                decDatums.FlowsheetModel = _node.FlowsheetModel;
                // Datums are edited against the model's design key.
                decDatums.PrimaryKey = _node.FlowsheetModel.DesignKey;

                _editDatums = _splitStream.Datums;
                decDatums.RootCollection = _editDatums;
                decDatums.ExpandAll();

                _onDatumChanged = Datums_DatumChangedCallback;
                _splitStream.Datums.DatumChangedCallback += _onDatumChanged;
            }

            UpdateButtons();
        }

        private void Datums_DatumChangedCallback(Datum datum, DatumChangedEventArgs e)
        {
            OnDataChanged();
        }

        /// <summary>
        /// Holds a single handler, so assigning a new one replaces any previous handler.
        /// </summary>
        public DataChangedHandler DataChanged
        {
            get { return _dataChanged; }
            set { _dataChanged = value; }
        }

        private void OnDataChanged()
        {
            if (_dataChanged != null)
            {
                _dataChanged.Invoke();
            }
        }

        private void UpdateButtons()
        {
            rbFixedFlow.Checked = _splitStream.SplitterType == SplitType.FixedFlow;
            // Any split type other than FixedFlow is shown as the ratio option.
            rbFixedRatio.Checked = !rbFixedFlow.Checked;

            // The split type can be changed only in full design mode.
            rbFixedFlow.Enabled = rbFixedRatio.Enabled = _isFullDesignMode;
        }

        private void rbFixedFlow_CheckedChanged(object sender, EventArgs e)
        {
            // Both split-type buttons share this handler, so one toggle can call SetSplitterType
            // twice. Each call reads rbFixedFlow, so both calls write the same type.
            SetSplitterType();
        }

        private void SetSplitterType()
        {
            if (rbFixedFlow.Checked)
            {
                _splitStream.SplitterType = SplitType.FixedFlow;
            }
            else
            {
                _splitStream.SplitterType = SplitType.FixedFraction;
            }

            if (_node.FlowsheetModel != null)
            {
                _node.FlowsheetModel.IsDesignChanged = true;
            }

            // UpdateButtons sets the radio buttons to match the type just written, so their
            // Checked values do not change again and the handler is not re-entered.
            UpdateButtons();
            OnDataChanged();
            decDatums.RefreshGrid();
        }

        private void FlowValue_CheckedChanged(object sender, EventArgs e)
        {
            UpdateFlowValueType();
        }

        private void UpdateFlowValueType()
        {
            // Whichever of the three buttons is checked decides the value. If none is checked, the
            // stream keeps its value but a change is still reported.
            if (rbSchedulable.Checked)
            {
                _splitStream.SchedulableSplitValue = SplitFlowValueType.Schedulable;
            }
            else if (rbLimited.Checked)
            {
                _splitStream.SchedulableSplitValue = SplitFlowValueType.Limited;
            }
            else if (rbFixed.Checked)
            {
                _splitStream.SchedulableSplitValue = SplitFlowValueType.Fixed;
            }

            OnDataChanged();
            decDatums.RefreshGrid();
            if (_node.FlowsheetModel != null)
            {
                _node.FlowsheetModel.IsDesignChanged = true;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SplitStreamPropertiesCtrl));
            this.pSplitType = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.rbLimited = new System.Windows.Forms.RadioButton();
            this.rbSchedulable = new System.Windows.Forms.RadioButton();
            this.rbFixed = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rbFixedFlow = new System.Windows.Forms.RadioButton();
            this.rbFixedRatio = new System.Windows.Forms.RadioButton();
            this.lFlowValueType = new System.Windows.Forms.Label();
            this.decDatums = new DatumEditorCtrl();
            this.pSplitType.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pSplitType
            // 
            this.pSplitType.Controls.Add(this.panel2);
            this.pSplitType.Controls.Add(this.panel1);
            this.pSplitType.Controls.Add(this.lFlowValueType);
            resources.ApplyResources(this.pSplitType, "pSplitType");
            this.pSplitType.Name = "pSplitType";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.rbLimited);
            this.panel2.Controls.Add(this.rbSchedulable);
            this.panel2.Controls.Add(this.rbFixed);
            this.panel2.Name = "panel2";
            // 
            // rbLimited
            // 
            resources.ApplyResources(this.rbLimited, "rbLimited");
            this.rbLimited.Name = "rbLimited";
            this.rbLimited.UseVisualStyleBackColor = true;
            this.rbLimited.CheckedChanged += new System.EventHandler(this.FlowValue_CheckedChanged);
            // 
            // rbSchedulable
            // 
            resources.ApplyResources(this.rbSchedulable, "rbSchedulable");
            this.rbSchedulable.Name = "rbSchedulable";
            this.rbSchedulable.UseVisualStyleBackColor = true;
            this.rbSchedulable.CheckedChanged += new System.EventHandler(this.FlowValue_CheckedChanged);
            // 
            // rbFixed
            // 
            resources.ApplyResources(this.rbFixed, "rbFixed");
            this.rbFixed.Checked = true;
            this.rbFixed.Name = "rbFixed";
            this.rbFixed.TabStop = true;
            this.rbFixed.UseVisualStyleBackColor = true;
            this.rbFixed.CheckedChanged += new System.EventHandler(this.FlowValue_CheckedChanged);
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.rbFixedFlow);
            this.panel1.Controls.Add(this.rbFixedRatio);
            this.panel1.Name = "panel1";
            // 
            // rbFixedFlow
            // 
            resources.ApplyResources(this.rbFixedFlow, "rbFixedFlow");
            this.rbFixedFlow.Checked = true;
            this.rbFixedFlow.Name = "rbFixedFlow";
            this.rbFixedFlow.TabStop = true;
            this.rbFixedFlow.UseVisualStyleBackColor = true;
            this.rbFixedFlow.CheckedChanged += new System.EventHandler(this.rbFixedFlow_CheckedChanged);
            // 
            // rbFixedRatio
            // 
            resources.ApplyResources(this.rbFixedRatio, "rbFixedRatio");
            this.rbFixedRatio.Name = "rbFixedRatio";
            this.rbFixedRatio.UseVisualStyleBackColor = true;
            this.rbFixedRatio.CheckedChanged += new System.EventHandler(this.rbFixedFlow_CheckedChanged);
            // 
            // lFlowValueType
            // 
            resources.ApplyResources(this.lFlowValueType, "lFlowValueType");
            this.lFlowValueType.Name = "lFlowValueType";
            // 
            // decDatums
            // 
            this.decDatums.CurrentDisplayMode = DisplayMode.Edit;
            this.decDatums.CurrentEditMode = EditModes.Design;
            resources.ApplyResources(this.decDatums, "decDatums");
            this.decDatums.Filter = EditorFilter.All;
            this.decDatums.FlowsheetModel = null;
            this.decDatums.MultiKey = false;
            this.decDatums.Name = "decDatums";
            this.decDatums.PrimaryKey = null;
            this.decDatums.RootCollection = null;
            this.decDatums.SelectedKey = null;
            // 
            // SplitStreamPropertiesCtrl
            // 
            this.Controls.Add(this.decDatums);
            this.Controls.Add(this.pSplitType);
            this.Name = "SplitStreamPropertiesCtrl";
            resources.ApplyResources(this, "$this");
            this.pSplitType.ResumeLayout(false);
            this.pSplitType.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
