/*
 * Models a single-outlet reactor that turns a key reactant, an optional co-reactant and any number
 * of products into an outlet composition, using a conversion and stoichiometric coefficients.
 * Simulate computes the outlet masses directly. BuildEquationsPhase1 states the same mass balances
 * as solver equations, so if either formula changes the other must change with it. Entry 0 of the
 * reactant collection is always the key reactant, entry 1 is consumed in proportion to it, and
 * entries from 2 upward are produced. PreCheck validates conversion, components, stoichiometry and
 * element balance, and PostCheck flags components the reaction drove negative.
 */
namespace BelneLia.Ethylene.Downstream {
  using System;
  using System.Windows.Forms;
  using System.Xml;
  using System.Globalization;

  using BelneLia.Ethylene.Furnace;
  using BelneLia.Ethylene.Maths.Nlp;
  using BelneLia.Ethylene.Downstream.PropertyEditors;


  //-------------------------------------------------------------------------------------

  /// <summary>
  /// Reactor node is intended to convert incoming components into outgoing components via reaction
  /// definition.
  /// </summary>
  public class ReactorNode : EquipmentNodeBase {

    //-----------------------------------------------------------------------------------

    private ReactantCollection _reaction = new ReactantCollection();

    //-----------------------------------------------------------------------------------

    public ReactorNode(FlowsheetModel flowsheetModel) :
      base(flowsheetModel) {

      // A reactor has one outlet, Downstream[0], which every calculation below writes to.
      SetNumberStreams(1);

      this.Description = Properties.Resources.ReactorName;
      this.DefaultNamePrefix = Properties.Resources.PrefixReactor;

      _reaction.Node = this;
    }

    //-----------------------------------------------------------------------------------

    /// <summary>Draw icon shadow effect for this node's image</summary>
    protected override void DrawingInit() {
      IconShadow cachedShadow;
      // Shadow images are cached per node type, so only the first reactor created builds one and
      // later instances reuse it.
      if (!ClassIconShadowCache.TryGetValue(this.GetType(), out cachedShadow)) {
        cachedShadow = new IconShadow(BelneLia.Ethylene.Downstream.Properties.Resources.Reactor);
        ClassIconShadowCache.Add(this.GetType(), cachedShadow);
      }
      this.InitIconShadow(cachedShadow);
    }

    //-----------------------------------------------------------------------------------

    internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations) {
      bool PIM = equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS;
      // Starts the outlet from a copy of the inlet variables, so components the reaction does not
      // touch pass straight through.
      Downstream[0].EquationVariables = new CompositionVariableCollection(this.EquationVariables);
      Downstream[0].EquationVariables.ClearMassFlow();

      // Without an inlet variable for the key reactant, no reaction equations are built and the
      // outlet keeps the copied inlet variables.
      if (this.EquationVariables[this.Reaction[0].Index] == null) return;

      // Outlet variable for the key reactant, bounded -1 to 500 and started from the last
      // simulated outlet mass.
      NlpVariable amount = equations.CreateVariable(this, EquationCompositionVariableName(this.Reaction[0].Index),
          -1, 500, Downstream[0].CalculatedCurrentFullMassComposition[this.Reaction[0].Index], 1);

      NlpVariable conv;
      // In a PIMS build the conversion is free between 0 and 1. In other builds its lower and
      // upper bounds both equal the configured Conversion, which fixes it. The variable is linked
      // to ConversionDatum.
      if (this.Reaction.SchedulableConversion) {
        conv = equations.CreateVariable(this, Names.Combine(EquationPrefix, "CONVERSION", "IN"),
            (PIM) ? 0 : this.Reaction.Conversion, (PIM) ? 1 : this.Reaction.Conversion, this.Reaction.Conversion, 10);
        equations.LinkAdd(conv, this.Reaction.ConversionDatum, 0);
      } else {
        // A null conv makes every equation below use the constant Conversion as a coefficient, so
        // those equations stay linear.
        conv = null;
      }

      Downstream[0].EquationVariables[this.Reaction[0].Index] = amount;

      // Key reactant balance: amount = (1 - conversion) * inlet. For an inlet of 10 and a
      // conversion of 0.4, the outlet is 6.
      NlpEquation reaction = equations.CreateEquation(this, EquationCompositionVariableName(this.Reaction[0].Index),
          NlpEquationType.Equal, 0).AddTerm(-1, amount);

      if (conv == null) {
        reaction.AddTerm(1 - this.Reaction.Conversion, this.EquationVariables[this.Reaction[0].Index]);
      } else {
        reaction.AddTerm(1, this.EquationVariables[this.Reaction[0].Index]);
        // With a conversion variable the product conv * inlet is bilinear, so the balance is
        // written as inlet minus conv times inlet.
        reaction.AddTerm(-1, conv, this.EquationVariables[this.Reaction[0].Index]);
      }

      // Entry 1 is the co-reactant. A negative Index marks that slot as unused, and this block is
      // then skipped.
      if (this.Reaction.Count > 1 && this.Reaction[1].Index >= 0) {
        // Consuming a co-reactant that has no inlet variable is reported as an error instead of
        // being treated as zero.
        if (this.EquationVariables[this.Reaction[1].Index] == null) throw new InvalidOperationException(
            String.Format(CultureInfo.CurrentCulture, BelneLia.Ethylene.Downstream.Properties.Resources.ReactantAdditionBlank,
              this.Reaction[1].Component.Description, this.Name));
        NlpVariable product = equations.CreateVariable(this, EquationCompositionVariableName(this.Reaction[1].Index),
            -1, 500, Math.Max(0, Downstream[0].CalculatedCurrentFullMassComposition[this.Reaction[1].Index]), 1);
        Downstream[0].EquationVariables[this.Reaction[1].Index] = product;

        // Co-reactant balance: outlet = inlet - conversion * (s1 / s0) * (MW1 / MW0) * key inlet,
        // which turns key mass into moles, applies the stoichiometric ratio and converts back to
        // mass. With key inlet 10, s0 1, s1 2, MW0 28, MW1 2 and conversion 0.5, about 0.714 is
        // removed.
        reaction = equations.CreateEquation(this, EquationCompositionVariableName(this.Reaction[1].Index),
            NlpEquationType.Equal, 0);
        reaction.AddTerm(-1, product);
        reaction.AddTerm(1, this.EquationVariables[this.Reaction[1].Index]);

        if (conv == null) {
          reaction.AddTerm(
              -this.Reaction.Conversion * (this.Reaction[1].Stoichiometry / this.Reaction[0].Stoichiometry)
                * (this.Reaction[1].Component.MolecularWeight / this.Reaction[0].Component.MolecularWeight),
                this.EquationVariables[this.Reaction[0].Index]);
        } else {
          reaction.AddTerm(
              -(this.Reaction[1].Stoichiometry / this.Reaction[0].Stoichiometry)
                * (this.Reaction[1].Component.MolecularWeight / this.Reaction[0].Component.MolecularWeight),
                conv, this.EquationVariables[this.Reaction[0].Index]);
        }

        // Only the Plant build penalises a co-reactant driven below zero. PIMS leaves it
        // unbounded above the variable's lower limit of -1.
        if (equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.Plant) {
          product.AddMinimum(0, 1, PenaltyDeviation.Subtract, equations.ReactionPenaltyEquation, PenaltyMode.Linear);
        }
      }

      // Entries from index 2 up are products: outlet = inlet + conversion * (sb / s0) * (MWb /
      // MW0) * key inlet. This is the same mass ratio as for the co-reactant, but added instead of
      // subtracted.
      for (int b = 2; b < this._reaction.Count; ++b) {
        NlpVariable product = equations.CreateVariable(this, EquationCompositionVariableName(this.Reaction[b].Index),
            -1, 500, Math.Max(0, Downstream[0].CalculatedCurrentFullMassComposition[this.Reaction[b].Index]), 1);
        Downstream[0].EquationVariables[this.Reaction[b].Index] = product;

        reaction = equations.CreateEquation(this, EquationCompositionVariableName(this.Reaction[b].Index),
            NlpEquationType.Equal, 0);
        reaction.AddTerm(-1, product);
        // A product absent from the inlet gets no inlet term, so its outlet is only what the
        // reaction forms.
        if (this.EquationVariables[this.Reaction[b].Index] != null) {
          reaction.AddTerm(1, this.EquationVariables[this.Reaction[b].Index]);
        }

        if (conv == null) {
          reaction.AddTerm(this.Reaction.Conversion * (this.Reaction[b].Stoichiometry / this.Reaction[0].Stoichiometry)
              * (this.Reaction[b].Component.MolecularWeight / this.Reaction[0].Component.MolecularWeight),
              this.EquationVariables[this.Reaction[0].Index]);
        } else {
          reaction.AddTerm(this.Reaction[b].Stoichiometry / this.Reaction[0].Stoichiometry
              * (this.Reaction[b].Component.MolecularWeight / this.Reaction[0].Component.MolecularWeight),
              conv, this.EquationVariables[this.Reaction[0].Index]);
        }
      }
    }

