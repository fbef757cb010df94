/*
 * Plots numeric scalar datums from a datum collection as lines against a key collection in a
 * plotter container. Assigning Datums flattens the collection tree into lists of equipment nodes
 * and distinct parameter ids plus an instance-id-to-node map, then calls UpdatePlot; the check
 * boxes and radio buttons also call UpdatePlot. UpdatePlot builds one graph, or one per parameter
 * id or per node when plots are separated, and walks the tree through AddLines into AddDatumLine,
 * which reads each datum's value for every key. The current graph and the running Y-axis label are
 * fields shared by these calls. Setting Keys does not redraw, so for a key change to show, Keys
 * must be set before Datums or be followed by an UpdatePlot call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BelneLia.ProcessTools.Plotter;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    public partial class DatumPlotCtrl : UserControl
    {
        /// <summary>
        /// Callback hooks attached to each graph's X axis; they carry the custom label callback.
        /// </summary>
        PlotterCallBacks _callbacks;
        PlotSupport _plot;
        /// <summary>
        /// Graph most recently created by UpdatePlot. NewLine and the title and label code add to
        /// it, so it must be set before AddLines runs.
        /// </summary>
        PlotterGraph _graph;

        KeyCollection _keys;
        DatumCollection _datums;

        /// <summary>
        /// Nodes in first-seen order, one entry each. In separate-plot equipment mode, index i
        /// selects the node for graph i.
        /// </summary>
        List<EquipmentNodeBase> _nodes = new List<EquipmentNodeBase>();
        /// <summary>
        /// Distinct ids of numeric scalar parameters, one per graph in separate-plot parameter
        /// mode.
        /// </summary>
        List<string> _datumIds = new List<string>();
        /// <summary>
        /// Maps a datum's InstanceId to its node; the first mapping wins. It is used to pick each
        /// node graph's datums.
        /// </summary>
        Dictionary<string, EquipmentNodeBase> _nodeDictionary = new Dictionary<string, EquipmentNodeBase>();

        /// <summary>
        /// True when every key is a SolveKey. X values then become calculation times as OLE
        /// automation dates, and the axis shows dates instead of key labels.
        /// </summary>
        bool _allSolveKeys;

        string _yAxisLabel;

        public DatumPlotCtrl()
        {
            InitializeComponent();
            // The plot wrapper is created before the callbacks object, which takes it. Loading and
            // saving from the plotter are disabled.
            this._plot = new PlotSupport(pcPlot);
            pcPlot.AllowLoad = false;
            pcPlot.AllowSave = false;
            pcPlot.PlotControl.AutoFramePosition = false;
            this._callbacks = new PlotterCallBacks( _plot );
            _callbacks.OnPlotterLabelPosCallBack = PlotterLabelPosCallBack;
        }

        /// <summary>
        /// Supplies X-axis labels when keys are not all solve keys, since points then sit at key
        /// indexes. A label value within 1e-6 of an in-range integer gets that key's text, any
        /// other tick gets blank text, and 1 is returned. For other axes, or when dates are used, 0
        /// is returned and the text is left alone. Example: with three keys, 2.0 gives the text of
        /// _keys[2], while 2.5 or 3.0 give "".
        /// </summary>
        private int PlotterLabelPosCallBack(PlotterGraph graph, EPAxisID AxisID, Double dLabelValue, ref String dLabelText, ref double dReturn)
        {
            if (_allSolveKeys)
            {
                return 0;
            }
            else if (AxisID == EPAxisID.EP_XAXISID1)
            {
                int ipos = (int)Math.Round(dLabelValue);
                if (_keys != null && ipos >= 0 && ipos < _keys.Count && Math.Abs(dLabelValue - ipos) < 1.0e-6)
                {
                    dLabelText = _keys[ipos].ToString();
                }
                else
                {
                    dLabelText = "";
                }
                return 1;
            }
            return 0;
        }

        public KeyCollection Keys
        {
            get
            {
                return _keys;
            }
            set
            {
                // A non-null empty collection counts as all solve keys, since the loop never runs;
                // a null collection counts as not.
                _keys = value;
                if (_keys != null)
                {
                    _allSolveKeys = true;
                    foreach (object key in Keys)
                    {
                        _allSolveKeys = key is SolveKey;
                        if (!_allSolveKeys)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    _allSolveKeys = false;
                }
            }
        }

        public DatumCollection Datums
        {
            get
            {
                return _datums;
            }
            set
            {
                // Reference comparison: reassigning the same instance neither rebuilds the lists
                // nor redraws.
                if (_datums != value)
                {
                    _datums = value;
                    SetLists();
                    UpdatePlot();
                }
            }
        }

        // Create internal data members (used in creating the plot)
        // NOTE: this routine assumes that the datum collection 
        // does not change structurally once a datum collection 
        // has been selected.
        //
        void SetLists()
        {
            // Cleared first, so a null collection leaves nothing to plot.
            _nodes.Clear();
            _datumIds.Clear();
            _nodeDictionary.Clear();

            if (_datums == null)
            {
                return;
            }

            AddDatumsFromList(_datums.DatumList, null);
        }

        /// <summary>
        /// Recursive walk. Parameter datums are attributed to the node passed in, or to their own
        /// Node at top level; once a nested collection supplies a node, its descendants inherit it.
        /// Every parameter datum's node is recorded, but only numeric scalar parameters add ids.
        /// Datums of any other kind are skipped.
        /// </summary>
        void AddDatumsFromList(List<Datum> datumList, EquipmentNodeBase node)
        {
            if (datumList == null)
            {
                return;
            }

            foreach (Datum datum in datumList)
            {
                if (datum is BaseParameterDatum)
                {
                    BaseParameterDatum bpDatum = (BaseParameterDatum)datum;
                    EquipmentNodeBase equipmentNode = node == null ? bpDatum.Node : node;
                    if (!_nodes.Contains(equipmentNode))
                    {
                        _nodes.Add(equipmentNode);
                    }

                    // The scalar bit is tested on its own, then the type is masked out so only
                    // double and integer scalars qualify.
                    if ((datum.TypeOfDatum & DatumType.Scalar) == DatumType.Scalar)
                    {
                        if (((datum.TypeOfDatum & DatumType.TypeMask) == DatumType.Double) ||
                            ((datum.TypeOfDatum & DatumType.TypeMask) == DatumType.Integer))
                        {
                            if (!_datumIds.Contains(bpDatum.Id))
                            {
                                _datumIds.Add(bpDatum.Id);
                            }
                        }
                    }

                    if (!_nodeDictionary.ContainsKey(bpDatum.InstanceId))
                    {
                        _nodeDictionary.Add(bpDatum.InstanceId, equipmentNode);
                    }
                }
                else if (datum is DatumCollection)
                {
                    AddDatumsFromList((datum as DatumCollection).DatumList, node == null ? (datum as DatumCollection).Node : node);
                }
            }
        }

        public void UpdatePlot()
        {
            // Every graph is cleared and rebuilt on each call.
            _plot.Clear();

            int numPlots = 1;
            // With separate plots on, the count comes from the lists built by SetLists. For
            // example, three distinct parameter ids give three graphs, and graph i holds only
            // datums with id _datumIds[i]. An empty list gives no graphs.
            if (cbSeparatePlots.Checked)
            {
                if (rbParameter.Checked)
                {
                    numPlots = _datumIds.Count;
                }
                else
                {
                    numPlots = _nodes.Count;
                }
            }

            for (int i = 0; i < numPlots; ++i)
            {
                _graph = _plot.NewGraph(i, numPlots, PlotStyle.Normal, "", TitlePos.EP_TITLE_TOPLEFT, AnnotatePos.EP_ANNO_TOPRIGHT, true);

                _graph.Axis(PlotAxis.EP_XAXISID1, 0.0, 0.0, AxisType.Linear, false, true, Color.Black, "Key", null, null);
                _graph.Axis(PlotAxis.EP_YAXISID1, 0, 0, AxisType.Linear, false, true, Color.Black, "Value", null, null);

                // Datums without solve keys use the key collection to indicate position along X axis (keys are
                // removed from collection when user deselects them in the UI).

                _graph.SetAxisLabelCallbacks(EPAxisID.EP_XAXISID1, _callbacks);
                _graph.AxisFlags(PlotAxis.EP_XAXISID1, true, false, true, true, true);

                if (_allSolveKeys)
                {
                    _graph.SetAxisFormat(PlotAxis.EP_XAXISID1, EAxisFormat.EP_USER, "ddddd\rt");
                    _graph.AxisTitle(PlotAxis.EP_XAXISID1, "Date");
                }

                // Reset for each graph; AddDatumLine fills it from the lines added, and it then
                // becomes the Y-axis title.
                _yAxisLabel = "";
                if (_datums != null && _datums.Count > 0)
                {
                    if (!cbSeparatePlots.Checked)
                    {
                        AddLines(_datums);
                    }
                    else
                    {
                        AddLines(_datums, i);
                    }
                }

                _graph.AxisTitle(PlotAxis.EP_YAXISID1, _yAxisLabel);
            }

            _plot.Refresh();
        }

        void AddLines(DatumCollection datums)
        {
            foreach (Datum datum in datums.DatumList)
            {
                if (datum is DatumCollection)
                {
                    AddLines(datum as DatumCollection);
                }
                else if ((datum.TypeOfDatum & DatumType.Scalar) == DatumType.Scalar)
                {
                    if (((datum.TypeOfDatum & DatumType.TypeMask) == DatumType.Double) ||
                        ((datum.TypeOfDatum & DatumType.TypeMask) == DatumType.Integer))
                    {
                        AddDatumLine(datum);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only numeric scalars whose id equals the graph's parameter id, or whose node,
        /// found by instance id, is the graph's node. The graph is titled with the last matching
        /// datum name or with the node name. Every call, nested ones included, assigns the title
        /// when it finishes, so the outermost call's assignment is the one kept.
        /// </summary>
        void AddLines(DatumCollection datums, int plotIndex)        
        {
            // If all datums are being plotted in a single plot then just use
            // the other AddLines function.
            if (!cbSeparatePlots.Checked)
            {
                AddLines(datums);
                return;
            }

            string prevName = "";
            foreach (Datum datum in datums.DatumList)
            {
                if (datum is DatumCollection)
                {
                    // Note that this call is recursive ...
                    AddLines(datum as DatumCollection, plotIndex);
                }
                else if ((datum.TypeOfDatum & DatumType.Scalar) == DatumType.Scalar)
                {
                    if (((datum.TypeOfDatum & DatumType.TypeMask) == DatumType.Double) ||
                        ((datum.TypeOfDatum & DatumType.TypeMask) == DatumType.Integer))
                    {
                        if (rbParameter.Checked)
                        {
                            if ((datum as BaseParameterDatum).Id != _datumIds[plotIndex])
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (!_nodeDictionary.ContainsKey(datum.InstanceId) ||
                                _nodeDictionary[datum.InstanceId] != _nodes[plotIndex])
                            {
                                continue;
                            }
                        }

                        AddDatumLine(datum);
                        prevName = datum.Name;
                    }
                }
            }

            if (rbParameter.Checked)
            {
                _graph.Title = prevName;
            }
            else
            {
                _graph.Title = _nodes[plotIndex].Name;
            }
        }

        /// <summary>
        /// Adds one line per datum, with a point per key. The X value is the key's calculation time
        /// when all keys are solve keys, otherwise the key's index. The index advances even for
        /// skipped values, so positions stay aligned with the label callback. Non-finite values are
        /// skipped, and the next point drawn is flagged as following a gap. A datum that is neither
        /// a double nor an integer scalar adds a line with no points.
        /// </summary>
        void AddDatumLine(Datum datum)
        {
            PlotterLine line = NewLine(datum);
            int i = 0;
            double vdata;
            double minValue = double.MinValue;
            double maxValue = double.MaxValue;
            bool missingValue = false;

            // Only double datums carry display units; integer values are plotted raw, and their
            // axis label has no unit.
            UnitConverter units = null;
            if (datum is DoubleScalarDatum)
            {
                units = (datum as DoubleScalarDatum).DisplayUnits;
            }
            string yAxisLabel = datum.Name;
            if (units != null)
            {
                yAxisLabel = yAxisLabel + ", " + units.ExternalUnit;
            }

            foreach (object key in _keys)
            {
                if (datum is DoubleScalarDatum)
                {
                    vdata = (datum as DoubleScalarDatum).GetKeyValue(key);
                }
                else if (datum is IntegerScalarDatum)
                {
                    vdata = (datum as IntegerScalarDatum).GetKeyValue(key);
                }
                else
                {
                    break;
                }

                // We don't want to plot datums containing infinity or NaN.
                if (Double.IsNaN(vdata) || Double.IsInfinity(vdata))
                {
                    missingValue = true;
                    ++i;
                    continue;
                }

                // Apply display units
                if (units != null)
                {
                    vdata = units.External(vdata);
                }

                // Store upper and lower values for normalised plot
                if (cbNormalise.Checked)
                {
                    minValue = Math.Max(vdata, minValue);
                    maxValue = Math.Min(vdata, maxValue);
                }
                else if (_allSolveKeys)
                {
                    line.Point((key as SolveKey).CalculationTime.ToOADate(), vdata, 0.0, missingValue, "");
                }
                else
                {
                    line.Point((double)i, vdata, 0.0, missingValue, "");
                }

                missingValue = false;
                ++i;
            }

            // Second loop for normalised plot.
            if (cbNormalise.Checked)
            {
                i = 0;
                missingValue = false;
                foreach (object key in _keys)
                {
                    if (datum is DoubleScalarDatum)
                    {
                        vdata = (datum as DoubleScalarDatum).GetKeyValue(key);
                    }
                    else if (datum is IntegerScalarDatum)
                    {
                        vdata = (datum as IntegerScalarDatum).GetKeyValue(key);
                    }
                    else
                    {
                        break;
                    }

                    if (Double.IsNaN(vdata) || Double.IsInfinity(vdata))
                    {
                        missingValue = true;
                        ++i;
                        continue;
                    }

                    if (units != null)
                    {
                        vdata = units.External(vdata);
                    }

                    // Normalise to 1 ...
                    double refVal = Math.Abs((minValue + maxValue) / 2.0);
                    // The reference is the magnitude of the midpoint of the extremes. Example:
                    // values 2, 4 and 6 give refVal 4, so the points become 0.5, 1 and 1.5. A zero
                    // midpoint, such as from -3 and 3, leaves the values unscaled.
                    if (refVal != 0.0)
                    {
                        vdata = vdata / refVal;
                    }

                    if (_allSolveKeys)
                    {
                        line.Point((key as SolveKey).CalculationTime.ToOADate(), vdata, 0.0, missingValue, "");
                    }
                    else
                    {
                        line.Point((double)i, vdata, 0.0, missingValue, "");
                    }

                    missingValue = false;
                    ++i;
                }
                // Normalised lines return here, so they never set the absolute label or draw
                // warning limits.
                _yAxisLabel = Resources.YAxisNormalised;
                return;
            }

            // set axis label...
            else
            {
                // The first line's "name, unit" becomes the axis title. Once a line with a
                // different label joins the same graph, the generic absolute label is used.
                if (string.IsNullOrEmpty(_yAxisLabel))
                {
                    _yAxisLabel = yAxisLabel;
                }
                else if (_yAxisLabel != yAxisLabel)
                {
                    _yAxisLabel = Resources.YAxisAbsolute;
                }
            }

            // Add warning limits if requested
            if (datum is DoubleScalarDatum && cbShowLimits.Checked)
            {
                BaseParameterDatum parameter = datum as BaseParameterDatum;

                // Limit lines are drawn only if some key has a finite limit strictly inside the
                // double range; MinValue and MaxValue mean no limit.
                bool addWarningLimits = false;
                foreach (object key in _keys)
                {
                    if ((!Double.IsNaN(parameter.GetMinWarningValue(key)) && parameter.GetMinWarningValue(key) > double.MinValue) ||
                        (!Double.IsNaN(parameter.GetMaxWarningValue(key)) && parameter.GetMaxWarningValue(key) < double.MaxValue))
                    {
                        addWarningLimits = true;
                        break;
                    }
                }

                if (addWarningLimits)
                {
                    PlotterLine limitLine = NewLine(datum);
                    limitLine.LineStyle = LineStyle.EP_DOTTED;
                    limitLine.LineColour = line.LineColour;
                    limitLine.SetLineAnnotation(parameter.Node.Name + " " + parameter.Name + " limits");

                    // Do upper and lower warning limits separately so we don't get a line joining min and max points (EP_LINE doesn't support
                    // missing values - EP_POINT and EP_SCATTER provide similar functionality but with different line styles). 
                    for (int j = 0; j < 2; ++j)
                    {
                        i = 0;
                        // Starts each pass flagged as a gap, so the upper limits begin a fresh
                        // segment.
                        missingValue = true;

                        foreach (object key in _keys)
                        {
                            if (j == 0)
                            {
                                vdata = parameter.GetMinWarningValue(key);
                            }
                            else
                            {
                                vdata = parameter.GetMaxWarningValue(key);
                            }

                            if (Double.IsNaN(vdata) || Double.IsInfinity(vdata) || vdata == double.MinValue || vdata == double.MaxValue)
                            {
                                missingValue = true;
                                ++i;
                                continue;
                            }

                            if (units != null)
                            {
                                vdata = units.External(vdata);
                            }

                            if (_allSolveKeys)
                            {
                                limitLine.Point((key as SolveKey).CalculationTime.ToOADate(), vdata, 0.0, missingValue, "");
                            }
                            else
                            {
                                limitLine.Point((double)i, vdata, 0.0, missingValue, "");
                            }

                            missingValue = false;
                            ++i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The new line is labelled with the node name and the datum name, so the datum must be a
        /// parameter datum with a node.
        /// </summary>
        PlotterLine NewLine(Datum datum)
        {
            BaseParameterDatum parameter = datum as BaseParameterDatum;

            // New line property is added to the latest (current) graph
            PlotterLine line = _graph.NewLine();
            line.SetLineOptions(LineType.Points, FillStyle.None, parameter.Node.Name + " " + parameter.Name);
            line.LineStyle = LineStyle.SolidLine;
            line.SymbolType = SymbolType.NoSymbols;

            return line;
        }

        private void cbNormalise_CheckedChanged(object sender, EventArgs e)
        {
            // Limits are not drawn for normalised lines, so the option is disabled while
            // normalising.
            cbShowLimits.Enabled = !cbNormalise.Checked;
            UpdatePlot();
        }

        private void cbSeparatePlots_CheckedChanged(object sender, EventArgs e)
        {
            // The parameter/equipment choice only matters when plots are separated.
            rbEquipmentItem.Enabled = rbParameter.Enabled = cbSeparatePlots.Checked;
            UpdatePlot();
        }

        /// <summary>
        /// Toggling the radio pair fires this for either button, so one handler covers both.
        /// </summary>
        private void rbEquipmentItem_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePlot();
        }

        private void cbShowLimits_CheckedChanged(object sender, EventArgs e)
        {
            UpdatePlot();
        }
    }
}
