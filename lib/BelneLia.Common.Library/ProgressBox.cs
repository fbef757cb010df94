using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// A progress bar that fills in proportion to Value over Upper and shows Prefix and Suffix as
	/// its text; past Upper the whole bar takes OverflowColour. It repaints as soon as a value
	/// changes, so it shows progress during long work on the UI thread.
	/// </summary>
	public class ProgressBox : Control
	{
		private BorderStyle _borderStyle = BorderStyle.None;
		private Color _lineColour = SystemColors.Highlight;
		private Color _overflowColour = Color.Red;
		private string _prefix = string.Empty;
		private string _suffix = string.Empty;
		private double _value;
		private double _upper;

		public ProgressBox()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		[DefaultValue(BorderStyle.None)]
		public BorderStyle BorderStyle
		{
			get { return _borderStyle; }
			set { _borderStyle = value; Changed(); }
		}

		/// <summary>
		/// Colour of the filled part.
		/// </summary>
		public Color LineColour
		{
			get { return _lineColour; }
			set { _lineColour = value; Changed(); }
		}

		/// <summary>
		/// Colour of the whole bar once Value passes Upper.
		/// </summary>
		public Color OverflowColour
		{
			get { return _overflowColour; }
			set { _overflowColour = value; Changed(); }
		}

		/// <summary>
		/// Text shown first, usually the task.
		/// </summary>
		[DefaultValue("")]
		public string Prefix
		{
			get { return _prefix; }
			set { _prefix = value ?? string.Empty; Changed(); }
		}

		/// <summary>
		/// Text shown after the prefix, usually the step.
		/// </summary>
		[DefaultValue("")]
		public string Suffix
		{
			get { return _suffix; }
			set { _suffix = value ?? string.Empty; Changed(); }
		}

		[DefaultValue(0D)]
		public double Value
		{
			get { return _value; }
			set { _value = value; Changed(); }
		}

		/// <summary>
		/// The value of a full bar; zero or less shows no bar.
		/// </summary>
		[DefaultValue(0D)]
		public double Upper
		{
			get { return _upper; }
			set { _upper = value; Changed(); }
		}

		/// <summary>
		/// Advances the value by one.
		/// </summary>
		public void Increment()
		{
			Value = _value + 1;
		}

		private void Changed()
		{
			Invalidate();
			if (IsHandleCreated)
			{
				Update();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Rectangle bounds = ClientRectangle;
			e.Graphics.Clear(BackColor);
			if (_upper > 0 && _value > 0)
			{
				double fraction = _value / _upper;
				using (Brush brush = new SolidBrush(fraction > 1 ? _overflowColour : _lineColour))
				{
					e.Graphics.FillRectangle(brush, bounds.X, bounds.Y, (int)(bounds.Width * Math.Min(fraction, 1)), bounds.Height);
				}
			}
			string text = (_prefix + " " + _suffix).Trim();
			TextRenderer.DrawText(e.Graphics, text, Font, bounds, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
			switch (_borderStyle)
			{
				case BorderStyle.FixedSingle:
					ControlPaint.DrawBorder(e.Graphics, bounds, SystemColors.WindowFrame, ButtonBorderStyle.Solid);
					break;
				case BorderStyle.Fixed3D:
					ControlPaint.DrawBorder3D(e.Graphics, bounds, Border3DStyle.Sunken);
					break;
			}
			base.OnPaint(e);
		}
	}
}
