/*
 * Shows a grid of bar charts of per-component values from a DatumCollection: one graph per item of
 * one list (hidden while unchecked) and one bar series per checked item of the other list.
 * SetDatums fills the parameter and key lists, and BuildPlotDictionaries then creates graphs and
 * lines in shared dictionaries keyed by the list items' Tag objects. RefreshPlot lays out the
 * visible graphs and refills their bars, but only after the control has first become visible. The
 * rbKey radio button chooses which list supplies graphs. Check changes, the 3D box, and the
 * component selector's sort and selection update the dictionaries and trigger a redraw, while a
 * red dashed marker line per graph follows the selected component.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Drawing;
using BelneLia.ProcessTools.Plotter;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream
{
    public class CompositionPlotCtrl : UserControl
    {
        /// <summary>
        /// Maps a list item's Tag (a datum or a key) to its line within one graph. A null value
        /// marks an item that was unchecked and whose line was deleted.
        /// </summary>
        private class PlotGraphLines : Dictionary<object, PlotterLine> { }
        /// <summary>
        /// Maps each Tag from the list that currently supplies graphs to its graph.
        /// </summary>
        private class PlotGraphs : Dictionary<object, PlotterGraph> { }
        /// <summary>
        /// Holds the line map of each graph, keyed by the graph.
        /// </summary>
        private class PlotLines : Dictionary<PlotterGraph, PlotGraphLines> { }
        /// <summary>
        /// Keeps the tallest bar and the last depth index from the latest RefreshPlot, so
        /// RefreshSelectedComponentLine can size the marker line to the drawn bars.
        /// </summary>
        private struct RPlotLimits
        {
            public double maxY;
            public double maxZ;
        }
        private class PlotLimits : Dictionary<PlotterGraph, RPlotLimits> { }
        
        private readonly PlotGraphs _plotGraphs = new PlotGraphs();
        private readonly PlotLines _plotLines = new PlotLines();
        private readonly PlotLimits _plotLimits = new PlotLimits();
        /// <summary>
        /// Holds one marker line per graph for the selected component. It is created on demand and
        /// emptied only by ClearSelectedComponentLines.
        /// </summary>
        private readonly Dictionary<PlotterGraph, PlotterLine> _selectedComponentLines = new Dictionary<PlotterGraph, PlotterLine>();

        private PlotSupport _plot;
        private PlotterCallBacks _callbacks;
        private KeyCollection _keys;
        private DatumCollection _datums;
        /// <summary>
        /// Set the first time the control becomes visible. Until then RefreshPlot does nothing, so
        /// SetDatums called earlier only builds the lists and dictionaries.
        /// </summary>
        private bool _shown;

        private IContainer components;
        private Panel panel1;
        private AxPlotContainer pcPlot;
        private SplitContainer splitContainer1;
        private TabControl tabControl1;
        private TabPage tabPageData;
        private TabPage tabPageComponents;
        private ComponentSelectorCtrl cscComponents;
        private TableLayoutPanel tableLayoutPanel1;
        private RadioButton rbKey;
        private ListView lvParameters;
        private ColumnHeader chParameters;
        private RadioButton rbParameter;
        private ListView lvKeys;
        private ColumnHeader chKeys;
        private CheckBox cb3DPlot;
        private CheckBox cbAnnotate;
        private ContextMenuStrip cmsList;
        private ToolStripMenuItem tsmiSelectAll;
        private ToolStripMenuItem tsmiClearAll;

        /// <summary>
        /// Constructor
        /// </summary>
        public CompositionPlotCtrl()
        {
            InitializeComponent();

            pcPlot.AllowLoad = false; 
            pcPlot.AllowSave = false; 
            pcPlot.PlotControl.AutoFramePosition = false;

            _plot = new PlotSupport(pcPlot);
            _callbacks = new PlotterCallBacks(_plot);
            // Routes plot point tracking to PlotterPointTrackCallBack, so hovering over the bars
            // moves the component selection.
            _callbacks.OnPointTrackCallBack = PlotterPointTrackCallBack;
            pcPlot.PlotControl.PointTrackCallback = _callbacks;

            // Starts on the first tab, which is the data tab unless it has been removed.
            tabControl1.SelectedIndex = 0;
        }

        /// <summary>
        /// Returns the ComponentSelectorCtrl in use in this UserControl
        /// </summary>
        public ComponentSelectorCtrl ComponentList
        {
            get { return cscComponents; }
        }

        /// <summary>
        /// Sets the datums to use to generate the view using the complete Key collection from its flowsheet model
        /// </summary>
        /// <param name="datums">The Datum collection</param>
        public void SetDatums(DatumCollection datums)
        {
            // A null collection passes null keys, so both lists are emptied without touching
            // FlowsheetModel.
            SetDatums(datums, datums == null ? null : datums.FlowsheetModel.Keys);
        }

        /// <summary>
        /// Sets the datums to use to generate the view using the specified Key collection
        /// </summary>
        /// <param name="datums">The Datum collection</param>
        /// <param name="keys">The set of Keys</param>
        public void SetDatums(DatumCollection datums, KeyCollection keys)
        {
            _datums = datums;
            _keys = keys;

            // Both lists must be filled before BuildPlotDictionaries, because graphs and lines are
            // built from the item tags and checked states of both lists. Each list setter also
            // calls ClearGraphs, so the old tags are discarded first.
            SetParamsListBox();
            SetKeysListBox();
            BuildPlotDictionaries();
            RefreshPlot();
        }

        /// <summary>
        /// Sets or retrieves the visibility of the data tab showing the node selector beneath the plot
        /// </summary>
        public bool NodeSelectorVisible
        {
            // Visibility here means whether the page belongs to the TabControl. Showing it inserts
            // it at index 0, so it comes back as the first tab, and repeated sets are ignored.
            get { return tabControl1.TabPages.Contains(tabPageData); }
            set
            {
                if (value)
                {
                    if (!tabControl1.TabPages.Contains(tabPageData))
                    {
                        tabControl1.TabPages.Insert(0, tabPageData);
                    }
                }
                else
                {
                    if (tabControl1.TabPages.Contains(tabPageData))
                    {
                        tabControl1.TabPages.Remove(tabPageData);
                    }
                }
            }
        }

        #region Plotting code ...
        /// <summary>
        /// Builds a graph titled with the item's ToString. Annotation is placed after the title
        /// only while cbAnnotate is checked, and the 3D box chooses between the Top and Normal plot
        /// styles.
        /// </summary>
        private PlotterGraph NewGraph(object item)
        {
            PlotterGraph graph;
            AnnotatePos annotPos = AnnotatePos.AfterTitle;
            if (!cbAnnotate.Checked)
            {
                annotPos = AnnotatePos.None;
            }

            if (cb3DPlot.Checked)
            {
                graph = _plot.NewGraph(0, 1, 0, 1, PlotStyle.Top, item.ToString(), TitlePos.Centre, annotPos, true);

                // On top plot we need to turn off Y axes and add in Z axes
                graph.Axis(PlotAxis.tyaxs, 0.0, 0.0, AxisType.Linear, false, true, Color.Black, "", null, null);
                graph.AxisFlags(EPAxisID.EP_XAXISID1, false, false, true, true, false);
                graph.AxisFlags(EPAxisID.eY1RightAxis, false, false, true, true, false);
                graph.AxisFlags(EPAxisID.eY2LeftAxis, false, false, true, true, false);
                graph.AxisFlags(EPAxisID.eZBackAxis, false, false, true, true, false);
            }
            else
            {
                graph = _plot.NewGraph(0, 1, 0, 1, PlotStyle.Normal, item.ToString(), TitlePos.Centre, annotPos, true);
            }

            //Normal plot still uses Y axis
            graph.Axis(PlotAxis.EP_YAXISID1, 0.0, 0.0, AxisType.Linear, false, true, Color.Black, "Value", null, null);
            return graph;
        }

        /// <summary>
        /// Sets the X axis title and flags; in 3D mode the extra top, front and back X axes get the
        /// same flags.
        /// </summary>
        private void SetXAxis(PlotterGraph graph, string title)
        {
            graph.Axis(PlotAxis.EP_XAXISID1, 0.0, 0.0, AxisType.Linear, false, true, Color.Black, title, null, null);
            graph.AxisFlags(PlotAxis.EP_XAXISID1, false, false, true, true, false);
            if (cb3DPlot.Checked)
            {
                graph.AxisFlags(EPAxisID.eX2TopAxis, false, false, true, true, false);
                graph.AxisFlags(EPAxisID.eX1FrontAxis, false, false, true, true, false);
                graph.AxisFlags(EPAxisID.eXBackAxis, false, false, true, true, false);
            }
        }

        // Add Datum items to tree
        private void SetParamsListBox()
        {
            // The list and the graphs are cleared together, because existing graphs and lines are
            // keyed by the old items' tags.
            lvParameters.Items.Clear();
            ClearGraphs();
            if (_datums == null) { return; }
            
            _plot.BeginUpdate();
            lvParameters.BeginUpdate();
            try
            {
                // Nested collections are flattened by AddDatumToNodeList, so only leaf datums
                // reach the list.
                foreach (Datum item in _datums.DatumList)
                {
                    AddDatumToNodeList(item);
                }
            }
            finally
            {
                lvParameters.EndUpdate();
                _plot.EndUpdate();
            }
            // A width of -1 makes the column fit its longest item.
            chParameters.Width = -1;
            // The list is disabled when it has zero or one item, since there is nothing to choose
            // between.
            lvParameters.Enabled = lvParameters.Items.Count > 1;
        }

        /// <summary>
        /// Recurses into nested DatumCollections and adds only datums with the List flag. Each
        /// starts checked, and an InstanceId already in the list is skipped, so a parameter that
        /// appears in several collections is listed once.
        /// </summary>
        private void AddDatumToNodeList(Datum datum)
        {
            DatumCollection datumCollection = datum as DatumCollection;
            if (datumCollection != null)
            {
                foreach (Datum d in datumCollection.DatumList) { AddDatumToNodeList(d); }
            }
            else if ((datum.TypeOfDatum & DatumType.List) == DatumType.List)
            {
                BaseParameterDatum parameterDatum = datum as BaseParameterDatum;

                if (!lvParameters.Items.ContainsKey(parameterDatum.InstanceId))
                {
                    ListViewItem item = new ListViewItem(parameterDatum.ToString());
                    item.Name = parameterDatum.InstanceId;
                    item.Tag = parameterDatum;
                    item.SubItems[0].Text = item.Text;
                    item.Checked = true;
                    lvParameters.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Lists every key. Only the first 16 start checked, which limits the initial number of
        /// graphs or series.
        /// </summary>
        private void SetKeysListBox()
        {
            lvKeys.Items.Clear();
            ClearGraphs();
            if (_keys == null) { return; }

            _plot.BeginUpdate();
            lvKeys.BeginUpdate();
            try
            {
                foreach (Object key in _keys)
                {
                    ListViewItem item = new ListViewItem(key.ToString());
                    item.Tag = key;
                    item.SubItems[0].Text = item.Text;
                    // Count is read before Add, so items 0 to 15 are checked; with 20 keys, the
                    // last 4 start unchecked.
                    item.Checked = (lvKeys.Items.Count < 16);

                    lvKeys.Items.Add(item);
                }
            }
            finally
            {
                lvKeys.EndUpdate();
                _plot.EndUpdate();
            }
            chKeys.Width = -1;
            lvKeys.Enabled = lvKeys.Items.Count > 1;
        }

        /// <summary>
        /// Forgets every graph, line and limit and clears the plot; _selectedComponentLines is
        /// emptied separately by ClearSelectedComponentLines.
        /// </summary>
        private void ClearGraphs()
        {
            _plotLines.Clear();
            _plotLimits.Clear();
            _plotGraphs.Clear();
            _plot.Clear();
        }

        /// <summary>
        /// Deletes each non-null line from its graph before dropping the maps; unchecked items hold
        /// null and are skipped.
        /// </summary>
        private void ClearLines()
        {
            foreach (PlotGraphLines lines in _plotLines.Values)
            {
                foreach (PlotterLine line in lines.Values)
                {
                    if (line != null) { line.DeleteFromGraph(); }
                }
                lines.Clear();
            }
            _plotLines.Clear();
        }

        //At graph objects level
        private static PlotterLine NewLine(PlotterGraph graph, object item, int itemIndex)
        {
            Datum datum = item as Datum;
            if (datum != null)
            {
                // datum is typed Datum here, so overload resolution calls the Datum version and
                // not this one again.
                return NewLine(graph, datum, itemIndex);
            }
            PlotterLine line = graph.NewLine();
            line.SetLineOptions(LineType.Bar, FillStyle.None, item.ToString());
            line.LineStyle = LineStyle.SolidLine;
            line.SymbolType = SymbolType.NoSymbols;
            line.SetLineColourByIndex(itemIndex);
            return line;
        }

        //At embedded datum level
        private static PlotterLine NewLine(PlotterGraph graph, Datum datum, int itemIndex)
        {
            // Returns null for non-list datums; the null is stored in the line map and skipped
            // when drawing.
            if ((datum.TypeOfDatum & DatumType.List) == DatumType.List)
            {
                PlotterLine line = graph.NewLine();
                line.SetLineOptions(LineType.Bar, FillStyle.None, (datum as BaseParameterDatum).ToString());
                line.LineStyle = LineStyle.SolidLine;
                line.SymbolType = SymbolType.NoSymbols;
                line.SetLineColourByIndex(itemIndex);
                return line;
            }
            return null;
        }

        /// <summary>
        /// The plot drawing routine
        /// </summary>
        private void RefreshPlot()
        {
            // Each visible graph, in dictionary order, is moved into its grid cell and every line
            // in it is cleared and redrawn as one bar per component.
            if (!_shown) { return; }

            double totalMassFlow = 1.0;
            double limitY;
            double lengthRatio;
            double value;
            int iXIndex;
            // newTitle lives across all graphs: the first drawn line sets it, and any line with a
            // different title turns it into "Value" for that graph and every later one.
            string newTitle = null;
            bool hasDisplay = false;
            Datum syntheticDatum;
            object itemKey;
            PlotGraphLines plotLine;
            
            // count items in checked node view list
            int itemCount;
            // The checked count of the list that supplies graphs is the number of visible graphs,
            // which GetGraphCoords uses to divide the plot area.
            if (rbKey.Checked)
            {
                itemCount = lvKeys.CheckedItems.Count;
            }
            else
            {
                itemCount = lvParameters.CheckedItems.Count;
            }

            RGraphCoords coords;

            // Rescale plots
            int graphIndex = 0;
            foreach (object key in _plotGraphs.Keys)
            {
                PlotterGraph graph = _plotGraphs[key];

                if (!graph.Hidden)
                {
                    RPlotLimits plotLimit = _plotLimits[graph];

                    limitY = 0.0;
                    // Starts at -1 so the first drawn line gets depth index 0.
                    iXIndex = -1;

                    // Rescale plot graph
                    coords = _plot.GetGraphCoords(graphIndex, itemCount);
                    // Hiding and re-adding the graph moves it to the new cell coordinates.
                    graph.HideGraph();
                    graph.AddGraph(coords.x1, coords.x2, coords.y1, coords.y2);
                    graphIndex++;

                    if (_plotLines.ContainsKey(graph))
                    {
                        plotLine = _plotLines[graph];

                        // Now loop through each line inside the graph
                        foreach (object childKey in plotLine.Keys)
                        {
                            hasDisplay = false;
                            PlotterLine line = plotLine[childKey];

                            if (line != null)
                            {
                                line.Clear();

                                // Get right datum/value combination
                                if (rbKey.Checked)
                                {
                                    // In key mode graphs are keys and lines are datums, and in
                                    // parameter mode it is the other way round. Either way,
                                    // syntheticDatum is the datum and itemKey is the key it is
                                    // read for.
                                    syntheticDatum = (Datum)childKey;
                                }
                                else
                                {
                                    if (lvParameters.CheckedItems.Count > 0)
                                    {
                                        syntheticDatum = (Datum)key;
                                    }
                                    else
                                    {
                                        // With no checked parameters this returns at once,
                                        // skipping the remaining graphs and the final
                                        // _plot.Refresh.
                                        return;
                                    }
                                }

                                if (rbParameter.Checked)
                                {
                                    itemKey = childKey;
                                }
                                else
                                {
                                    if (lvKeys.CheckedItems.Count > 0)
                                    {
                                        itemKey = key;
                                    }
                                    else
                                    {
                                        // Same early return as above when no key is checked.
                                        return;
                                    }
                                }

                                if (cb3DPlot.Checked)
                                {
                                    line.FillStyle = FillStyle.TopToBackFilled;
                                }
                                else
                                {
                                    line.FillStyle = FillStyle.None;
                                }

                                // Only datums whose dimension is List are drawn; other lines stay
                                // cleared.
                                if ((syntheticDatum.TypeOfDatum & DatumType.DimensionMask) == DatumType.List)
                                {
                                    string title;
                                    List<double> datumValueList;
                                    // Mass-flow datums are shown as percent of the stream total.
                                    // Flows of 2, 3 and 5 sum to 10, so lengthRatio is 10 and the
                                    // bars are 20, 30 and 50.
                                    MassFlowListDatum streamDatum = syntheticDatum as MassFlowListDatum;

                                    // Total each stream's mass flow to establish 100% mas flow
                                    if (streamDatum != null)
                                    {
                                        MassFlowCollection value2 = streamDatum.GetKeyValue(itemKey);
                                        totalMassFlow = EquipmentNodeDataSupport.SumStreamMassFlows(value2);

                                        // Check to avoid exception    
                                        // This situation (mass flow is equal to zero) comes from re-running case after deleting measurement
                                        if (totalMassFlow <= 0) continue; 

                                        datumValueList = value2;
                                        lengthRatio = 100.0 / totalMassFlow;
                                        title = "Mass composition, %";
                                        hasDisplay = false;
                                    }
                                    else
                                    {
                                        // Other list datums are plotted unscaled, with their name
                                        // as the title and the display unit appended when the
                                        // datum has units.
                                        datumValueList = (List<double>)ParameterDatumSupport.GetDatumValue(syntheticDatum, itemKey);
                                        lengthRatio = 1.0;

                                        title = syntheticDatum.Name;
                                        BaseParameterDatum item = syntheticDatum as BaseParameterDatum;
                                        if (item.Units != null)
                                        {
                                            title = title + ", " + item.CurrentUnits.Display.ExternalUnit;
                                            hasDisplay = true;
                                        }
                                    }

                                    if (string.IsNullOrEmpty(newTitle))
                                    {
                                        newTitle = title;
                                    }
                                    else if (newTitle != title)
                                    {
                                        newTitle = "Value";
                                    }

                                    // Counts the lines drawn in this graph, giving each its depth
                                    // slot in 3D mode.
                                    iXIndex++;

                                    // Iterate thru stream entries in sort order
                                    for (int nodeIndex = 0; nodeIndex < cscComponents.ComponentListView.Items.Count; nodeIndex++)
                                    {
                                        // IndexAtPosition maps a display position to an index into
                                        // the value list, so bars follow the selector's sort
                                        // order. The bar at position n spans n - 0.5 to n + 0.5.
                                        int index = cscComponents.IndexAtPosition(nodeIndex);

                                        // This situation comes from re-running case after deleting measurement
                                        if (index >= datumValueList.Count)
                                            break;

                                        value = lengthRatio * datumValueList[index];

                                        if (hasDisplay)
                                        {
                                            value = ParameterDatumSupport.ConvertToDisplay(syntheticDatum, value);
                                        }

                                        // limitY starts at 0, so a graph with only negative values
                                        // keeps a limit of 0.
                                        limitY = Math.Max(value, limitY);
                                        // Draw co-axial bar
                                        if (cb3DPlot.Checked)
                                        {
                                            // In 3D each line is a slab 0.2 deep around its depth
                                            // slot; the second line (iXIndex 1) spans depth 0.9 to
                                            // 1.1.
                                            line.Point(nodeIndex - 0.5, 0, iXIndex - 0.1);
                                            line.Point(nodeIndex + 0.5, value, iXIndex + 0.1);
                                        }
                                        else
                                        {
                                            line.Point(nodeIndex - 0.5, 0);
                                            line.Point(nodeIndex + 0.5, value);
                                        }
                                    }
                                }
                            }
                        }

                        // Redraw X axis: X-axis goes at bottom of co-axial bar
                        SetXAxis(graph, string.Format(CultureInfo.CurrentCulture, "Components sorted by {0}",
                            cscComponents.SortColumnText));
                        // Applies the merged title worked out from the lines above.
                        graph.AxisTitle(PlotAxis.EP_YAXISID1, newTitle);

                        // Add new limits to plot dictionary
                        plotLimit.maxY = limitY;
                        // Records the last depth slot used, or -1 if no line was drawn.
                        plotLimit.maxZ = iXIndex;
                        _plotLimits[graph] = plotLimit;

                        // refresh selected component line
                        RefreshSelectedComponentLine();
                    }
                }
            }

            // Repaints the plot once, after all graphs have been updated.
            _plot.Refresh();
        }

        /// <summary>
        /// Create the line for a selected component
        /// </summary>
        private void RefreshSelectedComponentLine()
        {
            // With a component selected and graphs present, draws a vertical marker at the
            // selected position from -5% to 105% of the graph's tallest bar; a maxY of 40 gives -2
            // to 42. With no selection or no graphs, it deletes all markers.
            ComponentEntry comp = cscComponents.SelectedComponent;
            if (comp != null && _plotGraphs.Count > 0)
            {
                foreach (PlotterGraph graph in _plotGraphs.Values)
                {
                    RPlotLimits plotLimit = _plotLimits[graph];

                    PlotterLine line = null;

                    // SelectedIndices gives the display position, which matches the x positions
                    // used by the bars.
                    int iNodeIndex = cscComponents.ComponentListView.SelectedIndices[0];
                    if (_selectedComponentLines.ContainsKey(graph))
                    {
                        line = _selectedComponentLines[graph];
                    }

                    // Creates the marker once per graph, as a bar in 3D and as points in 2D, and
                    // then reuses it.
                    if (line == null)
                    {
                        line = graph.NewLine();

                        _selectedComponentLines[graph] = line;
                        if (cb3DPlot.Checked)
                        {
                            line.SetLineOptions(LineType.Bar, FillStyle.None, comp.Component);
                        }
                        else
                        {
                            line.SetLineOptions(LineType.Points, FillStyle.None, comp.Component);
                        }

                        line.LineColourOptions(LineStyle.DashLine, Color.Red, Color.Red, SymbolType.NoSymbols, Color.Red);
                    }
                    else
                    {
                        // A reused marker loses its old points and takes the new component's name
                        // as its annotation.
                        line.Clear();
                        line.SetLineAnnotation(comp.Component);
                    }

                    if (cb3DPlot.Checked)
                    {
                        line.FillStyle = FillStyle.OverlayedDoubles;
                        // In 3D the marker runs from depth -0.1 to maxZ + 0.1, covering every
                        // drawn slab.
                        line.Point(iNodeIndex, -0.05 * plotLimit.maxY, -0.1);
                        line.Point(iNodeIndex, plotLimit.maxY * 1.05, plotLimit.maxZ + 0.1);
                    }
                    else
                    {
                        line.FillStyle = FillStyle.None;
                        line.Point(iNodeIndex, -0.05 * plotLimit.maxY, comp.Component);
                        line.Point(iNodeIndex, plotLimit.maxY * 1.05, comp.Component);
                    }
                }
            }
            else
            {
                ClearSelectedComponentLines();
            }
        }
        #endregion Plotting code ...

        #region Dictionary building code ...
        private void BuildPlotDictionaries()
        {
            // Rebuilds from scratch: one graph per item of the list chosen by rbKey. Unchecked
            // items still get a graph, but it is hidden.
            ClearGraphs();

            if (rbKey.Checked)
            {
                BuildGraphDictionary(lvKeys);
            }
            else
            {
                BuildGraphDictionary(lvParameters);
            }
        }

        private void BuildGraphDictionary(ListView list)
        {
            for (int i = 0; i < list.Items.Count; i++)
            {
                SetGraphDictionaryEntry(list.Items[i].Tag, list.Items[i].Checked, true);
            }
        }

        private void SetGraphDictionaryEntry(object item, bool nodeChecked, bool addGraph)
        {
            if (addGraph)
            {
                // A graph is created only when its tag is absent or mapped to null, so existing
                // graphs are kept.
                if (!_plotGraphs.ContainsKey(item) || (_plotGraphs.ContainsKey(item) && _plotGraphs[item] == null))
                {
                    _plotGraphs[item] = NewGraph(item);
                    // A new graph gets its lines from the other list at once, and its limits start
                    // at zero until the first refresh.
                    BuildPlotLinesDictionary(_plotGraphs[item]);

                    _plotLimits[_plotGraphs[item]] = new RPlotLimits();
                }
            }

            // Unchecked graphs are hidden. Checked ones are added at a full-frame placeholder that
            // RefreshPlot then moves into a grid cell.
            if (_plotGraphs.ContainsKey(item))
            {
                if (!nodeChecked)
                {
                    _plotGraphs[item].HideGraph();
                }
                else
                {
                    _plotGraphs[item].AddGraph(0, 1, 0, 1);
                }
            }
        }

        /// <summary>
        /// Lines always come from the list that does not supply graphs.
        /// </summary>
        private void BuildPlotLinesDictionary(PlotterGraph graph)
        {
            if (rbKey.Checked)
            {
                BuildPlotLinesDictionary(graph, lvParameters);
            }
            else
            {
                BuildPlotLinesDictionary(graph, lvKeys);
            }
        }

        private void BuildPlotLinesDictionary(PlotterGraph graph, ListView list)
        {
            for (int i = 0; i < list.Items.Count; i++)
            {
                SetPlotLinesDictionaryEntry(graph, list.Items[i].Tag, i, list.Items[i].Checked);
            }
        }

        /// <summary>
        /// Applies one line-list item's change to every graph; it is used when an item in the
        /// line-supplying list is toggled.
        /// </summary>
        private void SetPlotLinesDictionaryEntry(object item, int itemIndex, bool nodeChecked)
        {
            foreach (PlotterGraph g in _plotGraphs.Values)
            {
                SetPlotLinesDictionaryEntry(g, item, itemIndex, nodeChecked);
            }
        }

        private void SetPlotLinesDictionaryEntry(PlotterGraph graph, object item, int itemIndex, bool nodeChecked)
        {
            if (graph == null) { return; }

            PlotGraphLines lines = null;
            if (_plotLines.ContainsKey(graph))
            {
                lines = _plotLines[graph];
            }
            else
            {
                lines = new PlotGraphLines();
                _plotLines.Add(graph, lines);
            }

            // Checking creates the line only when it is missing or was removed, so an existing
            // line keeps its points.
            if (nodeChecked)
            {
                if (!lines.ContainsKey(item) || (lines.ContainsKey(item) && lines[item] == null))
                {
                    lines[item] = NewLine(graph, item, itemIndex);
                }
            }
            else
            {
                // Unchecking deletes the line from the graph and keeps a null entry, so the next
                // check creates it again.
                if (lines.ContainsKey(item) && lines[item] != null)
                {
                    lines[item].DeleteFromGraph();
                }
                lines[item] = null;
            }
        }
        #endregion Dictionary building code ...

        #region Control events ...
        /// <summary>
        /// Redraws all bars so they follow the new sort order.
        /// </summary>
        private void cscComponents_SortOrderChanged(object sender, EventArgs e)
        {
            RefreshPlot();
        }

        private void cscComponents_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only a non-null selection moves the markers; when the selection is cleared, they
            // stay until the next RefreshPlot.
            if (cscComponents.SelectedComponent != null)
            {
                RefreshSelectedComponentLine();
                _plot.Refresh();
            }
        }

        /// <summary>
        /// Items are coloured only when this list supplies lines (key mode). There, toggling adds
        /// or removes a line in every graph; in parameter mode it shows or hides that item's
        /// existing graph without creating one.
        /// </summary>
        private void lvParameters_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            SetListViewItemColour(e.Item, rbKey.Checked);
            if (rbKey.Checked)
            {
                SetPlotLinesDictionaryEntry(e.Item.Tag,
                    lvParameters.Items.IndexOf(e.Item), e.Item.Checked);
            }
            else if (rbParameter.Checked)
            {
                SetGraphDictionaryEntry(e.Item.Tag, e.Item.Checked, false);
            }
            RefreshPlot();
        }

        /// <summary>
        /// Mirrors lvParameters_ItemChecked with the roles swapped: keys are graphs in key mode and
        /// lines in parameter mode.
        /// </summary>
        private void lvKeys_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            SetListViewItemColour(e.Item, rbParameter.Checked);
            if (rbKey.Checked)
            {
                SetGraphDictionaryEntry(e.Item.Tag, e.Item.Checked, false);
            }
            else if (rbParameter.Checked)
            {
                SetPlotLinesDictionaryEntry(e.Item.Tag,
                    lvKeys.Items.IndexOf(e.Item), e.Item.Checked);
            }
            RefreshPlot();
        }

        /// <summary>
        /// With fixed axis 0 and a component already selected, dX snaps to that component.
        /// Otherwise dX is rounded to the nearest component position and clamped to the list, so
        /// 2.6 gives 3 and -0.7 gives 0. The tooltip shows the component's second and third columns
        /// and dY to four decimals.
        /// </summary>
        public void PlotterPointTrackCallBack(PlotterGraph graph, EPAxisID fixedAxisId, int iX, int iY, ref double dX, ref double dY, ref double dZ, TrackStatus status, ref string text)
        {
            ListView.ListViewItemCollection nodeItems = cscComponents.ComponentListView.Items;

            // update selector
            int index;
            if (_callbacks != null && _callbacks.FixedAxisID == 0 && cscComponents.ComponentListView.SelectedItems.Count > 0)
            {
                index = cscComponents.ComponentListView.SelectedItems[0].Index;
                dX = index;
            }
            else
            {
                index = (int)(dX + 0.5);
                index = Math.Max(0, index);
                index = Math.Min(index, nodeItems.Count - 1);
            }
            ListViewItem item = nodeItems[index];
            string component = item.SubItems[1].Text;
            string name = item.SubItems[2].Text;
            text = string.Format(CultureInfo.CurrentCulture, "Component '{0} : {1}'; composition = {2:N4}%",
                component, name, dY);

            // Selects and scrolls to the tracked component only when it is not already selected.
            if (!item.Selected)
            {
                item.Selected = true;
                cscComponents.ComponentListView.EnsureVisible(item.Index);
                cscComponents.ComponentListView.Refresh();
            }
        }

        private void cb3DPlot_CheckedChanged(object sender, EventArgs e)
        {
            // Graph style and line fill depend on the 3D box, so lines and markers are deleted
            // from their graphs and everything is rebuilt.
            ClearLines();
            ClearSelectedComponentLines();
            ClearGraphs();

            BuildPlotDictionaries();
            RefreshPlot();
        }

        private void ClearSelectedComponentLines()
        {
            foreach (PlotterLine line in _selectedComponentLines.Values)
            {
                if (line != null) { line.DeleteFromGraph(); }
            }
            _selectedComponentLines.Clear();
        }

        private void rbKey_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires both when rbKey is checked and when it is unchecked, so this
            // one handler covers switching in either direction.
            ClearGraphs();

            SetListViewColours();
            BuildPlotDictionaries();
            RefreshPlot();
        }

        /// <summary>
        /// Only the list that supplies lines is coloured, because its colours identify the bar
        /// series; the other list uses the default colour.
        /// </summary>
        private void SetListViewColours()
        {
            foreach (ListViewItem item in lvKeys.Items)
            {
                SetListViewItemColour(item, rbParameter.Checked);
            }
            foreach (ListViewItem item in lvParameters.Items)
            {
                SetListViewItemColour(item, rbKey.Checked);
            }
        }

        private void SetListViewItemColour(ListViewItem item, bool useColours)
        {
            if (useColours)
            {
                if (item.Checked)
                {
                    // The colour wraps around the set; with 10 colours, item 12 uses colour 2.
                    int index = item.Index % _plot.ColourSet.Length;
                    item.ForeColor = _plot.ColourSet[index];
                }
                else
                {
                    item.ForeColor = Color.Gray;
                }
            }
            else
            {
                // Uses lvParameters' ForeColor as the default for items in both lists.
                item.ForeColor = lvParameters.ForeColor;
            }
        }

        private void cbAnnotate_CheckedChanged(object sender, EventArgs e)
        {
            // Annotation changes apply to existing graphs directly, with no rebuild.
            foreach (PlotterGraph graph in _plotGraphs.Values)
            {
                if (cbAnnotate.Checked)
                {
                    graph.SetAnnotationPosition(AnnotatePos.AfterTitle);
                }
                else
                {
                    graph.SetAnnotationPosition(AnnotatePos.None);
                }
            }
            _plot.Refresh();
        }

        private void CompositionPlotCtrl_VisibleChanged(object sender, EventArgs e)
        {
            // _shown is never reset, so hiding the control later does not stop refreshes.
            if (Visible)
            {
                _shown = true;
                RefreshPlot();
            }
        }

        private void tsmiSelectAll_Click(object sender, EventArgs e)
        {
            ListView list = null;
            // Both lists share cmsList, so SourceControl tells which list the menu was opened on.
            list = cmsList.SourceControl as ListView;
            if (list != null)
            {
                _plot.BeginUpdate();
                list.BeginUpdate();
                try
                {
                    foreach (ListViewItem item in list.Items)
                    {
                        // Each change raises that list's ItemChecked handler, which updates the
                        // dictionaries and calls RefreshPlot once per item.
                        item.Checked = true;
                    }
                }
                finally
                {
                    list.EndUpdate();
                    _plot.EndUpdate();
                }
            }
        }

        private void tsmiClearAll_Click(object sender, EventArgs e)
        {
            ListView list = null;
            list = cmsList.SourceControl as ListView;
            if (list != null)
            {
                _plot.BeginUpdate();
                list.BeginUpdate();
                try
                {
                    foreach (ListViewItem item in list.Items)
                    {
                        // As in select all, each change goes through the ItemChecked handler.
                        item.Checked = false;
                    }
                }
                finally
                {
                    list.EndUpdate();
                    _plot.EndUpdate();
                }
            }
        }
        #endregion Control events ...

        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// rbKey starts checked, so key mode is the default, and every event handler used above is
        /// wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CompositionPlotCtrl));
            this.splitContainer1 = new SplitContainer();
            this.pcPlot = new AxPlotContainer();
            this.panel1 = new Panel();
            this.tabControl1 = new TabControl();
            this.tabPageData = new TabPage();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.lvParameters = new ListView();
            this.chParameters = new ColumnHeader();
            this.lvKeys = new ListView();
            this.chKeys = new ColumnHeader();
            this.rbParameter = new RadioButton();
            this.rbKey = new RadioButton();
            this.cbAnnotate = new CheckBox();
            this.cb3DPlot = new CheckBox();
            this.tabPageComponents = new TabPage();
            this.cscComponents = new ComponentSelectorCtrl();
            this.cmsList = new ContextMenuStrip(this.components);
            this.tsmiSelectAll = new ToolStripMenuItem();
            this.tsmiClearAll = new ToolStripMenuItem();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((ISupportInitialize)(this.pcPlot)).BeginInit();
            this.panel1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPageData.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tabPageComponents.SuspendLayout();
            this.cmsList.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.pcPlot);
            this.splitContainer1.Panel2.Controls.Add(this.panel1);
            // 
            // pcPlot
            // 
            resources.ApplyResources(this.pcPlot, "pcPlot");
            this.pcPlot.Name = "pcPlot";
            this.pcPlot.OcxState = ((AxHost.State)(resources.GetObject("pcPlot.OcxState")));
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tabControl1);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // tabControl1
            // 
            resources.ApplyResources(this.tabControl1, "tabControl1");
            this.tabControl1.Controls.Add(this.tabPageData);
            this.tabControl1.Controls.Add(this.tabPageComponents);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            // 
            // tabPageData
            // 
            this.tabPageData.Controls.Add(this.tableLayoutPanel1);
            resources.ApplyResources(this.tabPageData, "tabPageData");
            this.tabPageData.Name = "tabPageData";
            this.tabPageData.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.lvParameters, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.lvKeys, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.rbParameter, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.rbKey, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.cbAnnotate, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.cb3DPlot, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // lvParameters
            // 
            this.lvParameters.CheckBoxes = true;
            this.lvParameters.Columns.AddRange(new ColumnHeader[] {
            this.chParameters});
            this.lvParameters.ContextMenuStrip = this.cmsList;
            resources.ApplyResources(this.lvParameters, "lvParameters");
            this.lvParameters.HeaderStyle = ColumnHeaderStyle.None;
            this.lvParameters.MultiSelect = false;
            this.lvParameters.Name = "lvParameters";
            this.lvParameters.UseCompatibleStateImageBehavior = false;
            this.lvParameters.View = View.Details;
            this.lvParameters.ItemChecked += new ItemCheckedEventHandler(this.lvParameters_ItemChecked);
            // 
            // chParameters
            // 
            resources.ApplyResources(this.chParameters, "chParameters");
            // 
            // lvKeys
            // 
            this.lvKeys.CheckBoxes = true;
            this.lvKeys.Columns.AddRange(new ColumnHeader[] {
            this.chKeys});
            this.lvKeys.ContextMenuStrip = this.cmsList;
            resources.ApplyResources(this.lvKeys, "lvKeys");
            this.lvKeys.HeaderStyle = ColumnHeaderStyle.None;
            this.lvKeys.MultiSelect = false;
            this.lvKeys.Name = "lvKeys";
            this.lvKeys.UseCompatibleStateImageBehavior = false;
            this.lvKeys.View = View.Details;
            this.lvKeys.ItemChecked += new ItemCheckedEventHandler(this.lvKeys_ItemChecked);
            // 
            // chKeys
            // 
            resources.ApplyResources(this.chKeys, "chKeys");
            // 
            // rbParameter
            // 
            resources.ApplyResources(this.rbParameter, "rbParameter");
            this.rbParameter.Name = "rbParameter";
            this.rbParameter.TabStop = true;
            this.rbParameter.UseVisualStyleBackColor = true;
            // 
            // rbKey
            // 
            resources.ApplyResources(this.rbKey, "rbKey");
            this.rbKey.Checked = true;
            this.rbKey.Name = "rbKey";
            this.rbKey.TabStop = true;
            this.rbKey.UseVisualStyleBackColor = true;
            this.rbKey.CheckedChanged += new EventHandler(this.rbKey_CheckedChanged);
            // 
            // cbAnnotate
            // 
            resources.ApplyResources(this.cbAnnotate, "cbAnnotate");
            this.cbAnnotate.Name = "cbAnnotate";
            this.cbAnnotate.UseVisualStyleBackColor = true;
            this.cbAnnotate.CheckedChanged += new EventHandler(this.cbAnnotate_CheckedChanged);
            // 
            // cb3DPlot
            // 
            resources.ApplyResources(this.cb3DPlot, "cb3DPlot");
            this.cb3DPlot.Name = "cb3DPlot";
            this.cb3DPlot.UseVisualStyleBackColor = true;
            this.cb3DPlot.CheckedChanged += new EventHandler(this.cb3DPlot_CheckedChanged);
            // 
            // tabPageComponents
            // 
            this.tabPageComponents.Controls.Add(this.cscComponents);
            resources.ApplyResources(this.tabPageComponents, "tabPageComponents");
            this.tabPageComponents.Name = "tabPageComponents";
            this.tabPageComponents.UseVisualStyleBackColor = true;
            // 
            // cscComponents
            // 
            resources.ApplyResources(this.cscComponents, "cscComponents");
            this.cscComponents.IncludeTotal = false;
            this.cscComponents.Name = "cscComponents";
            this.cscComponents.SelectedComponent = null;
            this.cscComponents.SelectedIndexChanged += new EventHandler(this.cscComponents_SelectedIndexChanged);
            this.cscComponents.SortOrderChanged += new EventHandler(this.cscComponents_SortOrderChanged);
            // 
            // cmsList
            // 
            this.cmsList.Items.AddRange(new ToolStripItem[] {
            this.tsmiSelectAll,
            this.tsmiClearAll});
            this.cmsList.Name = "cmsList";
            resources.ApplyResources(this.cmsList, "cmsList");
            // 
            // tsmiSelectAll
            // 
            this.tsmiSelectAll.Name = "tsmiSelectAll";
            resources.ApplyResources(this.tsmiSelectAll, "tsmiSelectAll");
            this.tsmiSelectAll.Click += new EventHandler(this.tsmiSelectAll_Click);
            // 
            // tsmiClearAll
            // 
            this.tsmiClearAll.Name = "tsmiClearAll";
            resources.ApplyResources(this.tsmiClearAll, "tsmiClearAll");
            this.tsmiClearAll.Click += new EventHandler(this.tsmiClearAll_Click);
            // 
            // CompositionPlotCtrl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "CompositionPlotCtrl";
            this.VisibleChanged += new EventHandler(this.CompositionPlotCtrl_VisibleChanged);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            ((ISupportInitialize)(this.pcPlot)).EndInit();
            this.panel1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPageData.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tabPageComponents.ResumeLayout(false);
            this.cmsList.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
