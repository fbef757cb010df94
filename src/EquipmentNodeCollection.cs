using System.Collections.Generic;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// An ordered list of flowsheet nodes: the downstream ports of a node, or the nodes a search of
    /// the flowsheet found.
    /// </summary>
    public class EquipmentNodeCollection : List<EquipmentNodeBase>
    {
    }
}
