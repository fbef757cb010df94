/*
 * Maps each Datum key to one value of any type.
 */
using System.Collections.Generic;


namespace BelneLia.Ethylene.Downstream
{
    class CacheValues : Dictionary<Datum, object>
    {
    }
}
