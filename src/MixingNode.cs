/*
 * Models a node that adds a second stream, the mix stream, to the stream passing through it and
 * writes the sum to Downstream[0]. The mix stream is either external, described by its own
 * composition, unit cost and a mass flow or a ratio to the through flow, or taken from a linked
 * internal stream node. Linking a node rewires the datums: value callbacks recompute flow, ratio
 * and composition from that node's flows, and SetDatumBehaviours and SetDatumEditStatus make those
 * datums read-only. Simulation adds flows component by component, and BuildEquationsPhase1
 * expresses the same balance as NLP variables and equality constraints, with mix-stream cost in
 * the feed cost equation. Mass flow and flow ratio datums are kept consistent through the total
 * through flow, and XML stores either the linked node's name or the external stream's settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths.Nlp;
using BelneLia.Ethylene.Common;
using System.Xml.XPath;
using System.Xml;
using System.Globalization;

namespace BelneLia.Ethylene.Downstream
{
	/// <summary>
	/// Represents an upstream feed to the plant.
	/// </summary>
	public class MixingNode : EquipmentNodeBase
	{
		/// <summary>
		/// Total mass flow variable of an external mix stream, created by BuildEquationsPhase1 and
		/// read back by GetSolvedValues; it is reset to null at each build and stays null when an
		/// internal stream node is linked.
		/// </summary>
		private NlpVariable _massFlowVariable;
		private bool _fullyBuilt;
		private MixingType _mixerType;
		private MixingFlowValueType _mixFlowValueType;
		private bool _fixedComposition;
		/// <summary>
		/// Name of the linked internal stream node as read from XML, held until the
		/// InternalStreamNode getter resolves it; any assignment to InternalStreamNode clears it.
		/// </summary>
		private string _internalStreamNodeName;
		/// <summary>
		/// When non-null, the mix stream is this node's output and the external settings below are
		/// ignored or overridden.
		/// </summary>
		private InternalStreamNodeBase _internalStreamNode;
		private DoubleScalarDatum _mixStreamCostDatum;
		private DoubleScalarDatum _mixStreamTotalCostDatum;
		private DoubleScalarDatum _mixMassFlowDatum;
		private DoubleScalarDatum _calcMassFlowDatum;
		private DoubleScalarDatum _mixRatioDatum;
		private DoubleScalarDatum _calcMixRatioDatum;
		private DoubleScalarDatum _minimumFlow;
		private DoubleScalarDatum _maximumFlow;
		/// <summary>
		/// Backing full composition list; AddDatumsToCollection attaches it as FullCompositionDatum
		/// of the composition datum, and MixStreamComposition reads its current value.
		/// </summary>
		private CompositionFractionListDatum _mixStreamFullCompositionDatum;
		private MassFractionCompositionDatum _mixStreamCompositionDatum;
		/// <summary>
		/// Group named "mixStream" that holds the mix-stream datums and is nested inside this
		/// node's Datums.
		/// </summary>
		private DatumCollection _mixStreamDatums;

		/// <summary>
		/// One IconShadow is cached per runtime type, so the Mixer image is wrapped once per type
		/// and later nodes reuse the cached shadow.
		/// </summary>
		protected override void DrawingInit()
		{
			IconShadow cs;
			if (!ClassIconShadowCache.TryGetValue(GetType(), out cs))
			{
				cs = new IconShadow(Resources.Mixer);
				ClassIconShadowCache.Add(GetType(), cs);
			}
			InitIconShadow(cs);
		}

		/// <summary>
		/// Reserves room for the mix-stream icon to the left and for the icon plus two text lines
		/// either above or below the node, matching where Draw places them.
		/// </summary>
		public override UnitSizeInfo Size(Graphics canvas, EquipmentNodeDrawingSupport support)
		{
			if (support == null)
			{
				throw new ArgumentNullException("support");
			}

			// The base size is extended, so the internal width is added after the equipment's own
			// measurements.
			UnitSizeInfo result = base.Size(canvas, support);
			Image internalIcon;
			if (_internalStreamNode != null)
				internalIcon = _internalStreamNode.Icon;
			else
				internalIcon = Resources.ExternalStream;

			result.Internal = internalIcon.Width;
			result.ShiftRight(internalIcon.Width);

			// Streams in the first half of the upstream node's streams get the mix icon above, the
			// rest below; with 2 streams, stream 0 gives 0 < 2 (up) and stream 1 gives 2 < 2 false
			// (down). Draw uses the same test, so both must change together.
			if (MyStreamNumber * 2 < Upstream.NumberStreams)
				result.PadUp(internalIcon.Height + support.TextFont.Height * 2);
			else
				result.PadDown(internalIcon.Height + support.TextFont.Height * 2);

			return result;
		}

		/// <summary>
		/// Draws the node offset right by the internal icon width, then an arrow leading from the
		/// mix-stream icon into the node, the icon itself and the mix-stream name.
		/// </summary>
		public override void Draw(Graphics canvas, PointF origin, EquipmentNodeDrawingSupport support,
			EquipmentDrawDictionary drawnEquipment, StreamDrawDictionary drawnStreams)
		{
			if (canvas == null)
			{
				throw new ArgumentNullException("canvas");
			}

			if (support == null)
			{
				throw new ArgumentNullException("support");
			}

			int arrowDirection;
			int arrowYAdjust;
			float yPosition;
			Image internalIcon;
			if (InternalStreamNode != null)
				internalIcon = _internalStreamNode.Icon;
			else
				internalIcon = Resources.ExternalStream;

			// This shift mirrors the ShiftRight in Size so the node body sits in the space Size
			// reserved.
			origin = new PointF(origin.X + internalIcon.Width, origin.Y);
			base.Draw(canvas, origin, support, drawnEquipment, drawnStreams);

			using (EquipmentNodeDrawingSupport localSupport = new EquipmentNodeDrawingSupport())
			{
				// Direction -1 draws upward; the Y adjust of -1 places the icon's top one icon
				// height above the arrow start so it ends at the arrow, while 0 draws it downward
				// from the start.
				if (MyStreamNumber * 2 < Upstream.NumberStreams)
				{
					arrowDirection = -1;
					arrowYAdjust = -1;
				}
				else
				{
					arrowDirection = 1;
					arrowYAdjust = 0;
				}

				// yPosition is assigned inside the argument list as the arrow's start point; with
				// an icon height of 32 drawn upward it is origin.Y - 24 and the arrow ends at
				// origin.Y - 8.
				localSupport.DrawArrow(canvas, origin.X - 10, origin.X - 10, origin.X,
					yPosition = origin.Y + arrowDirection * 0.75f * Icon.Height, origin.Y + arrowDirection * Icon.Height / 4, null, null);
			}

			// Orion mode draws only an outline rectangle where the icon image would otherwise go.
			if (support.DrawMode == DrawMode.Orion)
				canvas.DrawRectangle(Pens.Black, new Rectangle((int)origin.X - 10 - internalIcon.Width / 2, (int)yPosition + arrowYAdjust * internalIcon.Height, internalIcon.Width, internalIcon.Height));
			else
				canvas.DrawImage(internalIcon, origin.X - 10 - internalIcon.Width / 2, yPosition + arrowYAdjust * internalIcon.Height,
					internalIcon.Width, internalIcon.Height);
		
			// Moves past the icon so the label box starts on the far side of it from the node.
			yPosition += arrowDirection * internalIcon.Height;
		
			// The label is skipped for an empty name, but the arrow and icon are still drawn.
			if (String.IsNullOrEmpty(MixStreamName))
				return;

			using (StringFormat format = new StringFormat())
			{
				format.Alignment = StringAlignment.Center;
				format.Trimming = StringTrimming.EllipsisCharacter;

				// Above the node the text is pushed to the bottom of its box so it sits against
				// the icon.
				if (arrowDirection < 0)
					format.LineAlignment = StringAlignment.Far;
			
				// The label box is two text lines high and twice the node icon width, starting one
				// icon width left of the arrow.
				canvas.DrawString(MixStreamName, support.TextFont, Brushes.Black,
					new RectangleF(origin.X - 10 - Icon.Width, yPosition + arrowYAdjust * support.TextFont.Height * 2,
						Icon.Width * 2, support.TextFont.Height * 2), format);
			}
		}

		/// <summary>
		/// Decides whether to build this node's phase-one equations and whether to carry on to
		/// Downstream[0]; nothing happens until upstream has assigned EquationVariables. A recycle
		/// link always rebuilds because BuildEquationsPhase1 only fills missing variables and
		/// equations for it, and the branch continues downstream only if this call is what first
		/// gave Downstream[0] variables.
		/// </summary>
		internal override void BuildBranchEquationsPhase1(EquipmentNodeEquationSupport equations)
		{
			if (EquationVariables == null)
				return;

			if (InternalStreamNode is InternalRecycleNode)
			{
				if (Downstream[0].EquationVariables == null)
				{
					BuildEquationsPhase1(equations);

					if (Downstream[0].EquationVariables != null)
						Downstream[0].BuildBranchEquationsPhase1(equations);
				}
				else
					BuildEquationsPhase1(equations);
			}
			else
			{
				// Without a recycle link, a downstream node that already has variables means this
				// branch was built before.
				if (Downstream[0].EquationVariables != null)
					return;

				BuildEquationsPhase1(equations);

				if (Downstream[0].EquationVariables != null)
					Downstream[0].BuildBranchEquationsPhase1(equations);
			}
		}

		/// <summary>
		/// Builds the component balance: each downstream component variable equals this node's
		/// component variable plus the mix stream's contribution. The three early exits wait for a
		/// non-recycle internal node's variables, wait for this node's own variables, and skip a
		/// downstream side already built unless a recycle is linked.
		/// </summary>
		internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
		{
			if (InternalStreamNode != null && !(InternalStreamNode is InternalRecycleNode) &&
				InternalStreamNode.EquationVariables == null)
				return;

			if (EquationVariables == null)
				return;

			if (Downstream[0].EquationVariables != null && InternalStreamNode is InternalRecycleNode == false)
				return;

			// Cleared so that GetSolvedValues cannot read a variable from an earlier build;
			// internal-stream paths leave it null.
			_massFlowVariable = null;
			if (InternalStreamNode != null)
			{
				const double zero = 0;

				// A recycle rebuild keeps the existing downstream collection so variables from a
				// previous pass are reused.
				if (Downstream[0].EquationVariables == null)
					Downstream[0].EquationVariables = new CompositionVariableCollection();
				// Recycle path: for each component the downstream variable is created once, and
				// the equation -down + own + recycle = 0 is added only if none with that name
				// exists, so repeated calls do not duplicate it.
				if (InternalStreamNode is InternalRecycleNode)
				{
					for (int index = 0; index < CompositionDataCollection.Components.Count; index++)
					{
						if (Downstream[0].EquationVariables[index] == null)
						{
							Downstream[0].EquationVariables[index] = equations.CreateVariable(this, Names.Combine(EquationCompositionVariableName(index), "MIX"), -1.0, 500.0,
								Math.Max(0.0, Downstream[0].CalculatedCurrentFullMassComposition[index]), 1.0);
						}

						if (InternalStreamNode.EquationVariables != null)
						{
							string massFlowName = Names.Combine(new[] { EquationCompositionVariableName(index), "MIX" });

							if (!equations.Equations.Equations.ContainsKey(massFlowName))
							{
								try
								{
									NlpEquation massFlowEquation = equations.CreateEquation(this, massFlowName, NlpEquationType.Equal, zero).AddTerm(-1.0,
										Downstream[0].EquationVariables[index]);

									if (EquationVariables[index] != null)
										massFlowEquation = massFlowEquation.AddTerm(1.0, EquationVariables[index]);
									if (InternalStreamNode.EquationVariables[index] != null)
									{
										massFlowEquation.AddTerm(1.0,
											InternalStreamNode.EquationVariables[index]);
										// When the recycle node shares the downstream variable
										// object, that variable would appear with both -1 and +1,
										// and its bounds are pinned to zero.
										if (InternalStreamNode.EquationVariables[index] ==
											Downstream[0].EquationVariables[index])
										{
											InternalStreamNode.EquationVariables[index].Maximum =
												InternalStreamNode.EquationVariables[index].Minimum =
													zero;
										}
									}
								}
								catch
								{
									return;
								}
							}
						}
					}

					return;
				}

				// Non-recycle internal stream: if only one side has a variable for a component,
				// the downstream slot reuses it directly with no equation; if both do, a new
				// variable is tied to their sum.
				for (int index = 0; index < CompositionDataCollection.Components.Count; index++)
					if (InternalStreamNode.EquationVariables[index] == null)
						Downstream[0].EquationVariables[index] = EquationVariables[index];
					else if (EquationVariables[index] == null)
						Downstream[0].EquationVariables[index] = InternalStreamNode.EquationVariables[index];
					else
					{
						Downstream[0].EquationVariables[index] = equations.CreateVariable(this, Names.Combine(EquationCompositionVariableName(index), "MIX"), -1.0, 500.0,
							Math.Max(0.0, Downstream[0].CalculatedCurrentFullMassComposition[index]), 1.0);

						equations.CreateEquation(this, Names.Combine(EquationCompositionVariableName(index), "MIX"), NlpEquationType.Equal, zero)
							.AddTerm(-1.0, Downstream[0].EquationVariables[index])
							.AddTerm(1.0, EquationVariables[index])
							.AddTerm(1.0, InternalStreamNode.EquationVariables[index]);
					}

				return;
			}

			// External mix stream from here on; variables in inputFeeds are Input-direction and
			// mostly linked to datums, while inputCosts holds Output-direction ones.
			CompositionFraction localFullComposition = MixStreamComposition;
			CompositionVariableCollection mixStreamCompositionVariables = null;
			NlpDictionary inputFeeds = equations.CreateCollection(this, Names.Combine(EquationPrefix,
				"OP", "IN"), NlpDictionary.TransferDirection.Input);
			NlpDictionary inputCosts = equations.CreateCollection(this, Names.Combine(EquationPrefix,
				"OP", "OUT"), NlpDictionary.TransferDirection.Output);

			// With variable composition, GenerateLumpedInputs creates one variable per component
			// plus a total flow variable; the total is removed from the lumped input collection,
			// whose name depends on PIMS mode, so it can be placed in inputFeeds or inputCosts
			// below.
			if (FixedComposition == false)
			{
				mixStreamCompositionVariables = new CompositionVariableCollection();
				_massFlowVariable = equations.GenerateLumpedInputs(this, Names.Combine(EquationPrefix, "IN"), mixStreamCompositionVariables,
					_mixStreamCompositionDatum, MixerType == MixingType.FlowRate ? _mixMassFlowDatum : null,
					FlowsheetModel.CombineHighWeightComponents);
				equations.Equations.Collections[Names.Combine(EquationPrefix, "IN",
					equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS
					? Names.Combine("LUMP", "IN") : "IN")].Remove(_massFlowVariable.Name);

				// Schedulable or Calculated flow rate: the total is fixed at the datum value and
				// linked to it. Fixed flow rate: fixed but not linked. Anything else, including
				// every flow ratio mixer: left free and put among the outputs.
				if (MixerType == MixingType.FlowRate &&
					(MixFlowValueType == MixingFlowValueType.Schedulable ||
					MixFlowValueType == MixingFlowValueType.Calculated))
				{
					_massFlowVariable.Maximum = _massFlowVariable.Minimum = _mixMassFlowDatum.CurrentValue;
					equations.LinkAdd(_massFlowVariable, _mixMassFlowDatum, 0);
					inputFeeds.Add(_massFlowVariable);
				}
				else if (MixerType == MixingType.FlowRate && MixFlowValueType == MixingFlowValueType.Fixed)
				{
					_massFlowVariable.Maximum = _massFlowVariable.Minimum = _mixMassFlowDatum.CurrentValue;
					inputCosts.Add(_massFlowVariable);
				}
				else
					inputCosts.Add(_massFlowVariable);
			}

			// Fixed composition skips GenerateLumpedInputs, so the total flow variable is built
			// here with the same three cases; the free case ranges from -1 to 500, starting at
			// MixMassFlow.
			if (_massFlowVariable == null)
			{
				if (MixerType == MixingType.FlowRate &&
					(MixFlowValueType == MixingFlowValueType.Schedulable ||
					MixFlowValueType == MixingFlowValueType.Calculated))
				{
					_massFlowVariable = equations.CreateVariable(this, Names.Combine(EquationPrefix, Names.TotalFlow, "IN"),
						MixMassFlow, MixMassFlow, MixMassFlow, 1.0);
					equations.LinkAdd(_massFlowVariable, _mixMassFlowDatum, 0);
					inputFeeds.Add(_massFlowVariable);
				}
				else if (MixerType == MixingType.FlowRate && MixFlowValueType == MixingFlowValueType.Fixed)
				{
					_massFlowVariable = equations.CreateVariable(this, Names.Combine(EquationPrefix, Names.TotalFlow, "IN"),
						MixMassFlow, MixMassFlow, MixMassFlow, 1.0);
					inputCosts.Add(_massFlowVariable);
				}
				else
				{
					_massFlowVariable = equations.CreateVariable(this, Names.Combine(EquationPrefix, Names.TotalFlow, "IN"), -1.0, 500.0,
						MixMassFlow, 1.0);
					inputCosts.Add(_massFlowVariable);
				}
			}

			// Limited flow becomes soft bounds outside PIMS: min and max variables fixed to the
			// datum values (unknown min gives 0, unknown max gives 500) are linked and applied to
			// the flow variable with weight 1/10 = 0.1, squared or linear per the LP settings. In
			// PIMS mode the flow variable is moved to the input feeds instead.
			if (MixFlowValueType == MixingFlowValueType.Limited)
			{
				if (equations.BuildMode != EquipmentNodeEquationSupport.EquationBuildMode.PIMS)
				{
					double value = MinimumFlow.HasCurrentState(DatumState.Unknown) ? 0.0 : MinimumFlow.CurrentValue;
					const double softWeight = 10.0;
					NlpVariable lumpedMinVariable;

					lumpedMinVariable = equations.CreateVariable(this, Names.Combine(_massFlowVariable.Name, "MIN",
						"IN"), value, value, value, _massFlowVariable.Typical);
					equations.LinkAdd(lumpedMinVariable, MinimumFlow, 0);
					inputFeeds.Add(lumpedMinVariable);
					_massFlowVariable.AddMinimum(lumpedMinVariable, 1 / softWeight, 
						PenaltyDeviation.Subtract, equations.OperationalPenaltyEquation,
						FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);

					value = MaximumFlow.HasCurrentState(DatumState.Unknown) ? 500.0 : MaximumFlow.CurrentValue;
					lumpedMinVariable = equations.CreateVariable(this, Names.Combine(_massFlowVariable.Name, "MAX",
						"IN"), value, value, value, _massFlowVariable.Typical);
					equations.LinkAdd(lumpedMinVariable, MaximumFlow, 0);
					inputFeeds.Add(lumpedMinVariable);
					_massFlowVariable.AddMaximum(lumpedMinVariable, 1 / softWeight,
						PenaltyDeviation.Subtract, equations.OperationalPenaltyEquation,
						FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
				}
				else
				{
					inputCosts.Remove(_massFlowVariable);
					inputFeeds.Add(_massFlowVariable);
				}
			}

			// Unit cost becomes a fixed variable linked to the cost datum, and the feed cost
			// equation gets a term pairing it with the flow variable, so cost is flow times unit
			// cost.
			NlpVariable lumpVariable;
			lumpVariable = equations.CreateVariable(this, Names.Combine(EquationPrefix, Names.MixCost, "IN"), MixStreamValue,
				MixStreamValue, MixStreamValue, 100.0);
			equations.LinkAdd(lumpVariable, MixStreamCostDatum, 0);
			equations.FeedCostEquation.AddTerm(1.0, _massFlowVariable, lumpVariable);
			inputFeeds.Add(lumpVariable);
			// A fresh collection replaces any downstream variables, so each slot below is set for
			// this build only.
			Downstream[0].EquationVariables = new CompositionVariableCollection();

			switch (MixerType)
			{
				case MixingType.FlowRate:
					switch (MixFlowValueType)
					{
						case MixingFlowValueType.Fixed:
							// Fixed flow with fixed composition: a component absent from the mix
							// stream passes through on the node's own variable; otherwise -down +
							// own = -MixMassFlow x fraction, so with flow 10 and fraction 0.2 the
							// downstream value is own + 2.
							if (FixedComposition)
							{
								for (int index = 0; index < CompositionDataCollection.Components.Count; index++)
								{
									if (localFullComposition[index] == 0.0)
										Downstream[0].EquationVariables[index] = EquationVariables[index];
									else
									{
										NlpVariable equationVariable = equations.CreateVariable(this, Names.Combine(EquationCompositionVariableName(index),
											"MIX"), -1.0, 500.0,
											Math.Max(0.0, Downstream[0].CalculatedCurrentFullMassComposition[index]), 1.0);

										Downstream[0].EquationVariables[index] = equationVariable;

										NlpEquation equation = equations.CreateEquation(this, equationVariable.Name, NlpEquationType.Equal, -MixMassFlow *
											localFullComposition[index]);

										equation.AddTerm(-1.0, equationVariable);

										if (EquationVariables[index] != null)
											equation.AddTerm(1.0, EquationVariables[index]);
									}
								}
							}
							else
							{
								// Fixed flow with variable composition: a component with no own
								// variable takes the lumped component variable directly; otherwise
								// down = own + lumped component.
								for (int index = 0; index < CompositionDataCollection.Components.Count; index++)
								{
									if (EquationVariables[index] == null)
										Downstream[0].EquationVariables[index] = mixStreamCompositionVariables[index];
									else
									{
										NlpVariable equationVariable = equations.CreateVariable(this, Names.Combine(EquationCompositionVariableName(index), "MIX"), -1.0, 500.0,
											Math.Max(0.0, Downstream[0].CalculatedCurrentFullMassComposition[index]), 1.0);

										Downstream[0].EquationVariables[index] = equationVariable;

										NlpEquation equation = equations.CreateEquation(this, equationVariable.Name, NlpEquationType.Equal, 0.0);

										equation.AddTerm(-1.0, equationVariable)
												.AddTerm(1.0, mixStreamCompositionVariables[index])
												.AddTerm(1.0, EquationVariables[index]);
									}
								}
							}
							break;
						case MixingFlowValueType.Schedulable:
						case MixingFlowValueType.Calculated:
						case MixingFlowValueType.Limited:
							// Schedulable, calculated or limited flow: down = own + fraction x
							// flow variable for fixed composition, or own + lumped component
							// variable otherwise; zero fractions with fixed composition pass
							// through unchanged.
							for (int index = 0; index < CompositionDataCollection.Components.Count; index++)
							{
								if (FixedComposition && localFullComposition[index] == 0.0)
									Downstream[0].EquationVariables[index] = EquationVariables[index];
								else
								{
									NlpVariable equationVariable = equations.CreateVariable(this,
										Names.Combine(EquationCompositionVariableName(index), "MIX"), -1.0, 500.0,
										Math.Max(0.0, Downstream[0].CalculatedCurrentFullMassComposition[index]), 1.0);

									Downstream[0].EquationVariables[index] = equationVariable;

									NlpEquation equation = equations.CreateEquation(this, equationVariable.Name,
										NlpEquationType.Equal, 0.0);

									equation.AddTerm(-1.0, equationVariable);

									if (EquationVariables[index] != null)
										equation.AddTerm(1.0, EquationVariables[index]);

									if (FixedComposition)
										equation.AddTerm(localFullComposition[index], _massFlowVariable);
									else
										equation.AddTerm(1.0, mixStreamCompositionVariables[index]);
								}
							}
							break;
					}
					
					break;
				// Flow ratio mixers tie the mix flow to the node's total through flow: -flow +
				// ratio x TotalFlow = 0, so a ratio of 0.1 on a through flow of 50 gives a mix
				// flow of 5.
				case MixingType.FlowRatio:
					NlpEquation massFlowEquation = equations.CreateEquation(this, Names.Combine(EquationPrefix, "BALANCE"),
						NlpEquationType.Equal, 0.0);

					massFlowEquation.AddTerm(-1.0, _massFlowVariable);
					// Called before TotalFlow is used in the balance terms below.
					equations.BuildMassFlowSumVariable(this);
					// A Fixed ratio enters as a constant coefficient; other types use a ratio
					// variable that is fixed and linked to the ratio datum, except for Limited
					// outside PIMS, where it is left free between -1 and 500.
					if (MixFlowValueType == MixingFlowValueType.Fixed)
						massFlowEquation.AddTerm(MixRatioFlow, EquationVariables.TotalFlow);
					else
					{
						NlpVariable massFlowRatioVariable = equations.CreateVariable(this, Names.Combine(EquationPrefix, "RATIO",
							"IN"), -1.0, 500.0, MixRatioFlow, 1.0);

						if (equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS ||
							MixFlowValueType != MixingFlowValueType.Limited)
						{
							massFlowRatioVariable.Maximum = massFlowRatioVariable.Minimum = MixRatioFlow;
							equations.LinkAdd(massFlowRatioVariable, _mixRatioDatum, 0);
							inputFeeds.Add(massFlowRatioVariable);
						}
						else
							inputCosts.Add(massFlowRatioVariable);

						massFlowEquation.AddTerm(1.0, massFlowRatioVariable, EquationVariables.TotalFlow);
					}

					// Same component balance as the flow rate cases, but these downstream
					// variables are bounded from 0 to 1.0E+20.
					for (int index = 0; index < CompositionDataCollection.Components.Count; index++)
					{
						if (FixedComposition && localFullComposition[index] == 0.0)
							Downstream[0].EquationVariables[index] = EquationVariables[index];
						else
						{
							NlpVariable massFlowCompositionVariable = equations.CreateVariable(this,
								Names.Combine(EquationCompositionVariableName(index), "MIX"), 0.0, 1.0E+20,
								Math.Max(0.0, Downstream[0].CalculatedCurrentFullMassComposition[index]), 1.0);

							
							Downstream[0].EquationVariables[index] = massFlowCompositionVariable;

							NlpEquation massFlowCompositionEquation = equations.CreateEquation(this, massFlowCompositionVariable.Name,
								NlpEquationType.Equal, 0.0);

							massFlowCompositionEquation.AddTerm(-1.0, massFlowCompositionVariable);

							if (EquationVariables[index] != null)
								massFlowCompositionEquation.AddTerm(1.0, EquationVariables[index]);

							if (FixedComposition)
								massFlowCompositionEquation.AddTerm(localFullComposition[index], _massFlowVariable);
							else
								massFlowCompositionEquation.AddTerm(1.0, mixStreamCompositionVariables[index]);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Achieved mix flow comes from the solver for an external stream; with a linked node there
		/// is no flow variable, so NaN is stored.
		/// </summary>
		public override void GetSolvedValues(EquipmentNodeEquationSupport equations)
		{
			if (equations == null)
				throw new ArgumentNullException("equations");

			base.GetSolvedValues(equations);

			if (InternalStreamNode == null)
				CalcMixMassFlow.CurrentValue = _massFlowVariable.VariableValue(equations.Solver);
			else
				CalcMixMassFlow.CurrentValue = Double.NaN;
		}

		public DoubleScalarDatum MinimumFlow
		{
			get
			{
				return _minimumFlow;
			}
		}

		public DoubleScalarDatum MaximumFlow
		{
			get
			{
				return _maximumFlow;
			}
		}

		public DoubleScalarDatum CalcMixMassFlow
		{
			get
			{
				return _calcMassFlowDatum;
			}
		}

		public DoubleScalarDatum CalcMixRatio
		{
			get
			{
				return _calcMixRatioDatum;
			}
		}

		// Note that this variable is used just to store the current value so that the data model 
		// can be recreated.
		private string _mixStreamName = String.Empty;

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		/// <param name="flowsheetModel">The flowsheet model containing the node.</param>
		public MixingNode(FlowsheetModel flowsheetModel)
			: base(flowsheetModel)
		{
			// Composition datum must already exist here, since its value is read below.
			SetNumberStreams(1);
			Description = Resources.MixingName;
			DefaultNamePrefix = Resources.PrefixMixing;

			//
			// Set all of the composition values to 1/Count to ensure the value adds to 1.0
			//
			CompositionFraction mixStreamCompositionValue = _mixStreamCompositionDatum.CurrentValue;
			
			try
			{
				mixStreamCompositionValue.BeginUpdate();

				// Spreads the default composition evenly so it sums to 1; with 4 components each
				// gets 0.25. BeginUpdate and EndUpdate group the writes into one update.
				for (int index = 0; index < mixStreamCompositionValue.Count; index++)
					mixStreamCompositionValue[index] = 1.0 / mixStreamCompositionValue.Count;
			}
			finally
			{
				mixStreamCompositionValue.EndUpdate();
			}
		}

		protected override void InitDatumCollection()
		{
			Datums = DatumCollection.Create(this, "mixer");
		}

		/// <summary>
		/// Creates the mix-stream datums after the base ones; flow and ratio get the change
		/// callback that keeps them consistent, and min and max act as warning limits for both the
		/// requested and achieved flow.
		/// </summary>
		protected override void AddDatumsToCollection()
		{
			base.AddDatumsToCollection();

			_mixStreamCostDatum = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "mixStream.streamCost",
				DatumBehaviour.Schedulable, this, true, true);
			_mixStreamTotalCostDatum = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "mixStream.totalCost",
				DatumBehaviour.Output, this, true, true);
			_mixMassFlowDatum = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "mixStream.massFlowRate",
				DatumBehaviour.Configurable, this, true, true);
			_mixMassFlowDatum.Description = Resources.MixStreamFlowDescription;
			_mixMassFlowDatum.DatumChangedCallback += DatumValueChangedCallback;
			_mixRatioDatum = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "mixStream.flowRatio",
				DatumBehaviour.Intermediate, this, true, true);
			_mixRatioDatum.DatumChangedCallback += DatumValueChangedCallback;
			_minimumFlow = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "mixStream.flowMinimum",
				DatumBehaviour.Configurable, this, true, true);
			_minimumFlow.ValueForDefault = 0.0;
			_maximumFlow = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "mixStream.flowMaximum",
				DatumBehaviour.Configurable, this, true, true);
			_maximumFlow.ValueForDefault = 0.0;
			_mixMassFlowDatum.MinWarningDatum = _minimumFlow;
			_mixMassFlowDatum.MaxWarningDatum = _maximumFlow;

			// The full composition list is not added to the group directly; it is reached through
			// the composition datum's FullCompositionDatum.
			_mixStreamFullCompositionDatum = CompositionFractionListDatum.Create(FlowsheetModel.DataModel,
				"mixStream.composition", DatumBehaviour.Configurable, this, true, true, false, null);
			_mixStreamCompositionDatum = new MassFractionCompositionDatum("composition", Resources.Composition,
				Resources.CompositionOfMixingStream, DatumBehaviour.Configurable, this, Units.FractionPercent, true,
				true);
			_mixStreamCompositionDatum.FullCompositionDatum = _mixStreamFullCompositionDatum;

			_calcMassFlowDatum = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "mixStream.flowRateAchieved",
				DatumBehaviour.Output, this, false, true);
			_calcMassFlowDatum.MinWarningDatum = _minimumFlow;
			_calcMassFlowDatum.MaxWarningDatum = _maximumFlow;
			_calcMassFlowDatum.ValueForDefault = 0.0;

			_calcMixRatioDatum = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "mixStream.flowRatioAchieved",
				DatumBehaviour.Output, this, false, true);

			_mixStreamDatums = DatumCollection.Create(this, "mixStream");
			_mixStreamDatums.AddDatum(_mixMassFlowDatum);
			_mixStreamDatums.AddDatum(_mixRatioDatum);
			_mixStreamDatums.AddDatum(_minimumFlow);
			_mixStreamDatums.AddDatum(_maximumFlow);
			_mixStreamDatums.AddDatum(_mixStreamCostDatum);
			_mixStreamDatums.AddDatum(_mixStreamTotalCostDatum);
			_mixStreamDatums.AddDatum(_mixStreamCompositionDatum);
			_mixStreamDatums.AddDatum(_calcMassFlowDatum);
			_mixStreamDatums.AddDatum(_calcMixRatioDatum);
			Datums.AddDatum(_mixStreamDatums);
		}

		/// <summary>
		/// Keeps flow and ratio consistent for the changed key: a flow change sets ratio = flow /
		/// total, and a ratio change sets flow = ratio x total. With flow 5 and a through flow of
		/// 50 the ratio becomes 0.1.
		/// </summary>
		public void DatumValueChangedCallback(Datum datum, DatumChangedEventArgs e)
		{
			if (e == null)
				throw new ArgumentNullException("e");

			// Ignores batch starts, key additions and removals, and any event that is not a value
			// change.
			if ((e.EventType & DatumEventType.BeginUpdate) ==
				DatumEventType.BeginUpdate ||
				(e.EventType & DatumEventType.KeyAdded) ==
				DatumEventType.KeyAdded ||
				(e.EventType & DatumEventType.KeyRemoved) ==
				DatumEventType.KeyRemoved ||
				(e.EventType & DatumEventType.ValueChanged) !=
				DatumEventType.ValueChanged)
			{
				return;
			}
			
			if (ReferenceEquals(datum, _mixMassFlowDatum))
			{
				// For an external stream only the datum matching MixerType drives the other, so a
				// ratio written from a flow change is not turned back into a flow.
				if (InternalStreamNode != null || MixerType == MixingType.FlowRate)
				{
					double totalFlow = GetTotalFeedMassFlow(e.ChangedKey);

					//
					// Normally this would not be zero but there are outside possibilities with scaling issues (F(x) 0)
					// or edge cases in Path Of Least Resistance
					//
					if (totalFlow > 0)
					{
						_mixRatioDatum.SetKeyValue(e.ChangedKey, _mixMassFlowDatum.GetKeyValue(e.ChangedKey) /
							totalFlow);
						return;
					}
				}
			}
			else if (ReferenceEquals(datum, _mixRatioDatum))
			{
				if (InternalStreamNode != null || MixerType == MixingType.FlowRatio)
				{
					double totalFlow = GetTotalFeedMassFlow(e.ChangedKey);

					//
					// Normally this would not be zero but there are outside possibilities with scaling issues (F(x) 0)
					// or edge cases in Path Of Least Resistance
					//
					if (totalFlow > 0)
					{
						_mixMassFlowDatum.SetKeyValue(e.ChangedKey, _mixRatioDatum.GetKeyValue(e.ChangedKey) *
							totalFlow);
					}
				}
			}
		}

		/// <summary>
		/// Installed as the value callback while an internal node is linked: flow and ratio are
		/// derived from that node's flows, and composition is its normalised component flows, so
		/// flows of 2, 6 and 2 give 0.2, 0.6 and 0.2.
		/// </summary>
		protected override object GetDatumValue(Datum datum, object key, object value, bool createNew)
		{
			if (ReferenceEquals(datum, _mixMassFlowDatum))
			{
				if (_internalStreamNode != null)
					return GetMixMassFlow(key);
				else
					return value;
			}
			else if (ReferenceEquals(datum, _mixRatioDatum))
			{
				if (_internalStreamNode != null)
					return GetMixRatioFlow(key);
				else
					return value;
			}
			else if (ReferenceEquals(datum, _mixStreamCompositionDatum))
			{
				// A missing value is replaced by a new fraction only when the caller asked for one
				// to be created.
				if (value == null &&
					createNew)
				{
					value = new CompositionFraction();
				}

				if (_internalStreamNode != null)
				{
					CompositionFraction fraction = (CompositionFraction)value;
					MassFlowCollection flows = _internalStreamNode.
						GetCalculatedFullMassComposition(key);
					double flow = EquipmentNodeDataSupport.SumStreamMassFlows(flows);

					// Zero total flow leaves the fraction unchanged rather than dividing by zero.
					if (flow > 0)
					{
						try
						{
							fraction.BeginUpdate();

							for (int index = 0; index < fraction.Count; index++)
								fraction[index] = flows[index] / flow;
						}
						finally
						{
							fraction.EndUpdate();
						}
					}
				}

				return value;
			}

			return base.GetDatumValue(datum, key, value, createNew);
		}

		public override void DeleteNode(bool deleteDownstream)
		{
			// Unlinking first clears the internal node's DownstreamNode before the node is
			// removed.
			InternalStreamNode = null;
			base.DeleteNode(deleteDownstream);
		}

		/// <summary>
		/// With a linked node its name is shown; the setter always stores the external name, which
		/// WriteXml persists.
		/// </summary>
		public string MixStreamName
		{
			get
			{
				if (InternalStreamNode != null)
					return _internalStreamNode.Name;
				else
					return _mixStreamName;
			}
			set
			{
				_mixStreamName = value;
			}
		}

		public InternalStreamNodeBase InternalStreamNode
		{
			get
			{
				// Lazy resolution of a name loaded by ReadXml; assigning through the setter clears
				// the name. If the lookup finds nothing, the reference is unchanged, so the name
				// stays and the lookup is retried on the next read.
				if (_internalStreamNode == null && !String.IsNullOrEmpty(_internalStreamNodeName))
				{
					InternalStreamNode = EquipmentNodeDataSupport.FindInternalStreamNodeByName(_internalStreamNodeName,
						this);
				}

				return _internalStreamNode;
			}
			set
			{
				// Linking detaches the previous node's DownstreamNode before attaching this node
				// to the new one.
				if (!ReferenceEquals(_internalStreamNode, value))
				{
					_internalStreamNodeName = null;

					if (_internalStreamNode != null)
						_internalStreamNode.DownstreamNode = null;

					_internalStreamNode = value;

					if (_internalStreamNode != null)
					{
						_internalStreamNode.DownstreamNode = this;
						// results from internal streams would be circular.
						_mixMassFlowDatum.OnGetDatumValueCallback = _mixRatioDatum.OnGetDatumValueCallback =
							_mixStreamCompositionDatum.OnGetDatumValueCallback =
							GetDatumValue;
						// Set through the field, so the MixFlowValueType setter is bypassed;
						// SetDatumBehaviours below applies it.
						_mixFlowValueType = MixingFlowValueType.Fixed;
					}
					else
					{
						_mixMassFlowDatum.OnGetDatumValueCallback = _mixRatioDatum.OnGetDatumValueCallback =
							_mixStreamCompositionDatum.OnGetDatumValueCallback =
							null;
					}

					SetDatumBehaviours();
					SetDatumEditStatus();
				}
			}
		}

		public MixingFlowValueType MixFlowValueType
		{
			get
			{
				return _mixFlowValueType;
			}
			// Changing the type reassigns datum behaviours, which also clears the model's
			// equations.
			set
			{
				if (_mixFlowValueType != value)
				{
					_mixFlowValueType = value;
					SetDatumBehaviours();
				}
			}
		}

		/// <summary>
		/// The flow value type sets the behaviour of whichever datum drives the stream (flow for
		/// FlowRate, ratio for FlowRatio), and the other is Intermediate. A linked node makes flow,
		/// ratio, composition and cost Intermediate, since they are derived.
		/// </summary>
		private void SetDatumBehaviours()
		{
			var localBehaviourType = DatumBehaviour.Intermediate;

			if (InternalStreamNode == null)
			{
				switch (_mixFlowValueType)
				{
					case MixingFlowValueType.Limited:
					case MixingFlowValueType.Schedulable:
						localBehaviourType = DatumBehaviour.Schedulable;
						break;
					case MixingFlowValueType.Calculated:
						localBehaviourType = DatumBehaviour.CalculatedInput;
						break;
					default:
						localBehaviourType = DatumBehaviour.Configurable;
						break;
				}
			}
			
			if (InternalStreamNode == null)
			{
				// Fixed composition is a design-time setting; otherwise it can be changed as
				// configuration.
				ParameterDatumSupport.SetDatumBehaviourType(_mixStreamCompositionDatum, _fixedComposition ?
					DatumBehaviour.DesignTime : DatumBehaviour.Configurable);
				ParameterDatumSupport.SetDatumBehaviourType(_mixStreamCostDatum, DatumBehaviour.Schedulable);

			}
			else
			{
				ParameterDatumSupport.SetDatumBehaviourType(_mixStreamCompositionDatum, DatumBehaviour.Intermediate);
				ParameterDatumSupport.SetDatumBehaviourType(_mixStreamCostDatum, DatumBehaviour.Intermediate);
			}

			if (_mixerType == MixingType.FlowRate)
			{
				ParameterDatumSupport.SetDatumBehaviourType(_mixMassFlowDatum, localBehaviourType);
				ParameterDatumSupport.SetDatumBehaviourType(_mixRatioDatum, DatumBehaviour.Intermediate);
			}
			else
			{
				ParameterDatumSupport.SetDatumBehaviourType(_mixMassFlowDatum, DatumBehaviour.Intermediate);
				ParameterDatumSupport.SetDatumBehaviourType(_mixRatioDatum, localBehaviourType);
			}

			// Min and max flow become schedulable only when the flow is Limited, the only case
			// where they take part in the equations.
			if (_mixFlowValueType == MixingFlowValueType.Limited)
			{
				ParameterDatumSupport.SetDatumBehaviourType(_minimumFlow, DatumBehaviour.Schedulable);
				ParameterDatumSupport.SetDatumBehaviourType(_maximumFlow, DatumBehaviour.Schedulable);
			}
			else
			{
				ParameterDatumSupport.SetDatumBehaviourType(_minimumFlow, DatumBehaviour.Configurable);
				ParameterDatumSupport.SetDatumBehaviourType(_maximumFlow, DatumBehaviour.Configurable);
			}

			// Any behaviour change invalidates the built equations so they are rebuilt with the
			// new settings.
			FlowsheetModel.ClearEquations();
		}

		public bool FixedComposition
		{
			get
			{
				return _fixedComposition;
			}
			set
			{
				// Changing this affects the composition datum's behaviour and the equation
				// structure, so behaviours and equations are reset.
				if (_fixedComposition != value)
				{
					_fixedComposition = value;
					SetDatumBehaviours();
				}
			}
		}

		public MassFractionCompositionDatum MixStreamCompositionDatum
		{
			get
			{
				return _mixStreamCompositionDatum;
			}
		}

		/// <summary>
		/// Component mass flows of the mix stream. With a linked node the two Get calls only
		/// refresh the flow and ratio datums before that node's flows are returned; otherwise each
		/// fraction is scaled by the flow, so 0.25 and 0.75 at flow 8 give 2 and 6.
		/// </summary>
		public MassFlowCollection MixStreamMassFlow
		{
			get
			{
				if (InternalStreamNode != null)
				{
					GetMixMassFlow(FlowsheetModel.CurrentKey);
					GetMixRatioFlow(FlowsheetModel.CurrentKey);
					return InternalStreamNode.CalculatedCurrentFullMassComposition;
				}
				else
				{
					MassFlowCollection result = new MassFlowCollection();
					CompositionFraction composition = MixStreamComposition;
					double flow = MixMassFlow;

					for (int index = 0; index < composition.Count; index++)
						result[index] = composition[index] * flow;

					return result;
				}
			}
		}

		/// <summary>
		/// Starts from the stored full composition; with a linked node of positive flow the
		/// returned fractions are overwritten with that node's normalised flows, and zero flow
		/// leaves the stored values.
		/// </summary>
		public CompositionFraction MixStreamComposition
		{
			get
			{
				CompositionFraction result = _mixStreamCompositionDatum.FullCompositionDatum.CurrentValue;

				if (InternalStreamNode != null)
				{
					MassFlowCollection recycleFullComposition = _internalStreamNode.CalculatedCurrentFullMassComposition;
					double recycleFlow = EquipmentNodeDataSupport.SumStreamMassFlows(recycleFullComposition);

					if (recycleFlow > 0)
					{
						for (int index = 0; index < result.Count; index++)
							result[index] = recycleFullComposition[index] / recycleFlow;
					}
				}

				return result;
			}
		}

		public double MixMassFlow
		{
			get
			{
				return GetMixMassFlow(FlowsheetModel.CurrentKey);
			}
			set
			{
				_mixMassFlowDatum.CurrentValue = value;
			}
		}

		/// <summary>
		/// Linked node: the sum of its flows. FlowRatio: ratio x through flow. FlowRate: the stored
		/// flow. Each case writes back the datum it does not own; FlowRatio calls GetMixRatioFlow,
		/// which for that type does not call back, so there is no recursion.
		/// </summary>
		public double GetMixMassFlow(object key)
		{
			double result;

			if (InternalStreamNode != null)
			{
				result = EquipmentNodeDataSupport.SumStreamMassFlows(_internalStreamNode.
					GetCalculatedFullMassComposition(key));
				_mixMassFlowDatum.SetKeyValue(key, result);
			}
			else
			{
				double totalFlow = GetTotalFeedMassFlow(key);

				switch (_mixerType)
				{
					case MixingType.FlowRatio:
						result = GetMixRatioFlow(key) * totalFlow;
						_mixMassFlowDatum.SetKeyValue(key, result);
						break;
					default:
						result = _mixMassFlowDatum.GetKeyValue(key);

						if (totalFlow > 0)
							_mixRatioDatum.SetKeyValue(key, result / totalFlow);

						break;
				}
			}

			return result;
		}

		public double MixRatioFlow
		{
			get
			{
				return GetMixRatioFlow(FlowsheetModel.CurrentKey);
			}
			set
			{
				_mixRatioDatum.CurrentValue = value;
			}
		}

		/// <summary>
		/// Linked node: its flow divided by the through flow, or NaN without storing when the
		/// through flow is not positive. FlowRate: flow / total when total &gt; 0, else the stored
		/// ratio. FlowRatio: the stored ratio, which also refreshes the flow datum.
		/// </summary>
		public double GetMixRatioFlow(object key)
		{
			double totalFlow = GetTotalFeedMassFlow(key);
			double result;

			if (InternalStreamNode != null)
			{
				// Should probably never happen
				if (totalFlow > 0)
				{
					result = EquipmentNodeDataSupport.SumStreamMassFlows(_internalStreamNode.
						GetCalculatedFullMassComposition(key)) / totalFlow;
					_mixRatioDatum.SetKeyValue(key, result);
				}
				else
				{
					result = Double.NaN;
					// No divide by zero for you!
				}
			}
			else
			{
				switch (_mixerType)
				{
					case MixingType.FlowRate:
						if (totalFlow > 0)
						{
							result = GetMixMassFlow(key) / totalFlow;
							_mixRatioDatum.SetKeyValue(key, result);
						}
						else
							result = _mixRatioDatum.GetKeyValue(key);
						break;
					default:
						result = _mixRatioDatum.GetKeyValue(key);

						if (totalFlow > 0)
							_mixMassFlowDatum.SetKeyValue(key, result * totalFlow);

						break;
				}
			}

			return result;
		}

		/// <summary>
		/// Sum of this node's own current component flows, the through flow before the mix stream
		/// is added.
		/// </summary>
		public double TotalFeedMassFlow
		{
			get
			{
				return EquipmentNodeDataSupport.SumStreamMassFlows(CalculatedCurrentFullMassComposition);
			}
		}

		/// <summary>
		/// Keyed version reading the calculated flows datum, used by the flow and ratio
		/// conversions.
		/// </summary>
		private double GetTotalFeedMassFlow(object key)
		{
			return EquipmentNodeDataSupport.SumStreamMassFlows(CalculatedFullMassCompositionDatum.GetKeyValue(key));
		}

		/// <summary>
		/// Unit cost of the external mix stream; CalculateDerivedFromMassFlows multiplies it by the
		/// achieved flow for the total cost.
		/// </summary>
		public double MixStreamValue
		{
			get
			{
				return _mixStreamCostDatum.CurrentValue;
			}
			set
			{
				_mixStreamCostDatum.CurrentValue = value;
			}
		}

		public DoubleScalarDatum MixStreamCostDatum
		{
			get
			{
				return _mixStreamCostDatum;
			}
		}

		public DoubleScalarDatum MixStreamTotalCostDatum
		{
			get
			{
				return _mixStreamTotalCostDatum;
			}
		}

		public MixingType MixerType
		{
			get
			{
				return _mixerType;
			}
			set
			{
				if (_mixerType != value)
				{
					_mixerType = value;
					SetDatumBehaviours();
					SetDatumEditStatus();
				}
			}
		}

		/// <summary>
		/// Only the datum matching MixerType is user editable, and a linked node makes flow, ratio,
		/// cost and composition all read-only.
		/// </summary>
		private void SetDatumEditStatus()
		{
			_mixMassFlowDatum.UserEditable = (_mixerType == MixingType.FlowRate && _internalStreamNode == null);
			_mixRatioDatum.UserEditable = (_mixerType == MixingType.FlowRatio && _internalStreamNode == null);
			_mixStreamCostDatum.UserEditable = _mixStreamCompositionDatum.UserEditable = _internalStreamNode == null;
		}

		public override Control CreateControl(EditModes editMode)
		{
            // Builds a MixerProperties editor in full-design mode bound to this node.
            PropertyEditors.MixerProperties mixerProperties = new PropertyEditors.MixerProperties();
            mixerProperties.EditMode = PropertyEditors.BaseProperties.EditorMode.FullDesign;
			mixerProperties.SetEquipment(this);
			return mixerProperties;
		}

		/// <summary>
		/// Sets each downstream component flow to this node's flow plus the mix flow, then records
		/// the achieved mix flow. Any exception is rethrown as a SimulationException naming this
		/// node.
		/// </summary>
		internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
		{
			const MessageType rv = MessageType.None;

			try
			{
				MassFlowCollection localMixFlows = MixStreamMassFlow;
				MassFlowCollection localCalculatedFlows = CalculatedCurrentFullMassComposition;
				MassFlowCollection localDownFlows = Downstream[0].CalculatedCurrentFullMassComposition;

				try
				{
					// The downstream writes are bracketed by BeginUpdate and EndUpdate, and the
					// finally ensures EndUpdate runs even on error.
					localDownFlows.BeginUpdate();

					var internalInternalRecycleNode = InternalStreamNode as InternalRecycleNode;
					for (int index = 0; index < localCalculatedFlows.Count; index++)
					{
						// A NaN mix flow from a linked recycle passes the through flow unchanged
						// instead of turning the sum into NaN.
						if (Double.IsNaN(localMixFlows[index]) &&
							internalInternalRecycleNode != null)
						{
							localDownFlows[index] = localCalculatedFlows[index];
						}
						else
							localDownFlows[index] = localCalculatedFlows[index] + localMixFlows[index];
					}

					// Counts one more pass of the recycle loop while it still needs to close.
					if (internalInternalRecycleNode != null &&
						internalInternalRecycleNode.NeedToClose)
					{
						internalInternalRecycleNode.IterationCount++;
					}

					_calcMassFlowDatum.CurrentValue = MixMassFlow;

					return rv;
				}
				finally
				{
					localDownFlows.EndUpdate();
				}
			}
			catch (Exception exc)
			{
				throw new SimulationException(exc, this);
			}
		}

		/// <summary>
		/// Derives total cost and achieved ratio after mass flows are known. A linked stream
		/// carries no cost; otherwise total = unit cost x achieved flow, which is computed before
		/// an unknown achieved flow is filled from MixMassFlow.
		/// </summary>
		internal override MessageType CalculateDerivedFromMassFlows(EquipmentNodeErrorDelegate error)
		{
			MessageType returnValue = base.CalculateDerivedFromMassFlows(error);

			if (_internalStreamNode != null)
				MixStreamTotalCostDatum.CurrentValue = 0;
			else
				MixStreamTotalCostDatum.CurrentValue = MixStreamCostDatum.CurrentValue * _calcMassFlowDatum.CurrentValue;

			if (_calcMassFlowDatum.HasCurrentState(DatumState.Unknown))
				_calcMassFlowDatum.CurrentValue = MixMassFlow;

			// Zero through flow gives a NaN ratio; otherwise achieved 5 over a feed of 50 gives
			// 0.1.
			if (CalculatedCurrentFeedFlowRate == 0)
			{
				_calcMixRatioDatum.CurrentValue = Double.NaN;
				return returnValue;
			}
			
			_calcMixRatioDatum.CurrentValue = _calcMassFlowDatum.CurrentValue / CalculatedCurrentFeedFlowRate;
			return returnValue;
		}

		internal override MessageType SimulateBranch(int simulationCount, EquipmentNodeErrorDelegate error)
		{
			// When linked to a plain internal stream node that has not run in this simulation
			// pass, the branch stops here without simulating.
			if (InternalStreamNode != null && InternalStreamNode is InternalStreamNode &&
				_internalStreamNode.SimulationCount != simulationCount)
			{
				return MessageType.None;
			}
			else
				return base.SimulateBranch(simulationCount, error);
		}

		/// <summary>
		/// Validates the mix stream before simulation. A linked node must appear in the list from
		/// BuildInternalStreamList; an external stream needs a valid name that is neither a
		/// duplicate nor the node's own name (compared ignoring case), and a zero cost only warns.
		/// Flow and composition checks then apply to both kinds.
		/// </summary>
		internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
		{
			MessageType returnValue = base.PreCheck(error);

			if (InternalStreamNode != null)
			{
				//Check that we aren't being fed back on something we feed.
				if (!EquipmentNodeDataSupport.BuildInternalStreamList(this, true).Contains(_internalStreamNode))
				{
					returnValue = CombineErrors(returnValue, MessageType.Error);

					if (error != null)
					{
						error(MessageType.Error,
							String.Format(CultureInfo.CurrentCulture, Resources.Mixer4, Name,
							_internalStreamNode.Name), this);
					}
				}

				return returnValue;
			}
			else
			{
				if (FlowsheetModel.PlantSettings.ValidNamePattern.IsMatch(MixStreamName) == false)
				{
					returnValue = CombineErrors(returnValue, MessageType.Error);

					if (error != null)
					{
						error(MessageType.Error,
							String.Format(CultureInfo.CurrentCulture, Resources.InvalidFeedStreamName, MixStreamName), this);
					}
				}
				else if (EquipmentNodeDataSupport.IsDuplicateName(this, MixStreamName, error))
					returnValue = CombineErrors(returnValue, MessageType.Error);
				else if (String.Compare(Name, MixStreamName, true, CultureInfo.CurrentCulture) == 0)
				{
					returnValue = CombineErrors(returnValue, MessageType.Error);

					if (error != null)
					{
						error(MessageType.Error,
							String.Format(CultureInfo.CurrentCulture, Resources.InvalidFeedStreamName, MixStreamName), this);
					}
				}

				if (MixStreamCostDatum.CurrentValue == 0.0)
				{
					returnValue = CombineErrors(returnValue, MessageType.Warning);

					if (error != null)
						error(MessageType.Warning, Resources.NoFeedCost, this);
				}
			}

			// Only one flow message is raised: negative flow is an error, checked before the min
			// and max warnings.
			double massFlow = MixMassFlow;

			if (massFlow < 0)
			{
				returnValue = CombineErrors(returnValue, MessageType.Error);

				if (error != null)
				{
					error(MessageType.Error,
						String.Format(CultureInfo.CurrentCulture, Resources.Mixer1, Name), this);
				}
			}
			else if (massFlow < _minimumFlow.CurrentValue)
			{
				returnValue = CombineErrors(returnValue, MessageType.Warning);

				if (error != null)
				{
					error(MessageType.Warning,
						String.Format(CultureInfo.CurrentCulture, Resources.Mixer5, Name), this);
				}
			}
			else if (massFlow > _maximumFlow.CurrentValue)
			{
				returnValue = CombineErrors(returnValue, MessageType.Warning);

				if (error != null)
				{
					error(MessageType.Warning,
						String.Format(CultureInfo.CurrentCulture, Resources.Mixer6, Name), this);
				}
			}

			// Composition errors are merged with those above, and combined high-weight components
			// in the mix stream are an error.
			returnValue = CombineErrors(returnValue, MixStreamComposition.CheckOk(error, this, Resources.MixingFeed));

			if (FlowsheetModel.CheckStreamUsingCombinedComponents(MixStreamComposition))
			{
				returnValue = CombineErrors(returnValue, MessageType.Error);

				if (error != null)
				{
					error(MessageType.Error, String.Format(
						CultureInfo.CurrentCulture, Resources.HighMwInMixStream, Name), this);
				}
			}

			return returnValue;
		}

		/// <summary>
		/// A linked node is saved only by name. An external stream writes its settings as
		/// attributes before the base content, since XmlWriter accepts attributes only before child
		/// content, and the composition follows.
		/// </summary>
		internal override void WriteXml(XmlWriter writer)
		{
			if (InternalStreamNode != null)
			{
				writer.WriteAttributeString("internalStreamNode",
					_internalStreamNode.Name.ToString(CultureInfo.InvariantCulture));
				base.WriteXml(writer);
			}
			else
			{
				writer.WriteAttributeString("mixerType", _mixerType.ToString());
				writer.WriteAttributeString("mixFlowValueType", _mixFlowValueType.ToString());
				writer.WriteAttributeString("mixStreamName", _mixStreamName);
				writer.WriteAttributeString("fixedComposition", XmlConvert.ToString(_fixedComposition));
				base.WriteXml(writer);
				MixStreamComposition.WriteXml(writer);
			}
		}

		/// <summary>
		/// Base state is read first. A linked node's name is only stored and resolved on the first
		/// InternalStreamNode access.
		/// </summary>
		internal override void ReadXml(XPathNavigator reader)
		{
			base.ReadXml(reader);

			string internalReadName = reader.GetAttribute("internalStreamNode", String.Empty);

			if (!String.IsNullOrEmpty(internalReadName))
			{
				_internalStreamNodeName = internalReadName;
			}
			else
			{
				// An external stream clears any link, then uses the setters so behaviours are
				// reapplied, with FlowRate and Fixed passed as defaults.
				_internalStreamNode = null;
				_internalStreamNodeName = null;
				MixerType = (MixingType)BelneLia.Common.Library.Support.ParseEnum(typeof(MixingType),
					reader.GetAttribute("mixerType", String.Empty), MixingType.FlowRate);
				MixFlowValueType = (MixingFlowValueType)BelneLia.Common.Library.Support.ParseEnum(typeof(MixingFlowValueType),
					reader.GetAttribute("mixFlowValueType", String.Empty), MixingFlowValueType.Fixed);
				MixStreamName = reader.GetAttribute("mixStreamName", String.Empty);
				// TryParse leaves false on a missing or invalid value; the field bypasses its
				// setter, so the composition behaviour is set explicitly next.
				Boolean.TryParse(reader.GetAttribute("fixedComposition", String.Empty),
					out _fixedComposition);
				ParameterDatumSupport.SetDatumBehaviourType(_mixStreamCompositionDatum, _fixedComposition ?
					DatumBehaviour.DesignTime : DatumBehaviour.Configurable);
				MixStreamComposition.ReadXml(reader);
			}
		}
	}
}
