using System;
using System.Collections.Generic;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// A feed header of a furnace bank, with the feed streams it carries unless a line-up sends
	/// them elsewhere.
	/// </summary>
	public class FeedHeader
	{
		private readonly List<FeedStream> _feedStreams = new List<FeedStream>();

		internal FeedHeader(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public int? DBSeq { get; internal set; }

		public IList<FeedStream> FeedStreams
		{
			get { return _feedStreams; }
		}
	}

	/// <summary>
	/// How the furnaces of a bank are connected to its feed headers.
	/// </summary>
	public class FurnaceHeaderConnections
	{
		private readonly FurnaceBank _bank;
		private readonly List<FurnaceHeaderInfo> _furnaces = new List<FurnaceHeaderInfo>();

		internal FurnaceHeaderConnections(FurnaceBank bank)
		{
			_bank = bank;
		}

		internal List<FurnaceHeaderInfo> Furnaces
		{
			get { return _furnaces; }
		}

		/// <summary>
		/// The connections are valid when every furnace of the bank takes a non-zero allocation
		/// from some header.
		/// </summary>
		public bool IsValid
		{
			get
			{
				foreach (SRFurnace furnace in _bank.Furnaces)
				{
					FurnaceHeaderInfo info = GetFurnaceHeaderInfo(furnace.Name);
					double total = 0;
					if (info != null)
					{
						foreach (FeedHeaderAllocation allocation in info.FeedHeaderAllocations)
						{
							total += allocation.Allocation;
						}
					}
					if (total <= 0) return false;
				}
				return true;
			}
		}

		/// <summary>
		/// The header connections of the named furnace, or null when it has none.
		/// </summary>
		public FurnaceHeaderInfo GetFurnaceHeaderInfo(string furnaceName)
		{
			foreach (FurnaceHeaderInfo info in _furnaces)
			{
				if (String.Compare(info.Furnace.Name, furnaceName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return info;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// The feed headers one furnace is connected to.
	/// </summary>
	public class FurnaceHeaderInfo
	{
		private readonly List<FeedHeaderAllocation> _feedHeaderAllocations = new List<FeedHeaderAllocation>();

		internal FurnaceHeaderInfo(SRFurnace furnace)
		{
			Furnace = furnace;
		}

		public SRFurnace Furnace { get; private set; }

		public List<FeedHeaderAllocation> FeedHeaderAllocations
		{
			get { return _feedHeaderAllocations; }
		}
	}

	/// <summary>
	/// The share of a furnace's feed that comes from a header.
	/// </summary>
	public class FeedHeaderAllocation
	{
		internal FeedHeaderAllocation(FeedHeader feedHeader, double allocation)
		{
			FeedHeader = feedHeader;
			Allocation = allocation;
		}

		public FeedHeader FeedHeader { get; private set; }

		public double Allocation { get; private set; }
	}

	/// <summary>
	/// Orders header allocations by the name of the header.
	/// </summary>
	public class FeedHeaderAllocationComparer : IComparer<FeedHeaderAllocation>
	{
		public int Compare(FeedHeaderAllocation x, FeedHeaderAllocation y)
		{
			return String.Compare(x.FeedHeader.Name, y.FeedHeader.Name, StringComparison.OrdinalIgnoreCase);
		}
	}
}
