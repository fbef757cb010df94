namespace BelneLia.Ethylene.Downstream.Simulator
{
	/// <summary>
	/// The furnace block of the plant simulator that a test form may be given.
	/// </summary>
	public interface IEthyleneFurnaceBlock
	{
	}
}
