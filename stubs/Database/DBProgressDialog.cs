// Stand-in for the progress window of the plant database client (BelneLia.Ethylene.Database): a
// small modeless window with a message and a bar that steps on each increment, shown while the
// caller works on the UI thread.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Database
{
	/// <summary>
	/// One modeless progress window at a time: show, increment (optionally with a new message),
	/// close.
	/// </summary>
	public static class DBProgressDialog
	{
		private static Form _form;
		private static Label _label;
		private static ProgressBar _bar;

		public static void ShowDBProgressDialog(IWin32Window owner)
		{
			ShowDBProgressDialog(owner, "Please wait...");
		}

		public static void ShowDBProgressDialog(IWin32Window owner, string message)
		{
			CloseProgressDialog();
			_label = new Label { Dock = DockStyle.Top, Height = 40, Text = message, TextAlign = ContentAlignment.MiddleLeft };
			_bar = new ProgressBar { Dock = DockStyle.Bottom, Height = 20, Maximum = 20, Step = 1 };
			_form = new Form
			{
				Text = Application.ProductName,
				FormBorderStyle = FormBorderStyle.FixedDialog,
				ControlBox = false,
				ShowInTaskbar = false,
				StartPosition = FormStartPosition.CenterScreen,
				ClientSize = new Size(360, 72),
				Padding = new Padding(8)
			};
			_form.Controls.Add(_label);
			_form.Controls.Add(_bar);
			_form.Show(owner);
			Application.DoEvents();
		}

		public static void IncrementProgressDialog()
		{
			IncrementProgressDialog(null);
		}

		/// <summary>
		/// Steps the bar (starting again when full) and shows the message, if one is given.
		/// </summary>
		public static void IncrementProgressDialog(string message)
		{
			if (_form == null)
			{
				return;
			}
			if (message != null)
			{
				_label.Text = message;
			}
			if (_bar.Value >= _bar.Maximum)
			{
				_bar.Value = 0;
			}
			_bar.PerformStep();
			Application.DoEvents();
		}

		public static void CloseProgressDialog()
		{
			if (_form != null)
			{
				_form.Close();
				_form.Dispose();
				_form = null;
			}
		}
	}
}
