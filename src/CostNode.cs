/*
 * Models a flowsheet node that adds a cost or value, as a quadratic in its stream's total mass
 * flow, to the optimisation problem, while passing composition and equation variables unchanged to
 * its single downstream stream. Three configurable coefficients and a contribution result are held
 * as datums created in AddDatumsToCollection, which the term properties wrap. BuildEquationsPhase1
 * puts the coefficients into either the feed-cost or the product-value equation. After a run,
 * CalculateDerivedFromMassFlows evaluates the same polynomial and stores it as the contribution.
 * The cost type is saved as an XML attribute.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Windows.Forms;
using System.Xml.XPath;

using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths.Nlp;

using BelneLia.Ethylene.Downstream.PropertyEditors;

namespace BelneLia.Ethylene.Downstream
{
  /// <summary>
  /// Ds node representing a piece of of ethylene equipment
  /// </summary>
  public class CostNode : EquipmentNodeBase
  {
    #region Types

    /// <summary>
    /// Chooses the objective equation that receives the terms, and whether the computed
    /// contribution is negated.
    /// </summary>
    public enum CostType
    {
      Cost,
      Value,
    }

    #endregion

    #region Data Members

    /// <summary>
    /// These stay null until AddDatumsToCollection assigns them, so the term properties and
    /// contribution work only after that call.
    /// </summary>
    private DoubleScalarDatum _constantTerm = null;
    private DoubleScalarDatum _linearTerm = null;
    private DoubleScalarDatum _quadraticTerm = null;
    private DoubleScalarDatum _contribution = null;
    private CostType _costType = CostType.Cost;

    #endregion

    #region Overrides

    protected override void DrawingInit()
    {
      IconShadow iconShadow;

      // The icon is built once per node class and kept in the shared cache, so later nodes of the
      // same class reuse it.
      if (!ClassIconShadowCache.TryGetValue(GetType(), out iconShadow))
      {
        Bitmap bm = BelneLia.Ethylene.Downstream.Properties.Resources.Cost;
        using (StringFormat sf = new StringFormat())
        {
          sf.Alignment = StringAlignment.Center;
          sf.LineAlignment = StringAlignment.Center;
          using (Graphics g = Graphics.FromImage(bm))
          using (Font font = new Font("Arial", 12, FontStyle.Bold))
          {
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            // The current culture's currency symbol is drawn centred over the whole bitmap area.
            g.DrawString(CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol, font, Brushes.Black, new Rectangle(0, 0, bm.Width, bm.Height), sf);
          }
        }

        iconShadow = new IconShadow(bm);
        ClassIconShadowCache.Add(GetType(), iconShadow);
      }
      InitIconShadow(iconShadow);
    }

    internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
    {
      if (equations == null)
        throw new ArgumentNullException("equations");

      // just pipe the variables along.  All results will come from the upstream nodes.
      Downstream[0].EquationVariables = new CompositionVariableCollection(EquationVariables);

      // handle totalizer terms
      NlpVariable nlpVar = equations.BuildMassFlowSumVariable(this);
      NlpEquation eq;
      CostType costType = _costType;
      switch (costType)
      {
        case CostType.Cost:
          eq = equations.FeedCostEquation;
          break;
        case CostType.Value:
        // Any other type value falls back to the product-value equation.
        default:
          eq = equations.ProductValueEquation;
          break;
      }
      // A NaN coefficient leaves its term out, while zero still adds a term. The linear term
      // multiplies the mass-flow sum variable, and the quadratic term multiplies that variable by
      // itself.
      if (!double.IsNaN(ConstantTerm))
        eq.AddTermConstant(ConstantTerm);
      if (!double.IsNaN(LinearTerm))
        eq.AddTerm(LinearTerm, nlpVar);
      if (!double.IsNaN(QuadraticTerm))
        eq.AddTerm(QuadraticTerm, nlpVar, nlpVar);
    }

    public CostNode(FlowsheetModel model)
      : base(model)
    {
      // add a single stream
      SetNumberStreams(1);
      Description = BelneLia.Ethylene.Downstream.Properties.Resources.CostName;
      DefaultNamePrefix = BelneLia.Ethylene.Downstream.Properties.Resources.PrefixCost;
    }

    protected override void InitDatumCollection()
    {
      Datums = DatumCollection.Create(this, "cost");
    }

    protected override void AddDatumsToCollection()
    {
      base.AddDatumsToCollection();

      // Each datum is stored in the collection under a "cost." key and also kept in a field for
      // direct access.
      Datums.AddDatum(_constantTerm = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "cost.constant", DatumBehaviour.Configurable, this, true, true));
      Datums.AddDatum(_linearTerm = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "cost.linear", DatumBehaviour.Configurable, this, true, true));
      Datums.AddDatum(_quadraticTerm = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "cost.quadratic", DatumBehaviour.Configurable, this, true, true));
      Datums.AddDatum(_contribution = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "cost.contribution", DatumBehaviour.Configurable, this, true, true));
    }

    public double ConstantTerm { get { return _constantTerm.CurrentValue; } set { _constantTerm.CurrentValue = value; } }
    public double LinearTerm { get { return _linearTerm.CurrentValue; } set { _linearTerm.CurrentValue = value; } }
    public double QuadraticTerm { get { return _quadraticTerm.CurrentValue; } set { _quadraticTerm.CurrentValue = value; } }
    /// <summary>
    /// Read-only here, because only CalculateDerivedFromMassFlows writes the contribution.
    /// </summary>
    public double Contribution { get { return _contribution.CurrentValue; } }
    public CostType Type { get { return _costType; } set { _costType = value; } }


    public override Control CreateControl(EditModes editMode)
    {
      // The editor is always opened in full-design mode, whatever editMode is passed.
      CostProperties cp = new CostProperties() { EditMode = BaseProperties.EditorMode.FullDesign };
      cp.SetEquipment(this);
      return cp;
    }

    #region Overrides

    /// <summary>
    /// The type is written as its enum name, which ReadXml parses back.
    /// </summary>
    internal override void WriteXml(System.Xml.XmlWriter writer)
    {
      // label values
      writer.WriteAttributeString("costType", _costType.ToString());

      // base has to come last!
      base.WriteXml(writer);
    }

    internal override void ReadXml(XPathNavigator reader)
    {
      // label values
      _costType = (CostType)Enum.Parse(typeof(CostType), reader.GetAttribute("costType", ""), true);

      // base has to come last!
      base.ReadXml(reader);
    }

    internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
    {
      MessageType msg = base.PreCheck(error);

      // The warning fires only when all three terms are exactly zero. NaN terms do not compare
      // equal to zero, so they do not trigger it.
      if (ConstantTerm == 0.0d && LinearTerm == 0.0d && QuadraticTerm == 0.0d)
      {
        if (error != null)
          error(MessageType.Warning, Properties.Resources.CostTermsZero, this);
        msg = CombineErrors(msg, MessageType.Warning);
      }

      return msg;
    }

    internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
    {
      // Any failure while copying is rethrown as a SimulationException tied to this node.
      try
      {
        // copy comp from the last ds stream
        CalculatedCurrentFullMassComposition.CopyTo(Downstream[0].CalculatedCurrentFullMassComposition);
        return MessageType.None;
      }
      catch (Exception e)
      {
        throw new SimulationException(e, this);
      }
    }

    internal override MessageType CalculateDerivedFromMassFlows(EquipmentNodeErrorDelegate error)
    {
      MessageType msg = base.CalculateDerivedFromMassFlows(error);

      double sum = 0;
      // The entries of the node's mass composition are summed to give the flow that the polynomial
      // is applied to.
      for (int i = 0; i < CalculatedCurrentFullMassComposition.Count; i++)
        sum += CalculatedCurrentFullMassComposition[i];
      // For example, with constant 10, linear 2, quadratic 0.5 and a sum of 4, the result is 10 +
      // 8 + 8 = 26. A Cost node then stores -26 and a Value node stores 26. A NaN coefficient is
      // not skipped here, so it makes the result NaN.
      sum = ConstantTerm + LinearTerm * sum + QuadraticTerm * sum * sum;
      CostType costType = Type;
      switch (costType)
      {
        case CostType.Cost:
          sum = -sum;
          break;
        case CostType.Value:
        default:
          break;
      }
      _contribution.CurrentValue = sum;
      return msg;
    }

    #endregion
    #endregion
  }
}
