/*
 * A bindable list of SplitterStream outlets that adds nothing to BindingList.
 */
using System.ComponentModel;


namespace BelneLia.Ethylene.Downstream
{
    public class SplitterStreamCollection : BindingList<SplitterStream>
    {
    }
}
