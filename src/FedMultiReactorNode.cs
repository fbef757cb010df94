using System;
using System.Drawing;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths.Nlp;

namespace BelneLia.Ethylene.Downstream
{
  /// <summary>
  /// Node representing a fed multi reactor
  /// </summary>
  public class FedMultiReactorNode : MultiReactorNode
  {
    /// <summary>
    /// Cost of the reactant stream 
    /// </summary>
    private DoubleScalarDatum _reactantStreamCostDatum;
    /// <summary>
    /// Total cost of the reactant stream 
    /// </summary>
    private DoubleScalarDatum _reactantStreamTotalCostDatum;
    /// <summary>
    /// Mass flow rate of the reactant stream 
    /// </summary>
    private DoubleScalarDatum _reactantMassFlowDatum;
    /// <summary>
    /// Reactant excess ratio
    /// </summary>
    private DoubleScalarDatum _reactantExcessDatum;
    /// <summary>
    /// Cost of error injected into the solution
    /// </summary>
    private DoubleScalarDatum _reactantStreamPenaltyCostDatum;

    /// <summary>
    /// Name of the reactant stream
    /// </summary>
    private string _reactantStreamName = string.Empty;

    /// <summary>
    /// Create a fed multi reactor node.
    /// </summary>
    /// <param name="flowsheetModel">The flowsheet containing this node.</param>
    public FedMultiReactorNode(FlowsheetModel flowsheetModel)
      : base(flowsheetModel)
    {
    }

    protected override void AddDatumsToCollection()
    {
      // Datum names are built from this label, so changing it changes the names used to store and
      // schedule these values.
      const string Label = "fedReactor";
      base.AddDatumsToCollection();
      Datums.AddDatum(_reactantStreamCostDatum =
        DoubleScalarDatum.Create(FlowsheetModel.DataModel, Label + ".feedCost", DatumBehaviour.Schedulable, this, true, true));
      Datums.AddDatum(_reactantStreamTotalCostDatum =
        DoubleScalarDatum.Create(FlowsheetModel.DataModel, Label + ".totalCost", DatumBehaviour.Output, this, false, true));
      Datums.AddDatum(_reactantMassFlowDatum =
        DoubleScalarDatum.Create(FlowsheetModel.DataModel, Label + ".feedMassFlowRate", DatumBehaviour.Output, this, false, true));
      Datums.AddDatum(_reactantExcessDatum =
        DoubleScalarDatum.Create(FlowsheetModel.DataModel, Label + ".feedExcess", DatumBehaviour.Configurable, this, true, true));
      // This datum is not added to the collection; its value is computed on demand by
      // GetDatumValue rather than stored.
      _reactantStreamPenaltyCostDatum =
        DoubleScalarDatum.Create(FlowsheetModel.DataModel, Label + ".feedCost", DatumBehaviour.Intermediate, this, false, true);
      _reactantStreamPenaltyCostDatum.OnGetDatumValueCallback = GetDatumValue;
    }

    protected override object GetDatumValue(Datum datum, object key, object value, bool createNew)
    {
      if (null == datum)
      {
        return null;
      }
      if (datum == _reactantStreamPenaltyCostDatum)
      {
        // Penalty is one more than the largest product value for this key, so injecting reactant
        // always costs more than any product can earn. Example: product values 3 and 7 give a
        // penalty of 8.
        double max = 0;
        // Products with no value contribute nothing because the running maximum starts at zero;
        // with no products at all the penalty is 1.
        foreach (ProductNode product in EquipmentNodeDataSupport.BuildNodeList(
          typeof(ProductNode), FlowsheetModel.Root, false))
        {
          max = Math.Max(max, product.ProductValueDatum.GetKeyValue(key));
        }
        return 1 + max;
      }
      return base.GetDatumValue(datum, key, value, createNew);
    }

    /// <summary>
    /// Serialize the object.
    /// </summary>
    /// <param name="writer">A serialization target.</param>
    internal override void WriteXml(XmlWriter writer)
    {
      writer.WriteAttributeString("reactantStreamName", _reactantStreamName);
      base.WriteXml(writer);
    }

    /// <summary>
    /// Deserialize the object.
    /// </summary>
    /// <param name="reader">The object to be read from.</param>
    internal override void ReadXml(XPathNavigator reader)
    {
      _reactantStreamName = reader.GetAttribute("reactantStreamName", "");
      base.ReadXml(reader);
    }

