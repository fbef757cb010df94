using System;
using System.Windows.Forms;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// A window known only by its handle (as a host program passes it), usable as the owner of
	/// dialogs.
	/// </summary>
	public class WindowHandleWrapper : IWin32Window
	{
		private readonly IntPtr _handle;

		public WindowHandleWrapper(IntPtr handle)
		{
			_handle = handle;
		}

		public IntPtr Handle
		{
			get { return _handle; }
		}
	}
}
