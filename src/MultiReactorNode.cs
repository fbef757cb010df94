/*
 * Models a reactor unit that applies a list of reactions to its input composition and passes the
 * result to its single downstream stream. Reactions follow a fixed slot layout: slot 0 is the key
 * reactant, slot 1 is an optional secondary reactant that is consumed, and slots 2 and up are
 * products. Simulate computes output mass flows directly from the input. InternalBuild expresses
 * the same balances as solver variables and equality equations, with each reaction's conversion
 * either a constant coefficient or a schedulable variable. AddReaction, InsertReaction and
 * RemoveReaction keep the reaction list and its datums in step and discard the model's built
 * equations.
 */
using System;
using System.Globalization;
using Equation = BelneLia.Ethylene.Maths.Nlp.NlpEquation;
using Variable = BelneLia.Ethylene.Maths.Nlp.NlpVariable;
using BelneLia.Ethylene.Maths.Nlp;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Downstream.Properties;
using System.Windows.Forms;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using System.Xml.XPath;
using System.Xml;
using Boolean = System.Boolean;
using Math = System.Math;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Node that performs feedstock conversion to products.
    /// </summary>
    public class MultiReactorNode : EquipmentNodeBase
    {
        /// <summary>
        /// Applies default settings to the DrawingNode
        /// </summary>
        protected override void DrawingInit()
        {
            IconShadow shadow;
            // The icon shadow is cached per runtime type, so every node of the same class shares
            // one instance built from the reactor resource.
            if (!ClassIconShadowCache.TryGetValue(this.GetType(), out shadow))
            {
                shadow = new IconShadow(Properties.Resources.Reactor);
                ClassIconShadowCache.Add(this.GetType(), shadow);
            }
            this.InitIconShadow(shadow);
        }

        /// <summary>
        /// Passes true for isLowerLimit. In that mode a missing secondary-reactant input is an
        /// error, and added secondary outputs get a lower bound of -1.
        /// </summary>
        internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            if (equations == null)
                throw new ArgumentNullException("equations");
            this.InternalBuild(equations, true);
        }

        /// <summary>
        /// Builds reaction model
        /// </summary>
        protected void InternalBuild(EquipmentNodeEquationSupport equations, Boolean isLowerLimit)
        {
            // output stream below
            EquipmentNodeBase outStream = this.Downstream[0];

            // initialize variables
            outStream.EquationVariables = new Downstream.CompositionVariableCollection(this.EquationVariables);
            // The output composition starts from a copy of this node's input variable collection;
            // the reaction loop below then fills in the output slots it touches.
            outStream.EquationVariables.ClearMassFlow();

            // process all reactions
            for (Int32 j = 0; j < this._reactions.Count; j++)
            {
                // Invariant-culture index text used in the name of this reaction's schedulable
                // conversion variable.
                String S = j.ToString(CultureInfo.InvariantCulture);
                ReactantCollection reac = this._reactions[j];
                // Reactions whose key component has no input variable contribute no equations at
                // all.
                if (this.EquationVariables[reac[0].Index] != null)
                {
                    // process key reactant first
                    String s = outStream.EquationCompositionVariableName(reac[0].Index);
                    // create output variable
                    Variable a;
                    // Variables and equations are looked up by name before being created. Several
                    // reactions that share a component therefore reuse one output variable and one
                    // balance equation, each adding its own term. A reused variable is not
                    // reassigned to the output stream's slot here.
                    if (equations.Equations.Variables.ContainsKey(s))
                        a = equations.Equations.Variables.Get(s);
                    else
                    {
                        // output variable doesn't exist, need to create it
                        a = equations.CreateVariable(this, s, -1, 500, Math.Max(0, outStream.CalculatedCurrentFullMassComposition[reac[0].Index]), 1);
                        outStream.EquationVariables[reac[0].Index] = a;
                    }

                    Variable scheduleVar;
                    // For a schedulable conversion, a variable is created with its lower bound,
                    // upper bound and start value all equal to the reaction's conversion, and
                    // linked to the conversion datum. The balance terms below then become bilinear
                    // products of this variable and the key input.
                    if (reac.SchedulableConversion)
                    {
                        // create schedulable conversion datum
                        scheduleVar =
                            equations.CreateVariable(this, Names.Combine(this.EquationPrefix, "CONVERSION", S, "IN"),
                                                     reac.Conversion, reac.Conversion, reac.Conversion, 10);
                        equations.LinkAdd(scheduleVar, reac.ConversionDatum, 0);
                    }
                    else
                        scheduleVar = null;


                    // create equation
                    String e = this.EquationCompositionVariableName(reac[0].Index);
                    Equation b;
                    // The equation is keyed by this node's input-side name for the component, so
                    // one balance per component collects terms from every reaction of this node.
                    if (equations.Equations.Equations.ContainsKey(e))
                        // reaction equation exists, get it
                        b = equations.Equations.Equations.Get(e);
                    else
                    {
                        // reaction equation doesn't exist, need to create it
                        b = equations.CreateEquation(this, e, NlpEquationType.Equal, 0);
                        // The new equation starts as in - out = 0. The conversion term added below
                        // turns it into out = in - conversion * in. With in = 100 and conversion
                        // 0.3, out = 70. A second reaction on the same key subtracts its own share
                        // of the same input.
                        b.AddTerm(-1, a);
                        b.AddTerm(1, this.EquationVariables[reac[0].Index]);
                    }

                    // solve equation (process key reactant)
                    if (scheduleVar == null)
                        b.AddTerm(-reac.Conversion * 1 / 1 * 1 / 1, this.EquationVariables[reac[0].Index]);
                    else
                        b.AddTerm(-1 * 1 / 1 * 1 / 1, scheduleVar, this.EquationVariables[reac[0].Index]);

                    // process specified secondary reactant
                    if (reac.Count > 1 && reac[1].Index >= 0)
                    {
                        // Under the lower-limit build, a secondary reactant with no input variable
                        // is rejected with an error naming the component and node.
                        if (isLowerLimit && this.EquationVariables[reac[1].Index] == null)
                            throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture,
                                                                              Resources.ReactantAdditionBlank,
                                                                              reac[1].Component.Description, this.Name));

                        s = outStream.EquationCompositionVariableName(reac[1].Index);
                        // create output variable
                        Variable b1;
                        // The secondary output's lower bound is -1 under the lower-limit build and
                        // -500 otherwise. Its balance has no input term when the component has no
                        // input variable, so the output can go negative.
                        if (equations.Equations.Variables.ContainsKey(s))
                            b1 = equations.Equations.Variables.Get(s);
                        else
                        {
                            // output variable doesn't exist, need to create it
                            b1 = equations.CreateVariable(this, s, isLowerLimit ? -1 : -500, 500, Math.Max(0, outStream.CalculatedCurrentFullMassComposition[reac[1].Index]), 1);
                            outStream.EquationVariables[reac[1].Index] = b1;
                            // In the lower-limit plant build, a newly created secondary output
                            // also gets a linear penalty minimum at 0, tied to the reaction
                            // penalty equation.
                            if (isLowerLimit && equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.Plant)
                                b1.AddMinimum(0, 1, PenaltyDeviation.Subtract, equations.ReactionPenaltyEquation, PenaltyMode.Linear);
                        }

                        e = this.EquationCompositionVariableName(reac[1].Index);
                        if (equations.Equations.Equations.ContainsKey(e))
                            // reaction equation exists, get it
                            b = equations.Equations.Equations.Get(e);
                        else
                        {
                            // reaction equation doesn't exist, need to create it
                            b = equations.CreateEquation(this, e, NlpEquationType.Equal, 0);
                            b.AddTerm(-1, b1);
                            // The secondary balance is out = in - conversion * (s1/s0) * (MW1/MW0)
                            // * key in, which converts the key's converted mass to moles, then to
                            // secondary moles, then to mass. For example, key in = 56, MW0 = 28,
                            // MW1 = 2, s0 = s1 = 1 and conversion 0.5 remove 2.
                            if (this.EquationVariables[reac[1].Index] != null)
                                b.AddTerm(+1, this.EquationVariables[reac[1].Index]);
                        }

                        // solve equation (process specified secondary reactant)
                        if (scheduleVar == null)
                            b.AddTerm(-reac.Conversion * (reac[1].Stoichiometry / reac[0].Stoichiometry) * (reac[1].Component.MolecularWeight / reac[0].Component.MolecularWeight), this.EquationVariables[reac[0].Index]);
                        else
                            b.AddTerm(-(reac[1].Stoichiometry / reac[0].Stoichiometry) * (reac[1].Component.MolecularWeight / reac[0].Component.MolecularWeight),
                                scheduleVar, this.EquationVariables[reac[0].Index]);
                    }
                    // process other secondary reactants
                    for (Int32 k = 2; k < reac.Count; k++)
                    {
                        // Slots from 2 up are products. They use the same mass-based factor as the
                        // secondary reactant but with a positive sign, so out = in + produced.
                        s = outStream.EquationCompositionVariableName(reac[k].Index);
                        // create output variable
                        Variable b1;
                        if (equations.Equations.Variables.ContainsKey(s))
                            b1 = equations.Equations.Variables.Get(s);
                        else
                        {
                            // output variable doesn't exist, need to create it
                            b1 = equations.CreateVariable(this, s, -1, 500, Math.Max(0, outStream.CalculatedCurrentFullMassComposition[reac[k].Index]), 1);
                            outStream.EquationVariables[reac[k].Index] = b1;
                        }


                        e = this.EquationCompositionVariableName(reac[k].Index);
                        if (equations.Equations.Equations.ContainsKey(e))
                            // reaction equation exists, get it
                            b = equations.Equations.Equations.Get(e);
                        else
                        {
                            // reaction equation doesn't exist, need to create it
                            b = equations.CreateEquation(this, e, NlpEquationType.Equal, 0);
                            b.AddTerm(-1, b1);
                            // A product with no input variable has a balance that reduces to out =
                            // produced.
                            if (this.EquationVariables[reac[k].Index] != null)
                                b.AddTerm(1, this.EquationVariables[reac[k].Index]);
                        }

                        // solve equation (process secondary reactant)
                        if (scheduleVar == null)
                            b.AddTerm(+reac.Conversion * (reac[k].Stoichiometry / reac[0].Stoichiometry) * (reac[k].Component.MolecularWeight / reac[0].Component.MolecularWeight), this.EquationVariables[reac[0].Index]);
                        else
                            b.AddTerm((reac[k].Stoichiometry / reac[0].Stoichiometry) * (reac[k].Component.MolecularWeight / reac[0].Component.MolecularWeight),
                                scheduleVar, this.EquationVariables[reac[0].Index]);
                    }
                }
            }
        }
        /// <summary>
        /// Initializes the collection of datums
        /// </summary>
        protected override void InitDatumCollection()
        {
            // The datum collection is named from the reactor-datum resource and bound to this node
            // and its flowsheet model.
            this.Datums = new DatumCollection("ReactorNodeDatums", Resources.ReactorNodeDatums, Resources.ReactorNodeDatums, this, this.FlowsheetModel);
        }

        /// <summary>
        /// Adds datums to DatumCollection
        /// </summary>
        protected override void AddDatumsToCollection()
        {
            base.AddDatumsToCollection();
        }

        /// <summary>
        /// Gets a <see cref="ReactionCollection">collection of reactions</see> used to define the parameters
        /// of a reactor's operation.
        /// </summary>
        public ReactionCollection Reactions
        {
            get { return this._reactions; }
        }

        /// <summary>
        /// The reaction list is shared by equation building, simulation, checking and XML
        /// persistence. It should be changed only through AddReaction, InsertReaction and
        /// RemoveReaction so that datums and built equations stay in step.
        /// </summary>
        private ReactionCollection _reactions = new ReactionCollection();

        /// <summary>
        /// Constructs a new MultiReactorNode.
        /// </summary>
        public MultiReactorNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel)
        {
            // Exactly one downstream stream is created; InternalBuild and Simulate both read and
            // write Downstream[0].
            this.SetNumberStreams(1);
            this.Description = Resources.MultiReactorName;
            this.DefaultNamePrefix = Resources.PrefixReactor;
        }

        internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            MessageType messageType = base.PreCheck(error);
            for (Int32 j = 0; j < this._reactions.Count; j++)
            {
                ReactantCollection reaction = this._reactions[j];
                Double conv = reaction.Conversion;
                // Each conversion must lie in (0, 1]. Zero and negative values are rejected, and 1
                // is allowed.
                if (conv <= 0.0 || conv > 1.0)
                {
                    messageType = CombineErrors(messageType, MessageType.Error);
                    error(MessageType.Error, String.Format(CultureInfo.CurrentCulture, Resources.InvalidReactionConversion2, reaction.Equation), this);
                }
                else
                {
                    // make sure the total conversion doesn't exceed 100%
                    for (Int32 k = 0; k < this._reactions.Count; k++)
                    {
                        if (k != j)
                        {
                            ReactantCollection reaction2 = this._reactions[k];

                            // Reactions sharing a key reactant have their conversions summed, but
                            // only at the first reaction of such a group. Finding an earlier match
                            // breaks out before anything is added, so the group total is reported
                            // once. For example, conversions 0.6 and 0.5 on the same key give 1.1
                            // at the first reaction and one total-conversion error.
                            if (reaction.Count > 0 && reaction2.Count > 0 && reaction[0] == reaction2[0])
                            {
                                if (k < j) break;
                                conv += reaction2.Conversion;
                            }
                        }
                    }

                    if (conv <= 0.0 || conv > 1.0)
                    {
                        messageType = CombineErrors(messageType, MessageType.Error);
                        error(MessageType.Error, String.Format(CultureInfo.CurrentCulture, Resources.InvalidTotalConversion, reaction[0].Name), this);
                    }
                }
            }

            foreach (ReactantCollection reaction in this._reactions)
            {
                if (reaction.Count == 0)
                {
                    // Invalid reaction, has no reactants
                    messageType = CombineErrors(messageType, MessageType.Error);
                    error(MessageType.Error, Resources.NoKeyReactant, this);
                }
                // A reaction with no reactants fails both checks here: an error for the missing
                // key reactant and a warning for the missing products.
                if (reaction.Count < 2)
                {
                    // Invalid reaction, has no products
                    messageType = CombineErrors(messageType, MessageType.Warning);
                    error(MessageType.Warning, Resources.NoReactionProducts, this);
                }
                for (Int32 i = 0; i < reaction.Count; i++)
                {
                    // Slot 1 may legitimately have no component because the secondary reactant is
                    // optional, so only the other slots must name one.
                    if (i != 1 && reaction[i].Component == null)
                    {
                        // Invalid reaction, has a reactant or product that doesn't exist
                        messageType = CombineErrors(messageType, MessageType.Error);
                        error(MessageType.Error, Resources.InvalidReactant, this);
                    }
                    // Stoichiometry is checked only where a component is set, because the molar
                    // ratios divide by and multiply with it.
                    if (reaction[i].Component != null && reaction[i].Stoichiometry <= 0.0)
                    {
                        // Invalid reaction, a reactant or product has a non-positive stoichiometry
                        messageType = CombineErrors(messageType, MessageType.Error);
                        error(MessageType.Error, String.Format(CultureInfo.CurrentCulture,
                            Resources.InvalidStoichiometry, reaction[i].Name), this);
                    }
                }
                // Hydrogen, carbon and oxygen totals are compared between products and reactants;
                // a mismatch is only a warning.
                if (reaction.ProductHydrogen != reaction.ReactantHydrogen ||
                    reaction.ProductCarbon != reaction.ReactantCarbon ||
                    reaction.ProductOxygen != reaction.ReactantOxygen)
                {
                    // Invalid reaction, elements aren't balanced
                    messageType = CombineErrors(messageType, MessageType.Warning);
                    error(MessageType.Warning, Resources.InvalidReactionBalance, this);
                }
            }

            // The returned severity is the combined result of the base check and every error and
            // warning raised above.
            return messageType;
        }

        /// <summary>
        /// Create a Windows control to view and edit Node equipment.
        /// </summary>
        /// <returns>User control containing node</returns>
        public override Control CreateControl(EditModes editMode)
        {
            MultiReactorProperties control = new MultiReactorProperties();
            // The editor is always put in full design mode and bound to this node.
            control.EditMode = BaseProperties.EditorMode.FullDesign;
            control.SetEquipment(this);
            return control;
        }

        internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
        {
            try
            {
                // calculate output
                MassFlowCollection inputMass = CalculatedCurrentFullMassComposition;
                MassFlowCollection mass = this.Downstream[0].CalculatedCurrentFullMassComposition;
                try
                {
                    // Output notifications are batched between BeginUpdate and the EndUpdate in
                    // the finally block, so an exception during the reactions still ends the
                    // update.
                    mass.BeginUpdate();

                    // initialize to current state
                    inputMass.CopyTo(mass);

                    foreach (ReactantCollection reaction in this._reactions)
                    {
                        // calculate molar flows for the reaction
                        Double keyMoles = 0;
                        Double conversion = 0;
                        if (reaction.Count > 0)
                        {
                            // Molar flows use the input mass, not the running output. Reactions
                            // sharing a key reactant therefore each convert a share of the
                            // original input, which matches the summed-conversion check in
                            // PreCheck.
                            keyMoles = inputMass[reaction[0].Index] / reaction[0].Component.MolecularWeight;
                            conversion = reaction.Conversion;

                            // remove key reactant
                            mass[reaction[0].Index] -= conversion * inputMass[reaction[0].Index];
                        }
                        // A secondary reactant with a negative index is treated as absent.
                        if (reaction.Count > 1 && reaction[1].Index >= 0)
                        {
                            // remove specified secondary reactant
                            mass[reaction[1].Index] -= conversion *
                                                       reaction[1].Stoichiometry *
                                                       (keyMoles / reaction[0].Stoichiometry) *
                                                       reaction[1].Component.MolecularWeight;
                        }
                        // Each product gains conversion * stoichiometry * (key moles / key
                        // stoichiometry) * molecular weight. For example, 56 mass of a key with MW
                        // 28 at conversion 0.5, with stoichiometries of 1 and a product of MW 2,
                        // adds 2.
                        for (Int32 j = 2; j < reaction.Count; j++)
                        {
                            // add products
                            mass[reaction[j].Index] += conversion *
                                reaction[j].Stoichiometry *
                                (keyMoles / reaction[0].Stoichiometry) *
                                reaction[j].Component.MolecularWeight;
                        }
                    }

                    return MessageType.Information;
                }
                finally
                {
                    mass.EndUpdate();
                }
            }
            catch (Exception e)
            {
                // Any failure during simulation is rethrown as a SimulationException that carries
                // this node.
                throw new SimulationException(e, this);
            }
        }

        internal override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);

            foreach (ReactantCollection reaction in this._reactions)
            {
                // Each reaction is written as its own "reaction" element after the base node data;
                // ReadXml selects these same elements.
                writer.WriteStartElement("reaction");
                reaction.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        internal override void ReadXml(XPathNavigator reader)
        {
            // The list is emptied before loading so that reading replaces the reactions rather
            // than appending to them.
            this._reactions.Clear();
            base.ReadXml(reader);

            XPathNodeIterator ni = reader.Select("reaction");
            while (ni.MoveNext())
            {
                ReactantCollection reaction = new ReactantCollection();
                // Each reaction is attached to this node, which sets its Node and registers its
                // datums, before its own contents are read.
                this.AddReaction(reaction);
                reaction.ReadXml(ni.Current);
            }
        }

        internal void AddReaction(ReactantCollection reaction)
        {
            // Null and already-present reactions are ignored.
            if (reaction != null && !this._reactions.Contains(reaction))
            {
                reaction.Node = this;
                this._reactions.Add(reaction);
                reaction.AddDatums(this, this.Datums);
                // The model's equations are cleared because the equation set built from this node
                // depends on the reaction list.
                this.FlowsheetModel.ClearEquations();
            }
        }

        internal void InsertReaction(ReactantCollection reaction, Int32 index)
        {
            // Valid positions run from 0 to Count inclusive, where Count appends; an out-of-range
            // index, a null or a duplicate leaves the list unchanged.
            if (reaction != null && !this._reactions.Contains(reaction) && index >= 0 && index <= this._reactions.Count)
            {
                reaction.Node = this;
                this._reactions.Insert(index, reaction);
                reaction.InsertDatums(this.Datums, index);
                this.FlowsheetModel.ClearEquations();
            }
        }

        internal void RemoveReaction(ReactantCollection reaction)
        {
            if (reaction != null && this._reactions.Contains(reaction))
            {
                this._reactions.Remove(reaction);
                // Only the reaction's conversion datum is removed from this node's datums, and the
                // reaction's Node reference is left as it was.
                this.Datums.RemoveDatum(reaction.ConversionDatum);
                this.FlowsheetModel.ClearEquations();
            }
        }
    }
}
