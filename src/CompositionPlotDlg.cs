using System.Windows.Forms;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Modeless window that plots the compositions of the datums given to its
    /// <see cref="CompositionPlot"/>.
    /// </summary>
    public class CompositionPlotDlg : Form
    {
        private CompositionPlotCtrl compositionPlotCtrl1;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositionPlotDlg"/> class.
        /// </summary>
        public CompositionPlotDlg()
        {
            InitializeComponent();
            compositionPlotCtrl1.ComponentList.InitialiseList();
        }

        /// <summary>
        /// Gets the hosted plot, to which the caller hands the datums to show.
        /// </summary>
        public CompositionPlotCtrl CompositionPlot
        {
            get { return compositionPlotCtrl1; }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.compositionPlotCtrl1 = new CompositionPlotCtrl();
            this.SuspendLayout();
            // 
            // compositionPlotCtrl1
            // 
            this.compositionPlotCtrl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.compositionPlotCtrl1.Name = "compositionPlotCtrl1";
            // 
            // CompositionPlotDlg
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(760, 520);
            this.Controls.Add(this.compositionPlotCtrl1);
            this.Name = "CompositionPlotDlg";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Product compositions";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
