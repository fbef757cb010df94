namespace BelneLia.Common.Library
{
	/// <summary>
	/// One block of lines that differ between the two inputs of a Difference. Start and Stop are
	/// the first and last line of the block (counted from 0) in each input; a side with no lines
	/// has Stop one less than Start.
	/// </summary>
	public class DifferenceDelta
	{
		public DifferenceDelta(int start1, int stop1, int start2, int stop2)
		{
			Start1 = start1;
			Stop1 = stop1;
			Start2 = start2;
			Stop2 = stop2;
		}

		public int Start1 { get; private set; }

		public int Stop1 { get; private set; }

		public int Start2 { get; private set; }

		public int Stop2 { get; private set; }

		/// <summary>
		/// Lines only in the second input.
		/// </summary>
		public bool IsAdd
		{
			get { return Stop1 < Start1; }
		}

		/// <summary>
		/// Lines only in the first input.
		/// </summary>
		public bool IsDelete
		{
			get { return Stop2 < Start2; }
		}
	}
}
