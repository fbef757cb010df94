using System.Collections.Generic;
using System.Windows.Forms;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// Reports on data grids.
	/// </summary>
	public static class DataGridViewSupport
	{
		/// <summary>
		/// Shows the visible columns and rows of the grid as an HTML table. A cell showing one of
		/// the given bitmaps gets that bitmap's name; any other image gives an empty cell.
		/// </summary>
		/// <param name="selectedOnly">Only the rows that hold a selected cell.</param>
		public static void Report(DataGridView grid, string title, bool selectedOnly, params DataGridViewSupportBitmapName[] bitmapNames)
		{
			// The visible columns in display order (Mono's GetFirstColumn and GetNextColumn find none).
			List<DataGridViewColumn> columns = new List<DataGridViewColumn>();
			foreach (DataGridViewColumn column in grid.Columns)
			{
				if (column.Visible)
				{
					columns.Add(column);
				}
			}
			columns.Sort((first, second) => first.DisplayIndex.CompareTo(second.DisplayIndex));
			Report report = new Report();
			report.DocumentBegin(title);
			report.TableBegin();
			report.RowBegin();
			foreach (DataGridViewColumn column in columns)
			{
				report.Head(column.HeaderText);
			}
			report.RowEnd();
			foreach (DataGridViewRow row in grid.Rows)
			{
				if (!row.Visible || row.IsNewRow || (selectedOnly && !RowHasSelection(row)))
				{
					continue;
				}
				report.RowBegin();
				foreach (DataGridViewColumn column in columns)
				{
					report.Cell(CellText(row.Cells[column.Index], bitmapNames));
				}
				report.RowEnd();
			}
			report.TableEnd();
			report.DocumentEnd();
			report.Show();
		}

		private static bool RowHasSelection(DataGridViewRow row)
		{
			foreach (DataGridViewCell cell in row.Cells)
			{
				if (cell.Selected)
				{
					return true;
				}
			}
			return false;
		}

		private static string CellText(DataGridViewCell cell, DataGridViewSupportBitmapName[] bitmapNames)
		{
			if (cell is DataGridViewImageCell)
			{
				foreach (DataGridViewSupportBitmapName bitmapName in bitmapNames)
				{
					if (cell.Value == bitmapName.Bitmap)
					{
						return bitmapName.Name;
					}
				}
				return string.Empty;
			}
			object value = cell.FormattedValue;
			return value == null ? string.Empty : value.ToString();
		}
	}
}
