/*
 * Exercises the flowsheet form's composition overlays, product-composition plot and limits review,
 * and the parameter editor's keys, solving, plots, trends and paste, all on the plant that
 * SolvedPlant builds and solves afresh for each test. The helpers reach private fields and event
 * handlers through reflection (Field from TestSupport, Click here), pump the message queue after
 * each step, and find modeless forms through Application.OpenForms. After its one sequential solve
 * the plant is left in Manual solver mode, so a value edited later shows in the results only once
 * a solve is asked for, as RunSolvesTheConfigurationBeingEditedOnly checks. The tests close the
 * forms they open when done.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Database;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using BelneLia.Ethylene.Furnace;
using BelneLia.Plotter;
using BelneLia.ProcessTools.Plotter;
using Xunit;
using static BelneLia.Ethylene.Downstream.Tests.TestSupport;

namespace BelneLia.Ethylene.Downstream.Tests
{
	/// <summary>
	/// Composition overlays, the product compositions plot, the plant limits review and the
	/// parameter editor, on furnace bank Cracker-1 followed by an import mixer, three
	/// columns, a constraint (5 to 18 t/h) and four products, solved sequentially.
	/// </summary>
	public class ParameterJobTests
	{
		private static FlowsheetModel SolvedPlant()
		{
			FlowsheetModel model = new FlowsheetModel(DBSupport.Log, null);
			model.SelectFurnaceBank("Cracker-1");
			// The mixer brings in the IMPORT stream with a Schedulable flow; later tests read and
			// set that flow per key through GetMixMassFlow.
			MixingNode mixer = Replace(model.Root.Downstream[0], new MixingNode(model));
			mixer.MixStreamName = "IMPORT";
			mixer.MixFlowValueType = MixingFlowValueType.Schedulable;
			// The columns run from the mixer to C1, then C2, then the C2 splitter; the splitter's
			// first outlet passes the CON1 constraint on to ETHYLENE and its second is ETHANEREC,
			// while C1's first outlet is FUELGAS and C2's second is C3PLUS.
			DemethanizerNode c1 = Replace(mixer.Downstream[0], new DemethanizerNode(model));
			Replace(c1.Downstream[0], new ProductNode(model, "FUELGAS"));
			DeethanizerNode c2 = Replace(c1.Downstream[1], new DeethanizerNode(model));
			C2SplitterNode c2s = Replace(c2.Downstream[0], new C2SplitterNode(model));
			ConstraintNode limit = Replace(c2s.Downstream[0], new ConstraintNode(model));
			Replace(limit.Downstream[0], new ProductNode(model, "ETHYLENE"));
			Replace(c2s.Downstream[1], new ProductNode(model, "ETHANEREC"));
			Replace(c2.Downstream[1], new ProductNode(model, "C3PLUS"));

			// Values written with Orion.Internal are given in Orion units and stored as internal
			// ones.
			model.Root.OutletPressure.CurrentValue = Units.Pressure.Orion.Internal(180);
			model.Root.ManifoldNode.LineupDatum.SetCurrentValue("Normal");
			foreach (FeedStreamNode feed in model.Root.FeedNodes)
			{
				// NAPHTHA gets a maximum of 60, an estimate of 36 and its own composition; every
				// other feed gets 40, 20 and 98 C2H6 with 2 C3H8.
				bool naphtha = feed.Name == "NAPHTHA";
				feed.MinimumFlow.CurrentValue = 0;
				feed.MaximumFlow.CurrentValue = naphtha ? 60 : 40;
				feed.EstimatedMassFlowRateDatum.CurrentValue = naphtha ? 36 : 20;
				feed.FeedCost.CurrentValue = Units.PerMass.Orion.Internal(naphtha ? 300 : 250);
				if (naphtha)
					SetComposition(feed.EstimatedFractionComposition, "NC4H10", 2.0, "CPANE", 2.0, "IC5H12", 14.0, "NC5H12", 18.0, "BENZENE", 2.0, "MCPANE", 6.0, "CHEXANE", 4.0,
						"NC6H14", 17.0, "MPENTANE2", 12.0, "MPENTANE3", 8.0, "DMBUTANE22", 1.0, "DMBUTANE23", 2.0, "MCHEXANE", 2.0, "NC7H16", 5.0, "MHEXANE2", 3.0, "MHEXANE3", 2.0);
				else
					SetComposition(feed.EstimatedFractionComposition, "C2H6", 98.0, "C3H8", 2.0);
			}
			foreach (FurnaceNode furnace in model.Root.FurnaceNodes)
			{
				// F1 is set to 36 and every other furnace to 20; the limits review and star plot
				// tests expect these values.
				furnace.RequestFlow.CurrentValue = furnace.Name == "F1" ? 36 : 20;
				furnace.InletTemp.CurrentValue = Units.Temperature.Orion.Internal(furnace.Name == "F1" ? 620 : 640);
				furnace.DutyCost.CurrentValue = 1;
			}
			// Products are found by walking every node of the model; ETHYLENE is valued at 900,
			// the rest at 200.
			foreach (EquipmentNodeBase node in model)
				if (node is ProductNode)
					((ProductNode)node).ProductValue = Units.PerMass.Orion.Internal(node.Name == "ETHYLENE" ? 900 : 200);
			mixer.MixStreamCostDatum.CurrentValue = Units.PerMass.Orion.Internal(400);
			SetComposition(mixer.MixStreamCompositionDatum, "C2H6", 100.0);
			mixer.MixMassFlow = 5;
			limit.Constraint.MinimumValue = 5;
			limit.Constraint.MaximumValue = 18;
			// Manual keeps later edits from solving by themselves; the call below passes
			// Sequential for this one solve.
			model.SolverSetting = SolverSetting.Manual;
			ErrorCollection errors = new ErrorCollection();
			model.SimulateOrSolve(errors.EquipmentNodeErrorDelegate, SolverSetting.Sequential);
			// Only the constraint is broken.
			Assert.Equal(new[] { "Total internal recycle solves: 0", "CON1: The value is above the constraint maximum." }, errors.Cast<ErrorItem>().Select(error => error.ToString()));
			return model;
		}

		private static EquipmentNodeBase Node(FlowsheetModel model, string name)
		{
			// Searches every node the model enumerates; a missing name throws ArgumentException
			// carrying that name.
			foreach (EquipmentNodeBase node in model)
				if (node.Name == name)
					return node;
			throw new ArgumentException(name);
		}

		private static double Flow(EquipmentNodeBase node)
		{
			double flow = 0;
			// The total mass flow is the sum of the full mass composition's entries.
			foreach (double value in node.CalculatedCurrentFullMassComposition)
				flow += value;
			return flow;
		}

		/// <summary>Runs an event handler of a form or control, as its menu item or button does.</summary>
		private static void Click(object target, string handler, object sender = null)
		{
			// Handlers are private instance methods called with EventArgs.Empty; a mistyped name
			// gives a null method and a NullReferenceException, and an exception thrown inside the
			// handler arrives wrapped in TargetInvocationException.
			target.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { sender, EventArgs.Empty });
			// Lets whatever the handler queued, such as a newly shown form, run before the test
			// goes on.
			Application.DoEvents();
		}

		private static T OpenForm<T>() where T : Form
		{
			Application.DoEvents();
			// Searched from the end, so the most recently opened form of that type is returned.
			for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
				if (Application.OpenForms[i] is T)
					return (T)Application.OpenForms[i];
			throw new InvalidOperationException(typeof(T).Name + " is not open");
		}

		private static DownstreamFlowsheet2Form ShowFlowsheet(FlowsheetModel model)
		{
			// The flowsheet sits in a plain 1200 by 800 host, which the tests close through
			// ParentForm.
			Form form = new Form { Size = new Size(1200, 800) };
			DownstreamFlowsheet2Form flowsheet = new DownstreamFlowsheet2Form { Dock = DockStyle.Fill };
			form.Controls.Add(flowsheet);
			form.Show();
			flowsheet.FlowsheetModel = model;
			Application.DoEvents();
			return flowsheet;
		}

		/// <summary>The parameter editor as DisplayModalDialog sets it up, shown modeless.</summary>
		private static ParameterEditorCtrl ShowEditor(FlowsheetModel model, EditModes mode)
		{
			// Seeds the dialog's static _currentKey with the model's current key before the dialog
			// is built, as DisplayModalDialog would.
			typeof(ParameterEditorDlg).GetField("_currentKey", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, model.CurrentKey);
			ParameterEditorDlg dialog = new ParameterEditorDlg { Size = new Size(1200, 800) };
			ParameterEditorCtrl editor = (ParameterEditorCtrl)Field(dialog, "parameterEditorCtrl1");
			editor.Initialize();
			editor.CurrentEditMode = mode;
			editor.FlowsheetModel = model;
			// Show instead of ShowDialog leaves the test running while the editor is open.
			dialog.Show();
			Application.DoEvents();
			return editor;
		}

		private static DataGridView Grid(ParameterEditorCtrl editor)
		{
			// The grid sits inside the editor's private _editor, so it is reached in two
			// reflection steps.
			return (DataGridView)Field(Field(editor, "_editor"), "dgvDatums");
		}

		private static List<string> Headings(DataGridView grid)
		{
			// Columns 0 and 1 are not key columns (1 holds the row labels), so the headings start
			// at index 2; ordering by DisplayIndex gives the order on screen, which sorting
			// changes.
			return grid.Columns.Cast<DataGridViewColumn>().Where(column => column.Index > 1).OrderBy(column => column.DisplayIndex).Select(column => column.HeaderText).ToList();
		}

		/// <summary>Pixels of the overlay's green inside a unit's drawn rectangle.</summary>
		private static int GreenPixels(FlowsheetControl flowsheet, EquipmentNodeBase node)
		{
			// EquipmentDrawList maps each node to the rectangle it was drawn in on
			// flowsheet.Bitmap.
			RectangleF area = flowsheet.EquipmentDrawList[node];
			int count = 0;
			// The scan reaches 10 pixels above and below the rectangle, so overlay drawn just
			// outside the unit still counts.
			for (int x = (int)area.Left; x < area.Right; x++)
				for (int y = (int)area.Top - 10; y < area.Bottom + 10; y++)
				{
					Color colour = flowsheet.Bitmap.GetPixel(x, y);
					// A pixel counts as overlay green only when green beats both red and blue by
					// more than 40: (60, 200, 60) counts, (200, 220, 200) does not.
					if (colour.G > colour.R + 40 && colour.G > colour.B + 40)
						count++;
				}
			return count;
		}

		[Fact]
		public void CompositionOverlaysDrawTheChosenComponentsOnTheUnits()
		{
			FlowsheetModel model = SolvedPlant();
			DownstreamFlowsheet2Form form = ShowFlowsheet(model);
			FlowsheetControl flowsheet = form.Flowsheet;
			// The normalisation is set on the flowsheet before the chart opens, so the chart has
			// to take it from there.
			flowsheet.OverlayNormalisation = ComponentChartNormalisation.FurnaceOutputFlow;

			Click(form, "tsmiSingleComponent_Click");
			// Single-component mode puts a ComponentChartCtrl in the form's _editor field.
			ComponentChartCtrl chart = (ComponentChartCtrl)Field(form, "_editor");
			// The chart offers the normalisation the flowsheet draws with.
			Assert.Equal(ComponentChartNormalisation.FurnaceOutputFlow, chart.ComponentChartNormalisation);
			// Before any component is picked, nothing green is drawn on ETHYLENE.
			Assert.Equal(0, GreenPixels(flowsheet, Node(model, "ETHYLENE")));
			// Selecting the fourth list item makes component index 3 the overlay.
			chart.ComponentSelector.ComponentListView.Items[3].Selected = true;
			Application.DoEvents();
			Assert.Equal(OverlayMode.Single, flowsheet.OverlayMode);
			Assert.Equal(3, flowsheet.OverlayComponentGraphic);
			// Nearly all the furnaces' ethylene reaches the ethylene product, none the fuel gas.
			Assert.True(GreenPixels(flowsheet, Node(model, "ETHYLENE")) > 300);
			Assert.Equal(0, GreenPixels(flowsheet, Node(model, "FUELGAS")));

			Click(form, "tsmiAllComponents_Click");
			chart = (ComponentChartCtrl)Field(form, "_editor");
			Assert.Equal(OverlayMode.Multiple, flowsheet.OverlayMode);
			// In multiple mode the stack begins in component order 0, 1, 2.
			Assert.Equal(new[] { 0, 1, 2 }, new List<int>(flowsheet.OverlayOrder).GetRange(0, 3));
			// Sorting the selector restacks the charts: the olefins first, ethylene on top.
			((TextBox)Field(chart.ComponentSelector, "tbSortBy")).Text = "Olefin";
			// Only the sort box's text changes; DoEvents lets the re-sort reach OverlayOrder.
			Application.DoEvents();
			Assert.Equal(3, flowsheet.OverlayOrder[0]);
			Assert.Equal(7, flowsheet.OverlayOrder[1]);

			Click(form, "tsmiNormal_Click");
			Assert.Equal(OverlayMode.None, flowsheet.OverlayMode);
			// Going back to normal removes the chart editor as well as the overlay.
			Assert.Null(Field(form, "_editor"));
			form.ParentForm.Close();
		}

		[Fact]
		public void ProductCompositionsArePlottedAsMassPercentOfEachProduct()
		{
			FlowsheetModel model = SolvedPlant();
			DownstreamFlowsheet2Form form = ShowFlowsheet(model);
			Click(form, "productCompositionsToolStripMenuItem_Click");
			CompositionPlotDlg dialog = OpenForm<CompositionPlotDlg>();
			// The plot's container is private; its one graph holds a line for each product, in the
			// order of the products array.
			AxPlotContainer container = (AxPlotContainer)Field(dialog.CompositionPlot, "pcPlot");
			PlotterGraph graph = Assert.Single(container.Graphs);
			Assert.Equal(4, graph.Lines.Count);
			string[] products = { "FUELGAS", "ETHYLENE", "ETHANEREC", "C3PLUS" };
			for (int i = 0; i < products.Length; i++)
			{
				EquipmentNodeBase product = Node(model, products[i]);
				double largest = 0;
				// Bar heights are mass percent: a product with 40 of its 80 total in one component
				// has a top of 100 × 40 / 80 = 50.
				foreach (double value in product.CalculatedCurrentFullMassComposition)
					largest = Math.Max(largest, value);
				double x0 = double.MaxValue, x1 = double.MinValue, y0 = double.MaxValue, y1 = double.MinValue;
				graph.Lines[i].Extent(ref x0, ref x1, ref y0, ref y1);
				// One bar a component, its height the component's share of the product.
				Assert.Equal(100 * largest / Flow(product), y1, 6);
				// Bars sit at component indices 0 to n − 1, so the last bar's right edge is at n −
				// 0.5; with 3 components it would be 2.5.
				Assert.Equal(ComponentList.SpyroList.Components.Count - 0.5, x1, 6);
			}
			dialog.Close();
			form.ParentForm.Close();
		}

		[Fact]
		public void TheSelectedComponentIsMarkedAcrossEveryGraphItsBarsReach()
		{
			FlowsheetModel model = SolvedPlant();
			DownstreamFlowsheet2Form form = ShowFlowsheet(model);
			Click(form, "productCompositionsToolStripMenuItem_Click");
			CompositionPlotDlg dialog = OpenForm<CompositionPlotDlg>();
			CompositionPlotCtrl plot = dialog.CompositionPlot;
			((TabControl)Field(plot, "tabControl1")).SelectedIndex = 1;
			Application.DoEvents();
			// Item 3 is the component the markers are drawn for.
			plot.ComponentList.ComponentListView.Items[3].Selected = true;
			// One graph a product: the markers are drawn as the new graphs are scaled.
			((RadioButton)Field(plot, "rbParameter")).Checked = true;
			Application.DoEvents();
			// _selectedComponentLines keeps one marker line per graph; indexing it by each graph
			// fails with KeyNotFoundException if a graph has none.
			Dictionary<PlotterGraph, PlotterLine> markers = (Dictionary<PlotterGraph, PlotterLine>)Field(plot, "_selectedComponentLines");
			List<PlotterGraph> graphs = ((AxPlotContainer)Field(plot, "pcPlot")).Graphs;
			Assert.Equal(4, graphs.Count);
			foreach (PlotterGraph graph in graphs)
			{
				double x0 = double.MaxValue, x1 = double.MinValue, y0 = double.MaxValue, y1 = double.MinValue;
				double bx0 = double.MaxValue, bx1 = double.MinValue, by0 = double.MaxValue, by1 = double.MinValue;
				markers[graph].Extent(ref x0, ref x1, ref y0, ref y1);
				graph.Lines[0].Extent(ref bx0, ref bx1, ref by0, ref by1);
				// The marker starts at x = 3, the selected component's index, and reaches 5 %
				// above the tallest bar in its graph: bars up to 40 give a marker top of 42.
				Assert.Equal(3, x0);
				Assert.Equal(1.05 * by1, y1, 6);
			}
			dialog.Close();
			form.ParentForm.Close();
		}

		[Fact]
		public void PlantLimitsReviewListsTheLimitsAndTheConstraintDataXml()
		{
			FlowsheetModel model = SolvedPlant();
			DownstreamFlowsheet2Form form = ShowFlowsheet(model);
			Click(form, "constraintsToolStripMenuItem_Click");
			FurnaceLimitReview review = OpenForm<FurnaceLimitReview>();
			// AnythingToShow is true here, since the plant has limits to list.
			Assert.True(review.AnythingToShow);
			LimitReviewControl limits = (LimitReviewControl)((TabControl)Field(review, "tabControl")).TabPages[0].Controls[0];
			// Row 0 is NAPHTHA: minimum 0, current 36 and maximum 60, the values SolvedPlant set.
			ListViewItem naphtha = limits.ListView.Items[0];
			Assert.Equal(new[] { "stream", "NAPHTHA", "flow rate", "0", "36", "60", "t/h" }, new[] { naphtha.SubItems[0].Text, naphtha.SubItems[1].Text,
				naphtha.SubItems[2].Text, naphtha.SubItems[3].Text, naphtha.SubItems[4].Text, naphtha.SubItems[5].Text, naphtha.SubItems[6].Text });
			Assert.Contains(limits.ListView.Items.Cast<ListViewItem>(), item => item.SubItems[1].Text == "F2" && item.SubItems[2].Text == "duty");
			// The ethylene product (46.3 t/h) breaks the constraint's maximum of 18 t/h.
			ListViewItem constraint = limits.ListView.Items[limits.ListView.Items.Count - 1];
			Assert.Equal("CON1", constraint.SubItems[1].Text);
			// The constraint row's value cell is the product's total flow formatted with G6, and
			// its maximum cell is red because that maximum is broken.
			Assert.Equal(Flow(Node(model, "ETHYLENE")).ToString("G6"), constraint.SubItems[4].Text);
			Assert.Equal(Color.Red, constraint.SubItems[5].ForeColor);
			// A value within its limits is not shown in red.
			Assert.NotEqual(Color.Red, naphtha.SubItems[4].ForeColor);
			review.Close();

			XmlDocument data = new XmlDocument();
			// GetConstraintData gives the same limits as XML text; the broken maximum carries
			// maximumState Red and the value 18, and both furnaces appear as Furnace elements.
			data.LoadXml(model.GetConstraintData());
			Assert.Equal("plantLimits", data.DocumentElement.Name);
			Assert.Equal(model.Name, data.DocumentElement.GetAttribute("plant"));
			XmlElement broken = (XmlElement)data.SelectSingleNode("//constraint[@maximumState='Red']");
			Assert.Equal(18.0, XmlConvert.ToDouble(broken.GetAttribute("maximum")), 6);
			Assert.Equal(2, data.SelectNodes("//Furnace").Count);
			form.ParentForm.Close();
		}

		[Fact]
		public void ConfigurationKeysAreAddedRenamedSortedAndRemoved()
		{
			FlowsheetModel model = SolvedPlant();
			ParameterEditorCtrl editor = ShowEditor(model, EditModes.Configuration);
			// Each Add makes a new key with a numbered default name.
			Click(editor, "tsbAdd_Click");
			Click(editor, "tsbAdd_Click");
			Click(editor, "tsbAdd_Click");
			Assert.Equal(new[] { "Design", "Configuration 1", "Configuration 2", "Configuration 3" }, Headings(Grid(editor)));

			// Renamed in the key box: the key becomes C, A, B and its heading follows.
			string[] names = { "C", "A", "B" };
			for (int i = 0; i < 3; i++)
			{
				// Keys[0] is the design key, so i + 1 walks the three added keys; the Leave
				// handler takes the typed text as the current key's name.
				model.CurrentKey = model.Keys[i + 1];
				((ToolStripTextBox)Field(editor, "tstbCurrentKey")).Text = names[i];
				Click(editor, "tstbCurrentKey_Leave");
			}
			Assert.Equal(new[] { "Design", "C", "A", "B" }, Headings(Grid(editor)));

			// Sorting orders the added keys by name; the design column stays first both ways.
			Click(editor, "tsmiSortLtr_Click");
			Assert.Equal(new[] { "Design", "A", "B", "C" }, Headings(Grid(editor)));
			Click(editor, "tsmiSortRtl_Click");
			Assert.Equal(new[] { "Design", "C", "B", "A" }, Headings(Grid(editor)));

			// Sorting reorders model.Keys as well: after the right-to-left sort Keys[2] is B, so
			// removing it leaves C and A.
			model.CurrentKey = model.Keys[2];
			Click(editor, "tsbRemove_Click");
			Assert.Equal(new[] { "Design", "C", "A" }, Headings(Grid(editor)));
			// The design key stays.
			model.CurrentKey = model.DesignKey;
			// Removing the design key throws inside the handler, and reflection wraps that in
			// TargetInvocationException.
			Assert.Throws<TargetInvocationException>(() => Click(editor, "tsbRemove_Click"));
			editor.ParentForm.Close();
		}

		[Fact]
		public void RunSolvesTheConfigurationBeingEditedOnly()
		{
			FlowsheetModel model = SolvedPlant();
			// ETHANEREC's flow on the design key, the reference for the checks below.
			double design = Flow(Node(model, "ETHANEREC"));
			ParameterEditorCtrl editor = ShowEditor(model, EditModes.Configuration);
			Click(editor, "tsbAdd_Click");
			model.CurrentKey = model.Keys[1];
			((MixingNode)Node(model, "MIX1")).MixMassFlow = 10;
			// Changing the new key's import leaves the results unchanged until a solve runs.
			Assert.Equal(design, Flow(Node(model, "ETHANEREC")), 6);
			Click(editor, "tsbSolver_Click");
			// The extra 5 t/h of ethane import leaves as recycle ethane, but for the 0.5 % the
			// deethanizer sends down.
			Assert.Equal(design + 5 * 0.995, Flow(Node(model, "ETHANEREC")), 6);
			model.CurrentKey = model.DesignKey;
			// Back on the design key, its own results are unchanged, so the run solved only the
			// key being edited.
			Assert.Equal(design, Flow(Node(model, "ETHANEREC")), 6);
			// With identical values hidden, the recycle's flows, which differ between the two keys, stay.
			((CheckBox)Field(editor, "cbShowIdentical")).Checked = false;
			editor.CurrentNode = Node(model, "ETHANEREC");
			List<string> rows = Grid(editor).Rows.Cast<DataGridViewRow>().Select(row => (string)row.Cells[1].FormattedValue).ToList();
			Assert.Contains("Mass flow (t/h)", rows);
			Assert.Contains("Mass flow composition", rows);
			editor.ParentForm.Close();
		}

		[Fact]
		public void GridFiltersByEquipmentAndPlotsTheSelectedDatum()
		{
			FlowsheetModel model = SolvedPlant();
			ParameterEditorCtrl editor = ShowEditor(model, EditModes.Configuration);
			Click(editor, "tsbAdd_Click");
			editor.CurrentNode = Node(model, "ETHYLENE");
			DataGridView grid = Grid(editor);
			List<string> rows = new List<string>();
			foreach (DataGridViewRow row in grid.Rows)
				rows.Add((string)row.Cells[1].FormattedValue);
			// ETHYLENE shows exactly these six rows, in this order; the other nodes' datums are
			// filtered out.
			Assert.Equal(new[] { "Solver setting", "Solver state", "Mass flow (t/h)", "Mass flow composition", "Value ($/t)", "Total value ($/h)" }, rows);

			Click(editor, "tssbPlots_ButtonClick");
			// The Plots button puts a ParamPlotsCtrl in the editor's right-hand control.
			ParamPlotsCtrl plots = (ParamPlotsCtrl)Field(editor, "_rhControl");
			// Column 2 of row 2 is the Mass flow cell of the first key; making it current drives
			// the plot.
			grid.CurrentCell = grid[2, 2];
			Application.DoEvents();
			// The plot shows the datum just selected, one point a key.
			Datum shown = Assert.Single(plots.ScalarPlot.Datums.DatumList);
			Assert.Equal("Mass flow", shown.Name);
			PlotterGraph graph = Assert.Single(((AxPlotContainer)Field(plots.ScalarPlot, "pcPlot")).Graphs);
			double x0 = double.MaxValue, x1 = double.MinValue, y0 = double.MaxValue, y1 = double.MinValue;
			graph.Lines[0].Extent(ref x0, ref x1, ref y0, ref y1);
			// The two keys, design and the added one, plot at x = 0 and 1, and the top value
			// equals the solved ETHYLENE flow.
			Assert.Equal(new[] { 0.0, 1.0 }, new[] { x0, x1 });
			Assert.Equal(Flow(Node(model, "ETHYLENE")), y1, 6);
			grid.CurrentCell = grid[2, 3];
			Application.DoEvents();
			// A composition is drawn as bars on the list plot.
			Assert.Equal("List plot", Assert.Single(((TabControl)Field(plots, "tcPlots")).TabPages.Cast<TabPage>()).Text);
			// With the plot focused, another key is picked, and the editor closes.
			((Control)Field(plots.ComponentPlot, "pcPlot")).Focus();
			// The key changes while the plot holds the focus; the editor must still close, leaving
			// ParentForm null or disposed.
			model.CurrentKey = model.Keys[1];
			Application.DoEvents();
			editor.ParentForm.Close();
			Assert.True(editor.ParentForm == null || editor.ParentForm.IsDisposed);
		}

		[Fact]
		public void ScenarioIsCopiedToANewConfiguration()
		{
			FlowsheetModel model = SolvedPlant();
			ParameterEditorCtrl editor = ShowEditor(model, EditModes.Scenario);
			Click(editor, "tsbAdd_Click");
			// In scenario mode Add makes a ScenarioKey, which becomes the second key.
			KeyBase scenario = (KeyBase)model.Keys[1];
			Assert.IsType<ScenarioKey>(scenario);
			model.CurrentKey = scenario;
			((MixingNode)Node(model, "MIX1")).MixMassFlow = 7;
			// If the copy handler shows a modal message box, this timer closes any form whose type
			// name contains MessageBox; its ticks run inside that box's message loop, so the
			// handler can return.
			Timer close = new Timer { Interval = 50 };
			close.Tick += (sender, e) => { foreach (Form open in Application.OpenForms) if (open.GetType().Name.Contains("MessageBox")) { close.Stop(); open.Close(); break; } };
			close.Start();
			Click(editor, "tsmiCopyToConfiguration_Click");
			close.Stop();
			// The copy is appended as the last key: a ConfigKey with the scenario's name and its
			// import of 7.
			ConfigKey configuration = Assert.IsType<ConfigKey>(model.Keys[model.Keys.Count - 1]);
			Assert.Equal(scenario.Name, configuration.Name);
			Assert.Equal(7, ((MixingNode)Node(model, "MIX1")).GetMixMassFlow(configuration), 6);
			// Scenarios go when the editor leaves scenario mode; the configuration stays.
			editor.CurrentEditMode = EditModes.Configuration;
			Assert.DoesNotContain(scenario, model.Keys.Cast<object>());
			Assert.Contains(configuration, model.Keys.Cast<object>());
			editor.ParentForm.Close();
		}

		private static void Extent(PlotterLine line, out double x0, out double x1, out double y0, out double y1)
		{
			// Starts from inverted bounds so that the line's extent replaces them.
			x0 = y0 = double.MaxValue;
			x1 = y1 = double.MinValue;
			line.Extent(ref x0, ref x1, ref y0, ref y1);
		}

		[Fact]
		public void SelectedDataAreKeptAsPlotViewsAndTrendedAgainstAnInput()
		{
			FlowsheetModel model = SolvedPlant();
			ParameterEditorCtrl editor = ShowEditor(model, EditModes.Configuration);
			editor.CurrentNode = Node(model, "ETHANEREC");
			Click(editor, "tssbPlots_ButtonClick");
			// Row 2, column 2 is ETHANEREC's mass flow on the first key, the datum to be kept.
			Grid(editor).CurrentCell = Grid(editor)[2, 2];
			Application.DoEvents();
			// Adding a plot view opens a modal AddPlotViewDlg; the timer polls every 50 ms, names
			// the view and presses OK from inside that dialog's loop.
			Timer answer = new Timer { Interval = 50 };
			answer.Tick += (sender, e) =>
			{
				foreach (Form open in Application.OpenForms)
					if (open is AddPlotViewDlg)
					{
						answer.Stop();
						((TextBox)Field(open, "tbName")).Text = "Recycle ethane";
						((Button)Field(open, "bOK")).PerformClick();
						break;
					}
			};
			answer.Start();
			Click(editor, "tsmiAddToPlotViews_Click");
			Assert.True(model.PublicPlots.ContainsKey("Recycle ethane"));
			// The view is offered on the plots menu and opens its own plot.
			Click(editor, "tssbPlots_DropDownOpening");
			ToolStripItem view = ((ToolStripSplitButton)Field(editor, "tssbPlots")).DropDownItems.Cast<ToolStripItem>().Single(item => item.Text == "Recycle ethane");
			// The clicked menu item is passed as sender, which tells the handler which view to
			// open.
			Click(editor, "standardPlotMenuItem_Click", view);
			// The view opens as its own form, titled with the view's name and with its plot
			// control as the first child.
			Form viewForm = Application.OpenForms.Cast<Form>().Single(open => open.Text == "Recycle ethane");
			ParamPlotsCtrl viewPlots = (ParamPlotsCtrl)viewForm.Controls[0];
			double x0, x1, y0, y1;
			Extent(((AxPlotContainer)Field(viewPlots.ScalarPlot, "pcPlot")).Graphs[0].Lines[0], out x0, out x1, out y0, out y1);
			double ethane = Flow(Node(model, "ETHANEREC"));
			Assert.Equal(ethane, y1, 6);
			viewForm.Close();

			// The recycle ethane trended over the import's default range of 4.5 to 5.5 t/h on the design
			// key; a configuration importing 5.5 t/h keeps its import.
			Click(editor, "tsbAdd_Click");
			// The added key gets an import of 5.5, while the design key keeps 5.
			model.CurrentKey = model.Keys[1];
			((MixingNode)Node(model, "MIX1")).MixMassFlow = 5.5;
			model.CurrentKey = model.DesignKey;
			Click(editor, "tsbTrendMode_Click");
			TrendCtrl trend = (TrendCtrl)Field(editor, "_rhControl");
			// The trend's input is the mixer's private import datum, set through the private
			// SetInputDatum1.
			object import = Field(Node(model, "MIX1"), "_mixMassFlowDatum");
			typeof(TrendCtrl).GetMethod("SetInputDatum1", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(trend, new[] { import });
			typeof(TrendCtrl).GetMethod("AddOutput", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(trend, new object[] { Node(model, "ETHANEREC").CalculatedFeedFlowRateDatum });
			Click(trend, "bGenerate_Click");
			TrendPlotCtrl trendPlot = (TrendPlotCtrl)Field(trend, "_plot");
			PlotterLine line = Assert.Single(Assert.Single(((AxPlotContainer)Field(trendPlot, "pcPlot")).Graphs).Lines);
			Extent(line, out x0, out x1, out y0, out y1);
			// The import runs from 4.5 to 5.5 around the design 5; each extra t/h adds 0.995 t/h
			// of recycle ethane, so y runs from ethane − 0.4975 to ethane + 0.4975.
			Assert.Equal(new[] { 4.5, 5.5 }, new[] { x0, x1 });
			Assert.Equal(ethane - 0.5 * 0.995, y0, 6);
			Assert.Equal(ethane + 0.5 * 0.995, y1, 6);
			// The input is put back and the plant solved as it was.
			Assert.Equal(5, ((MixingNode)Node(model, "MIX1")).MixMassFlow, 6);
			Assert.Equal(5.5, ((MixingNode)Node(model, "MIX1")).GetMixMassFlow(model.Keys[1]), 6);
			Assert.Equal(ethane, Flow(Node(model, "ETHANEREC")), 6);
			editor.ParentForm.Close();
		}

		[Fact]
		public void FurnacesAreSummarisedAndCompositionsCheckedAgainstTheLibraryAndTheSimulations()
		{
			FlowsheetModel model = SolvedPlant();
			ParameterEditorCtrl editor = ShowEditor(model, EditModes.Configuration);
			Click(editor, "furnaceSummaryPlotsToolStripMenuItem_Click");
			StarPlotForm star = OpenForm<StarPlotForm>();
			// There is one star-plot entry per furnace; element 3 of the first entry is 36, the
			// value set as F1's request flow.
			Assert.Equal(new[] { "F1", "F2" }, star.StarPlot.PlotList.Select(entry => (string)entry[0]));
			Assert.Equal(36.0, (double)star.StarPlot.PlotList[0][3], 6);
			star.Close();

			// Opening the drop-down fills the feed and furnace check menus, so it runs before
			// their items are read.
			Click(editor, "toolStripDropDownButton1_DropDownOpening");
			ToolStripMenuItem feeds = (ToolStripMenuItem)Field(editor, "feedCompositionCheckToolStripMenuItem");
			// The first feed item is passed as sender, so the check runs for that feed and opens a
			// CompareCompositionForm.
			Click(editor, "checkFeedButton_Click", feeds.DropDownItems[0]);
			Assert.Equal("Light naphtha (Naphtha)", Closest(OpenForm<CompareCompositionForm>()));
			ToolStripMenuItem furnaces = (ToolStripMenuItem)Field(editor, "furnaceCompositionCheckToolStripMenuItem");
			// The first furnace item's third sub-item starts the product check for F1.
			Click(editor, "tsmiCheckProduct_Click", ((ToolStripMenuItem)furnaces.DropDownItems[0]).DropDownItems[2]);
			// F1 cracks the light naphtha of the first simulation run at its inlet temperature.
			Assert.Equal("Light naphtha (2)", Closest(OpenForm<CompareCompositionForm>()));
			editor.ParentForm.Close();
		}

		[Fact]
		public void AValuePastedIntoTheGridSetsItsKeyOnly()
		{
			FlowsheetModel model = SolvedPlant();
			ParameterEditorCtrl editor = ShowEditor(model, EditModes.Configuration);
			Click(editor, "tsbAdd_Click");
			Click(editor, "tsbAdd_Click");
			editor.CurrentNode = Node(model, "MIX1");
			object datumEditor = Field(editor, "_editor");
			// ExpandContractAll is invoked once here so the mixer's nested mass-flow row is in the
			// grid; Last then takes the last row with that label.
			datumEditor.GetType().GetMethod("ExpandContractAll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(datumEditor, null);
			DataGridView grid = Grid(editor);
			DataGridViewRow flow = grid.Rows.Cast<DataGridViewRow>().Last(row => ((string)row.Cells[1].FormattedValue).EndsWith("Mass flow (t/h)"));
			// Column 2 is the design key and column 3 the first added key, Configuration 1.
			grid.CurrentCell = flow.Cells[3];
			Clipboard.SetText("7");
			// Ctrl+V is sent straight to the grid's private KeyDown handler, which takes the
			// clipboard's text.
			datumEditor.GetType().GetMethod("dgvDatums_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(datumEditor, new object[] { grid, new KeyEventArgs(Keys.Control | Keys.V) });
			MixingNode mixer = (MixingNode)Node(model, "MIX1");
			// Only the pasted key changes: 5 on the design key, 7 on Configuration 1, 5 on
			// Configuration 2.
			Assert.Equal(new[] { 5.0, 7.0, 5.0 }, model.Keys.Cast<object>().Select(key => mixer.GetMixMassFlow(key)));
			editor.ParentForm.Close();

			// Opened with the second configuration current, that key leads and each column shows its own key's value.
			model.CurrentKey = model.Keys[2];
			editor = ShowEditor(model, EditModes.Configuration);
			editor.CurrentNode = mixer;
			datumEditor = Field(editor, "_editor");
			datumEditor.GetType().GetMethod("ExpandContractAll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(datumEditor, null);
			grid = Grid(editor);
			Assert.Equal(new[] { "Configuration 2", "Configuration 1" }, Headings(grid));
			flow = grid.Rows.Cast<DataGridViewRow>().Last(row => ((string)row.Cells[1].FormattedValue).EndsWith("Mass flow (t/h)"));
			// Column 2 now shows Configuration 2's 5 and column 3 Configuration 1's 7.
			Assert.Equal(new[] { 5.0, 7.0 }, new[] { 2, 3 }.Select(i => double.Parse((string)flow.Cells[i].FormattedValue)));
			editor.ParentForm.Close();
		}

		/// <summary>The best match after the reference, once the comparison has loaded.</summary>
		private static string Closest(CompareCompositionForm form)
		{
			ListView matches = (ListView)Field(form, "MatchList");
			// The match list fills after the form appears; this waits up to 100 × 20 ms, two
			// seconds, pumping messages each time.
			for (int i = 0; i < 100 && matches.Items.Count == 0; i++)
			{
				System.Threading.Thread.Sleep(20);
				Application.DoEvents();
			}
			// Item 0 is the reference, so item 1 is the closest match; a list still empty after
			// the wait throws here.
			string closest = matches.Items[1].SubItems[1].Text;
			form.Close();
			return closest;
		}
	}
}
