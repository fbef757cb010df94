/*
 * Splits a stream between two outlets, one per component, for a column with impurities. For
 * component i, a NaN in Streams[0][i] means outlet 0 takes whatever remains. In that case
 * Streams[1][i] fixes the component's mass as a fraction of outlet 1's total flow. Otherwise
 * Streams[0][i] fixes it as a fraction of outlet 0's total and outlet 1 takes the rest. Simulate
 * solves this by fixed-point iteration on the two outlet totals. BuildEquationsPhase1 writes the
 * same relations as NLP equations: it first creates each outlet's total-flow variable, then adds
 * per-component variables and equations, and finally ties each total to its component variables.
 */
#region Using Directives

using System;
using BelneLia.Ethylene.Downstream.PropertyEditors;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths.Nlp;

#endregion

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// A simple splitter node, with two streams, where one stream
    /// is the impurity of the splitter.
    /// </summary>
    public class ImpuritySplitterNode : SplitNodeBase
    {
        #region Equation Methods

        /// <summary>
        /// Fresh collections are needed because PreBuildTotalFlow throws if a total-flow variable
        /// already exists, and so that no variables are left over from an earlier build.
        /// </summary>
        internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            // In case the equation variables have been changed at some
            // point.
            Downstream[0].EquationVariables = new CompositionVariableCollection();
            Downstream[1].EquationVariables = new CompositionVariableCollection();

            // The totals must exist before the loop, because the split equations refer to them.
            // Their equations are added only after the loop, once the component variables are
            // known.
            NlpVariable totalFlow1 = Downstream[0].EquationVariables.PreBuildTotalFlow(
                Downstream[0],
                Downstream[0].EquationPrefix,
                equations);
            NlpVariable totalFlow2 = Downstream[1].EquationVariables.PreBuildTotalFlow(
                Downstream[1],
                Downstream[1].EquationPrefix,
                equations);

            for (int i = 0; i < CompositionDataCollection.Components.Count; ++i)
            {
                // Components with no inlet variable are skipped. Their outlet entries stay null
                // and are left out of both total-flow equations.
                if (EquationVariables[i] != null)
                {
                    if (Double.IsNaN(Streams[0][i]))
                    {
                        // A zero split to outlet 1 sends the whole component to outlet 0, so
                        // outlet 0 reuses the inlet variable and no equation is written.
                        if( Streams[1][i] == 0.0 )
                        {
                            // We have none of this stream, it all goes to the other stream, so we
                            // do not need one of the variables, or an equation.
                            Downstream[0].EquationVariables[i] = EquationVariables[i];
                        }
                        else
                        {
                            // We have some of both, so we need the other equations to maintain
                            // the sum.
                            Downstream[0].EquationVariables[i] = equations.CreateVariable(
                                this,
                                Downstream[0].EquationCompositionVariableName(i),
                                -1.0,
                                500.0,
                                Math.Max(0.0, Downstream[0].CalculatedCurrentFullMassComposition[i]),
                                1.0);
                            // Both outlet variables get the same bounds, and they start from the
                            // last simulated outlet flow, floored at zero.
                            Downstream[1].EquationVariables[i] = equations.CreateVariable(
                                this,
                                Downstream[1].EquationCompositionVariableName(i),
                                -1.0,
                                500.0,
                                Math.Max(0.0, Downstream[1].CalculatedCurrentFullMassComposition[i]),
                                1.0);

                            // The inlet flow must equal the sum of the two outlet flows. The
                            // equation is named after the inlet's composition variable, with
                            // suffix 1.
                            equations.CreateEquation(this, String.Format("{0}_{1}", EquationCompositionVariableName(i), "1"), NlpEquationType.Equal, 0.0)
                                .AddTerm(-1.0, Downstream[0].EquationVariables[i])
                                .AddTerm(+1.0, EquationVariables[i])
                                .AddTerm(-1.0, Downstream[1].EquationVariables[i]);

                            // Outlet 1's component flow equals Streams[1][i] times outlet 1's
                            // total flow, which makes the split a mass fraction of that outlet.
                            equations.CreateEquation(this, String.Format("{0}_{1}", EquationCompositionVariableName(i), "2"), NlpEquationType.Equal, 0.0)
                                .AddTerm(-1.0, Downstream[1].EquationVariables[i])
                                .AddTerm(Streams[1][i], totalFlow2);

                        }
                    }
                    else if (Streams[0][i] == 0.0)
                    {
                        // We have none of this stream, it all goes to the other stream, so we
                        // do not need one of the variables, or an equation.
                        Downstream[1].EquationVariables[i] = EquationVariables[i];
                    }
                    else
                    {
                        // The fixed-fraction case mirrors the branch above, with the roles of the
                        // two outlets swapped.
                        Downstream[0].EquationVariables[i] = equations.CreateVariable(
                            this,
                            Downstream[0].EquationCompositionVariableName(i),
                            -1.0,
                            500.0,
                            Math.Max(0.0, Downstream[0].CalculatedCurrentFullMassComposition[i]),
                            1.0);
                        Downstream[1].EquationVariables[i] = equations.CreateVariable(
                            this,
                            Downstream[1].EquationCompositionVariableName(i),
                            -1.0,
                            500.0,
                            Math.Max(0.0, Downstream[1].CalculatedCurrentFullMassComposition[i]),
                            1.0);

                        // Outlet 0's component flow equals Streams[0][i] times outlet 0's total
                        // flow.
                        equations.CreateEquation(this, String.Format("{0}_{1}", EquationCompositionVariableName(i), "1"), NlpEquationType.Equal, 0.0)
                            .AddTerm(-1.0, Downstream[0].EquationVariables[i])
                            .AddTerm(Streams[0][i], totalFlow1);

                        // The balance here takes suffix 2, while the fraction equation takes
                        // suffix 1, the reverse of the NaN branch.
                        equations.CreateEquation(this, String.Format("{0}_{1}", EquationCompositionVariableName(i), "2"), NlpEquationType.Equal, 0.0)
                            .AddTerm(-1.0, Downstream[1].EquationVariables[i])
                            .AddTerm(1.0, EquationVariables[i])
                            .AddTerm(-1.0, Downstream[0].EquationVariables[i]);
                    }
                }
                // Otherwise we are setting this one, as the rest, so do not need equations
                // for this component.
            }

            // Fix the total flow
            Downstream[0].EquationVariables.PostBuildTotalFlow(
                Downstream[0],
                equations);
            // The totals are tied to their components only now, after the loop has filled every
            // outlet variable.
            Downstream[1].EquationVariables.PostBuildTotalFlow(
                Downstream[1],
                equations);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Base is constructed with two outlet streams.
        /// </summary>
        public ImpuritySplitterNode(FlowsheetModel flowsheetModel)
            : base(flowsheetModel, 2)
        {
            this.Description = Resources.ImpurityColumnName;
            // By default every component is free in outlet 0 and takes zero in outlet 1. So in
            // Simulate and in the equations, the whole inlet goes to outlet 0.
            for (int i = 0; i < Streams[0].Count; ++i)
            {
                Streams[0][i] = Double.NaN;
                Streams[1][i] = 0.0;
            }
        }

        #endregion

        protected override void AddDatumsToCollection()
        {
            base.AddDatumsToCollection();

            // This one is an impurity column, so we set the efficiency to (NaN, Auto)
            this.EfficiencyDatum.CurrentValue = Double.NaN;
            // This stops users from overriding the NaN efficiency set above.
            this.EfficiencyDatum.UserEditable = false;
        }

        public override Control CreateControl(EditModes editMode)
        {
            // editMode is ignored; the editor always opens in full design mode.
            ImpuritySplitProperties properties = new ImpuritySplitProperties();
            properties.EditMode = BaseProperties.EditorMode.FullDesign;
            properties.SetEquipment(this);
            return properties;
        }

        internal override BelneLia.Ethylene.Furnace.MessageType PreCheck(EquipmentNodeErrorDelegate error)
        {
            // We have no particular checks to do.
            return base.PreCheck(error);
        }

        #region XML Methods

        internal override void WriteXml(XmlWriter writer)
        {
            // Adds nothing of its own; the split fractions are read and written, if at all, by the
            // base class.
            base.WriteXml(writer);
        }

        internal override void ReadXml(XPathNavigator reader)
        {
            base.ReadXml(reader);
        }

        #endregion
        #region Solver / Simulator interface

        internal override MessageType Simulate(EquipmentNodeErrorDelegate error)
        {
            try
            {
                MassFlowCollection totalMassComposition =
                    CalculatedCurrentFullMassComposition;
                MassFlowCollection p1;
                int count = totalMassComposition.Count;
                double[] totalMass = new double[count];
                double[] m1 = new double[count];
                double[] m2 = new double[count];
                SplitCollection split1 = Streams[0];
                SplitCollection split2 = Streams[1];

                // The first guess for each outlet's total is the inlet mass of the components that
                // outlet is free to take. sum1 is outlet 0's guess and sum2 is outlet 1's.
                double sum1 = 0.0;
                double sum2 = 0.0;
                for (int i = 0; i < count; ++i)
                {
                    double w = totalMassComposition[i];
                    totalMass[i] = w;
                    if (double.IsNaN(split1[i]))
                    {
                        sum1 += w;
                    }
                    else
                    {
                        sum2 += w;
                    }
                }
                // Runs exactly ten passes with no convergence test. Example: inlet {90, 10}, where
                // component 0 is NaN with split2 0 and component 1 has split1 0.02. Pass 1 gives
                // outlet 0 = 90 + 1.8 = 91.8. Pass 2 gives 91.836. The value tends to 90 / 0.98 ≈
                // 91.837.
                for (int iterations = 0; iterations < 10; ++iterations)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        if (double.IsNaN(split1[i]))
                        {
                            // Impurity in the second stream, non-NaN
                            m2[i] = sum2 * split2[i];
                            // The free outlet takes the remainder. If the fixed share exceeds the
                            // inlet mass, this can go negative; nothing here clamps it.
                            m1[i] = totalMass[i] - m2[i];
                        }
                        else
                        {
                            m1[i] = sum1 * split1[i];
                            m2[i] = totalMass[i] - m1[i];
                        }
                    }
                    // The totals are recomputed from this pass's split, for use in the next pass.
                    sum1 = sum2 = 0.0;
                    for (int i = 0; i < count; ++i)
                    {
                        sum1 += m1[i];
                        sum2 += m2[i];
                    }
                }

                // p1 is reused for both outlets; each batch of writes is closed in a finally block
                // even if an assignment throws.
                p1 = Downstream[0].CalculatedCurrentFullMassComposition;
                try
                {
                    p1.BeginUpdate();
                    for (int i = 0; i < count; ++i)
                    {
                        p1[i] = m1[i];
                    }
                }
                finally
                {
                    p1.EndUpdate();
                }
                p1 = Downstream[1].CalculatedCurrentFullMassComposition;
                try
                {
                    p1.BeginUpdate();
                    for (int i = 0; i < count; ++i)
                    {
                        p1[i] = m2[i];
                    }
                }
                finally
                {
                    p1.EndUpdate();
                }
                return MessageType.None;
            }
            catch (Exception ex)
            {
                // Any failure is wrapped with this node, so the caller can tell which splitter
                // failed.
                throw new SimulationException(ex, this);
            }
        }

        #endregion
    }
}
