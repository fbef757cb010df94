using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Database;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths.Nlp;
using BelneLia.Ethylene.Maths.Xlp;
using Xunit;
using static BelneLia.Ethylene.Downstream.Tests.TestSupport;

namespace BelneLia.Ethylene.Downstream.Tests
{
	/// <summary>
	/// Solving the flowsheet in each solver mode, the equation reports, the test menu's equation solves,
	/// PIMS check and solve, exploring solver settings and re-simulating every scenario.
	/// </summary>
	public class SolveJobTests
	{
		/// <summary>
		/// The sample bank Cracker-1 with a mixer (import IMPORT), a splitter taking 20 t/h to
		/// FUELGAS and the rest to CRACKEDGAS, and the inputs a user sets in the editors: feed
		/// limits, flows, costs and compositions, furnace inlet temperatures and flows, the outlet
		/// pressure and the product values.
		/// </summary>
		private static FlowsheetModel SamplePlant()
		{
			FlowsheetModel model = new FlowsheetModel(DBSupport.Log, null);
			model.SelectFurnaceBank("Cracker-1");
			MixingNode mixer = Replace(model.Root.Downstream[0], new MixingNode(model));
			StreamSplitNode splitter = Replace(mixer.Downstream[0], new StreamSplitNode(model));
			splitter.SplitMassFlow = 20;
			Replace(splitter.Downstream[0], new ProductNode(model, "FUELGAS")).ProductValue = 150;
			Replace(splitter.Downstream[1], new ProductNode(model, "CRACKEDGAS")).ProductValue = 450;
			mixer.MixStreamName = "IMPORT";
			mixer.MixMassFlow = 5;
			mixer.MixStreamCostDatum.CurrentValue = 400;
			SetComposition(mixer.MixStreamCompositionDatum, "C2H6", 100.0);
			model.Root.OutletPressure.CurrentValue = 1.8;
			foreach (FeedStreamNode feed in model.Root.FeedNodes.OfType<FeedStreamNode>())
			{
				bool naphtha = feed.Name == "NAPHTHA";
				feed.MinimumFlow.CurrentValue = naphtha ? 20 : 10;
				feed.MaximumFlow.CurrentValue = naphtha ? 60 : 40;
				feed.EstimatedMassFlowRateDatum.CurrentValue = naphtha ? 36 : 20;
				feed.FeedCost.CurrentValue = naphtha ? 300 : 250;
				SetComposition(feed.EstimatedFractionComposition, naphtha
					? new object[] { "NC4H10", 2.0, "CPANE", 2.0, "IC5H12", 14.0, "NC5H12", 18.0, "BENZENE", 2.0, "MCPANE", 6.0, "CHEXANE", 4.0, "NC6H14", 17.0, "MPENTANE2", 12.0,
						"MPENTANE3", 8.0, "DMBUTANE22", 1.0, "DMBUTANE23", 2.0, "MCHEXANE", 2.0, "NC7H16", 5.0, "MHEXANE2", 3.0, "MHEXANE3", 2.0 }
					: new object[] { "C2H6", 98.0, "C3H8", 2.0 });
			}
			foreach (FurnaceNode furnace in model.Root.FurnaceNodes)
			{
				furnace.InletTemp.CurrentValue = Units.Temperature.Display.Internal(furnace.Name == "F1" ? 620 : 640);
				furnace.RequestFlow.CurrentValue = furnace.Name == "F1" ? 36 : 20;
			}
			return model;
		}

		private static double Flow(FlowsheetModel model, string name)
		{
			return (model.Root.FeedNodes.FirstOrDefault(f => f.Name == name) ?? model.FindEquipmentName(name)).CalculatedCurrentFeedFlowRate;
		}

		private static void Invoke(object target, string method)
		{
			target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new object[] { null, EventArgs.Empty });
		}

