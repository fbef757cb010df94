/*
 * Drives the downstream node editors and the solver configuration editor through their real
 * WinForms controls and checks that each edit reaches the flowsheet model. SamplePlant and
 * MixerPlant each build a fresh model from furnace bank Cracker-1 by swapping nodes into
 * downstream slots. Each test then hosts either one node editor through Open or the whole
 * flowsheet form through ShowFlowsheet, inside a new Form it disposes. Find, Type, EditCell and
 * RowStarting locate controls by name and imitate typing, focus loss and grid edits, so the edits
 * take the same commit paths a user's would. SolverPreferences is static, so the test that changes
 * it puts its value back.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Database;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using Xunit;
using static BelneLia.Ethylene.Downstream.Tests.TestSupport;

namespace BelneLia.Ethylene.Downstream.Tests
{
	/// <summary>The node editors of the right-hand panel and the solver configuration editor.</summary>
	public class EditorJobTests
	{
		/// <summary>Furnace bank Cracker-1, then an impurity splitter whose first outlet runs through a reactor and a constraint.</summary>
		private static FlowsheetModel SamplePlant()
		{
			FlowsheetModel model = new FlowsheetModel(DBSupport.Log, null);
			model.SelectFurnaceBank("Cracker-1");
			// Replace, from TestSupport, puts the new node in place of the one in the given
			// downstream slot and returns it, so the next line can reach the new node's own
			// outlets.
			ImpuritySplitterNode splitter = Replace(model.Root.Downstream[0], new ImpuritySplitterNode(model));
			ReactorNode reactor = Replace(splitter.Downstream[0], new ReactorNode(model));
			Replace(reactor.Downstream[0], new ConstraintNode(model));
			return model;
		}

		/// <summary>Puts the node's own editor in a shown form, as the flowsheet form's edit panel does.</summary>
		private static Control Open(Form host, EquipmentNodeBase node)
		{
			// Disposing a child also removes it from host.Controls, so index 0 always names the
			// next one left; this clears the previous editor and leaves the new one as the only
			// child.
			while (host.Controls.Count > 0)
				host.Controls[0].Dispose();
			Control editor = node.CreateControl(EditModes.Design);
			editor.Dock = DockStyle.Fill;
			host.Controls.Add(editor);
			host.Show();
			// Pumping the message queue once lets the shown form create its handles and finish
			// loading the editor before the test reads or edits it.
			Application.DoEvents();
			return editor;
		}

		private static T Find<T>(Control root, string name) where T : Control
		{
			// Controls.Find with true searches every nested level; Single fails the test when a
			// name is missing or appears twice, rather than picking one.
			return (T)root.Controls.Find(name, true).Single();
		}

		/// <summary>Types into a box and moves the focus on, which raises Leave on the box and on the control around it.</summary>
		private static void Type(TextBox box, string text)
		{
			box.Text = text;
			// OnLeave is protected, so it is invoked through reflection; that raises Leave without
			// moving the focus, which setting Text alone never does.
			MethodInfo onLeave = typeof(Control).GetMethod("OnLeave", BindingFlags.Instance | BindingFlags.NonPublic);
			// Walks up from the box through its parents and stops before the first BaseProperties,
			// so enclosing controls such as a UnitControl commit too while the editor itself gets
			// no Leave; with no BaseProperties above, it climbs to the top.
			for (Control c = box; c != null && !(c is BaseProperties); c = c.Parent)
				onLeave.Invoke(c, new object[] { EventArgs.Empty });
		}

		private static void EditCell(DataGridView grid, int column, int row, string text)
		{
			grid.CurrentCell = grid[column, row];
			// BeginEdit(true) selects the cell's text; asserting its result makes a read-only or
			// refused cell fail here instead of silently skipping the edit.
			Assert.True(grid.BeginEdit(true));
			grid.EditingControl.Text = text;
			// EndEdit commits the editing control's text through the grid's usual parse and
			// validation steps, so the grid's handlers see an ordinary end of edit.
			grid.EndEdit();
		}

		private static int RowStarting(DataGridView grid, int column, string text)
		{
			// Convert.ToString turns a null cell into an empty string, so blank rows are passed
			// over instead of throwing; an ordinal StartsWith matches the label's leading text
			// exactly, and First throws when no row matches.
			return grid.Rows.Cast<DataGridViewRow>().First(r => Convert.ToString(r.Cells[column].Value).StartsWith(text, StringComparison.Ordinal)).Index;
		}

		[Fact]
		public void EachEditorShowsItsNodeAndTakesEdits()
		{
			FlowsheetModel model = SamplePlant();
			FurnaceBankNode bank = model.Root;
			ImpuritySplitterNode splitter = (ImpuritySplitterNode)bank.Downstream[0];
			ReactorNode reactor = (ReactorNode)splitter.Downstream[0];
			ConstraintNode constraint = (ConstraintNode)reactor.Downstream[0];
			using (Form host = new Form())
			{
				// Furnace bank: a button and a unit control bound to a datum.
				Control editor = Open(host, bank);
				// The box shows the bank's name in capitals, though the model was built with
				// Cracker-1.
				Assert.Equal("CRACKER-1", Find<TextBox>(editor, "PropertyName").Text);
				int redraws = 0;
				((BaseProperties)editor).FlowsheetNeedsUpdating += (s, e) => redraws++;
				Find<Button>(editor, "bAddOutput").PerformClick();
				// One added outlet takes the bank from one stream to two.
				Assert.Equal(2, bank.NumberStreams);
				Assert.Equal(1, redraws);
				UnitControl pressure = Find<UnitControl>(editor, "ucOutletPressure");
				Type(pressure.TextBox, "2.5");
				// The box's text is in the datum's display units while the model holds the
				// internal value, so the typed 2.5 is compared after DisplayUnits.Internal, to 9
				// decimal places.
				Assert.Equal(pressure.Datum.DisplayUnits.Internal(2.5), bank.OutletPressure.CurrentValue, 9);

				// Impurity splitter: the grid's cells are each outlet's fraction, in percent.
				editor = Open(host, splitter);
				DataGridView grid = Find<DataGridView>(editor, "dgvGrid");
				EditCell(grid, 2, 0, "0.5");
				// Column 2 is the first outlet and row 0 its first entry, hence Streams[0][0]; the
				// typed 0.5 percent becomes 0.5 / 100 = 0.005.
				Assert.Equal(0.005, splitter.Streams[0][0], 12);

				// Reactor: a component drop-down, a text box and the Set button.
				editor = Open(host, reactor);
				// Picks C2H2 by setting the inner combo box's index to that component's position
				// in CompositionDataCollection.Components, which relies on the combo listing the
				// components in that same order.
				Find<ComponentSelectionCtrl>(editor, "keyComponentSelectionCtrl").Controls.OfType<ComboBox>().Single().SelectedIndex = CompositionDataCollection.Components.IndexOf(CompositionDataCollection.Components.First(c => c.Component == "C2H2"));
				Find<TextBox>(editor, "keyStoichiometry").Text = "1";
				Find<Button>(editor, "setKeyButton").PerformClick();
				Assert.Equal("C2H2", reactor.Reaction[0].Name);
				Assert.Equal(1.0, reactor.Reaction.Conversion);

				// Constraint: a limit, a radio button and the weights grid.
				editor = Open(host, constraint);
				Type(Find<UnitControl>(editor, "minimumUnitControl").TextBox, "5");
				Find<RadioButton>(editor, "componentMassFlowRadioButton").PerformClick();
				EditCell(Find<DownstreamBaseGridCtrl>(editor, "downstreamBaseGrid").DataGrid, 1, 0, "2");
				// The minimum typed as 5 is held in internal mass-flow units, the same conversion
				// the unit control applies to its display text.
				Assert.Equal(Units.MassFlowrate.Display.Internal(5), constraint.Constraint.MinimumValue, 9);
				Assert.Equal(ConstraintType.WeightedComponentMassFlow, constraint.Constraint.ConstraintType);
				Assert.Equal(2.0, constraint.Constraint.Weights[0]);

				// Opened again, the editors show what was taken.
				editor = Open(host, reactor);
				Assert.Equal("C2H2", Find<ComponentSelectionCtrl>(editor, "keyComponentSelectionCtrl").ComponentName);
				editor = Open(host, constraint);
				// A fresh editor reads the stored minimum back and converts it to display units,
				// giving the same text 5.
				Assert.Equal("5", Find<UnitControl>(editor, "minimumUnitControl").TextBox.Text);
			}
		}

		/// <summary>Furnace bank Cracker-1, then a mixer (import IMPORT) and a product, with the feeds' flows, limits and costs.</summary>
		private static FlowsheetModel MixerPlant()
		{
			FlowsheetModel model = new FlowsheetModel(DBSupport.Log, null);
			model.SelectFurnaceBank("Cracker-1");
			MixingNode mixer = Replace(model.Root.Downstream[0], new MixingNode(model));
			mixer.MixStreamName = "IMPORT";
			ProductNode product = Replace(mixer.Downstream[0], new ProductNode(model, "PRODUCT"));
			product.ProductValueDatum.CurrentValue = 400;
			// Every feed gets the same estimated flow, limits and cost, whichever feeds Cracker-1
			// has.
			foreach (FeedStreamNode feed in model.Root.FeedNodes.OfType<FeedStreamNode>())
			{
				feed.EstimatedMassFlowRateDatum.CurrentValue = 30;
				feed.MinimumFlow.CurrentValue = 10;
				feed.MaximumFlow.CurrentValue = 100;
				feed.FeedCost.CurrentValue = 300;
			}
			model.Root.OutletPressure.CurrentValue = 1.8;
			foreach (FurnaceNode furnace in model.Root.FurnaceNodes)
				furnace.InletTemp.CurrentValue = 880;
			return model;
		}

		/// <summary>The flowsheet form with the model, as the designer shows it.</summary>
		private static DownstreamFlowsheet2Form ShowFlowsheet(Form host, FlowsheetModel model)
		{
			DownstreamFlowsheet2Form flowsheet = new DownstreamFlowsheet2Form { Dock = DockStyle.Fill };
			host.Controls.Add(flowsheet);
			host.Show();
			flowsheet.FlowsheetModel = model;
			return flowsheet;
		}

		[Fact]
		public void AnEditResolvesTheFlowsheetOnlyInAnAutomaticSolverMode()
		{
			FlowsheetModel model = MixerPlant();
			MixingNode mixer = (MixingNode)model.Root.Downstream[0];
			ProductNode product = (ProductNode)mixer.Downstream[0];
			using (Form host = new Form())
			{
				model.SolverSetting = SolverSetting.Sequential;
				DownstreamFlowsheet2Form flowsheet = ShowFlowsheet(host, model);
				flowsheet.SelectedEquipment = mixer;
				DataGridView grid = Find<DataGridView>(Find<MixerProperties>(flowsheet, "MixerProperties"), "dgvDatums");
				// Column 1 holds the row labels and column 2 the values; the mass-flow row is
				// found by its label prefix.
				int row = RowStarting(grid, 1, "... Mass flow");
				EditCell(grid, 2, row, "12");
				// In Sequential mode the edit alone re-solves the plant: the product's calculated
				// feed reaches 12 in display units with no call to SimulateOrSolve.
				Assert.Equal(Units.MassFlowrate.Display.Internal(12), product.CalculatedCurrentFeedFlowRate, 6);

				model.SolverSetting = SolverSetting.Manual;
				EditCell(grid, 2, row, "20");
				// In Manual mode nothing is solved after the edit to 20, so the product still
				// shows the result of the Sequential solve.
				Assert.Equal(Units.MassFlowrate.Display.Internal(12), product.CalculatedCurrentFeedFlowRate, 6);
			}
		}

		[Fact]
		public void SolverConfigurationEditorSetsPreferencesAndThePlantSettings()
		{
			FlowsheetModel model = MixerPlant();
			// SolverPreferences.LabelStreams is static and outlives the test, so its value is
			// saved here and put back in the finally block.
			bool labelStreams = SolverPreferences.LabelStreams;
			using (Form host = new Form())
			{
				DownstreamFlowsheet2Form flowsheet = ShowFlowsheet(host, model);
				// The item sits in the drop-down of one of the tool strip's items; all drop-downs
				// are searched, and Single fails unless exactly one item has this name.
				ToolStripMenuItem menu = flowsheet.ToolStrip.Items.OfType<ToolStripDropDownItem>().SelectMany(i => i.DropDownItems.OfType<ToolStripMenuItem>())
					.Single(i => i.Name == "solverConfigurationToolStripMenuItem");
				menu.PerformClick();
				SolverProperties editor = Find<SolverProperties>(flowsheet, "SolverProperties");
				try
				{
					CheckBox label = Find<CheckBox>(editor, "cbLabelStreams");
					label.Checked = !label.Checked;
					// Toggling the check box updates the preference at once, with no OK or Apply
					// step.
					Assert.Equal(label.Checked, SolverPreferences.LabelStreams);

					DataGridView settings = Find<DataGridView>(editor, "dgvSettings");
					// The starting value, kept to check the reset at the end.
					string original = model.PlantSettings.SolverSettings["XSLP_MAXITER"];
					EditCell(settings, 1, RowStarting(settings, 0, "XSLP_MAXITER"), "120");
					Assert.Equal("120", model.PlantSettings.SolverSettings["XSLP_MAXITER"]);
					// A GUID in the name keeps runs from clashing in the temporary folder; the
					// saved XML must carry the edited value as an attribute.
					string file = Path.Combine(Path.GetTempPath(), "Solver" + Guid.NewGuid().ToString("N") + ".xml");
					model.Save(file, FlowsheetModel.SaveOptions.All);
					Assert.Contains("\"XSLP_MAXITER\" value=\"120\"", File.ReadAllText(file));
					File.Delete(file);

					// A setting changed after a solve, and a reset, reach the next solve.
					Func<string> used = () => File.ReadAllLines(DBSupport.TemporaryFile("XSLP_Control.log")).Last(line => line.Contains("setting XSLP_MAXITER"));
					model.SolverSetting = SolverSetting.LPOptimiser;
					// Each solve below is checked against the log line it leaves, showing that the
					// grid's current value is the one passed on, even after an earlier solve.
					model.SimulateOrSolve(new ErrorCollection());
					Assert.EndsWith("= 120", used());
					EditCell(settings, 1, RowStarting(settings, 0, "XSLP_MAXITER"), "30");
					model.SimulateOrSolve(new ErrorCollection());
					Assert.EndsWith("= 30", used());
					// Reset puts XSLP_MAXITER back to the value read before the edits, and the
					// next solve uses that value too.
					Find<Button>(editor, "bReset").PerformClick();
					Assert.Equal(original, model.PlantSettings.SolverSettings["XSLP_MAXITER"]);
					model.SimulateOrSolve(new ErrorCollection());
					Assert.EndsWith("= " + original, used());
				}
				finally
				{
					SolverPreferences.LabelStreams = labelStreams;
				}
			}
		}

		[Fact]
		public void AFixedSplitIsTypedInTheSplittersEditorAndTheSolveHonoursIt()
		{
			FlowsheetModel model = MixerPlant();
			MixingNode mixer = (MixingNode)model.Root.Downstream[0];
			// A stream splitter replaces the mixer's product, with SPLIT on outlet 0 and REST on
			// outlet 1.
			StreamSplitNode splitter = Replace(mixer.Downstream[0], new StreamSplitNode(model));
			ProductNode split = Replace(splitter.Downstream[0], new ProductNode(model, "SPLIT"));
			Replace(splitter.Downstream[1], new ProductNode(model, "REST"));
			mixer.MixMassFlow = 12;
			using (Form host = new Form())
			{
				Control editor = Open(host, splitter);
				Find<RadioButton>(editor, "rbFixedRatio").Checked = true;
				Find<RadioButton>(editor, "rbFixed").Checked = true;
				DataGridView grid = Find<DataGridView>(editor, "dgvDatums");
				EditCell(grid, 2, RowStarting(grid, 1, "Split fraction"), "0.25");
				Assert.Equal(0.25, splitter.SplitFraction, 9);
				model.SolverSetting = SolverSetting.Sequential;
				model.SimulateOrSolve(new ErrorCollection());
				// The splitter's feed holds the mixer's 12 on top of the furnace flow, hence the
				// check is at least 12 rather than equal to it.
				Assert.True(splitter.CalculatedCurrentFeedFlowRate >= 12);
				// The fixed fraction sends a quarter of that feed to SPLIT: a splitter feed of 80
				// gives 20.
				Assert.Equal(0.25 * splitter.CalculatedCurrentFeedFlowRate, split.CalculatedCurrentFeedFlowRate, 6);
			}
		}

		[Fact]
		public void BadEntriesAreRefusedAndABlankFirstImpurityTakesTheRest()
		{
			FlowsheetModel model = SamplePlant();
			ImpuritySplitterNode splitter = (ImpuritySplitterNode)model.Root.Downstream[0];
			using (Form host = new Form())
			{
				DataGridView grid = Find<DataGridView>(Open(host, splitter), "dgvGrid");
				EditCell(grid, 2, 0, "0.5");
				EditCell(grid, 2, 0, "");
				// A blank cell is accepted and stored as NaN rather than as zero.
				Assert.True(double.IsNaN(splitter.Streams[0][0]));
				// The second outlet's fraction applies once the first outlet takes the rest.
				EditCell(grid, 2, 1, "0.5");
				EditCell(grid, 3, 1, "1");
				// Typing 1 into column 3 blanks the 0.5 typed into column 2 of the same row:
				// Streams[0][1] becomes NaN while Streams[1][1] becomes 1 / 100 = 0.01.
				Assert.True(double.IsNaN(splitter.Streams[0][1]));
				Assert.Equal(0.01, splitter.Streams[1][1], 12);
				// Text that is not a number is refused: the model keeps 0.01 and the cell goes
				// back to showing 1.
				EditCell(grid, 3, 1, "x");
				Assert.Equal(0.01, splitter.Streams[1][1], 12);
				Assert.Equal(1.0, Convert.ToDouble(grid[3, 1].Value), 12);

				UnitControl pressure = Find<UnitControl>(Open(host, model.Root), "ucOutletPressure");
				Type(pressure.TextBox, "2");
				// The unparsable text leaves the pressure stored for 2, and the box is reset to
				// show 2.
				Type(pressure.TextBox, "two");
				Assert.Equal(pressure.Datum.DisplayUnits.Internal(2), model.Root.OutletPressure.CurrentValue, 9);
				Assert.Equal("2", pressure.TextBox.Text);
			}
		}

		[Fact]
		public void EquipmentPickedFromATreePopupIsSetAndThePopupCloses()
		{
			FlowsheetModel model = SamplePlant();
			using (Form host = new Form())
			{
				NodeSelectCtrl select = new NodeSelectCtrl();
				host.Controls.Add(select);
				host.Show();
				select.FlowsheetModel = model;
				Find<Button>(select, "treeButton").PerformClick();
				// The popup is a separate top-level form, so it is found through
				// Application.OpenForms; Single fails if none or several are open.
				EquipmentTreePopup popup = Application.OpenForms.OfType<EquipmentTreePopup>().Single();
				TreeView tree = Find<TreeView>(popup, "treeView1");
				FurnaceNode furnace = model.Root.FurnaceNodes[1];
				// Each tree node carries its equipment in Tag, compared here by reference.
				tree.SelectedNode = Flatten(tree.Nodes).Single(n => n.Tag == furnace);
				// Selecting a node raises the tree's events; DoEvents lets the popup pass the
				// choice back and close before the checks.
				Application.DoEvents();
				Assert.Same(furnace, select.Equipment);
				// Closing may dispose the popup or only hide it; either passes.
				Assert.True(popup.IsDisposed || !popup.Visible);
			}
		}

		private static System.Collections.Generic.IEnumerable<TreeNode> Flatten(TreeNodeCollection nodes)
		{
			// Yields each node before its children, depth first, so every level of the tree is
			// searched.
			foreach (TreeNode node in nodes)
			{
				yield return node;
				foreach (TreeNode child in Flatten(node.Nodes))
					yield return child;
			}
		}
	}
}
