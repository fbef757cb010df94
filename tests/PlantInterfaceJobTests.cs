/*
 * Tests drive a sample ethylene plant the way a host planning program does, through
 * IEthylenePlantInterface and its graphic. The helpers build a flowsheet, save it to a temporary
 * XML file and select it with a "file:" prefix. SetInputs then fills one run's inputs before
 * Calculate. The tests keep the call order the adaptor requires: SelectPlant, then CalculateReset,
 * then SelectData for a run time, then the Set calls, Calculate and the Get calls. They also cover
 * run history within a cycle, cancelling the design form, errors for unknown names or calls made
 * too early, plant lookup by database name or file, and hit-testing on the drawn bitmap.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Database;
using BelneLia.Ethylene.Database.DTO;
using BelneLia.Ethylene.Furnace;
using Xunit;
using static BelneLia.Ethylene.Downstream.Tests.TestSupport;

namespace BelneLia.Ethylene.Downstream.Tests
{
	/// <summary>The plant as the host planning program drives it through IEthylenePlantInterface.</summary>
	public class PlantInterfaceJobTests
	{
		/// <summary>
		/// The sample plant: furnace bank Cracker-1, then a mixer with the scheduled external feed
		/// IMPORT, a splitter and the products FUELGAS and CRACKEDGAS, built as the flowsheet form
		/// replaces the placeholder nodes.
		/// </summary>
		private static FlowsheetModel SamplePlant()
		{
			FlowsheetModel model = new FlowsheetModel(DBSupport.Log, null);
			model.SelectFurnaceBank("Cracker-1");
			// Each Replace returns the node it put in, so the next placeholder is reached through
			// that node's Downstream list.
			MixingNode mixer = Replace(model.Root.Downstream[0], new MixingNode(model));
			mixer.MixStreamName = "IMPORT";
			// A schedulable mix stream makes IMPORT a downstream feed whose flow the host sets;
			// the first test checks that it asks for a mass flow rate and not a ratio.
			mixer.MixFlowValueType = MixingFlowValueType.Schedulable;
			StreamSplitNode splitter = Replace(mixer.Downstream[0], new StreamSplitNode(model));
			// Outlet 0 of the splitter gets the split flow: with a split flow of 20000, FUELGAS
			// gets 20000 and CRACKEDGAS the rest.
			Replace(splitter.Downstream[0], new ProductNode(model, "FUELGAS"));
			Replace(splitter.Downstream[1], new ProductNode(model, "CRACKEDGAS"));
			return model;
		}

		private static IEthylenePlantInterface SelectFromFile(FlowsheetModel model = null)
		{
			// A new GUID per call keeps parallel or repeated tests from sharing a file.
			string file = Path.Combine(Path.GetTempPath(), "Plant" + Guid.NewGuid().ToString("N") + ".xml");
			(model ?? SamplePlant()).Save(file, FlowsheetModel.SaveOptions.All);
			IEthylenePlantInterface plant = new EthylenePlantAdaptor();
			// The "file:" prefix selects a saved flowsheet; a bare name is looked up in the
			// database instead, as PlantsAreFoundByDatabaseNameAndByFlowsheetFile shows.
			plant.SelectPlant("file:" + file);
			return plant;
		}

		private static double[] Full(params object[] pairs)
		{
			// The array has one slot per Spyro component, and components not named stay 0. Pairs
			// alternate name and value, and the values must be boxed doubles such as 2.0, because
			// an int would fail the cast. CompositionIndex is 1-based, hence the -1. For example,
			// ("C2H6", 98.0, "C3H8", 2.0) sets exactly two slots.
			double[] full = new double[ComponentList.SpyroList.Components.Count];
			for (int i = 0; i < pairs.Length; i += 2)
				full[ComponentList.SpyroList.GetComponentByName((string)pairs[i]).CompositionIndex - 1] = (double)pairs[i + 1];
			return full;
		}

		/// <summary>Starts a run and sets every input the sample plant takes, in the host's units.</summary>
		private static void SetInputs(IEthylenePlantInterface plant, DateTime time, double naphthaFlow)
		{
			// This must come first: without a selected run, GetFeedStreamInfoDefault throws
			// InvalidProgramException.
			plant.SelectData("Design", time);
			REthylenePlantInfo info = new REthylenePlantInfo { FurnaceOutletPressure = 180, LineupName = "Normal", SolveOptions = EthylenePlantSolveOption.Sequential };
			plant.SetPlantInfo(ref info);
			REthylenePlantFeedStreamInfo naphtha = new REthylenePlantFeedStreamInfo { Name = "NAPHTHA", OverrideMassFlow = naphthaFlow, MaximumMassFlow = 60000, CostFactor = 300,
				// The sample "Light naphtha", in mass percent.
				Composition = Full("NC4H10", 2.0, "CPANE", 2.0, "IC5H12", 14.0, "NC5H12", 18.0, "BENZENE", 2.0, "MCPANE", 6.0, "CHEXANE", 4.0, "NC6H14", 17.0,
					"MPENTANE2", 12.0, "MPENTANE3", 8.0, "DMBUTANE22", 1.0, "DMBUTANE23", 2.0, "MCHEXANE", 2.0, "NC7H16", 5.0, "MHEXANE2", 3.0, "MHEXANE3", 2.0) };
			plant.SetFeedStreamInfo(ref naphtha);
			REthylenePlantFeedStreamInfo ethane = new REthylenePlantFeedStreamInfo { Name = "ETHANE", OverrideMassFlow = 20000, MaximumMassFlow = 40000, CostFactor = 250, Composition = Full("C2H6", 98.0, "C3H8", 2.0) };
			plant.SetFeedStreamInfo(ref ethane);
			foreach (string name in new[] { "F1", "F2" })
			{
				REthylenePlantFurnaceInfo furnace = new REthylenePlantFurnaceInfo { Name = name };
				// Asking for the defaults first fills every field, so only the three set below
				// differ from the run's defaults.
				plant.GetFurnaceInfoDefault(ref furnace);
				// F1 takes all the naphtha and F2 the 20000 of ethane, which is why NAPHTHA to F2
				// reads 0 later.
				furnace.MassFlowRateOverride = name == "F1" ? naphthaFlow : 20000;
				furnace.InletTemperature = name == "F1" ? 620 : 640;
				furnace.TubeMetalTemperature = 1000;
				plant.SetFurnaceInfo(ref furnace);
			}
			REthylenePlantDownstreamFeedStreamInfo import = new REthylenePlantDownstreamFeedStreamInfo { Name = "IMPORT", MassFlowRate = 5000, CostFactor = 400, Composition = Full("C2H6", 1.0) };
			plant.SetDownstreamFeedStreamInfo(ref import);
			REthylenePlantProductStreamInfo fuelGas = new REthylenePlantProductStreamInfo { Name = "FUELGAS", ValueFactor = 150 };
			plant.SetProductStreamInfo(ref fuelGas);
			REthylenePlantProductStreamInfo crackedGas = new REthylenePlantProductStreamInfo { Name = "CRACKEDGAS", ValueFactor = 450 };
			plant.SetProductStreamInfo(ref crackedGas);
			// The item name addresses a datum of unit SPL1; 20000 goes to outlet 0 (FUELGAS). The
			// first test reuses this name to raise the split flow.
			REthylenePlantInternalUnitItemInfo split = new REthylenePlantInternalUnitItemInfo { Name = "SPL1.streamSplit.2.splitFlow", Value = 20000 };
			plant.SetInternalUnitItemInfo(ref split);
		}

		private static double StreamFlow(IEthylenePlantInterface plant, string name)
		{
			// Only Name is filled in; the call fills in the results through the ref argument.
			REthylenePlantStreamResults stream = new REthylenePlantStreamResults { Name = name };
			plant.GetStreamResults(ref stream);
			return stream.MassFlowRate;
		}

		[Fact]
		public void HostSelectsConfiguresCalculatesAndReadsResults()
		{
			IEthylenePlantInterface plant = SelectFromFile();
			REthylenePlantConfiguration configuration = new REthylenePlantConfiguration();
			plant.GetPlantConfiguration(ref configuration);
			// The configuration strings are comma-joined names in flowsheet order.
			Assert.Equal("F1,F2", configuration.FurnaceNames);
			Assert.Equal("NAPHTHA,ETHANE", configuration.FurnaceBankFeedStreamNames);
			Assert.Equal("IMPORT", configuration.DownstreamFeedStreamNames);
			Assert.Equal("FUELGAS,CRACKEDGAS", configuration.ProductStreamNames);
			Assert.Equal("MIX1,SPL1", configuration.InternalUnitNames);
			REthylenePlantFurnaceConnection headers = new REthylenePlantFurnaceConnection { FurnaceName = "F1" };
			plant.GetFurnaceHeaderConnection(ref headers);
			Assert.Equal("Liquid", headers.HeaderNames);
			REthylenePlantDownstreamFeedStreamConfiguration import = new REthylenePlantDownstreamFeedStreamConfiguration { Name = "IMPORT" };
			plant.GetDownstreamFeedStreamConfiguration(ref import);
			Assert.True(import.NeedComposition && import.NeedMassFlowRate && !import.NeedMassFlowRatio);
			// Lists what feeds MIX1: its downstream feed and the furnace outlet stream.
			Assert.Equal("IMPORT,S04A", plant.GetUpstreamConnection("MIX1"));

			// Starts a new cycle; runs selected and calculated after this are kept until the next
			// reset.
			plant.CalculateReset();
			SetInputs(plant, new DateTime(2026, 1, 1), 36000);
			// MessageType.None means the calculation reported no message.
			Assert.Equal(MessageType.None, plant.Calculate());

			REthylenePlantFurnaceResults furnace = new REthylenePlantFurnaceResults { Name = "F1" };
			plant.GetFurnaceResults(ref furnace);
			// Outlet flow includes the steam: 36000 kg/h at a steam/hydrocarbon ratio of 0.5.
			Assert.Equal(54000, furnace.OutputMassFlow, 6);
			// Furnace flows count hydrocarbon only, without steam: 36000, against 54000 at the
			// outlet.
			Assert.Equal(36000, plant.GetStreamFurnaceFlowResults("NAPHTHA", "F1"), 6);
			Assert.Equal(0, plant.GetStreamFurnaceFlowResults("NAPHTHA", "F2"), 6);
			// Furnace outlets 54000 + 27000, the import 5000; the splitter takes 20000 off to fuel gas.
			Assert.Equal(20000, StreamFlow(plant, "FUELGAS"), 6);
			// 54000 + 27000 + 5000 = 86000 into the splitter, less 20000 to FUELGAS, gives 66000.
			Assert.Equal(66000, StreamFlow(plant, "CRACKEDGAS"), 6);
			REthylenePlantInternalUnitItemResults achieved = new REthylenePlantInternalUnitItemResults { Name = "SPL1.streamSplit.6.splitRateAchieved" };
			plant.GetInternalUnitItemResults(ref achieved);
			// Below the splitter's feed, the achieved split equals the requested one.
			Assert.Equal(20000, achieved.Value, 6);
			REthylenePlantResults results = new REthylenePlantResults();
			plant.GetPlantResults(ref results);
			// Products 20 t/h at 150 and 66 t/h at 450, less feeds 36 t/h at 300, 20 t/h at 250 and the import 5 t/h at 400.
			Assert.Equal(14900, results.NettValue, 6);

			// A split flow above the splitter's feed sends the whole feed, and that is what is achieved.
			SetInputs(plant, new DateTime(2026, 1, 2), 36000);
			REthylenePlantInternalUnitItemInfo split = new REthylenePlantInternalUnitItemInfo { Name = "SPL1.streamSplit.2.splitFlow", Value = 100000 };
			plant.SetInternalUnitItemInfo(ref split);
			// A second run in the same cycle, at a later time.
			plant.Calculate();
			plant.GetInternalUnitItemResults(ref achieved);
			// 86000 is the whole splitter feed, so all of it goes to FUELGAS.
			Assert.Equal(86000, achieved.Value, 6);

			// A multi-mixer's feed is found under the name that the configuration lists, in its own case.
			FlowsheetModel model = SamplePlant();
			MultiMixerNode multiMixer = Replace(model.FindEquipmentName("MIX1"), new MultiMixerNode(model));
			MixerFeedStream feed = new MixerFeedStream();
			multiMixer.AddMixStream(feed);
			// The name is set in mixed case; the configuration reports it unchanged and lookup
			// uses that same case.
			feed.MixStreamName = "Import";
			// A fresh adaptor selected from the changed model, so the earlier run state does not
			// carry over.
			plant = SelectFromFile(model);
			plant.GetPlantConfiguration(ref configuration);
			Assert.Equal("Import", configuration.DownstreamFeedStreamNames);
			import = new REthylenePlantDownstreamFeedStreamConfiguration { Name = "Import" };
			plant.GetDownstreamFeedStreamConfiguration(ref import);
			Assert.True(import.NeedComposition);
		}

		[Fact]
		public void ARunStartsFromTheNearestEarlierRunUntilCalculateReset()
		{
			IEthylenePlantInterface plant = SelectFromFile();
			DateTime first = new DateTime(2026, 1, 1);
			plant.CalculateReset();
			// The first run uses 30000 of naphtha, so its defaults can be told apart from the
			// design's.
			SetInputs(plant, first, 30000);
			plant.Calculate();

			// A later run takes its defaults from the earlier run, not from the design.
			plant.SelectData("Design", first.AddHours(1));
			REthylenePlantFeedStreamInfo feed = new REthylenePlantFeedStreamInfo { Name = "NAPHTHA" };
			plant.GetFeedStreamInfoDefault(ref feed);
			// The default is the earlier run's input, 30000, not the design value.
			Assert.Equal(30000, feed.OverrideMassFlow, 6);
			// The time of a run selects that run again, with its results.
			plant.SelectData("Design", first);
			// F1's outlet is 30000 × 1.5 = 45000 with steam, plus 27000 from F2 and 5000 of
			// import, less 20000 to fuel gas: 57000.
			Assert.Equal(45000 + 27000 + 5000 - 20000, StreamFlow(plant, "CRACKEDGAS"), 6);

			// A new cycle discards the runs.
			plant.CalculateReset();
			plant.SelectData("Design", first.AddHours(2));
			plant.GetFeedStreamInfoDefault(ref feed);
			// After the reset the earlier run no longer supplies defaults, so the design value
			// comes back.
			Assert.NotEqual(30000, feed.OverrideMassFlow);
		}

		[Fact]
		public void CancelInPlantDesignPutsTheDesignBackAndKeepsTheRuns()
		{
			IEthylenePlantInterface plant = SelectFromFile();
			DateTime first = new DateTime(2026, 1, 1);
			plant.CalculateReset();
			SetInputs(plant, first, 30000);
			plant.Calculate();

			// Plant design on the whole plant: the splitter is deleted, then Cancel.
			EventHandler idle = null;
			idle = delegate
			{
				PlantDesignForm form = Application.OpenForms.OfType<PlantDesignForm>().FirstOrDefault();
				if (form == null)
					return;
				Application.Idle -= idle;
				Replace(form.FlowsheetModel.FindEquipmentName("SPL1"), new ToDoNode(form.FlowsheetModel));
				((Button)Field(form, "bCancel")).PerformClick();
			};
			Application.Idle += idle;
			// Display blocks until the form closes and returns false after Cancel.
			Assert.False(plant.Display(IntPtr.Zero, "design"));

			REthylenePlantConfiguration configuration = new REthylenePlantConfiguration();
			plant.GetPlantConfiguration(ref configuration);
			// SPL1 is listed again, so Cancel restored the design.
			Assert.Equal("MIX1,SPL1", configuration.InternalUnitNames);
			plant.SelectData("Design", first.AddHours(1));
			REthylenePlantFeedStreamInfo feed = new REthylenePlantFeedStreamInfo { Name = "NAPHTHA" };
			plant.GetFeedStreamInfoDefault(ref feed);
			// The run from before the design form still supplies defaults, so the runs survived.
			Assert.Equal(30000, feed.OverrideMassFlow, 6);
		}

		[Fact]
		public void UnknownNamesAndCallsOutOfOrderThrow()
		{
			// An adaptor with no plant selected throws InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => { REthylenePlantConfiguration c = new REthylenePlantConfiguration(); new EthylenePlantAdaptor().GetPlantConfiguration(ref c); });
			IEthylenePlantInterface plant = SelectFromFile();
			// Inputs need a run selected first.
			Assert.Throws<InvalidProgramException>(() => { REthylenePlantFeedStreamInfo f = new REthylenePlantFeedStreamInfo { Name = "NAPHTHA" }; plant.GetFeedStreamInfoDefault(ref f); });
			// Unknown feed, furnace or unit names throw ArgumentException.
			Assert.Throws<ArgumentException>(() => { REthylenePlantFeedStreamConfiguration f = new REthylenePlantFeedStreamConfiguration { Name = "NOPE" }; plant.GetFeedStreamConfiguration(ref f); });
			Assert.Throws<ArgumentException>(() => { REthylenePlantFurnaceConfiguration f = new REthylenePlantFurnaceConfiguration { Name = "F9" }; plant.GetFurnaceConfiguration(ref f); });
			Assert.Throws<ArgumentException>(() => plant.GetUpstreamConnection("NOPE"));
			// A unit is not a stream, and an item must name a datum of its unit.
			Assert.Throws<ArgumentException>(() => { REthylenePlantStreamConfiguration s = new REthylenePlantStreamConfiguration { Name = "SPL1" }; plant.GetStreamConfiguration(ref s); });
			// The unit SPL1 exists, but the last part of the name matches no datum of it.
			Assert.Throws<ArgumentException>(() => { REthylenePlantInternalUnitItemConfiguration i = new REthylenePlantInternalUnitItemConfiguration { Name = "SPL1.streamSplit.2.nope" }; plant.GetInternalUnitItemConfiguration(ref i); });
		}

		[Fact]
		public void PlantsAreFoundByDatabaseNameAndByFlowsheetFile()
		{
			FlowsheetModel model = SamplePlant();
			// A unique name keeps the database entry from clashing with earlier runs.
			string name = "Plant" + Guid.NewGuid().ToString("N");
			model.Name = name;
			model.SaveToDB(FlowsheetModel.SaveOptions.Database);
			IEthylenePlantInterface plant = new EthylenePlantAdaptor();
			plant.SelectPlant(name);
			REthylenePlantConfiguration configuration = new REthylenePlantConfiguration();
			plant.GetPlantConfiguration(ref configuration);
			Assert.Equal("FUELGAS,CRACKEDGAS", configuration.ProductStreamNames);

			// The plants defined as files are the "<name>.flowsheet.xml" files beside the program.
			string file = Path.Combine(Path.GetDirectoryName(typeof(EthylenePlantAdaptor).Assembly.Location), name + ".flowsheet.xml");
			// The plant is in the database, yet this is false: only the files beside the program
			// count here.
			Assert.False(plant.IsPlantDefined(name));
			model.Save(file, FlowsheetModel.SaveOptions.All);
			try
			{
				Assert.True(plant.IsPlantDefined(name));
				Assert.Contains(name, plant.GetPlantNames().Split(','));
			}
			finally
			{
				// Deleted in finally, so a failed assertion does not leave the file beside the
				// program.
				File.Delete(file);
			}
		}

		[Fact]
		public void GraphicHitTestsTheUnitsOfTheLastBitmap()
		{
			IEthylenePlantGraphic graphic = SelectFromFile().CreateGraphic();
			// Before any bitmap is drawn, there are no unit locations to hit.
			Assert.Null(graphic.FindUnitOperationName(10, 10));
			Assert.Equal(Rectangle.Empty, graphic.GetUnitOperationLocation("SPL1"));
			// GetBitmap returns a bitmap handle; drawing it is what records where each unit sits.
			using (Bitmap bitmap = Image.FromHbitmap(graphic.GetBitmap()))
			{
				Rectangle splitter = graphic.GetUnitOperationLocation("SPL1");
				Assert.True(new Rectangle(Point.Empty, bitmap.Size).Contains(splitter));
				// The centre of SPL1's rectangle maps back to SPL1.
				Assert.Equal("SPL1", graphic.FindUnitOperationName(splitter.X + splitter.Width / 2, splitter.Y + splitter.Height / 2));
			}
			// Points outside the drawing and unknown names give null and an empty rectangle.
			Assert.Null(graphic.FindUnitOperationName(-5, -5));
			Assert.Equal(Rectangle.Empty, graphic.GetUnitOperationLocation("NOPE"));
		}
	}
}
