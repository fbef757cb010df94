using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// A feed stream of a furnace bank.
	/// </summary>
	public class FeedStream
	{
		internal FeedStream(string name, string description, FeedStreamType streamType)
		{
			Name = name;
			Description = description;
			StreamType = streamType;
		}

		public string Name { get; private set; }

		public string Description { get; private set; }

		public FeedStreamType StreamType { get; private set; }
	}

	/// <summary>
	/// The kind of a feed stream as the host planning program knows it.
	/// </summary>
	public enum StreamType
	{
		Feed,
		Balancing,
		Ethane,
		Propane,
		NonRegenerableFlow
	}
}
