// Stand-in for a graph of the ActiveX plotting control (BelneLia.ProcessTools.Plotter): its place
// in the container, title, axes and lines. It draws a plain 2D graph (a 3D graph as its x-y
// projection) with axes scaled to the lines when no range is given.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;

namespace BelneLia.ProcessTools.Plotter
{
	/// <summary>
	/// One graph of an AxPlotContainer.
	/// </summary>
	public class PlotterGraph
	{
		private class AxisState
		{
			public double Minimum;
			public double Maximum;
			public bool Reversed;
			public bool Visible = true;
			public Color Colour = Color.Black;
			public string Title;
			public string Format;
			public bool DateFormat;
			public Font Font;
			public bool Grid;
			public bool MinorTicks;
			public bool Ticks = true;
			public bool Labels = true;
			public bool CallbackLabels;
			public EPAxisID CallbackAxis;
			public PlotterCallBacks Callbacks;
		}

		internal readonly List<PlotterLine> Lines = new List<PlotterLine>();
		private readonly Dictionary<PlotAxis, AxisState> _axes = new Dictionary<PlotAxis, AxisState>();
		private readonly PlotStyle _style;
		private readonly TitlePos _titlePos;
		private AnnotatePos _annotatePos;
		private RGraphCoords _coords;

		// Plot area and ranges of the last drawing, which turn mouse positions into values.
		private RectangleF _area;
		private double _x0, _x1, _y0, _y1;

		internal PlotterGraph(PlotStyle style, string title, TitlePos titlePos, AnnotatePos annotatePos)
		{
			_style = style;
			Title = title;
			_titlePos = titlePos;
			_annotatePos = annotatePos;
		}

		public string Title { get; set; }

		public bool Hidden { get; private set; }

		internal RGraphCoords Coords
		{
			get { return _coords; }
		}

		/// <summary>Shows the graph in column x1 of x2 and row y1 of y2 of the container.</summary>
		public void AddGraph(int x1, int x2, int y1, int y2)
		{
			_coords.x1 = x1;
			_coords.x2 = x2;
			_coords.y1 = y1;
			_coords.y2 = y2;
			Hidden = false;
		}

		public void HideGraph()
		{
			Hidden = true;
		}

		/// <summary>A new solid line in the next colour of the colour set.</summary>
		public PlotterLine NewLine()
		{
			PlotterLine line = new PlotterLine(this, PlotSupport.Colours[Lines.Count % PlotSupport.Colours.Length]);
			Lines.Add(line);
			return line;
		}

		public void SetAnnotationPosition(AnnotatePos position)
		{
			_annotatePos = position;
		}

		/// <summary>
		/// Sets up an axis; a maximum not above the minimum scales it to the lines.
		/// </summary>
		public void Axis(PlotAxis axis, double minimum, double maximum, AxisType type, bool reversed, bool visible, Color colour, string title, string format, Font font)
		{
			AxisState state = State(axis);
			state.Minimum = minimum;
			state.Maximum = maximum;
			state.Reversed = reversed;
			state.Visible = visible;
			state.Colour = colour;
			state.Title = title;
			state.Format = format;
			state.Font = font;
		}

		public void AxisTitle(PlotAxis axis, string title)
		{
			State(axis).Title = title;
		}

		/// <summary>Grid lines, minor ticks, ticks, labels, and labels from the label callback.</summary>
		public void AxisFlags(PlotAxis axis, bool grid, bool minorTicks, bool ticks, bool labels, bool callbackLabels)
		{
			AxisState state = State(axis);
			state.Grid = grid;
			state.MinorTicks = minorTicks;
			state.Ticks = ticks;
			state.Labels = labels;
			state.CallbackLabels = callbackLabels;
		}

		public void AxisFlags(EPAxisID axis, bool grid, bool minorTicks, bool ticks, bool labels, bool callbackLabels)
		{
			AxisFlags(AxisOf(axis), grid, minorTicks, ticks, labels, callbackLabels);
		}

		/// <summary>
		/// EP_USER labels the axis with the values as dates (OLE automation dates) in the plotter's
		/// date codes: "ddddd" the short date, "t" the short time, "\r" a new line.
		/// </summary>
		public void SetAxisFormat(PlotAxis axis, EAxisFormat format, string text)
		{
			AxisState state = State(axis);
			state.DateFormat = format == EAxisFormat.EP_USER;
			state.Format = text;
		}

