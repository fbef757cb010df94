// Stand-in for an entry of the feedstock library that the plant database serves
// (BelneLia.Ethylene.Common): a feedstock type and its feedstocks, read from Feedstocks.xml.
using System.Collections.Generic;

namespace BelneLia.Ethylene.Common
{
	/// <summary>
	/// A feedstock type (e.g. naphtha) with its feedstocks.
	/// </summary>
	public class FeedstockType
	{
		private readonly List<SRFeedstock> _feedstocks = new List<SRFeedstock>();

		internal FeedstockType(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public IList<SRFeedstock> Feedstocks
		{
			get { return _feedstocks; }
		}
	}
}
