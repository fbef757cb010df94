/*
 * Hosts a panel with two plot tabs: one for single-value parameters and one for list (composition)
 * parameters. The path-list overload resolves each path to a datum and passes the result to the
 * datum overload, which sets both plot controls and shows only the tabs whose kind of datum is
 * present. The name-based overload looks up a stored path list by name and takes the same route.
 * The flowsheet kept by the datum overload is later used by the remove button to delete the shown
 * plot list from the public or private plots.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.XPath;

using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Downstream.Properties;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	public class ParamPlotsCtrl : UserControl
	{
		#region Constructor/Destructor
		public ParamPlotsCtrl()
		{
			InitializeComponent();
            // The remove button is shown only once a named path list is plotted, so it starts
            // hidden.
            bRemove.Visible = false;
        }
		#endregion Constructor/Destructor

		#region Properties

        public DatumPlotCtrl ScalarPlot
        {
            get { return dpcScalarPlot; }
        }

        public CompositionPlotCtrl ComponentPlot
        {
            get { return cpcListPlot; }
        }
        #endregion Properties

        #region Methods

        public void SetPlotData(KeyCollection keys, DatumCollection datums, FlowsheetModel flowsheet)
        {
            ScalarPlot.Keys = keys;
            ScalarPlot.Datums = datums;
            ComponentPlot.SetDatums(datums, keys);
            _flowsheetModel = flowsheet;
            // Tabs are removed and then re-added only for the kinds of datum present, so a
            // collection with no parameters hides the tab control entirely.
            // Hidden first: Mono's TabControl throws when a page that holds the focus is cleared.
            tcPlots.Visible = false;
            tcPlots.TabPages.Clear();

            bool hasScalar = false;
            bool hasComponents = false;
            if (datums!=null)
                DatumsHasComponentsOrScalar(datums, out hasComponents, out hasScalar);
            if (hasScalar)
                tcPlots.TabPages.Add(tpScalarPlot);
            if (hasComponents)
                tcPlots.TabPages.Add(tpListPlot);
            tcPlots.Visible = tcPlots.TabCount > 0;
        }

        /// <summary>
        /// Walks the collection recursively, so parameters inside nested collections count too. A
        /// parameter whose type carries the List flag counts as a component; any other parameter
        /// counts as scalar. The loop stops early once both kinds are found.
        /// </summary>
        private void DatumsHasComponentsOrScalar(DatumCollection datums, out bool hasComponents, out bool hasScalar)
        {
            hasScalar = false;
            hasComponents = false;
            if (datums == null)
                return;
            foreach (Datum d in datums.DatumList)
            {
                if (d is BaseParameterDatum)
                {
                    if ( (d.TypeOfDatum & DatumType.List) == DatumType.List)
                        hasComponents = true;
                    else
                        hasScalar = true;
                }
                else
                {
                    DatumCollection dc = d as DatumCollection;
                    if (dc != null)
                    {
                        bool subComponents, subScalar;
                        DatumsHasComponentsOrScalar(dc, out subComponents, out subScalar);
                        hasComponents |= subComponents;
                        hasScalar |= subScalar;
                    }
                }
                if ( hasScalar && hasComponents )
                    break;
            }
        }

        /// <summary>
        /// Lookup order is standard, then public, then private plots, and the first match wins. A
        /// name held in both public and private uses the public list. An unknown name returns
        /// without changing the current plots.
        /// </summary>
        public void SetPlotData(KeyCollection keys, string plotViewName, FlowsheetModel flowsheet)
        {
            if (flowsheet == null)
                throw new ArgumentNullException("flowsheet");
            PlotDictionary dict = flowsheet.StandardPlots.ContainsKey(plotViewName) ? flowsheet.StandardPlots :
                                    (flowsheet.PublicPlots.ContainsKey(plotViewName) ? flowsheet.PublicPlots :
                                    (flowsheet.PrivatePlots.ContainsKey(plotViewName) ? flowsheet.PrivatePlots : null));
            if (dict == null)
                return;
            SetPlotData(keys, dict[plotViewName], flowsheet);
        }

        /// <summary>
        /// Builds a temporary collection from the flowsheet's full datum set and adds one datum per
        /// path, in list order.
        /// </summary>
        public void SetPlotData(KeyCollection keys, PathCollection pathList, FlowsheetModel flowsheet)
        {
            if (pathList == null)
                return;
            DatumCollection datums = new DatumCollection("plotView", pathList.Name, 
                                                                pathList.Name, null, flowsheet);
            DatumCollection connectedList = datums.FlowsheetModel.AllDatums;
            try
            {
                foreach (string path in pathList)
                {
                    datums.AddDatum(ParameterDatumSupport.GetDatumFromPath(path, connectedList) );
                }
                SetPlotData(keys, datums, flowsheet);
                // Shows the remove button and hides the close panel in one statement, because the
                // assignment's value is true.
                pClosePlots.Visible = !(bRemove.Visible = true);
                bRemove.Tag = pathList;
                // Standard plots cannot be removed, so the button is disabled when this list is
                // one of them.
                bRemove.Enabled = !flowsheet.StandardPlots.ContainsValue(pathList);
                // Lumped mode fills the component list from the lumping list; every other mode
                // uses the default list.
                switch (flowsheet.CompositionMode)
                {
                    case CompositionMode.Lumped:
                        ComponentPlot.ComponentList.InitialiseList(ComponentList.LumpingList);
                        break;
                    default:
                        ComponentPlot.ComponentList.InitialiseList();
                        break;
                }

            }
            finally
            {
                // The flowsheet's full datum set is cleared in the finally block, whether or not
                // building and plotting succeeded.
                connectedList.ClearAllDatums();
            }
        }

        /// <summary>
        /// The list to delete comes from the button's Tag, which the path-list overload sets. It is
        /// removed by name from the public plots if present there, otherwise from the private
        /// plots. The button is then disabled, even when the list was in neither.
        /// </summary>
        private void bRemove_Click(object sender, EventArgs e)
        {
            PathCollection pathList = (sender as Button).Tag as PathCollection;
            if (_flowsheetModel.PublicPlots.ContainsValue(pathList))
                _flowsheetModel.PublicPlots.Remove(pathList.Name);               
            else if (_flowsheetModel.PrivatePlots.ContainsValue(pathList))
                _flowsheetModel.PrivatePlots.Remove(pathList.Name);
            bRemove.Enabled = false;
        }

        /// <summary>
        /// Opens a sizable 600 by 500 window centred on and owned by the parent, filled with a new
        /// control for the given list. It uses Show, not ShowDialog, so it is modeless.
        /// </summary>
        internal static void ShowDialog(Form parent, KeyCollection keys, PathCollection pathList, FlowsheetModel flowsheetModel)
        {
            Form dlgPlotter = new Form()
            {
                Text = pathList.Name,
                FormBorderStyle = FormBorderStyle.Sizable,
                StartPosition = FormStartPosition.CenterParent,
            };
            ParamPlotsCtrl ppc = new ParamPlotsCtrl();
            ppc.Dock = DockStyle.Fill;
            ppc.SetPlotData(keys, pathList, flowsheetModel);
            dlgPlotter.Controls.Add(ppc);
            dlgPlotter.Height = 500;
            dlgPlotter.Width = 600;
            dlgPlotter.Show(parent);
        }
        #endregion Methods

        #region Event Handlers
        /// <summary>
        /// The next four handlers swap the close panel's image for pressed, hover and normal
        /// states. Mouse-up returns to the hover image because the pointer is still over the panel.
        /// </summary>
        private void pClosePlots_MouseDown(object sender, MouseEventArgs e)
        {
            pClosePlots.BackgroundImage = Resources.SubtleCloseDown;
        }

        private void pClosePlots_MouseEnter(object sender, EventArgs e)
        {
            pClosePlots.BackgroundImage = Resources.SubtleCloseOver;
        }

        private void pClosePlots_MouseLeave(object sender, EventArgs e)
        {
            pClosePlots.BackgroundImage = Resources.SubtleClose;
        }

        private void pClosePlots_MouseUp(object sender, MouseEventArgs e)
        {
            pClosePlots.BackgroundImage = Resources.SubtleCloseOver;
        }
        /// <summary>
        /// Callback run when the close panel is clicked; if it is null, the click does nothing.
        /// </summary>
        internal ParameterEditorCtrl.RightHandControlCloseClick OnCloseClick { get; set; }


        private void pClosePlots_Click(object sender, EventArgs e)
        {
            if (OnCloseClick != null)
                OnCloseClick();
        }
        #endregion Event Handlers

        #region Dispose/ComponentModel Designer
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
            // The close callback is released first so the disposed control keeps no link to its
            // owner.
            OnCloseClick = null;
            if (disposing && (components != null))
			{
				components.Dispose();
			}
            // The tooltip's associations are removed and the field nulled, whether or not
            // disposing is true.
            if (toolTip1 != null)
            {
                toolTip1.RemoveAll();
                toolTip1 = null;
            }
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ParamPlotsCtrl));
            this.tcPlots = new System.Windows.Forms.TabControl();
            this.tpScalarPlot = new System.Windows.Forms.TabPage();
            this.dpcScalarPlot = new BelneLia.Ethylene.Downstream.PropertyEditors.DatumPlotCtrl();
            this.tpListPlot = new System.Windows.Forms.TabPage();
            this.cpcListPlot = new CompositionPlotCtrl();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.bRemove = new System.Windows.Forms.Button();
            this.pClosePlots = new System.Windows.Forms.Panel();
            this.gbPlots = new System.Windows.Forms.GroupBox();
            this.lNoPlots = new System.Windows.Forms.Label();
            this.tcPlots.SuspendLayout();
            this.tpScalarPlot.SuspendLayout();
            this.tpListPlot.SuspendLayout();
            this.gbPlots.SuspendLayout();
            this.SuspendLayout();
            // 
            // tcPlots
            // 
            resources.ApplyResources(this.tcPlots, "tcPlots");
            this.tcPlots.Controls.Add(this.tpScalarPlot);
            this.tcPlots.Controls.Add(this.tpListPlot);
            this.tcPlots.Name = "tcPlots";
            this.tcPlots.SelectedIndex = 0;
            // 
            // tpScalarPlot
            // 
            this.tpScalarPlot.Controls.Add(this.dpcScalarPlot);
            resources.ApplyResources(this.tpScalarPlot, "tpScalarPlot");
            this.tpScalarPlot.Name = "tpScalarPlot";
            this.tpScalarPlot.UseVisualStyleBackColor = true;
            // 
            // dpcScalarPlot
            // 
            this.dpcScalarPlot.Datums = null;
            resources.ApplyResources(this.dpcScalarPlot, "dpcScalarPlot");
            this.dpcScalarPlot.Keys = null;
            this.dpcScalarPlot.Name = "dpcScalarPlot";
            // 
            // tpListPlot
            // 
            this.tpListPlot.Controls.Add(this.cpcListPlot);
            resources.ApplyResources(this.tpListPlot, "tpListPlot");
            this.tpListPlot.Name = "tpListPlot";
            this.tpListPlot.UseVisualStyleBackColor = true;
            // 
            // cpcListPlot
            // 
            resources.ApplyResources(this.cpcListPlot, "cpcListPlot");
            this.cpcListPlot.Name = "cpcListPlot";
            this.cpcListPlot.NodeSelectorVisible = true;
            // 
            // bRemove
            // 
            resources.ApplyResources(this.bRemove, "bRemove");
            this.bRemove.Name = "bRemove";
            this.toolTip1.SetToolTip(this.bRemove, resources.GetString("bRemove.ToolTip"));
            this.bRemove.UseVisualStyleBackColor = true;
            this.bRemove.Click += new System.EventHandler(this.bRemove_Click);
            // 
            // pClosePlots
            // 
            resources.ApplyResources(this.pClosePlots, "pClosePlots");
            this.pClosePlots.Name = "pClosePlots";
            this.toolTip1.SetToolTip(this.pClosePlots, resources.GetString("pClosePlots.ToolTip"));
            this.pClosePlots.MouseLeave += new System.EventHandler(this.pClosePlots_MouseLeave);
            this.pClosePlots.Click += new System.EventHandler(this.pClosePlots_Click);
            this.pClosePlots.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pClosePlots_MouseDown);
            this.pClosePlots.MouseEnter += new System.EventHandler(this.pClosePlots_MouseEnter);
            this.pClosePlots.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pClosePlots_MouseUp);
            // 
            // gbPlots
            // 
            this.gbPlots.Controls.Add(this.bRemove);
            this.gbPlots.Controls.Add(this.tcPlots);
            this.gbPlots.Controls.Add(this.lNoPlots);
            this.gbPlots.Controls.Add(this.pClosePlots);
            resources.ApplyResources(this.gbPlots, "gbPlots");
            this.gbPlots.Name = "gbPlots";
            this.gbPlots.TabStop = false;
            // 
            // lNoPlots
            // 
            resources.ApplyResources(this.lNoPlots, "lNoPlots");
            this.lNoPlots.Name = "lNoPlots";
            // 
            // ParamPlotsCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbPlots);
            this.Name = "ParamPlotsCtrl";
            this.tcPlots.ResumeLayout(false);
            this.tpScalarPlot.ResumeLayout(false);
            this.tpListPlot.ResumeLayout(false);
            this.gbPlots.ResumeLayout(false);
            this.gbPlots.PerformLayout();
            this.ResumeLayout(false);

        }
		#endregion Dispose/ComponentModel Designer

		#region Fields
        /// <summary>
        /// Set only by the datum overload of SetPlotData and read by the remove handler, so removal
        /// uses the flowsheet most recently plotted.
        /// </summary>
        private FlowsheetModel _flowsheetModel;
        #endregion Fields

		#region Private Fields
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl tcPlots;
		private TabPage tpScalarPlot;
		private DatumPlotCtrl dpcScalarPlot;
		private TabPage tpListPlot;
		private CompositionPlotCtrl cpcListPlot;
        private ToolTip toolTip1;
        private Button bRemove;
        private GroupBox gbPlots;
        private Panel pClosePlots;
        private Label lNoPlots;
		#endregion Private Fields
	}

	/// <summary>
	/// A named, ordered list of datum path strings that together make one plot view.
	/// </summary>
	public class PathCollection : List<string>
    {
        public string Name { get; set; }
    }

	/// <summary>
	/// Maps plot names to their path lists; the key is the list's own Name.
	/// </summary>
	public class PlotDictionary : Dictionary<string, PathCollection>
    {
        public string Name { get; set; }

        /// <summary>
        /// Builds one list from an XML element: its name attribute gives the name, and each
        /// datumPath child adds its path attribute in document order. A null reader adds nothing.
        /// </summary>
        internal void AddFromXml(XPathNavigator reader)
        {
            if (reader == null)
                return;

            PathCollection pathList = new PathCollection();
            pathList.Name = reader.GetAttribute("name", "");
            XPathNodeIterator it = reader.Select("datumPath");
            while (it.MoveNext())
                pathList.Add(it.Current.GetAttribute("path", ""));
            AddPathList(pathList);
        }

        /// <summary>
        /// Uses Dictionary.Add, so a second list with a name already present throws
        /// ArgumentException, and a list with a null name throws ArgumentNullException. A null list
        /// is ignored.
        /// </summary>
        internal void AddPathList(PathCollection pathList)
        {
            if (pathList != null)
                this.Add(pathList.Name, pathList);
        }
    }
}
