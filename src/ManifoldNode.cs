/*
 * Models a furnace bank's central feed manifold, which decides how much of each feed stream goes
 * to each furnace under the selected lineup. GetNormalisedManifold and GetHeaderManifold turn the
 * lineup's stored allocations into a furnace-by-stream split matrix and a furnace-by-header usage
 * matrix. Simulate uses them to fill the cached ManifoldXslpCalc, solves it, and then
 * UpdateManifold writes the solved flows and compositions back to the feed, furnace and manifold
 * datums. BuildEquationsPhase1 builds the same splits as NLP variables, and GetSolvedValues reads
 * them back through the shared _manifoldSplit array. A snapshot of the lineup and furnace settings
 * decides whether the next Simulate can re-solve the existing equations.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;



using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths.Nlp;

namespace BelneLia.Ethylene.Downstream
{
	/// <summary>
	/// Central manifold calculation node.
	/// </summary>
	public class ManifoldNode : FurnaceBankSubNodeBase
	{
		/// <summary>
		/// Split variables indexed [furnace, stream], filled by BuildEquationsPhase1 and read by
		/// GetSolvedValues; a null entry means no variable was created for that pair.
		/// </summary>
		private NlpVariable[,] _manifoldSplit;
		/// <summary>
		/// Schedulable enum whose index selects the furnace bank lineup; its text is the lineup
		/// name used for every lineup lookup in this class.
		/// </summary>
		private EnumScalarDatum _lineupEnumDatum;
		/// <summary>
		/// Created lazily by the ManifoldXslpCalc property and kept until ClearManifoldCalc
		/// disposes it, so its array sizes reflect the counts at the time it was built.
		/// </summary>
		private ManifoldXslpCalc _manifoldXslpCalc;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent">Parent</param>
		/// <param name="furnaceWrapper">Access to the plant library</param>
		public ManifoldNode(FurnaceBankNode parent, FurnaceWrapper furnaceWrapper)
			: base(parent, furnaceWrapper)
		{
			SetNumberStreams(0);
			Name = "MAN";
			Description = Properties.Resources.FeedManifoldName;
			// _lineupEnumDatum must already exist here, because the next line dereferences it
			// without a check; after the rebuild the default value is index 0, the first lineup.
			RebuildLineupDatum();
			_lineupEnumDatum.CurrentValue = 0;
		}

		/// <summary>
		/// Initialise the drawing; the manifold has no icon.
		/// </summary>
		protected override void DrawingInit()
		{
			// A null icon means the manifold is drawn without an image.
			Icon = null;
		}

		/// <summary>
		/// Rebuilds the line up datum enum values when the number of lineups in the underlying furnace bank change.
		/// </summary>
		public void RebuildLineupDatum()
		{
			// With no wrapper, no bank or zero lineups, the enum list is left untouched rather
			// than emptied.
			if (FurnaceWrapper != null && FurnaceWrapper.FurnaceBank != null && FurnaceWrapper.FurnaceBank.LineUps.Count > 0)
			{
				// Begin/EndUpdate bracket the clear and refill so listeners see one batched
				// change; the finally guarantees EndUpdate even if a lineup lookup throws.
				_lineupEnumDatum.BeginUpdate(null);
				try
				{
					_lineupEnumDatum.ClearEnumList();
					for (int i = 0; i < FurnaceWrapper.FurnaceBank.LineUps.Count; ++i)
					{
						// Enum index i maps to lineup i, so stored values are positions in the
						// bank's LineUps list, not names.
						_lineupEnumDatum.AddEnumValue(FurnaceWrapper.FurnaceBank.LineUps[i].Name, i);
					}
					// Each scenario key keeps its stored index; if that index has no name any
					// more, for example index 2 after the bank drops from 3 lineups to 2, the key
					// is reset to 0.
					foreach (object key in FlowsheetModel.Keys)
					{
						int val = _lineupEnumDatum.GetKeyValue(key);
						if (string.IsNullOrEmpty(_lineupEnumDatum.ConvertIndexToString(val))
							)
						{
							_lineupEnumDatum.SetKeyValue(key, 0);
						}
						else
						{
							// Keys whose index is still valid re-raise ValueChanged, so the
							// furnaces are re-synchronised with the lineup name now at that index.
							_lineupEnumDatum.ValueChanged(key, val);
						}
					}
				}
				finally
				{
					_lineupEnumDatum.EndUpdate(null,  null);
				}
			}
		}

		/// <summary>
		/// No manifold-specific XML is written; only the base node's content is saved.
		/// </summary>
		internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
		}

		/// <summary>
		/// Reading mirrors WriteXml and restores only the base node's content.
		/// </summary>
		internal override void ReadXml(XPathNavigator reader)
		{
			base.ReadXml(reader);
		}

		/// <summary>
		/// Initialise the datum collection object
		/// </summary>
		protected override void InitDatumCollection()
		{
			// The collection is created under the "feedManifold" prefix, matching the
			// "feedManifold.lineUp" datum name added below.
			Datums = DatumCollection.Create(this, "feedManifold");
		}

		/// <summary>
		/// Create the dialog
		/// </summary>
		/// <param name="editMode">Design or Operate mode</param>
		public override Control CreateControl(EditModes editMode)
		{
			// The editMode argument is not consulted; the editor is always put in FullDesign mode
			// before it is bound to this node.
			PropertyEditors.FBFeedManifoldProperties mp = new PropertyEditors.FBFeedManifoldProperties();
			mp.EditMode = BelneLia.Ethylene.Downstream.PropertyEditors.BaseProperties.EditorMode.FullDesign;
			mp.SetEquipment(this);
			return mp;
		}

		/// <summary>
		/// Add datums to the collection
		/// </summary>
		protected override void AddDatumsToCollection()
		{
			base.AddDatumsToCollection();

			// Override some flags;
			CalculatedMassCompositionDatum.Behaviour = DatumBehaviour.Intermediate;
			CalculatedFeedFlowRateDatum.Behaviour = DatumBehaviour.Intermediate;

			// Add custom datums
			_lineupEnumDatum = EnumScalarDatum.Create(FlowsheetModel.DataModel, "feedManifold.lineUp", DatumBehaviour.Schedulable, this, true, true, true, null);
			// The handler is attached before the datum joins the collection, so changes made
			// through the collection reach the furnaces.
			_lineupEnumDatum.DatumChangedCallback += _lineupEnumDatum_ValueChangedCallback;
			Datums.AddDatum(_lineupEnumDatum);
		}

		private void _lineupEnumDatum_ValueChangedCallback(Datum datum, DatumChangedEventArgs e)
		{
			// Begin-update, key-added and key-removed notifications are ignored, as is any event
			// without the ValueChanged flag; only a real value change on a key reaches the
			// furnaces.
			if ((e.EventType & DatumEventType.BeginUpdate) == DatumEventType.BeginUpdate
				|| (e.EventType & DatumEventType.KeyAdded) == DatumEventType.KeyAdded
				|| (e.EventType & DatumEventType.KeyRemoved) == DatumEventType.KeyRemoved
				|| (e.EventType & DatumEventType.ValueChanged) != DatumEventType.ValueChanged)
			{
				return;
			}
			// Only this node's lineup datum triggers the furnace update, even if the handler is
			// attached elsewhere.
			if (datum == _lineupEnumDatum)
			{
				SetFurnacesControlUOM(e.ChangedKey);
			}
		}

		internal void SetFurnacesControlUOM(object key)
		{
			try
			{
				// The parent's datums are batched for this key while every furnace switches
				// lineup; the finally always closes the batch.
				Parent.Datums.BeginUpdate(key);
				// The lineup datum here is enumvalues whilst the FurnaceNode furnacestate datum is booleanvalues
				// So we pass in the enumvalues as string in order to avoid exceptions when assessing parse values of enums
				string lineup = _lineupEnumDatum.GetValueText(key);
				// Every furnace in the parent bank is told the same lineup name for the same key.
				foreach (FurnaceNode f in Parent.FurnaceNodes)
				{
					f.SelectLineup(lineup, key);
				}
			}
			finally
			{
				Parent.Datums.EndUpdate(key, null);
			}
		}


		#region Manifold Normalisation

		/// <summary>
		/// Normalises the feed manifold to ensure that the columns or rows add to 1.0
		/// </summary>
		public void GetNormalisedManifold(out double[,] manifold, out bool[,] manifoldLocks)
		{
			// Rows are furnaces and columns are feed streams, both in the parent's list order; the
			// locks array has the same shape and is never normalised.
			int furnaceCount = Parent.FurnaceNodes.Count;
			int streamCount = Parent.FeedNodes.Count;
			string lineupText = this._lineupEnumDatum.GetCurrentValueText();
			manifold = new double[furnaceCount, streamCount];
			manifoldLocks = new bool[furnaceCount, streamCount];
			// The lineup and each furnace assignment are looked up by the current lineup name, not
			// by the scenario key.
			LineUp lu = Parent.FlowsheetModel.FurnaceWrapper.GetLineup(lineupText);
			for (int furnaceIndex = 0; furnaceIndex < furnaceCount; ++furnaceIndex)
			{
				// Pairs with no matching allocation stay at 0.0 and unlocked.
				FurnaceLineUp furnaceAssignment = Parent.FlowsheetModel.FurnaceWrapper.GetFurnaceLineup(lineupText, Parent.FurnaceNodes[furnaceIndex].Name);
				for (int streamIndex = 0; streamIndex < streamCount; ++streamIndex)
				{
					foreach (FeedStreamAllocation allocation in furnaceAssignment.FeedStreamAllocations)
					{
						// Names are compared case-insensitively with the invariant culture; if
						// several allocations match one stream, the last one wins.
						if (string.Compare(Parent.FeedNodes[streamIndex].Name, allocation.FeedStream.Name, true, CultureInfo.InvariantCulture) == 0)
						{
							manifold[furnaceIndex, streamIndex] = allocation.Allocation;
							manifoldLocks[furnaceIndex, streamIndex] = allocation.IsLocked;
						}
					}
				}
			}

			// Lineup types other than Furnace and Stream leave the raw allocations unnormalised.
			switch (lu.LineUpType)
			{
				case LineUpType.Furnace:
					// Normalise the split per furnace.
					for (int furnaceIndex = 0; furnaceIndex < furnaceCount; ++furnaceIndex)
					{
						double sum = 0.0;
						for (int streamIndex = 0; streamIndex < streamCount; ++streamIndex)
						{
							sum += manifold[furnaceIndex, streamIndex];
						}
						// A furnace whose allocations are all zero keeps its zero row instead of
						// dividing by zero; for example, a row [2, 6] becomes [0.25, 0.75].
						if (sum > 0.0)
						{
							for (int streamIndex = 0; streamIndex < streamCount; ++streamIndex)
							{
								manifold[furnaceIndex, streamIndex] /= sum;
							}
						}
					}

					break;
				// In Stream mode each column is scaled to sum to 1, so each stream's flow is fully
				// shared among the furnaces; for example, a column [1, 3] becomes [0.25, 0.75].
				case LineUpType.Stream:
					// Normalise the split per stream.
					for (int streamIndex = 0; streamIndex < streamCount; ++streamIndex)
					{
						double sum = 0.0;
						for (int furnaceIndex = 0; furnaceIndex < furnaceCount; ++furnaceIndex)
						{
							sum += manifold[furnaceIndex, streamIndex];
						}
						// A stream with no allocation to any furnace keeps a zero column.
						if (sum > 0.0)
						{
							for (int furnaceIndex = 0; furnaceIndex < furnaceCount; ++furnaceIndex)
							{
								manifold[furnaceIndex, streamIndex] /= sum;
							}
						}
					}
					break;
			}
		}

		public void GetHeaderManifold(double[,] manifold, out bool[,] headerManifold, out int numberHeaders, out int[] streamHeaders)
		{
			// The input manifold is expected to have the [furnace, stream] shape produced by
			// GetNormalisedManifold.
			int streamCount = Parent.FeedNodes.Count;
			int furnaceCount = Parent.FurnaceNodes.Count;

			string lineupText = _lineupEnumDatum.GetCurrentValueText();
			LineUp lu = Parent.FlowsheetModel.FurnaceWrapper.GetLineup(lineupText);
			// Header indices are positions in this active-header list, so numberHeaders and the
			// headerManifold columns follow its order.
			List<FeedHeader> headers = lu.GetActiveHeaders();
			numberHeaders = headers.Count;
			headerManifold = new bool[furnaceCount, numberHeaders];
			streamHeaders = new int[streamCount];
			for (int streamIndex = 0; streamIndex < streamCount; ++streamIndex)
			{
				// First get the header for this stream
				FeedHeader header = lu.GetFeedStreamHeader(Parent.FeedNodes[streamIndex].Name).FeedHeader;
				if (header != null)
				{
					// IndexOf gives -1 if the stream's header is not in the active list, which is
					// then treated the same as having no header.
					streamHeaders[streamIndex] = headers.IndexOf(header);
				}
				else
				{
					// -1 marks a stream with no header; such streams never set any headerManifold
					// entry.
					streamHeaders[streamIndex] = -1;
				}

				for (int furnaceIndex = 0; furnaceIndex < furnaceCount; ++furnaceIndex)
				{
					int headerIndex = streamHeaders[streamIndex];
					// A furnace uses a header if any stream on that header has a positive split to
					// it; for example, streams 0 and 2 on header 1 with splits 0 and 0.4 to
					// furnace 3 set headerManifold[3, 1].
					if (headerIndex >= 0 && manifold[furnaceIndex, streamIndex] > 0.0)
					{
						headerManifold[furnaceIndex, headerIndex] = true;
					}
				}
			}
		}


		#endregion


		/// <summary>
		/// Builds XSLP equations prior to first pass simulation
		/// </summary>
		internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
		{
			// PIMS mode exports every running-furnace split as an input variable, while the other
			// mode builds only positive splits plus the stream-sum and composition balances.
			bool pims = equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS;
			List<FurnaceNode> furnaces = Parent.FurnaceNodes;
			List<FeedNodeBase> streams = Parent.FeedNodes;
			int furnaceCount = furnaces.Count;
			int streamCount = streams.Count;

			// result
			double[,] manifold;
			bool[,] manifoldLocks;
			// The normalised fractions become the starting values for the split variables; the
			// locks are not used in this method.
			GetNormalisedManifold(out manifold, out manifoldLocks);

			int headerCount;
			int[] streamHeaders;
			bool[,] headerManifold;
			GetHeaderManifold(manifold, out headerManifold, out headerCount, out streamHeaders);

			// The split array is rebuilt on every build; entries stay null for stopped furnaces,
			// and outside PIMS mode also for zero splits.
			_manifoldSplit = new NlpVariable[manifold.GetLength(0), manifold.GetLength(1)];
			NlpVariable[,] headerSplit = new NlpVariable[furnaceCount, headerCount];

			NlpDictionary vars = null;
			if (pims)
			{
				// The collection is created only in PIMS mode; vars stays null otherwise and is
				// only used inside PIMS branches.
				vars = equations.CreateCollection(this, Names.Combine(EquationPrefix, "SPLIT", "IN"), NlpDictionary.TransferDirection.Input);
			}

			// Create generic variables
			for (int furnaceIndex = 0; furnaceIndex < furnaceCount; ++furnaceIndex)
			{
				// Stopped furnaces get no split or header variables, so they drop out of every
				// equation below.
				if (furnaces[furnaceIndex].IsRunning)
				{
					for (int streamIndex = 0; streamIndex < streamCount; ++streamIndex)
					{
						// For PIMS only build the split variables into the collection
						if (pims)
						{
							// In PIMS mode a variable bounded 0..1 is created even for zero
							// splits, so the exported set covers every running furnace and stream.
							_manifoldSplit[furnaceIndex, streamIndex] = equations.CreateVariable(this, Names.Combine(EquationPrefix, furnaces[furnaceIndex].EquationPrefix, streams[streamIndex].EquationPrefix, "SPLIT", "IN"), 0.0, 1.0, manifold[furnaceIndex, streamIndex], 0.5);
							vars.Add(_manifoldSplit[furnaceIndex, streamIndex]);
						}
						else
						{
							// Outside PIMS mode a zero split gets no variable, which removes that
							// pair from the model.
							if (manifold[furnaceIndex, streamIndex] > 0.0)
							{
								_manifoldSplit[furnaceIndex, streamIndex] = equations.CreateVariable(this, Names.Combine(EquationPrefix, furnaces[furnaceIndex].EquationPrefix, streams[streamIndex].EquationPrefix, "SPLIT"), 0.0, 1.0, manifold[furnaceIndex, streamIndex], 0.5);
								// With Defibrillate set, each split also gets a flow variable that
								// starts at the split times the stream's estimated mass flow, for
								// example 0.25 × 80 = 20.
								if (FlowsheetModel.PlantSettings.Defibrillate)
								{
									// Link the split flow to its corresponding root stream
									NlpVariable flowVar = equations.CreateVariable(this, Names.Combine(EquationPrefix, furnaces[furnaceIndex].EquationPrefix, streams[streamIndex].EquationPrefix, Names.Flow), -1.0, 500.0, manifold[furnaceIndex, streamIndex] * streams[streamIndex].EstimatedCurrentMassFlowRate, 1.0);

									// Create the equation x = y*z
									equations.CreateEquation(this, flowVar.Name, NlpEquationType.Equal, 0.0).AddTerm(-1.0, flowVar).AddTerm(1.0, _manifoldSplit[furnaceIndex, streamIndex], equations.BuildMassFlowSumVariable(streams[streamIndex]));
									// UpdateLastManifold is registered as the update callback,
									// with LinkUpdateData carrying the stream and furnace indices
									// of this flow.
									equations.AddDefibrillationEquations(this, flowVar, null, "flow", UpdateLastManifold, new LinkUpdateData(streamIndex, furnaceIndex));
								}
							}
						}
					}

					for (int headerIndex = 0; headerIndex < headerCount; ++headerIndex)
					{
						if (headerManifold[furnaceIndex, headerIndex])
						{
							// One header variable per used furnace-header pair, named with an
							// "H{index}_" prefix; its only starting value is the fixed 0.5.
							headerSplit[furnaceIndex, headerIndex] = equations.CreateVariable(this, Names.Combine(EquationPrefix, string.Format(CultureInfo.InvariantCulture, "H{0}_", headerIndex), furnaces[furnaceIndex].EquationPrefix, "SPLIT"), 0.0, 1.0, 0.5);
						}
					}
				}
			}

			if (!pims)
			{
				// Create stream summation equations (these apply to a fired heater only
				for (int streamIndex = 0; streamIndex < streamCount; ++streamIndex)
				{
					// For each stream, the splits to all running furnaces must sum to 1.0, so the
					// whole stream is distributed.
					NlpEquation eq = equations.CreateEquation(this, Names.Combine(EquationPrefix, streams[streamIndex].EquationPrefix, "SPLIT", "SUM"), NlpEquationType.Equal, 1.0);
					for (int furnaceIndex = 0; furnaceIndex < furnaceCount; ++furnaceIndex)
					{
						if (_manifoldSplit[furnaceIndex, streamIndex] != null)
						{
							eq.AddTerm(1.0, _manifoldSplit[furnaceIndex, streamIndex]);
						}
					}
				}
			}

			for (int streamIndex = 0; streamIndex < streamCount; ++streamIndex)
			{
				for (int furnaceIndex = 0; furnaceIndex < furnaceCount; ++furnaceIndex)
				{
					if (_manifoldSplit[furnaceIndex, streamIndex] != null)
					{
						for (int headerIndex = 0; headerIndex < headerCount; ++headerIndex)
						{
							// Each split equals the split of its stream's header to that furnace,
							// which forces all streams on one header to go to a furnace in the
							// same fraction.
							if (headerSplit[furnaceIndex, headerIndex] != null && streamHeaders[streamIndex] == headerIndex)
							{
								equations.CreateEquation(this, Names.Combine(EquationPrefix, string.Format(CultureInfo.InvariantCulture, "H{0}_", headerIndex), furnaces[furnaceIndex].EquationPrefix, streams[streamIndex].EquationPrefix), NlpEquationType.Equal, 0.0).AddTerm(-1.0, headerSplit[furnaceIndex, headerIndex]).AddTerm(1.0, _manifoldSplit[furnaceIndex, streamIndex]);
							}
						}
					}
				}
			}

			// Create equations
			for (int furnaceIndex = 0; furnaceIndex < furnaceCount; ++furnaceIndex)
			{
				// Each running furnace's feed component flows are built as the sum, over streams,
				// of split × stream component variable.
				if (furnaces[furnaceIndex].IsRunning)
				{
					// The furnace's composition variables are replaced on each build, so earlier
					// variables are not reused.
					furnaces[furnaceIndex].EquationVariables = new CompositionVariableCollection();
					NlpEquation[] eq = new NlpEquation[furnaces[furnaceIndex].EquationVariables.Count];
					for (int compIndex = 0; compIndex < CompositionDataCollection.Components.Count; ++compIndex)
					{
						for (int streamIndex = 0; streamIndex < streamCount; ++streamIndex)
						{
							if (_manifoldSplit[furnaceIndex, streamIndex] != null && streams[streamIndex].EquationVariables[compIndex] != null)
							{
								// A component's equation and furnace variable are created only
								// when the first stream contributes to it; components with no
								// contributing stream get neither.
								if (eq[compIndex] == null)
								{
									eq[compIndex] = equations.CreateEquation(this, furnaces[furnaceIndex].EquationCompositionVariableName(compIndex, "FEED"), NlpEquationType.Equal, 0.0);
									furnaces[furnaceIndex].EquationVariables[compIndex] = equations.CreateVariable(this, eq[compIndex].Name, -1.0, 500.0, Math.Max(0.0, furnaces[furnaceIndex].CalculatedCurrentFullMassComposition[compIndex]), 1.0);
									eq[compIndex].AddTerm(-1.0, furnaces[furnaceIndex].EquationVariables[compIndex]);
								}
								// Bilinear term split × stream component flow; the equation reads
								// -furnaceComp + Σ split × streamComp = 0.
								eq[compIndex].AddTerm(1.0, _manifoldSplit[furnaceIndex, streamIndex], streams[streamIndex].EquationVariables[compIndex]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Defibrillation callback that pins a split flow variable to the last stored flow split;
		/// it returns true only when the pinned value actually changed.
		/// </summary>
		private bool UpdateLastManifold(NlpVariable variable, object data)
		{
			LinkUpdateData update = data as LinkUpdateData;
			// If the current key is a SolveKey without a parent, this default is kept and the
			// method returns false.
			double value = variable.Default;
			SolveKey key;
			DoubleScalarDatum lastSplits = Parent.FeedNodes[update.Stream].FlowSplits.DatumList[update.Furnace] as DoubleScalarDatum;
			// The stored value for the stream-furnace pair is a flow, because GetSolvedValues and
			// UpdateManifold write split × flow into FlowSplits.
			if ((key = FlowsheetModel.CurrentKey as SolveKey) != null)
			{
				if (key.Parent != null)
				{
					if (key.Parent is SolveKey)
					{
						// Under a nested solve the value is taken at the parent SolveKey, so the
						// child starts from the parent's result.
						value = lastSplits.GetKeyValue(key.Parent);
					}
					else
					{
						// A parent that is not a SolveKey falls back to the datum's current value.
						value = lastSplits.CurrentValue;
					}
				}
			}
			else
			{
				// Outside a solve key the current value is used directly.
				value = lastSplits.CurrentValue;
			}
			// Optimisation - only update the value if it's different
			if (value != variable.Default)
			{
				// Setting default, maximum and minimum to the same value fixes the variable at
				// that flow for the next solve.
				variable.Default = variable.Maximum = variable.Minimum = value;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Populate the solved values
		/// </summary>
		/// <param name="equations"></param>
		public override void GetSolvedValues(EquipmentNodeEquationSupport equations)
		{
			// Update the composition and flow
			MassFlowCollection mass = this.CalculatedCurrentFullMassComposition;
			// The update batch is always closed in the finally block, even if reading a solver
			// value throws.
			mass.BeginUpdate();
			try
			{
				int streamCount = Parent.FeedNodes.Count;
				int furnaceCount = Parent.FurnaceNodes.Count;

				for (int streamIndex = 0; streamIndex < streamCount; streamIndex++)
				{
					MassFlowCollection sourceMass = Parent.FeedNodes[streamIndex].CalculatedCurrentFullMassComposition;
					for (int compIndex = 0; compIndex < CompositionDataCollection.Components.Count; compIndex++)
					{
						// The manifold composition is the plain sum of every feed's composition;
						// the first stream assigns and the others add. With no streams it is left
						// untouched.
						if (streamIndex == 0)
						{
							mass[compIndex] = sourceMass[compIndex];
						}
						else
						{
							mass[compIndex] += sourceMass[compIndex];
						}
					}

					// The flow split is the solved split fraction times the stream's calculated
					// feed flow, for example 0.4 × 50 = 20.
					double sourceFlow = Parent.FeedNodes[streamIndex].CalculatedCurrentFeedFlowRate;
					for (int furnaceIndex = 0; furnaceIndex < furnaceCount; furnaceIndex++)
					{
						// Pairs without a variable, such as stopped furnaces or zero splits
						// outside PIMS mode, get a zero flow split.
						double split = _manifoldSplit[furnaceIndex, streamIndex] != null ? _manifoldSplit[furnaceIndex, streamIndex].VariableValue(equations.Solver) : 0.0;
						(Parent.FeedNodes[streamIndex].FlowSplits.DatumList[furnaceIndex] as DoubleScalarDatum).CurrentValue = split * sourceFlow;
					}
				}
			}
			finally
			{
				mass.EndUpdate();
			}
		}

		/// <summary>
		/// Gets the LineupDatum for the node.
		/// </summary>
		public EnumScalarDatum LineupDatum
		{
			// Exposes the same datum that RebuildLineupDatum fills and that the lineup lookups
			// use.
			get { return _lineupEnumDatum; }
		}

		/// <summary>
		/// The manifold calc object
		/// </summary>
		public ManifoldXslpCalc ManifoldXslpCalc
		{
			get
			{
				// The calc is sized once from the furnace count, stream count and the current
				// lineup's active header count; ClearManifoldCalc must be called to resize it
				// after any of these change.
				if (_manifoldXslpCalc == null)
				{
					// Build manifold calc
					int furnaceCount = Parent.FurnaceNodes.Count;
					int streamCount = Parent.FeedNodes.Count;
					string lineupText = _lineupEnumDatum.GetCurrentValueText();
					int numberHeaders = Parent.FlowsheetModel.FurnaceWrapper.GetLineup(lineupText).GetActiveHeaderCount();

					// The calc is given the bank's name, the model log and the plant's manifold
					// settings.
					_manifoldXslpCalc = new ManifoldXslpCalc(furnaceCount, streamCount, numberHeaders, FlowsheetModel.Log, Parent.Name, Parent.FlowsheetModel.PlantSettings.ManifoldSettings);
				}
				return _manifoldXslpCalc;
			}
		}

		/// <summary>
		/// Internal class to hold link update data
		/// </summary>
		private class LinkUpdateData
		{
			/// <summary>
			/// Index into the parent's FeedNodes, used to find the FlowSplits datum list.
			/// </summary>
			private int _stream;
			/// <summary>
			/// Index into that stream's FlowSplits list, which follows the furnace order.
			/// </summary>
			private int _furnace;

			internal LinkUpdateData(int stream, int furnace)
			{
				_stream = stream;
				_furnace = furnace;
			}

			internal int Stream
			{
				get { return _stream; }
			}

			internal int Furnace
			{
				get { return _furnace; }
			}
		}

		/// <summary>
		/// Snapshot of the lineup and of each furnace's state and normalisation protection from the
		/// last Simulate, compared by SameCacheValues to decide whether the equations can be
		/// reused.
		/// </summary>
		private CacheValues _equationValues = new CacheValues();

		/// <summary>
		/// Checks that every feed stream is connected to the manifold and to at least one running furnace.
		/// </summary>
		/// <param name="error">Error delegate</param>
		/// <returns>Combined message type.</returns>
		internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
		{
			// The base result is carried forward, and each message below combines into it.
			MessageType err = base.PreCheck(error);
			double[,] manifold;
			bool[,] manifoldLocks;
			// Only positive normalised entries count as connections; locks do not matter here.
			GetNormalisedManifold(out manifold, out manifoldLocks);
			bool anyEntries = false;
			for (int streamIndex = 0; streamIndex < Parent.FeedNodes.Count; ++streamIndex)
			{
				bool connected = false;
				bool connectedRunning = false;
				for (int furnaceIndex = 0; furnaceIndex < Parent.FurnaceNodes.Count; ++furnaceIndex)
				{
					// A positive entry connects the stream; connectedRunning also needs the
					// furnace to be running.
					if (manifold[furnaceIndex, streamIndex] > 0.0)
					{
						connected = true;
						anyEntries = true;
						if (Parent.FurnaceNodes[furnaceIndex].IsRunning)
						{
							connectedRunning = true;
						}
					}
				}
				// A stream with no positive entry at all gets the not-connected warning; a stream
				// that feeds only stopped furnaces gets the other warning.
				if (!connected)
				{
					error(MessageType.Warning, string.Format(CultureInfo.CurrentCulture, Properties.Resources.StreamNotConnected, Parent.FeedNodes[streamIndex].Name), this);
					err = CombineErrors(err, MessageType.Warning);
				}
				else if (!connectedRunning)
				{
					error(MessageType.Warning, string.Format(CultureInfo.CurrentCulture, Properties.Resources.StreamNotConnectedRunning, Parent.FeedNodes[streamIndex].Name), this);
					err = CombineErrors(err, MessageType.Warning);
				}
			}
			// If no stream has any positive entry, the manifold is reported as an error, not a
			// warning.
			if (!anyEntries)
			{
				error(MessageType.Error, Properties.Resources.NoManifoldEntries, this);
				err = CombineErrors(err, MessageType.Error);
			}
			return err;
		}

		/// <summary>
		/// Perform model simulation on the feed manifold.
		/// </summary>
		/// <param name="error">Error delegate</param>
		/// <returns>True if success.</returns>		
		internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
		{
			// PreCheck messages are reported, but the solve still goes ahead whatever they say.
			MessageType err = PreCheck(error);

			try
			{
				// Re-solving needs reuse enabled, an existing calc, an unchanged snapshot and a
				// solver still referenced; if any of these fails, the calc is rebuilt.
				if (SolverPreferences.ReuseEquations && _manifoldXslpCalc != null
					&& SameCacheValues()
					&& (_manifoldXslpCalc.Solver != null && _manifoldXslpCalc.Solver.IsSolverReferenced))
				{
					// The reuse path refreshes only flows and bounds before re-solving.
					this.FlowsheetModel.Log.Log(MessageType.Information, "Re-solving existing equations");
					// Recalc with new values
					RePopulateManifoldCalc();
					ManifoldXslpCalc.ReSolve();
					this.FlowsheetModel.Log.Log(MessageType.Information, "Re-solve complete");
				}
				else
				{
					// The calc is disposed first so that the property access in
					// PopulateManifoldCalc builds a fresh one sized for the current counts.
					ClearManifoldCalc();
					// Create a new manifold object
					PopulateManifoldCalc();
					this.FlowsheetModel.Log.Log(MessageType.Information, "Solving new equations");
					// The LP type comes from the lineup type and priority, see GetLpType.
					ManifoldXslpCalc.Build(GetLpType());
					ManifoldXslpCalc.CalculateXslp();
					this.FlowsheetModel.Log.Log(MessageType.Information, "Solve complete");
				}
			}
			catch (Exception e)
			{
				// Each message in the inner-exception chain is reported as a separate error,
				// outermost first.
				Exception single = e;
				while (single != null)
				{
					error(MessageType.Error, single.Message, null);
					single = single.InnerException;
				}
				err = MessageType.Error;
			}

			// Update the calculated flow datum and composition for the stream
			err = CombineErrors(err, UpdateManifold(error));
			// This runs after either branch and also after a caught exception, so UpdateManifold
			// has already written the calc's outputs and the snapshot is refreshed in every case.
			SetCacheValues();
			return err;
		}

		private bool SameCacheValues()
		{
			// An empty snapshot, as before the first solve or after ClearCacheValues, always
			// forces a full rebuild.
			if (_equationValues.Count == 0)
			{
				return false;
			}
			foreach (Datum d in _equationValues.Keys)
			{
				object oldValue;
				if (!_equationValues.TryGetValue(d, out oldValue))
				{
					return false;
				}
				// The current value is read at the model's current key, while the snapshot holds
				// CurrentValue.
				object currentValue = ParameterDatumSupport.GetDatumValue(d, this.FlowsheetModel.CurrentKey);
				CompositionDataCollection ccol;
				// Composition values are compared element by element against a stored double
				// array, with exact equality; any length or value difference forces a rebuild.
				if ((ccol = currentValue as CompositionDataCollection) != null)
				{
					double[] ocol = (double[]) oldValue;
					if (ocol.Length != ccol.Count)
					{
						return false;
					}
					for (int i = 0; i < ocol.Length; ++i)
					{
						if (ocol[i] != ccol[i])
						{
							return false;
						}
					}
				}
				else if (!Object.Equals(currentValue, oldValue))
				{
					return false;
				}
			}
			return true;
		}

		public void ClearCacheValues()
		{
			// Clearing the snapshot makes the next Simulate rebuild the equations.
			_equationValues.Clear();
		}
		private void SetCacheValues()
		{
			// The snapshot covers only the lineup and each furnace's state and normalisation
			// protection; flows and bounds are not part of it, because the reuse path refreshes
			// them.
			_equationValues.Clear();
			_equationValues.Add(LineupDatum, LineupDatum.CurrentValue);
			foreach (FurnaceNode fn in Parent.FurnaceNodes)
			{
				_equationValues.Add(fn.FurnaceState, fn.FurnaceState.CurrentValue);
				_equationValues.Add(fn.NormalisationProtection, fn.NormalisationProtection.CurrentValue);
			}
		}

		/// <summary>
		/// Wrap up logic to determine the type of LP from the available settings.
		/// </summary>
		/// <returns>The LP type to solve a manifold with the current settings.</returns>
		private ManifoldCalc.LPType GetLpType()
		{
			// Lineup types other than Furnace and Stream fall through to NoLP.
			ManifoldCalc.LPType lpType = ManifoldCalc.LPType.NoLP;
			string lineupText = _lineupEnumDatum.GetCurrentValueText();
			LineUp lu = Parent.FlowsheetModel.FurnaceWrapper.GetLineup(lineupText);
			switch (lu.LineUpType)
			{
				case LineUpType.Furnace:
					lpType = ManifoldCalc.LPType.NoLP;
					break;
				case LineUpType.Stream:
					// Stream lineups use the extended LP, with the load-balance variant when the
					// lineup priority is FurnaceLoadBal.
					if (lu.LineUpPriority == LineUpPriority.FurnaceLoadBal)
					{
						lpType = ManifoldCalc.LPType.ExtendedLP_LoadBalance;
					}
					else
					{
						lpType = ManifoldCalc.LPType.ExtendedLP;
					}
					break;
			}
			return lpType;
		}

		/// <summary>
		/// Update post solution
		/// </summary>
		/// <param name="error">Error handler</param>
		/// <returns>Message type</returns>
		internal MessageType UpdateManifold(EquipmentNodeErrorDelegate error)
		{
			int furnaceCount = Parent.FurnaceNodes.Count;
			int streamCount = Parent.FeedNodes.Count;

			// Update the composition and flow
			MassFlowCollection manifoldMass = this.CalculatedCurrentFullMassComposition;
			// The manifold composition is zeroed and rebuilt as the sum of every furnace
			// contribution; the batch closes in the finally block.
			manifoldMass.BeginUpdate();
			try
			{
				for (int compIndex = 0; compIndex < CompositionDataCollection.Components.Count; compIndex++)
				{
					manifoldMass[compIndex] = 0.0;
				}

				RecycleStreamNode recycle;
				for (int streamIndex = 0; streamIndex < streamCount; streamIndex++)
				{
					recycle = Parent.FeedNodes[streamIndex] as RecycleStreamNode;
					// Ordinary feeds, and recycles without an estimated composition flow, get
					// their component flows from the solved stream flow.
					if (recycle == null || recycle.RecycleEstimatedCompositionFlow == null)
					{
						Parent.FeedNodes[streamIndex].CalculateComponentMassFlows(((ManifoldCalc) ManifoldXslpCalc).OutputStreamFlow[streamIndex]);
					}
					else
					{
						// Recycles with an estimated composition flow are simulated on their own
						// instead.
						recycle.Simulate(error);
					}
				}

				for (int furnaceIndex = 0; furnaceIndex < furnaceCount; furnaceIndex++)
				{
					MassFlowCollection furnaceMass = Parent.FurnaceNodes[furnaceIndex].CalculatedCurrentFullMassComposition;
					furnaceMass.BeginUpdate();
					try
					{
						for (int compIndex = 0; compIndex < CompositionDataCollection.Components.Count; compIndex++)
						{
							furnaceMass[compIndex] = 0.0;
						}

						for (int streamIndex = 0; streamIndex < streamCount; streamIndex++)
						{
							CompositionDataCollection compositionFlow;
							// The solved furnace-stream flow in mass units.
							double splitValue = ((ManifoldCalc) ManifoldXslpCalc).OutputManifoldFlows[furnaceIndex, streamIndex];
							recycle = Parent.FeedNodes[streamIndex] as RecycleStreamNode;
							if (recycle == null || recycle.RecycleEstimatedCompositionFlow == null)
							{
								// For ordinary streams the composition is a fraction, so flow ×
								// fraction gives the component flows directly.
								compositionFlow = Parent.FeedNodes[streamIndex].EstimatedFullCompositionFraction;
							}
							else
							{
								// A recycle's estimate holds absolute component flows, so the flow
								// is divided by their total; for example, estimates [3, 1] and a
								// solved flow of 2 give 0.5, which yields [1.5, 0.5].
								compositionFlow = recycle.RecycleEstimatedCompositionFlow;
								double sumFlows = 0.0;
								foreach (double estFlow in compositionFlow)
								{
									sumFlows += estFlow;
								}
								if (sumFlows > 0.0)
								{
									splitValue /= sumFlows;
								}
								else
								{
									// A recycle with a zero or negative estimated total
									// contributes nothing.
									splitValue = 0.0;
								}
							}

							if (splitValue > 0.0)
							{
								for (int compIndex = 0; compIndex < CompositionDataCollection.Components.Count; compIndex++)
								{
									double val = compositionFlow[compIndex] * splitValue;
									// NaN contributions are counted as zero, so one bad component
									// does not poison the totals.
									if (double.IsNaN(val))
									{
										val = 0.0;
									}
									// The same amount is added to the manifold total and to this
									// furnace, so the manifold equals the sum over all furnaces.
									manifoldMass[compIndex] += val;
									furnaceMass[compIndex] += val;
								}
							}

							(Parent.FeedNodes[streamIndex].FlowSplits.DatumList[furnaceIndex] as DoubleScalarDatum).CurrentValue = ((ManifoldCalc) ManifoldXslpCalc).OutputManifoldFlows[furnaceIndex, streamIndex];
						}
					}
					finally
					{
						furnaceMass.EndUpdate();
					}
				}
			}
			finally
			{
				manifoldMass.EndUpdate();
			}
			// Always reports Information; recycle simulation results are not combined into the
			// return value.
			return MessageType.Information;
		}

		/// <summary>
		/// Clear manifold calculation
		/// </summary>
		public void ClearManifoldCalc()
		{
			// After disposal the field is null, so the next ManifoldXslpCalc access builds a new
			// calc.
			if (_manifoldXslpCalc != null)
			{
				_manifoldXslpCalc.Dispose();
				_manifoldXslpCalc = null;
			}
		}

		/// <summary>
		/// Populate manifold calc
		/// </summary>
		private void PopulateManifoldCalc()
		{
			// Reading the property creates the calc if ClearManifoldCalc has just run.
			ManifoldCalc calc = ManifoldXslpCalc;
			calc.Debug = Parent.FlowsheetModel.Debug;
			int furnaceCount = Parent.FurnaceNodes.Count;
			int streamCount = Parent.FeedNodes.Count;

			// result
			double[,] manifold;
			bool[,] manifoldLocks;
			GetNormalisedManifold(out manifold, out manifoldLocks);
			// Update the header stuff
			int[] loadBalanceGroup = AssignLoadBalanceGroup(manifold);
			// Load-balance groups come from the normalised rows, see AssignLoadBalanceGroup.
			int headerCount;
			int[] streamHeaders;
			bool[,] headerManifold;
			GetHeaderManifold(manifold, out headerManifold, out headerCount, out streamHeaders);

			// Populate arrays
			for (int furnaceIndex = 0; furnaceIndex < furnaceCount; ++furnaceIndex)
			{
				FurnaceNode furnaceNode = Parent.FurnaceNodes[furnaceIndex];
				// Running furnaces get their requested flow, nett bounds and load-balance group.
				if (furnaceNode.IsRunning)
				{
					calc.InputFurnaceFlow[furnaceIndex] = furnaceNode.RequestFlow.CurrentValue;
					calc.InputFurnaceMaximumFlow[furnaceIndex] = furnaceNode.NettMaximumFlow.CurrentValue;
					calc.InputFurnaceMinimumFlow[furnaceIndex] = furnaceNode.NettMinimumFlow.CurrentValue;
					calc.InputFurnaceLoadBalanceGroup[furnaceIndex] = loadBalanceGroup[furnaceIndex];
				}
				else
				{
					// Stopped furnaces get zero flow and bounds, and their load-balance group is
					// not written.
					calc.InputFurnaceFlow[furnaceIndex] = 0.0;
					calc.InputFurnaceMaximumFlow[furnaceIndex] = 0.0;
					calc.InputFurnaceMinimumFlow[furnaceIndex] = 0.0;
				}
			}

			FeedStreamNode fsn;
			RecycleStreamNode rsn;
			for (int streamIndex = 0; streamIndex < streamCount; ++streamIndex)
			{
				FeedNodeBase feedNode = Parent.FeedNodes[streamIndex];
				double estimatedFlow = feedNode.EstimatedCurrentMassFlowRate;
				if ((rsn = feedNode as RecycleStreamNode) != null)
				{
					if (rsn.RecycleEstimatedCompositionFlow == null)
					{
						// A recycle without an estimate is fixed at its estimated flow, with flow,
						// maximum and minimum all equal.
						calc.InputStreamFlow[streamIndex] = calc.InputStreamMaximumFlow[streamIndex] = calc.InputStreamMinimumFlow[streamIndex] = estimatedFlow;
					}
					else
					{
						double sum = 0.0;
						foreach (double flow in rsn.RecycleEstimatedCompositionFlow)
						{
							sum += flow;
						}
						// A negative estimated total is clipped to zero before it fixes the
						// recycle's flow.
						if (sum < 0.0)
						{
							sum = 0.0;
						}
						calc.InputStreamFlow[streamIndex] = calc.InputStreamMaximumFlow[streamIndex] = calc.InputStreamMinimumFlow[streamIndex] = sum;
					}
				}
				else if ((fsn = feedNode as FeedStreamNode) != null)
				{
					// Feed streams keep their estimated flow and their own maximum and minimum.
					calc.InputStreamFlow[streamIndex] = estimatedFlow;
					calc.InputStreamMaximumFlow[streamIndex] = fsn.MaximumFlow.CurrentValue;
					calc.InputStreamMinimumFlow[streamIndex] = fsn.MinimumFlow.CurrentValue;
				}
				else
				{
					// Other feed types are bounded between 0 and 500.
					calc.InputStreamMaximumFlow[streamIndex] = 500.0;
					calc.InputStreamMinimumFlow[streamIndex] = 0.0;
					calc.InputStreamFlow[streamIndex] = estimatedFlow;
				}
				// _manifoldXslpCalc is the same object as calc here, because the property access
				// above has created it.
				_manifoldXslpCalc.InputStreamHeader[streamIndex] = streamHeaders[streamIndex];
			}

			for (int furnaceIndex = 0; furnaceIndex < furnaceCount; ++furnaceIndex)
			{
				// Split and lock rows, as well as header rows, are copied only for running
				// furnaces.
				if (Parent.FurnaceNodes[furnaceIndex].IsRunning)
				{
					for (int streamIndex = 0; streamIndex < streamCount; streamIndex++)
					{
						calc.InputManifold[furnaceIndex, streamIndex] = manifold[furnaceIndex, streamIndex];
						calc.InputManifoldLocks[furnaceIndex, streamIndex] = manifoldLocks[furnaceIndex, streamIndex];
					}

					for (int headerIndex = 0; headerIndex < headerCount; ++headerIndex)
					{
						_manifoldXslpCalc.InputHeaderManifold[furnaceIndex, headerIndex] = headerManifold[furnaceIndex, headerIndex];
					}
				}
			}
		}

		/// <summary>
		/// Only furnace and stream flows and bounds are refreshed; the splits, locks, headers and
		/// load-balance groups keep the values from the last PopulateManifoldCalc.
		/// </summary>
		private void RePopulateManifoldCalc()
		{
			ManifoldCalc calc = ManifoldXslpCalc;
			calc.Debug = Parent.FlowsheetModel.Debug;
			int furnaceCount = Parent.FurnaceNodes.Count;
			int streamCount = Parent.FeedNodes.Count;
			// Populate arrays
			for (int furnaceIndex = 0; furnaceIndex < furnaceCount; ++furnaceIndex)
			{
				FurnaceNode furnaceNode = Parent.FurnaceNodes[furnaceIndex];
				// Stopped furnaces are not touched and keep whatever the calc already holds.
				if (furnaceNode.IsRunning)
				{
					_manifoldXslpCalc.UpdateFurnaceFlow(furnaceIndex, furnaceNode.RequestFlow.CurrentValue);
					_manifoldXslpCalc.UpdateFurnaceMaximumFlow(furnaceIndex, furnaceNode.NettMaximumFlow.CurrentValue);
					_manifoldXslpCalc.UpdateFurnaceMinimumFlow(furnaceIndex, furnaceNode.NettMinimumFlow.CurrentValue);
				}
			}
			FeedStreamNode fsn;
			RecycleStreamNode rsn;
			for (int streamIndex = 0; streamIndex < streamCount; ++streamIndex)
			{
				FeedNodeBase feedNode = Parent.FeedNodes[streamIndex];
				double estimatedFlow = feedNode.EstimatedCurrentMassFlowRate;
				// Stream flows and bounds follow the same rules as PopulateManifoldCalc, but go
				// through the calc's Update methods.
				if ((rsn = feedNode as RecycleStreamNode) != null)
				{
					if (rsn.RecycleEstimatedCompositionFlow == null)
					{
						_manifoldXslpCalc.UpdateStreamFlow(streamIndex, estimatedFlow);
						_manifoldXslpCalc.UpdateStreamMaximumFlow(streamIndex, estimatedFlow);
						_manifoldXslpCalc.UpdateStreamMinimumFlow(streamIndex, estimatedFlow);
					}
					else
					{
						double sum = 0.0;
						foreach (double flow in rsn.RecycleEstimatedCompositionFlow)
						{
							sum += flow;
						}
						if (sum < 0.0)
						{
							sum = 0.0;
						}
						_manifoldXslpCalc.UpdateStreamFlow(streamIndex, sum);
						_manifoldXslpCalc.UpdateStreamMaximumFlow(streamIndex, sum);
						_manifoldXslpCalc.UpdateStreamMinimumFlow(streamIndex, sum);
					}
				}
				else if ((fsn = feedNode as FeedStreamNode) != null)
				{
					_manifoldXslpCalc.UpdateStreamFlow(streamIndex, estimatedFlow);
					_manifoldXslpCalc.UpdateStreamMaximumFlow(streamIndex, fsn.MaximumFlow.CurrentValue);
					_manifoldXslpCalc.UpdateStreamMinimumFlow(streamIndex, fsn.MinimumFlow.CurrentValue);
				}
				else
				{
					_manifoldXslpCalc.UpdateStreamFlow(streamIndex, estimatedFlow);
					_manifoldXslpCalc.UpdateStreamMaximumFlow(streamIndex, 500.0);
					_manifoldXslpCalc.UpdateStreamMinimumFlow(streamIndex, 0.0);
				}
			}
		}

		/// <summary>
		/// True only when both furnaces are running, share furnace type, regression name and
		/// furnace state, and have exactly equal split rows. A running furnace compared with itself
		/// returns true.
		/// </summary>
		internal bool SameSplit(double[,] manifold, int furnaceIndex1, int furnaceIndex2)
		{
			List<FurnaceNode> furnaces = Parent.FurnaceNodes;
			// If either furnace is not running then they are not comparable.
			if (!furnaces[furnaceIndex1].IsRunning || !furnaces[furnaceIndex2].IsRunning )
			{
				return false;
			}
			// Different furnace types are not comparable.
			if (furnaces[furnaceIndex1].UnderlyingFurnace.Type != furnaces[furnaceIndex2].UnderlyingFurnace.Type)
			{
				return false;
			}
			// Different SPFH regressions are not comparable.
			if (furnaces[furnaceIndex1].Regression.Name != furnaces[furnaceIndex2].Regression.Name)
			{
				return false;
			}
			// Different furnace states are not comparable.
			if (furnaces[furnaceIndex1].FurnaceState.CurrentValue != furnaces[furnaceIndex2].FurnaceState.CurrentValue)
			{
				return false;
			}
			// For them to be comparable they need to have the same flow splits.
			for (int streamIndex = 0; streamIndex < manifold.GetLength(1); streamIndex++)
			{
				// Exact double comparison, so splits that differ only by rounding make two
				// furnaces not comparable.
				if (manifold[furnaceIndex1, streamIndex] != manifold[furnaceIndex2, streamIndex])
				{
					return false;
				}
			}
			// If we've got this far then all of the tests have passed and hence they are comparable for the
			// purposes of load balancing.
			return true;
		}

		internal int[] AssignLoadBalanceGroup(double[,] manifold)
		{
			// Group 0 means the furnace belongs to no load-balance group; numbered groups start at
			// 1.
			int[] loadBalanceGroup = new int[Parent.FurnaceNodes.Count];
			int currentGroup = 0;
			for (int furnaceIndex = 0; furnaceIndex < loadBalanceGroup.Length; ++furnaceIndex)
			{
				// Set to lone group.
				loadBalanceGroup[furnaceIndex] = 0;
			}
			// Now we go through and try to assign what we have.
			for (int furnaceIndex1 = 0; furnaceIndex1 < loadBalanceGroup.Length; ++furnaceIndex1)
			{
				// Only running furnaces that are not yet grouped start a search, so each group is
				// created once, by its lowest-index member.
				if (Parent.FurnaceNodes[furnaceIndex1].IsRunning && loadBalanceGroup[furnaceIndex1] == 0)
				{
					// Only later furnaces are searched for the first partner; a furnace with no
					// partner stays in group 0.
					for (int furnaceIndex2 = furnaceIndex1 + 1; furnaceIndex2 < loadBalanceGroup.Length; ++furnaceIndex2)
					{
						if (SameSplit(manifold, furnaceIndex1, furnaceIndex2))
						{
							// Found a pair so increment the currentGroup
							currentGroup++;
							// Apply the currentGroup from here on up the range to handle more than 2 in a 
							// load balance group.
							for (int furnaceIndex3 = furnaceIndex1; furnaceIndex3 < loadBalanceGroup.Length; ++furnaceIndex3)
							{
								// Starting at furnaceIndex1 includes the furnace itself, because
								// SameSplit is true for a running furnace compared with itself.
								// For example, rows A=[0.5,0.5], B=[1,0], C=[0.5,0.5], D=[1,0]
								// give groups [1,2,1,2].
								if (SameSplit(manifold, furnaceIndex1, furnaceIndex3))
								{
									// Found a pair so assign to the current group
									loadBalanceGroup[furnaceIndex3] = currentGroup;
								}
							}
							// After a group is assigned, the partner search stops; the outer loop
							// then skips the members already grouped.
							break;
						}
					}
				}
			}
			// The array is indexed like Parent.FurnaceNodes and is copied into the calc's
			// load-balance inputs for running furnaces.
			return loadBalanceGroup;
		}
	}
}
