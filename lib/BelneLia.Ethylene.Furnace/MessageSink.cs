namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// A log that discards every message, for callers that must pass a log but keep none.
	/// </summary>
	public class MessageSink : IMessage
	{
		public void Log(MessageType type, string message)
		{
		}
	}
}
