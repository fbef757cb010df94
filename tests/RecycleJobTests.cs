using System;
using System.Linq;
using System.Windows.Forms;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Database;
using Xunit;
using static BelneLia.Ethylene.Downstream.Tests.TestSupport;

namespace BelneLia.Ethylene.Downstream.Tests
{
	/// <summary>Closing the recycles of a plant with a recycle back to the furnace bank, and the internal recycle's convergence rule.</summary>
	public class RecycleJobTests
	{
		/// <summary>
		/// The sample bank Cracker-2 (one gas furnace F1 fed by ETHANE and the recycle C2R), a mixer
		/// taking back an internal recycle of 8 t/h from the splitter after it, and a splitter
		/// sending 5 t/h back to C2R and the rest to CRACKEDGAS. Each pass moves the furnace outlet,
		/// so the internal recycle is solved again in every pass.
		/// </summary>
		[Fact]
		public void CloseRecyclesDialogIteratesTheRecycleToTheBankUntilConverged()
		{
			FlowsheetModel model = new FlowsheetModel(DBSupport.Log, null);
			model.SelectFurnaceBank("Cracker-2");
			MixingNode mixer = Replace(model.Root.Downstream[0], new MixingNode(model));
			StreamSplitNode fuel = Replace(mixer.Downstream[0], new StreamSplitNode(model));
			fuel.SplitMassFlow = 8;
			mixer.InternalStreamNode = Replace(fuel.Downstream[0], new InternalRecycleNode(model));
			StreamSplitNode splitter = Replace(fuel.Downstream[1], new StreamSplitNode(model));
			splitter.SplitMassFlow = 5;
			Replace(splitter.Downstream[0], new RecycleNode(model, "C2R"));
			Replace(splitter.Downstream[1], new ProductNode(model, "CRACKEDGAS"));
			model.Root.OutletPressure.CurrentValue = 1.8;
			FeedStreamNode ethane = model.Root.FeedNodes.OfType<FeedStreamNode>().Single();
			ethane.MinimumFlow.CurrentValue = 10;
			ethane.MaximumFlow.CurrentValue = 40;
			ethane.EstimatedMassFlowRateDatum.CurrentValue = 20;
			SetComposition(ethane.EstimatedFractionComposition, "C2H6", 98.0, "C3H8", 2.0);
			RecycleStreamNode c2r = model.Root.FeedNodes.OfType<RecycleStreamNode>().Single();
			c2r.EstimatedMassFlowRateDatum.CurrentValue = 5;
			SetComposition(c2r.EstimatedFractionComposition, "C2H6", 100.0);
			FurnaceNode furnace = model.Root.FurnaceNodes.Single();
			furnace.InletTemp.CurrentValue = Units.Temperature.Display.Internal(640);
			furnace.RequestFlow.CurrentValue = 25;
			// A solve with nothing sent back first, so that the internal recycle starts with the
			// components the furnace doesn't make at 0 and every component of it settles.
			fuel.SplitMassFlow = 0;
			model.Simulate(new ErrorCollection().EquipmentNodeErrorDelegate);
			fuel.SplitMassFlow = 8;

			// The toolbar's Recycles button: the dialog opens, Run iterates, Close ends it.
			ListBox log = null;
			string result = null;
			EventHandler idle = null;
			idle = delegate
			{
				CloseRecycleDlg dialog = Application.OpenForms.OfType<CloseRecycleDlg>().FirstOrDefault();
				if (dialog == null)
					return;
				Application.Idle -= idle;
				((Button)Field(dialog, "bRun")).PerformClick();
				log = (ListBox)Field(dialog, "lbLog");
				result = ((TextBox)Field(dialog, "tbResult")).Text;
				((Button)Field(dialog, "bClose")).PerformClick();
			};
			Application.Idle += idle;
			Assert.Equal(DialogResult.OK, CloseRecycleDlg.ShowDialog(null, model));

			Assert.Equal("The recycles have converged.", result);
			string[] lines = log.Items.Cast<object>().Select(item => item.ToString()).ToArray();
			string[] passes = lines.Where(line => line.StartsWith("Iteration ")).ToArray();
			Assert.True(passes.Length > 2 && passes.Length < 20, string.Join("\n", lines));
			Assert.DoesNotContain(lines, line => line.Contains("has not converged"));
			// every pass logs how far the recycle is from its estimate, the last one within 0.001 %
			Assert.Equal(passes.Length, lines.Count(line => line.StartsWith("C2R: Recycle C2R is ")));
			Assert.StartsWith("C2R: Recycle C2R is 0.00% from its estimate", lines.Last(line => line.StartsWith("C2R: Recycle C2R is ")));
			// The estimates are cleared when the dialog closes, and the last pass left the loop closed.
			Assert.Null(c2r.RecycleEstimatedCompositionFlow);
			Assert.Equal(5, c2r.CalculatedCurrentFeedFlowRate, 3);
			Assert.Equal(ethane.CalculatedCurrentFeedFlowRate + 5, furnace.CalculatedCurrentFeedFlowRate, 4);
			Assert.Equal(furnace.OutputMassComposition.CurrentValue.Sum() - 5, model.FindEquipmentName("CRACKEDGAS").CalculatedCurrentFeedFlowRate, 4);
		}