    //-----------------------------------------------------------------------------------

    protected override void InitDatumCollection() {
      this.Datums = new DatumCollection("ReactorNodeDatums", "ReactorNode datums", "ReactorNode datums", this, this.FlowsheetModel);
    }

    //-----------------------------------------------------------------------------------

    protected override void AddDatumsToCollection() {
      base.AddDatumsToCollection();
      // Reaction datums, including the ConversionDatum used by the equations, are registered after
      // the base datums.
      _reaction.AddDatums(this, Datums);
    }

    //-----------------------------------------------------------------------------------

    public ReactantCollection Reaction {
      get {
        return this._reaction;
      }
    }

    //-----------------------------------------------------------------------------------

    internal override MessageType PreCheck(EquipmentNodeErrorDelegate error) {
      MessageType status = base.PreCheck(error);

      // Conversion must lie in (0, 1]: zero is rejected, while full conversion of 1 is allowed.
      if (_reaction.Conversion <= 0 || _reaction.Conversion > 1) {
        status = CombineErrors(status, MessageType.Error);
        error(MessageType.Error, BelneLia.Ethylene.Downstream.Properties.Resources.InvalidReactionConversion1, this);
      }
      // An empty collection raises this error and also the warning below, since a count of 0 is
      // also below 2.
      if (_reaction.Count == 0) {
        status = CombineErrors(status, MessageType.Error);
        error(MessageType.Error, BelneLia.Ethylene.Downstream.Properties.Resources.NoKeyReactant, this);
      }
      if (_reaction.Count < 2) {
        status = CombineErrors(status, MessageType.Warning);
        error(MessageType.Warning, BelneLia.Ethylene.Downstream.Properties.Resources.NoReactionProducts, this);
      }
      for (int b = 0; b < _reaction.Count; ++b) {
        // Slot 1 may be left without a component as the optional co-reactant; every other slot
        // needs one.
        if (b != 1 && (_reaction[b].Component == null)) {
          status = CombineErrors(status, MessageType.Error);
          error(MessageType.Error, BelneLia.Ethylene.Downstream.Properties.Resources.InvalidReactant, this);
        }
        if (_reaction[b].Component != null && _reaction[b].Stoichiometry <= 0) {
          status = CombineErrors(status, MessageType.Error);
          error(MessageType.Error, String.Format(CultureInfo.CurrentCulture, BelneLia.Ethylene.Downstream.Properties.Resources.InvalidStoichiometry, _reaction[b].Name), this);
        }
      }

      // Compares hydrogen, carbon and oxygen totals on the two sides. An unbalanced reaction is
      // only a warning, so it can still be simulated.
      if (_reaction.ProductHydrogen != _reaction.ReactantHydrogen
          || _reaction.ProductCarbon != _reaction.ReactantCarbon
          || _reaction.ProductOxygen != _reaction.ReactantOxygen) {

        status = CombineErrors(status, MessageType.Warning);
        error(MessageType.Warning, BelneLia.Ethylene.Downstream.Properties.Resources.InvalidReactionBalance, this);
      }

      return status;
    }

