using System.Windows.Forms;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths.Nlp;

namespace BelneLia.Ethylene.Downstream
{
  /// <summary>
  /// A unit representing products
  /// </summary>
  public class ProductNode : StreamNodeBase
  {
    /// <summary>
    /// Datum representing the product
    /// </summary>
    private DoubleScalarDatum _productValueDatum;
    /// <summary>
    /// Datum representing the total value
    /// </summary>
    private DoubleScalarDatum _productTotalValueDatum;

    /// <summary>
    /// Icon shadows are cached per concrete type, so all instances share one and subclasses get
    /// their own.
    /// </summary>
    protected override void DrawingInit()
    {
      IconShadow shadow;
      if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
      {
        shadow = new IconShadow(Resources.Product);
        ClassIconShadowCache.Add(GetType(), shadow);
      }
      InitIconShadow(shadow);
    }

    internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
    {
      bool pimsMode = equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS;
      equations.GenerateLumpedOutputs(this);
      // The solver starts the total flow at the simulated feed rate.
      EquationVariables.TotalFlow.Default = CalculatedCurrentFeedFlowRate;
      //  Write the value expression
      NlpVariable productValueVariable = equations.CreateVariable(this, 
        Names.Combine(EquationPrefix, Names.ProductValue, "IN"),
        pimsMode ? -1e20 : ProductValue, 
        pimsMode ? 1e20 : ProductValue, ProductValue, 100);
      equations.LinkAdd(productValueVariable, ProductValueDatum, 0.0);
      // This adds value times total mass flow to the plant product value objective.
      equations.ProductValueEquation.AddTerm(1, productValueVariable,
        equations.BuildMassFlowSumVariable(this));
      equations.CreateCollection(this, 
        Names.Combine(EquationPrefix, "OP", "IN"),
        NlpDictionary.TransferDirection.Input).Add(productValueVariable);
    }

    /// <summary>
    /// Create an instance of the product node.
    /// </summary>
    /// <param name="flowsheetModel">Flowsheet model enclosing this stream.</param>
    public ProductNode(FlowsheetModel flowsheetModel) : this(flowsheetModel, "")
    {
      Description = Resources.ProductName;
      DefaultNamePrefix = Resources.PrefixProduct;
      // Product streams are plant outputs and have no outgoing streams.
      SetNumberStreams(0);
    }

    /// <summary>
    /// Create an instance of the product node.
    /// </summary>
    /// <param name="flowsheetModel">Flowsheet model enclosing this stream.</param>
    /// <param name="name">Requested name for this stream.</param>
    public ProductNode(FlowsheetModel flowsheetModel, string name)
      : base(flowsheetModel)
    {
      Name = name;
      Description = name;
      DefaultNamePrefix = Resources.PrefixProduct;
      SetNumberStreams(0);
    }

    protected override void InitDatumCollection()
    {
      Datums = DatumCollection.Create(this, "productStream");
    }

    protected override void AddDatumsToCollection()
    {
      const string Label = "productStream";
      base.AddDatumsToCollection();
      // Total value is Intermediate, so it is derived and not entered by the user. Example: value
      // 4 and flow 10 give 40.
      _productValueDatum =
        DoubleScalarDatum.Create(FlowsheetModel.DataModel, Label + ".streamValue", DatumBehaviour.Schedulable, this, true, true);
      _productTotalValueDatum =
        DoubleScalarDatum.Create(FlowsheetModel.DataModel, Label + ".totalValue", DatumBehaviour.Intermediate, this, false, true);

      Datums.AddDatum(_productValueDatum);
      Datums.AddDatum(_productTotalValueDatum);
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
      _productTotalValueDatum.CurrentValue = _productValueDatum.CurrentValue * CalculatedCurrentFeedFlowRate;
      return status;
    }

    /// <summary>
    /// Create the control responsible for editing the properties of this object.
    /// </summary>
    /// <param name="editMode">Indicates the editors purpose.</param>
    /// <returns>Returns the control that enables editing the object's
    /// properties.</returns>
    public override Control CreateControl(EditModes editMode)
    {
      // The editor always opens in full design mode whatever editMode is passed.
      ProductProperties control = new ProductProperties {EditMode = BaseProperties.EditorMode.FullDesign};
      control.SetEquipment(this);
      return control;
    }

    public DoubleScalarDatum ProductValueDatum
    {
      get { return _productValueDatum; }
    }

    public double ProductValue
    {
      get { return _productValueDatum.CurrentValue; }
      set { _productValueDatum.CurrentValue = value; }
    }

    public DoubleScalarDatum ProductTotalValueDatum
    {
      get { return _productTotalValueDatum; }
    }

    /// <summary>
    /// Pre-check callback during simulation.
    /// </summary>
    /// <param name="error">Error processor.</param>
    /// <returns>Error status.</returns>
    internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
    {
      MessageType status = base.PreCheck(error);
      if (null != ProductValueDatum)
      {
        // A NaN, zero or negative value is only a warning, so simulation can continue, but the
        // product adds nothing useful to the objective.
        if (double.IsNaN(ProductValue) || ProductValue <= 0.0)
        {
          if (null != error)
          {
            error(MessageType.Warning, Resources.NoProductValue, this);
          }
          status = CombineErrors(status, MessageType.Warning); 
        }
      }
      return status;
    }
  }
}
