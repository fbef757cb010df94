// Example host for the plant contract (IEthylenePlantInterface), standing in for the planning
// program that loads EthylenePlantAdaptor. It does the host's part and no more: selects a plant
// (a flowsheet file, else a plant of the database), reads its configuration, starts a run, sets
// the inputs, calls Calculate and prints the results, then saves the plant's picture and opens
// the plant's windows that the file asks for.
//
// Usage: ExampleHost <flowsheet file | plant name> [<inputs file>]
//        ExampleHost --dialogs
// --dialogs opens the library dialogs that other programs may use, the component selector and the
// feedstock importer, and prints what each returns (the component, the composition's non-zero
// fractions, or none on Cancel).
// The inputs file holds the host's own data, one item a line (numbers in invariant culture, in the
// host's units, # starts a comment):
//   plant <furnace outlet pressure> <lineup name> <Sequential|IterativeSequentialSimulation|LPOptimiserSimulation>
//   feed <feed name> <mass flow> <minimum> <maximum> <cost> <composition>
//   furnace <furnace name> <mass flow> <inlet temperature> <tube metal temperature>
//   downstream <downstream feed name> <mass flow> <cost> <composition>
//   product <product name> <value>
//   item <internal unit item name> <value>
//   picture <PNG file>
//   window <display type>
// A composition is lumped (one fraction per valid lump) or full (COMPONENT=fraction pairs, the
// components left out being 0). Feeds and downstream feeds are set only when the file gives them
// (their compositions are the host's); furnaces and products get their defaults back with the
// file's values, if any; items are set as the file gives them. After Calculate, picture saves the
// plant's picture and prints the place of each unit in it, and window opens a window of the plant
// (connections, design[,unit], configuration[,furnace], scenario, analysis, constraint, lineups,
// lineup,N), prints what Display returns and waits until the plant's windows are closed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelneLia.Ethylene;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Database.DTO;
using BelneLia.Ethylene.Downstream;

