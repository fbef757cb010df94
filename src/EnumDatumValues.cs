using System.Collections.Generic;

namespace BelneLia.Ethylene.Downstream
{
   /// <summary>
    /// Holds values from enums for Datums
    /// </summary>
    public class EnumDatumValues : Dictionary<string, int>
    {
        public EnumDatumValues()
        {
        }

    }
}
