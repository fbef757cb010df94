using System.Collections.Generic;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Simple class for handling names of pieces of equipment etc.
    /// Names stored in uppercase format in order to allow for comparison
    /// with differences of case.
    /// </summary>
    public class NameCollection : List<string>
    {
        /// <summary>
        /// Does the name appear in the collection? 
        /// </summary>
        /// <param name="name">Name to check</param>
        /// <returns>True if it does</returns>
        public bool InUse(string name)
        {
            // A null name counts as not in use. Only the name being checked is upper-cased, so a
            // match needs entries that were stored in upper case.
            return null != name && this.Contains(name.ToUpperInvariant());
        }
    }
}