		/// <summary>The axis asks callbacks.OnPlotterLabelPosCallBack for its labels (when its flags allow).</summary>
		public void SetAxisLabelCallbacks(EPAxisID axis, PlotterCallBacks callbacks)
		{
			AxisState state = State(AxisOf(axis));
			state.CallbackAxis = axis;
			state.Callbacks = callbacks;
		}

		private static PlotAxis AxisOf(EPAxisID axis)
		{
			switch (axis)
			{
				case EPAxisID.eY1RightAxis:
				case EPAxisID.eY2LeftAxis:
					return PlotAxis.EP_YAXISID1;
				case EPAxisID.eZBackAxis:
					return PlotAxis.tyaxs;
				default:
					return PlotAxis.EP_XAXISID1;
			}
		}

		private AxisState State(PlotAxis axis)
		{
			AxisState state;
			if (!_axes.TryGetValue(axis, out state))
				_axes[axis] = state = new AxisState();
			return state;
		}

		/// <summary>Graph values at a pixel; false when it is outside the plot area.</summary>
		internal bool ToValues(Point pixel, out double x, out double y)
		{
			double fx = (pixel.X - _area.Left) / _area.Width, fy = (_area.Bottom - pixel.Y) / _area.Height;
			if (State(PlotAxis.EP_XAXISID1).Reversed)
				fx = 1 - fx;
			if (State(PlotAxis.EP_YAXISID1).Reversed)
				fy = 1 - fy;
			x = _x0 + fx * (_x1 - _x0);
			y = _y0 + fy * (_y1 - _y0);
			return _area.Width > 0 && _area.Contains(pixel);
		}

		/// <summary>The pixel of graph values.</summary>
		internal PointF ToPixel(double x, double y)
		{
			double fx = (x - _x0) / (_x1 - _x0), fy = (y - _y0) / (_y1 - _y0);
			if (State(PlotAxis.EP_XAXISID1).Reversed)
				fx = 1 - fx;
			if (State(PlotAxis.EP_YAXISID1).Reversed)
				fy = 1 - fy;
			// Far-off values are held near the area, which the drawing is clipped to.
			return new PointF((float)Math.Max(-1e5, Math.Min(1e5, _area.Left + fx * _area.Width)),
				(float)Math.Max(-1e5, Math.Min(1e5, _area.Bottom - fy * _area.Height)));
		}

		/// <summary>Draws the graph in frame.</summary>
		internal void Draw(Graphics graphics, Rectangle frame, Font font)
		{
			frame.Inflate(-4, -4);
			if (frame.Width < 24 || frame.Height < 24)
				return;
			bool small = _style == PlotStyle.TitleOnly;
			AxisState xAxis = State(PlotAxis.EP_XAXISID1), yAxis = State(PlotAxis.EP_YAXISID1);
			double dx0 = double.MaxValue, dx1 = double.MinValue, dy0 = double.MaxValue, dy1 = double.MinValue, xStep, yStep;
			foreach (PlotterLine line in Lines)
				if (line.Visible)
					line.Extent(ref dx0, ref dx1, ref dy0, ref dy1);
			Scale(xAxis, dx0, dx1, out _x0, out _x1, out xStep);
			Scale(yAxis, dy0, dy1, out _y0, out _y1, out yStep);
			List<KeyValuePair<double, string>> xLabels = Labels(xAxis, _x0, _x1, xStep), yLabels = Labels(yAxis, _y0, _y1, yStep);

			float titleHeight = DrawTitle(graphics, frame, font);
			float labelWidth = 0, labelHeight = 0, xLabelMargin = small ? 2 : font.Height;
			if (!small)
			{
				foreach (KeyValuePair<double, string> label in yLabels)
					labelWidth = Math.Max(labelWidth, graphics.MeasureString(label.Value, yAxis.Font ?? font).Width);
				foreach (KeyValuePair<double, string> label in xLabels)
				{
					SizeF size = graphics.MeasureString(label.Value, xAxis.Font ?? font);
					labelHeight = Math.Max(labelHeight, size.Height);
					xLabelMargin = Math.Max(xLabelMargin, size.Width / 2 + 2);
				}
			}
			float left = Math.Max(frame.Left + xLabelMargin, frame.Left + 2 + (small ? 0 : labelWidth + 6 + (string.IsNullOrEmpty(yAxis.Title) ? 0 : font.Height)));
			float bottom = frame.Bottom - 2 - (small ? 0 : labelHeight + 6 + (string.IsNullOrEmpty(xAxis.Title) ? 0 : font.Height));
			_area = RectangleF.FromLTRB(left, frame.Top + titleHeight + font.Height / 2, frame.Right - xLabelMargin, bottom);
			if (_area.Width < 8 || _area.Height < 8)
				return;

			DrawAxis(graphics, xAxis, true, xLabels, xStep, font, small, frame);
			DrawAxis(graphics, yAxis, false, yLabels, yStep, font, small, frame);
			graphics.SetClip(_area);
			foreach (PlotterLine line in Lines)
				line.Draw(graphics, font, ToPixel);
			graphics.ResetClip();
			if (_annotatePos == AnnotatePos.EP_ANNO_TOPRIGHT)
				DrawLegend(graphics, font);
		}

