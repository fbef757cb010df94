using System.Drawing;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// The text that stands for a bitmap of a grid cell in a report.
	/// </summary>
	public class DataGridViewSupportBitmapName
	{
		public DataGridViewSupportBitmapName(Bitmap bitmap, string name)
		{
			Bitmap = bitmap;
			Name = name;
		}

		public Bitmap Bitmap { get; private set; }

		public string Name { get; private set; }
	}
}
