/*
 * A column header cell that paints a bitmap centred on top of the normal header drawing. Setting
 * Image repaints the header cell (row index -1) once the cell belongs to a grid column, and Clone
 * carries the bitmap across to the copy.
 */
using System.Drawing;
using System.Windows.Forms;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// A column heading that shows an image in its middle.
	/// </summary>
	public class DataGridViewColumnHeaderIconCell : DataGridViewColumnHeaderCell
	{
		private Bitmap _image;

		public Bitmap Image
		{
			get { return _image; }
			set
			{
				_image = value;
				if (DataGridView != null && ColumnIndex >= 0)
				{
					DataGridView.InvalidateCell(ColumnIndex, -1);
				}
			}
		}

		public override object Clone()
		{
			DataGridViewColumnHeaderIconCell cell = (DataGridViewColumnHeaderIconCell)base.Clone();
			// The copy gets the same Bitmap reference, so both cells show one shared image.
			cell._image = _image;
			return cell;
		}

		protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
		{
			base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
			if (_image != null)
			{
				// Integer halving centres the image. For example, a 100 by 24 cell with a 16 by 16
				// image draws at X+42, Y+4.
				graphics.DrawImage(_image, cellBounds.X + (cellBounds.Width - _image.Width) / 2, cellBounds.Y + (cellBounds.Height - _image.Height) / 2, _image.Width, _image.Height);
			}
		}
	}
}
