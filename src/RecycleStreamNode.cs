using System;
using BelneLia.Ethylene.Downstream.Properties;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using BelneLia.Ethylene.Maths.Nlp;

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// start node to feed the data from the recycles into the process
    /// </summary>
    public class RecycleStreamNode : FeedNodeBase
    {
        /// <summary>
        /// When this is set, Simulate copies it into the calculated composition instead of running
        /// the base simulation.
        /// </summary>
        private MassFlowCollection _recycleEstimatedCompositionFlow;

        protected override void DrawingInit()
        {
            IconShadow tempIconShadow;

            // One IconShadow is built per runtime type and cached. Every later node of that type
            // reuses it.
            if (!ClassIconShadowCache.TryGetValue(GetType(), out tempIconShadow))
            {
                tempIconShadow = new IconShadow(Resources.Recycle);
                ClassIconShadowCache.Add(GetType(), tempIconShadow);
            }

            InitIconShadow(tempIconShadow);
        }

        /// <summary>
        /// Creates one composition variable per kept component. When CombineHighWeightComponents is
        /// nonzero, components at or above that carbon content get no variable and their slot stays
        /// null.
        /// </summary>
        internal override void BuildEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            EquationVariables = new CompositionVariableCollection();

            for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
            {
                // Index i must refer to the same component in CompositionDataCollection and in
                // SpyroList. Variables range from -1 to 500, with the current composition floored
                // at 0 as the default, e.g. -0.002 becomes 0.
                if (FlowsheetModel.CombineHighWeightComponents == 0 || ComponentList.SpyroList.Components[i].CarbonContent < FlowsheetModel.CombineHighWeightComponents)
                {
                    // build the complete list first for easy access when creating the tear equality
                    EquationVariables[i] = equations.CreateVariable(this, EquationCompositionVariableName(i), -1.0, 500.0, Math.Max(0.0, CalculatedCurrentFullMassComposition[i]), 1.0);
                }
            }
        }

        internal override void BuildEquationsPhase2(EquipmentNodeEquationSupport equations)
        {
            CompositionVariableCollection comp = null;

            // The first RecycleNode whose RecycleName equals this node's Name supplies the values.
            // If there is none, an exception is thrown below.
            foreach (EquipmentNodeBase node in FlowsheetModel)
            {
                if (node is RecycleNode rn && rn.RecycleName == Name)
                {
                    comp = rn.EquationVariables;
                    break;
                }
            }

            if (comp == null)
            {
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, Resources.CantFindRecycleTo, Name));
            }

            for (int i = 0; i < CompositionDataCollection.Components.Count; i++)
            {
                // Only components that have a variable at the recycle end are tied. A component
                // the recycle end does not carry is pinned to zero through its bounds and default.
                if (comp[i] != null)
                {
                    // Plant mode tears the loop with an equality penalised in the recycle penalty
                    // equation. PIMS mode uses a strict equality in which the source minus this
                    // node's variable equals zero.
                    if (equations.BuildMode == EquipmentNodeEquationSupport.EquationBuildMode.Plant)
                    {
                        // set up the tear equality
                        equations.AddTornEquality(this, 1.0, EquationVariables[i], 1.0, comp[i], EquationVariables[i].Name, 1.0, equations.RecyclePenaltyEquation);
                    }
                    else
                    {
                        // set up an equality constraint

                        equations.CreateEquation(this, EquationCompositionVariableName(i), NlpEquationType.Equal, 0)
                            .AddTerm(-1.0, EquationVariables[i])
                            .AddTerm(1.0, comp[i]);
                    }
                }
                else if (EquationVariables[i] != null)
                {
                    // remove this variable
                    EquationVariables[i].Maximum = EquationVariables[i].Minimum = EquationVariables[i].Default = 0.0;
                }
            }

            // The base runs after all the ties have been built.
            base.BuildEquationsPhase2(equations);
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="furnaceWrapper"></param>
        /// <param name="underlyingStream"></param>
        [SuppressMessage("Microsoft.Design", "CA1068:CancellationTokenParametersMustComeLast")]
        public RecycleStreamNode(FurnaceBankNode parent, FurnaceWrapper furnaceWrapper, FeedStream underlyingStream)
            : base(parent, furnaceWrapper, underlyingStream)
        {
        }

        internal MassFlowCollection RecycleEstimatedCompositionFlow
        {
            get { return _recycleEstimatedCompositionFlow; }

            set { _recycleEstimatedCompositionFlow = value; }
        }

        /// <summary>
        /// initialise datum as described
        /// </summary>
        protected override void InitDatumCollection()
        {
            Datums = DatumCollection.Create(this, @"recycleFeedStream");
        }

        /// <summary>
        /// add datums as described to the collection
        /// </summary>
        protected override void AddDatumsToCollection()
        {

            base.AddDatumsToCollection();

            EstimatedFractionComposition.Name = Resources.EstComposition;
            EstimatedFractionComposition.Description = Resources.EstimatedFractionalCompositionOfRecycleStream;

            EstimatedMassFlowRateDatum = DoubleScalarDatum.Create(this.FlowsheetModel.DataModel, @"feedStream.estimatedMassFlowRate", DatumBehaviour.CalculatedInput, this, true, true);
            // Only the sequential solver uses this estimate.
            EstimatedMassFlowRateDatum.SupportedSolvers = SupportedSolvers.Sequential;
            Datums.InsertDatum(Datums.Count - 1, EstimatedMassFlowRateDatum);
        }

        /// <summary>
        /// make connection to the recycle, which by now should be beautifully converged
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        internal override BelneLia.Ethylene.Furnace.MessageType Simulate([SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters")] EquipmentNodeErrorDelegate error)
        {
            // With no estimated composition flow the base simulation runs. Otherwise the estimate
            // is copied into the calculated composition and OK is returned without calling the
            // base.
            if (_recycleEstimatedCompositionFlow == null)
            {
                return base.Simulate(error);
            }

            // if simulating from the estimated composition, just use that
            _recycleEstimatedCompositionFlow.CopyTo(CalculatedCurrentFullMassComposition);

            return MessageType.None;
        }
    }
}
