using System;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    /// <summary>
    /// Editor of the feed and recycle stream nodes of the furnace bank and of the yield node: their
    /// design datums (estimated flow and composition, limits and costs; yields and their scaling)
    /// in a datum grid.
    /// </summary>
    public class StreamNodeProperties : BaseProperties
    {
        private DatumCollection _editDatums;
        private DatumChangedHandler _datumChangedHandler;
        private DatumEditorCtrl decDatums;

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamNodeProperties"/> class.
        /// </summary>
        public StreamNodeProperties()
        {
            InitializeComponent();
            this.decDatums.Filter = EditorFilter.DesignTime | EditorFilter.Intermediate;
        }

        /// <summary>
        /// Shows the node's name, description and design datums.
        /// </summary>
        /// <param name="node">The feed, recycle stream or yield node.</param>
        public new void SetEquipment(EquipmentNodeBase node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            base.SetEquipment(node);
            this.UpdateDatumGrid();
        }

        private void UpdateDatumGrid()
        {
            if (this.Node.FlowsheetModel != null)
            {
                this.decDatums.FlowsheetModel = this.Node.FlowsheetModel;
                this.decDatums.PrimaryKey = this.Node.FlowsheetModel.DesignKey;
                this._editDatums = this.Node.Datums;
                this.decDatums.RootCollection = this._editDatums;
                this._datumChangedHandler = new DatumChangedHandler(this.Datums_ValueChangedCallback);
                this._editDatums.DatumChangedCallback += this._datumChangedHandler;
            }
        }

        private void Datums_ValueChangedCallback(Datum datum, DatumChangedEventArgs e)
        {
            if (this.DatumChangeRequiresUpdate(e))
            {
                this.DoFlowsheetNeedsUpdating();
            }
        }

        /// <summary>
        /// Detaches the datum handler.
        /// </summary>
        protected override void Clear()
        {
            if (this._editDatums != null && this._datumChangedHandler != null)
            {
                this._editDatums.DatumChangedCallback -= this._datumChangedHandler;
            }

            this._editDatums = null;
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.decDatums = new DatumEditorCtrl();
            this.SuspendLayout();
            // 
            // decDatums
            // 
            this.decDatums.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.decDatums.CurrentDisplayMode = DisplayMode.Edit;
            this.decDatums.CurrentEditMode = EditModes.Design;
            this.decDatums.FlowsheetModel = null;
            this.decDatums.Location = new System.Drawing.Point(3, 54);
            this.decDatums.MultiKey = false;
            this.decDatums.Name = "decDatums";
            this.decDatums.PrimaryKey = null;
            this.decDatums.RootCollection = null;
            this.decDatums.SelectedKey = null;
            this.decDatums.Size = new System.Drawing.Size(494, 330);
            // 
            // StreamNodeProperties
            // 
            this.Controls.Add(this.decDatums);
            this.Name = "StreamNodeProperties";
            this.Size = new System.Drawing.Size(500, 457);
            this.Controls.SetChildIndex(this.decDatums, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
