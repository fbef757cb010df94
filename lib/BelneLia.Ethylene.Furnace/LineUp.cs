using System;
using System.Collections.Generic;
using System.Globalization;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// A line-up of a furnace bank: which header each feed stream is sent to and how the feed
	/// streams are allocated to each furnace, with the regression set each furnace runs on.
	/// </summary>
	public class LineUp
	{
		private readonly List<FurnaceLineUp> _furnaceLineUps = new List<FurnaceLineUp>();
		private readonly List<FeedStreamHeader> _feedStreamHeaders = new List<FeedStreamHeader>();

		internal LineUp(string name, LineUpType lineUpType, LineUpPriority lineUpPriority)
		{
			Name = name;
			LineUpType = lineUpType;
			LineUpPriority = lineUpPriority;
		}

		public string Name { get; private set; }

		public int? DBSeq { get; internal set; }

		public LineUpType LineUpType { get; private set; }

		public LineUpPriority LineUpPriority { get; private set; }

		public IList<FurnaceLineUp> FurnaceLineUps
		{
			get { return _furnaceLineUps; }
		}

		internal List<FeedStreamHeader> FeedStreamHeaders
		{
			get { return _feedStreamHeaders; }
		}

		/// <summary>
		/// The header a feed stream is sent to; its FeedHeader is null when the stream has none.
		/// </summary>
		public FeedStreamHeader GetFeedStreamHeader(string feedStreamName)
		{
			foreach (FeedStreamHeader streamHeader in _feedStreamHeaders)
			{
				if (String.Compare(streamHeader.FeedStream.Name, feedStreamName, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return streamHeader;
				}
			}
			return new FeedStreamHeader(null, null);
		}

		/// <summary>
		/// The headers that at least one feed stream is sent to, in the order first met.
		/// </summary>
		public List<FeedHeader> GetActiveHeaders()
		{
			List<FeedHeader> headers = new List<FeedHeader>();
			foreach (FeedStreamHeader streamHeader in _feedStreamHeaders)
			{
				if (streamHeader.FeedHeader != null && !headers.Contains(streamHeader.FeedHeader))
				{
					headers.Add(streamHeader.FeedHeader);
				}
			}
			return headers;
		}

		public int GetActiveHeaderCount()
		{
			return GetActiveHeaders().Count;
		}
	}

	/// <summary>
	/// How a line-up's allocations are read: as each furnace's feed mix (Furnace) or as each
	/// stream's spread over the furnaces (Stream).
	/// </summary>
	public enum LineUpType
	{
		Furnace,
		Stream
	}

	/// <summary>
	/// What a stream line-up's manifold calculation favours besides meeting the stream flows.
	/// </summary>
	public enum LineUpPriority
	{
		None,
		/// <summary>Balance the load of the furnaces.</summary>
		FurnaceLoadBal
	}

	/// <summary>
	/// A feed stream and the header it is sent to.
	/// </summary>
	public class FeedStreamHeader
	{
		internal FeedStreamHeader(FeedStream feedStream, FeedHeader feedHeader)
		{
			FeedStream = feedStream;
			FeedHeader = feedHeader;
		}

		public FeedStream FeedStream { get; private set; }

		public FeedHeader FeedHeader { get; private set; }
	}

	/// <summary>
	/// The line-up of one furnace: its feed stream allocations and regression set.
	/// </summary>
	public class FurnaceLineUp
	{
		private readonly List<FeedStreamAllocation> _feedStreamAllocations = new List<FeedStreamAllocation>();

		internal FurnaceLineUp(SRFurnace furnace, string regressionName)
		{
			Furnace = furnace;
			RegressionName = regressionName;
		}

		public SRFurnace Furnace { get; private set; }

		/// <summary>The regression set of the furnace's type; empty for the furnace's default.</summary>
		internal string RegressionName { get; private set; }

		public IList<FeedStreamAllocation> FeedStreamAllocations
		{
			get { return _feedStreamAllocations; }
		}

		/// <summary>
		/// The regression set named by the line-up, or else the furnace's default one.
		/// </summary>
		public RegressionDataSet GetRegressionSet()
		{
			string name = String.IsNullOrEmpty(RegressionName) ? Furnace.DefaultRegressionName : RegressionName;
			foreach (RegressionDataSet regression in Furnace.Type.RegressedRegressionSets)
			{
				if (String.Compare(regression.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return regression;
				}
			}
			throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture,
				"Furnace type {0} of furnace {1} has no regression set '{2}'.", Furnace.TypeName, Furnace.Name, name));
		}
	}

	/// <summary>
	/// The share of a feed stream given to a furnace in a line-up; a locked share is kept by the
	/// manifold calculation.
	/// </summary>
	public class FeedStreamAllocation
	{
		internal FeedStreamAllocation(FeedStream feedStream, double allocation, bool isLocked)
		{
			FeedStream = feedStream;
			Allocation = allocation;
			IsLocked = isLocked;
		}

		public FeedStream FeedStream { get; private set; }

		public double Allocation { get; private set; }

		public bool IsLocked { get; private set; }
	}
}
