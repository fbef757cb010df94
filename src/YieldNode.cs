/*
 * Redistributes the inlet composition of a single-outlet node by per-component factors, then
 * rescales the whole outlet so its total mass matches the inlet. The factors come from a
 * design-time datum created in AddDatumsToCollection, which must run before Scaling is read.
 * Simulate computes the outlet masses directly. BuildEquationsPhase1 states the same rule as
 * solver equations through a shared scale variable.
 */
namespace BelneLia.Ethylene.Downstream {
  using System;
  using System.Windows.Forms;

  using BelneLia.Ethylene.Furnace;
  using BelneLia.Ethylene.Maths.Nlp;
  using BelneLia.Ethylene.Downstream.PropertyEditors;
  using BelneLia.Ethylene.Downstream.Properties;


  //-------------------------------------------------------------------------------------

  /// <summary>
  /// YieldNode is intended to scale the incoming stream's mass composition by individual 
  /// user-defined factors, keeping the overall mass flow unchanged.
  /// </summary>
  public class YieldNode : EquipmentNodeBase {

    /// <summary>
    /// Holds the per-component scaling factors; it stays null until AddDatumsToCollection creates
    /// it.
    /// </summary>
    private CompositionScalingListDatum _scaling;

    //-----------------------------------------------------------------------------------

    public YieldNode(FlowsheetModel flowsheetModel) :
      base(flowsheetModel) {

      SetNumberStreams(1);

      this.Description = Resources.YieldName;
      this.DefaultNamePrefix = Resources.PrefixYield;
    }

    //-----------------------------------------------------------------------------------

    /// <summary>Draw icon shadow effect for this node's image</summary>
    protected override void DrawingInit() {
      IconShadow cachedShadow;
      if (!ClassIconShadowCache.TryGetValue(this.GetType(), out cachedShadow)) {
        cachedShadow = new IconShadow(BelneLia.Ethylene.Downstream.Properties.Resources.Yield);
        ClassIconShadowCache.Add(this.GetType(), cachedShadow);
      }
      this.InitIconShadow(cachedShadow);
    }

    //-----------------------------------------------------------------------------------

    internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations) {
      // The current inlet flow only seeds the initial values of the two total variables.
      double inFlow = CalculatedCurrentFeedFlowRate;

      this.Downstream[0].EquationVariables = new CompositionVariableCollection(
          this.EquationVariables);
      this.Downstream[0].EquationVariables.ClearMassFlow();

      // make test/init variables
      NlpVariable inTotal = equations.CreateVariable(this, Names.Combine(EquationPrefix, "SUM", "IN"), -1, 500, inFlow, 1);
      // inTotal is tied to the sum of the participating inlet variables, whose terms are added in
      // the loop below.
      NlpEquation testInTotal = equations.CreateEquation(this, inTotal.Name, NlpEquationType.Equal, 0);

      testInTotal.AddTerm(-1, inTotal);

      // outTotal equals the sum of each included inlet variable times its factor.
      NlpVariable outTotal = equations.CreateVariable(this, Names.Combine(EquationPrefix, "SUM", "OUT"), -1, 500, inFlow, 1);
      NlpEquation testOutTotal = equations.CreateEquation(this, outTotal.Name, NlpEquationType.Equal, 0);

      testOutTotal.AddTerm(-1, outTotal);

      // scale is effectively unbounded and starts at 1. The equation below requires inTotal =
      // scale * outTotal, so scale = inTotal / outTotal.
      NlpVariable scale = equations.CreateVariable(this, Names.Combine(EquationPrefix, "SCALE"), -1e20, 1e20, 1, 1);
      NlpEquation scaleTotal = equations.CreateEquation(this, scale.Name, NlpEquationType.Equal, 0);

      scaleTotal.AddTerm(-1, inTotal);
      scaleTotal.AddTerm(1, outTotal, scale);

      for (int b = 0; b < Scaling.Count; ++b) {
        // Components with a factor of zero or less, or with no inlet variable, are left out of
        // both totals and get no outlet variable here.
        if (Scaling[b] > 0 && (EquationVariables[b] != null)) {
          testInTotal.AddTerm(1, EquationVariables[b]);
          testOutTotal.AddTerm(Scaling[b], EquationVariables[b]);

          //standard item
          Downstream[0].EquationVariables[b] = equations.CreateVariable(
              this, EquationCompositionVariableName(b),
              -1, 500, Downstream[0].CalculatedCurrentFullMassComposition[b]);

          // Each component's equation is outlet = factor * scale * inlet. With inlets A 6 and B 4
          // and factors 2 and 0.5, outTotal is 14 and scale is 10/14, giving outlets of about
          // 8.571 and 1.429, which sum to 10.
          scaleTotal = equations.CreateEquation(this,
              EquationCompositionVariableName(b), NlpEquationType.Equal, 0);

          scaleTotal.AddTerm(-1, Downstream[0].EquationVariables[b]);
          scaleTotal.AddTerm(Scaling[b], scale, EquationVariables[b]);
        }
      }
    }

