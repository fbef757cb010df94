// Stand-in for the maker's star plot (BelneLia.Plotter: StarPlot, StarPlotAxis, StarPlotForm), which
// the parameter editor's furnace summary plots show. StarPlotForm shows one StarPlot: an axis per
// quantity radiating from the centre, scaled from its minimum (centre) to its maximum (tip), and a
// closed polygon with its values for each entry of PlotList.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace BelneLia.Plotter
{
	/// <summary>
	/// One axis of a star plot and its range.
	/// </summary>
	public class StarPlotAxis
	{
		internal StarPlotAxis(string name)
		{
			Name = name;
			Minimum = double.MaxValue;
			Maximum = double.MinValue;
		}

		internal string Name { get; private set; }

		internal double Minimum { get; private set; }

		internal double Maximum { get; private set; }

		/// <summary>Widens the range to take in the values (NaN and infinities are left out).</summary>
		public void RangeIncludes(double[] values)
		{
			foreach (double value in values)
				if (!double.IsNaN(value) && !double.IsInfinity(value))
				{
					Minimum = Math.Min(Minimum, value);
					Maximum = Math.Max(Maximum, value);
				}
		}

		/// <summary>Where value lies on the axis, from 0 (centre) to 1 (tip).</summary>
		internal double Fraction(double value)
		{
			if (Maximum <= Minimum)
				return Maximum == Minimum ? 1.0 : 0.0;
			return Math.Max(0.0, Math.Min(1.0, (value - Minimum) / (Maximum - Minimum)));
		}
	}

	/// <summary>
	/// The axes of a star plot, in drawing order.
	/// </summary>
	public class StarPlotAxisCollection : Collection<StarPlotAxis>
	{
		/// <summary>Adds a new axis named name.</summary>
		public StarPlotAxis Add(string name)
		{
			StarPlotAxis axis = new StarPlotAxis(name);
			Add(axis);
			return axis;
		}
	}

	/// <summary>
	/// A star plot. Each entry of PlotList holds the values of its Groups (names) first and then
	/// one value per axis.
	/// </summary>
	public class StarPlot : Control
	{
		private readonly StarPlotAxisCollection _axes = new StarPlotAxisCollection();
		private readonly List<string> _groups = new List<string>();
		private readonly List<object[]> _plotList = new List<object[]>();

		public StarPlot()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			BackColor = Color.White;
		}

		public StarPlotAxisCollection Axes
		{
			get { return _axes; }
		}

		public List<string> Groups
		{
			get { return _groups; }
		}

		public List<object[]> PlotList
		{
			get { return _plotList; }
		}

		/// <summary>
		/// How many groups split the entries into panels across (1) and down (2); the stand-in
		/// draws every entry in one panel, as 0 asks.
		/// </summary>
		public int GroupSpatial1 { get; set; }

		public int GroupSpatial2 { get; set; }

		/// <summary>True draws the legend of the entries over the plot.</summary>
		public bool OverlayLegend { get; set; }

		/// <summary>Widens each axis's range to take in the plotted values, then redraws.</summary>
		public void ScalePlots()
		{
			foreach (object[] entry in _plotList)
				for (int n = 0; n < _axes.Count; n++)
					_axes[n].RangeIncludes(new double[] { Value(entry, n) });
			Invalidate();
		}

		private double Value(object[] entry, int axis)
		{
			int index = _groups.Count + axis;
			return index < entry.Length && entry[index] != null ? Convert.ToDouble(entry[index], CultureInfo.InvariantCulture) : double.NaN;
		}

		/// <summary>The entry's group values (its name), as the legend shows them.</summary>
		private string Name(object[] entry)
		{
			List<string> parts = new List<string>();
			for (int n = 0; n < Math.Max(1, _groups.Count) && n < entry.Length; n++)
				parts.Add(Convert.ToString(entry[n], CultureInfo.CurrentCulture));
			return string.Join(", ", parts.ToArray());
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics graphics = e.Graphics;
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			int fontHeight = Font.Height;
			float radius = Math.Min(ClientSize.Width, ClientSize.Height) / 2f - 3 * fontHeight;
			if (_axes.Count == 0 || radius < 10)
				return;
			PointF centre = new PointF(ClientSize.Width / 2f, ClientSize.Height / 2f);
			using (StringFormat centred = new StringFormat())
			{
				centred.Alignment = StringAlignment.Center;
				centred.LineAlignment = StringAlignment.Center;
				// Axes with rings at each quarter of their ranges, and the name and range at each tip.
				for (int n = 0; n < _axes.Count; n++)
				{
					StarPlotAxis axis = _axes[n];
					graphics.DrawLine(Pens.Gray, centre, Spoke(centre, radius, n, 1.0));
					string range = axis.Maximum >= axis.Minimum ? string.Format(CultureInfo.CurrentCulture, "\n{0:G4} to {1:G4}", axis.Minimum, axis.Maximum) : "";
					graphics.DrawString(axis.Name + range, Font, Brushes.Black, Spoke(centre, radius + 2 * fontHeight, n, 1.0), centred);
				}
				for (int ring = 1; ring <= 4 && _axes.Count > 2; ring++)
				{
					PointF[] points = new PointF[_axes.Count];
					for (int n = 0; n < _axes.Count; n++)
						points[n] = Spoke(centre, radius, n, ring / 4.0);
					graphics.DrawPolygon(Pens.Gainsboro, points);
				}
			}
			// One polygon per entry with its values at the corners, and the legend.
			for (int index = 0; index < _plotList.Count; index++)
			{
				object[] entry = _plotList[index];
				Color colour = Palette[index % Palette.Length];
				PointF[] points = new PointF[_axes.Count];
				using (Pen pen = new Pen(colour, 2))
				using (Brush brush = new SolidBrush(colour))
				{
					for (int n = 0; n < _axes.Count; n++)
					{
						double value = Value(entry, n);
						points[n] = Spoke(centre, radius, n, double.IsNaN(value) ? 0.0 : _axes[n].Fraction(value));
						graphics.DrawString(value.ToString("G4", CultureInfo.CurrentCulture), Font, brush, points[n]);
					}
					if (points.Length > 1)
						graphics.DrawPolygon(pen, points);
					if (OverlayLegend)
					{
						graphics.FillRectangle(brush, 4, 4 + index * fontHeight + 3, 10, fontHeight - 6);
						graphics.DrawString(Name(entry), Font, Brushes.Black, 16, 4 + index * fontHeight);
					}
				}
			}
		}

		private static readonly Color[] Palette =
		{
			Color.Blue, Color.Red, Color.Green, Color.DarkOrange, Color.Purple, Color.Brown, Color.Teal, Color.Magenta
		};

		/// <summary>The point at fraction of radius along axis n; the first axis points up, the others follow clockwise.</summary>
		private PointF Spoke(PointF centre, float radius, int n, double fraction)
		{
			double angle = 2 * Math.PI * n / _axes.Count - Math.PI / 2;
			return new PointF(centre.X + (float)(fraction * radius * Math.Cos(angle)), centre.Y + (float)(fraction * radius * Math.Sin(angle)));
		}
	}

	/// <summary>
	/// A window showing one star plot.
	/// </summary>
	public class StarPlotForm : Form
	{
		private readonly StarPlot _starPlot = new StarPlot();

		public StarPlotForm()
		{
			ClientSize = new Size(640, 560);
			_starPlot.Dock = DockStyle.Fill;
			Controls.Add(_starPlot);
		}

		public StarPlot StarPlot
		{
			get { return _starPlot; }
		}
	}
}
