/*
 * A modal dialog that produces a composition of weight fractions from one of three sources: a
 * fully characterised feedstock from the list, a simulation result for a chosen furnace type and
 * simulation case, or a feedstock edited in place. DisplayDialog fills the controls, shows the
 * form and returns _result, which stays null when the form is cancelled. Choosing a furnace type
 * fills the simulation combo. Choosing a case loads its results, turns each feedstock's run
 * outputs into percentages and caches them in _spyroResults, with an "Overall" average added. The
 * import handlers convert the chosen entry into fractions and close with OK.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Database;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Furnace;

namespace BelneLia.Ethylene.Downstream
{
	public class FeedstockImporter : Form
	{
		/// <summary>
		/// Keyed by the exact text shown in lbSimulationResults. Values are percentages by weight,
		/// and the whole cache is cleared whenever the furnace type or simulation changes.
		/// </summary>
		private Dictionary<string, CompositionDataCollection> _spyroResults =
			new Dictionary<string, CompositionDataCollection>();
		/// <summary>
		/// The value DisplayDialog returns. Only the import and full-edit handlers assign it.
		/// </summary>
		private CompositionDataCollection _result;
		/// <summary>
		/// Kept across clicks, so a second full edit reopens the feedstock from the earlier edit.
		/// </summary>
		private SRFeedstock _feedstock;

		private IContainer components;
		private GroupBox gbFeedstocks;
		private GroupBox gbSimulationResults;
		private ListView lvFeedstocks;
		private Button bImportFeedstock;
		private ComboBox cbFurnaceType;
		private Label lFurnaceType;
		private GroupBox gbFullEdit;
		private Button bImportResult;
		private Label lSimulationResults;
		private ListBox lbSimulationResults;
		private Button bFullEdit;
		private ColumnHeader cFeedType;
		private ColumnHeader cFeedstock;
		private Button bCancel;
		private CheckBox cbIncludeSteam;
		private ComboBox cbSimulation;
		private Label lSimulation;

		public FeedstockImporter()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Must run before ShowDialog. Only feedstocks with Full characterisation are listed, and
		/// each column grows to its widest text plus 12 pixels.
		/// </summary>
		public void PopulateControls()
		{
			foreach (FeedstockType ft in ECSupport.FeedstockTypeList)
			{
			    foreach (SRFeedstock feed in ft.Feedstocks)
			    {
			        if (feed.CharacterisationType == CharacterisationType.Full)
			        {

			            // Add to feedstock list

			            ListViewItem lvi = new ListViewItem(feed.Name);
			            // The import reads the full analysis back from this Tag.
			            lvi.Tag = feed;

			            int width = TextRenderer.MeasureText(feed.Name, lvFeedstocks.Font).Width + 12;
			            cFeedstock.Width = Math.Max(width, cFeedstock.Width);

			            ListViewItem.ListViewSubItem lvsi = new ListViewItem.ListViewSubItem(lvi, ft.Name);
			            lvi.SubItems.Add(lvsi);

			            lvFeedstocks.Items.Add(lvi);

			            width = TextRenderer.MeasureText(ft.Name, lvFeedstocks.Font).Width + 12;
			            cFeedType.Width = Math.Max(width, cFeedType.Width);
			        }
			    }
			}

			cbFurnaceType.DataSource = ECSupport.SimFurnaceTypeList;
			cbFurnaceType.DisplayMember = "Name";
			cbFurnaceType.ValueMember = "Name";

			UpdateButtons();
		}

		private void UpdateButtons()
		{
			bImportFeedstock.Enabled = lvFeedstocks.Items.Count > 0 && lvFeedstocks.SelectedItems.Count > 0;
			bImportResult.Enabled = lbSimulationResults.Items.Count > 0 && lbSimulationResults.SelectedItem != null;
			// Full edit needs the DLL file named in ECSupport to exist and an entry name to be
			// set.
			bFullEdit.Enabled = File.Exists(ECSupport.SpyroDllName) && !string.IsNullOrEmpty(ECSupport.SpyroEntryName);
		}

		private void cbFurnaceType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Clear things

			lbSimulationResults.Items.Clear();
			_spyroResults.Clear();

			// Without a selection or a database connection, the results list stays empty.
			if (cbFurnaceType.SelectedItem == null || !DBSupport.DBIsConnected)
			{
				return;
			}

			// Populate simulation cases

			FurnaceType selectedFurnaceType = (FurnaceType)cbFurnaceType.SelectedItem;
			if (selectedFurnaceType == null)
			{
				cbSimulation.DataSource = null;
			}
			else
			{
				cbSimulation.DataSource = selectedFurnaceType.SimulationCases;
			}

			cbSimulation.DisplayMember = "Name";
			cbSimulation.ValueMember = "Name";
		}

		private void cbSimulation_SelectedIndexChanged(object sender, EventArgs e)
		{
			SimulationChanged();
		}

		private void SimulationChanged()
		{
			FurnaceType furnaceType = (FurnaceType)cbFurnaceType.SelectedItem;
			SimulationCase simulationCase = (SimulationCase)cbSimulation.SelectedItem;

			lbSimulationResults.Items.Clear();
			_spyroResults.Clear();

			if (furnaceType != null && simulationCase != null)
			{
				using (new WaitCursor(this))
				{
					// Results are downloaded once and then kept on the case object. The progress
					// dialog is closed in finally, even when the download throws.
					if (simulationCase.SimulationResults == null)
					{
						try
						{
							OrionUIDatabase db = new OrionUIDatabase();
							db.Connect(DBSupport.OrionDB);
							DBProgressDialog.ShowDBProgressDialog(ParentForm, Resources.DownloadingFurnaceTypeSimulations);
							db.DownloadSimulationResults(simulationCase);
						}
						finally
						{
							DBProgressDialog.CloseProgressDialog();
						}
					}

					// These start at the opposite extremes so the first OK run sets both. If no
					// run is OK, the midpoint becomes (MaxValue + MinValue) / 2 = 0.
					double minSteam = Double.MaxValue;
					double maxSteam = Double.MinValue;
					double steam;

					CompositionDataCollection overallResult = new CompositionDataCollection();
					double overallTotal = 0;
					
					foreach (SimulationResult sr in simulationCase.SimulationResults)
					{
						// Only feedstocks marked OK contribute, and within them only runs whose
						// Result is OK.
						if (sr.GetAttributeValue("feedstockProcessed") == "OK")
						{
							CompositionDataCollection readF = new CompositionDataCollection();

							string name = sr.GetAttributeValue("feedstockName");

							double allF;
							double total = 0;

							foreach (SimulationRun sru in sr.Runs)
							{
								if (sru.Result == "OK")
								{
									steam = sru.GetOperatingParam("STEAM");
									minSteam = Math.Min(minSteam, steam);
									maxSteam = Math.Max(maxSteam, steam);

									foreach (ComponentEntry ce in ComponentList.SpyroList.Components)
									{
										allF = sru.GetOutputComposition(ce.Component);
										// CompositionIndex is 1-based. Outputs for the same
										// component are summed over all OK runs.
										readF[ce.CompositionIndex - 1] +=  allF;
										total += allF;
									}
								}
							}

							// A feedstock whose runs total zero is neither listed nor included in
							// Overall.
							if (total == 0)
							{
								continue;
							}

							for (int i = 0; i < readF.Count; i++)
							{
								// Each feedstock is scaled to 100 percent. For example, a
								// component at 50 out of a total of 250 becomes 20. Because each
								// feedstock adds 100 to overallTotal, the later division averages
								// the feedstocks equally.
								readF[i] *= 100 / total;
								overallResult[i] += readF[i];
								overallTotal += readF[i];
							}

							lbSimulationResults.Items.Add(name);
							// Dictionary.Add throws if two results share a feedstock name.
							_spyroResults.Add(name, readF);
						}
					}

					if (overallTotal > 0)
					{
						for (int i = 0; i < overallResult.Count; i++)
						{
							overallResult[i] *= 100 / overallTotal;
						}

						// Inserted at index 0, so the selection below picks Overall whenever it
						// exists.
						lbSimulationResults.Items.Insert(0, "Overall");
						_spyroResults.Add("Overall", overallResult);
					}
					
					steam = (minSteam + maxSteam) / 2;
					// The midpoint steam value is stored here for bImportResult_Click to add
					// later.
					cbIncludeSteam.Tag = steam;

					if (lbSimulationResults.Items.Count > 0)
					{
						lbSimulationResults.SelectedIndex = 0;
					}

					UpdateButtons();
				}
			}
		}

		private void bImportResult_Click(object sender, EventArgs e)
		{
			if (lbSimulationResults.SelectedItem != null)
			{
				string name = (string)lbSimulationResults.SelectedItem;
				CompositionDataCollection readF = _spyroResults[name];
				_result = new CompositionDataCollection();
				double total = 0;
				double steam = (double)cbIncludeSteam.Tag;
				// Converts the 1-based index of H2O to a position in the collection.
				int steamIndex = ComponentList.SpyroList.GetComponentByName("H2O").CompositionIndex - 1;

                // Simulation results are SPYRO composition, percentage by weight
                // For the feedstock, we will use ethylene composition, fraction by weight
                for (int i = 0; i < _result.Count; i++)
			    {
			        double allF = readF[i] / 100;
			        if (cbIncludeSteam.Checked && i == steamIndex)
			        {
			            // The steam value is added to the water fraction before normalising. For
			            // example, fractions totalling 1 plus a steam value of 0.5 give a total of
			            // 1.5, so every entry is then divided by 1.5.
			            allF += steam;
			        }
			        _result[i] = allF;
			        total += allF;
			    }

			    // Normalise
				if (total > 0)
				{
					for (int i = 0; i < _result.Count; i++)
					{
						_result[i] /= total;
					}
				}
				_result.TrimExcess();
			}

			DialogResult = DialogResult.OK;
			Close();
		}

		public static CompositionDataCollection DisplayDialog(IWin32Window parent)
		{
			using (FeedstockImporter dialog = new FeedstockImporter())
			{
				dialog.PopulateControls();
				dialog.ShowDialog(parent);

				// Read before the using block disposes the form.
				return dialog._result;
			}
		}

		private void bImportFeedstock_Click(object sender, EventArgs e)
		{
			if (lvFeedstocks.SelectedItems.Count > 0)
			{
				SRFeedstock feed = (SRFeedstock)lvFeedstocks.SelectedItems[0].Tag;
				_result = new CompositionDataCollection();
				for (int i = 0; i < _result.Count; i++)
				{
				    // Fractions are stored in percent, so dividing by 100 gives weight fractions.
				    // Both lists are read by the same index.
				    _result[i] = feed.FullAnalysis.Composition[i].ComponentFraction / 100;
				}
			}

			DialogResult = DialogResult.OK;
			Close();
		}

		private void lvFeedstocks_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtons();
		}

		private void bFullEdit_Click(object sender, EventArgs e)
		{
			if (_feedstock == null)
			{
                _feedstock = new SRFeedstock();
			    _feedstock.Name = "Test feedstock";
			}

			// Falls back to a new MessageSink when DBSupport.Log is null. The dialog stays open if
			// the edit is not accepted.
			if (_feedstock.EditFeedstock(this, DBSupport.Log ?? new MessageSink()))
			{
				if (_feedstock.CharacterisationType == CharacterisationType.Full)
				{
					_result = new CompositionDataCollection();
					for (int i = 0; i < _result.Count; i++)
					{
                        _result[i] = _feedstock.FullAnalysis.Composition[i].ComponentFraction / 100;
					}

					DialogResult = DialogResult.OK;
					Close();
				}
				else
				{
					// A PINA analysis is refused. _feedstock keeps the edits, so the next click
					// can convert it.
					Support.MessageBoxShow(this, "Composition must be converted from PINA to full.", "Invalid composition", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				}
			}
		}

		private void lvFeedstocks_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// The list is re-sorted on the clicked column.
			ListViewSupport.ColumnSorter(lvFeedstocks, e.Column);
		}

		private void lvFeedstocks_DoubleClick(object sender, EventArgs e)
		{
			// A double-click imports the item just as the button does.
			bImportFeedstock_Click(sender, e);
		}

		private void lbSimulationResults_DoubleClick(object sender, EventArgs e)
		{
			// A double-click imports the selected result just as the button does.
			bImportResult_Click(sender, e);
		}

		protected override void Dispose(bool disposing)
		{
			// Releases the designer components before the base form disposes.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FeedstockImporter));
			this.gbFeedstocks = new GroupBox();
			this.bImportFeedstock = new Button();
			this.lvFeedstocks = new ListView();
			this.cFeedstock = new ColumnHeader();
			this.cFeedType = new ColumnHeader();
			this.gbSimulationResults = new GroupBox();
			this.cbSimulation = new ComboBox();
			this.lSimulation = new Label();
			this.cbIncludeSteam = new CheckBox();
			this.bImportResult = new Button();
			this.lSimulationResults = new Label();
			this.lbSimulationResults = new ListBox();
			this.cbFurnaceType = new ComboBox();
			this.lFurnaceType = new Label();
			this.gbFullEdit = new GroupBox();
			this.bFullEdit = new Button();
			this.bCancel = new Button();
			this.gbFeedstocks.SuspendLayout();
			this.gbSimulationResults.SuspendLayout();
			this.gbFullEdit.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbFeedstocks
			// 
			this.gbFeedstocks.Controls.Add(this.bImportFeedstock);
			this.gbFeedstocks.Controls.Add(this.lvFeedstocks);
			resources.ApplyResources(this.gbFeedstocks, "gbFeedstocks");
			this.gbFeedstocks.Name = "gbFeedstocks";
			this.gbFeedstocks.TabStop = false;
			// 
			// bImportFeedstock
			// 
			resources.ApplyResources(this.bImportFeedstock, "bImportFeedstock");
			this.bImportFeedstock.Name = "bImportFeedstock";
			this.bImportFeedstock.UseVisualStyleBackColor = true;
			this.bImportFeedstock.Click += new EventHandler(this.bImportFeedstock_Click);
			// 
			// lvFeedstocks
			// 
			this.lvFeedstocks.Columns.AddRange(new ColumnHeader[] {
				this.cFeedstock,
				this.cFeedType});
			resources.ApplyResources(this.lvFeedstocks, "lvFeedstocks");
			this.lvFeedstocks.FullRowSelect = true;
			this.lvFeedstocks.HideSelection = false;
			this.lvFeedstocks.MultiSelect = false;
			this.lvFeedstocks.Name = "lvFeedstocks";
			this.lvFeedstocks.UseCompatibleStateImageBehavior = false;
			this.lvFeedstocks.View = View.Details;
			this.lvFeedstocks.DoubleClick += new EventHandler(this.lvFeedstocks_DoubleClick);
			this.lvFeedstocks.SelectedIndexChanged += new EventHandler(this.lvFeedstocks_SelectedIndexChanged);
			this.lvFeedstocks.ColumnClick += new ColumnClickEventHandler(this.lvFeedstocks_ColumnClick);
			// 
			// cFeedstock
			// 
			resources.ApplyResources(this.cFeedstock, "cFeedstock");
			// 
			// cFeedType
			// 
			resources.ApplyResources(this.cFeedType, "cFeedType");
			// 
			// gbSimulationResults
			// 
			this.gbSimulationResults.Controls.Add(this.cbSimulation);
			this.gbSimulationResults.Controls.Add(this.lSimulation);
			this.gbSimulationResults.Controls.Add(this.cbIncludeSteam);
			this.gbSimulationResults.Controls.Add(this.bImportResult);
			this.gbSimulationResults.Controls.Add(this.lSimulationResults);
			this.gbSimulationResults.Controls.Add(this.lbSimulationResults);
			this.gbSimulationResults.Controls.Add(this.cbFurnaceType);
			this.gbSimulationResults.Controls.Add(this.lFurnaceType);
			resources.ApplyResources(this.gbSimulationResults, "gbSimulationResults");
			this.gbSimulationResults.Name = "gbSimulationResults";
			this.gbSimulationResults.TabStop = false;
			// 
			// cbSimulation
			// 
			this.cbSimulation.FormattingEnabled = true;
			resources.ApplyResources(this.cbSimulation, "cbSimulation");
			this.cbSimulation.Name = "cbSimulation";
			this.cbSimulation.SelectedIndexChanged += new EventHandler(this.cbSimulation_SelectedIndexChanged);
			// 
			// lSimulation
			// 
			resources.ApplyResources(this.lSimulation, "lSimulation");
			this.lSimulation.Name = "lSimulation";
			// 
			// cbIncludeSteam
			// 
			resources.ApplyResources(this.cbIncludeSteam, "cbIncludeSteam");
			this.cbIncludeSteam.Checked = true;
			this.cbIncludeSteam.CheckState = CheckState.Checked;
			this.cbIncludeSteam.Name = "cbIncludeSteam";
			this.cbIncludeSteam.UseVisualStyleBackColor = true;
			// 
			// bImportResult
			// 
			resources.ApplyResources(this.bImportResult, "bImportResult");
			this.bImportResult.Name = "bImportResult";
			this.bImportResult.UseVisualStyleBackColor = true;
			this.bImportResult.Click += new EventHandler(this.bImportResult_Click);
			// 
			// lSimulationResults
			// 
			resources.ApplyResources(this.lSimulationResults, "lSimulationResults");
			this.lSimulationResults.Name = "lSimulationResults";
			// 
			// lbSimulationResults
			// 
			this.lbSimulationResults.FormattingEnabled = true;
			resources.ApplyResources(this.lbSimulationResults, "lbSimulationResults");
			this.lbSimulationResults.Name = "lbSimulationResults";
			this.lbSimulationResults.DoubleClick += new EventHandler(this.lbSimulationResults_DoubleClick);
			// 
			// cbFurnaceType
			// 
			this.cbFurnaceType.FormattingEnabled = true;
			resources.ApplyResources(this.cbFurnaceType, "cbFurnaceType");
			this.cbFurnaceType.Name = "cbFurnaceType";
			this.cbFurnaceType.SelectedIndexChanged += new EventHandler(this.cbFurnaceType_SelectedIndexChanged);
			// 
			// lFurnaceType
			// 
			resources.ApplyResources(this.lFurnaceType, "lFurnaceType");
			this.lFurnaceType.Name = "lFurnaceType";
			// 
			// gbFullEdit
			// 
			this.gbFullEdit.Controls.Add(this.bFullEdit);
			resources.ApplyResources(this.gbFullEdit, "gbFullEdit");
			this.gbFullEdit.Name = "gbFullEdit";
			this.gbFullEdit.TabStop = false;
			// 
			// bFullEdit
			// 
			resources.ApplyResources(this.bFullEdit, "bFullEdit");
			this.bFullEdit.Name = "bFullEdit";
			this.bFullEdit.UseVisualStyleBackColor = true;
			this.bFullEdit.Click += new EventHandler(this.bFullEdit_Click);
			// 
			// bCancel
			// 
			this.bCancel.DialogResult = DialogResult.Cancel;
			resources.ApplyResources(this.bCancel, "bCancel");
			this.bCancel.Name = "bCancel";
			this.bCancel.UseVisualStyleBackColor = true;
			// 
			// FeedstockImporter
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.gbFullEdit);
			this.Controls.Add(this.gbSimulationResults);
			this.Controls.Add(this.gbFeedstocks);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Name = "FeedstockImporter";
			this.gbFeedstocks.ResumeLayout(false);
			this.gbSimulationResults.ResumeLayout(false);
			this.gbSimulationResults.PerformLayout();
			this.gbFullEdit.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
