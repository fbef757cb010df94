// Stand-in for the helper classes of the ActiveX plotting control (BelneLia.ProcessTools.Plotter):
// PlotSupport builds the graphs inside an AxPlotContainer, PlotterCallBacks carries the label and
// point-track callbacks, RGraphCoords is a graph's place in the container.
using System;
using System.Drawing;

namespace BelneLia.ProcessTools.Plotter
{
	/// <summary>Supplies the text of an axis label at a value; returns non-zero when it set the text (and, in position, where to put it).</summary>
	public delegate int LabelPosCallBack(PlotterGraph graph, EPAxisID axisId, double value, ref string text, ref double position);

	/// <summary>Told the point under the mouse (pixels and graph values); may move the point and set the text shown there.</summary>
	public delegate void PointTrackCallBack(PlotterGraph graph, EPAxisID fixedAxisId, int x, int y, ref double dX, ref double dY, ref double dZ, TrackStatus status, ref string text);

	/// <summary>
	/// A graph's place in the container: column x1 of x2 columns and row y1 of y2 rows; 0, 1, 0, 1
	/// is the whole container.
	/// </summary>
	public struct RGraphCoords
	{
		public int x1;
		public int x2;
		public int y1;
		public int y2;
	}

	/// <summary>
	/// The callbacks a plot calls: OnPlotterLabelPosCallBack for the labels of the axes it is set on
	/// (PlotterGraph.SetAxisLabelCallbacks), OnPointTrackCallBack when the mouse tracks a point
	/// (AxPlotContainer.PointTrackCallback).
	/// </summary>
	public class PlotterCallBacks
	{
		public PlotterCallBacks(PlotSupport plot)
		{
			FixedAxisID = -1;
		}

		public LabelPosCallBack OnPlotterLabelPosCallBack { get; set; }

		public PointTrackCallBack OnPointTrackCallBack { get; set; }

		/// <summary>
		/// The axis held during the current track: the x axis (0) while Shift is held, else -1.
		/// </summary>
		public int FixedAxisID { get; internal set; }
	}

	/// <summary>
	/// Builds and redraws the graphs of one AxPlotContainer.
	/// </summary>
	public class PlotSupport
	{
		internal static readonly Color[] Colours =
		{
			Color.Blue, Color.Red, Color.Green, Color.DarkOrange, Color.Purple, Color.Brown,
			Color.Teal, Color.Magenta, Color.Olive, Color.Navy, Color.Maroon, Color.DarkCyan
		};

		private readonly AxPlotContainer _container;

		public PlotSupport(AxPlotContainer container)
		{
			_container = container;
		}

		/// <summary>The line colours, in the order SetLineColourByIndex and new lines take them.</summary>
		public Color[] ColourSet
		{
			get { return Colours; }
		}

		public void BeginUpdate()
		{
			_container.BeginInit();
		}

		public void EndUpdate()
		{
			_container.EndInit();
		}

		/// <summary>Removes every graph.</summary>
		public void Clear()
		{
			_container.Graphs.Clear();
			_container.RefreshPlot();
		}

		/// <summary>Redraws the graphs.</summary>
		public void Refresh()
		{
			_container.RefreshPlot();
		}

		/// <summary>
		/// The place of graph index of count: a grid of about as many columns as rows, filled
		/// row by row, e.g. graph 4 of 6 is column 1 of 3 in row 1 of 2.
		/// </summary>
		public RGraphCoords GetGraphCoords(int index, int count)
		{
			return Place(index, count);
		}

		internal static RGraphCoords Place(int index, int count)
		{
			RGraphCoords coords;
			coords.x2 = Math.Max(1, (int)Math.Ceiling(Math.Sqrt(count)));
			coords.y2 = Math.Max(1, (count + coords.x2 - 1) / coords.x2);
			coords.x1 = index % coords.x2;
			coords.y1 = index / coords.x2;
			return coords;
		}

		/// <summary>A new graph in the place of graph index of count (see GetGraphCoords).</summary>
		public PlotterGraph NewGraph(int index, int count, PlotStyle style, string title, TitlePos titlePos, AnnotatePos annotatePos, bool show)
		{
			RGraphCoords coords = GetGraphCoords(index, count);
			return NewGraph(coords.x1, coords.x2, coords.y1, coords.y2, style, title, titlePos, annotatePos, show);
		}

		/// <summary>A new graph in column x1 of x2 and row y1 of y2, hidden until AddGraph unless show.</summary>
		public PlotterGraph NewGraph(int x1, int x2, int y1, int y2, PlotStyle style, string title, TitlePos titlePos, AnnotatePos annotatePos, bool show)
		{
			PlotterGraph graph = new PlotterGraph(style, title, titlePos, annotatePos);
			if (show)
				graph.AddGraph(x1, x2, y1, y2);
			else
				graph.HideGraph();
			_container.Graphs.Add(graph);
			return graph;
		}
	}
}
