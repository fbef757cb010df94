/*
 * Editor display options and filters. EditorFilter gives each datum category one bit and All joins
 * the six. HideIdentical sits apart at 256, so it can be added to any selection.
 */
using System;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	public enum DisplayMode {Edit, Plot, Trend};
    [Flags]
    public enum EditorFilter
    {
        None = 0, DesignTime = 1, Configurable = 2, CalculatedInput = 4, Schedulable = 8, Intermediate = 16, Outputs = 32, All = DesignTime | Configurable | CalculatedInput | Schedulable | Intermediate | Outputs,
        HideIdentical = 256
    };
	public enum OverlayMode {None, Single, Multiple};
	public delegate void SelectedDatumChanged (object sender, EventArgs e);
	public delegate void DatumChangedDelegate ();

}
