using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.XPath;

using BelneLia.Common.Library;
using BelneLia.Common.UI;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Regression;
using BelneLia.Ethylene.UI;
using BelneLia.Ethylene.Database;
using BelneLia.Ethylene.Support;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Downstream.UI;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Bindable list of the streams leaving a multi-stream splitter, so list changes can notify
    /// bound controls.
    /// </summary>
    public class SplitterStreamCollection : BindingList<SplitterStream>
    {
    }
}