		/// <summary>The range and tick step of an axis: the given range, else the lines' range widened to whole steps.</summary>
		private static void Scale(AxisState axis, double low, double high, out double from, out double to, out double step)
		{
			if (axis.Maximum > axis.Minimum)
			{
				from = axis.Minimum;
				to = axis.Maximum;
				step = NiceStep((to - from) / 5);
				return;
			}
			if (low > high)
			{
				low = 0;
				high = 1;
			}
			else if (low == high)
			{
				double pad = low == 0 ? 1 : Math.Abs(low) * 0.1;
				low -= pad;
				high += pad;
			}
			step = NiceStep((high - low) / 5);
			from = Math.Floor(low / step) * step;
			to = Math.Ceiling(high / step) * step;
		}

		/// <summary>1, 2 or 5 times a power of ten, at least raw: 0.37 gives 0.5.</summary>
		private static double NiceStep(double raw)
		{
			if (!(raw > 0) || double.IsInfinity(raw))
				return 1;
			double power = Math.Pow(10, Math.Floor(Math.Log10(raw))), fraction = raw / power;
			return (fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10) * power;
		}

		/// <summary>The labels of an axis at each whole step between from and to, as position and text.</summary>
		private List<KeyValuePair<double, string>> Labels(AxisState axis, double from, double to, double step)
		{
			List<KeyValuePair<double, string>> labels = new List<KeyValuePair<double, string>>();
			long first = (long)Math.Ceiling(from / step - 1e-9);
			for (long k = first; k * step <= to + step * 1e-9 && k - first < 100; k++)
			{
				double value = k * step, position = value;
				string text = null;
				LabelPosCallBack callback = axis.Callbacks == null ? null : axis.Callbacks.OnPlotterLabelPosCallBack;
				if (!(axis.CallbackLabels && callback != null && callback(this, axis.CallbackAxis, value, ref text, ref position) != 0))
				{
					position = value;
					text = axis.DateFormat ? DateLabel(axis.Format, value) : value.ToString(axis.Format ?? "G6", CultureInfo.CurrentCulture);
				}
				labels.Add(new KeyValuePair<double, string>(position, text ?? ""));
			}
			return labels;
		}

		private static string DateLabel(string format, double value)
		{
			if (value < -657434 || value > 2958465)
				return value.ToString("G6", CultureInfo.CurrentCulture);
			DateTime time = DateTime.FromOADate(value);
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < format.Length; i++)
			{
				if (string.CompareOrdinal(format, i, "ddddd", 0, 5) == 0)
				{
					text.Append(time.ToShortDateString());
					i += 4;
				}
				else if (format[i] == 't')
					text.Append(time.ToShortTimeString());
				else
					text.Append(format[i] == '\r' ? '\n' : format[i]);
			}
			return text.ToString();
		}

		/// <summary>Draws the title (with the annotations after it when so placed); returns its height.</summary>
		private float DrawTitle(Graphics graphics, Rectangle frame, Font font)
		{
			List<KeyValuePair<string, Color>> parts = new List<KeyValuePair<string, Color>>();
			if (!string.IsNullOrEmpty(Title))
				parts.Add(new KeyValuePair<string, Color>(Title, Color.Black));
			if (_annotatePos == AnnotatePos.AfterTitle)
				foreach (PlotterLine line in Lines)
					if (line.Visible && !string.IsNullOrEmpty(line.Annotation))
						parts.Add(new KeyValuePair<string, Color>(" " + line.Annotation, line.LineColour));
			if (parts.Count == 0)
				return 0;
			float width = 0;
			foreach (KeyValuePair<string, Color> part in parts)
				width += graphics.MeasureString(part.Key, font).Width;
			float x = _titlePos == TitlePos.EP_TITLE_TOPLEFT ? frame.Left : frame.Left + Math.Max(0, (frame.Width - width) / 2);
			foreach (KeyValuePair<string, Color> part in parts)
				using (Brush brush = new SolidBrush(part.Value))
				{
					graphics.DrawString(part.Key, font, brush, x, frame.Top);
					x += graphics.MeasureString(part.Key, font).Width;
				}
			return font.Height;
		}

