namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// A message log.
	/// </summary>
	public interface IMessage
	{
		/// <summary>
		/// Records one message of the given kind.
		/// </summary>
		void Log(MessageType type, string message);
	}
}
