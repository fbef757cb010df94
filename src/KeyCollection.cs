using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// General key collection. Will work on any list of passed in objects. Can be used where the list of objects
    /// is not changed over time. Or by accepting snapshots of the data in the collection.
    /// </summary>
    public class KeyCollection : ReadOnlyCollection<object>
    {
        /// <summary>
        /// Constructor using the list of items.
        /// </summary>
        /// <param name="items">Items held by the collection</param>
        internal KeyCollection(List<object> items) : base( items )
        {
        }
    }
}
