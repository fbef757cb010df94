using System.Collections.Generic;

using BelneLia.Common;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Keyed on the Datum object itself, so lookups follow Datum's own equality and hashing.
    /// </summary>
    class CacheValues : Dictionary<Datum, object>
    {
    }
}