		private void DrawAxis(Graphics graphics, AxisState axis, bool isX, List<KeyValuePair<double, string>> labels, double step, Font font, bool small, Rectangle frame)
		{
			if (!axis.Visible)
				return;
			Font labelFont = axis.Font ?? font;
			using (Pen pen = new Pen(axis.Colour))
			using (Pen gridPen = new Pen(Color.Gainsboro))
			using (Brush brush = new SolidBrush(axis.Colour))
			using (StringFormat centred = new StringFormat())
			{
				centred.Alignment = StringAlignment.Center;
				if (isX)
					graphics.DrawLine(pen, _area.Left, _area.Bottom, _area.Right, _area.Bottom);
				else
					graphics.DrawLine(pen, _area.Left, _area.Top, _area.Left, _area.Bottom);
				foreach (KeyValuePair<double, string> label in labels)
				{
					float at = isX ? ToPixel(label.Key, _y0).X : ToPixel(_x0, label.Key).Y;
					if (isX ? at < _area.Left - 1 || at > _area.Right + 1 : at < _area.Top - 1 || at > _area.Bottom + 1)
						continue;
					if (axis.Grid)
						if (isX)
							graphics.DrawLine(gridPen, at, _area.Top, at, _area.Bottom - 1);
						else
							graphics.DrawLine(gridPen, _area.Left + 1, at, _area.Right, at);
					if (axis.Ticks)
						if (isX)
							graphics.DrawLine(pen, at, _area.Bottom, at, _area.Bottom + 4);
						else
							graphics.DrawLine(pen, _area.Left - 4, at, _area.Left, at);
					if (axis.Labels && !small)
						if (isX)
							graphics.DrawString(label.Value, labelFont, brush, at, _area.Bottom + 5, centred);
						else
						{
							SizeF size = graphics.MeasureString(label.Value, labelFont);
							graphics.DrawString(label.Value, labelFont, brush, _area.Left - 5 - size.Width, at - size.Height / 2);
						}
				}
				if (axis.MinorTicks)
					for (int n = 0; n + 1 < labels.Count; n++)
						for (int m = 1; m < 5; m++)
						{
							double value = labels[n].Key + m * step / 5;
							float at = isX ? ToPixel(value, _y0).X : ToPixel(_x0, value).Y;
							if (isX)
								graphics.DrawLine(pen, at, _area.Bottom, at, _area.Bottom + 2);
							else
								graphics.DrawLine(pen, _area.Left - 2, at, _area.Left, at);
						}
				if (small || string.IsNullOrEmpty(axis.Title))
					return;
				if (isX)
					graphics.DrawString(axis.Title, labelFont, brush, (_area.Left + _area.Right) / 2, frame.Bottom - 2 - font.Height, centred);
				else
				{
					GraphicsState saved = graphics.Save();
					graphics.TranslateTransform(frame.Left + 2, (_area.Top + _area.Bottom) / 2);
					graphics.RotateTransform(-90);
					graphics.DrawString(axis.Title, labelFont, brush, 0, 0, centred);
					graphics.Restore(saved);
				}
			}
		}

		/// <summary>A box of the line annotations at the top right of the plot area.</summary>
		private void DrawLegend(Graphics graphics, Font font)
		{
			List<PlotterLine> shown = Lines.FindAll(line => line.Visible && !string.IsNullOrEmpty(line.Annotation));
			if (shown.Count == 0)
				return;
			float width = 0;
			foreach (PlotterLine line in shown)
				width = Math.Max(width, graphics.MeasureString(line.Annotation, font).Width);
			RectangleF box = new RectangleF(_area.Right - width - 24, _area.Top + 4, width + 20, shown.Count * font.Height + 4);
			graphics.FillRectangle(Brushes.White, box);
			graphics.DrawRectangle(Pens.Gray, box.X, box.Y, box.Width, box.Height);
			float y = box.Top + 2;
			foreach (PlotterLine line in shown)
			{
				using (Pen pen = new Pen(line.LineColour, 2))
					graphics.DrawLine(pen, box.Left + 3, y + font.Height / 2, box.Left + 15, y + font.Height / 2);
				graphics.DrawString(line.Annotation, font, Brushes.Black, box.Left + 17, y);
				y += font.Height;
			}
		}
	}
}
