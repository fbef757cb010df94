#region Using Directives

using System;
using System.Collections.Generic;
using BelneLia.Ethylene.Maths.Nlp;
using BelneLia.Ethylene.Downstream.Properties;

#endregion

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// Collection of NlpVariables to represent a particular composition, optionally including the
    /// total mass flow rate as a variable
    /// </summary>
    public class CompositionVariableCollection : List<NlpVariable>
    {
        #region Public Properties

        /// <summary>
        /// The sum of the individual component flow rates, if it is needed
        /// as an additional variable
        /// </summary>
        public NlpVariable TotalFlow
        {
            get { return _totalFlow; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Every slot starts null, so a component without a variable stays null. Loops that read
        /// the entries skip null ones.
        /// </summary>
        public CompositionVariableCollection()
        {
            // One element for each component
            for (int i = 0; i < CompositionDataCollection.Components.Count; ++i)
            {
                Add(null);
            }
        }

        /// <summary>
        /// This is a shallow copy. It shares the same variable objects and the same total-flow
        /// variable. It reads one entry per component, so copy must hold at least that many.
        /// </summary>
        public CompositionVariableCollection(CompositionVariableCollection copy)
        {
            // One element for each component
            for (int i = 0; i < CompositionDataCollection.Components.Count; ++i)
            {
                Add(copy[i]);
            }
            _totalFlow = copy.TotalFlow;
        }

        /// <summary>
        /// After this, PreBuildTotalFlow can be called again, and the next build makes a new
        /// total-flow variable.
        /// </summary>
        public void ClearMassFlow()
        {
            _totalFlow = null;
        }

        /// <summary>
        /// Pre-build the total mass flow rate as an equation variable and return it.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the pre-build step has already
        /// been called.</exception>
        public NlpVariable PreBuildTotalFlow(EquipmentNodeBase node, string prefix, EquipmentNodeEquationSupport equations)
        {
            // The variable may be created only once. Call ClearMassFlow first or use a fresh
            // collection to rebuild it.
            if( _totalFlow != null)
            {
                throw new InvalidOperationException(Resources.TotalMassFlowAlreadyComputed);
            }

            // The starting guess is the sum of the defaults of the components present. For
            // example, 2.0 + 3.5 gives 5.5.
            double defaultFlow = 0.0;
            for (int i = 0; i < CompositionDataCollection.Components.Count; ++i)
            {
                if (this[i] != null)
                {
                    defaultFlow += this[i].Default;
                }
            }

            // The bounds are -1.0 to 500.0 with a scale of 1.0, the same range the splitter gives
            // its component variables.
            _totalFlow = equations.CreateVariable(
                node,
                Names.Combine(prefix, Names.TotalFlow),
                -1.0,
                500.0,
                defaultFlow,
                1.0);

            return _totalFlow;
        }

        /// <summary>
        /// Post-build the total mass flow rate equation. Only do this if there has
        /// been some change in the individual flows (so variable values may have changed).
        /// </summary>
        public void PostBuildTotalFlow(EquipmentNodeBase node, EquipmentNodeEquationSupport equations)
        {
            // Create the equation
            NlpEquation equation = equations.CreateEquation(
                node,
                _totalFlow.Name,
                NlpEquationType.Equal,
                0.0);
            // This writes sum(component flows) - total = 0. PreBuildTotalFlow must have run first,
            // or _totalFlow is null here.
            equation.AddTerm(-1.0, _totalFlow);
            for (int i = 0; i < CompositionDataCollection.Components.Count; ++i)
            {
                if (this[i] != null)
                {
                    equation.AddTerm(+1.0, this[i]);
                }
            }
        }

        /// <summary>
        /// This is a convenience for callers that need no equations between creating the total
        /// variable and writing its balance.
        /// </summary>
        public NlpVariable BuildTotalFlow(EquipmentNodeBase node, string prefix, EquipmentNodeEquationSupport equations)
        {
            PreBuildTotalFlow(node, prefix, equations);
            PostBuildTotalFlow(node, equations);
            return _totalFlow;
        }

        /// <summary>
        /// Add the variables in the composition (and not the total flow) to a specified collection
        /// </summary>
        /// <param name="collection">Collection to add the variables to</param>
        public void AddToCollection(NlpDictionary collection)
        {
            // Only the component variables are added. The total-flow variable never is.
            for (int i = 0; i < CompositionDataCollection.Components.Count; ++i)
            {
                if (this[i] != null)
                {
                    collection.Add(this[i]);
                }
            }
        }

        #endregion

        #region Private Data

        private NlpVariable _totalFlow;

        #endregion
    }
}
