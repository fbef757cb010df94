/*
 * Shows several limit reviews in one window, each on its own tab, with a Close button below them.
 */
using System;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Furnace
{
    /// <summary>
    /// The limits review window: one tab for each limit review added, the newest selected.
    /// </summary>
    public class FurnaceLimitReview : Form
    {
        private TabControl tabControl;
        private Panel buttonPanel;
        private Button bClose;

        public FurnaceLimitReview()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Whether any review holds a line to show.
        /// </summary>
        public bool AnythingToShow
        {
            get
            {
                // Checks the controls on every tab and stops at the first review whose list holds
                // an item; a window with no tabs gives false.
                foreach (TabPage page in tabControl.TabPages)
                {
                    foreach (Control control in page.Controls)
                    {
                        LimitReviewControl review = control as LimitReviewControl;
                        if (review != null && review.ListView.Items.Count > 0)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Adds a review on a new tab with the given caption and selects it.
        /// </summary>
        public void AddControlTab(LimitReviewControl control, string caption)
        {
            TabPage page = new TabPage(caption);
            control.Dock = DockStyle.Fill;
            page.Controls.Add(control);
            tabControl.TabPages.Add(page);
            tabControl.SelectedTab = page;
            // A width of -2 makes the ListView size each column to fit its header and contents.
            foreach (ColumnHeader column in control.ListView.Columns)
                column.Width = -2;
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// The tab control is added before the button panel, so the panel, later in the collection,
        /// is docked to the bottom first and the tabs fill the rest; CancelButton lets Escape close
        /// the window too.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.bClose = new System.Windows.Forms.Button();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Name = "tabControl";
            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.bClose);
            this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new System.Drawing.Size(760, 36);
            // 
            // bClose
            // 
            this.bClose.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.bClose.Location = new System.Drawing.Point(676, 6);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(75, 23);
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // FurnaceLimitReview
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bClose;
            this.ClientSize = new System.Drawing.Size(760, 480);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.buttonPanel);
            this.Name = "FurnaceLimitReview";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Plant limits review";
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
