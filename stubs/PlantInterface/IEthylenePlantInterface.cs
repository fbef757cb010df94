// Stand-in for the contract of the planning program (the host) that loads a plant model:
// IEthylenePlantInterface, which EthylenePlantAdaptor implements, IEthylenePlantGraphic, which
// EthylenePlantGraphic implements, and the solve option the host passes in REthylenePlantInfo.
// The host program itself can't be had here; stubs/ExampleHost is a short example host.
using System;
using System.Drawing;
using BelneLia.Ethylene.Database.DTO;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene
{
	/// <summary>
	/// How the plant is calculated (REthylenePlantInfo.SolveOptions).
	/// </summary>
	public enum EthylenePlantSolveOption
	{
		/// <summary>Sequential simulation.</summary>
		Sequential,
		/// <summary>Sequential simulation repeated until the recycles close.</summary>
		IterativeSequentialSimulation,
		/// <summary>LP optimiser, with the sequential simulation when the LP fails.</summary>
		LPOptimiserSimulation
	}

	/// <summary>
	/// A plant model as the host sees it. The host selects a plant, reads its configuration, selects
	/// the data of a run (SelectData), sets the inputs, calls Calculate and reads the results. The
	/// structures are passed by reference: the host sets their Name, the plant fills the rest.
	/// </summary>
	public interface IEthylenePlantInterface
	{
		void SetDebug(bool value);
		/// <summary>Selects a plant by name, or from a flowsheet file by "file:" and its path.</summary>
		void SelectPlant(string plantName);
		void SelectPlant(string plantName, string nameCommaDelimitedList);
		void SetNamesInUse(string nameCommaDelimitedList);
		bool IsPlantDefined(string plantName);
		string GetPlantNames();

		void GetPlantConfiguration(ref REthylenePlantConfiguration plantConfiguration);
		void GetFeedStreamConfiguration(ref REthylenePlantFeedStreamConfiguration feedStreamConfiguration);
		void GetFurnaceConfiguration(ref REthylenePlantFurnaceConfiguration furnaceConfiguration);
		void GetFurnaceHeaderConnection(ref REthylenePlantFurnaceConnection ethylenePlantFurnaceConnection);
		void GetDownstreamFeedStreamConfiguration(ref REthylenePlantDownstreamFeedStreamConfiguration downstreamStreamConfiguration);
		void GetStreamConfiguration(ref REthylenePlantStreamConfiguration productStreamConfiguration);
		string GetUpstreamConnection(string name);
		string GetDownstreamConnection(string name);
		void GetInternalUnitConfiguration(ref REthylenePlantInternalUnitConfiguration internalUnitConfiguration);
		void GetInternalUnitItemConfiguration(ref REthylenePlantInternalUnitItemConfiguration internalUnitItemConfiguration);
		string GetConstraintData();

		/// <summary>Starts the data of a run at calculationTime from the named configuration.</summary>
		void SelectData(string configurationName, DateTime calculationTime);
		bool RefreshCachedLineups();
		bool Display(IntPtr windowHandle, string displayType);

		void SetPlantInfo(ref REthylenePlantInfo plantInfo);
		void GetFeedStreamInfoDefault(ref REthylenePlantFeedStreamInfo feedStreamInfo);
		void SetFeedStreamInfo(ref REthylenePlantFeedStreamInfo feedStreamInfo);
		void GetFurnaceInfoDefault(ref REthylenePlantFurnaceInfo furnaceInfo);
		void SetFurnaceInfo(ref REthylenePlantFurnaceInfo furnaceInfo);
		void GetDownstreamFeedStreamInfoDefault(ref REthylenePlantDownstreamFeedStreamInfo downstreamStreamInfo);
		void SetDownstreamFeedStreamInfo(ref REthylenePlantDownstreamFeedStreamInfo downstreamStreamInfo);
		void GetProductStreamInfoDefault(ref REthylenePlantProductStreamInfo productStreamInfo);
		void SetProductStreamInfo(ref REthylenePlantProductStreamInfo productStreamInfo);
		void GetInternalUnitItemInfoDefault(ref REthylenePlantInternalUnitItemInfo internalUnitInfo);
		void SetInternalUnitItemInfo(ref REthylenePlantInternalUnitItemInfo internalUnitInfo);

		/// <summary>Discards the data of earlier runs; called before the first SelectData of a calculation cycle.</summary>
		void CalculateReset();
		void SuppressCokeWarnings(bool value);
		MessageType Calculate();

		void GetPlantResults(ref REthylenePlantResults plantResults);
		void GetFeedStreamResults(ref REthylenePlantFeedStreamResults feedStreamResults);
		void GetFurnaceResults(ref REthylenePlantFurnaceResults furnaceResults);
		double GetStreamFurnaceFlowResults(string streamName, string furnaceName);
		void GetDownstreamFeedStreamResults(ref REthylenePlantDownstreamFeedStreamResults downstreamStreamResults);
		void GetStreamResults(ref REthylenePlantStreamResults productStreamResults);
		void GetInternalUnitItemResults(ref REthylenePlantInternalUnitItemResults internalUnitResults);

		IEthylenePlantGraphic CreateGraphic();
	}

	/// <summary>
	/// A picture of the plant for the host: the bitmap (a GDI HBITMAP the host frees), and the unit
	/// at a point of it or the place of a unit in it.
	/// </summary>
	public interface IEthylenePlantGraphic
	{
		IntPtr GetBitmap();
		string FindUnitOperationName(int x, int y);
		Rectangle GetUnitOperationLocation(string unitOperationName);
	}
}
