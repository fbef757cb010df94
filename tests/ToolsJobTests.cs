using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Database;
using BelneLia.Ethylene.Downstream.Bias;
using BelneLia.Ethylene.Furnace;
using Xunit;
using static BelneLia.Ethylene.Downstream.Tests.TestSupport;

namespace BelneLia.Ethylene.Downstream.Tests
{
	/// <summary>
	/// Execute tests, connection reports, the database, the bias editor
	/// and optimiser, and the library dialogs, on the shipped sample Test\cracker_1.flowsheet.xml
	/// (furnace bank Cracker-1, a mixer, a demethanizer and two products).
	/// </summary>
	public class ToolsJobTests
	{
		private static readonly string Folder = Path.GetDirectoryName(typeof(TestSelect).Assembly.Location);
		private static readonly string Sample = Path.Combine(Folder, "Test", "cracker_1.flowsheet.xml");

		private static object Call(object o, string name, params object[] args) =>
			(o as Type ?? o.GetType()).GetMethod(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(o is Type ? null : o, args);

		private static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

		private static void Click(object form, string handler) => Call(form, handler, form, EventArgs.Empty);

		/// <summary>The rows of a report page that hold another row.</summary>
		private static IEnumerable<XElement> RowsInRows(string page) => XDocument.Parse(page).Descendants("tr").Where(r => r.Descendants("tr").Any());

		/// <summary>Does <paramref name="act"/> on the next modal window once it is shown.</summary>
		private static void OnModal(Action<Form> act)
		{
			Timer timer = new Timer { Interval = 300 };
			timer.Tick += (s, e) =>
			{
				Form modal = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
				if (modal != null)
				{
					timer.Stop();
					act(modal);
				}
			};
			timer.Start();
		}

		/// <summary>The test form with the sample loaded as its Open menu loads it.</summary>
		private static DownstreamTestForm OpenSample()
		{
			DownstreamTestForm form = new DownstreamTestForm();
			form.Show();
			Application.DoEvents();
			((OpenFileDialog)Field(form, "openFileDialog")).FileName = Sample;
			DownstreamFlowsheet2Form flowsheet = (DownstreamFlowsheet2Form)Field(form, "downstreamFlowsheet2Form1");
			flowsheet.FlowsheetModel = null;
			form.FlowsheetModel.Load(Sample);
			flowsheet.FlowsheetModel = form.FlowsheetModel;
			return form;
		}

		[Fact]
		public void ExecuteTestsWritesEachReportAndTheIndexAndComparesWithTheReference()
		{
			// A model that fails to load; its reference copy gets it checked, and it runs before the sample.
			string[] broken = { Path.Combine(Folder, "Test", "cracker_0.flowsheet.xml"), Path.Combine(Folder, "Test", "Reference", "cracker_0.flowsheet.xml") };
			foreach (string file in broken)
				File.WriteAllText(file, "not a flowsheet");
			List<string> errors;
			try
			{
				errors = TestSelect.DoTestWithErrors("cracker");
			}
			finally
			{
				foreach (string file in broken)
					File.Delete(file);
			}
			string test = Path.Combine(Folder, "Test");
			Assert.DoesNotContain(errors, e => e.EndsWith("processing Cracker 1") || e == "No tests executed.");
			foreach (string output in new[] { ".png", ".Plant.Simulate.html", ".Plant.Check.html", ".Orion connections.html", ".Equations.Xslp.html", ".Equations.Algebraic.txt", ".Solution.html", ".save.xml", ".mps", ".xslp", ".pims.xlp", ".difference.html" })
				Assert.True(File.Exists(Path.Combine(test, "cracker_1" + output)), output);
			string index = File.ReadAllText(Path.Combine(test, "Index.html"));
			Assert.Contains("href=\"cracker_1.Solution.html\"", index);
			// The reports kept in Test\Reference are met again; only the persistence check may differ.
			string differences = File.ReadAllText(Path.Combine(test, "cracker_1.difference.html"));
			foreach (string report in new[] { "Simulate", "Check", "Connections" })
				Assert.DoesNotContain("<h2>" + report + "</h2>", differences);
			// The model that failed is listed under Errors, and the sample's row in the index is not inside the failed model's row.
			Assert.Contains(errors, e => e.EndsWith("processing Cracker 0"));
			Assert.Contains("processing Cracker 0", index);
			Assert.Empty(RowsInRows(index));
		}

		[Fact]
		public void DifferencesCountChangedTextButNotMarkupOrBlankLines()
		{
			string folder = Path.Combine(Path.GetTempPath(), "Diff" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Func<string, string, int> diff = (produced, reference) =>
			{
				File.WriteAllText(Path.Combine(folder, "a.html"), produced);
				File.WriteAllText(Path.Combine(folder, "b.html"), reference);
				Report report = new Report();
				report.DocumentBegin("Differences");
				return (int)Call(typeof(TestSelect), "Diff", "t", Path.Combine(folder, "a.html"), Path.Combine(folder, "b.html"), report);
			};
			Assert.Equal(0, diff("<p>one</p>\n<p>two</p>", "<p class=\"x\">one</p>\n<b>two</b>"));
			Assert.Equal(0, diff("one\n\ntwo", "one\n   \ntwo"));
			Assert.Equal(1, diff("one\nthree\nfour", "one\ntwo\nfour"));
			Assert.Equal(1, diff("one\nfour", "one\ntwo\nfour"));
			// A produced file without its reference copy counts no difference.
			File.Delete(Path.Combine(folder, "b.html"));
			Report none = new Report();
			none.DocumentBegin("Differences");
			Assert.Equal(0, (int)Call(typeof(TestSelect), "Diff", "t", Path.Combine(folder, "a.html"), Path.Combine(folder, "b.html"), none));
		}

		[Fact]
		public void ConnectionReportsAndTheNodeEditorThroughTheAdaptor()
		{
			using (DownstreamTestForm form = OpenSample())
			{
				string orion = NewReport(() => Click(form, "orionReportToolStripMenuItem_Click"));
				Assert.Contains("Schedulable values", orion);
				Assert.Contains("NAPHTHA", orion);
				// Each unit's row stands on its own below the table's header row.
				Assert.Empty(RowsInRows(orion));

				string connections = NewReport(() => Click(form, "displayconnectionToolStripMenuItem_Click"));
				Assert.Contains("cracker_1.flowsheet", connections);
				Assert.Contains("S05A&gt;<b>COL1</b>&gt;FUELGAS,C2PLUS", connections);

				DownstreamFlowsheet2Form flowsheet = (DownstreamFlowsheet2Form)Field(form, "downstreamFlowsheet2Form1");
				flowsheet.SelectedEquipment = form.FlowsheetModel.FindEquipmentName("COL1");
				string shown = null;
				OnModal(f => { shown = f.GetType().Name + ":" + string.Join(",", All(f).Select(c => c.Text)); f.Close(); });
				Click(form, "tsmiDisplayNodeEditor_Click");
				Assert.StartsWith("PropertyDlg:", shown);
				Assert.Contains("COL1", shown);
			}
		}

		[Fact]
		public void PlantAndFurnaceBanksUploadAndThePlantLoadsBack()
		{
			using (DownstreamTestForm form = OpenSample())
			{
				FlowsheetModel model = form.FlowsheetModel;
				model.Root.Name = "CRACKER-" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
				OnModal(f => f.DialogResult = DialogResult.OK);
				Click(form, "toolStripMenuItemUploadPlant_Click");
				// The plant goes in under its root's name.
				Assert.Contains(model.Root.Name, XDocument.Load(Path.Combine(DBSupport.OrionDB, "Plants.xml")).Root.Elements("plant").Select(p => (string)p.Attribute("name")));
				FlowsheetModel loaded = new FlowsheetModel(DBSupport.Log, null);
				loaded.LoadFromDB(model.Root.Name);
				Assert.Equal(new[] { "FUELGAS", "C2PLUS" }, loaded.FindEquipmentName("COL1").Downstream.Select(n => n.Name));
				Assert.Equal(model.FindEquipmentName("FUELGAS").CalculatedFeedFlowRateDatum.CurrentValue, loaded.FindEquipmentName("FUELGAS").CalculatedFeedFlowRateDatum.CurrentValue);

				string banks = Path.Combine(DBSupport.OrionDB, "FurnaceBanks.xml");
				File.SetLastWriteTimeUtc(banks, DateTime.UtcNow.AddDays(-1));
				Click(form, "tsmiUploadFurnaceBank_Click");
				Assert.True(File.GetLastWriteTimeUtc(banks) > DateTime.UtcNow.AddHours(-1));
				Assert.Contains("Cracker-1", XDocument.Load(banks).Root.Elements("furnaceBank").Select(b => (string)b.Attribute("name")));
			}
		}

		[Fact]
		public void BiasEditorWritesEditedBiasesAndTheOptimiserMovesThemTowardsTheTargets()
		{
			using (BiasEditor editor = new BiasEditor())
			{
				FlowsheetModel model = new FlowsheetModel(DBSupport.Log, null);
				model.Load(Sample);
				editor.SetFlowsheetModel(model);
				Assert.Equal(new[] { "F1 : COT", "F1 : SteamHydrocarbon", "F1 : TubeMetalTemperature", "F1 : COTemp", "F2 : COT" }, editor.Biases.Take(5).Select(b => b.GetName()));
				BiasEditor.BiasParam cot = editor.Biases[0];

				using (BiasOptimise wizard = new BiasOptimise())
				{
					wizard.SetInfo(editor);
					((CheckedListBox)Field(wizard, "biasCheckedListBox")).SetItemChecked(0, true);
					TreeView outputs = (TreeView)Field(wizard, "outputTree");
					outputs.SelectedNode = outputs.Nodes.Cast<TreeNode>().Single(n => n.Text == "FUELGAS").Nodes[0];
					Click(wizard, "addTargetButton_Click");
					((CheckedListBox)Field(wizard, "caseCheckedListBox")).SetItemChecked(0, true);
					Click(wizard, "updateValuesButton_Click");
					DataGridViewRow row = ((DataGridView)Field(wizard, "targetGridView")).Rows[0];
					double actual = double.Parse(row.Cells[3].Value.ToString());
					// A word typed as the target is refused: the row shows why and the cell keeps its number.
					DataGridView grid = row.DataGridView;
					object target = row.Cells[4].Value;
					grid.CurrentCell = row.Cells[4];
					Assert.True(grid.BeginEdit(true));
					grid.EditingControl.Text = "more";
					Assert.False(grid.EndEdit());
					Assert.Equal("Enter a number.", row.ErrorText);
					grid.CancelEdit();
					Assert.Equal(target, row.Cells[4].Value);
					// A fuel gas target a little above the case's value: the furnace's control bias goes up.
					row.Cells[4].Value = (actual * 1.01).ToString();
					// On the options page Finish waits for an accepted optimisation, which then shows the completion page with Finish enabled.
					wizard.Show();
					Application.DoEvents();
					TabControl pages = (TabControl)Field(wizard, "tabControl");
					Button finish = (Button)Field(wizard, "buttonFinish");
					pages.SelectedTab = (TabPage)Field(wizard, "tpOptions");
					Application.DoEvents();
					Assert.False(finish.Enabled);
					Click(wizard, "optimiseButton_Click");
					Assert.Same(Field(wizard, "tpOptimisationComplete"), pages.SelectedTab);
					Assert.True(finish.Enabled);
				}
				// The optimised bias is shown in the editor; the furnace keeps its bias until OK.
				double optimised = cot.GetCellValue();
				Assert.True(optimised > 0 && optimised <= cot.Function.Maximum * 0.2, optimised.ToString());
				Assert.Equal(0, cot.GetValue());

				editor.DialogResult = DialogResult.OK;
				Call(editor, "BiasEditor_FormClosing", editor, new FormClosingEventArgs(CloseReason.UserClosing, false));
				Assert.Equal(optimised, cot.GetValue(), 6);
				Assert.True(model.IsDirty);
			}
		}

		[Fact]
		public void FeedstockImporterReturnsALibraryFeedstockOrASimulationResult()
		{
			OnModal(f =>
			{
				ListView feeds = (ListView)Field(f, "lvFeedstocks");
				feeds.Items.Cast<ListViewItem>().Single(i => i.Text == "Light naphtha").Selected = true;
				Click(f, "bImportFeedstock_Click");
			});
			CompositionDataCollection naphtha = FeedstockImporter.DisplayDialog(null);
			// Library fractions are percent: divided by 100 and not renormalised.
			Assert.Equal(0.18, naphtha[ComponentList.SpyroList.GetComponentByName("NC5H12").CompositionIndex - 1], 9);

			OnModal(f =>
			{
				ComboBox types = (ComboBox)Field(f, "cbFurnaceType");
				types.SelectedIndex = types.Items.Cast<FurnaceType>().ToList().FindIndex(t => t.Name == "SC-2 Gas");
				((CheckBox)Field(f, "cbIncludeSteam")).Checked = true;
				Click(f, "bImportResult_Click");
			});
			CompositionDataCollection overall = FeedstockImporter.DisplayDialog(null);
			// The overall yields with the mean steam ratio added to the water, normalised to 1.
			Assert.Equal(1.0, Enumerable.Range(0, overall.Count).Sum(i => overall[i]), 9);
			Assert.True(overall[ComponentList.SpyroList.GetComponentByName("H2O").CompositionIndex - 1] > 0.2);

			OnModal(f => ((Button)Field(f, "bCancel")).PerformClick());
			Assert.Null(FeedstockImporter.DisplayDialog(null));
		}

		[Fact]
		public void ComponentSelectorReturnsTheSelectedComponentAndNullOnCancelOrClear()
		{
			OnModal(f =>
			{
				((ComponentSelectorCtrl)Field(f, "componentSelectorCtrl1")).SelectedComponent = ComponentList.SpyroList.GetComponentByName("C2H4");
				Click(f, "componentSelectorCtrl1_DoubleClick");
			});
			Assert.Equal("C2H4", ComponentSelectorDlg.DisplayDialog(null).Component);

			OnModal(f =>
			{
				((ComponentSelectorCtrl)Field(f, "componentSelectorCtrl1")).SelectedComponent = ComponentList.SpyroList.GetComponentByName("C2H4");
				((Button)Field(f, "bCancel")).PerformClick();
			});
			Assert.Null(ComponentSelectorDlg.DisplayDialog(null));
		}
	}
}