		private static void AssertBalanced(FlowsheetModel model)
		{
			FurnaceNode f1 = model.Root.FurnaceNodes.First(f => f.Name == "F1"), f2 = model.Root.FurnaceNodes.First(f => f.Name == "F2");
			// feed + steam = furnace outlets, and the feeds reach the furnaces
			Assert.Equal(Flow(model, "NAPHTHA") + Flow(model, "ETHANE"), f1.CalculatedCurrentFeedFlowRate + f2.CalculatedCurrentFeedFlowRate, 4);
			Assert.Equal(f1.CalculatedCurrentFeedFlowRate * (1 + f1.ActualSH.CurrentValue), f1.OutputMassComposition.CurrentValue.Sum(), 4);
			Assert.Equal(f2.CalculatedCurrentFeedFlowRate * (1 + f2.ActualSH.CurrentValue), f2.OutputMassComposition.CurrentValue.Sum(), 4);
			// mixer in (outlets and the import) = splitter in = products out
			double outlets = f1.OutputMassComposition.CurrentValue.Sum() + f2.OutputMassComposition.CurrentValue.Sum();
			Assert.Equal(outlets + 5, Flow(model, "FUELGAS") + Flow(model, "CRACKEDGAS"), 4);
			Assert.Equal(20, Flow(model, "FUELGAS"), 4);
		}

		[Fact]
		public void SolverModesComputeTheFlowsheetAndLPOptimiserBalancesIt()
		{
			FlowsheetModel model = SamplePlant();
			ErrorCollection errors = new ErrorCollection();
			foreach (SolverSetting setting in new[] { SolverSetting.Sequential, SolverSetting.SequentialRecycle, SolverSetting.Manual })
			{
				model.SolverSetting = setting;
				Assert.NotEqual(MessageType.Error, model.SimulateOrSolve(errors));
				// the requested furnace flows at steam ratios 0.8 and 0.35
				Assert.Equal(54, model.Root.FurnaceNodes.First(f => f.Name == "F1").OutputMassComposition.CurrentValue.Sum(), 6);
				AssertBalanced(model);
			}

			model.PlantSettings.SolverSettings["XSLP_MAXITER"] = "8";
			model.SolverSetting = SolverSetting.LPOptimiser;
			Assert.Equal(MessageType.None, model.SimulateOrSolve(errors));
			Assert.True(model.HasEquations);
			AssertBalanced(model);
			// The optimiser improves on the requested operation, within the furnaces' limits.
			Assert.True(model.Root.Solver.ObjectiveValue.CurrentValue > 14900);
			Assert.Contains("converged", File.ReadAllText(DBSupport.TemporaryFile("xpress.log")).Split('\n').Last(l => l.StartsWith("XSLP")));

			// Estimates take the solved flows; clearing the LP equations makes the next solve rebuild.
			FeedStreamNode naphtha = model.Root.FeedNodes.OfType<FeedStreamNode>().First();
			model.UpdateEstimatesFromActuals();
			Assert.Equal(naphtha.CalculatedCurrentFeedFlowRate, naphtha.EstimatedMassFlowRateDatum.CurrentValue, 9);
			model.ClearEquations();
			Assert.False(model.HasEquations);

			// A fed reactor adding H2 below the H2/CH4 splitter, which takes all the H2 away: the LP optimiser solves it and buys the H2.
			H2SplitterNode h2Splitter = Replace(model.FindEquipmentName("CRACKEDGAS"), new H2SplitterNode(model));
			FedMultiReactorNode reactor = Replace(h2Splitter.Downstream[1], new FedMultiReactorNode(model) { ReactantStreamName = "HYDROGEN" });
			reactor.ReactantStreamCostDatum.CurrentValue = 2000;
			((ProductNode)h2Splitter.Downstream[0]).ProductValue = 1000;
			Replace(reactor.Downstream[0], new ProductNode(model, "C2")).ProductValue = 450;
			ReactantCollection reaction = new ReactantCollection();
			reactor.AddReaction(reaction);
			reaction.AddRange(new[] { new Reactant { Name = "C2H2" }, new Reactant { Name = "H2" }, new Reactant { Name = "C2H4" } });
			reaction.Conversion = 0.9;
			model.SolverSetting = SolverSetting.LPOptimiser;
			Assert.Equal(MessageType.None, model.SimulateOrSolve(errors));
			Assert.True(reactor.ReactantMassFlowDatum.CurrentValue > 0);

			// A new multi-mixer (no feeds yet) in the mixer's place passes the furnace outlets on to the splitter below it, in either solver.
			Replace(model.FindEquipmentName("MIX1"), new MultiMixerNode(model));
			foreach (SolverSetting setting in new[] { SolverSetting.Sequential, SolverSetting.LPOptimiser })
			{
				model.SolverSetting = setting;
				Assert.NotEqual(MessageType.Error, model.SimulateOrSolve(errors));
				Assert.Equal(model.Root.FurnaceNodes.Sum(f => f.OutputMassComposition.CurrentValue.Sum()), Flow(model, "SPL1"), 4);
			}
		}