    internal int? FeedComponentIndex
    {
      get
      {
        foreach (ReactantCollection reactionReactants in Reactions)
        {
          // The secondary reactant is the second entry of a reaction; the first reaction that has
          // one with a valid (non-negative) index decides the fed component.
          if (1 < reactionReactants.Count && 0 <= reactionReactants[1].Index)
          {
            return reactionReactants[1].Index;
          }
        }
        // Null means no reaction has a secondary reactant, and the feed-related simulation, checks
        // and equations are then skipped.
        return null;
      }
    }

    /// <summary>
    /// Pre-check callback during simulation.
    /// </summary>
    /// <param name="error">Error processor.</param>
    /// <returns>Error status.</returns>
    internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
    {
      int? feedComponentIndex = null;
      MessageType status = base.PreCheck(error);
      // Every reaction with a secondary reactant must name the same component, because only one
      // external reactant stream feeds this reactor.
      foreach (ReactantCollection reactionReactants in Reactions)
      {
        if (1 < reactionReactants.Count && 0 <= reactionReactants[1].Index)
        {
          if (feedComponentIndex.HasValue)
          {
            if (feedComponentIndex.Value != reactionReactants[1].Index)
            {
              status = CombineErrors(status, MessageType.Error);
              error(MessageType.Error, "Different secondary reactants", this);
              break;
            }
          }
          else
          {
            feedComponentIndex = reactionReactants[1].Index;
          }
        }
      }
      // A zero or negative feed cost is rejected so the optimiser cannot treat the external
      // reactant as free.
      if (_reactantStreamCostDatum.CurrentValue <= 0.0)
      {
        status = CombineErrors(status, MessageType.Error);
        error(MessageType.Error, Resources.NoFeedCost, this);
      }
      // Name checks run in order and stop at the first failure, so at most one name error is
      // reported.
      if (!FlowsheetModel.PlantSettings.ValidNamePattern.IsMatch(ReactantStreamName))
      {
        status = CombineErrors(status, MessageType.Error);
        if (null != error)
        {
          error(
            MessageType.Error,
            string.Format(CultureInfo.CurrentCulture,
                          Resources.InvalidFeedStreamName,
                          ReactantStreamName),
            this);
        }
      }
      else if (EquipmentNodeDataSupport.IsDuplicateName(this, ReactantStreamName, error))
      {
        status = CombineErrors(status, MessageType.Error);
      }
      else if (0 == string.Compare(Name, ReactantStreamName, true, CultureInfo.CurrentCulture))
      {
        status = CombineErrors(status, MessageType.Error);
        if (null != error)
        {
          error(
            MessageType.Error,
            string.Format(CultureInfo.CurrentCulture,
                          Resources.InvalidFeedStreamName,
                          ReactantStreamName),
            this);
        }
      }
      return status;
    }

    /// <summary>
    /// Post-check callback during simulation.
    /// </summary>
    /// <param name="error">Error processor.</param>
    /// <returns>Error status.</returns>
    internal override MessageType PostCheck(EquipmentNodeErrorDelegate error)
    {
      MessageType status = base.PostCheck(error);
      if (ReactantMassFlowDatum.CurrentValue < 0.0)
      {
        status = CombineErrors(status, MessageType.Error);
        error(MessageType.Error, Resources.NegativeFlowRate, this);
      }
      int? feedComponentIndex = FeedComponentIndex;
      if (feedComponentIndex.HasValue)
      {
        // The fed component balance is inflow plus external feed minus outflow, which is the
        // amount consumed. The allowed excess is that amount times the excess ratio. Example:
        // inflow 2, feed 10, outflow 3 gives 9 consumed; a ratio of 0.1 allows 0.9, so an outflow
        // of 3 raises the warning.
        double inCompFlow = CalculatedCurrentFullMassComposition[feedComponentIndex.Value];
        double feedFlowrate = ReactantMassFlowDatum.CurrentValue;
        double outCompFlow = Downstream[0].CalculatedCurrentFullMassComposition[feedComponentIndex.Value];
        double reactantExcessFlow = ReactantExcessDatum.CurrentValue * (inCompFlow + feedFlowrate - outCompFlow);
        // Only warns when reactant was actually fed, so leftovers from the upstream flow alone are
        // not reported.
        if (IsSignificantly.GreaterThan(feedFlowrate, 0) && IsSignificantly.GreaterThan(outCompFlow, reactantExcessFlow))
        {
          status = CombineErrors(status, MessageType.Warning);
          error(MessageType.Warning,
                string.Format(CultureInfo.CurrentCulture,
                              Resources.TooMuchReactant,
                              Units.MassFlowrate.Display.ExternalPretty(outCompFlow),
                              Units.MassFlowrate.Display.ExternalPretty(reactantExcessFlow)),
                this);
        }
      }
      return status;
    }

