/*
 * Event data for a wizard tab change. It holds the BiasOptimise control and passes through to it,
 * so Tab is the page selected now and OkToProceed reads and writes the control's own flag.
 */
using System;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Downstream.Bias
{
	public delegate void WizardTabChangedHandler (object sender, WizardTabChangedArgs e);

	public class WizardTabChangedArgs : EventArgs
	{
		private BiasOptimise _wizardControl;
		public WizardTabChangedArgs(BiasOptimise parent)
		{
			_wizardControl = parent;
		}
		public TabPage Tab {get {return _wizardControl.TabControl.SelectedTab;}}
		public bool OkToProceed 
		{	get {return _wizardControl.OkToProceed;}
			set {_wizardControl.OkToProceed = value;}
		}
	}
}
