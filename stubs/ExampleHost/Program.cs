// Example host for the plant contract (IEthylenePlantInterface), standing in for the planning
// program that loads EthylenePlantAdaptor. It does the host's part and no more: selects the plant
// of a flowsheet file, reads its configuration, starts a run, sets the feed and furnace inputs,
// calls Calculate and prints the plant, feed, furnace and stream results.
//
// Usage: ExampleHost <flowsheet file> [<inputs file>]
// The inputs file holds the host's own data, one item a line (numbers in invariant culture, in the
// host's units, # starts a comment):
//   plant <furnace outlet pressure> <lineup name> <Sequential|IterativeSequentialSimulation|LPOptimiserSimulation>
//   feed <feed name> <mass flow> <lumped composition: one fraction per valid lump>
//   furnace <furnace name> <mass flow>
// A furnace feed is set only when the file gives it (its composition is the host's); every
// furnace gets its defaults back with the file's mass flow, if any.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BelneLia.Ethylene;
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
				Console.Error.WriteLine("Usage: ExampleHost <flowsheet file> [<inputs file>]");
				return 2;
			}
			try
			{
				Dictionary<string, string[]> inputs = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
				if (args.Length > 1)
					foreach (string line in File.ReadAllLines(args[1]))
					{
						string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
						// Keyed "plant", "feed <name>" or "furnace <name>".
						if (words.Length > 1 && !words[0].StartsWith("#"))
							inputs[words[0].Equals("plant", StringComparison.OrdinalIgnoreCase) ? words[0] : words[0] + " " + words[1]] = words;
					}
				Run(new EthylenePlantAdaptor(), Path.GetFullPath(args[0]), inputs);
				return 0;
			}
			catch (Exception exception)
			{
				Console.Error.WriteLine(exception);
				return 1;
			}
		}

		private static void Run(IEthylenePlantInterface plant, string file, Dictionary<string, string[]> inputs)
		{
			// Select and read the configuration.
			plant.SelectPlant("file:" + file);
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
				Console.WriteLine("Furnace {0}: {1}, regressions {2}", name, furnace.Description, furnace.AvailableRegressionNames);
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
				if (inputs.TryGetValue("feed " + name, out words) && words.Length > 3)
				{
					REthylenePlantFeedStreamInfo feed = new REthylenePlantFeedStreamInfo { Name = name };
					plant.GetFeedStreamInfoDefault(ref feed);
					feed.OverrideMassFlow = Number(words[2]);
					feed.IsCompositionLumped = true;
					feed.Composition = words.Skip(3).Select(Number).ToArray();
					plant.SetFeedStreamInfo(ref feed);
				}
			foreach (string name in Names(configuration.FurnaceNames))
			{
				REthylenePlantFurnaceInfo furnace = new REthylenePlantFurnaceInfo { Name = name };
				plant.GetFurnaceInfoDefault(ref furnace);
				if (inputs.TryGetValue("furnace " + name, out words) && words.Length > 2)
					furnace.MassFlowRateOverride = Number(words[2]);
				plant.SetFurnaceInfo(ref furnace);
			}

			Console.WriteLine("Calculate: {0}", plant.Calculate());

			REthylenePlantResults results = new REthylenePlantResults();
			plant.GetPlantResults(ref results);
			Console.WriteLine("Plant nett value {0:G6}", results.NettValue);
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
			foreach (string name in Names(configuration.ProductStreamNames).Concat(Names(configuration.RecycleStreamNames)).Concat(Names(configuration.InternalStreamNames)))
			{
				REthylenePlantStreamResults stream = new REthylenePlantStreamResults { Name = name };
				plant.GetStreamResults(ref stream);
				Console.WriteLine("Stream {0}: mass flow {1:G6}; lumped flows: {2}", name, stream.MassFlowRate, Numbers(stream.LumpedComposition));
			}
		}

		private static IEnumerable<string> Names(string list)
		{
			return string.IsNullOrEmpty(list) ? new string[0] : list.Split(',');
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
