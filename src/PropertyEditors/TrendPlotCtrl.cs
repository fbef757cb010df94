/*
 * Solves a flowsheet at evenly spaced values of one input, and optionally of a second input, then
 * plots the chosen outputs against the first input. GeneratePlot writes each step into the inputs,
 * solves, and records every output's value for each point and each step of the second input. After
 * the sweep it puts the inputs back and solves once more. Only then does it draw the graphs
 * through PlotSupport. The delete button only raises DeletePlotClick; the owner decides what
 * removing the page means.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace;
using BelneLia.ProcessTools.Plotter;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    /// <summary>
    /// One trend page: the outputs solved over the range of one input, or of two inputs (one
    /// line for each value of the second), plotted in display units.
    /// </summary>
    public class TrendPlotCtrl : UserControl
    {
        private AxPlotContainer pcPlot;
        private Button bDelete;
        private PlotSupport _plot;

        public event EventHandler DeletePlotClick;

        public TrendPlotCtrl()
        {
            InitializeComponent();
            // PlotSupport wraps the container created by InitializeComponent, so it must be built
            // after that call.
            _plot = new PlotSupport(pcPlot);
        }

        private void InitializeComponent()
        {
            this.pcPlot = new AxPlotContainer();
            this.bDelete = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.pcPlot)).BeginInit();
            this.SuspendLayout();
            this.pcPlot.Dock = DockStyle.Fill;
            this.bDelete.Dock = DockStyle.Bottom;
            this.bDelete.Text = "Delete plot";
            this.bDelete.Click += new EventHandler(this.bDelete_Click);
            this.Controls.Add(this.pcPlot);
            this.Controls.Add(this.bDelete);
            this.Name = "TrendPlotCtrl";
            this.Size = new Size(400, 300);
            ((System.ComponentModel.ISupportInitialize)(this.pcPlot)).EndInit();
            this.ResumeLayout(false);
        }

        private void bDelete_Click(object sender, EventArgs e)
        {
            if (DeletePlotClick != null)
                DeletePlotClick(this, e);
        }

        /// <summary>
        /// Solves the flowsheet at each point of the inputs' ranges (minimum and maximum in
        /// internal units), plots every output against the first input and puts the inputs back
        /// as they were.
        /// </summary>
        public void GeneratePlot(FlowsheetModel flowsheet,
            DoubleScalarDatum input1, double minimum1, double maximum1, int points1,
            DoubleScalarDatum input2, double minimum2, double maximum2, int points2,
            ListBox.ObjectCollection outputs, bool multiGraph, bool normalise, bool showErrors)
        {
            // Without a flowsheet, a first input or at least one output there is nothing to sweep,
            // and the current plot is left untouched.
            if (flowsheet == null || input1 == null || outputs == null || outputs.Count == 0)
                return;
            // With no second input, the outer loop runs once. A points count below 1 is raised to
            // 1, which gives a single point at the minimum.
            int count2 = input2 == null ? 1 : Math.Max(1, points2);
            var x = new double[Math.Max(1, points1)];
            // Indexed by output and second-input step; each list holds one array of values per
            // first-input point.
            var results = new List<double[]>[outputs.Count, count2];
            // Marks which point and second-input step solved with at least an error, for the "!"
            // labels.
            var errors = new bool[x.Length, count2];
            double saved1 = input1.CurrentValue;
            double saved2 = input2 == null ? double.NaN : input2.CurrentValue;
            // Each key's value, put back after the trend: setting the design value back copies it into
            // configurations that equal the last step.
            var keyValues1 = new Dictionary<object, double>(input1.DatumValues);
            var keyValues2 = input2 == null ? null : new Dictionary<object, double>(input2.DatumValues);
            ErrorCollection errorList = new ErrorCollection();
            try
            {
                for (int j = 0; j < count2; j++)
                {
                    if (input2 != null)
                        input2.CurrentValue = Step(minimum2, maximum2, j, count2);
                    for (int i = 0; i < x.Length; i++)
                    {
                        input1.CurrentValue = Step(minimum1, maximum1, i, x.Length);
                        x[i] = input1.DisplayValue;
                        flowsheet.ClearEquations();
                        // A point counts as failed when the severity returned is MessageType.Error
                        // or higher; its values are still recorded and plotted.
                        errors[i, j] = flowsheet.SimulateOrSolve(errorList) >= MessageType.Error;
                        for (int k = 0; k < outputs.Count; k++)
                        {
                            // Each list is created on the first point of its step and then grows
                            // to x.Length entries.
                            if (results[k, j] == null)
                                results[k, j] = new List<double[]>();
                            results[k, j].Add(OutputValues(outputs[k] as BaseParameterDatum));
                        }
                    }
                }
            }
            finally
            {
                // Restoring in finally puts the inputs back even if a solve throws. The current
                // values are restored before the per-key values.
                input1.CurrentValue = saved1;
                if (input2 != null)
                    input2.CurrentValue = saved2;
                foreach (KeyValuePair<object, double> keyValue in keyValues1)
                    input1.SetKeyValue(keyValue.Key, keyValue.Value);
                if (input2 != null)
                    foreach (KeyValuePair<object, double> keyValue in keyValues2)
                        input2.SetKeyValue(keyValue.Key, keyValue.Value);
                // The closing solve leaves the flowsheet's results matching the restored inputs
                // rather than the last trend point.
                flowsheet.ClearEquations();
                flowsheet.SimulateOrSolve(errorList);
            }

            _plot.Clear();
            // In multi-graph mode each output gets its own graph, and the graph count is passed so
            // the plotter can lay them out. Otherwise every output adds lines to one shared graph.
            int graphs = multiGraph ? outputs.Count : 1;
            PlotterGraph graph = null;
            int colour = 0;
            for (int k = 0; k < outputs.Count; k++)
            {
                BaseParameterDatum output = outputs[k] as BaseParameterDatum;
                // In single-graph mode only the first output creates the graph and its axes.
                if (graph == null || multiGraph)
                {
                    graph = _plot.NewGraph(multiGraph ? k : 0, graphs, PlotStyle.Normal, multiGraph ? output.Name : Properties.Resources.TrendResults,
                        TitlePos.EP_TITLE_TOPLEFT, AnnotatePos.EP_ANNO_TOPRIGHT, true);
                    graph.Axis(PlotAxis.EP_XAXISID1, 0, 0, AxisType.Linear, false, true, Color.Black, AxisTitle(input1), null, null);
                    graph.Axis(PlotAxis.EP_YAXISID1, 0, 0, AxisType.Linear, false, true, Color.Black,
                        normalise ? Properties.Resources.YAxisNormalised : (multiGraph ? AxisTitle(output) : Properties.Resources.YAxisAbsolute), null, null);
                }
                for (int j = 0; j < count2; j++)
                {
                    // A list-valued output gives one line per element, counted from its first
                    // point. Element lines are named with CompositionDataCollection.Name.
                    int width = results[k, j][0].Length;
                    for (int c = 0; c < width; c++)
                    {
                        PlotterLine line = graph.NewLine();
                        string name = output.Node.Name + " " + output.Name + (width > 1 ? " " + CompositionDataCollection.Name(c) : "");
                        // Each line is labelled with the second input's step value, converted to
                        // display units when the input has them, to four significant digits.
                        if (input2 != null)
                            name += string.Format(CultureInfo.CurrentCulture, ", {0} = {1:G4}", input2.Name, input2.DisplayUnits == null ?
                                Step(minimum2, maximum2, j, count2) : input2.DisplayUnits.External(Step(minimum2, maximum2, j, count2)));
                        line.SetLineOptions(LineType.Points, FillStyle.None, name);
                        line.LineStyle = LineStyle.SolidLine;
                        line.SymbolType = SymbolType.NoSymbols;
                        // The colour index keeps counting across outputs, steps and elements, so
                        // every line asks for the next colour.
                        line.SetLineColourByIndex(colour++);
                        double scale = 1.0;
                        // Normalising divides by the largest absolute value on the line; for
                        // example 2, -5 and 4 become 0.4, -1 and 0.8. An all-zero line keeps a
                        // scale of 1.
                        if (normalise)
                        {
                            scale = 0;
                            foreach (double[] values in results[k, j])
                                scale = Math.Max(scale, Math.Abs(values[c]));
                            scale = scale == 0 ? 1.0 : 1.0 / scale;
                        }
                        for (int i = 0; i < x.Length; i++)
                        {
                            double y = results[k, j][i][c] * scale;
                            if (showErrors && errors[i, j])
                                line.Point(x[i], y, "!");
                            else
                                line.Point(x[i], y);
                        }
                    }
                }
            }
            _plot.Refresh();
        }

        private static double Step(double minimum, double maximum, int index, int count)
        {
            // Evenly spaced steps that include both ends; for example minimum 10, maximum 20 and
            // count 3 give 10, 15 and 20. A count below 2 always gives the minimum.
            return count < 2 ? minimum : minimum + (maximum - minimum) * index / (count - 1);
        }

        private static string AxisTitle(BaseParameterDatum datum)
        {
            UnitConverter units = datum.DisplayUnits;
            // Gives "name, unit", or just the name when there is no display unit.
            return units == null || string.IsNullOrEmpty(units.ExternalUnit) ? datum.Name : datum.Name + ", " + units.ExternalUnit;
        }

        /// <summary>The output's current value, or its list of values, in display units.</summary>
        private static double[] OutputValues(BaseParameterDatum output)
        {
            object value = ParameterDatumSupport.GetDatumValue(output, output.CurrentKey);
            UnitConverter units = output.DisplayUnits;
            IList<double> list = value as IList<double>;
            // A scalar becomes a one-element array. A list is copied first, so the unit conversion
            // below never alters the datum's own list.
            double[] values = list == null ? new double[] { Convert.ToDouble(value, CultureInfo.InvariantCulture) } : new List<double>(list).ToArray();
            for (int i = 0; i < values.Length && units != null; i++)
                values[i] = units.External(values[i]);
            return values;
        }
    }
}
