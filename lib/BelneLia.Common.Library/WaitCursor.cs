using System;
using System.Windows.Forms;

namespace BelneLia.Common.Library
{
	/// <summary>
	/// Shows the wait cursor over a window for as long as the object lives, as in
	/// using (new WaitCursor(form)) { ... }, or between BeginWait and EndWait.
	/// </summary>
	public sealed class WaitCursor : IDisposable
	{
		private readonly IWin32Window _window;
		private bool _ended;

		public WaitCursor(IWin32Window window)
		{
			_window = window;
			BeginWait(window);
		}

		public void Dispose()
		{
			if (!_ended)
			{
				_ended = true;
				EndWait(_window);
			}
		}

		public static void BeginWait(IWin32Window window)
		{
			SetWait(window, true);
		}

		public static void EndWait(IWin32Window window)
		{
			SetWait(window, false);
		}

		private static void SetWait(IWin32Window window, bool wait)
		{
			Control control = window as Control ?? (window == null ? null : Control.FromHandle(window.Handle));
			if (control != null)
			{
				control.UseWaitCursor = wait;
			}
			Cursor.Current = wait ? Cursors.WaitCursor : Cursors.Default;
		}
	}
}