    //-----------------------------------------------------------------------------------

    internal override MessageType PostCheck(EquipmentNodeErrorDelegate error) {
      MessageType status = base.PostCheck(error);

      MassFlowCollection currentMass = this.CalculatedCurrentFullMassComposition;
      MassFlowCollection downMass = this.Downstream[0].CalculatedCurrentFullMassComposition;
      for (int b = 0; b < currentMass.Count; ++b) {
        // Reports only a component that is negative at the outlet and lower than at the inlet. A
        // negative already present upstream and not made worse is not flagged.
        if (downMass[b] < 0 && downMass[b] < currentMass[b]) {
          status = CombineErrors(status, MessageType.Error);
          error(MessageType.Error, string.Format(CultureInfo.CurrentCulture,
            BelneLia.Ethylene.Downstream.Properties.Resources.ReactantNegative, CompositionDataCollection.Components[b].Component), this);
        }
      }

      return status;
    }

    //-----------------------------------------------------------------------------------

    public override Control CreateControl(EditModes editMode) {
      ReactorProperties control = new ReactorProperties();
      // The editor always opens in full design mode, whatever editMode is passed.
      control.EditMode = BaseProperties.EditorMode.FullDesign;
      control.SetEquipment(this);
      return control;
    }

    //-----------------------------------------------------------------------------------

    internal override MessageType Simulate(EquipmentNodeErrorDelegate error) {
      try {
        MassFlowCollection downMass = this.Downstream[0].CalculatedCurrentFullMassComposition;

        try {
          // With an empty collection, key and conv stay 0, so the outlet is an unchanged copy of
          // the inlet.
          double key = 0;
          double conv = 0;
          if (this._reaction.Count > 0) {
            // key is the key reactant's inlet in moles: its mass divided by its molecular weight.
            key = this.CalculatedCurrentFullMassComposition[this._reaction[0].Index]
                / this._reaction[0].Component.MolecularWeight;
            conv = this._reaction.Conversion;
          }

          // BeginUpdate is paired with EndUpdate in the finally block, so the update is ended even
          // when a calculation throws.
          downMass.BeginUpdate();
          this.CalculatedCurrentFullMassComposition.CopyTo(downMass);

          if (this._reaction.Count > 0) {
            downMass[this._reaction[0].Index] *= (1 - conv);
          }

          if (this._reaction.Count > 1 && this._reaction[1].Index >= 0) {
            // Uses the same co-reactant formula as BuildEquationsPhase1: conversion * s1 * key
            // moles / s0 gives co-reactant moles, and multiplying by MW1 gives mass.
            downMass[this._reaction[1].Index] -= conv * this._reaction[1].Stoichiometry
                * (key / this._reaction[0].Stoichiometry)
                * this._reaction[1].Component.MolecularWeight;
          }

          for (int b = 2; b < this._reaction.Count; ++b) {
            downMass[this._reaction[b].Index] += conv * this._reaction[b].Stoichiometry
                * (key / this._reaction[0].Stoichiometry)
                * this._reaction[b].Component.MolecularWeight;
          }

          return MessageType.None;
        } finally {
          downMass.EndUpdate();
        }
      }
      catch (Exception e) {
        // Any failure is wrapped together with this node, so the caller can tell which equipment
        // failed.
        throw new SimulationException(e, this);
      }
    }

    //-----------------------------------------------------------------------------------

    internal override void WriteXml(XmlWriter writer) {
      base.WriteXml(writer);
      writer.WriteStartElement("reaction");
      this._reaction.WriteXml(writer);
      writer.WriteEndElement();

    }

    //-----------------------------------------------------------------------------------

    internal override void ReadXml(System.Xml.XPath.XPathNavigator reader) {
      base.ReadXml(reader);
      // If no reaction element exists, the reaction is read from the node element itself.
      this._reaction.ReadXml(reader.SelectSingleNode("reaction") ?? reader);
    }
  }
}
