using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// Sorting and sizing of list views.
	/// </summary>
	public static class ListViewSupport
	{
		/// <summary>
		/// Sorts the list by the column: numbers by value, other text alphabetically. Sorting again
		/// by the same column reverses the order.
		/// </summary>
		public static void ColumnSorter(ListView listView, int column)
		{
			ColumnComparer current = listView.ListViewItemSorter as ColumnComparer;
			bool descending = current != null && current.Column == column && !current.Descending;
			listView.ListViewItemSorter = new ColumnComparer(column, descending);
			listView.Sort();
		}

		/// <summary>
		/// Sorts the list so that the items most like the text come first: an item whose text in
		/// some column equals it, then one that starts with it, then one that contains it (case
		/// ignored); items that match alike keep the order of their first column.
		/// </summary>
		public static void SortByTextSimilarity(ListView listView, string text)
		{
			listView.ListViewItemSorter = new SimilarityComparer(text);
			listView.Sort();
			if (listView.Items.Count > 0)
			{
				listView.EnsureVisible(0);
			}
		}

		/// <summary>
		/// Fits each column to its contents, and to its heading too when includeHeader is set.
		/// </summary>
		public static void ResizeColumns(ListView listView, bool includeHeader)
		{
			foreach (ColumnHeader column in listView.Columns)
			{
				column.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
				if (includeHeader)
				{
					int width = column.Width;
					column.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
					column.Width = Math.Max(width, column.Width);
				}
			}
		}

		private static string SubItemText(ListViewItem item, int column)
		{
			return column < item.SubItems.Count ? item.SubItems[column].Text : string.Empty;
		}

		private sealed class ColumnComparer : IComparer
		{
			public readonly int Column;
			public readonly bool Descending;

			public ColumnComparer(int column, bool descending)
			{
				Column = column;
				Descending = descending;
			}

			public int Compare(object x, object y)
			{
				string text1 = SubItemText((ListViewItem)x, Column);
				string text2 = SubItemText((ListViewItem)y, Column);
				double value1, value2;
				int result = double.TryParse(text1, NumberStyles.Float, CultureInfo.CurrentCulture, out value1) && double.TryParse(text2, NumberStyles.Float, CultureInfo.CurrentCulture, out value2)
					? value1.CompareTo(value2)
					: string.Compare(text1, text2, StringComparison.CurrentCultureIgnoreCase);
				return Descending ? -result : result;
			}
		}

		private sealed class SimilarityComparer : IComparer
		{
			private readonly string _text;
			private readonly ColumnComparer _byFirstColumn = new ColumnComparer(0, false);

			public SimilarityComparer(string text)
			{
				_text = text;
			}

			private int Rank(ListViewItem item)
			{
				int rank = 3;
				foreach (ListViewItem.ListViewSubItem subItem in item.SubItems)
				{
					if (string.Equals(subItem.Text, _text, StringComparison.CurrentCultureIgnoreCase))
					{
						return 0;
					}
					if (subItem.Text.StartsWith(_text, StringComparison.CurrentCultureIgnoreCase))
					{
						rank = Math.Min(rank, 1);
					}
					else if (subItem.Text.IndexOf(_text, StringComparison.CurrentCultureIgnoreCase) >= 0)
					{
						rank = Math.Min(rank, 2);
					}
				}
				return rank;
			}

			public int Compare(object x, object y)
			{
				int result = Rank((ListViewItem)x).CompareTo(Rank((ListViewItem)y));
				return result != 0 ? result : _byFirstColumn.Compare(x, y);
			}
		}
	}
}
