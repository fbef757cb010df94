// Stand-in for ECHelpSupport (BelneLia.Ethylene.Common), which opens topics of the scheduler's help
// file in the outside help viewer. The viewer and its help file can't be had here, so the
// stand-in tells the user which topic was asked for.
using System.Windows.Forms;

namespace BelneLia.Ethylene.Common
{
	/// <summary>
	/// Help topics of the scheduler help file.
	/// </summary>
	public static class ECHelpSupport
	{
		/// <summary>Makes F1 in the window show the topic.</summary>
		public static void SetSchedulerHelpTopic(IWin32Window window, string topic)
		{
			Control control = window as Control;
			if (control != null)
				control.HelpRequested += delegate(object sender, HelpEventArgs e)
				{
					e.Handled = true;
					ShowSchedulerHelpTopic(control, topic);
				};
		}

		/// <summary>Shows the topic.</summary>
		public static void ShowSchedulerHelpTopic(IWin32Window window, string topic)
		{
			MessageBox.Show(window, "Scheduler help, topic \"" + topic + "\".\n\nThe help viewer is not available here.", "Help", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
