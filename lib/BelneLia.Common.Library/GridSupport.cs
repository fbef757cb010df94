using System;
using System.Linq;
using System.Windows.Forms;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// Copy and paste of grid cells through the clipboard, as tab-separated text.
	/// </summary>
	public static class GridSupport
	{
		/// <summary>
		/// Puts the selected cells on the clipboard.
		/// </summary>
		public static void CopyCells(DataGridView grid)
		{
			DataObject content = grid.GetClipboardContent();
			if (content != null)
			{
				Clipboard.SetDataObject(content, true);
			}
		}

		/// <summary>
		/// Pastes tab-separated text from the clipboard into the visible cells from the current
		/// cell rightwards and downwards. Read-only cells, cells past the edge and values the cell
		/// cannot take are left as they are.
		/// </summary>
		public static void PasteCells(DataGridView grid)
		{
			DataGridViewCell start = grid.CurrentCell;
			string text = Clipboard.GetText();
			if (start == null || string.IsNullOrEmpty(text))
			{
				return;
			}
			int rowIndex = start.RowIndex;
			foreach (string line in text.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'))
			{
				if (rowIndex < 0)
				{
					break;
				}
				DataGridViewColumn column = start.OwningColumn;
				foreach (string field in line.Split('\t'))
				{
					if (column == null)
					{
						break;
					}
					DataGridViewCell cell = grid.Rows[rowIndex].Cells[column.Index];
					if (!cell.ReadOnly)
					{
						try
						{
							cell.Value = cell.ParseFormattedValue(field, cell.InheritedStyle, null, null);
						}
						catch (FormatException)
						{
						}
						catch (ArgumentException)
						{
						}
					}
					// The next visible column in display order (Mono's GetNextColumn finds none).
					column = grid.Columns.Cast<DataGridViewColumn>().Where(next => next.Visible && next.DisplayIndex > column.DisplayIndex).OrderBy(next => next.DisplayIndex).FirstOrDefault();
				}
				rowIndex = grid.Rows.GetNextRow(rowIndex, DataGridViewElementStates.Visible);
			}
		}
	}
}
