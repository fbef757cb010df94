namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// Kinds of message of the furnace simulator; each has the value of the MessageType it is
	/// cast to.
	/// </summary>
	public enum SimulatorMessageType
	{
		Error = (int)MessageType.Error
	}
}
