// Stand-in for AxPlotContainer, the ActiveX plotting control (BelneLia.ProcessTools.Plotter) that
// the designer code hosts as a System.Windows.Forms.AxHost. Without COM under Mono it is a plain
// Control: it draws the graphs that PlotSupport builds in it and, when the left mouse button is
// pressed or dragged over a graph, tells PointTrackCallback the point under the mouse and shows
// the text the callback returns there.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace BelneLia.ProcessTools.Plotter
{
	/// <summary>
	/// The plot control: a container of graphs.
	/// </summary>
	public class AxPlotContainer : Control, ISupportInitialize
	{
		internal readonly List<PlotterGraph> Graphs = new List<PlotterGraph>();
		private int _updating;
		private PlotterGraph _trackGraph;
		private double _trackX, _trackY;
		private string _trackText;

		public AxPlotContainer()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			BackColor = Color.White;
			AutoFramePosition = true;
		}

		/// <summary>The saved state of the ActiveX control; the stand-in keeps it only.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public AxHost.State OcxState { get; set; }

		/// <summary>Whether the control offers to load plots from file; the stand-in offers no load.</summary>
		public bool AllowLoad { get; set; }

		/// <summary>Whether the control offers to save plots to file; the stand-in offers no save.</summary>
		public bool AllowSave { get; set; }

		/// <summary>The plot control behind the container (the container itself).</summary>
		[Browsable(false)]
		public AxPlotContainer PlotControl
		{
			get { return this; }
		}

		/// <summary>True lays the shown graphs out in a grid by their order; false keeps the places they were given.</summary>
		public bool AutoFramePosition { get; set; }

		/// <summary>The callbacks told the point under the mouse.</summary>
		[Browsable(false)]
		public PlotterCallBacks PointTrackCallback { get; set; }

		public void BeginInit()
		{
			_updating++;
		}

		public void EndInit()
		{
			if (--_updating <= 0)
			{
				_updating = 0;
				Invalidate();
			}
		}

		/// <summary>Redraws unless an update is in progress.</summary>
		internal void RefreshPlot()
		{
			if (_updating == 0)
				Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			List<PlotterGraph> shown = Graphs.FindAll(graph => !graph.Hidden);
			for (int i = 0; i < shown.Count; i++)
			{
				RGraphCoords place = AutoFramePosition ? PlotSupport.Place(i, shown.Count) : shown[i].Coords;
				if (place.x2 <= 0 || place.y2 <= 0)
					continue;
				int width = ClientSize.Width / place.x2, height = ClientSize.Height / place.y2;
				shown[i].Draw(e.Graphics, new Rectangle(place.x1 * width, place.y1 * height, width, height), Font);
			}
			if (_trackGraph == null || _trackGraph.Hidden || !Graphs.Contains(_trackGraph) || string.IsNullOrEmpty(_trackText))
				return;
			PointF at = _trackGraph.ToPixel(_trackX, _trackY);
			e.Graphics.DrawLine(Pens.Black, at.X - 5, at.Y, at.X + 5, at.Y);
			e.Graphics.DrawLine(Pens.Black, at.X, at.Y - 5, at.X, at.Y + 5);
			SizeF size = e.Graphics.MeasureString(_trackText, Font);
			RectangleF box = new RectangleF(Math.Max(0, Math.Min(at.X + 6, ClientSize.Width - size.Width - 1)), Math.Max(0, at.Y - size.Height - 6), size.Width, size.Height);
			e.Graphics.FillRectangle(Brushes.LightYellow, box);
			e.Graphics.DrawRectangle(Pens.Gray, box.X, box.Y, box.Width, box.Height);
			e.Graphics.DrawString(_trackText, Font, Brushes.Black, box.Location);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button == MouseButtons.Left)
				Track(e.Location, TrackStatus.Start);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button == MouseButtons.Left)
				Track(e.Location, TrackStatus.Move);
		}

		/// <summary>
		/// Finds the graph under the mouse and its values there, lets the callback move the point
		/// and set its text (the x axis is held while Shift is down), and shows the result.
		/// </summary>
		private void Track(Point location, TrackStatus status)
		{
			foreach (PlotterGraph graph in Graphs)
			{
				double x, y, z = 0.0;
				if (graph.Hidden || !graph.ToValues(location, out x, out y))
					continue;
				string text = string.Format(CultureInfo.CurrentCulture, "{0:G4}, {1:G4}", x, y);
				PlotterCallBacks callbacks = PointTrackCallback;
				if (callbacks != null && callbacks.OnPointTrackCallBack != null)
				{
					callbacks.FixedAxisID = (ModifierKeys & Keys.Shift) != 0 ? (int)EPAxisID.EP_XAXISID1 : -1;
					callbacks.OnPointTrackCallBack(graph, (EPAxisID)callbacks.FixedAxisID, location.X, location.Y, ref x, ref y, ref z, status, ref text);
				}
				_trackGraph = graph;
				_trackX = x;
				_trackY = y;
				_trackText = text;
				Invalidate();
				return;
			}
		}
	}
}