		[Fact]
		public void ProblemsGoToTheErrorList()
		{
			FlowsheetModel model = new FlowsheetModel(DBSupport.Log, null);
			model.SelectFurnaceBank("Cracker-1");
			ErrorCollection errors = new ErrorCollection();
			model.SolverSetting = SolverSetting.Sequential;
			Assert.Equal(MessageType.Error, model.SimulateOrSolve(errors));
			Assert.Contains(errors, e => e.ToString() == "F1: There is no feed flow to the furnace.");
			Assert.Contains(errors, e => e.ToString() == "NAPHTHA: The minimum flow limit is not specified.");
			// the placeholder unit has no equations for the LP optimiser
			model.SolverSetting = SolverSetting.LPOptimiser;
			Assert.Equal(MessageType.Error, model.SimulateOrSolve(errors));
			Assert.Contains(errors, e => e.ToString() == "Unit TBR1 has no equations.");
		}

		[Fact]
		public void EquationReportsListTheEquationsAndANodesResults()
		{
			FlowsheetModel model = SamplePlant();
			model.SimulateOrSolve(new ErrorCollection());
			string folder = Path.Combine(Path.GetTempPath(), "Solve" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);

			EquipmentNodeEquationSupport equations = new EquipmentNodeEquationSupport(model.Root);
			equations.Build(null, false);
			equations.ReportOnXslpVariablesEquations(Path.Combine(folder, "Orion.html"), null, true);
			// each variable's row: its name and value; each equation's row: its name
			string orion = Regex.Replace(File.ReadAllText(Path.Combine(folder, "Orion.html")), @">\s+<", "><");
			NlpVariable flow = equations.Equations.Variables["F2_FEED_C2H6"];
			Assert.Contains(string.Format(CultureInfo.InvariantCulture, "<tr><td>F2_FEED_C2H6</td><td>{0:G10}</td>", flow.Default), orion);
			Assert.Contains("<tr><td>" + equations.Equations.Equations.Values.First().Name + "</td>", orion);

			// the algebraic report, as the menu builds and solves it
			equations = new EquipmentNodeEquationSupport(model.Root);
			equations.Build(null);
			Assert.Equal(MessageType.None, equations.Solve(null));
			equations.ReportAlgebraicEquations(Path.Combine(folder, "Algebra.txt"));
			Assert.Contains("F1_RESIDENCE * F1_TOTALTUBEFLOW", File.ReadAllText(Path.Combine(folder, "Algebra.txt")));

			// a node's results, as FlowsheetModel.ReportOnNodeEquations asks for them
			EquipmentNodeBase splitter = model.FindEquipmentName("SPL1");
			equations.ReportOnSolution(Path.Combine(folder, "Node.html"), null, true, splitter);
			string node = File.ReadAllText(Path.Combine(folder, "Node.html"));
			Assert.Contains("SPL1_SPLIT1", node);
			Assert.DoesNotContain("F1_RESIDENCE", node);
		}

