using System;
using System.Collections.Generic;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// Compares two texts line by line and gives the blocks of lines that differ, using the
	/// shortest edit script (Myers' algorithm) between them.
	/// </summary>
	public class Difference
	{
		/// <summary>
		/// The lines of one input.
		/// </summary>
		public class Lines : List<string>
		{
			public void AddFromTextFile(string fileName, DifferenceImporter importer)
			{
				AddRange(importer.Import(fileName));
			}
		}

		private readonly Lines _input1 = new Lines();
		private readonly Lines _input2 = new Lines();
		private readonly List<DifferenceDelta> _output = new List<DifferenceDelta>();

		public Lines Input1
		{
			get { return _input1; }
		}

		public Lines Input2
		{
			get { return _input2; }
		}

		/// <summary>
		/// The blocks found by the last Compare, in order.
		/// </summary>
		public IList<DifferenceDelta> Output
		{
			get { return _output; }
		}

		public void Compare()
		{
			int n = _input1.Count;
			int m = _input2.Count;
			bool[] common1 = new bool[n];
			bool[] common2 = new bool[m];
			MarkCommonLines(common1, common2);

			_output.Clear();
			int i = 0;
			int j = 0;
			while (i < n || j < m)
			{
				if (i < n && j < m && common1[i] && common2[j])
				{
					i++;
					j++;
					continue;
				}
				int start1 = i;
				int start2 = j;
				while (i < n && !common1[i])
				{
					i++;
				}
				while (j < m && !common2[j])
				{
					j++;
				}
				_output.Add(new DifferenceDelta(start1, i - 1, start2, j - 1));
			}
		}

		/// <summary>
		/// Marks the lines that the shortest edit script keeps. The forward pass records, for each
		/// number of edits d, the furthest line reached on each diagonal k (lines of input 1 less
		/// lines of input 2); the walk back from the end then follows the diagonals that led there.
		/// </summary>
		private void MarkCommonLines(bool[] common1, bool[] common2)
		{
			int n = _input1.Count;
			int m = _input2.Count;
			int max = n + m;
			int offset = max + 1;
			int[] v = new int[2 * max + 3];
			List<int[]> trace = new List<int[]>();
			for (int d = 0; d <= max; d++)
			{
				int[] snapshot = new int[2 * d + 3];
				Array.Copy(v, offset - d - 1, snapshot, 0, snapshot.Length);
				trace.Add(snapshot);
				bool done = false;
				for (int k = -d; k <= d && !done; k += 2)
				{
					int x = (k == -d || (k != d && v[offset + k - 1] < v[offset + k + 1])) ? v[offset + k + 1] : v[offset + k - 1] + 1;
					int y = x - k;
					while (x < n && y < m && string.Equals(_input1[x], _input2[y], StringComparison.Ordinal))
					{
						x++;
						y++;
					}
					v[offset + k] = x;
					done = x >= n && y >= m;
				}
				if (done)
				{
					break;
				}
			}

			int xEnd = n;
			int yEnd = m;
			for (int d = trace.Count - 1; d >= 0; d--)
			{
				int[] previous = trace[d];
				int k = xEnd - yEnd;
				int previousK = (k == -d || (k != d && previous[k - 1 + d + 1] < previous[k + 1 + d + 1])) ? k + 1 : k - 1;
				int previousX = previous[previousK + d + 1];
				int previousY = previousX - previousK;
				while (xEnd > previousX && yEnd > previousY && xEnd > 0 && yEnd > 0)
				{
					xEnd--;
					yEnd--;
					common1[xEnd] = true;
					common2[yEnd] = true;
				}
				xEnd = previousX;
				yEnd = previousY;
			}
		}
	}
}