		/// <summary>
		/// An internal recycle of 20 t/h from a splitter back to a mixer on Cracker-1, started from
		/// a solve that sent nothing back, so that the components the furnaces don't make start at 0:
		/// every component settles, and it converges, to the recycle the outlet composition gives; and
		/// again in each later solve.
		/// </summary>
		[Fact]
		public void InternalRecycleConvergesWhenEveryComponentSettles()
		{
			FlowsheetModel model = new FlowsheetModel(DBSupport.Log, null);
			model.SelectFurnaceBank("Cracker-1");
			MixingNode mixer = Replace(model.Root.Downstream[0], new MixingNode(model));
			StreamSplitNode splitter = Replace(mixer.Downstream[0], new StreamSplitNode(model));
			splitter.SplitMassFlow = 0;
			InternalRecycleNode recycle = Replace(splitter.Downstream[0], new InternalRecycleNode(model));
			Replace(splitter.Downstream[1], new ProductNode(model, "CRACKEDGAS"));
			mixer.InternalStreamNode = recycle;
			model.Root.OutletPressure.CurrentValue = 1.8;
			foreach (FeedStreamNode feed in model.Root.FeedNodes.OfType<FeedStreamNode>())
			{
				bool naphtha = feed.Name == "NAPHTHA";
				feed.MinimumFlow.CurrentValue = naphtha ? 20 : 10;
				feed.MaximumFlow.CurrentValue = naphtha ? 60 : 40;
				feed.EstimatedMassFlowRateDatum.CurrentValue = naphtha ? 36 : 20;
				SetComposition(feed.EstimatedFractionComposition, naphtha ? new object[] { "NC5H12", 30.0, "NC6H14", 40.0, "MCPANE", 30.0 } : new object[] { "C2H6", 100.0 });
			}
			foreach (FurnaceNode furnace in model.Root.FurnaceNodes)
			{
				furnace.InletTemp.CurrentValue = Units.Temperature.Display.Internal(furnace.Name == "F1" ? 620 : 640);
				furnace.RequestFlow.CurrentValue = furnace.Name == "F1" ? 36 : 20;
			}
			model.SolverSetting = SolverSetting.Sequential;
			model.SimulateOrSolve(new ErrorCollection());
			Assert.Equal(0, recycle.CalculatedCurrentFullMassComposition.Sum(), 6);

			splitter.SplitMassFlow = 20;
			ErrorCollection errors = new ErrorCollection();
			model.SimulateOrSolve(errors);
			string[] messages = errors.Cast<object>().Select(error => error.ToString()).ToArray();
			Assert.DoesNotContain(messages, message => message.Contains("has not converged"));
			int solves = int.Parse(messages.Single(message => message.StartsWith("Total internal recycle solves: ")).Split(':')[1]);
			Assert.True(solves < model.PlantSettings.CloseRecyclesIterations, solves.ToString());
			// the fixed point: the recycle is 20 t/h of the mixer outlet, which is the product's composition
			MassFlowCollection recycled = recycle.CalculatedCurrentFullMassComposition, product = model.FindEquipmentName("CRACKEDGAS").CalculatedCurrentFullMassComposition;
			double productFlow = product.Sum();
			for (int i = 0; i < recycled.Count; i++)
				Assert.Equal(20 * product[i] / productFlow, recycled[i], 3);
			Assert.Equal(model.Root.FurnaceNodes.Sum(f => f.OutputMassComposition.CurrentValue.Sum()), productFlow, 4);

			// Each new solve counts its own recycle passes, so editing and solving again keeps converging.
			FeedStreamNode ethane = model.Root.FeedNodes.OfType<FeedStreamNode>().Single(feed => feed.Name == "ETHANE");
			for (int run = 0; run < 4; run++)
			{
				SetComposition(ethane.EstimatedFractionComposition, "C2H6", run % 2 == 0 ? 90.0 : 100.0, "C3H8", run % 2 == 0 ? 10.0 : 0.0);
				errors = new ErrorCollection();
				model.SimulateOrSolve(errors);
				Assert.DoesNotContain(errors.Cast<object>(), error => error.ToString().Contains("has not converged"));
			}
		}
	}
}