namespace ExampleHost
{
	internal static class Program
	{
		[STAThread]
		private static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("Usage: ExampleHost <flowsheet file | plant name> [<inputs file>]\n       ExampleHost --dialogs");
				return 2;
			}
			try
			{
				if (args[0] == "--dialogs")
				{
					ComponentEntry component = ComponentSelectorDlg.DisplayDialog(null);
					Console.WriteLine("Component: {0}", component == null ? "none" : component.Component);
					CompositionDataCollection composition = FeedstockImporter.DisplayDialog(null);
					Console.WriteLine("Composition: {0}", composition == null ? "none" : string.Join(" ", Enumerable.Range(0, composition.Count).Where(index => composition[index] != 0)
						.Select(index => CompositionDataCollection.Name(index) + "=" + composition[index].ToString("G6", CultureInfo.InvariantCulture))));
					return 0;
				}
				// Keyed "plant" or "<kind> <name>".
				Dictionary<string, string[]> inputs = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
				if (args.Length > 1)
					foreach (string line in File.ReadAllLines(args[1]))
					{
						string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
						if (words.Length > 1 && !words[0].StartsWith("#"))
							inputs[words[0].Equals("plant", StringComparison.OrdinalIgnoreCase) ? words[0] : words[0] + " " + words[1]] = words;
					}
				Run(new EthylenePlantAdaptor(), File.Exists(args[0]) ? "file:" + Path.GetFullPath(args[0]) : args[0], inputs);
				return 0;
			}
			catch (Exception exception)
			{
				Console.Error.WriteLine(exception);
				return 1;
			}
		}

		private static void Run(IEthylenePlantInterface plant, string plantName, Dictionary<string, string[]> inputs)
		{
			// Select and read the configuration.
			plant.SelectPlant(plantName);
			REthylenePlantConfiguration configuration = new REthylenePlantConfiguration();
			plant.GetPlantConfiguration(ref configuration);
			Console.WriteLine("Plant {0}", configuration.PlantName);
			Console.WriteLine("  configurations: {0}", configuration.ConfigurationNames);
			Console.WriteLine("  furnaces: {0}", configuration.FurnaceNames);
			Console.WriteLine("  furnace feeds: {0}", configuration.FurnaceBankFeedStreamNames);
			Console.WriteLine("  downstream feeds: {0}", configuration.DownstreamFeedStreamNames);
			Console.WriteLine("  products: {0}", configuration.ProductStreamNames);
			Console.WriteLine("  recycles: {0}", configuration.RecycleStreamNames);
			Console.WriteLine("  internal streams: {0}", configuration.InternalStreamNames);
			Console.WriteLine("  internal units: {0}", configuration.InternalUnitNames);
			foreach (string name in Names(configuration.FurnaceBankFeedStreamNames))
			{
				REthylenePlantFeedStreamConfiguration feed = new REthylenePlantFeedStreamConfiguration { Name = name };
				plant.GetFeedStreamConfiguration(ref feed);
				Console.WriteLine("Feed {0}: {1}, {2}", name, feed.StreamType, feed.Description);
			}
			foreach (string name in Names(configuration.FurnaceNames))
			{
				REthylenePlantFurnaceConfiguration furnace = new REthylenePlantFurnaceConfiguration { Name = name };
				plant.GetFurnaceConfiguration(ref furnace);
				REthylenePlantFurnaceConnection connection = new REthylenePlantFurnaceConnection { FurnaceName = name };
				plant.GetFurnaceHeaderConnection(ref connection);
				Console.WriteLine("Furnace {0}: {1}, regressions {2}; headers {3} (allocations {4})", name, furnace.Description, furnace.AvailableRegressionNames,
					connection.HeaderNames, Numbers(connection.FurnaceHeaderAllocations));
			}
			foreach (string name in Names(configuration.DownstreamFeedStreamNames))
			{
				REthylenePlantDownstreamFeedStreamConfiguration feed = new REthylenePlantDownstreamFeedStreamConfiguration { Name = name };
				plant.GetDownstreamFeedStreamConfiguration(ref feed);
				Console.WriteLine("Downstream feed {0}: {1}; needs composition {2}, mass flow {3}, ratio {4}", name, feed.Description, feed.NeedComposition, feed.NeedMassFlowRate, feed.NeedMassFlowRatio);
			}
			foreach (string name in Streams(configuration))
			{
				REthylenePlantStreamConfiguration stream = new REthylenePlantStreamConfiguration { Name = name };
				plant.GetStreamConfiguration(ref stream);
				Console.WriteLine("Stream {0}: {1}; from {2} to {3}", name, stream.Description, plant.GetUpstreamConnection(name), plant.GetDownstreamConnection(name));
			}
			List<string> results = new List<string>();
			foreach (string name in Names(configuration.InternalUnitNames))
			{
				REthylenePlantInternalUnitConfiguration unit = new REthylenePlantInternalUnitConfiguration { Name = name };
				plant.GetInternalUnitConfiguration(ref unit);
				Console.WriteLine("Unit {0}: {1}", name, unit.Description);
				foreach (string itemName in Names(unit.Items))
				{
					REthylenePlantInternalUnitItemConfiguration item = new REthylenePlantInternalUnitItemConfiguration { Name = itemName };
					plant.GetInternalUnitItemConfiguration(ref item);
					Console.WriteLine("  {0}: {1} ({2}, {3})", itemName, item.NodeUniqueType, item.ItemType, item.UnitsOfMeasure);
					if (item.IsResult)
						results.Add(itemName);
				}
			}

			// A new calculation cycle: earlier runs go, and this run starts from the first configuration.
			plant.CalculateReset();
			plant.SelectData(Names(configuration.ConfigurationNames).First(), DateTime.Now);
			string[] words;
			if (inputs.TryGetValue("plant", out words) && words.Length > 3)
			{
				REthylenePlantInfo info = new REthylenePlantInfo
				{
					FurnaceOutletPressure = Number(words[1]),
					LineupName = words[2],
					SolveOptions = (EthylenePlantSolveOption)Enum.Parse(typeof(EthylenePlantSolveOption), words[3], true)
				};
				plant.SetPlantInfo(ref info);
			}
			foreach (string name in Names(configuration.FurnaceBankFeedStreamNames))
			{
				REthylenePlantFeedStreamInfo feed = new REthylenePlantFeedStreamInfo { Name = name };
				plant.GetFeedStreamInfoDefault(ref feed);
				if (inputs.TryGetValue("feed " + name, out words) && words.Length > 6)
				{
					feed.OverrideMassFlow = Number(words[2]);
					feed.MinimumMassFlow = Number(words[3]);
					feed.MaximumMassFlow = Number(words[4]);
					feed.CostFactor = Number(words[5]);
					feed.Composition = Composition(words.Skip(6), out feed.IsCompositionLumped);
					plant.SetFeedStreamInfo(ref feed);
				}
			}
			foreach (string name in Names(configuration.FurnaceNames))
			{
				REthylenePlantFurnaceInfo furnace = new REthylenePlantFurnaceInfo { Name = name };
				plant.GetFurnaceInfoDefault(ref furnace);
				if (inputs.TryGetValue("furnace " + name, out words) && words.Length > 4)
				{
					furnace.MassFlowRateOverride = Number(words[2]);
					furnace.InletTemperature = Number(words[3]);
					furnace.TubeMetalTemperature = Number(words[4]);
				}
				plant.SetFurnaceInfo(ref furnace);
			}
			foreach (string name in Names(configuration.DownstreamFeedStreamNames))
			{
				REthylenePlantDownstreamFeedStreamInfo feed = new REthylenePlantDownstreamFeedStreamInfo { Name = name };
				plant.GetDownstreamFeedStreamInfoDefault(ref feed);
				if (inputs.TryGetValue("downstream " + name, out words) && words.Length > 4)
				{
					feed.MassFlowRate = Number(words[2]);
					feed.CostFactor = Number(words[3]);
					feed.Composition = Composition(words.Skip(4), out feed.IsCompositionLumped);
					plant.SetDownstreamFeedStreamInfo(ref feed);
				}
			}
			foreach (string name in Names(configuration.ProductStreamNames))
			{
				REthylenePlantProductStreamInfo product = new REthylenePlantProductStreamInfo { Name = name };
				plant.GetProductStreamInfoDefault(ref product);
				if (inputs.TryGetValue("product " + name, out words) && words.Length > 2)
					product.ValueFactor = Number(words[2]);
				plant.SetProductStreamInfo(ref product);
			}
			foreach (string[] item in inputs.Values.Where(item => item[0].Equals("item", StringComparison.OrdinalIgnoreCase) && item.Length > 2))
			{
				REthylenePlantInternalUnitItemInfo info = new REthylenePlantInternalUnitItemInfo { Name = item[1] };
				plant.GetInternalUnitItemInfoDefault(ref info);
				info.Value = Number(item[2]);
				plant.SetInternalUnitItemInfo(ref info);
			}

			Console.WriteLine("Calculate: {0}", plant.Calculate());

			REthylenePlantResults plantResults = new REthylenePlantResults();
			plant.GetPlantResults(ref plantResults);
			Console.WriteLine("Plant nett value {0:G6}", plantResults.NettValue);
			foreach (string name in Names(configuration.FurnaceBankFeedStreamNames))
			{
				REthylenePlantFeedStreamResults feed = new REthylenePlantFeedStreamResults { Name = name };
				plant.GetFeedStreamResults(ref feed);
				Console.WriteLine("Feed {0}: mass flow {1:G6}; to furnaces {2}", name, feed.MassFlow,
					string.Join(", ", Names(configuration.FurnaceNames).Select(furnace => furnace + " " + plant.GetStreamFurnaceFlowResults(name, furnace).ToString("G6", CultureInfo.CurrentCulture))));
			}
			foreach (string name in Names(configuration.FurnaceNames))
			{
				REthylenePlantFurnaceResults furnace = new REthylenePlantFurnaceResults { Name = name };
				plant.GetFurnaceResults(ref furnace);
				Console.WriteLine("Furnace {0}: control {1:G6}, S/HC {2:G4}, outlet flow {3:G6}, COT {4:G6}, severity {5:G4}, duty {6:G6}, max TMT {7:G6}, coking rate {8:G4}, decoke {9:G4}",
					name, furnace.Control, furnace.SteamHydrocarbonRatio, furnace.OutputMassFlow, furnace.CoilOutletTemperature, furnace.Severity,
					furnace.TotalDuty, furnace.MaximumTubeMetalTemperature, furnace.MaximumCokingRate, furnace.EstimatedTimeToNextDecokeRate);
				Console.WriteLine("  lumped outlet flows: {0}", Numbers(furnace.LumpedComposition));
			}
			foreach (string name in Names(configuration.DownstreamFeedStreamNames))
			{
				REthylenePlantDownstreamFeedStreamResults feed = new REthylenePlantDownstreamFeedStreamResults { Name = name };
				plant.GetDownstreamFeedStreamResults(ref feed);
				Console.WriteLine("Downstream feed {0}: mass flow {1:G6}", name, feed.MassFlowRate);
			}
			foreach (string name in Streams(configuration))
			{
				REthylenePlantStreamResults stream = new REthylenePlantStreamResults { Name = name };
				plant.GetStreamResults(ref stream);
				Console.WriteLine("Stream {0}: mass flow {1:G6}; lumped flows: {2}", name, stream.MassFlowRate, Numbers(stream.LumpedComposition));
			}
			foreach (string name in results)
			{
				REthylenePlantInternalUnitItemResults item = new REthylenePlantInternalUnitItemResults { Name = name };
				plant.GetInternalUnitItemResults(ref item);
				Console.WriteLine("Item {0}: {1:G6}", name, item.Value);
			}

			// The host's picture of the plant, and its windows.
			foreach (string[] picture in inputs.Values.Where(item => item[0].Equals("picture", StringComparison.OrdinalIgnoreCase)))
			{
				IEthylenePlantGraphic graphic = plant.CreateGraphic();
				using (Bitmap bitmap = Image.FromHbitmap(graphic.GetBitmap()))
				{
					bitmap.Save(picture[1], ImageFormat.Png);
					Console.WriteLine("Picture {0}: {1} x {2}", picture[1], bitmap.Width, bitmap.Height);
				}
				foreach (string name in new[] { configuration.PlantName }.Concat(Names(configuration.FurnaceNames)).Concat(Names(configuration.FurnaceBankFeedStreamNames))
					.Concat(Names(configuration.DownstreamFeedStreamNames)).Concat(Streams(configuration)).Concat(Names(configuration.InternalUnitNames)))
				{
					Rectangle place = graphic.GetUnitOperationLocation(name);
					if (!place.IsEmpty)
						Console.WriteLine("  {0}: {1}; at its centre {2}", name, place, graphic.FindUnitOperationName(place.X + place.Width / 2, place.Y + place.Height / 2));
				}
			}
			// The host's own window (the screen's size, so that the plant's windows open in its middle)
			// owns the plant's windows; each line waits until they are closed.
			using (Form host = new Form { Bounds = Screen.PrimaryScreen.WorkingArea })
				foreach (string[] window in inputs.Values.Where(item => item[0].Equals("window", StringComparison.OrdinalIgnoreCase)))
				{
					Console.WriteLine("Window {0}: {1}", window[1], plant.Display(host.Handle, window[1]));
					while (Application.OpenForms.Cast<Form>().Any(form => form != host))
					{
						Application.DoEvents();
						System.Threading.Thread.Sleep(20);
					}
				}
		}

		private static IEnumerable<string> Streams(REthylenePlantConfiguration configuration)
		{
			return Names(configuration.ProductStreamNames).Concat(Names(configuration.RecycleStreamNames)).Concat(Names(configuration.InternalStreamNames));
		}

		private static IEnumerable<string> Names(string list)
		{
			return string.IsNullOrEmpty(list) ? new string[0] : list.Split(',');
		}

		private static double[] Composition(IEnumerable<string> words, out bool lumped)
		{
			lumped = !words.Any(word => word.Contains('='));
			if (lumped)
				return words.Select(Number).ToArray();
			double[] full = new double[ComponentList.SpyroList.Components.Count];
			foreach (string[] pair in words.Select(word => word.Split('=')))
				full[ComponentList.SpyroList.GetComponentByName(pair[0].ToUpperInvariant()).CompositionIndex - 1] = Number(pair[1]);
			return full;
		}

		private static double Number(string text)
		{
			return double.Parse(text, CultureInfo.InvariantCulture);
		}

		private static string Numbers(double[] values)
		{
			return values == null ? "" : string.Join(" ", values.Select(value => value.ToString("G4", CultureInfo.CurrentCulture)));
		}
	}
}
