using System.Collections.Generic;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// A log that keeps the text of every message logged to it, in order, and passes each message
	/// on to another log when one is given.
	/// </summary>
	public class MessageLogCollector : IMessage
	{
		private readonly List<string> _messages = new List<string>();
		private readonly IMessage _next;

		public MessageLogCollector() : this(null)
		{
		}

		/// <param name="next">Log that also receives every message; null for none.</param>
		public MessageLogCollector(IMessage next)
		{
			_next = next;
		}

		/// <summary>
		/// The messages collected so far.
		/// </summary>
		public IList<string> Messages
		{
			get { return _messages; }
		}

		public void Log(MessageType type, string message)
		{
			_messages.Add(message);
			if (_next != null)
			{
				_next.Log(type, message);
			}
		}
	}
}
