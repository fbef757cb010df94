/*
 * Models one furnace of a bank whose yields, duty, temperatures and coking come from a regression
 * correlation set that SelectLineup picks for the current lineup. Two calculation paths share that
 * set. Simulate evaluates the correlations directly at the requested control and steam ratio.
 * BuildEquationsPhase1 turns the same correlations into NLP variables and equations, and
 * GetSolvedValues reads the solution back. Both paths leave the correlation input vector loaded
 * through SetCorrelationInputs, and CalculateDerivedFromMassFlows relies on it for coil
 * temperature, duty, tube metal temperature and days to decoke. PrepareForCalculations must run
 * before anything reads _regression or the nett limit datums; the pre and post checks, XML
 * persistence and the bias dictionary work on the same datums.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths.Nlp;
using BelneLia.Ethylene.Downstream.Bias;
#endregion
namespace BelneLia.Ethylene.Downstream
{
    #region FurnaceNode Class
    /// <summary>
    /// Correlation inputs sit at fixed positions that the equation builder and SetCorrelationInputs
    /// both keep: 0 the constant 1, 1 flow per coil, 2 steam ratio, 3 inlet temperature, 4 coke
    /// thickness, 5 hydrogen to carbon mole ratio, 6 outlet pressure, 7 control value, 8 flow per
    /// coil including steam, 9 its reciprocal, and 10 onward the feed component mass percentages in
    /// component order. On the output side, positions 12 onward are component yields and position
    /// 2, times the coil count, gives duty before efficiency. Changing one side without the other
    /// makes the NLP and sequential results disagree.
    /// </summary>
    public class FurnaceNode : FurnaceBankSubNodeBase
    {
        #region Datums
        /// <summary>
        /// Filled by BuildEquationsPhase1 through ConvertToFlows with one mass flow variable per
        /// component. Entries stay null for components without an output correlation, other than
        /// water, and GetSolvedValues writes 0 for those.
        /// </summary>
        private CompositionVariableCollection _outputMassFlowVariables = null;
        private NlpVariable _outputFlow = null;
        private NlpVariable _actualSteamHydrocarbonRatio = null;
        private NlpVariable _actualControlVariable = null;
        /// <summary>
        /// Variable for correlation output 1, kept so the maximum tube metal temperature limit can
        /// be attached to it after AddCorrelationOutput has built its equation.
        /// </summary>
        private NlpVariable _actualMaxTmtVariable = null;

        /// <summary>
        /// Builds the icon shadow once per runtime type and keeps it in the shared
        /// ClassIconShadowCache, so later furnaces of the same type reuse it. The cache is keyed by
        /// GetType() rather than a fixed type, so a subclass gets its own entry.
        /// </summary>
        protected override void DrawingInit()
        {
            EquipmentNodeBase.IconShadow shadow;
            if (!ClassIconShadowCache.TryGetValue(GetType(), out shadow))
            {
                shadow = new EquipmentNodeBase.IconShadow(Properties.Resources.AOS_Furnace);
                ClassIconShadowCache.Add(GetType(), shadow);
            }
            InitIconShadow(shadow);
        }

        public CompositionVariableCollection OutputMassFlowVariables
        {
            get { return _outputMassFlowVariables; }
        }
        public NlpVariable OutputFlowVariable
        {
            get { return _outputFlow; }
        }
        public NlpVariable ActualSteamHydrocarbonRatioVariable
        {
            get { return _actualSteamHydrocarbonRatio; }
        }
        public NlpVariable ActualControlVariable
        {
            get { return _actualControlVariable; }
        }

        /// <summary>
        /// Bounds a correlation input variable to the range the regression was fitted over and
        /// returns the same variable. Inputs that the set does not mark present are left untouched.
        /// In PIMS mode the range becomes hard bounds. Otherwise it is added as soft penalties on
        /// the regression penalty equation, squared or linear by plant setting, so the solver may
        /// leave the fitted range at a cost.
        /// </summary>
        private NlpVariable AddCorrelationLimits(NlpVariable variable, EquipmentNodeEquationSupport equations, CorrelationFormulaSet correlations, int correlationIndex)
        {
            if (!correlations.IsPresent[correlationIndex]) return variable;

            // The penalty weight is the reciprocal of the fitted span, so deviations are measured
            // relative to the range. A fitted range of 0.3 to 0.8 has span 0.5, so each unit
            // outside it carries weight 2.
            double scale = correlations.Maximum[correlationIndex] - correlations.Minimum[correlationIndex];
            if (equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS)
            {
                variable.Minimum = correlations.Minimum[correlationIndex];
                variable.Maximum = correlations.Maximum[correlationIndex];
            }
            else
            {
                variable.AddMinimum(correlations.Minimum[correlationIndex], 1.0 / scale, PenaltyDeviation.Subtract, equations.RegressionPenaltyEquation,
                    FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
                variable.AddMaximum(correlations.Maximum[correlationIndex], 1.0 / scale, PenaltyDeviation.Subtract, equations.RegressionPenaltyEquation,
                    FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
            }
            return variable;
        }
        /// <summary>
        /// Appends to list the NLP variables whose product forms one correlation term, so the
        /// caller can pass the whole list as a single product term. Constant terms add nothing
        /// because their value sits in the factor coefficient. Input terms come from the inputs
        /// map, which must hold the term's index. Lump and controlled-output terms are found by
        /// name among variables that BuildEquationsPhase1 created earlier.
        /// </summary>
        private void AddVariable(List<NlpVariable> list, CorrelationTerm term, Dictionary<int, NlpVariable> inputs, EquipmentNodeEquationSupport equations)
        {
            if (term.IsConstant) return;
            NlpVariable variable;
            switch (term.Type)
            {
                case CorrelationTermType.Input:
                case CorrelationTermType.ScaledInput:
                    variable = inputs[term.Index];
                    break;
                case CorrelationTermType.Lump:
                    // Lump variables carry a 1-based number, so lump 0 is found under LUMP1,
                    // matching the names BuildEquationsPhase1 gives when it creates the lumps.
                    variable = equations.Equations.Variables[Names.Combine(EquationPrefix, "LUMP" + (term.Index + 1).ToString(CultureInfo.InvariantCulture))];
                    break;
                case CorrelationTermType.ControlledOutput:
                    // A controlled output refers to another output's variable. When that output is
                    // fitted in log domain, its LN partner is used instead, so the term works on
                    // the logarithm.
                    variable = equations.Equations.Variables[Names.Combine(EquationPrefix, "OUT", _correlations.Outputs[term.Index].ToUpperInvariant(),
                        _correlations.Correlation(term.Index).IsLogDomain ? "LN" : "")];
                    break;
                default:
                    throw new NotImplementedException();
            }
            // When the lookup yields null, the term adds no factor to the product and no error is
            // raised.
            if (variable == null) return;
            // Powers are built by repeating the variable: value adds it once, sqr twice and cube
            // three times. A factor of x times y squared therefore becomes the product x·y·y.
            if (term.Modifier == null || term.Modifier.Modifier == "value")
            {
                list.Add(variable);
                return;
            }
            if (term.Modifier.Modifier == "sqr")
            {
                list.Add(variable);
                list.Add(variable);
                return;
            }
            if (term.Modifier.Modifier == "cube")
            {
                list.Add(variable);
                list.Add(variable);
                list.Add(variable);
                return;
            }
            // Any other modifier text cannot be expressed as a product, so equation building stops
            // with the modifier named in the message.
            throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, Properties.Resources.UnableToGenerateCorrelations, term.Modifier.Modifier));
        }
        /// <summary>
        /// Sets bounds, default and typical scale on the prebuilt output variable at index. It then
        /// ties the variable to its correlation with an equality stating that the output equals the
        /// sum, over factors, of coefficient times the product of the factor's terms. Returns null
        /// when BuildEquationsPhase1 made no variable for that output, so callers must allow for a
        /// missing result. The scratch list variableList is shared across calls.
        /// </summary>
        private NlpVariable AddCorrelationOutput(List<NlpVariable> outputVariable, int index, EquipmentNodeEquationSupport equations,
            List<NlpVariable> variableList, Dictionary<int, NlpVariable> inputs,
            double minimum, double maximum, double defaultValue, double scaleValue)
        {
            NlpVariable variable = outputVariable[index];
            NlpVariable logVariable = null;

            if (variable == null) return null;
            CorrelationFormula formula = _correlations.Correlation(index);
            variable.Minimum = minimum;
            variable.Maximum = maximum;
            variable.Default = defaultValue;
            variable.Typical = scaleValue;

            if (formula != null)
            {
                // A formula made of a single constant factor holds the variable at that
                // coefficient through equal bounds and builds no equation. A zero constant never
                // reaches this point because no variable was made for it.
                if ((formula.Count == 1) && formula.Factor[0].Term1.IsConstant && formula.Factor[0].Term2.IsConstant)
                {
                    variable.Maximum = variable.Minimum = variable.Default = formula.Factor[0].Coefficient;
                    return variable;
                }
                NlpEquation equation = equations.CreateEquation(this, variable.Name, NlpEquationType.Equal, 0);

                // In log domain the correlation gives ln of the output. The main equation sets LN
                // equal to the factor sum, and a second equation sets the output equal to exp(LN),
                // which keeps the output positive.
                if (formula.IsLogDomain)
                {
                    logVariable = equations.Equations.Variables[Names.Combine(variable.Name, "LN")];
                    // The LN default avoids the log of zero or of negatives: a default below 9e-14
                    // starts LN at -30, otherwise LN starts at the natural log of the default, so
                    // a default of 5 gives about 1.609.
                    logVariable.Default = variable.Default < 9e-14 ? -30.0 : Math.Log(variable.Default);

                    equation.AddTerm(-1, logVariable);
                    NlpEquation logEquation = equations.CreateEquation(this, logVariable.Name, NlpEquationType.Equal, 0);
                    logEquation.AddTerm(-1, variable).AddExpTerm(1, logVariable);
                }
                else
                {
                    equation.AddTerm(-1, variable);
                }
                // Each factor becomes one product term. The list is cleared first because
                // AddVariable only appends.
                foreach (CorrelationFactor factor in formula.Factor)
                {
                    variableList.Clear();
                    AddVariable(variableList, factor.Term1, inputs, equations);
                    AddVariable(variableList, factor.Term2, inputs, equations);
                    equation.AddTerm(factor.Coefficient, variableList);
                }
            }
            return variable;
        }

        /// <summary>
        /// Turns the output percentage variables into per-component mass flow variables stored in
        /// massFlows. Flow variables are made for every component that has an output percentage,
        /// and also for water, which receives the injected steam. A NormalisationProtection value
        /// of 0 selects the mode where key components keep their correlated share and only the
        /// other components are rescaled. Any other value rescales all components together with one
        /// scale.
        /// </summary>
        private void ConvertToFlows(EquipmentNodeEquationSupport equations, CompositionVariableCollection outputPercentageComposition,
            CompositionVariableCollection massFlows)
        {
            CompositionScaling scaling = _scaling.CurrentValue;
            // noscale is true only when every scaling factor equals 1. In that case the protected
            // branch skips the scaled sums and holds the protected scale at 1.
            bool noscale = true;
            for (int i = 0; i < scaling.Count; i++)
            {
                if (scaling[i] != 1) { noscale = false; break; }
            }

            // Protected mode. Let P be the sum of key component percentages, U the sum of the
            // rest, and SN and SU the same sums weighted by scaling. The equations below set the
            // key scale PS to 100U / (U·SN + SU·(100 − P)) and the other scale US to PS·(100 − P)
            // / U. Key components then keep their shares while the rest fill the remainder up to
            // 100, the same arithmetic Simulate uses when protection is on.
            if (NormalisationProtection.CurrentValue == 0)
            {
                NlpEquation normalisationSum = equations.CreateEquation(this, Names.Combine(EquationPrefix, "SUM", "PROT"), NlpEquationType.Equal, 0);
                NlpVariable protectedSum = equations.CreateVariable(this, normalisationSum.Name, -10, 200, 50, 10);
                normalisationSum.AddTerm(-1, protectedSum);
                NlpEquation unprotSum = equations.CreateEquation(this, Names.Combine(EquationPrefix, "SUM", "UNPROT"), NlpEquationType.Equal, 0);
                NlpVariable unprotectedSum = equations.CreateVariable(this, unprotSum.Name, -10, 200, 50, 10);
                unprotSum.AddTerm(-1, unprotectedSum);
                // Without scaling, the key scale is held at 1 by equal bounds, so each key flow is
                // simply its percentage of total flow.
                NlpVariable protectedScaleSum = equations.CreateVariable(this, Names.Combine(EquationPrefix, "SCALE", "PROT"), noscale ? 1 : -10, noscale ? 1 : 10, 1, 1);
                NlpVariable unprotectedScaleSum = equations.CreateVariable(this, Names.Combine(EquationPrefix, "SCALE", "UNPROT"), -10, 10, 1, 1);
                NlpEquation scaledNormSum = null;
                NlpEquation scaledUnnormSum = null;
                NlpVariable scaledNormSumVar = null;
                NlpVariable scaledUnnormSumVar = null;
                if (!noscale)
                {
                    scaledNormSum = equations.CreateEquation(this, Names.Combine(EquationPrefix, "SUM", "PROT", "SCALE"), NlpEquationType.Equal, 0);
                    scaledNormSumVar = equations.CreateVariable(this, scaledNormSum.Name, -10, 200, 50, 10);
                    scaledNormSum.AddTerm(-1, scaledNormSumVar);
                    scaledUnnormSum = equations.CreateEquation(this, Names.Combine(EquationPrefix, "SUM", "UNPROT", "SCALE"), NlpEquationType.Equal, 0);
                    scaledUnnormSumVar = equations.CreateVariable(this, scaledUnnormSum.Name, -10, 200, 50, 10);
                    scaledUnnormSum.AddTerm(-1, scaledUnnormSumVar);
                    // Rearranged, this states PS·(U·SN + SU·(100 − P)) = 100·U, the product form
                    // of the key scale formula, which avoids dividing by solver variables.
                    equations.CreateEquation(this, protectedScaleSum.Name, NlpEquationType.Equal, 0)
                        .AddTerm(-100, unprotectedSum)
                        .AddTerm(1, protectedScaleSum, unprotectedSum, scaledNormSumVar)
                        .AddTerm(100, protectedScaleSum, scaledUnnormSumVar)
                        .AddTerm(-1, protectedScaleSum, scaledUnnormSumVar, protectedSum);
                }
                // Gives the other scale from US·U = PS·(100 − P). Example with no scaling: P = 60
                // and U = 38 give PS = 3800 / 3800 = 1 and US = 40 / 38 ≈ 1.053, so the non-key
                // percentages grow to fill 40 and the total comes to 100.
                equations.CreateEquation(this, unprotectedScaleSum.Name, NlpEquationType.Equal, 0)
                    .AddTerm(-1, unprotectedScaleSum, unprotectedSum)
                    .AddTerm(100, protectedScaleSum)
                    .AddTerm(-1, protectedScaleSum, protectedSum);
                for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                {
                    // Water gets a flow variable even without an output correlation, because the
                    // steam fed with the hydrocarbon leaves in its flow.
                    if ((outputPercentageComposition[i] != null) || (CompositionDataCollection.Components[i].Component == "H2O"))
                    {
                        string component = CompositionDataCollection.Components[i].Component.ToUpperInvariant();
                        // Flow variables start from the last outlet flow, with negative values
                        // raised to 0.
                        massFlows[i] = equations.CreateVariable(this, EquationCompositionVariableName(i, "FLOW"), -1, 500, Math.Max(0, OutputMassFlow[i]), 1);
                        NlpEquation flowEquation = equations.CreateEquation(this, massFlows[i].Name, NlpEquationType.Equal, 0);
                        flowEquation.AddTerm(-1, massFlows[i]);
                        if (outputPercentageComposition[i] != null)
                        {
                            // Non-key components use the other scale and key components use the
                            // protected scale. Each flow equation reads flow = 0.01 × scaling ×
                            // total flow × scale × percentage.
                            if (!FurnaceSupport.KeyComponents.Contains(component))
                            {
                                unprotSum.AddTerm(1, outputPercentageComposition[i]);
                                if (!noscale) scaledUnnormSum.AddTerm(scaling[i], outputPercentageComposition[i]);
                                flowEquation.AddTerm(0.01 * scaling[i], EquationVariables.TotalFlow, unprotectedScaleSum, outputPercentageComposition[i]);
                            }
                            else
                            {
                                normalisationSum.AddTerm(1, outputPercentageComposition[i]);
                                if (!noscale)
                                {
                                    scaledNormSum.AddTerm(scaling[i], outputPercentageComposition[i]);
                                    flowEquation.AddTerm(0.01 * scaling[i], EquationVariables.TotalFlow, protectedScaleSum, outputPercentageComposition[i]);
                                }
                                else
                                    flowEquation.AddTerm(0.01, EquationVariables.TotalFlow, outputPercentageComposition[i]);
                            }
                        }
                        // Adds steam ratio times total flow to water, matching the water increment
                        // at the end of Simulate.
                        if (component == "H2O")
                        {
                            flowEquation.AddTerm(1, _actualSteamHydrocarbonRatio, EquationVariables.TotalFlow);
                        }
                    }
                }
            }
            else
            {
                // Unprotected mode. One scale variable satisfies scale × Σ(scaling × percentage) =
                // total flow, and each flow is scaling × scale × percentage. With no scaling, a
                // percentage sum of 98 and a total flow of 50 give scale ≈ 0.510, so a 49 %
                // component flows about 25.
                NlpEquation normalisationSum = equations.CreateEquation(this, Names.Combine(EquationPrefix, "SUM"), NlpEquationType.Equal, 0);
                NlpVariable cumulativeSum = equations.CreateVariable(this, normalisationSum.Name, 50, 200, 100, 100);
                normalisationSum.AddTerm(-1, cumulativeSum);
                NlpVariable scale = equations.CreateVariable(this, Names.Combine(EquationPrefix, "SCALE"), -500, 500, CalculatedCurrentFeedFlowRate, 0.01);
                NlpEquation flowScaleEquation = equations.CreateEquation(this, scale.Name, NlpEquationType.Equal, 0);
                flowScaleEquation.AddTerm(-1, scale, cumulativeSum);
                flowScaleEquation.AddTerm(1, EquationVariables.TotalFlow);
                for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                {
                    if ((outputPercentageComposition[i] != null) || (CompositionDataCollection.Components[i].Component == "H2O"))
                    {
                        string component = CompositionDataCollection.Components[i].Component.ToUpperInvariant();
                        massFlows[i] = equations.CreateVariable(this, EquationCompositionVariableName(i, "FLOW"), -1, 500, Math.Max(0, OutputMassFlow[i]), 1);
                        NlpEquation flowEquation = equations.CreateEquation(this, massFlows[i].Name, NlpEquationType.Equal, 0);
                        flowEquation.AddTerm(-1, massFlows[i]);
                        if (outputPercentageComposition[i] != null)
                        {
                            normalisationSum.AddTerm(scaling[i], outputPercentageComposition[i]);
                            flowEquation.AddTerm(scaling[i], scale, outputPercentageComposition[i]);
                        }
                        if (component == "H2O")
                        {
                            flowEquation.AddTerm(1, _actualSteamHydrocarbonRatio, EquationVariables.TotalFlow);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds this furnace's part of the NLP model in a set order. The correlation input
        /// variables come first, keyed in inputs by input position. Lumps follow, then one variable
        /// per correlation output, then the output equations through AddCorrelationOutput, and last
        /// the conversion to mass flows. Limit values become fixed-value feed variables linked to
        /// their datums. PIMS mode drops those limits, lets coke thickness, inlet temperature, duty
        /// cost and efficiency range widely, and turns control and steam ratio into CLP feeds.
        /// </summary>
        internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            bool forPims = equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.PIMS;
            PrepareForCalculations();
            // Maps a correlation input position to the variable AddVariable will use for it. Any
            // term reading a position missing here fails, and input 3 is added only when the inlet
            // temperature input is present.
            Dictionary<int, NlpVariable> inputs = new Dictionary<int, NlpVariable>();
            _outputMassFlowVariables = new CompositionVariableCollection();
            CompositionVariableCollection outputPercentageVariables = new CompositionVariableCollection();
            SelectLineup(Parent.ManifoldNode.LineupDatum.GetCurrentValueText());

            // Set up input routing
            NlpDictionary feed = equations.CreateCollection(this, Names.Combine(EquationPrefix, "OP", "IN"), NlpDictionary.TransferDirection.Input);
            NlpDictionary products = equations.CreateCollection(this, Names.Combine(EquationPrefix, "OP", "OUT"), NlpDictionary.TransferDirection.Output);

            // Total Input flow
            NlpVariable totalEffectiveFlow = equations.BuildMassFlowSumVariable(this);
            totalEffectiveFlow.Name += Names.Combine("IN", "OUT");

            // Tube flow
            NlpVariable tubeFlow = equations.CreateVariable(this, Names.Combine(EquationPrefix, Names.TubeFlow), -1, 500,
                CalculatedCurrentFeedFlowRate / UnderlyingFurnace.NumberOfCoils, totalEffectiveFlow.Typical / UnderlyingFurnace.NumberOfCoils);
            // Tube flow is flow per coil, from NumberOfCoils × tubeFlow = total effective flow;
            // with 4 coils and a total of 40, tube flow is 10.
            NlpEquation equation = equations.CreateEquation(this, tubeFlow.Name, NlpEquationType.Equal, 0);
            equation.AddTerm(-1, totalEffectiveFlow);
            equation.AddTerm(UnderlyingFurnace.NumberOfCoils, tubeFlow);
            inputs.Add(1, tubeFlow);

            // Inputs
            double minimum;
            NlpVariable variable;
            double scaleFlow = UnderlyingFurnace.Type.MaxFlowrate - UnderlyingFurnace.Type.MinFlowrate;
            products.Add(totalEffectiveFlow);
            // Outside PIMS, the nett minimum and maximum flows become fixed-value variables linked
            // to their datums and offered as feeds, so the bounds follow the datums between
            // solves.
            if (!forPims)
            {
                minimum = _nettMinimumFlow.CurrentValue;
                variable = equations.CreateVariable(this, Names.Combine(EquationPrefix, Names.TotalFlow, "MIN", "IN"), minimum, minimum, minimum, totalEffectiveFlow.Typical);
                equations.LinkAdd(variable, _nettMinimumFlow, 0);
                feed.Add(variable);
                // A hard limit adds an inequality. A soft limit adds a penalty on the operational
                // penalty equation, weighted by the reciprocal of the type's flow span, so the
                // solver may cross it at a cost. Control, steam ratio and duty repeat this pattern
                // with their own spans and settings.
                if (FlowsheetModel.PlantSettings.SolverLPSettings.IsTubeFlowLimitHard)
                {
                    equations.CreateEquation(this, variable.Name, NlpEquationType.GreaterOrEqual, 0).AddTerm(1, totalEffectiveFlow).AddTerm(-1, variable);
                }
                else
                {
                    totalEffectiveFlow.AddMinimum(variable, 1.0 / scaleFlow, PenaltyDeviation.Subtract, equations.OperationalPenaltyEquation,
                        FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
                }
                minimum = _nettMaximumFlow.CurrentValue;
                variable = equations.CreateVariable(this, Names.Combine(EquationPrefix, Names.TotalFlow, "MAX", "IN"), minimum, minimum, minimum, totalEffectiveFlow.Typical);
                equations.LinkAdd(variable, _nettMaximumFlow, 0);
                feed.Add(variable);
                if (FlowsheetModel.PlantSettings.SolverLPSettings.IsTubeFlowLimitHard)
                {
                    equations.CreateEquation(this, variable.Name, NlpEquationType.LessOrEqual, 0).AddTerm(1, totalEffectiveFlow).AddTerm(-1, variable);
                }
                else
                {
                    totalEffectiveFlow.AddMaximum(variable, 1.0 / scaleFlow, PenaltyDeviation.Subtract, equations.OperationalPenaltyEquation,
                        FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
                }
                // Tube flow gets fitted-range bounds only outside PIMS.
                AddCorrelationLimits(tubeFlow, equations, _correlations, 1);
            }
            // Coke thickness is held at its current value for normal solves; PIMS lets it range
            // from 0 to 0.05.
            NlpVariable cokeThickness = equations.CreateVariable(this, Names.Combine(EquationPrefix, FurnaceSupport.StandardFurnaceInputs[4], "IN"),
                forPims ? 0 : CokeThickness.CurrentValue, forPims ? 0.05 : CokeThickness.CurrentValue, CokeThickness.CurrentValue, 0.0001);
            equations.LinkAdd(cokeThickness, CokeThickness, 0);
            inputs.Add(4, cokeThickness);
            feed.Add(cokeThickness);
            AddCorrelationLimits(cokeThickness, equations, _correlations, 4);
            // Control values in the model carry the regression bias for the control function. The
            // bias is added to the default and the limits here and subtracted again in
            // GetSolvedValues.
            double controlBias = Bias.ValueOr0(_regression.ControlFunction.Name);
            _actualControlVariable = equations.CreateVariable(this,
                Names.Combine(EquationPrefix, FurnaceSupport.StandardFurnaceInputs[7].ToUpperInvariant(), "OUT"),
                0, 1e20, ActualControl.CurrentValue + controlBias, (_regression.ControlMin + _regression.ControlMax) / 2);
            inputs.Add(7, _actualControlVariable);
            if (!forPims)
            {
                products.Add(_actualControlVariable);
                scaleFlow = _regression.ControlMax - _regression.ControlMin;
                minimum = _nettMinimumControl.CurrentValue + controlBias;
                variable = equations.CreateVariable(this, Names.Combine(EquationPrefix, "CONTROL", "MIN", "IN"), minimum, minimum, minimum, _actualControlVariable.Typical);
                equations.LinkAdd(variable, _nettMinimumControl, controlBias);
                feed.Add(variable);
                if (FlowsheetModel.PlantSettings.SolverLPSettings.IsControlLimitHard)
                {
                    equations.CreateEquation(this, variable.Name, NlpEquationType.GreaterOrEqual, 0).AddTerm(1, _actualControlVariable).AddTerm(-1, variable);
                }
                else
                {
                    _actualControlVariable.AddMinimum(variable, 1.0 / scaleFlow, PenaltyDeviation.Subtract, equations.OperationalPenaltyEquation,
                        FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
                }
                minimum = _nettMaximumControl.CurrentValue + controlBias;
                variable = equations.CreateVariable(this, Names.Combine(EquationPrefix, "CONTROL", "MAX", "IN"), minimum, minimum, minimum, _actualControlVariable.Typical);
                equations.LinkAdd(variable, _nettMaximumControl, controlBias);
                feed.Add(variable);
                if (FlowsheetModel.PlantSettings.SolverLPSettings.IsControlLimitHard)
                {
                    equations.CreateEquation(this, variable.Name, NlpEquationType.LessOrEqual, 0).AddTerm(1, _actualControlVariable).AddTerm(-1, variable);
                }
                else
                {
                    _actualControlVariable.AddMaximum(variable, 1.0 / scaleFlow, PenaltyDeviation.Subtract, equations.OperationalPenaltyEquation,
                        FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
                }
                // With defibrillation on, extra equations are built around the control variable,
                // and UpdateLastControl is passed as the callback that can pin the variable to the
                // last achieved value.
                if (FlowsheetModel.PlantSettings.Defibrillate)
                {
                    equations.AddDefibrillationEquations(this, _actualControlVariable, scaleFlow, "control",
                        UpdateLastControl, null);
                }
            }
            else
            {
                // For PIMS, the control variable's suffix changes from OUT to IN, and the variable
                // is offered as a CLP feed instead of being a product with limits.
                EquipmentNodeEquationSupport.SwitchSuffix(_actualControlVariable, "OUT", "IN");
                feed.Add(_actualControlVariable);
                _actualControlVariable.Type = NlpVariableType.CLP;
            }
            AddCorrelationLimits(_actualControlVariable, equations, _correlations, 7);
            // Input 5 is the feed's hydrogen to carbon mole ratio. Two helper variables sum each
            // component flow times its carbon or hydrogen content over molecular weight, giving
            // the carbon and hydrogen mole flows.
            variable = equations.CreateVariable(this, Names.Combine(EquationPrefix, FurnaceSupport.StandardFurnaceInputs[5]), 0, 1e20, 2, 2);
            inputs.Add(5, variable);
            NlpVariable tempCurrent = equations.CreateVariable(this, Names.Combine(variable.Name, "C"), -1, 7500, 6 * CalculatedCurrentFeedFlowRate, 14);
            equation = equations.CreateEquation(this, tempCurrent.Name, NlpEquationType.Equal, 0);
            equation.AddTerm(-1, tempCurrent);
            for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
            {
                if ((EquationVariables[i] != null) && (CompositionDataCollection.Components[i].CarbonContent > 0))
                    equation.AddTerm(CompositionDataCollection.Components[i].CarbonContent / CompositionDataCollection.Components[i].MolecularWeight, EquationVariables[i]);
            }
            NlpVariable tempMoles = equations.CreateVariable(this, Names.Combine(variable.Name, "H"), -1, 500, 11.5 * CalculatedCurrentFeedFlowRate, 1);
            equation = equations.CreateEquation(this, tempMoles.Name, NlpEquationType.Equal, 0);
            equation.AddTerm(-1, tempMoles);
            for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
            {
                if ((EquationVariables[i] != null) && (CompositionDataCollection.Components[i].HydrogenContent > 0))
                    equation.AddTerm(CompositionDataCollection.Components[i].HydrogenContent / CompositionDataCollection.Components[i].MolecularWeight, EquationVariables[i]);
            }
            // States ratio × carbon = hydrogen, a product form that avoids dividing by the carbon
            // variable.
            equation = equations.CreateEquation(this, variable.Name, NlpEquationType.Equal, 0);
            equation.AddTerm(-1, tempMoles);
            equation.AddTerm(1, tempCurrent, variable);
            // Input 6 is the parent bank's outlet pressure variable rather than one of this
            // furnace's own.
            inputs.Add(6, Parent.OutletPressureVariable);
            double steamRatioBias = Bias.ValueOr0("SteamHydrocarbon");
            // The steam ratio variable is bounded 0.2 to 0.9. Like control, it carries its bias,
            // which GetSolvedValues subtracts.
            variable = equations.CreateVariable(this, Names.Combine(EquationPrefix, FurnaceSupport.StandardFurnaceInputs[2], "OUT"),
                0.2, 0.9, _actualSH.CurrentValue + steamRatioBias, 0.5);
            _actualSteamHydrocarbonRatio = variable;
            inputs.Add(2, variable);
            if (!forPims)
            {
                products.Add(variable);
                scaleFlow = UnderlyingFurnace.Type.MaxSteamHC - UnderlyingFurnace.Type.MinSteamHC;
                minimum = _nettMaximumSH.CurrentValue + steamRatioBias;
                variable = equations.CreateVariable(this, Names.Combine(EquationPrefix, "STEAM", "MAX", "IN"), minimum, minimum, minimum, _actualSteamHydrocarbonRatio.Typical);
                equations.LinkAdd(variable, _nettMaximumSH, steamRatioBias);
                feed.Add(variable);
                if (FlowsheetModel.PlantSettings.SolverLPSettings.IsSteamHydrocarbonLimitHard)
                {
                    equations.CreateEquation(this, variable.Name, NlpEquationType.LessOrEqual, 0).AddTerm(1, _actualSteamHydrocarbonRatio).AddTerm(-1, variable);
                }
                else
                {
                    _actualSteamHydrocarbonRatio.AddMaximum(variable, 1.0 / scaleFlow, PenaltyDeviation.Subtract, equations.OperationalPenaltyEquation,
                        FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
                }
                minimum = _nettMinimumSH.CurrentValue + steamRatioBias;
                variable = equations.CreateVariable(this, Names.Combine(EquationPrefix, "STEAM", "MIN", "IN"), minimum, minimum, minimum, _actualSteamHydrocarbonRatio.Typical);
                equations.LinkAdd(variable, _nettMinimumSH, steamRatioBias);
                feed.Add(variable);
                if (FlowsheetModel.PlantSettings.SolverLPSettings.IsSteamHydrocarbonLimitHard)
                {
                    equations.CreateEquation(this, variable.Name, NlpEquationType.GreaterOrEqual, 0).AddTerm(1, _actualSteamHydrocarbonRatio).AddTerm(-1, variable);
                }
                else
                {
                    _actualSteamHydrocarbonRatio.AddMinimum(variable, 1.0 / scaleFlow, PenaltyDeviation.Subtract, equations.OperationalPenaltyEquation,
                        FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
                }
                if (FlowsheetModel.PlantSettings.Defibrillate)
                {
                    equations.AddDefibrillationEquations(this, _actualSteamHydrocarbonRatio, null, "steamHydrocarbon",
                        UpdateLastSteamHydrocarbon, null);
                }
            }
            else
            {
                EquipmentNodeEquationSupport.SwitchSuffix(variable, "OUT", "IN");
                feed.Add(variable);
                variable.Type = NlpVariableType.CLP;
            }
            AddCorrelationLimits(_actualSteamHydrocarbonRatio, equations, _correlations, 2);
            // Input 8 is flow per coil including steam, from extraSteam = tubeFlow × (1 + ratio);
            // 10 per coil at a ratio of 0.5 gives 15.
            NlpVariable extraSteam = equations.CreateVariable(this, Names.Combine(EquationPrefix, FurnaceSupport.StandardFurnaceInputs[8].ToUpperInvariant()),
                -1, 500, tubeFlow.Default * (1 + _actualSteamHydrocarbonRatio.Default), 1.5);
            equation = equations.CreateEquation(this, _actualSteamHydrocarbonRatio.Name, NlpEquationType.Equal, 0);
            equation.AddTerm(-1, extraSteam);
            equation.AddTerm(1, tubeFlow);
            equation.AddTerm(1, _actualSteamHydrocarbonRatio, tubeFlow);
            inputs.Add(8, extraSteam);
            // Input 9 is the reciprocal of input 8, written as variable × extraSteam = 1; for 15
            // it is about 0.0667.
            variable = equations.CreateVariable(this, Names.Combine(EquationPrefix, FurnaceSupport.StandardFurnaceInputs[9].ToUpperInvariant()),
                -1, 1000000, 1 / (extraSteam.Default), 1.0);
            equation = equations.CreateEquation(this, variable.Name, NlpEquationType.Equal, 1);
            equation.AddTerm(1, variable, extraSteam);
            inputs.Add(9, variable);
            // Inlet temperature enters only when the correlation set uses it. A current value
            // under 300 falls back to the furnace type's default, the same rule
            // SetCorrelationInputs applies.
            if (_correlations.IsPresent[3])
            {
                minimum = InletTemp.CurrentValue < 300 ? UnderlyingFurnace.Type.DefaultCITemp : InletTemp.CurrentValue;
                variable = equations.CreateVariable(this, Names.Combine(EquationPrefix, FurnaceSupport.StandardFurnaceInputs[3], "IN"), forPims ? 700 : minimum, forPims ? 2000 : minimum, minimum, 1100);
                equations.LinkAdd(variable, InletTemp, 0);
                inputs.Add(3, variable);
                feed.Add(variable);
                AddCorrelationLimits(variable, equations, _correlations, 3);
            }
            // Feed percentages are taken against the total of only the components the correlations
            // use, matching the renormalisation in SetCorrelationInputs. With used flows of 30 and
            // 10 and an unused flow of 10, the total is 40 and the percentages are 75 and 25.
            NlpEquation totalFeedEquation = equations.CreateEquation(this, Names.Combine(EquationPrefix, "SUM", "IN"), NlpEquationType.Equal, 0);
            NlpVariable totalFeedVariable = equations.CreateVariable(this, totalFeedEquation.Name, -1, 500, CalculatedCurrentFeedFlowRate, 1);
            totalFeedEquation.AddTerm(-1, totalFeedVariable);
            CompositionVariableCollection feedPercentageVariables = new CompositionVariableCollection();
            int inputIndex = 0;
            int outputIndex = 10;
            // Component i pairs with correlation input 10 + i. Each used component gets the
            // equation flow = 0.01 × percentage × total, again in product form.
            while (inputIndex < CompositionDataCollection.Components.Count)
            {
                if ((EquationVariables[inputIndex] != null) && _correlations.IsUsed(outputIndex))
                {
                    feedPercentageVariables[inputIndex] = equations.CreateVariable(this, EquationCompositionVariableName(inputIndex, "IN"),
                        forPims ? _correlations.Minimum[outputIndex] : -5, forPims ? _correlations.Maximum[outputIndex] : 110,
                        Math.Max(0, CalculatedCurrentFullMassComposition[inputIndex]) / CalculatedCurrentFeedFlowRate * 100, 10);
                    totalFeedEquation.AddTerm(1, EquationVariables[inputIndex]);
                    equation = equations.CreateEquation(this, feedPercentageVariables[inputIndex].Name, NlpEquationType.Equal, 0);
                    equation.AddTerm(-1, EquationVariables[inputIndex]);
                    equation.AddTerm(0.01, feedPercentageVariables[inputIndex], totalFeedVariable);
                    inputs.Add(outputIndex, feedPercentageVariables[inputIndex]);
                }
                inputIndex++;
                outputIndex++;
            }
            // Each lump is a variable equal to the sum of its member feed percentages. Lump
            // indices are correlation input positions, so 10 is subtracted to find the component.
            // The lump's default is the sum of its members' defaults.
            if (_correlations.Lumps != null)
            {
                for (int lumpEq = 0; lumpEq < _correlations.Lumps.Count; lumpEq++)
                {
                    double initialitise = 0.0;
                    foreach (int index in _correlations.Lumps[lumpEq].Indices)
                    {
                        if (feedPercentageVariables[index - 10] != null) initialitise += feedPercentageVariables[index - 10].Default;
                    }
                    equation = equations.CreateEquation(this, Names.Combine(EquationPrefix, "LUMP" + (lumpEq + 1).ToString(CultureInfo.InvariantCulture)), NlpEquationType.Equal, 0);
                    equation.AddTerm(-1, equation.EquationSet.CreateVariable(equation.Name, -5, 110, initialitise, 10));
                    foreach (int index in _correlations.Lumps[lumpEq].Indices) if (feedPercentageVariables[index - 10] != null) equation.AddTerm(1, feedPercentageVariables[index - 10]);
                }
            }
            // Default for the outlet flow: feed rate times 1 plus the achieved steam ratio.
            double flow = CalculatedCurrentFeedFlowRate * (1 + ActualSH.CurrentValue);
            List<NlpVariable> variableList = new List<NlpVariable>();
            List<NlpVariable> outputVariable = new List<NlpVariable>();
            // Makes one slot per correlation output. A slot stays null when there is no formula or
            // the formula is a single zero constant, so AddCorrelationOutput returns null for it.
            // All output variables and their LN partners exist before any equation is built, so
            // controlled-output terms can refer to outputs whose equations come later.
            for (int i = 0; i < _correlations.Outputs.Count; i++)
            {
                CorrelationFormula formula = _correlations.Correlation(i);
                if ((formula == null) || ((formula.Count == 1) && formula.Factor[0].Term1.IsConstant && formula.Factor[0].Term2.IsConstant && formula.Factor[0].Coefficient == 0))
                {
                    outputVariable.Add(null);
                    continue;
                }
                outputVariable.Add(equations.CreateVariable(this, Names.Combine(EquationPrefix, "OUT", _correlations.Outputs[i].ToUpperInvariant()), 0, 0, 0));
                // The LN partner's upper bound, ln(110), matches the 110 upper bound of the
                // percentage outputs.
                if (_correlations.Correlation(i).IsLogDomain)
                {
                    equations.CreateVariable(this, Names.Combine(outputVariable[i].Name, "LN"), -1e20, Math.Log(110), 0, 1);
                }
            }
            // Component yields are outputs 12 onward. Each starts from its last outlet flow as a
            // percentage of feed.
            for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
            {
                outputPercentageVariables[i] = AddCorrelationOutput(outputVariable, i + 12, equations, variableList, inputs,
                    -5, 110, 100 * OutputMassFlow[i] / CalculatedCurrentFeedFlowRate, 10);
            }
            // Duty and cost
            NlpVariable duty = equations.CreateVariable(this, Names.Combine(EquationPrefix, Names.TotalDuty, "OUT"), -1000, 1e8, Duty.CurrentValue, 400000);
            // Duty cost is held at the current unit cost outside PIMS. The FeedCostEquation term
            // charges duty × unit cost.
            NlpVariable dutyCost = equations.CreateVariable(this, Names.Combine(EquationPrefix, "DUTY", "COST", "IN"), forPims ? -1e20 : DutyCost.CurrentValue, forPims ? 1e20 : DutyCost.CurrentValue, DutyCost.CurrentValue, 2.5E-4);
            equations.LinkAdd(dutyCost, DutyCost, 0);
            feed.Add(dutyCost);
            equations.FeedCostEquation.AddTerm(1, duty, dutyCost);
            // Efficiency falls back to the furnace's firing efficiency when the datum is NaN or 0.
            minimum = Default(_efficiency.CurrentValue, UnderlyingFurnace.FiringEfficiency);
            NlpVariable flowEfficiency = equations.CreateVariable(this, Names.Combine(EquationPrefix, "EFFICIENCY", "IN"), forPims ? 0 : minimum, forPims ? 2 : minimum, minimum, 1);
            equations.LinkAdd(flowEfficiency, Efficiency, 0);
            feed.Add(flowEfficiency);
            // Duty satisfies efficiency × duty = NumberOfCoils × output 2, so output 2 is a
            // per-coil duty before efficiency. Its default is current duty per coil times
            // efficiency, which keeps both sides equal at the start: duty 100, 4 coils and
            // efficiency 0.9 give 22.5, and 0.9 × 100 = 4 × 22.5.
            equation = equations.CreateEquation(this, duty.Name, NlpEquationType.Equal, 0);
            equation.AddTerm(-1, flowEfficiency, duty);
            equation.AddTerm(UnderlyingFurnace.NumberOfCoils, AddCorrelationOutput(outputVariable, 2, equations, variableList, inputs,
                -1000, 1e8, Duty.CurrentValue / UnderlyingFurnace.NumberOfCoils * minimum, 400000));
            // Duty limits follow the same hard or soft pattern as flow, with the soft weight set
            // to the reciprocal of the nett duty span.
            if (!forPims)
            {
                scaleFlow = _nettMaximumDuty.CurrentValue - _nettMinimumDuty.CurrentValue;
                minimum = _nettMinimumDuty.CurrentValue;
                variable = equations.CreateVariable(this, Names.Combine(EquationPrefix, Names.TotalDuty, "MIN", "IN"), minimum, minimum, minimum, 400000);
                equations.LinkAdd(variable, _nettMinimumDuty, 0);
                feed.Add(variable);
                if (FlowsheetModel.PlantSettings.SolverLPSettings.IsDutyLimitHard)
                {
                    equations.CreateEquation(this, variable.Name, NlpEquationType.GreaterOrEqual, 0).AddTerm(1, duty).AddTerm(-1, variable);
                }
                else
                {
                    duty.AddMinimum(variable, 1.0 / scaleFlow, PenaltyDeviation.Subtract, equations.OperationalPenaltyEquation,
                        FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
                }
                minimum = _nettMaximumDuty.CurrentValue;
                variable = equations.CreateVariable(this, Names.Combine(EquationPrefix, Names.TotalDuty, "MAX", "IN"), minimum, minimum, minimum, 400000);
                equations.LinkAdd(variable, _nettMaximumDuty, 0);
                feed.Add(variable);
                if (FlowsheetModel.PlantSettings.SolverLPSettings.IsDutyLimitHard)
                {
                    equations.CreateEquation(this, variable.Name, NlpEquationType.LessOrEqual, 0).AddTerm(1, duty).AddTerm(-1, variable);
                }
                else
                {
                    duty.AddMaximum(variable, 1.0 / scaleFlow, PenaltyDeviation.Subtract, equations.OperationalPenaltyEquation,
                        FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
                }
            }
            AddCorrelationOutput(outputVariable, 6, equations, variableList, inputs,
                -1000, 1e7, 200000, 200000);
            AddCorrelationOutput(outputVariable, 3, equations, variableList, inputs,
                700, 2000, 1100, 1100);
            AddCorrelationOutput(outputVariable, 8, equations, variableList, inputs,
                -0.001, 1e-6, 1e-8, 1e-8);
            double tmtBias = Bias.ValueOr0("TubeMetalTemperature");
            // Output 1 is the tube metal temperature that the TMT limit constrains. Both the limit
            // and the variable include the TMT bias.
            _actualMaxTmtVariable = AddCorrelationOutput(outputVariable, 1, equations, variableList, inputs, 700, 2000, 1100, 1100);
            if (!forPims)
            {
                minimum = MaximumTMTLimit.CurrentValue + tmtBias;
                variable = equations.CreateVariable(this, Names.Combine(EquationPrefix, "TMTLIMIT", "MAX", "IN"), minimum, minimum, minimum, 1100);
                equations.LinkAdd(variable, MaximumTMTLimit, tmtBias);
                feed.Add(variable);
                if (FlowsheetModel.PlantSettings.SolverLPSettings.IsTmtLimitHard)
                {
                    equations.CreateEquation(this, variable.Name, NlpEquationType.LessOrEqual, 0).AddTerm(1, _actualMaxTmtVariable).AddTerm(-1, variable);
                }
                else
                {
                    // The soft TMT penalty uses a set weight of 0.01 rather than a span-based one.
                    _actualMaxTmtVariable.AddMaximum(variable, 0.01, PenaltyDeviation.Subtract, equations.OperationalPenaltyEquation,
                        FlowsheetModel.PlantSettings.SolverLPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
                }
            }
            // The remaining outputs only need their equations. Their order does not matter because
            // every output variable already exists.
            AddCorrelationOutput(outputVariable, 0, equations, variableList, inputs, 700, 2000, 1100, 1100);
            AddCorrelationOutput(outputVariable, 11, equations, variableList, inputs, -1000, 1e7, 200000, 200000);
            AddCorrelationOutput(outputVariable, 5, equations, variableList, inputs, -1000, 1e7, 200000, 200000);
            AddCorrelationOutput(outputVariable, 10, equations, variableList, inputs, -1000, 1e7, 200000, 200000);
            AddCorrelationOutput(outputVariable, 9, equations, variableList, inputs, -100, 100, 1.0, 1.0);
            AddCorrelationOutput(outputVariable, 7, equations, variableList, inputs, 700, 2000, 1100, 1100);
            AddCorrelationOutput(outputVariable, 4, equations, variableList, inputs, 700, 2000, 1100, 1100);
            // Creates link between feeds and output composition corelations
            _outputFlow = equations.CreateVariable(this, Names.Combine(EquationPrefix, Names.TotalFlow, "OUT", "OUT"), -1, 500, flow, 1);
            products.Add(_outputFlow);
            // Outlet flow equals total flow plus steam, total × (1 + ratio), using the steam ratio
            // input in a product term.
            equation = equations.CreateEquation(this, _outputFlow.Name, NlpEquationType.Equal, 0);
            equation.AddTerm(-1, _outputFlow);
            equation.AddTerm(1, EquationVariables.TotalFlow);
            equation.AddTerm(1, inputs[2], EquationVariables.TotalFlow);
            // Runs last because it reads the steam ratio variable and the output percentage
            // variables made above.
            ConvertToFlows(equations, outputPercentageVariables, _outputMassFlowVariables);
        }
        /// <summary>
        /// Defibrillation callback for the control variable. It takes the achieved control from the
        /// parent solve key when that key used the same control function, and otherwise the current
        /// achieved value. On NaN or 0 it falls back to the requested value. Returns true only when
        /// it pinned the variable to a new value.
        /// </summary>
        private bool UpdateLastControl(NlpVariable variable, object data)
        {
            double currentValue = 0;
            SolveKey key = FlowsheetModel.CurrentKey as SolveKey;
            SolveKey solveKey;
            // Comparing the control function text keeps a value achieved under a different control
            // function from being reused.
            if ((key != null) && ((solveKey = key) != null) && (solveKey.Parent != null) && (ControlFunction.GetKeyValue(solveKey.Parent) == ControlFunction.CurrentValue))
                currentValue = ActualControl.GetKeyValue(solveKey.Parent);
            else
                currentValue = ActualControl.CurrentValue;
            if ((double.IsNaN(currentValue) || (currentValue == 0)))
                currentValue = RequestControl.CurrentValue;
            // Pinning sets minimum, maximum and default to one value, so the variable is held
            // there for the next solve.
            if ((!double.IsNaN(currentValue) && (currentValue != 0)) && (currentValue != variable.Default))
            {
                variable.Minimum = variable.Maximum = variable.Default = currentValue;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Applies the same pinning rule to the steam ratio, without a control function check.
        /// Under a solve key with no parent the value stays 0 and falls back to the requested
        /// ratio. Outside a solve key the current achieved ratio is used.
        /// </summary>
        private bool UpdateLastSteamHydrocarbon(NlpVariable variable, object data)
        {
            double currentValue = 0;
            SolveKey key;
            if ((key = FlowsheetModel.CurrentKey as SolveKey) != null)
            {
                if (key.Parent != null)
                    currentValue = ActualSH.GetKeyValue(key.Parent);
            }
            else
                currentValue = ActualSH.CurrentValue;
            if ((double.IsNaN(currentValue) || (currentValue == 0)))
                currentValue = RequestSH.CurrentValue;
            if ((!double.IsNaN(currentValue) && (currentValue != 0)) && (currentValue != variable.Default))
            {
                variable.Minimum = variable.Maximum = variable.Default = currentValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the NLP solution back into the datums. A running furnace reads control and steam
        /// ratio with their biases removed, plus the component mass flows, writing 0 where no flow
        /// variable exists. A stopped furnace zeroes the achieved values, the outlet flows and its
        /// feed composition. Each collection update sits between BeginUpdate and an EndUpdate in a
        /// finally block.
        /// </summary>
        public override void GetSolvedValues(EquipmentNodeEquationSupport equations)
        {
            if (IsRunning)
            {
                base.GetSolvedValues(equations);
                double controlBias = Bias != null ? Bias.ValueOr0(_regression.ControlFunction.Name) : 0;
                double steamBias = Bias != null ? Bias.ValueOr0("SteamHydrocarbon") : 0;
                // The bias is subtracted here because it was added when the variables were built.
                ActualControl.CurrentValue = _actualControlVariable.VariableValue(equations.Solver) - controlBias;
                ActualSH.CurrentValue = _actualSteamHydrocarbonRatio.VariableValue(equations.Solver) - steamBias;
                MassFlowCollection outputMassFlow = OutputMassFlow;
                outputMassFlow.BeginUpdate();
                try
                {
                    for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                    {
                        outputMassFlow[i] = _outputMassFlowVariables != null && _outputMassFlowVariables[i] != null ? _outputMassFlowVariables[i].VariableValue(equations.Solver) : 0;
                    }
                }
                finally
                {
                    outputMassFlow.EndUpdate();
                }
            }
            else
            {
                ActualControl.CurrentValue = 0;
                ActualSH.CurrentValue = 0;
                MassFlowCollection outputMassFlow = OutputMassFlow;
                outputMassFlow.BeginUpdate();
                try
                {
                    for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                    {
                        outputMassFlow[i] = 0;
                    }
                }
                finally
                {
                    outputMassFlow.EndUpdate();
                }
                MassFlowCollection feedComposition = CalculatedCurrentFullMassComposition;
                feedComposition.BeginUpdate();
                try
                {
                    for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                    {
                        feedComposition[i] = 0;
                    }
                }
                finally
                {
                    feedComposition.EndUpdate();
                }
            }
            // Reloads the correlation inputs from the new values, so CalculateDerivedFromMassFlows
            // evaluates the correlations at the solved point.
            SetCorrelationInputs();
        }

        public EnumScalarDatum FurnaceState
        {
            get { return _state; }
        }
        public DoubleScalarDatum MinimumFlow
        {
            get { return _minimumFlow; }
        }
        public DoubleScalarDatum MaximumFlow
        {
            get { return _maximumFlow; }
        }
        public DoubleScalarDatum NettMinimumFlow
        {
            get { return _nettMinimumFlow; }
        }
        public DoubleScalarDatum NettMaximumFlow
        {
            get { return _nettMaximumFlow; }
        }
        public DoubleScalarDatum RequestFlow
        {
            get { return _requestFlow; }
        }
        public DoubleScalarDatum MinimumControl
        {
            get { return _minimumControl; }
        }
        public DoubleScalarDatum MaximumControl
        {
            get { return _maximumControl; }
        }
        public DoubleScalarDatum NettMinimumControl
        {
            get { return _nettMinimumControl; }
        }
        public DoubleScalarDatum NettMaximumControl
        {
            get { return _nettMaximumControl; }
        }
        public DoubleScalarDatum RequestControl
        {
            get { return _requestControl; }
        }
        public DoubleScalarDatum ActualControl
        {
            get { return _actualControl; }
        }
        public StringScalarDatum ControlFunction
        {
            get { return _controlFunction; }
        }
        public UnitSetDatum ControlUOM
        {
            get { return _controlUOM; }
        }
        public UnitSet ControlUOMUnits
        {
            get { return _controlUOM.CurrentValue; }
        }
        public DoubleScalarDatum MinimumSH
        {
            get { return _minimumSH; }
        }
        public DoubleScalarDatum MaximumSH
        {
            get { return _maximumSH; }
        }
        public DoubleScalarDatum NettMinimumSH
        {
            get { return _nettMinimumSH; }
        }
        public DoubleScalarDatum NettMaximumSH
        {
            get { return _nettMaximumSH; }
        }
        public DoubleScalarDatum RequestSH
        {
            get { return _requestSH; }
        }
        public DoubleScalarDatum ActualSH
        {
            get { return _actualSH; }
        }
        /// <summary>
        /// The default steam ratio lives on the request datum's default datum, which SelectLineup
        /// fills from the regression.
        /// </summary>
        public DoubleScalarDatum DefaultSH
        {
            get { return _requestSH.DefaultValueDatum as DoubleScalarDatum; }
        }
        public DoubleScalarDatum InletTemp
        {
            get { return _inletTemp; }
        }
        public DoubleScalarDatum Efficiency
        {
            get { return _efficiency; }
        }
        public DoubleScalarDatum CokeThickness
        {
            get { return _cokeThickness; }
        }
        public DoubleScalarDatum MaximumCokeRate
        {
            get { return _maximumCokeRate; }
        }
        public DoubleScalarDatum Severity
        {
            get { return _severity; }
        }
        public DoubleScalarDatum CoilDeltaP
        {
            get { return _coilDeltaP; }
        }
        public DoubleScalarDatum CoilTemp
        {
            get { return _coilTemp; }
        }
        public DoubleScalarDatum MaximumTMTLimit
        {
            get { return _maximumTMTLimit; }
        }
        public DoubleScalarDatum ActualMaximumTMT
        {
            get { return _actualMaximumTMT; }
        }
        public DoubleScalarDatum Duty
        {
            get { return _duty; }
        }
        public DoubleScalarDatum DutyCost
        {
            get { return _dutyCost; }
        }
        public DoubleScalarDatum DutyActualCost
        {
            get { return _dutyActualCost; }
        }
        public DoubleScalarDatum TransferTemp
        {
            get { return _transferTemp; }
        }
        public DoubleScalarDatum TransferDeltaP
        {
            get { return _transferDeltaP; }
        }
        public DoubleScalarDatum DecokeTime
        {
            get { return _decokeTime; }
        }
        public MassFlowCollection OutputMassFlow
        {
            get { return _outputMassFlow; }
        }
        public MassFlowCompositionDatum OutputMassComposition
        {
            get { return _outputMassComposition; }
        }
        public DatumSet FeedFlows
        {
            get { return _feedFlows; }
        }
        internal RegressionDataSet Regression
        {
            get { return _regression; }
        }
        public double MeasuredTubeMetalTemperature
        {
            get { return _measuredTMT; }
            set { _measuredTMT = value; }
        }
        public EnumScalarDatum NormalisationProtection
        {
            get { return _normalisationProtection; }
        }
        /// <summary>
        /// Regression and correlation set for the current lineup. SelectLineup replaces them and
        /// ClearRegressions nulls them, so one of the SelectLineup paths must run before any
        /// calculation reads them.
        /// </summary>
        private BelneLia.Ethylene.Common.RegressionDataSet _regression;
        private CorrelationFormulaSet _correlations;
        private DoubleScalarDatum _minimumFlow;
        private DoubleScalarDatum _maximumFlow;
        private DoubleScalarDatum _requestFlow;
        private DoubleScalarDatum _nettMinimumFlow;
        private DoubleScalarDatum _nettMaximumFlow;
        private DoubleScalarDatum _minimumControl;
        private DoubleScalarDatum _maximumControl;
        private DoubleScalarDatum _requestControl;
        private DoubleScalarDatum _actualControl;
        private DoubleScalarDatum _nettMinimumControl;
        private DoubleScalarDatum _nettMaximumControl;
        private StringScalarDatum _controlFunction;
        private UnitSetDatum _controlUOM;
        private DoubleScalarDatum _minimumSH;
        private DoubleScalarDatum _maximumSH;
        private DoubleScalarDatum _requestSH;
        private DoubleScalarDatum _actualSH;
        private DoubleScalarDatum _nettMinimumSH;
        private DoubleScalarDatum _nettMaximumSH;
        private DoubleScalarDatum _inletTemp;
        private DoubleScalarDatum _efficiency;
        private DoubleScalarDatum _cokeThickness;
        private DoubleScalarDatum _maximumCokeRate;
        private DoubleScalarDatum _severity;
        private DoubleScalarDatum _coilDeltaP;
        private DoubleScalarDatum _coilTemp;
        private DoubleScalarDatum _maximumTMTLimit;
        private DoubleScalarDatum _actualMaximumTMT;
        private DoubleScalarDatum _duty;
        private DoubleScalarDatum _nettMinimumDuty;
        private DoubleScalarDatum _nettMaximumDuty;
        private DoubleScalarDatum _transferTemp;
        private DoubleScalarDatum _transferDeltaP;
        private DoubleScalarDatum _decokeTime;
        private DoubleScalarDatum _dutyCost;
        private DoubleScalarDatum _dutyActualCost;
        /// <summary>
        /// Per-component scaling factors applied to correlated yields in Simulate and
        /// ConvertToFlows, and validated in PreCheck.
        /// </summary>
        private CompositionScalingListDatum _scaling;
        private EnumScalarDatum _state;
        private MassFlowCollection _outputMassFlow = new MassFlowCollection();
        private MassFlowCompositionDatum _outputMassComposition;
        private DatumSet _feedFlows;
        private double _measuredTMT;
        private EnumScalarDatum _normalisationProtection;
        #endregion
        #region Constructors
        /// <summary>
        /// Binds the node to its furnace and copies its name and description. It then sets error
        /// limits that tie each override minimum and maximum to the other and to the furnace type's
        /// range. The datum fields must already be assigned when this body runs. Bias stays null
        /// until the last line.
        /// </summary>
        public FurnaceNode(FurnaceBankNode parent, FurnaceWrapper furnaceWrapper, SRFurnace underlyingFurnace)
            : base(parent, furnaceWrapper)
        {
            if (underlyingFurnace == null) throw new ArgumentNullException("underlyingFurnace");
            _underlyingFurnace = underlyingFurnace;
            Name = underlyingFurnace.Name;
            Description = underlyingFurnace.Description;

            // Fix up min/max errors
            _minimumFlow.ValueForDefault = 0;
            // Each override minimum is bounded by the type range and by its maximum partner, and
            // each maximum by the type range and by its minimum partner.
            _minimumFlow.MinErrorValue = UnderlyingFurnace.Type.MinFlowrate;
            _minimumFlow.MaxErrorValue = UnderlyingFurnace.Type.MaxFlowrate;
            _minimumFlow.MaxErrorDatum = _maximumFlow;
            _maximumFlow.ValueForDefault = 0;
            _maximumFlow.MinErrorValue = UnderlyingFurnace.Type.MinFlowrate;
            _maximumFlow.MaxErrorValue = UnderlyingFurnace.Type.MaxFlowrate;
            _maximumFlow.MinErrorDatum = _minimumFlow;
            _minimumSH.ValueForDefault = 0;
            _minimumSH.MinErrorValue = UnderlyingFurnace.Type.MinSteamHC;
            _minimumSH.MaxErrorValue = UnderlyingFurnace.Type.MaxSteamHC;
            _minimumSH.MaxErrorDatum = _maximumSH;
            _maximumSH.ValueForDefault = 0;
            _maximumSH.MinErrorValue = UnderlyingFurnace.Type.MinSteamHC;
            _maximumSH.MaxErrorValue = UnderlyingFurnace.Type.MaxSteamHC;
            _maximumSH.MinErrorDatum = _minimumSH;
            _minimumControl.ValueForDefault = 0;
            _maximumControl.ValueForDefault = 0;
            _minimumControl.MaxErrorDatum = _maximumControl;
            _maximumControl.MinErrorDatum = _minimumControl;

            // The TMT limit and efficiency default to the furnace's own values; Default in this
            // class falls back to the same values when a datum is 0 or NaN.
            _maximumTMTLimit.DefaultValue = UnderlyingFurnace.MaxTmt;
            _maximumTMTLimit.ValueForDefault = 0;
            _efficiency.DefaultValue = UnderlyingFurnace.FiringEfficiency;
            _efficiency.ValueForDefault = 0;

            // Runs the lineup selection and nett limit set-up once at construction.
            PrepareForCalculations();
            _requestSH.ValueForDefault = 0;
            _requestControl.ValueForDefault = 0;
            _requestFlow.ValueForDefault = 0;

            _biases = new BiasNodeDictionary(this);
        }
        #endregion
        #region Public Access

        private SRFurnace _underlyingFurnace;
        public SRFurnace UnderlyingFurnace
        {
            get { return _underlyingFurnace; }
        }
        public BiasNodeDictionary Bias
        {
            get { return _biases; }
        }
        public CorrelationFormulaSet Correlations
        {
            get { return _correlations; }
        }

        /// <summary>
        /// Re-resolves the underlying furnace by name from the current bank, so the node follows a
        /// reloaded bank as long as the name still matches.
        /// </summary>
        internal override void RefreshCachedObjects()
        {
            _underlyingFurnace = FurnaceWrapper.FurnaceBank.GetFurnaceByName(Name);
        }

        protected override void InitDatumCollection()
        {
            Datums = DatumCollection.Create(this, "furnace");
        }

        /// <summary>
        /// Only states 0 and 1 count as running. PrepareForCalculations uses the end-of-life
        /// maximum flow in state 1.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                int state = _state.CurrentValue;
                return (state == 0) || (state == 1);
            }
        }

        /// <summary>
        /// Creates and registers every datum. The nett limit datums also serve as warning limits
        /// for the requested and achieved values they constrain, so a request outside the effective
        /// range is flagged.
        /// </summary>
        protected override void AddDatumsToCollection()
        {
            base.AddDatumsToCollection();
            // A value of 0 in this datum switches on key component protection in Simulate and
            // ConvertToFlows.
            Datums.AddDatum(_normalisationProtection = EnumScalarDatum.Create(FlowsheetModel.DataModel, "furnace.normalisationProtection", DatumBehaviour.Schedulable, this, true, true, false, typeof(KeyComponentProtection)));
            Datums.AddDatum(_state = EnumScalarDatum.Create(FlowsheetModel.DataModel, "furnace.furnaceState", DatumBehaviour.Schedulable, this, true, true, false, typeof(FurnaceState)));
            Datums.AddDatum(_requestFlow = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.flowRequested", DatumBehaviour.Schedulable, this, true, true));
            Datums.AddDatum(_minimumFlow = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.flowOverrideMinimum", DatumBehaviour.Schedulable, this, true, true));
            Datums.AddDatum(_maximumFlow = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.flowOverrideMaximum", DatumBehaviour.Schedulable, this, true, true));
            Datums.AddDatum(_nettMinimumFlow = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.flowNettMinimum", DatumBehaviour.Intermediate, this, false, true)).SupportedSolvers = SupportedSolvers.LP;
            Datums.AddDatum(_nettMaximumFlow = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.flowNettMaximum", DatumBehaviour.Intermediate, this, false, true)).SupportedSolvers = SupportedSolvers.LP;
            // Requested flow and calculated feed flow share the nett flow limits as their warning
            // bounds.
            RequestFlow.MinWarningDatum = CalculatedFeedFlowRateDatum.MinWarningDatum = _nettMinimumFlow;
            RequestFlow.MaxWarningDatum = CalculatedFeedFlowRateDatum.MaxWarningDatum = _nettMaximumFlow;
            Datums.AddDatum(_requestControl = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.controlRequested", DatumBehaviour.Schedulable, this, true, true));
            // Requested control and steam ratio apply only to the sequential solver, while the
            // nett limits are marked for the LP solver.
            _requestControl.SupportedSolvers = SupportedSolvers.Sequential;
            // The default datum and the configured minimum and maximum datums hang off the request
            // and override datums, and SelectLineup gives them their values per key.
            _requestControl.DefaultValueDatum = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.controlDefault", DatumBehaviour.Intermediate, this, false, true);
            Datums.AddDatum(_minimumControl = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.controlOverrideMinimum", DatumBehaviour.Schedulable, this, true, true));
            _minimumControl.MinErrorDatum = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.controlConfiguredMinimum", DatumBehaviour.Intermediate, this, false, true);
            Datums.AddDatum(_maximumControl = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.controlOverrideMaximum", DatumBehaviour.Schedulable, this, true, true));
            _maximumControl.MaxErrorDatum = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.controlConfiguredMaximum", DatumBehaviour.Intermediate, this, false, true);
            Datums.AddDatum(_nettMinimumControl = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.controlNettMinimum", DatumBehaviour.Intermediate, this, false, true));
            Datums.AddDatum(_nettMaximumControl = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.controlNettMaximum", DatumBehaviour.Intermediate, this, false, true));
            Datums.AddDatum(_actualControl = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.controlAchieved", DatumBehaviour.Output, this, false, true));
            Datums.AddDatum(_controlFunction = StringScalarDatum.Create(FlowsheetModel.DataModel, "furnace.controlFunction", DatumBehaviour.Intermediate, this, false, true));
            Datums.AddDatum(_controlUOM = UnitSetDatum.Create(FlowsheetModel.DataModel, "furnace.controlUnits", DatumBehaviour.Intermediate, this));
            // All control datums share one unit-set datum, so a change of control units through
            // SelectLineup applies to all of them together.
            _requestControl.Units = _minimumControl.Units = _maximumControl.Units = _nettMinimumControl.Units = _nettMaximumControl.Units = _actualControl.Units = _controlUOM;
            _requestControl.MinWarningDatum = _actualControl.MinWarningDatum = _nettMinimumControl;
            _requestControl.MaxWarningDatum = _actualControl.MaxWarningDatum = _nettMaximumControl;
            Datums.AddDatum(_requestSH = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.steamRatioRequested", DatumBehaviour.Schedulable, this, true, true));
            _requestSH.SupportedSolvers = SupportedSolvers.Sequential;
            _requestSH.DefaultValueDatum = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.steamRatioDefault", DatumBehaviour.Intermediate, this, false, true);
            Datums.AddDatum(_minimumSH = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.steamRatioOverrideMinimum", DatumBehaviour.Schedulable, this, true, true));
            Datums.AddDatum(_maximumSH = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.steamRatioOverrideMaximum", DatumBehaviour.Schedulable, this, true, true));
            Datums.AddDatum(_nettMinimumSH = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.steamRatioNettMinimum", DatumBehaviour.Intermediate, this, false, true)).SupportedSolvers = SupportedSolvers.LP;
            Datums.AddDatum(_nettMaximumSH = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.steamRatioNettMaximum", DatumBehaviour.Intermediate, this, false, true)).SupportedSolvers = SupportedSolvers.LP;
            Datums.AddDatum(_actualSH = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.steamRatioAchieved", DatumBehaviour.Output, this, false, true));
            _requestSH.MinWarningDatum = _actualSH.MinWarningDatum = _nettMinimumSH;
            _requestSH.MaxWarningDatum = _actualSH.MaxWarningDatum = _nettMaximumSH;
            Datums.AddDatum(_inletTemp = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.inletTemperature", DatumBehaviour.Schedulable, this, true, true));
            Datums.AddDatum(_efficiency = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.firingEfficiency", DatumBehaviour.Schedulable, this, true, true));
            Datums.AddDatum(_cokeThickness = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.cokeThickness", DatumBehaviour.Schedulable, this, true, true));

            Datums.AddDatum(_maximumCokeRate = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.cokingRate", DatumBehaviour.Output, this, false, true));
            Datums.AddDatum(_severity = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.severity", DatumBehaviour.Output, this, false, true));
            Datums.AddDatum(_coilDeltaP = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.coilPressureDrop", DatumBehaviour.Output, this, false, true));
            Datums.AddDatum(_coilTemp = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.coilTemperature", DatumBehaviour.Output, this, false, true));
            Datums.AddDatum(_maximumTMTLimit = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.tmtOverrideMaximum", DatumBehaviour.Schedulable, this, true, true));
            Datums.AddDatum(_actualMaximumTMT = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.maximumTMT", DatumBehaviour.Output, this, false, true));
            _actualMaximumTMT.MaxWarningDatum = _maximumTMTLimit;
            Datums.AddDatum(_duty = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.duty", DatumBehaviour.Output, this, false, true));
            Datums.AddDatum(_nettMinimumDuty = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.dutyNettMinimum", DatumBehaviour.Intermediate, this, false, true)).SupportedSolvers = SupportedSolvers.LP;
            Datums.AddDatum(_nettMaximumDuty = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.dutyNettMaximum", DatumBehaviour.Intermediate, this, false, true)).SupportedSolvers = SupportedSolvers.LP;
            _duty.MinWarningDatum = _nettMinimumDuty;
            _duty.MaxWarningDatum = _nettMaximumDuty;
            Datums.AddDatum(_dutyCost = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.dutyUnitCost", DatumBehaviour.Schedulable, this, true, true));
            Datums.AddDatum(_dutyActualCost = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.dutyTotalCost", DatumBehaviour.Output, this, false, true));
            Datums.AddDatum(_transferTemp = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.transferTemperature", DatumBehaviour.Output, this, false, true));
            Datums.AddDatum(_transferDeltaP = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.transferPressureDrop", DatumBehaviour.Output, this, false, true));
            Datums.AddDatum(_decokeTime = DoubleScalarDatum.Create(FlowsheetModel.DataModel, "furnace.timeToDecoke", DatumBehaviour.Output, this, false, true));

            Datums.AddDatum(_scaling = CompositionScalingListDatum.Create(FlowsheetModel.DataModel, "furnace.scaling", DatumBehaviour.Configurable, this, true, true, null));
            Datums.AddDatum(_outputMassComposition = new MassFlowCompositionDatum(
                                                         "OutputMassFlows",
                                                         Properties.Resources.OutputMassComposition,
                                                         Properties.Resources.OutputCompositionsMassFlows,
                                                         DatumBehaviour.Intermediate,
                                                         this,
                                                         Units.MassFlowrate, false, true));
            // The outlet mass composition uses 0 as its minimum error value.
            _outputMassComposition.MinErrorValue = 0;
            Datums.AddDatum(_feedFlows = DatumSet.Create(this, "flowSplits"));
            _feedFlows.Name = Properties.Resources.FeedStreamFlows;
            _feedFlows.Description = Properties.Resources.MassFlowsFromEachFeedStreamToThisFurnace;
        }
        #endregion
        #region Read and Write XML
        private int _outletStream;
        public int OutletStream
        {
            get { return _outletStream; }
            set { _outletStream = value; }
        }

        private BiasNodeDictionary _biases;
        /// <summary>
        /// The outlet stream attribute is written before the base output, since XmlWriter accepts
        /// attributes only while the element's start tag is still open. Biases follow the base
        /// content.
        /// </summary>
        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("outletStream", XmlConvert.ToString(_outletStream));
            base.WriteXml(writer);
            _biases.WriteXml(writer);
        }
        /// <summary>
        /// Reports a message through the callback and merges its severity into the running result
        /// with CombineErrors.
        /// </summary>
        private void NoteError(ref MessageType ok, MessageType type, EquipmentNodeErrorDelegate error, string text)
        {
            error.Invoke(type, text, this);
            ok = CombineErrors(ok, type);
        }
        /// <summary>
        /// Formatting overload. The resource text is filled in the current culture and trimmed, so
        /// an empty argument at either end leaves no stray space.
        /// </summary>
        private void NoteError(ref MessageType ok, MessageType type, EquipmentNodeErrorDelegate error, string text, params object[] data)
        {
            error.Invoke(type, String.Format(CultureInfo.CurrentCulture, text, data).Trim(), this);
            ok = CombineErrors(ok, type);
        }
        /// <summary>
        /// Checks a range-limited quantity at three levels: the user override against the furnace
        /// type range, the resulting effective range against the correlation's fitted range, and a
        /// requested value against both. A NaN minimum, maximum or requested value counts as unset
        /// (0), and an unset override takes the type limit. A NaN bias marks the quantity as
        /// unbiased and selects the unbiased message texts.
        /// </summary>
        private void CheckLimited(ref MessageType ok, EquipmentNodeErrorDelegate error, string name, double minimum, double underlyingMinimum, double correlationMinimum,
            double maximum, double underlyingMaximum, double correlationMaximum, double requestedValue, UnitConverter units, string prefix,
            bool displayRequestedRangeOutsideCorrelationRangeWarning, double bias)
        {
            if (Double.IsNaN(minimum)) minimum = 0;
            if (Double.IsNaN(maximum)) maximum = 0;
            if (Double.IsNaN(requestedValue)) requestedValue = 0;
            bool biased = !Double.IsNaN(bias);
            if (!biased) bias = 0;
            // Correlation limits are in biased terms, so subtracting the bias brings them to the
            // user's scale; the tolerance is 1 % of that span. Example: fitted 0.3 to 0.8 with
            // bias 0.05 gives 0.25 to 0.75 and tolerance 0.005, so a request of 0.76 exceeds 0.755
            // and gets the biased above-correlation warning.
            correlationMinimum -= bias;
            correlationMaximum -= bias;
            double tolerance = 0.01 * (correlationMaximum - correlationMinimum);

            // For temperatures, values under 275 are treated as unset, just like 0.
            if (units == Units.Temperature.Display)
            {
                if (minimum < 275) minimum = 0;
                if (maximum < 275) maximum = 0;
                if (requestedValue < 275) requestedValue = 0;
            }
            if (minimum > 0)
            {
                if (IsSignificantly.LessThan(minimum, underlyingMinimum))
                    NoteError(ref ok, MessageType.Warning, error, Properties.Resources.OverrideMinimumBelowTypeMinimum,
                        name, units.ExternalPretty(minimum), units.ExternalPretty(underlyingMinimum));
            }
            else
            {
                minimum = underlyingMinimum;
            }
            if (maximum > 0)
            {
                if (IsSignificantly.GreaterThan(maximum, underlyingMaximum))
                    NoteError(ref ok, MessageType.Warning, error, Properties.Resources.OverrideMaximumAboveTypeMaximum,
                        name, units.ExternalPretty(maximum), units.ExternalPretty(underlyingMaximum));
            }
            else
            {
                maximum = underlyingMaximum;
            }
            if (minimum > maximum)
            {
                NoteError(ref ok, MessageType.Warning, error, Properties.Resources.EffectiveMinimumMaximumInverted, name);
            }
            // An effective range outside the fitted range is a warning or only information,
            // depending on the flag. PostCheck passes true for flow, true for steam ratio and
            // control only under the LP optimiser, and false for duty and TMT.
            if (minimum < (correlationMinimum - tolerance))
                NoteError(ref ok, displayRequestedRangeOutsideCorrelationRangeWarning ? MessageType.Warning : MessageType.Information, error,
                    biased ? Properties.Resources.EffectiveMinimumBelowBiasedCorrelation : Properties.Resources.EffectiveMinimumBelowCorrelation,
                          name, units.ExternalPretty(minimum), units.ExternalPretty(correlationMinimum));
            if (maximum > (correlationMaximum + tolerance))
                NoteError(ref ok, displayRequestedRangeOutsideCorrelationRangeWarning ? MessageType.Warning : MessageType.Information, error,
                    biased ? Properties.Resources.EffectiveMaximumAboveBiasedCorrelation : Properties.Resources.EffectiveMaximumAboveCorrelation,
                    name, units.ExternalPretty(maximum), units.ExternalPretty(correlationMaximum));
            // A requested value of 0 skips these checks. When the correlation limits are NaN, as
            // for duty and TMT, the tolerance is NaN and every correlation comparison is false, so
            // only the effective range checks can fire.
            if (requestedValue > 0)
            {
                if (IsSignificantly.LessThan(requestedValue, minimum))
                    NoteError(ref ok, MessageType.Warning, error, Properties.Resources.BelowEffectiveMinimum,
                        prefix, name, units.ExternalPretty(requestedValue), units.ExternalPretty(minimum));
                if (IsSignificantly.GreaterThan(requestedValue, maximum))
                    NoteError(ref ok, MessageType.Warning, error, Properties.Resources.AboveEffectiveMaximum,
                        prefix, name, units.ExternalPretty(requestedValue), units.ExternalPretty(maximum));
                if (requestedValue < (correlationMinimum - tolerance))
                    NoteError(ref ok, MessageType.Warning, error, biased ? Properties.Resources.BelowBiasedCorrelation : Properties.Resources.BelowCorrelation,
                        prefix, name, units.ExternalPretty(requestedValue), units.ExternalPretty(correlationMinimum));
                if (requestedValue > (correlationMaximum + tolerance))
                    NoteError(ref ok, MessageType.Warning, error, biased ? Properties.Resources.AboveBiasedCorrelation : Properties.Resources.AboveCorrelation,
                        prefix, name, units.ExternalPretty(requestedValue), units.ExternalPretty(correlationMaximum));
            }
        }
        /// <summary>
        /// Shortcut with no fallback range, so a zero-width fitted range turns every threshold into
        /// 0.
        /// </summary>
        private void CheckLimited(ref MessageType ok, EquipmentNodeErrorDelegate error, string name,
            double correlationMinimum, double correlationMaximum, double value, UnitConverter units)
        {
            CheckLimited(ref ok, error, name, correlationMinimum, correlationMaximum, value, units, 0.0);
        }
        /// <summary>
        /// Grades how far value lies outside the fitted range, as a fraction of the range width,
        /// using the low and high error and warning fractions from the LP settings. defaultRange
        /// replaces a zero width.
        /// </summary>
        private void CheckLimited(ref MessageType ok, EquipmentNodeErrorDelegate error, string name,
            double correlationMinimum, double correlationMaximum, double value, UnitConverter units, double defaultRange)
        {
            double range = correlationMaximum - correlationMinimum;
            range = range != 0 ? range : defaultRange;

            // error2 is the signed distance outside the range: negative below, positive above, and
            // 0 inside. Example: range 0 to 10 and value −1.5, with low error and warning
            // fractions of 0.1 and 0.05, gives −1.5 < −1.0, an error; a value of −0.7 would only
            // be a warning.
            double error2 = value < correlationMinimum ? value - correlationMinimum : value > correlationMaximum ? value - correlationMaximum : 0;
            if (error2 < -range * FlowsheetModel.PlantSettings.SolverLPSettings.InputLowError)
            {
                NoteError(ref ok, MessageType.Error, error, Properties.Resources.BelowCorrelation, "", name, units.ExternalPretty(value), units.ExternalPretty(correlationMinimum));
            }
            else if (error2 < -range * FlowsheetModel.PlantSettings.SolverLPSettings.InputLowWarning)
            {
                NoteError(ref ok, MessageType.Warning, error, Properties.Resources.BelowCorrelation, "", name, units.ExternalPretty(value), units.ExternalPretty(correlationMinimum));
            }

            if (error2 > range * FlowsheetModel.PlantSettings.SolverLPSettings.InputHighError)
            {
                NoteError(ref ok, MessageType.Error, error, Properties.Resources.AboveCorrelation, "", name, units.ExternalPretty(value), units.ExternalPretty(correlationMaximum));
            }
            else if (error2 > range * FlowsheetModel.PlantSettings.SolverLPSettings.InputHighWarning)
            {
                NoteError(ref ok, MessageType.Warning, error, Properties.Resources.AboveCorrelation, "", name, units.ExternalPretty(value), units.ExternalPretty(correlationMaximum));
            }
        }
        /// <summary>
        /// Pre-solve validation. The outlet stream index must lie in [0, NumberStreams). A running
        /// furnace needs efficiency in (0, 1] and a duty cost of at least 0, and the scaling list
        /// checks itself. PrepareForCalculations runs first so the lineup and nett limits are
        /// current.
        /// </summary>
        internal override MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            MessageType ok = base.PreCheck(error);
            if ((_outletStream < 0) || (_outletStream >= Parent.NumberStreams))
                NoteError(ref ok, MessageType.Error, error, Properties.Resources.InvalidFurnaceOutletStreamConnection);

            PrepareForCalculations();
            int Operating = _state.CurrentValue;
            if (Operating == 0 || Operating == 1)
            {
                double efficiency = _efficiency.CurrentValue;
                if (efficiency <= 0)
                    NoteError(ref ok, MessageType.Error, error, Properties.Resources.EfficiencyTooLow);
                else if (efficiency > 1)
                    NoteError(ref ok, MessageType.Error, error, Properties.Resources.EfficiencyTooHigh);
                // The efficiency local is reused here for the duty unit cost.
                efficiency = _dutyCost.CurrentValue;
                if (efficiency < 0)
                    NoteError(ref ok, MessageType.Error, error, Properties.Resources.DutyCostFactorTooLow);
            }
            ok = CombineErrors(ok, _scaling.CurrentValue.CheckOk(error, this, Properties.Resources.Scale));
            return ok;
        }
        /// <summary>
        /// Post-solve validation. For a running furnace it checks flow, steam ratio and control
        /// through the three-level CheckLimited, and coke thickness, outlet pressure and inlet
        /// temperature against their fitted ranges. Duty and TMT pass NaN correlation limits, so
        /// only their type limits apply. It then checks each feed component share and warns when
        /// the used components make up too little of the feed.
        /// </summary>
        internal override MessageType PostCheck(EquipmentNodeErrorDelegate error)
        {
            MessageType ok = base.PostCheck(error);
            int Operating = _state.CurrentValue;
            if (Operating == 0 || Operating == 1)
            {
                // The flow correlation is fitted per coil, so its limits are multiplied by the
                // coil count to compare with total flow. The type maximum is the normal or the
                // end-of-life flow, depending on state.
                CheckLimited(ref ok, error, Properties.Resources.Flow,
                    _minimumFlow.CurrentValue, UnderlyingFurnace.Type.MinFlowrate, _correlations.Minimum[1] * UnderlyingFurnace.NumberOfCoils,
                    _maximumFlow.CurrentValue, FurnaceState.CurrentValue == 0 ? UnderlyingFurnace.Type.MaxFlowrate : UnderlyingFurnace.Type.EndOfLifeFlowrate,
                    _correlations.Maximum[1] * UnderlyingFurnace.NumberOfCoils,
                    Double.NaN, Units.MassFlowrate.Display, Properties.Resources.Requested, true, double.NaN);
                double steamBias = this.Bias != null ? this.Bias.ValueOr0("SteamHydrocarbon") : 0;
                CheckLimited(ref ok, error, Properties.Resources.SteamToHydrocarbonRatio,
                    _minimumSH.CurrentValue, UnderlyingFurnace.Type.MinSteamHC, _correlations.Minimum[2],
                    _maximumSH.CurrentValue, UnderlyingFurnace.Type.MaxSteamHC, _correlations.Maximum[2],
                    _requestSH.CurrentValue, Units.Unity.Display, Properties.Resources.Requested, FlowsheetModel.SolverSetting == SolverSetting.LPOptimiser, steamBias);
                double controlBias = this.Bias != null ? this.Bias.ValueOr0(_regression.ControlFunction.Name) : 0;
                CheckLimited(ref ok, error, Properties.Resources.Control,
                    _minimumControl.CurrentValue, _regression.ControlMin, _correlations.Minimum[7],
                    _maximumControl.CurrentValue, _regression.ControlMax, _correlations.Maximum[7],
                    _requestControl.CurrentValue, ControlUOMUnits.Display, Properties.Resources.Requested, FlowsheetModel.SolverSetting == SolverSetting.LPOptimiser, controlBias);
                CheckLimited(ref ok, error, Properties.Resources.CokeThickness,
                    _correlations.Minimum[4], _correlations.Maximum[4],
                    _cokeThickness.CurrentValue, Units.CokeThickness.Display);
                CheckLimited(ref ok, error, Properties.Resources.OutletPressure,
                    _correlations.Minimum[6], _correlations.Maximum[6],
                    Parent.OutletPressure.CurrentValue, Units.Pressure.Display);
                if (_correlations.IsPresent[3])
                {
                    CheckLimited(ref ok, error, Properties.Resources.InletTemperature,
                        _correlations.Minimum[3], _correlations.Maximum[3],
                        _inletTemp.CurrentValue, Units.Temperature.Display);
                }
                CheckLimited(ref ok, error, Properties.Resources.Duty,
                    Double.NaN, UnderlyingFurnace.MinFiredDuty,
                    Double.NaN, Double.NaN, UnderlyingFurnace.MaxFiredDuty,
                    Double.NaN, _duty.CurrentValue, Units.Duty.Display, Properties.Resources.Actual, false, Double.NaN);
                CheckLimited(ref ok, error, Properties.Resources.MaximumTMT,
                    Double.NaN, Double.NaN,
                    Double.NaN, _maximumTMTLimit.CurrentValue, UnderlyingFurnace.MaxTmt,
                    Double.NaN, _actualMaximumTMT.CurrentValue, Units.Temperature.Display, Properties.Resources.Actual, false, Double.NaN);
            }
            // Feed shares are fractions, so correlation limits given in percent are divided by
            // 100, with a default range of 0.05 when the fitted range is zero. Shares of 1e-6 or
            // less in magnitude are not checked.
            double totalFlow = CalculatedCurrentFeedFlowRate;
            if (totalFlow > 0)
            {
                double flowPercent = 0;
                foreach (ComponentEntry component in ComponentList.SpyroList.Components)
                {
                    int ndx = _correlations.GetInputNameIndex(component.Component).Value;
                    double feedComposition = CalculatedCurrentFullMassComposition[component.CompositionIndex - 1] / totalFlow;
                    if (Math.Abs(feedComposition) > 1e-6)
                        CheckLimited(ref ok, error, String.Format(CultureInfo.CurrentCulture, Properties.Resources.InletComponent, component.Component),
                            _correlations.Minimum[ndx] / 100.0, _correlations.Maximum[ndx] / 100.0, feedComposition, Units.FractionPercent.Display, 0.05);
                    if (_correlations.IsUsed(ndx)) flowPercent += feedComposition;
                }
                // flowPercent sums the shares of the components the correlations use. With a
                // threshold of 95, used components forming 0.93 of the feed give 93 and a warning.
                if ((100.0 * flowPercent) < FlowsheetModel.PlantSettings.SolverLPSettings.FeedNormalisationThreshold)
                {
                    ok = CombineErrors(ok, MessageType.Warning);
                    error(MessageType.Warning, String.Format(CultureInfo.CurrentCulture, Properties.Resources.FeedNormalisation, (100.0 * flowPercent)), this);
                }
            }
            return ok;
        }
        /// <summary>
        /// A missing or empty outlet stream attribute reads as 0. PrepareForCalculations runs after
        /// the biases load, so the nett limits reflect the loaded datums.
        /// </summary>
        internal override void ReadXml(XPathNavigator reader)
        {
            string outletText = reader.GetAttribute("outletStream", "");
            if (string.IsNullOrEmpty(outletText))
                _outletStream = 0;
            else
                _outletStream = XmlConvert.ToInt32(outletText);
            base.ReadXml(reader);
            _biases.ReadXml(reader);
            PrepareForCalculations();
        }
        #endregion
        #region Private Data
        /// <summary>
        /// Treats NaN and 0 as unset: Default(0, 0.9) and Default(NaN, 0.9) give 0.9, while
        /// Default(0.85, 0.9) gives 0.85.
        /// </summary>
        private static double Default(double value, double defaultValue)
        {
            return Double.IsNaN(value) || (value == 0) ? defaultValue : value;
        }

        /// <summary>
        /// Estimates the time until decoking from the coke thickness at which the correlations
        /// would push tube metal temperature to its limit. If that thickness cannot be found, or is
        /// not above the current thickness, it reports an error unless coke warnings are
        /// suppressed, and returns 0.
        /// </summary>
        private double CalculateDaysToDecoke(EquipmentNodeErrorDelegate error, List<double> spyroInput,
            double limitingTubeMetalTemperature, double currentTubeMetalTemperature, double cokingRate)
        {
            double cokeMaximum = _cokeThickness.CurrentValue;
            double bias = Bias != null ? Bias.ValueOr0("TubeMetalTemperature") : 0;
            double cokingGain = CokeThicknessCalc.CalculateCokeThicknessForTubeMetalTemperature(_correlations, spyroInput, limitingTubeMetalTemperature, bias);
            if (Double.IsNaN(cokingGain))
            {
                // For the message, computes the tube metal temperature at zero coke with the bias
                // removed.
                double cokeThicknessZero = new CokeThicknessCalc(_correlations, spyroInput, 0, 0).CalculateTubeMetalTemperature(0) - bias;
                if (!FlowsheetModel.SuppressCokeWarnings)
                    error(MessageType.Error,
                        String.Format(CultureInfo.CurrentCulture, Properties.Resources.DecokeCalculationFailed,
                                        Parent.Name, Name,
                                        Units.Temperature.Display.ExternalPretty(limitingTubeMetalTemperature),
                                        Units.Temperature.Display.ExternalPretty(currentTubeMetalTemperature),
                                        Units.Temperature.Display.ExternalPretty(cokeThicknessZero)),
                        this);
                return 0.0;
            }
            if (cokingGain <= cokeMaximum)
            {
                if (!FlowsheetModel.SuppressCokeWarnings) error(MessageType.Error,
                    String.Format(CultureInfo.CurrentCulture, Properties.Resources.DecokeCalculationWrong, Parent.Name, Name,
                                        Units.CokeThickness.Display.ExternalPretty(cokeMaximum),
                                        Units.CokeThickness.Display.ExternalPretty(cokingGain)),
                    this);
                return 0;
            }
            // Thickness growth is capped at the fitted maximum coke thickness, divided by the
            // coking rate and clamped at 0. Example: current 2, limit thickness 5, fitted maximum
            // 4 and rate 0.5 give (4 − 2) / 0.5 = 4.
            return Math.Max(0.0, (Math.Min(_correlations.Maximum[4], cokingGain) - cokeMaximum) / cokingRate);
        }
        #endregion
        #region Public Calculator
        /// <summary>
        /// Drops the cached regression and correlations; SelectLineup must run again before
        /// anything reads them.
        /// </summary>
        internal void ClearRegressions()
        {
            _regression = null;
            _correlations = null;
        }
        internal void SelectLineup(string currentLineup)
        {
            SelectLineup(currentLineup, FlowsheetModel.CurrentKey);
        }
        /// <summary>
        /// Loads the regression and correlation set for the lineup and this furnace's name. It then
        /// writes the control function, its units (Unity when the regression gives none), the
        /// configured control limits and the default control and steam ratio into the datums under
        /// key.
        /// </summary>
        internal void SelectLineup(string lineup, object key)
        {
            FlowsheetModel.FurnaceWrapper.GetRegressionCorrelation(FlowsheetModel, lineup, Name, out _regression, out _correlations);
            UnitSet newUnits = _regression.ControlFunction.UnitSet;
            newUnits = newUnits != null ? newUnits : Units.Unity;
            _controlFunction.SetKeyValue(key, _regression.ControlFunction.Equation);
            _controlUOM.SetKeyValue(key, newUnits);
            _minimumControl.MinErrorDatum.SetKeyValue(key, _regression.ControlMin);
            _maximumControl.MaxErrorDatum.SetKeyValue(key, _regression.ControlMax);
            _requestControl.DefaultValueDatum.SetKeyValue(key, _regression.DefaultControlValue);
            _requestSH.DefaultValueDatum.SetKeyValue(key, _regression.DefaultSteamHCRatio);
        }
        private List<double> _inputs;
        public List<double> SpyroInputs
        {
            get { return _inputs; }
        }
        /// <summary>
        /// Builds _inputs, the correlation input vector at the positions listed on the class, and
        /// hands it to the correlation set with SetData. Simulate, GetSolvedValues and
        /// CalculateDaysToDecoke rely on it being current.
        /// </summary>
        internal void SetCorrelationInputs()
        {
            double totalFlow = CalculatedCurrentFeedFlowRate;
            double HC = 0;
            double CC = 0;
            double flowPercent = 0;
            MassFlowCollection massFlows = CalculatedCurrentFullMassComposition;
            _inputs = new List<double>();
            // With no feed, every input starts at 0, carbon is set to 1 and hydrogen to the middle
            // of input 5's fitted range, so the H/C ratio sits mid-range instead of dividing by
            // zero.
            if (totalFlow == 0)
            {
                for (int i = 0; i < FurnaceSupport.StandardFurnaceInputs.Count; i++)
                    _inputs.Add(0);
                CC = 1;
                HC = (_correlations.Maximum[5] + _correlations.Minimum[5]) / 2;
            }
            else
            {
                // Create the standard correlation inputs
                for (int i = 0; i < FurnaceSupport.StandardFurnaceInputs.Count; i++)
                    _inputs.Add(double.NaN);
                int outputIndex = 10;
                int massIndex = 0;
                ComponentEntry component;
                while (massIndex < CompositionDataCollection.Components.Count)
                {
                    component = CompositionDataCollection.Components[massIndex];
                    // Component percentages are taken over total feed. Components that the
                    // correlations do not use are zeroed but still count in the hydrogen and
                    // carbon mole sums.
                    _inputs[outputIndex] = 100.0 * massFlows[massIndex] / totalFlow;
                    if (_correlations.IsUsed(outputIndex))
                        flowPercent += _inputs[outputIndex];
                    else
                        _inputs[outputIndex] = 0.0;
                    HC += component.HydrogenContent * massFlows[massIndex] / component.MolecularWeight;
                    CC += component.CarbonContent * massFlows[massIndex] / component.MolecularWeight;
                    ++massIndex;
                    ++outputIndex;
                }
                // Rescales the used percentages to sum to 100: used shares of 45 and 45 with an
                // unused 10 give a factor of 100/90, so 50 and 50. With no used share, flowPercent
                // stays 0 and every percentage becomes 0.
                if (flowPercent > 0) flowPercent = 100.0 / flowPercent;
                int normalizeIndex = 0;
                int correlationIndex = 10;
                while (normalizeIndex < CompositionDataCollection.Components.Count)
                {
                    _inputs[correlationIndex] *= flowPercent;
                    ++normalizeIndex;
                    ++correlationIndex;
                }
                // A feed without carbon leaves CC at 1, so input 5 becomes the hydrogen mole flow
                // itself rather than a division by zero.
                if (CC == 0.0) CC = 1;
            }
            // First we set the upstream variables
            _inputs[4] = _cokeThickness.CurrentValue;
            // then the downstream ones
            _inputs[0] = 1.0;

            // Control and steam ratio carry their biases here, as in the equation model.
            _inputs[7] = _actualControl.CurrentValue + (Bias == null ? 0 : Bias.ValueOr0(_regression.ControlFunction.Name));
            _inputs[1] = totalFlow / UnderlyingFurnace.NumberOfCoils;
            _inputs[5] = HC / CC;
            _inputs[6] = Parent.OutletPressure.CurrentValue;
            _inputs[2] = _actualSH.CurrentValue + (Bias == null ? 0 : Bias.ValueOr0("SteamHydrocarbon"));
            // Example: a feed of 40 over 4 coils with ratio 0.5 gives input 1 of 10, input 8 of 15
            // and input 9 of about 0.0667.
            _inputs[8] = _inputs[1] * (1.0 + _inputs[2]);
            // residence time
            _inputs[9] = 1.0 / _inputs[8];
            // inlet temperature
            _inputs[3] = InletTemp.CurrentValue < 300 ? UnderlyingFurnace.Type.DefaultCITemp : InletTemp.CurrentValue;
            _correlations.SetData(_inputs);
        }

        /// <summary>
        /// Refreshes the lineup selection and the nett limits that both solvers read. Duty limits
        /// come straight from the furnace. The others combine each override datum with the type or
        /// regression limit through EquipmentNodeEquationSupport.Default, and maximum flow uses the
        /// end-of-life flow in state 1.
        /// </summary>
        protected override void PrepareForCalculations()
        {
            SelectLineup(Parent.ManifoldNode.LineupDatum.GetCurrentValueText());
            _nettMinimumDuty.CurrentValue = UnderlyingFurnace.MinFiredDuty;
            _nettMaximumDuty.CurrentValue = UnderlyingFurnace.MaxFiredDuty;

            _nettMinimumFlow.CurrentValue = EquipmentNodeEquationSupport.Default(MinimumFlow, UnderlyingFurnace.Type.MinFlowrate);
            _nettMaximumFlow.CurrentValue = EquipmentNodeEquationSupport.Default(MaximumFlow,
                FurnaceState.CurrentValue == 1 ? UnderlyingFurnace.Type.EndOfLifeFlowrate : UnderlyingFurnace.Type.MaxFlowrate);
            _nettMinimumControl.CurrentValue = EquipmentNodeEquationSupport.Default(MinimumControl, _regression.ControlMin);
            _nettMaximumControl.CurrentValue = EquipmentNodeEquationSupport.Default(MaximumControl, _regression.ControlMax);
            _nettMinimumSH.CurrentValue = EquipmentNodeEquationSupport.Default(MinimumSH, UnderlyingFurnace.Type.MinSteamHC);
            _nettMaximumSH.CurrentValue = EquipmentNodeEquationSupport.Default(MaximumSH, UnderlyingFurnace.Type.MaxSteamHC);
        }
        #endregion
        #region Simulation Phase 2: Calculation of Dependent Values
        /// <summary>
        /// Sequential calculation of outlet mass flows. A stopped furnace gives zero flows. A
        /// running furnace takes the requested control and steam ratio as achieved, evaluates each
        /// component correlation as a percentage, rescales so the shares reach 100, converts them
        /// to flows and adds the steam to water. Any exception is wrapped in a SimulationException
        /// naming this node.
        /// </summary>
        internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
        {
            MessageType ok = MessageType.None;
            try
            {
                PrepareForCalculations();
                MassFlowCollection outputMassFlow = OutputMassFlow;
                outputMassFlow.BeginUpdate();
                try
                {
                    if (!IsRunning)
                    {
                        // If furnace not running then output flow is zero
                        for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                        {
                            outputMassFlow[i] = 0;
                        }
                    }
                    else
                    {
                        // Initialisation
                        CompositionScaling scaling = _scaling.CurrentValue;
                        double flow = CalculatedCurrentFeedFlowRate;
                        if ((flow == 0) || Double.IsNaN(flow))
                        {
                            ok = CombineErrors(ok, MessageType.Warning);
                            error(MessageType.Warning, Properties.Resources.NoFeedFlowToFurnace, this);
                        }
                        // Set the values of the control variables
                        _actualControl.CurrentValue = _requestControl.CurrentValue;
                        _actualSH.CurrentValue = _requestSH.CurrentValue;
                        // SetCorrelationInputs reads the achieved datums, so the requested values
                        // are copied into them first.
                        SetCorrelationInputs();
                        // Calculate resultant composition at outlet
                        double protectedSum = 0;
                        double unprotectedSum = 0;
                        double protectedProduct = 0;
                        double unprotectedProduct = 0;
                        // Key components are summed separately only when protection is on;
                        // otherwise every component falls into the unprotected sums and rescales
                        // together.
                        bool normalisationProtection = NormalisationProtection.CurrentValue == 0;
                        int indexWater = -1;
                        for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                        {
                            ComponentEntry entry = CompositionDataCollection.Components[i];
                            CorrelationFormula formula = _correlations.Correlation(entry.Component);
                            double flowNormalised = formula == null ? 0.0 : formula.Value();
                            // A non-finite yield is reported and counted as 0, so the other
                            // components still normalise.
                            if (Double.IsNaN(flowNormalised) || Double.IsInfinity(flowNormalised))
                            {
                                ok = CombineErrors(ok, MessageType.Error);
                                error(MessageType.Error, String.Format(CultureInfo.CurrentCulture, Properties.Resources.UnableToCalculate, formula.Output, flowNormalised), this);
                                flowNormalised = 0;
                            }
                            outputMassFlow[i] = flowNormalised;
                            if (normalisationProtection && FurnaceSupport.KeyComponents.Contains(entry.Component.ToUpperInvariant()))
                            {
                                protectedSum += flowNormalised;
                                protectedProduct += flowNormalised * scaling[i];
                            }
                            else
                            {
                                unprotectedSum += flowNormalised;
                                unprotectedProduct += flowNormalised * scaling[i];
                            }
                            if (entry.Formula == "H2O") indexWater = i;
                        }
                        // Example with scaling 1: a protected sum of 60 and an unprotected sum of
                        // 38 give shift 60 + 38 × 40 / 38 = 100, flowRescaler 1 and
                        // conversionNormaliser ≈ 1.053. Key components keep 60 % of feed flow and
                        // the rest fill 40 %.
                        double shift = protectedProduct + (unprotectedProduct * (100 - protectedSum) / unprotectedSum);
                        double flowRescaler = 100.0 / shift;
                        double conversionNormaliser = flowRescaler * ((100 - protectedSum) / unprotectedSum);
                        for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
                        {
                            if (normalisationProtection && FurnaceSupport.KeyComponents.Contains(CompositionDataCollection.Components[i].Component.ToUpperInvariant()))
                            {
                                outputMassFlow[i] *= 0.01 * scaling[i] * flow * flowRescaler;
                            }
                            else
                            {
                                outputMassFlow[i] *= 0.01 * scaling[i] * flow * conversionNormaliser;
                            }
                        }
                        // The raw correlated total is compared with 100 widened by the plant error
                        // limit. An excess only warns, because the rescaling above has already
                        // brought the shares to 100.
                        if ((protectedSum + unprotectedSum < -100 * (1.0 - FlowsheetModel.PlantSettings.FurnaceComponentSumErrorLimit)) ||
                            (protectedSum + unprotectedSum > 100 * (1.0 + FlowsheetModel.PlantSettings.FurnaceComponentSumErrorLimit)))
                        {
                            ok = CombineErrors(ok, MessageType.Warning);
                            error(MessageType.Warning, String.Format(CultureInfo.CurrentCulture, Properties.Resources.ProductNormalisationExcessive,
                                FlowsheetModel.Name, Name, (protectedSum + unprotectedSum)), this);
                        }
                        // Steam leaves as water: the ratio times feed flow is added to the water
                        // flow.
                        outputMassFlow[indexWater] += _actualSH.CurrentValue * flow;
                    }
                }
                finally
                {
                    outputMassFlow.EndUpdate();
                }
                return ok;
            }
            catch (Exception e)
            {
                throw new SimulationException(e, this);
            }
        }

        /// <summary>
        /// Evaluates one correlation output by enum position and turns arithmetic failures into
        /// NaN.
        /// </summary>
        private double GetOutputValueFromCorrelation(FurnaceSupport.OutputIndex outputIndex)
        {
            try
            {
                return _correlations.Correlation((int)outputIndex).Value();
            }
            catch (ArithmeticException)
            {
                return Double.NaN;
            }
        }

        /// <summary>
        /// Derives the reported values from the correlations at the current inputs: coil
        /// temperature and maximum TMT with their biases removed, pressure drops, transfer
        /// temperature, coking rate, duty and its cost, severity, and days to decoke. A stopped
        /// furnace gets zeros throughout. The base class runs afterwards in both cases.
        /// </summary>
        internal override MessageType CalculateDerivedFromMassFlows(EquipmentNodeErrorDelegate error)
        {
            if (IsRunning)
            {
                OutputMassComposition.CurrentList.CopyFrom(OutputMassFlow);
                _coilTemp.CurrentValue = GetOutputValueFromCorrelation(FurnaceSupport.OutputIndex.COT) - (Bias == null ? 0 : Bias.ValueOr0("COTemp"));
                _coilDeltaP.CurrentValue = GetOutputValueFromCorrelation(FurnaceSupport.OutputIndex.FurnaceDeltaP);
                _actualMaximumTMT.CurrentValue = GetOutputValueFromCorrelation(FurnaceSupport.OutputIndex.MaxTMT) - (Bias == null ? 0 : Bias.ValueOr0("TubeMetalTemperature"));
                // Duty is the per-coil correlation output times the coil count divided by
                // efficiency, the same relation the equation model enforces.
                _duty.CurrentValue = GetOutputValueFromCorrelation(FurnaceSupport.OutputIndex.PerCoilFurnaceDuty) * UnderlyingFurnace.NumberOfCoils / Default(_efficiency.CurrentValue, UnderlyingFurnace.FiringEfficiency);
                _transferTemp.CurrentValue = GetOutputValueFromCorrelation(FurnaceSupport.OutputIndex.TransferLineExchangerOutletBulkTemp);
                // Severity is the outlet mass flow of propylene over that of ethylene, each
                // located by name in the composition list.
                _severity.CurrentValue =
                    OutputMassFlow[FurnaceSupport.CompositionNames.IndexOf("C3H6")] /
                    OutputMassFlow[FurnaceSupport.CompositionNames.IndexOf("C2H4")];
                _transferDeltaP.CurrentValue = GetOutputValueFromCorrelation(FurnaceSupport.OutputIndex.TransferLineExchangerDeltaP);
                _maximumCokeRate.CurrentValue = GetOutputValueFromCorrelation(FurnaceSupport.OutputIndex.CokingRate);
                _dutyActualCost.CurrentValue = _dutyCost.CurrentValue * _duty.CurrentValue;
                try
                {
                    // An arithmetic failure in the decoke estimate leaves NaN rather than stopping
                    // the derived calculations.
                    _decokeTime.CurrentValue = CalculateDaysToDecoke(error, _inputs, Default(MaximumTMTLimit.CurrentValue, UnderlyingFurnace.MaxTmt), _actualMaximumTMT.CurrentValue, _maximumCokeRate.CurrentValue);
                }
                catch (ArithmeticException)
                {
                    _decokeTime.CurrentValue = Double.NaN;
                }
            }
            else
            {
                _coilTemp.CurrentValue = 0;
                _coilDeltaP.CurrentValue = 0;
                _actualMaximumTMT.CurrentValue = 0;
                _duty.CurrentValue = 0;
                _transferTemp.CurrentValue = 0;
                _severity.CurrentValue = 0;
                _transferDeltaP.CurrentValue = 0;
                _maximumCokeRate.CurrentValue = 0;
                _dutyActualCost.CurrentValue = 0;
                _decokeTime.CurrentValue = 0;
                MassFlowCollection listDatum = OutputMassComposition.CurrentValue;
                listDatum.BeginUpdate();
                try
                {
                    for (int i = 0; i < listDatum.Count; ++i)
                        listDatum[i] = 0;
                }
                finally
                {
                    listDatum.EndUpdate();
                }
            }
            return base.CalculateDerivedFromMassFlows(error);
        }

        /// <summary>
        /// Create the design control
        /// </summary>
        public override Control CreateControl(EditModes editMode)
        {
            // Returns a full-design property editor bound to this furnace.
            FurnaceProperties furnaceProperties = new FurnaceProperties() { EditMode = BaseProperties.EditorMode.FullDesign };
            furnaceProperties.SetEquipment(this);
            return furnaceProperties;
        }
        #endregion
    }
    #endregion //Class FurnaceNode
}
