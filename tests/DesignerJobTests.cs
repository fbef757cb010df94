/*
 * Drives the designer window the way a user would, by calling its private menu, toolbar and event
 * handlers through reflection rather than through the mouse. Click runs one handler and then lets
 * pending window messages run. Answer has to be called before any Click that opens modal dialogs,
 * because that Click does not return until the dialogs close, and a timer on the UI thread presses
 * their buttons in the meantime. Pick and BuildEveryNode grow a plant by replacing placeholder
 * nodes. The tests then check the model tree, the selection, the picture and the files the window
 * writes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using Xunit;
using static BelneLia.Ethylene.Downstream.Tests.TestSupport;

namespace BelneLia.Ethylene.Downstream.Tests
{
	/// <summary>
	/// The designer window (DownstreamTestForm hosting DownstreamFlowsheet2Form): start and close, load and save,
	/// a furnace bank, editing the flowsheet, selecting with a click, the picture, status messages, recycle
	/// fractions and help, driven through its own menu handlers, the way its menus and toolbar run them.
	/// </summary>
	public class DesignerJobTests
	{
		/// <summary>Runs a menu or button handler as its Click does.</summary>
		private static void Click(object owner, string handler, object sender = null)
		{
			// Invoke wraps any exception thrown by the handler in TargetInvocationException, so
			// the handler's own exception is rethrown and tests see the real failure.
			try
			{
				// Handlers are private instance methods taking (sender, EventArgs). If the handler
				// name is misspelt, GetMethod returns null and the call fails with
				// NullReferenceException instead of inside the handler.
				owner.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, new[] { sender, EventArgs.Empty });
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
			// Lets queued messages such as repaints and posted calls run before the caller asserts
			// on the window.
			Application.DoEvents();
		}

		/// <summary>Answers the next modal dialogs in turn, pressing their accept ("ok") or cancel button.</summary>
		private static void Answer(params string[] buttons)
		{
			// A Windows Forms timer ticks on the UI thread, and a modal dialog's message loop
			// keeps pumping those ticks while ShowDialog blocks the Click that opened it.
			Timer timer = new Timer { Interval = 300 };
			// Index of the next button to press, shared by all ticks of this timer.
			int next = 0;
			// Each tick presses at most one dialog and does nothing when no modal form is open.
			// With Answer("ok", "ok"), the first tick accepts the file dialog and a later tick
			// accepts the message that follows it.
			timer.Tick += (s, e) =>
			{
				// The ToList snapshot keeps the enumeration unaffected when the pressed button
				// closes its dialog and removes it from OpenForms.
				foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
				{
					(buttons[next++] == "ok" ? dialog.AcceptButton : dialog.CancelButton).PerformClick();
					break;
				}
				// Once every listed button has been pressed, the timer is disposed so that it
				// cannot answer dialogs opened later in the test.
				if (next == buttons.Length)
				{
					timer.Dispose();
				}
			};
			timer.Start();
		}

		/// <summary>Starts the designer window as Program.Main does and waits for it to be shown.</summary>
		private static DownstreamTestForm Start(out DownstreamFlowsheet2Form flowsheet)
		{
			DownstreamTestForm form = new DownstreamTestForm();
			// Show followed by DoEvents lets the form's load handlers build the initial plant
			// before the test reads it.
			form.Show();
			Application.DoEvents();
			flowsheet = (DownstreamFlowsheet2Form)Field(form, "downstreamFlowsheet2Form1");
			return form;
		}

		/// <summary>Selects a node and picks a toolbar item on it.</summary>
		private static EquipmentNodeBase Pick(DownstreamFlowsheet2Form flowsheet, EquipmentNodeBase node, string handler)
		{
			// The upstream node and the outlet index are captured before the click, because the
			// handler replaces the node. The result is whatever now sits in that slot: picking a
			// mixer on Root.Downstream[0] returns the new MixingNode at Root.Downstream[0].
			EquipmentNodeBase upstream = node.Upstream;
			int stream = node.MyStreamNumber;
			flowsheet.SelectedEquipment = node;
			Click(flowsheet, handler);
			return upstream.Downstream[stream];
		}

		/// <summary>A new file in a folder of its own, so that the file dialogs list only a few files.</summary>
		private static string TempFile(string name)
		{
			// Each call creates a new folder named by a 32-digit GUID (the "N" format), so
			// repeated runs never reuse a file.
			return Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName, name);
		}

		/// <summary>
		/// Gives type:name pairs in the model's enumeration order, so two equal strings mean the
		/// same nodes with the same names in the same order.
		/// </summary>
		private static string Tree(FlowsheetModel model)
		{
			return string.Join(",", model.Cast<EquipmentNodeBase>().Select(n => n.GetType().Name + ":" + n.Name));
		}

		/// <summary>
		/// Fills the placeholders of a new plant with every node type of the toolbar: each item replaces the first
		/// placeholder left, so units with several outlets leave more placeholders for the next ones.
		/// </summary>
		private static void BuildEveryNode(DownstreamFlowsheet2Form flowsheet, FlowsheetModel model)
		{
			foreach (string handler in new[] { "tsmiMixer_Click", "tsmiMultiMixer_Click", "tsmiCompressor_Click", "tsmiCooler_Click", "tsmiQuench_Click", "tsmiDryer_Click",
				"tsmiConstraint_Click", "multipleConstraintsToolStripMenuItem_Click", "costToolStripMenuItem_Click", "tsmiYieldAdjuster_Click", "tsmiMultiReactor_Click",
				"tsmiFedReactor_Click", "tsmiSplitter_Click", "tsmiImpurity_Click", "tsmiCH4_Click", "tsmiC2Splitter_Click", "tsmiMultistreamSplitter_Click", "tsmiGeneral_Click",
				"tsmiGenericProduct_Click", "tsmiInternalStream_Click", "tsmiInternalRecycle_Click" })
			{
				Pick(flowsheet, model.Cast<EquipmentNodeBase>().First(n => n is ToDoNode), handler);
			}
		}

		[Fact]
		public void StartOpensANewPlantAndClosingAsksForConfirmation()
		{
			DownstreamTestForm form = Start(out DownstreamFlowsheet2Form flowsheet);
			FlowsheetModel model = form.FlowsheetModel;
			// A new plant has exactly one node under the root, and it is a placeholder.
			EquipmentNodeBase placeholder = model.Root.Downstream.Single();
			Assert.IsType<ToDoNode>(placeholder);
			Assert.NotNull(flowsheet.Flowsheet.Bitmap);
			ToolStripComboBox errors = (ToolStripComboBox)Field(flowsheet, "tscbErrors");
			// The unassigned placeholder is listed as an error, and the list always ends with the
			// More entry.
			Assert.Contains(errors.Items.OfType<ErrorItem>(), e => e.Item == placeholder && e.Type == MessageType.Error);
			Assert.Same(Resources.More, errors.Items[errors.Items.Count - 1]);

			// Cancelling the close confirmation must leave the window open. Accepting it disposes
			// the window and clears its model.
			Answer("cancel");
			Click(form, "bClose_Click");
			Assert.True(form.Visible);
			Answer("ok");
			Click(form, "bClose_Click");
			Assert.True(form.IsDisposed);
			Assert.Null(form.FlowsheetModel);
		}

		[Fact]
		public void SavedAndExportedFlowsheetsLoadAndImportAgain()
		{
			using (DownstreamTestForm form = Start(out DownstreamFlowsheet2Form flowsheet))
			{
				FlowsheetModel model = form.FlowsheetModel;
				// Accepts the bank dialog so that the tree built below has feeds and furnaces.
				Answer("ok");
				Click(flowsheet, "associateFurnaceBankToolStripMenuItem_Click");
				BuildEveryNode(flowsheet, model);
				string tree = Tree(model);

				// Saving goes through the form's dialog and exporting goes through the flowsheet
				// control's own dialog, so both paths are covered.
				string saved = TempFile("plant.flowsheet.xml"), exported = TempFile("export.flowsheet.xml");
				((SaveFileDialog)Field(form, "saveFileDialog")).FileName = saved;
				Answer("ok");
				Click(form, "saveButton_Click");
				((SaveFileDialog)Field(flowsheet, "saveFileDialog")).FileName = exported;
				Answer("ok");
				Click(flowsheet, "exportToFileToolStripMenuItem_Click");

				// Cutting the first branch changes the model, so the load that follows has to
				// restore the saved tree.
				Pick(flowsheet, model.Root.Downstream[0], "tsmiCutBranch_Click");
				Answer("ok");
				Click(form, "loadButton_Click");
				Assert.Equal(tree, Tree(model));
				// GetFileNameWithoutExtension removes only ".xml", so the title is expected to end
				// with " - plant.flowsheet".
				Assert.EndsWith(" - " + Path.GetFileNameWithoutExtension(saved), form.Text);
				Assert.True(model.Root.IsValidSubFlowsheet);

				// A file of another version is refused with a message, and the plant shown stays.
				string old = TempFile("old.flowsheet.xml");
				// Copies the sample flowsheet that sits next to the test assembly, with its
				// version attribute changed from 2 to 1.
				File.WriteAllText(old, File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(TestSelect).Assembly.Location), "Test", "cracker_1.flowsheet.xml")).Replace("<flowsheet version=\"2\"", "<flowsheet version=\"1\""));
				((OpenFileDialog)Field(form, "openFileDialog")).FileName = old;
				// Two dialogs are answered here: the open dialog, then the message refusing the
				// file.
				Answer("ok", "ok");
				Click(form, "loadButton_Click");
				Assert.Equal(tree, Tree(model));

				Pick(flowsheet, model.Root.Downstream[0], "tsmiCutBranch_Click");
				((OpenFileDialog)Field(flowsheet, "openFileDialog")).FileName = exported;
				Answer("ok");
				Click(flowsheet, "importFromFileToolStripMenuItem_Click");
				Assert.Equal(tree, Tree(model));
				// After the import, the control still shows the model's own root object.
				Assert.Same(model.Root, flowsheet.Flowsheet.Root);
			}
		}

		[Fact]
		public void AssociatingABankBuildsItsFeedsAndFurnacesAndReselectingKeepsTheirState()
		{
			using (DownstreamTestForm form = Start(out DownstreamFlowsheet2Form flowsheet))
			{
				FlowsheetModel model = form.FlowsheetModel;
				// Cancelling the bank dialog attaches nothing, and the plant stays invalid.
				Answer("cancel");
				Click(flowsheet, "associateFurnaceBankToolStripMenuItem_Click");
				Assert.False(model.Root.IsValidSubFlowsheet);

				Answer("ok");
				Click(flowsheet, "associateFurnaceBankToolStripMenuItem_Click");
				// The bank brings feeds and furnaces in the order given here, plus a manifold, and
				// leaves one placeholder below the root.
				Assert.Equal("NAPHTHA,ETHANE", string.Join(",", model.Root.FeedNodes.Select(n => n.Name)));
				Assert.Equal("F1,F2", string.Join(",", model.Root.FurnaceNodes.Select(n => n.Name)));
				Assert.NotNull(model.Root.ManifoldNode);
				Assert.IsType<ToDoNode>(model.Root.Downstream.Single());

				((FeedStreamNode)model.Root.FeedNodes[0]).MinimumFlow.CurrentValue = 12;
				Click(form, "toolStripMenuItem2_Click");
				Assert.True(model.Root.IsValidSubFlowsheet);
				Assert.Equal(12, ((FeedStreamNode)model.Root.FeedNodes[0]).MinimumFlow.CurrentValue);
			}
		}

		[Fact]
		public void ToolbarItemsReplaceTheSelectedNode()
		{
			using (DownstreamTestForm form = Start(out DownstreamFlowsheet2Form flowsheet))
			{
				FlowsheetModel model = form.FlowsheetModel;
				var items = new (string Handler, Type Node)[] {
					("tsmiGeneral_Click", typeof(VariableSplitNode)), ("tsmiImpurity_Click", typeof(ImpuritySplitterNode)), ("tsmiCH4_Click", typeof(DemethanizerNode)),
					("tsmiC2H6_Click", typeof(DeethanizerNode)), ("tsmiC3H8_Click", typeof(DepropanizerNode)), ("tsmiC4H10_Click", typeof(DebutanizerNode)),
					("tsmiH2CH4Splitter_Click", typeof(H2SplitterNode)), ("tsmiC2Splitter_Click", typeof(C2SplitterNode)), ("tsmiC3Splitter_Click", typeof(C3SplitterNode)),
					("tsmiGasolineSplitter_Click", typeof(GasolineSplitterNode)), ("tsmiAcidGasSeparator_Click", typeof(AcidGasSplitterNode)), ("tsmiDryer_Click", typeof(DryerNode)),
					("tsmiQuench_Click", typeof(QuenchNode)), ("tsmiMixer_Click", typeof(MixingNode)), ("tsmiMultiMixer_Click", typeof(MultiMixerNode)),
					("tsmiSplitter_Click", typeof(StreamSplitNode)), ("tsmiMultistreamSplitter_Click", typeof(MultiStreamSplitNode)), ("tsmiMultiReactor_Click", typeof(MultiReactorNode)),
					("tsmiFedReactor_Click", typeof(FedMultiReactorNode)), ("tsmiYieldAdjuster_Click", typeof(YieldNode)), ("tsmiCompressor_Click", typeof(CompressorNode)),
					("tsmiCooler_Click", typeof(CoolerNode)), ("tsmiConstraint_Click", typeof(ConstraintNode)), ("multipleConstraintsToolStripMenuItem_Click", typeof(MultiConstraintNode)),
					("costToolStripMenuItem_Click", typeof(CostNode)), ("tsmiGenericProduct_Click", typeof(ProductNode)), ("tsmiInternalStream_Click", typeof(InternalStreamNode)),
					("tsmiInternalRecycle_Click", typeof(InternalRecycleNode)) };
				foreach (var item in items)
				{
					// Each item replaces whatever the previous item left at Root.Downstream[0], so
					// this loop also covers replacing units as well as placeholders.
					EquipmentNodeBase node = Pick(flowsheet, model.Root.Downstream[0], item.Handler);
					Assert.IsType(item.Node, node);
					Assert.Same(node, flowsheet.SelectedEquipment);
					// A unit with several outlets still has only one node above it in the root's
					// list.
					Assert.Single(model.Root.Downstream);
					// a new stream is named with its own type's prefix
					if (node is InternalStreamNodeBase)
						Assert.Equal(node.DefaultNamePrefix + "1", node.Name);
				}
			}
		}

		[Fact]
		public void BranchesAreInsertedCutPastedMovedAndDeleted()
		{
			using (DownstreamTestForm form = Start(out DownstreamFlowsheet2Form flowsheet))
			{
				FlowsheetModel model = form.FlowsheetModel;
				// Builds a splitter whose outlet 0 holds a product and outlet 1 holds a mixer.
				EquipmentNodeBase splitter = Pick(flowsheet, model.Root.Downstream[0], "tsmiSplitter_Click");
				EquipmentNodeBase product = Pick(flowsheet, splitter.Downstream[0], "tsmiGenericProduct_Click");
				EquipmentNodeBase mixer = Pick(flowsheet, splitter.Downstream[1], "tsmiMixer_Click");

				EquipmentNodeBase inserted = Pick(flowsheet, mixer, "tsmiInsertUpstream_Click");
				Assert.IsType<ToDo2Node>(inserted);
				Assert.Same(mixer, inserted.Downstream[0]);

				// Up swaps the inserted branch from outlet 1 to outlet 0, and Down swaps it back.
				Pick(flowsheet, inserted, "tsmiUp_Click");
				Assert.Same(inserted, splitter.Downstream[0]);
				Assert.Same(product, splitter.Downstream[1]);
				Pick(flowsheet, inserted, "tsmiDown_Click");
				Assert.Same(product, splitter.Downstream[0]);

				// Cutting leaves a placeholder at outlet 1. Deleting the product leaves one at
				// outlet 0, which the paste then fills with the cut branch, the mixer still under
				// it.
				EquipmentNodeBase cutPlace = Pick(flowsheet, inserted, "tsmiCutBranch_Click");
				Assert.IsType<ToDoNode>(cutPlace);
				Pick(flowsheet, product, "tsmiDeleteBranch_Click");
				Assert.IsType<ToDoNode>(splitter.Downstream[0]);
				Assert.Same(inserted, Pick(flowsheet, splitter.Downstream[0], "tsmiPaste_Click"));
				Assert.Same(mixer, inserted.Downstream[0]);

				// A unit with a downstream branch asks which node takes its place: the first choice deletes the whole branch.
				Answer("ok");
				// Runs on the current selection, the pasted node, whose branch holds the mixer.
				Click(flowsheet, "tsmiDeleteBranch_Click");
				Assert.IsType<ToDoNode>(splitter.Downstream[0]);
				Assert.DoesNotContain(model.Cast<EquipmentNodeBase>(), n => n == mixer);
			}
		}

		[Fact]
		public void PictureIsCopiedRedrawnInEachStyleAndUnitsAreFound()
		{
			using (DownstreamTestForm form = Start(out DownstreamFlowsheet2Form flowsheet))
			{
				FlowsheetModel model = form.FlowsheetModel;
				Answer("ok");
				Click(flowsheet, "associateFurnaceBankToolStripMenuItem_Click");

				// Mono hands back no bitmap from the X clipboard, so the copy shows as the image format it holds.
				Clipboard.SetText("before");
				Click(flowsheet, "copyFlowsheetToolStripMenuItem_Click");
				Assert.True(Clipboard.ContainsImage());

				// Samples every seventh pixel in row order, index i mapping to (i % Width, i /
				// Width). At width 100, i = 707 reads pixel (7, 7). The ARGB values are joined
				// into one string for comparison.
				Func<string> picture = () => { Bitmap b = flowsheet.Flowsheet.Bitmap; return string.Concat(Enumerable.Range(0, b.Width * b.Height).Where(i => i % 7 == 0).Select(i => b.GetPixel(i % b.Width, i / b.Width).ToArgb())); };
				string normal = picture();
				Click(flowsheet, "plainToolStripMenuItem_Click");
				Assert.Equal(DrawMode.Plain, flowsheet.Flowsheet.DrawMode);
				Click(flowsheet, "orionToolStripMenuItem_Click");
				Assert.Equal(DrawMode.Orion, flowsheet.Flowsheet.DrawMode);
				Assert.NotEqual(normal, picture());
				Click(flowsheet, "normalToolStripMenuItem_Click");
				// Returning to Normal must redraw the same pixels as the first picture.
				Assert.Equal(normal, picture());

				ToolStripComboBox find = (ToolStripComboBox)Field(flowsheet, "selectStripDropDownButton");
				// The two opening handlers fill the find list. It lists every unit of the banked
				// plant by name.
				Click(flowsheet, "tsddbView_DropDownOpening");
				Click(flowsheet, "selectStripDropDownButton_DropDownOpening");
				Assert.Equal("CRACKER-1,ETHANE,F1,F2,MAN,NAPHTHA,TBR1", string.Join(",", find.Items.Cast<EquipmentNodeBase>().Select(n => n.Name)));
				// Choosing a unit from the find list while in Orion mode selects it and puts the
				// drawing back to Normal.
				Click(flowsheet, "orionToolStripMenuItem_Click");
				find.SelectedIndex = 2;
				Assert.Equal("F1", flowsheet.SelectedEquipment.Name);
				Assert.Equal(DrawMode.Normal, flowsheet.Flowsheet.DrawMode);
			}
		}

		[Fact]
		public void AClickOnAStraightStreamSelectsIt()
		{
			using (DownstreamTestForm form = Start(out DownstreamFlowsheet2Form flowsheet))
			{
				Answer("ok");
				Click(flowsheet, "associateFurnaceBankToolStripMenuItem_Click");
				// Each drawn path is mapped to the stream it draws. A path at most 3 pixels high
				// is a horizontal line.
				StreamDrawDictionary streams = (StreamDrawDictionary)Field(flowsheet.Flowsheet, "_drawnStreams");
				GraphicsPath straight = streams.Keys.First(path => path.GetBounds().Height <= 3);
				RectangleF line = straight.GetBounds();
				typeof(FlowsheetControl).GetMethod("OnFlowsheetClick", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(flowsheet.Flowsheet, new object[] { Point.Round(new PointF(line.X + line.Width / 2, line.Y + line.Height / 2 + 1)) });
				// A stream that carries a feed selects that feed, and any other stream selects
				// itself.
				Assert.Same(streams[straight].EquipmentFeedStream ?? streams[straight], flowsheet.SelectedEquipment);
			}
		}

		[Fact]
		public void MoreInTheErrorsListOpensTheStatusMessages()
		{
			using (DownstreamTestForm form = Start(out DownstreamFlowsheet2Form flowsheet))
			{
				ToolStripComboBox errors = (ToolStripComboBox)Field(flowsheet, "tscbErrors");
				// The only error tied to a node in a new plant is the unassigned placeholder.
				ErrorItem unassigned = errors.Items.OfType<ErrorItem>().Single(e => e.Item != null);
				errors.SelectedItem = unassigned;
				Assert.Same(unassigned.Item, flowsheet.SelectedEquipment);
				// Choosing More opens the status window, which lists every error in the
				// flowsheet's list.
				errors.SelectedItem = Resources.More;
				PlantStatusForm status = Application.OpenForms.OfType<PlantStatusForm>().Single();
				ListView messages = (ListView)Field(status, "lvMessages");
				Assert.Equal(((ErrorCollection)Field(flowsheet, "_errorList")).Count, messages.Items.Count);

				// Clicking a message selects its unit on the flowsheet.
				flowsheet.SelectedEquipment = null;
				messages.Items.Cast<ListViewItem>().Single(i => ((ErrorItem)i.Tag).Item == unassigned.Item).Selected = true;
				Click(status, "lvMessages_Click");
				Assert.Same(unassigned.Item, flowsheet.SelectedEquipment);
				status.Close();
			}
		}

		[Fact]
		public void RecycleFractionsAreExportedAsSplitDefinitions()
		{
			using (DownstreamTestForm form = Start(out DownstreamFlowsheet2Form flowsheet))
			{
				FlowsheetModel model = form.FlowsheetModel;
				// The recycle streams a furnace bank offers, as FurnaceWrapper.LoadRecycleStreams lists them.
				model.Recycles.Add("C2R", "Ethane recycle");
				StreamSplitNode splitter = (StreamSplitNode)Pick(flowsheet, model.Root.Downstream[0], "tsmiSplitter_Click");
				splitter.SplitterType = SplitType.FixedFraction;
				splitter.SplitFraction = 0.25;
				Pick(flowsheet, splitter.Downstream[1], "tsmiGenericProduct_Click");
				// Outlet 0 stays a placeholder and is selected, so the recycle item below is
				// applied to it.
				flowsheet.SelectedEquipment = splitter.Downstream[0];
				ToolStripDropDownButton streams = (ToolStripDropDownButton)Field(flowsheet, "tsddbRecycle");
				// The recycle item is the last entry of the drop-down, labelled "name :
				// description".
				ToolStripItem recycleItem = streams.DropDownItems[streams.DropDownItems.Count - 1];
				Assert.Equal("C2R : Ethane recycle", recycleItem.Text);
				recycleItem.PerformClick();
				Assert.IsType<RecycleNode>(splitter.Downstream[0]);
				// Tells the window the plant changed before exporting, so the export sees the new
				// RecycleNode.
				flowsheet.FlowsheetChanged();

				string file = TempFile("recycle.SplitDefinitions.xml");
				((SaveFileDialog)Field(flowsheet, "saveRecycleDialog")).FileName = file;
				Answer("ok");
				Click(flowsheet, "tsmiExportRecycleFractions_Click");
				// One splitDefinition named after the recycle, with one split for each SPYRO
				// component. Each split holds the splitter's fraction of 0.25, checked to 9
				// decimal places.
				XElement definition = XDocument.Load(file).Root.Elements("splitDefinition").Single();
				Assert.Equal("C2R", (string)definition.Attribute("name"));
				Assert.Equal(ComponentList.SpyroList.Components.Count, definition.Elements("split").Count());
				Assert.All(definition.Elements("split"), s => Assert.Equal(0.25, (double)s.Attribute("value"), 9));
			}
		}
	
		[Fact]
		public void HelpButtonAsksForThePlantDesignTopic()
		{
			using (DownstreamTestForm form = Start(out DownstreamFlowsheet2Form flowsheet))
			{
				string text = null;
				// A timer of its own, rather than Answer, so the message text can be read before
				// the box is closed.
				Timer timer = new Timer { Interval = 300 };
				timer.Tick += (s, e) =>
				{
					Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
					if (dialog != null)
					{
						text = (string)Field(dialog, "msgbox_text");
						dialog.AcceptButton.PerformClick();
						timer.Dispose();
					}
				};
				timer.Start();
				Click(flowsheet, "tsbHelp_Click");
				Assert.Contains("\"Plant_Design_Dialog\"", text);
			}
		}
	}
}