    /// <summary>
    /// Simulate.
    /// </summary>
    /// <param name="error">Error processor.</param>
    /// <returns>Error status.</returns>
    internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
    {
      MessageType status = base.Simulate(error);
      int? feedComponentIndex = FeedComponentIndex;
      if (feedComponentIndex.HasValue)
      {
        double outCompFlow = Downstream[0].CalculatedCurrentFullMassComposition[feedComponentIndex.Value];
        // Simulation forces at least the required excess of the fed component to leave the
        // reactor. Example: inflow 5, outflow 1, ratio 0.5 gives (5-1)*0.5 = 2, so the outflow is
        // raised to 2.
        double reactantExcessFlow = (CalculatedCurrentFullMassComposition[feedComponentIndex.Value] - outCompFlow)
          * _reactantExcessDatum.CurrentValue;
        if (outCompFlow < reactantExcessFlow)
        {
          // Raising the outlet component is what creates a positive external feed, measured later
          // as the outlet minus inlet total flow.
          Downstream[0].CalculatedCurrentFullMassComposition[feedComponentIndex.Value] = reactantExcessFlow;
        }
      }
      return status;
    }

    /// <summary>
    /// Given the mass composition and normalized mass composition, calculate the normalized molar composition,
    /// total molar flow, MW, SG, and MABP.
    /// </summary>
    /// <param name="error">Receives a callback for any errors that arise.</param>
    /// <returns>Returns error severity during the operation.</returns>
    internal override MessageType CalculateDerivedFromMassFlows(EquipmentNodeErrorDelegate error)
    {
      MessageType status = base.CalculateDerivedFromMassFlows(error);
      // Reactant feed is whatever total mass the outlet gains over the inlet, so any imbalance
      // from the reactions is charged as bought reactant.
      _reactantMassFlowDatum.CurrentValue = Downstream[0].CalculatedCurrentFeedFlowRate
                                                - CalculatedCurrentFeedFlowRate;
      _reactantStreamTotalCostDatum.CurrentValue =
        _reactantStreamCostDatum.CurrentValue * _reactantMassFlowDatum.CurrentValue;
      return status;
    }


    public string ReactantStreamName
    {
      get { return _reactantStreamName; }
      set { _reactantStreamName = value; }
    }

    /// <summary>
    /// Cost of the reactant stream 
    /// </summary>
    public DoubleScalarDatum ReactantStreamCostDatum
    {
      get { return _reactantStreamCostDatum; }
    }

    /// <summary>
    /// Total cost of the reactant stream 
    /// </summary>
    public DoubleScalarDatum ReactantStreamTotalCostDatum
    {
      get { return _reactantStreamTotalCostDatum; }
    }

    /// <summary>
    /// Mass flow rate of the reactant stream 
    /// </summary>
    public DoubleScalarDatum ReactantMassFlowDatum
    {
      get { return _reactantMassFlowDatum; }
    }

    /// <summary>
    /// Reactant excess ratio
    /// </summary>
    public DoubleScalarDatum ReactantExcessDatum
    {
      get { return _reactantExcessDatum; }
    }

    /// <summary>
    /// Cost of error injected into the solution
    /// </summary>
    public DoubleScalarDatum ReactantStreamPenaltyCostDatum
    {
      get { return _reactantStreamPenaltyCostDatum; }
    }

    /// <summary>
    /// Calculate the drawing support values prior to drawing.
    /// </summary>
    /// <param name="canvas">Current drawing graphics object.</param>
    /// <param name="support">Shared drawing support.</param>
    public override UnitSizeInfo Size(Graphics canvas,
                                      EquipmentNodeDrawingSupport support)
    {
      if (support == null)
      {
        throw new ArgumentNullException("support");
      }
      UnitSizeInfo size = base.Size(canvas, support);
      Image externalImage = Resources.ExternalStream;
      // Streams in the upper half of the upstream unit draw the feed above the icon, and the rest
      // draw it below; Size and Draw must use the same test so the padding matches the drawing.
      if (2 * MyStreamNumber < Upstream.NumberStreams)
      {
        // Space is reserved for the feed image plus two lines of stream-name text.
        size.PadUp(externalImage.Height + 2 * support.TextFont.Height);
      }
      else
      {
        size.PadDown(externalImage.Height + 2 * support.TextFont.Height);
      }
      return size;
    }

