using System.Collections.Generic;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// The component split fractions of a splitter, one <see cref="SplitCollection"/> per outlet
    /// stream.
    /// </summary>
    public class StreamSplitCollection : List<SplitCollection>
    {
    }
}
