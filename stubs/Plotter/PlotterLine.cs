// Stand-in for a line of the ActiveX plotting control (BelneLia.ProcessTools.Plotter): its points,
// pen, colour and annotation, drawn by its PlotterGraph as the x-y projection of the points.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BelneLia.ProcessTools.Plotter
{
	/// <summary>
	/// One line (or set of bars) of a graph.
	/// </summary>
	public class PlotterLine
	{
		private struct PlotPoint
		{
			public double X;
			public double Y;
			public bool Gap;
			public string Text;
		}

		private readonly List<PlotPoint> _points = new List<PlotPoint>();
		private PlotterGraph _graph;
		private LineType _type;
		private Color _fillColour = Color.Empty;

		internal PlotterLine(PlotterGraph graph, Color colour)
		{
			_graph = graph;
			LineColour = colour;
		}

		public Color LineColour { get; set; }

		public LineStyle LineStyle { get; set; }

		public FillStyle FillStyle { get; set; }

		public SymbolType SymbolType { get; set; }

		/// <summary>The text shown for the line in the graph's annotation (legend).</summary>
		internal string Annotation { get; private set; }

		internal bool Visible
		{
			get { return LineStyle != LineStyle.NoLine; }
		}

		public void SetLineOptions(LineType type, FillStyle fill, string annotation)
		{
			_type = type;
			FillStyle = fill;
			Annotation = annotation;
		}

		public void LineColourOptions(LineStyle style, Color lineColour, Color fillColour, SymbolType symbol, Color symbolColour)
		{
			LineStyle = style;
			LineColour = lineColour;
			_fillColour = fillColour;
			SymbolType = symbol;
		}

		public void SetLineColourByIndex(int index)
		{
			LineColour = PlotSupport.Colours[index % PlotSupport.Colours.Length];
		}

		public void SetLineAnnotation(string annotation)
		{
			Annotation = annotation;
		}

		public void Point(double x, double y)
		{
			Point(x, y, 0.0, false, null);
		}

		/// <summary>A point of a 3D graph; the stand-in draws its x-y projection.</summary>
		public void Point(double x, double y, double z)
		{
			Point(x, y, z, false, null);
		}

		/// <summary>A point with its text written beside it.</summary>
		public void Point(double x, double y, string text)
		{
			Point(x, y, 0.0, false, text);
		}

		/// <summary>A point; gap set means it is not joined to the point before it.</summary>
		public void Point(double x, double y, double z, bool gap, string text)
		{
			PlotPoint point;
			point.X = x;
			point.Y = y;
			point.Gap = gap;
			point.Text = text;
			_points.Add(point);
		}

		/// <summary>Removes the points.</summary>
		public void Clear()
		{
			_points.Clear();
		}

		/// <summary>Takes the line off its graph.</summary>
		public void DeleteFromGraph()
		{
			if (_graph != null)
				_graph.Lines.Remove(this);
			_graph = null;
		}

		/// <summary>Widens the x and y ranges to take in the points.</summary>
		internal void Extent(ref double x0, ref double x1, ref double y0, ref double y1)
		{
			foreach (PlotPoint p in _points)
			{
				if (!Finite(p))
					continue;
				x0 = Math.Min(x0, p.X);
				x1 = Math.Max(x1, p.X);
				y0 = Math.Min(y0, p.Y);
				y1 = Math.Max(y1, p.Y);
			}
		}

		private static bool Finite(PlotPoint p)
		{
			return !double.IsNaN(p.X) && !double.IsNaN(p.Y) && !double.IsInfinity(p.X) && !double.IsInfinity(p.Y);
		}

		/// <summary>Draws the line with map turning graph values into pixels.</summary>
		internal void Draw(Graphics graphics, Font font, Func<double, double, PointF> map)
		{
			if (!Visible || _points.Count == 0)
				return;
			using (Pen pen = new Pen(LineColour, 1.5f))
			using (Brush brush = new SolidBrush(LineColour))
			{
				pen.DashStyle = LineStyle == LineStyle.DashLine ? DashStyle.Dash : LineStyle == LineStyle.EP_DOTTED ? DashStyle.Dot : DashStyle.Solid;
				if (_type == LineType.Bar)
				{
					// Each pair of points is two opposite corners of a bar.
					using (Brush fill = new SolidBrush(Color.FromArgb(96, _fillColour.IsEmpty ? LineColour : _fillColour)))
						for (int i = 0; i + 1 < _points.Count; i += 2)
						{
							if (!Finite(_points[i]) || !Finite(_points[i + 1]))
								continue;
							PointF a = map(_points[i].X, _points[i].Y), b = map(_points[i + 1].X, _points[i + 1].Y);
							RectangleF bar = RectangleF.FromLTRB(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
							if (FillStyle != FillStyle.None)
								graphics.FillRectangle(fill, bar);
							graphics.DrawRectangle(pen, bar.X, bar.Y, bar.Width, bar.Height);
						}
				}
				else
					for (int i = 1; i < _points.Count; i++)
						if (!_points[i].Gap && Finite(_points[i - 1]) && Finite(_points[i]))
							graphics.DrawLine(pen, map(_points[i - 1].X, _points[i - 1].Y), map(_points[i].X, _points[i].Y));
				foreach (PlotPoint p in _points)
					if (!string.IsNullOrEmpty(p.Text) && Finite(p))
					{
						PointF at = map(p.X, p.Y);
						graphics.DrawString(p.Text, font, brush, at.X + 3, at.Y - font.Height);
					}
			}
		}
	}
}
