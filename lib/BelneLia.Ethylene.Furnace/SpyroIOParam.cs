using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// An input or output of the furnace simulator: its key and units.
	/// </summary>
	public class SpyroIOParam
	{
		public SpyroIOParam(string key, UnitSet unitSet)
		{
			Key = key;
			UnitSet = unitSet;
		}

		public string Key { get; private set; }

		public UnitSet UnitSet { get; private set; }
	}
}
