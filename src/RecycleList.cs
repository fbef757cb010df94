using System.Collections.Generic;


namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Defines a recycle in a flowsheet for calculation order
    /// </summary>
    public class RecycleList : Dictionary<string, string>
    {
    }
}