		[Fact]
		public void TestMenuSolvesEquationsLumpedSeparateAndPimsAndChecksPims()
		{
			using (DownstreamTestForm form = new DownstreamTestForm())
			{
				form.FlowsheetModel = SamplePlant();
				form.FlowsheetModel.SimulateOrSolve(new ErrorCollection());
				// Solve PIMS with no log before it reports the whole log of its solve
				File.Delete(DBSupport.TemporaryFile("XSLP_Control.log"));
				Assert.Contains("setting XSLP_MAXITER", NewReport(() => Invoke(form, "solvePIMSToolStripMenuItem_Click")));
				foreach (string menu in new[] { "equationSolveToolStripMenuItem_Click", "solvenoLumpsToolStripMenuItem_Click", "solvePIMSToolStripMenuItem_Click" })
				{
					Invoke(form, menu);
					Assert.Contains("status 0 (converged)", File.ReadAllLines(DBSupport.TemporaryFile("xpress.log")).Last(l => l.StartsWith("XSLP")));
				}
			}

			// the PIMS check: the lumped model as .xlp, counted by OOMF: square
			FlowsheetModel model = SamplePlant();
			model.SimulateOrSolve(new ErrorCollection());
			EquipmentNodeEquationSupport equations = new EquipmentNodeEquationSupport(model.Root) { BuildMode = EquipmentNodeEquationSupport.EquationBuildMode.PIMS };
			equations.Build(null);
			string pimsFile = DBSupport.TemporaryFile("Pims.Test.xlp");
			equations.SaveXslpFile(pimsFile);
			string[] model2 = File.ReadAllLines(pimsFile);
			List<string> messages = new List<string>();
			string oomf = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SolveJobTests).Assembly.Location), "../../../../bin/Debug/Refs/OOMFStandalone/OOMF.exe"));
			EquationCheck.PimsCheckout(pimsFile, oomf, messages);
			int variables = model2.Count(l => l.StartsWith("V ")), given = model2.Count(l => l.StartsWith("V ") && (l.EndsWith(" INPUT") || l.EndsWith(" FIXED")));
			int equalities = model2.Count(l => l.StartsWith("E ") && l.Split(' ')[2] == "E");
			Assert.Contains(string.Format("  {0} variables, {1} given, {2} equality and 0 inequality equations.", variables, given, equalities), messages);
			Assert.Equal(0, variables - given - equalities);
			Assert.Contains("Problem is square.", messages);
			Assert.DoesNotContain("PIMS matrix not square.", messages);

			// Export model: the free MPS form of the same equations
			string mps = Path.Combine(Path.GetTempPath(), "Solve" + Guid.NewGuid().ToString("N") + ".mps");
			equations.SaveMpsFile(mps);
			Assert.Contains("ROWS", File.ReadAllLines(mps));
		}

		[Fact]
		public void SolverSettingsAreExploredAndEveryScenarioResimulated()
		{
			// the settings exploration: a file of settings lines picked in the menu's file dialog, each line solved
			// twice, a row each in the .log beside it
			string settings = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName, "explore.txt");
			File.WriteAllText(settings, "A1,XSLP_MAXITER=60");
			MessageLogCollector log = new MessageLogCollector();
			using (DownstreamTestForm testForm = new DownstreamTestForm { Log = log, FlowsheetModel = SamplePlant() })
			{
				testForm.FlowsheetModel.SimulateOrSolve(new ErrorCollection());
				Timer timer = new Timer { Interval = 300 };
				timer.Tick += (s, e) =>
				{
					Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
					if (dialog == null)
						return;
					timer.Dispose();
					((ComboBox)Field(Field(dialog, "owner"), "fileNameComboBox")).Text = settings;
					dialog.AcceptButton.PerformClick();
				};
				timer.Start();
				Invoke(testForm, "exploreSolverSettingsToolStripMenuItem_Click");
				Assert.Contains("setting XSLP_MAXITER = 60", File.ReadAllText(DBSupport.TemporaryFile("XSLP_Control.log")));
				Assert.Contains(log.Messages, m => m.Contains("Re-solving existing equations"));
				string[][] rows = File.ReadAllLines(settings + ".log").Select(line => line.Split('\t')).ToArray();
				Assert.Equal(new[] { "Code", "", "Time", "F1", "F2" }, rows[0].Take(5));
				Assert.Equal(3, rows.Length);
				double f1 = testForm.FlowsheetModel.Root.FurnaceNodes.First(f => f.Name == "F1").CalculatedCurrentFeedFlowRate;
				Assert.All(rows.Skip(1), row => Assert.Equal(new[] { "A1", "XSLP_MAXITER=60" }, row.Take(2)));
				Assert.All(rows.Skip(1), row => Assert.Equal(f1, double.Parse(row[3], CultureInfo.InvariantCulture), 6));
			}

			using (DownstreamFlowsheet2Form form = new DownstreamFlowsheet2Form())
			{
				FlowsheetModel plant = SamplePlant();
				form.FlowsheetModel = plant;
				form.ResolveAll();
				Assert.Equal(MessageType.None, plant.LastSolveStatus);
				AssertBalanced(plant);
			}
		}
	}
}