    /// <summary>
    /// Draw the equipment in the appropriate place.
    /// </summary>
    /// <param name="canvas">Current drawing graphics object.</param>
    /// <param name="support">Shared drawing support.</param>
    /// <param name="origin">Drawing origin for this node.</param>
    /// <param name="drawnEquipment">List of equipment drawn so far.</param>
    /// <param name="drawnStreams">List of streams drawn so far.</param>
    public override void Draw(Graphics canvas, PointF origin, EquipmentNodeDrawingSupport support,
                              EquipmentDrawDictionary drawnEquipment, StreamDrawDictionary drawnStreams)
    {
      if (null == canvas)
      {
        throw new ArgumentNullException("canvas");
      }
      if (null == support)
      {
        throw new ArgumentNullException("support");
      }
      int upDownScaling;
      int upDownOffset;
      float streamY;
      Image externalImage = Resources.ExternalStream;
      // The base icon is drawn first so the feed arrow and image are drawn on top of it.
      base.Draw(canvas, origin, support, drawnEquipment, drawnStreams);

      using (EquipmentNodeDrawingSupport localSupport = new EquipmentNodeDrawingSupport())
      {
        //  determine up/down direction to put the reactant and feed lines in
        if (2 * MyStreamNumber < Upstream.NumberStreams)
        {
          upDownScaling = -1;
          // Offset -1 shifts the image up by its own height so it sits above the arrow start when
          // drawing upward.
          upDownOffset = -1;
        }
        else
        {
          upDownScaling = 1;
          upDownOffset = 0;
        }
        //  create a single arrow going into the node
        streamY = origin.Y + upDownScaling * 3.0f / 4.0f * Icon.Height;
        localSupport.DrawArrow(canvas, 
          origin.X - 10.0f, origin.X - 10.0f, 
          origin.X, 
          streamY,
          origin.Y + upDownScaling * Icon.Height / 4,
          null, null);
      }

      // In this mode the feed image is replaced by its outline rectangle of the same size.
      if (DrawMode.Orion == support.DrawMode)
      {
        canvas.DrawRectangle(Pens.Black,
          new Rectangle((int) origin.X - 10 - externalImage.Width / 2,
            (int) streamY + upDownOffset * externalImage.Height,
                        externalImage.Width, externalImage.Height));
      }
      else
      {
        canvas.DrawImage(externalImage, origin.X - 10.0f - externalImage.Width / 2,
          streamY + upDownOffset * externalImage.Height, 
          externalImage.Width, externalImage.Height);
      }
      // After this step, streamY is the far edge of the image, where the name label starts.
      streamY += upDownScaling * externalImage.Height;
      if (!string.IsNullOrEmpty(ReactantStreamName))
      {
        using (StringFormat format = new StringFormat())
        {
          format.Alignment = StringAlignment.Center;
          format.Trimming = StringTrimming.EllipsisCharacter;
          if (upDownScaling < 0)
          {
            // When drawing upward, the text is aligned to the bottom of its box so it sits against
            // the image.
            format.LineAlignment = StringAlignment.Far;
          }
          canvas.DrawString(ReactantStreamName, support.TextFont, Brushes.Black,
                            new RectangleF(origin.X - 10.0f - Icon.Width,
                                           streamY + upDownOffset * 2.0f * support.TextFont.Height, 
                                           2.0f * Icon.Width, 
                                           2.0f * support.TextFont.Height), 
                            format);
        }
      }
    }

    internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
    {
      bool pimsMode = equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS;
      //  build the reaction sections below this reactor
      InternalBuild(equations, false);
      //  create the mass balance equations for the reactant
      int? feedComponentIndex = FeedComponentIndex;
      if (feedComponentIndex.HasValue)
      {
        //  get the raw material for material balance
        NlpVariable fromUpstreamVariable = EquationVariables[feedComponentIndex.Value];
        NlpVariable fromDownstreamVariable = Downstream[0].EquationVariables[feedComponentIndex.Value];
        //  rename the downstream variable to make it a temp
        string oldName = fromDownstreamVariable.Name;
        // The old downstream variable keeps its equations but gets a TEMP name, and a new variable
        // takes over its original name in the downstream stream. This puts the external feed
        // between the reactor output and the next unit.
        fromDownstreamVariable.Name = Names.Combine(oldName.Substring(0, EquationPrefix.Length), "TEMP",
                                                 oldName.Substring(EquationPrefix.Length));
        //  allocate a new variable to replace the downstream variable in the downstream stream
        NlpVariable outCompFlowVariable = equations.CreateVariable(this, 
          oldName, -1.0, 500.0, 1.0);
        NlpVariable inCompFlowVariable = equations.CreateVariable(this, 
          Names.Combine(EquationPrefix, "EXTERNAL", Names.TotalFlow), 0.0, 500.0, 1.0);
        Downstream[0].EquationVariables[feedComponentIndex.Value] = outCompFlowVariable;
        //  allocate an feed Variable and add to input collection
        NlpDictionary inputCollection = equations.CreateCollection(this, 
          Names.Combine(EquationPrefix, "OP", "IN"), 
          NlpDictionary.TransferDirection.Input);
        // Outside PIMS mode the cost is fixed by equal bounds; in PIMS mode it is left free and
        // set through the input collection.
        NlpVariable feedCostVariable = equations.CreateVariable(this, 
          Names.Combine(EquationPrefix, Names.MixCost, "IN"), 
          pimsMode ? -1e20 : ReactantStreamCostDatum.CurrentValue, 
          pimsMode ? 1e20 : ReactantStreamCostDatum.CurrentValue, ReactantStreamCostDatum.CurrentValue, 100);
        equations.LinkAdd(feedCostVariable, ReactantStreamCostDatum, 0.0);
        equations.FeedCostEquation.AddTerm(1.0, inCompFlowVariable, feedCostVariable);
        inputCollection.Add(feedCostVariable);
        //  allocate an external Variable and add to output collection
        NlpDictionary outputCollection = equations.CreateCollection(this, 
          Names.Combine(EquationPrefix, "OP", "OUT"), 
          NlpDictionary.TransferDirection.Output);
        outputCollection.Add(inCompFlowVariable);
        //  write allocated stream equation
        NlpEquation allocateEquation = equations.CreateEquation(this, 
          fromDownstreamVariable.Name, NlpEquationType.Equal, 0.0);
        allocateEquation.AddTerm(-1.0, outCompFlowVariable);
        allocateEquation.AddTerm(1.0, fromDownstreamVariable);
        allocateEquation.AddTerm(1.0, inCompFlowVariable);
        //  write composition balance equation
        allocateEquation = equations.CreateEquation(this, 
          Names.Combine(EquationPrefix, "BALANCE"), NlpEquationType.GreaterOrEqual, 0.0);
        // Without an upstream variable the inflow term is dropped and treated as zero.
        if (null != fromUpstreamVariable)
        {
          allocateEquation.AddTerm(-ReactantExcessDatum.CurrentValue, fromUpstreamVariable);
        }
        allocateEquation.AddTerm(1.0 + ReactantExcessDatum.CurrentValue, fromDownstreamVariable);
        allocateEquation.AddTerm(1.0, inCompFlowVariable);
        //  Support rate violation detection
        if (!pimsMode)
        {
          // The error variable measures the outlet beyond the required excess. Its product with
          // the feed is forced to zero, so reactant can only be fed when there is no surplus.
          NlpVariable errorVariable = equations.CreateVariable(this, 
            Names.Combine(EquationPrefix, "ERROR"), 0.0, 1e20, 1.0);
          NlpEquation errorEquation = equations.CreateEquation(this, errorVariable.Name, NlpEquationType.Equal, 0.0)
            .AddTerm(-1.0, errorVariable)
            .AddTerm(1.0, outCompFlowVariable);
          // As in the balance, a missing upstream variable drops the inflow term.
          if (null != fromUpstreamVariable)
          {
            errorEquation.AddTerm(-ReactantExcessDatum.CurrentValue, fromUpstreamVariable);
          }
          errorEquation.AddTerm(ReactantExcessDatum.CurrentValue, fromDownstreamVariable);
          equations.CreateEquation(this, 
            Names.Combine(EquationPrefix, "TEMP"), NlpEquationType.Equal, 0.0)
            .AddTerm(1.0, errorVariable, inCompFlowVariable);
        }
      }
    }
  }
}