    //-----------------------------------------------------------------------------------

    protected override void InitDatumCollection() {
      this.Datums = new DatumCollection("YieldNodeDatums", "YieldNode datums", "YieldNode datums", this, this.FlowsheetModel);
    }

    //-----------------------------------------------------------------------------------

    protected override void AddDatumsToCollection() {
      base.AddDatumsToCollection();
      // Creates the design-time scaling datum under the key yield.scaling, owned by this node.
      this._scaling = CompositionScalingListDatum.Create(
          this.FlowsheetModel.DataModel, "yield.scaling", DatumBehaviour.DesignTime,
          this, true, true, null
      );
      this.Datums.AddDatum(this._scaling);
    }

    //-----------------------------------------------------------------------------------

    internal override MessageType PreCheck(EquipmentNodeErrorDelegate error) {
      MessageType status = base.PreCheck(error);
      // Scaling validation reports its own messages, and its result is combined into this node's
      // status.
      status = CombineErrors(status, this.Scaling.CheckOk(error, this, Properties.Resources.Scale));
      return status;
    }

    //-----------------------------------------------------------------------------------

    public CompositionScaling Scaling {
      get {
        // Reads the datum's current value, so it throws if AddDatumsToCollection has not yet run.
        return _scaling.CurrentValue;
      }
    }

    //-----------------------------------------------------------------------------------

    public override Control CreateControl(EditModes editMode) {
      YieldProperties control = new YieldProperties();
      // The editor opens in full design mode, whatever editMode is passed.
      control.EditMode = BaseProperties.EditorMode.FullDesign;
      control.SetEquipment(this);
      return control;
    }

    //-----------------------------------------------------------------------------------

    internal override MessageType Simulate(EquipmentNodeErrorDelegate error) {
      try {
        MassFlowCollection inMass = this.CalculatedCurrentFullMassComposition;
        MassFlowCollection outMass = this.Downstream[0].CalculatedCurrentFullMassComposition;
        CompositionScaling scaling = this.Scaling;

        try {
          outMass.BeginUpdate();
          double totalBefore = 0;
          double totalAfter = 0;

          // Each outlet entry is the inlet mass times its factor, and both totals are summed in
          // the same pass.
          for (int b = 0; b < inMass.Count; ++b) {
            totalBefore += inMass[b];
            totalAfter += outMass[b] = (double)inMass[b] * scaling[b];
          }

          // Rescales by totalBefore / totalAfter so the outlet total equals the inlet total. When
          // the factored masses sum to zero or less, the raw products are left unnormalised.
          // Unlike the equations, factors of zero or less take part here.
          if (totalAfter > 0) {
            double factor = totalBefore / totalAfter;
            for (int b = 0; b < inMass.Count; ++b) {
              outMass[b] *= factor;
            }
          }

          return MessageType.None;
        } finally {
          // Ends the update even if the loops throw.
          outMass.EndUpdate();
        }
      }
      catch (Exception e) {
        // Failures are wrapped together with this node so the caller knows which equipment failed.
        throw new SimulationException(e, this);
      }
    }
  }
}
