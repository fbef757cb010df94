/*
 * Builds, solves and reports the nonlinear equation set for a furnace bank and the equipment below
 * it. The constructor flattens the equipment tree into one list. Build then gives each node a
 * unique equation prefix, lets the root add every node's equations in two phases, and in Plant
 * mode ties product value, feed cost and the penalty variables into one objective. Penalty
 * equations are made lazily by their properties, so only those requested during the phases reach
 * the objective. Solve builds a fresh XlpSolver from the equation set and copies solved values
 * back into the nodes, while variable links keep input variables in step with their data between
 * solves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using BelneLia.Common.Library;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Database;
using BelneLia.Ethylene.Furnace;
using BelneLia.Ethylene.Maths.Nlp;
using BelneLia.Ethylene.Maths.Xlp;

namespace BelneLia.Ethylene.Downstream
{
	/// <summary>
	/// Owns one NlpEquationSet for the whole bank and at most one XlpSolver at a time. Node code
	/// calls back into it during Build to create tagged equations, variables, collections, limits
	/// and links.
	/// </summary>
	public class EquipmentNodeEquationSupport : IDisposable
	{
		#region Dispose Pattern

		/// <summary>
		/// Disposing only releases the solver. The equation set, equipment list and links stay
		/// referenced until the object itself is collected.
		/// </summary>
		public void Dispose()
        {
            // Call the worker, telling it we are using .Dispose
            this.Dispose(true);

            // Surpress finalization in the GC (since we are managing the resources)
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Set after the first Dispose so that later calls, including the finalizer's, do nothing.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// When disposing is false the call comes from the finalizer. The solver is then left
        /// alone, because under the standard dispose pattern other managed objects may already have
        /// been finalized.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Are we in progress of disposing already
            if (!_disposed)
            {
                if (disposing)
                {
                    // Release all references
                    this.ReleaseSolverEquations();
                }

                _disposed = true;
            }
        }

		/// <summary>
		/// Runs only if Dispose was never called, since Dispose suppresses finalization.
		/// </summary>
		~EquipmentNodeEquationSupport()
		{
			this.Dispose(false);
		}

		#endregion

		#region Enums

		/// <summary>
		/// Plant mode builds full per-component inputs and, in Build, a penalised objective. PIMS
		/// mode uses lumped inputs and outputs, skips defibrillation, makes the penalty-equation
		/// properties throw, and passes a true flag to SetScale.
		/// </summary>
		public enum EquationBuildMode
		{
			Plant,
			PIMS
		}

		#endregion

		#region Construction and Destruction

		/// <summary>
		/// Throws on a null root. The root is stored before its tree is walked, so later steps can
		/// rely on _root being set.
		/// </summary>
		public EquipmentNodeEquationSupport(FurnaceBankNode root)
		{
			if (root == null)
			{
				throw new ArgumentNullException("root");
			}

            this.AddEquipment(this._root = root);

            // Feed, manifold and furnace nodes, each with its downstream tree, are collected only
            // for a valid sub-flowsheet. Otherwise just the root and its own downstream nodes take
            // part.
            if (_root.IsValidSubFlowsheet)
            {
                foreach (EquipmentNodeBase node in this._root.FeedNodes)
                {
                    this.AddEquipment(node);
                }

                this.AddEquipment(_root.ManifoldNode);

                foreach (EquipmentNodeBase node in this._root.FurnaceNodes)
                {
                    this.AddEquipment(node);
                }
            }

			// Set once here, so tag propagation stays on for every build of this set.
			_equationSet.PropogateTags = true;
		}

		#endregion

		#region Public Methods/Properties

        /// <summary>
        /// The flat equipment list in depth-first order of addition. This order decides which
        /// duplicate name gets which number in AssignEquationPrefix, and the column order in the
        /// composition report.
        /// </summary>
        private EquipmentNodeCollection _equipment = new EquipmentNodeCollection();

        /// <summary>
        /// Links from solver variables to data or callbacks. Build clears it, node code and the
        /// Generate and Defibrillation methods fill it, Update refreshes it, and ReportOnSolution
        /// checks input variables against it.
        /// </summary>
        private VariableLinkList _variableLinks = new VariableLinkList();

		/// <summary>
		/// Read during Build, EnsureSolver and the Generate methods, so it must be set before Build
		/// to take effect.
		/// </summary>
		public EquationBuildMode BuildMode
		{
			get
			{
				return _equationBuildMode;
			}
			set
			{
				this._equationBuildMode = value;
			}
		}

        private NlpEquationSet _equationSet = new NlpEquationSet();
		public NlpEquationSet Equations
		{
			get { return _equationSet; }
		}

		/// <summary>
		/// Null until EnsureSolver runs. Solve replaces it with a new instance each time, and
		/// ReleaseSolverEquations sets it back to null.
		/// </summary>
		public XlpSolver Solver
		{
			get { return this._solver; }
		}

		/// <summary>
		/// Used by ProcessSolve to log solver errors and, when Debug is on, by Solve to dump the
		/// equation set.
		/// </summary>
		public IMessage Log
		{
			get
			{
				return this._log;
			}
			set
			{
				this._log = value;
			}
		}

		/// <summary>
		/// Separate from the debug argument of Build. This flag sets the solver debug file when a
		/// solver is created and turns on the dump after Solve.
		/// </summary>
		public bool Debug
		{
			get
			{
				return this._debug;
			}
			set
			{
				this._debug = value;
			}
		}

		/// <summary>
		/// The same static object is returned on every call, so it can serve as a sentinel tag.
		/// </summary>
		public static object NoUpdateTag { get { return _noObjectTag; } }

		/// <summary>
		/// A null item is ignored. With no current suffix, the new one is simply combined onto the
		/// name. Otherwise the name changes only if it ends, ignoring case, with an underscore
		/// followed by the current suffix.
		/// </summary>
		public static void SwitchSuffix(NlpVariable item, string currentSuffix, string newSuffix)
		{
			if (item == null)
			{
				return;
			}
			
			if (string.IsNullOrEmpty(currentSuffix))
			{
				item.Name = Names.Combine(item.Name, newSuffix);
			}
			else
			{
				if (item.Name.EndsWith("_" + currentSuffix, StringComparison.InvariantCultureIgnoreCase))
				{
					// Only the suffix text is cut, and the underscore stays. For example, "F1_IN"
					// with current suffix "IN" is cut to "F1_" before Names.Combine adds the new
					// suffix.
					item.Name = Names.Combine(item.Name.Substring(0, item.Name.Length - currentSuffix.Length), newSuffix);
				}
			}
		}

		/// <summary>
		/// The three datum overloads throw on a null datum and pass its CurrentValue on to the
		/// double overload, which makes the choice.
		/// </summary>
		public static double Default(DoubleScalarDatum value, double defaultValue)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			return EquipmentNodeEquationSupport.Default(value.CurrentValue, defaultValue);
		}

		public static double Default(DoubleScalarDatum value, DoubleScalarDatum defaultValue)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			if (defaultValue == null)
			{
				throw new ArgumentNullException("defaultValue");
			}

			return EquipmentNodeEquationSupport.Default(value.CurrentValue, defaultValue.CurrentValue);
		}

		public static double Default(double value, DoubleScalarDatum defaultValue)
		{
			if (defaultValue == null)
			{
				throw new ArgumentNullException("defaultValue");
			}

			return EquipmentNodeEquationSupport.Default(value, defaultValue.CurrentValue);
		}

		/// <summary>
		/// Both NaN and exactly zero count as missing. Default(0, 5) and Default(NaN, 5) give 5,
		/// while Default(-3, 5) gives -3.
		/// </summary>
		public static double Default(double value, double defaultValue)
		{
			if (double.IsNaN(value) || value == 0d)
			{
				return defaultValue;
			}

			return value;
		}

		#endregion

        #region Penalty Support

        /// <summary>
        /// Each penalty equation is paired with a variable of the same name. Both are created
        /// together by BuildPenaltyEquation on first access of the matching property, and a null
        /// field means the penalty was never requested.
        /// </summary>
        private NlpEquation _constraintPenaltyEquation;

        /// <summary>
        /// The product value and feed cost pairs are created at the start of every Build, not
        /// lazily.
        /// </summary>
        private NlpEquation _productValueEquation;

        private NlpEquation _feedCostEquation;

        /// <summary>
        /// Created only by a Plant-mode Build. AddPenalty writes into it, so it must exist before
        /// any AddPenalty call.
        /// </summary>
        private NlpEquation _objectiveEquation;

        private NlpEquation _recyclePenaltyEquation;

        private NlpEquation _operationalPenaltyEquation;

        private NlpEquation _regressionPenaltyEquation;

        private NlpEquation _splitPenaltyEquation;

        private NlpEquation _loadBalanceControlPenaltyEquation;

        private NlpEquation _loadBalanceFlowPenaltyEquation;

        private NlpEquation _loadBalanceSteamHydrocarbonPenaltyEquation;

        private NlpEquation _reactionPenaltyEquation;

        private NlpEquation _defibrillationPenaltyEquation;

        private NlpVariable _productValueVariable;

        private NlpVariable _feedCostVariable;

        private NlpVariable _constraintPenaltyVariable;

        private NlpVariable _objectiveVariable;

        private NlpVariable _recyclePenaltyVariable;

        private NlpVariable _operationalPenaltyVariable;

        private NlpVariable _regressionPenaltyVariable;

        private NlpVariable _splitPenaltyVariable;

        private NlpVariable _loadBalanceControlPenaltyVariable;

        private NlpVariable _loadBalanceFlowPenaltyVariable;

        private NlpVariable _loadBalanceSteamHydrocarbonPenaltyVariable;

        /// <summary>
        /// Set by AddPenalty the first time a penalty flagged as a problem is added. It stays null
        /// if none is added.
        /// </summary>
        private NlpVariable _penaltyErrorSumVariable;

        private NlpVariable _reactionPenaltyVariable;

        private NlpVariable _defibrillationPenaltyVariable;

        private FurnaceBankNode _root;

        /// <summary>
        /// Evaluated through the root's model on each access, so changes to the settings are seen
        /// at once.
        /// </summary>
        private SolverLPSettings LPSettings => this._root.FlowsheetModel.PlantSettings.SolverLPSettings;

		/// <summary>
		/// Collects defibrillation inputs into one Input collection, created and tagged with the
		/// root on first use. Build later turns its Hard variables Free, and FixInputVariables can
		/// pin them.
		/// </summary>
		internal void AddLastInput(NlpVariable variable)
		{
			NlpDictionary collection;

			if (!this.Equations.Collections.TryGetValue(Names.Combine("DEFIB", "IN"), out collection))
			{
				collection = this.CreateCollection(this._root, Names.Combine("DEFIB", "IN"), NlpDictionary.TransferDirection.Input);
			}

			collection.Add(variable);
		}

        /// <summary>
        /// Throws in PIMS mode. Otherwise, on the first call it creates an equation equal to zero
        /// holding minus the variable. Terms that callers add later therefore make the variable
        /// equal their sum. Later calls change nothing.
        /// </summary>
        private void BuildPenaltyEquation(ref NlpEquation equation, ref NlpVariable variable, string name)
        {
            if (this.BuildMode == EquationBuildMode.PIMS)
            {
                throw new InvalidOperationException(Properties.Resources.PenaltyEquationsNotValidInPimsMode);
            }

            if (equation == null)
            {
                equation = this.CreateEquation(this._root, name, NlpEquationType.Equal, 0);
                // The bounds of ±1E20 leave the sum unbounded. The default is 0 and the typical
                // value is 1.
                variable = this.CreateVariable(this._root, name, -1E20, 1E20, 0, 1);

                equation.AddTerm(-1, variable);
            }
        }

        /// <summary>
        /// Reading this property has a side effect: in Plant mode it creates the equation and
        /// variable, and in PIMS mode it throws. The other penalty-equation properties below behave
        /// the same way.
        /// </summary>
        public NlpEquation ConstraintPenaltyEquation
        {
            get
            {
                this.BuildPenaltyEquation(ref this._constraintPenaltyEquation, ref this._constraintPenaltyVariable, Names.PenaltyConstaint);

                return this._constraintPenaltyEquation;
            }
        }

        public NlpEquation OperationalPenaltyEquation
        {
            get
            {
                this.BuildPenaltyEquation(ref this._operationalPenaltyEquation, ref this._operationalPenaltyVariable, Names.PenaltyOperational);

                return this._operationalPenaltyEquation;
            }
        }

        public NlpEquation RegressionPenaltyEquation
        {
            get
            {
                this.BuildPenaltyEquation(ref this._regressionPenaltyEquation, ref this._regressionPenaltyVariable, Names.PenaltyRegression);

                return this._regressionPenaltyEquation;
            }
        }

        public NlpEquation RecyclePenaltyEquation
        {
            get
            {
                this.BuildPenaltyEquation(ref this._recyclePenaltyEquation, ref this._recyclePenaltyVariable, Names.PenaltyRecycle);

                return this._recyclePenaltyEquation;
            }
        }


        public NlpEquation SplitPenaltyEquation
        {
            get
            {
                this.BuildPenaltyEquation(ref this._splitPenaltyEquation, ref this._splitPenaltyVariable, Names.PenaltySplit);

                return this._splitPenaltyEquation;
            }
        }

        public NlpEquation ReactionPenaltyEquation
        {
            get
            {
                this.BuildPenaltyEquation(ref this._reactionPenaltyEquation, ref this._reactionPenaltyVariable, Names.PenaltyReaction);

                return this._reactionPenaltyEquation;
            }
        }

        public NlpEquation LoadBalanceControlPenaltyEquation
        {
            get
            {
                this.BuildPenaltyEquation(ref this._loadBalanceControlPenaltyEquation, ref this._loadBalanceControlPenaltyVariable, Names.PenaltyLoadBalanceControl);

                return this._loadBalanceControlPenaltyEquation;
            }
        }


        public NlpEquation LoadBalanceFlowPenaltyEquation
        {
            get
            {
                this.BuildPenaltyEquation(ref this._loadBalanceFlowPenaltyEquation, ref this._loadBalanceFlowPenaltyVariable, Names.PenaltyLoadBalanceFlow);

                return this._loadBalanceFlowPenaltyEquation;
            }
        }

        public NlpEquation LoadBalanceSteamHydrocarbonPenaltyEquation
        {
            get
            {
                this.BuildPenaltyEquation(ref this._loadBalanceSteamHydrocarbonPenaltyEquation, ref this._loadBalanceSteamHydrocarbonPenaltyVariable, Names.PenaltyLoadBalanceSteamHydrocarbonRatio);

                return this._loadBalanceSteamHydrocarbonPenaltyEquation;
            }
        }

        public NlpEquation DefibrillationPenaltyEquation
        {
            get
            {
                this.BuildPenaltyEquation(ref this._defibrillationPenaltyEquation, ref this._defibrillationPenaltyVariable, Names.PenaltyDefibrillation);

                return this._defibrillationPenaltyEquation;
            }
        }


        /// <summary>
        /// Null until Build has run. The feed cost equation and the two matching variables below
        /// follow the same rule.
        /// </summary>
        public NlpEquation ProductValueEquation
        {
            get
            {
                return this._productValueEquation;
            }
        }

        public NlpEquation FeedCostEquation
        {
            get
            {
                return this._feedCostEquation;
            }
        }


        public NlpVariable ProductValueVariable
        {
            get
            {
                return this._productValueVariable;
            }
        }

        public NlpVariable FeedCostVariable
        {
            get
            {
                return this._feedCostVariable;
            }
        }

        public NlpVariable ConstraintPenaltyVariable
        {
            get
            {
                return this._constraintPenaltyVariable;
            }
        }

        public NlpVariable RecyclePenaltyVariable
        {
            get
            {
                return this._recyclePenaltyVariable;
            }
        }

        public NlpVariable OperationalPenaltyVariable
        {
            get
            {
                return this._operationalPenaltyVariable;
            }
        }

        public NlpVariable RegressionPenaltyVariable
        {
            get
            {
                return this._regressionPenaltyVariable;
            }
        }

        public NlpVariable SplitPenaltyVariable
        {
            get
            {
                return this._splitPenaltyVariable;
            }
        }

        public NlpVariable LoadBalanceControlPenaltyVariable
        {
            get
            {
                return this._loadBalanceControlPenaltyVariable;
            }
        }

        public NlpVariable LoadBalanceFlowPenaltyVariable
        {
            get
            {
                return this._loadBalanceFlowPenaltyVariable;
            }
        }

        public NlpVariable LoadBalanceSteamHydrocarbonPenaltyVariable
        {
            get
            {
                return this._loadBalanceSteamHydrocarbonPenaltyVariable;
            }
        }

        public NlpVariable PenaltyErrorSumVariable
        {
            get
            {
                return this._penaltyErrorSumVariable;
            }
        }

        /// <summary>
        /// Each value getter below returns NaN when its variable was never created, and otherwise
        /// reads the variable's value from the current solver.
        /// </summary>
        public double ProductValueVariableValue
        {
            get
            {
                return this._productValueVariable == null ? double.NaN : this._productValueVariable.VariableValue(this._solver);
            }
        }

        public double FeedCostVariableValue
        {
            get
            {
                return this._feedCostVariable == null ? double.NaN : this._feedCostVariable.VariableValue(this._solver);
            }
        }

        /// <summary>
        /// Multiplied by PenaltyConstraintValue alone, whereas Build weights this variable in the
        /// objective by PenaltyConstraintValue divided by CostScaling. For example, a solved value
        /// of 2 with a setting of 50 reads as 100.
        /// </summary>
        public double ConstraintPenaltyVariableValue
        {
            get
            {
                return this._constraintPenaltyVariable == null ? double.NaN : this._constraintPenaltyVariable.VariableValue(this._solver) * this._root.FlowsheetModel.PlantSettings.SolverLPSettings.PenaltyConstraintValue;
            }
        }

        public double ObjectiveVariableValue
        {
            get
            {
                return this._objectiveVariable == null ? double.NaN : this._objectiveVariable.VariableValue(this._solver);
            }
        }

        public double RecyclePenaltyVariableValue
        {
            get
            {
                // The remaining weighted getters multiply by the same setting that Build uses as
                // the objective weight, so they report each penalty's contribution to the
                // objective.
                return this._recyclePenaltyVariable == null ? double.NaN : this._recyclePenaltyVariable.VariableValue(this._solver) * this._root.FlowsheetModel.PlantSettings.SolverLPSettings.PenaltyRecycleValue;
            }
        }

        public double OperationalPenaltyVariableValue
        {
            get
            {
                return this._operationalPenaltyVariable == null ? double.NaN : this._operationalPenaltyVariable.VariableValue(this._solver) * this._root.FlowsheetModel.PlantSettings.SolverLPSettings.PenaltyOperationValue;
            }
        }

        public double RegressionPenaltyVariableValue
        {
            get
            {
                return this._regressionPenaltyVariable == null ? double.NaN : this._regressionPenaltyVariable.VariableValue(this._solver) * this._root.FlowsheetModel.PlantSettings.SolverLPSettings.PenaltyRegressionValue;
            }
        }

        public double SplitPenaltyVariableValue
        {
            get
            {
                return this._splitPenaltyVariable == null ? double.NaN : this._splitPenaltyVariable.VariableValue(this._solver) * this._root.FlowsheetModel.PlantSettings.SolverLPSettings.PenaltySplitValue;
            }
        }

        public double LoadBalanceControlPenaltyVariableValue
        {
            get
            {
                return this._loadBalanceControlPenaltyVariable == null ? double.NaN : this._loadBalanceControlPenaltyVariable.VariableValue(this._solver) * this._root.FlowsheetModel.PlantSettings.SolverLPSettings.LoadBalanceControlPenalty;
            }
        }

        public double LoadBalanceFlowPenaltyVariableValue
        {
            get
            {
                return this._loadBalanceFlowPenaltyVariable == null ? double.NaN : this._loadBalanceFlowPenaltyVariable.VariableValue(this._solver) * this._root.FlowsheetModel.PlantSettings.SolverLPSettings.LoadBalanceFlowPenalty;
            }
        }

        public double LoadBalanceSteamHydrocarbonPenaltyVariableValue
        {
            get
            {
                return this._loadBalanceSteamHydrocarbonPenaltyVariable == null ? double.NaN : this._loadBalanceSteamHydrocarbonPenaltyVariable.VariableValue(this._solver) * this._root.FlowsheetModel.PlantSettings.SolverLPSettings.LoadBalanceSteamHydrocarbonPenalty;
            }
        }

        public double PenaltyErrorSumVariableValue
        {
            get
            {
                // Returned unweighted, because AddPenalty already put the weights into the terms
                // of the error-sum equation.
                return this._penaltyErrorSumVariable == null ? double.NaN : this._penaltyErrorSumVariable.VariableValue(this._solver);
            }
        }

        /// <summary>
        /// Gets the reaction penalty variable value.
        /// </summary>
        /// <remarks>There is no need to multiply by a constant, since penalties ate normalized to reaction scale</remarks>
        public double ReactionPenaltyVariableValue
        {
            get
            {
                return this._reactionPenaltyVariable == null ? double.NaN : this._reactionPenaltyVariable.VariableValue(this._solver);
            }
        }

        /// <summary>
        /// Gets the defibrillation penalty variable value.
        /// </summary>
        /// <remarks>There is no need to multiply by a constant, since penalties ate normalized to reaction scale</remarks>
        public double PenaltyDefibrillationSumVariableValue
        {
            get
            {
                return this._defibrillationPenaltyVariable == null ? double.NaN : this._defibrillationPenaltyVariable.VariableValue(this._solver);
            }
        }

        #endregion

		#region Internal

        /// <summary>
        /// Pre-order and recursive over Downstream. A node reachable along two paths is added once
        /// per path, since membership is not checked.
        /// </summary>
        private void AddEquipment(EquipmentNodeBase node)
        {
            this._equipment.Add(node);

            foreach (EquipmentNodeBase child in node.Downstream)
            {
                this.AddEquipment(child);
            }
        }

		/// <summary>
		/// The name is cleaned with SafeFileName and upper-cased. An empty result becomes "OP", and
		/// a result not starting with a letter gets "OP" in front, so a cleaned name "2A" becomes
		/// "OP2A".
		/// </summary>
		public static string ConvertToSafeName(string name)
		{
			name = BelneLia.Common.Library.Support.SafeFileName(name).ToUpperInvariant();

			if (name.Length == 0)
			{
				name = "OP";
			}
			else
			{
				if (!char.IsLetter(name[0]))
				{
					name =  "OP" + name;
				}
			}

			return name;
		}


		/// <summary>
		/// Gives each node a prefix built from its cleaned name. Names that clash get numbers in
		/// list order. For the names A, B, A, A, the first A becomes A1, the later ones A2 and A3,
		/// and B stays B.
		/// </summary>
		private void AssignEquationPrefix()
		{
			string[] prefixes = new string [this._equipment.Count];

			for (int i = 0; i < this._equipment.Count; ++i)
			{
				prefixes[i] = ConvertToSafeName(this._equipment[i].Name);
			}

			// The outer loop stops one short of the end because the last name has no later names
			// to compare with. An empty list skips the loop.
			for (int i = 0; i < prefixes.Length - 1; ++i)
			{
				int current = 0;

				string root = prefixes[i];

				for (int j = i + 1; j < prefixes.Length; ++j)
				{
					if (prefixes[j] == root)
					{
						// The first clash renames the earlier entry to "1" and numbering for the
						// later ones starts at 2. Renamed entries are no longer equal to the root
						// string, so later passes do not renumber them.
						if (current == 0)
						{
							prefixes[i] += "1";
							current = 1;
						}
						prefixes[j] += (++current).ToString(CultureInfo.InvariantCulture);
					}
				}
			}

			for (int i = 0; i < this._equipment.Count; ++i)
			{
 				// The trailing underscore separates the prefix from the rest of each equation and
 				// variable name that nodes build from it.
 				this._equipment[i].EquationPrefix = prefixes[i] + "_";
            }
		}

		/// <summary>
		/// Throws on a null node, then uses the node's own prefix and equation variables.
		/// </summary>
		public NlpVariable BuildMassFlowSumVariable(EquipmentNodeBase node)
		{
			if (node == null)
			{
                throw new ArgumentNullException("node");
			}

			return BuildMassFlowSumVariable(node, node.EquationPrefix, node.EquationVariables);
		}

        /// <summary>
        /// Builds the total-flow variable only once per collection. Later calls return the cached
        /// TotalFlow, so a different prefix on a later call has no effect.
        /// </summary>
        public NlpVariable BuildMassFlowSumVariable(EquipmentNodeBase node, string prefix, CompositionVariableCollection componentFlowVariables)
        {
            if (componentFlowVariables == null)
            {
                throw new ArgumentNullException("componentFlowVariables");
            }

            if (componentFlowVariables.TotalFlow == null)
            {
                componentFlowVariables.BuildTotalFlow(node, prefix, this);
            }

            return componentFlowVariables.TotalFlow;
        }


		/// <summary>
		/// Same as Build(errors, false), so no TEMP total-flow variables are added.
		/// </summary>
		public MessageType Build(EquipmentNodeErrorDelegate errors)
		{
			return this.Build(errors, false);
		}

        /// <summary>
        /// Refreshes inputs without rebuilding. Each node first runs PreBuild, then every link
        /// updates. Links that report a change have their variable's bounds pushed into an existing
        /// solver. The result is MessageType.None in every case.
        /// </summary>
        public MessageType Update(EquipmentNodeErrorDelegate errors)
        {
            MessageType result = MessageType.None;

            foreach (EquipmentNodeBase node in this._equipment)
            {
                node.PreBuild();
            }

            foreach (VariableLink link in this._variableLinks)
            {
                if (link.Update())
                {
                    if (this._solver != null)
                    {
                        this._solver.UpdateVariableBounds(link.Variable);
                    }
                }
            }

            return result;
        }

		/// <summary>
		/// Does nothing for a null variable or a zero factor. Otherwise the variable is listed in
		/// the PENALTY output collection and subtracted from the objective with the given weight.
		/// </summary>
		private void AddPenalty(double penaltyFactor, NlpVariable penaltyVariable, bool isProblem)
		{
			if (penaltyVariable == null || penaltyFactor == 0)
			{
				return;
			}

			NlpDictionary dictionary;

			if (this.Equations.Collections.ContainsKey("PENALTY"))
			{
				dictionary = this.Equations.Collections["PENALTY"];
			}
			else
			{
				dictionary = this.CreateCollection(this._root, "PENALTY", NlpDictionary.TransferDirection.Output);
			}

			dictionary.Add(penaltyVariable);

			// The objective equation holds minus OBJECTIVE, so this term gives OBJECTIVE =
			// weighted net value − Σ factor·penalty.
			this._objectiveEquation.AddTerm(-penaltyFactor, penaltyVariable);

			// Problem penalties are also summed, with the same weights, into one PENALTY_ERROR_SUM
			// equation and variable. Both are created on the first such call and reused
			// afterwards.
			if (isProblem)
			{
				NlpEquation equation;
				string name = Names.Combine("PENALTY", "ERROR", "SUM");

				if (!this.Equations.Equations.TryGetValue(name, out equation))
				{
					equation = this.CreateEquation(this._root, name, NlpEquationType.Equal, 0);
					NlpVariable variable = this.CreateVariable(this._root, name, -1E20, 1E20, 0, 1);

					equation.AddTerm(-1, variable);

					dictionary.Add(variable);

					this._penaltyErrorSumVariable = variable;
				}

				equation.AddTerm(penaltyFactor, penaltyVariable);
			}
		}


		/// <summary>
		/// Tags the new equation with its node. ReportOnSolution filters collections by this tag,
		/// and SetLimitedValue reads a variable's tag to find its node.
		/// </summary>
		public NlpEquation CreateEquation(EquipmentNodeBase node, string equationName, NlpEquationType type, double leftHandSide)
		{
			NlpEquation result = this._equationSet.CreateEquation(equationName, type, leftHandSide);
				
			result.Tag = node;

            return result;
		}

		/// <summary>
		/// The variable is tagged with its node, so SetLimitedValue and Build's tag propagation can
		/// find the owner. The overload below also sets a typical value.
		/// </summary>
		public NlpVariable CreateVariable(EquipmentNodeBase node, string variableName, double minimum, double maximum, double defaultValue)
        {
			NlpVariable result = this._equationSet.CreateVariable(variableName, minimum, maximum, defaultValue);
				
			result.Tag = node;

            return result;
        }

		public NlpVariable CreateVariable(EquipmentNodeBase node, string variableName, double minimum, double maximum, double defaultValue, double typicalValue)
		{
			NlpVariable result = this._equationSet.CreateVariable(variableName, minimum, maximum, defaultValue, typicalValue);
				
			result.Tag = node;

			return result;
		}

		/// <summary>
		/// The tag is compared by reference to the node filter in ReportOnSolution.
		/// </summary>
		public NlpDictionary CreateCollection(EquipmentNodeBase node, string name, NlpDictionary.TransferDirection direction)
        {
			NlpDictionary result = this._equationSet.CreateCollection(name, direction);
				
			result.Tag = node;

            return result;
        }

		/// <summary>
		/// Passes the torn equality and its penalty equation straight to the equation set.
		/// </summary>
		public void AddTornEquality(EquipmentNodeBase node, double factor1, NlpVariable variable1, double factor2, NlpVariable variable2, string tearName, double relativePenalty, NlpEquation penaltyEquation)
		{
			this._equationSet.AddTornEquality(factor1, variable1, factor2, variable2, tearName, relativePenalty, penaltyEquation);
		}

		/// <summary>
		/// The order matters. Prefixes come first, because nodes name their variables with them.
		/// Old per-node variables and links are cleared so nothing from a previous build is reused.
		/// The root's phases must finish before the objective reads the penalty fields, and tags
		/// must be propagated before EndBuild.
		/// </summary>
		public MessageType Build(EquipmentNodeErrorDelegate errors, bool debug)
		{
            MessageType result = MessageType.None;

            this.AssignEquationPrefix();

            foreach (EquipmentNodeBase node in this._equipment)
            {
                node.EquationVariables = null;
                node.EquationItems = null;
            }

			this._variableLinks.Clear();

			this._equationSet.BeginBuild();

			// These are made directly on the set rather than through CreateEquation, so they carry
			// no node tag. Node terms added during the phases make PRODUCT VALUE equal their sum.
			this._productValueEquation = this._equationSet.CreateEquation(Names.ProductValue, NlpEquationType.Equal, 0);
			this._productValueVariable = this._equationSet.CreateVariable(this._productValueEquation.Name, -1E20, 1E20, 1, 1);
			this._productValueEquation.AddTerm(-1, this._productValueVariable);

			this._feedCostEquation = this._equationSet.CreateEquation(Names.FeedCost, NlpEquationType.Equal, 0);
			this._feedCostVariable = this._equationSet.CreateVariable(this._feedCostEquation.Name, -1E20, 1E20, 1, 100);
			this._feedCostEquation.AddTerm(-1, this._feedCostVariable);

            // Phase 1 runs for the root's branch before phase 2 begins. Any penalty property read
            // during either phase creates that penalty, which AddPenalty then includes below.
            this._root.BuildBranchEquationsPhase1(this);

            this._root.BuildBranchEquationsPhase2(this);

            // NETT VALUE = product value − feed cost, built in one chain on a new equation and
            // variable.
            this._equationSet.CreateEquation(Names.NettValue, NlpEquationType.Equal, 0).AddTerm(-1,
                this._equationSet.CreateVariable(Names.NettValue, -1E20, 1E20, 1, 100)).AddTerm(1, this._productValueVariable).AddTerm(-1, this._feedCostVariable);

			if (this.BuildMode == EquationBuildMode.Plant)
			{
				this._objectiveVariable = this._equationSet.CreateVariable("OBJECTIVE", -1E20, 1E20, 1, 1);
				this._objectiveEquation = this._equationSet.CreateEquation(this._objectiveVariable.Name, NlpEquationType.Equal, 0);
				this._objectiveEquation.AddTerm(-1, this._objectiveVariable);
				// The net value is weighted by ValueBonus / CostScaling. For example, with
				// ValueBonus 1 and CostScaling 1000 each unit of net value adds 0.001 to
				// OBJECTIVE.
				this._objectiveEquation.AddTerm(this._root.FlowsheetModel.PlantSettings.SolverLPSettings.ValueBonus / this._root.FlowsheetModel.CostScaling,
					this._equationSet.Variables.Get(Names.NettValue));

				// Only the constraint penalty weight is divided by CostScaling. The other weights
				// are taken from the settings as they are.
				this.AddPenalty(this._root.FlowsheetModel.PlantSettings.SolverLPSettings.PenaltyConstraintValue / this._root.FlowsheetModel.CostScaling,
					this._constraintPenaltyVariable, true);
				this.AddPenalty(this._root.FlowsheetModel.PlantSettings.SolverLPSettings.PenaltyRecycleValue,
					this._recyclePenaltyVariable, true);
				this.AddPenalty(this._root.FlowsheetModel.PlantSettings.SolverLPSettings.PenaltyOperationValue,
					this._operationalPenaltyVariable, true);
				// The regression penalty is listed for reporting but is not added to the
				// objective. The PENALTY collection is created here if no earlier AddPenalty call
				// has created it.
				if (this._regressionPenaltyVariable != null)
				{
					NlpDictionary penalties;

					if (!this.Equations.Collections.TryGetValue("PENALTY", out penalties))
					{
						penalties = this.CreateCollection(this._root, "PENALTY", NlpDictionary.TransferDirection.Output);
					}

					penalties.Add(this._regressionPenaltyVariable);
				}
				this.AddPenalty(this._root.FlowsheetModel.PlantSettings.SolverLPSettings.PenaltySplitValue,
					this._splitPenaltyVariable, true);

				this.AddPenalty(this._root.FlowsheetModel.PlantSettings.SolverLPSettings.LoadBalanceControlPenalty,
					this._loadBalanceControlPenaltyVariable, true);
				this.AddPenalty(this._root.FlowsheetModel.PlantSettings.SolverLPSettings.LoadBalanceFlowPenalty,
					this._loadBalanceFlowPenaltyVariable, true);
				this.AddPenalty(this._root.FlowsheetModel.PlantSettings.SolverLPSettings.LoadBalanceSteamHydrocarbonPenalty,
					this._loadBalanceSteamHydrocarbonPenaltyVariable, true);
				// Passed with false, so defibrillation affects the objective but is kept out of
				// the error sum.
				this.AddPenalty(this._root.FlowsheetModel.PlantSettings.SolverLPSettings.PenaltyDefibrillationValue,
					this._defibrillationPenaltyVariable, false);

				// The single objective row holds only the OBJECTIVE variable. All other terms
				// reach it through the OBJECTIVE equation above.
				this._equationSet.CreateEquation("OBJ", NlpEquationType.Objective, 0).AddTerm(1, this._objectiveVariable);
			}

			if (debug)
			{
				// Walks every node of the flowsheet model, not just this bank's list. Nodes that
				// have equation variables but no total flow get a TEMP-prefixed total to show in
				// reports.
				foreach (EquipmentNodeBase node in this._root.FlowsheetModel)
				{
					if (node.EquationVariables != null && node.EquationVariables.TotalFlow == null)
					{
						node.EquationVariables.BuildTotalFlow(node, Names.Combine(node.EquationPrefix, "TEMP"), this);
					}
				}
			}

			// propagate variable tags to their soft limit items....
			foreach (NlpVariable v in this._equationSet.Variables.Values)
			{
				if (v.SoftMaximum != null)
				{
					foreach (NlpBase b in v.SoftMaximum.Values)
					{
						b.Tag = v.Tag;
					}
				}

				if (v.SoftMinimum != null)
				{
					foreach (NlpBase b in v.SoftMinimum.Values)
					{
						b.Tag = v.Tag;
					}
				}

				if (v.SoftEquations != null)
				{
					foreach (NlpBase b in v.SoftEquations.Values)
					{
						b.Tag = v.Tag;
					}
				}
			}

			// free up hard input variables....
			foreach (NlpDictionary collection in this._equationSet.Collections.Values)
			{
				if (collection.Direction == NlpDictionary.TransferDirection.Input)
				{
                    foreach (NlpVariable v in collection.Values)
                    {
                        if (v.Type == NlpVariableType.Hard)
                        {
                            v.Type = NlpVariableType.Free;
                        }
                    }
				}
			}

            this._equationSet.EndBuild();

            return result;
		}

        /// <summary>
        /// Pins every variable in every Input collection by setting both bounds to its default. For
        /// example, a default of 12.5 gives minimum and maximum both 12.5.
        /// </summary>
        public void FixInputVariables()
        {
            if (this._equationSet != null)
            {
				foreach (NlpDictionary collection in this._equationSet.Collections.Values)
				{
                    if (collection.Direction == NlpDictionary.TransferDirection.Input)
                    {
                        foreach (NlpVariable v in collection.Values)
                        {
                            NlpVariable value = v;

                            // The chained assignment sets Minimum to Default first and then copies
                            // that value into Maximum.
                            value.Maximum  = value.Minimum = value.Default;
                        }
                    }

                }
            }
        }

		/// <summary>
		/// Shows the report without saving it. Footer is on and no message list is passed.
		/// </summary>
		public void ReportForOrion()
		{
			this.ReportOnXslpVariablesEquations(null, null, true);
		}

		/// <summary>
		/// Writes three sections, variables, equations and compositions, plus an optional messages
		/// section. It shows the report when fileName is null or empty and saves it otherwise.
		/// </summary>
		public void ReportOnXslpVariablesEquations(string fileName, IList<string>errors, bool includeFooter)
		{
			Report report = new Report();
			report.IncludeFooter = includeFooter;

			report.DocumentBegin(Properties.Resources.EquationReport);

            report.SectionBegin(Properties.Resources.Variables);

			report.XmlWriter.WriteStartElement("table");

			report.XmlWriter.WriteStartElement("tr");
			report.XmlWriter.WriteAttributeString("valign", "top");

			bool hadTable = false;
			int variableIndex = 0;
			int countVarsPerElement = errors == null ? 0 : errors.Count;
            // The number of rows per column for three side-by-side tables. For 10 variables this
            // gives ceil(10/3) = 4, so the columns hold 4, 4 and 2. With no variables the loop
            // never runs, so the modulo by zero below is never reached.
            int totalTableCell = (int)Math.Ceiling(((decimal)this._equationSet.Variables.Count) / _reportVariableColumns);
			foreach (NlpVariable variable in this._equationSet.Variables.Values)
			{
				if (!hadTable)
				{
					report.XmlWriter.WriteStartElement("td");
					report.XmlWriter.WriteAttributeString("width", 33.ToString(CultureInfo.InvariantCulture) + "%");
					report.TableBegin();
					hadTable = true;
				}

				report.RowBegin();

				// Each variable's ToString is split on tabs, and the last token is left out of the
				// row.
				string [] tokens = variable.ToString().Split('\t');

				for (int t = 0; t < tokens.Length - 1; ++t)
				{
					report.Cell(tokens[t]);
				}

				report.RowEnd();

				// Closes the current cell's table once it holds totalTableCell rows. The next
				// variable then opens a new cell.
				if (++variableIndex % totalTableCell == 0)
				{
					hadTable = false;

					report.TableEnd();

					report.XmlWriter.WriteEndElement();
				}
			}

			// Closes a partly filled last column.
			if (hadTable)
			{
				report.TableEnd();

				report.XmlWriter.WriteEndElement();
			}
			// These two closes end the row and the outer table opened before the loop.
			report.XmlWriter.WriteEndElement();

			report.XmlWriter.WriteEndElement();

			report.SectionEnd();

			report.SectionBegin(Properties.Resources.Equations);

			report.TableBegin();

			foreach (NlpEquation equation in this._equationSet.Equations.Values)
			{
				report.RowBegin();

				string [] tokens = equation.ToString().Split('\t');

				for (int t = 0; t < tokens.Length - 1; ++t)
				{
					report.Cell(tokens[t]);
				}

				report.RowEnd();
			}

			report.TableEnd();

			report.SectionEnd();

            report.SectionBegin(Properties.Resources.Compositions);

            // Equipment is shown in blocks of ten columns, separated by breaks. For 23 nodes the
            // blocks are 0–9, 10–19 and 20–22.
            for (int eq = 0; eq < _equipment.Count; eq += _reportCompositionColumns)
            {
                int endEq = Math.Min(eq + _reportCompositionColumns, _equipment.Count);
                if (eq > 0)
                {
                    report.Break();
                }
                report.TableBegin();

                report.RowBegin();

                for (int i = eq; i < endEq; ++i)
                {
                    report.Cell(this._equipment[i].Name);
                }

                report.RowEnd();

                // One row per component. A dash marks a node without that variable.
                for (int c = 0; c < CompositionDataCollection.Components.Count; ++c)
                {
                    report.RowBegin();

                    for (int i = eq; i < endEq; ++i)
                    {
                        if (this._equipment[i].EquationVariables == null || this._equipment[i].EquationVariables[c] == null)
                        {
                            report.Cell("-");
                        }
                        else
                        {
                            report.XmlWriter.WriteStartElement("td");
                            report.XmlWriter.WriteAttributeString("class", "dataTableCellSmall");
                            // A name is bold when the node has its own variable object, meaning it
                            // has no upstream variables or differs from upstream. It is plain when
                            // the same variable object is passed through from upstream.
                            if (this._equipment[i].Upstream == null
                                || this._equipment[i].Upstream.EquationVariables == null
                                || this._equipment[i].EquationVariables[c] != this._equipment[i].Upstream.EquationVariables[c])
                            {
                                report.XmlWriter.WriteElementString("b", this._equipment[i].EquationVariables[c].Name);
                            }
                            else
                            {
                                report.Text(this._equipment[i].EquationVariables[c].Name);
                            }
                            report.XmlWriter.WriteEndElement();
                        }
                    }

                    report.RowEnd();
                }

                // The last row applies the same bold rule to the total-flow variable.
                report.RowBegin();

                for (int i = eq; i < endEq; ++i)
                {
                    if (this._equipment[i].EquationVariables == null || this._equipment[i].EquationVariables.TotalFlow == null)
                    {
                        report.Cell("-");
                    }
                    else
                    {
                        report.XmlWriter.WriteStartElement("td");
                        report.XmlWriter.WriteAttributeString("class", "dataTableCellSmall");
                        if (this._equipment[i].Upstream == null
                            || this._equipment[i].Upstream.EquationVariables == null
                            || this._equipment[i].EquationVariables.TotalFlow != this._equipment[i].Upstream.EquationVariables.TotalFlow)
                        {
                            report.XmlWriter.WriteElementString("b", this._equipment[i].EquationVariables.TotalFlow.Name);
                        }
                        else
                        {
                            report.Text(this._equipment[i].EquationVariables.TotalFlow.Name);
                        }
                        report.XmlWriter.WriteEndElement();
                    }
                }

                report.RowEnd();

                report.TableEnd();
            }

            report.SectionEnd();

			if (errors != null && errors.Count > countVarsPerElement)
			{
                report.SectionBegin(Properties.Resources.Messages);
                report.ParaBegin();

				for (int i = countVarsPerElement; i < errors.Count; ++i)
				{
                    report.Text(errors[i]);
                    report.Break();
                }

                report.ParaEnd();
                report.SectionEnd();
			}

			report.DocumentEnd();

            if (string.IsNullOrEmpty(fileName))
            {
                report.Show();
            }
            else
            {
                report.Save(fileName);
            }
        }

        public void ReportOnSolution()
        {
            this.ReportOnSolution(null, null, true, null);
        }

        /// <summary>
        /// When an error list is given, it first adds a message for every variable in an Input
        /// collection with no entry in the variable links. Only collections whose tag is the filter
        /// node are checked, or all of them without a filter. The report itself is then delegated.
        /// </summary>
        public void ReportOnSolution(string fileName, IList<string> errors, bool includeFooter, EquipmentNodeBase nodeFilter, params string[] additional)
        {
			if (errors != null)
			{
				// check collections 
				foreach (NlpDictionary collection in this._equationSet.Collections.Values)
				{
					if (nodeFilter == null || nodeFilter == collection.Tag)
					{
						if (collection.Direction == NlpDictionary.TransferDirection.Input)
						{
							foreach (NlpVariable variable in collection.Values)
							{
								if (!this._variableLinks.Contains(variable))
								{
									errors.Add(string.Format(CultureInfo.CurrentCulture, Properties.Resources.CollectionVariableNotAssociatedWithADatum, collection.Name, variable.Name));
								}
							}
						}
					}
				}
			}

            // The title is the node's name and description when filtered, and the generic solution
            // title otherwise.
            EquationCheck.ReportOnSolution(nodeFilter == null ? Properties.Resources.Solution : nodeFilter.Name + " : " + nodeFilter.Description, fileName, this._equationSet, errors, includeFooter, nodeFilter, this._solver, additional);
        }

		/// <summary>
		/// Needs an existing solver, because it does not call EnsureSolver.
		/// </summary>
		public void ReportAlgebraicEquations(string fileName)
		{
			this._solver.RenderAlgebraic(fileName);
		}

		/// <summary>
		/// The solver renders its algebraic form into a temporary file, and the file's lines are
		/// copied into one preformatted block. The file is deleted in the finally block even when
		/// rendering fails, and in that case the report is not shown.
		/// </summary>
		public void ReportEquations()
		{
			string tempFile = Path.GetTempFileName();
			Report report = new Report();

			report.DocumentBegin(Properties.Resources.Equations);

			try
			{
				this.ReportAlgebraicEquations(tempFile);

				string [] lines = File.ReadAllLines(tempFile);

                report.XmlWriter.WriteStartElement("pre");

				foreach (string line in lines)
				{
                    report.XmlWriter.WriteString(line + "\r\n");
				}

                report.XmlWriter.WriteEndElement();
			}
			finally
			{
				File.Delete(tempFile);
			}

			report.DocumentEnd();
			report.Show();
		}

		public void ReportSquare(string title, IList<string> errors)
		{
			EquationCheck.ReportSquare(title, this.Equations, errors);
		}
        #endregion

		#region Private Methods

		/// <summary>
		/// Pre-order over Downstream starting at the given node. From the root this reaches only
		/// nodes that are downstream of it.
		/// </summary>
		private void GetSolvedValues(EquipmentNodeBase node)
		{
			node.GetSolvedValues(this);
            foreach (EquipmentNodeBase child in node.Downstream)
            {
                this.GetSolvedValues(child);
            }
		}

		/// <summary>
		/// Creates the solver only if none exists. An existing solver is reused, so equations built
		/// after it was created appear only after Solve or ReleaseSolverEquations. SaveMpsFile
		/// works the same way.
		/// </summary>
		public void SaveXslpFile(string fileName)
		{
			this.EnsureSolver();

			this._solver.SaveXslpFile(fileName);
		}

		public void SaveMpsFile(string fileName)
		{
			this.EnsureSolver();

			this._solver.SaveMpsFile(fileName);
		}

		/// <summary>
		/// The solver is named after the plant resource and the root name. It gets a copy of every
		/// plant solver setting, and the equation set is scaled (with the PIMS flag) before the
		/// solver is built from it.
		/// </summary>
		private void EnsureSolver()
		{
			if (this._solver == null)
			{
				this._solver = new XlpSolver(Properties.Resources.EthylenePlant + "-" + this._root.Name);

				if (this.Debug)
				{
					XlpConnector.SetDebugFile(DBSupport.TemporaryFile("ATXnlpAdaptor.log"));
				}

				SolverXslpSettings settings = this._root.FlowsheetModel.PlantSettings.SolverSettings;

				foreach(string key in settings.Keys)
				{
					this.Solver.Settings.Add(key, settings[key]);
				}

				this._equationSet.SetScale(ScalingMode.Physical, this.BuildMode == EquationBuildMode.PIMS, ScalingMode.Physical);

				this.Solver.Build(this._equationSet, null);
			}
		}
		#endregion Private Methods

		#region Solution Methods

		/// <summary>
		/// Always disposes any old solver first, so each solve builds from the current equation
		/// set. The dump in the finally block runs in debug mode even if solving throws.
		/// </summary>
		public MessageType Solve(EquipmentNodeErrorDelegate errors)
		{
			MessageType result = MessageType.None;
			if (this._solver != null)
			{
                this._solver.Dispose();
                this._solver = null;
            }

			try
			{
				this.EnsureSolver();

				result = EquipmentNodeBase.CombineErrors(result, this.ProcessSolve(errors, this.Solver.Solve()));
			}
			finally
			{
				if (this.Debug && this._log != null)
				{
					EquationCheck.Dump(this._log, this._equationSet, this._solver);
				}
			}

			return result;
		}

		/// <summary>
		/// A non-empty message for the solver's return code counts as a failure. It is logged,
		/// passed to the callback with a null third argument, and turned into an Error result.
		/// Solved values are copied back into the nodes in either case.
		/// </summary>
		private MessageType ProcessSolve(EquipmentNodeErrorDelegate errors, int errorNumber)
		{
			MessageType result = MessageType.None;

			string error = XlpSolver.ErrorMessage(errorNumber);

			if (!string.IsNullOrEmpty(error))
			{
				if (this._log != null)
				{
					this._log.Log(MessageType.Error, error);
				}

				if (errors != null)
				{
					errors(MessageType.Error, error, null);
				}

				result = EquipmentNodeBase.CombineErrors(result, MessageType.Error);
			}

			this.GetSolvedValues(this._root);

			return result;
		}

		/// <summary>
		/// Reuses the current solver without rebuilding, so Solve must have run first. Without a
		/// solver, Solver is null here.
		/// </summary>
		public MessageType ReSolve(EquipmentNodeErrorDelegate errors)
		{
			return this.ProcessSolve(errors, this.Solver.ReSolve());
		}

		public void ReleaseSolverEquations()
		{
			if (this._solver != null)
			{
                this._solver.Dispose();
                this._solver = null;
            }
		}

		/// <summary>
		/// Currently does the same as ReleaseSolverEquations.
		/// </summary>
		public void ReleaseSolverAll()
		{
			this.ReleaseSolverEquations();
		}

		public void GenerateLumpedOutputs(EquipmentNodeBase node)
        {
            this.GenerateLumpedOutputs(node, "");
		}

        /// <summary>
        /// Creates an Output collection named from the prefix, LUMP, the suffix and OUT. PIMS mode
        /// publishes mass percentages per lumping component and then returns. Plant mode publishes
        /// the node's own component flow variables and its total flow.
        /// </summary>
        public void GenerateLumpedOutputs(EquipmentNodeBase node, string suffix)
        {
			NlpDictionary collection = this.CreateCollection(node, Names.Combine(node.EquationPrefix, "LUMP", suffix, "OUT"), NlpDictionary.TransferDirection.Output);

			if (this.BuildMode == EquationBuildMode.PIMS)
			{
				// In PIMS mode the total flow is copied into an output variable with the same
				// bounds, default and typical value.
				NlpVariable total = this.BuildMassFlowSumVariable(node, Names.Combine(node.EquationPrefix, suffix),  node.EquationVariables);

				NlpVariable flow = this.CreateVariable(node, Names.Combine(node.EquationPrefix, Names.TotalFlow, suffix, "OUT"), total.Minimum, total.Maximum, total.Default, total.Typical);

				this.CreateEquation(node, flow.Name, NlpEquationType.Equal, 0).AddTerm(-1, flow).AddTerm(1,  total);
			
				collection.Add(flow);

				// The equation scale·total = 100 makes scale the factor that turns flows into
				// percentages. Its default, 100 divided by the node's calculated feed rate,
				// matches that.
				NlpVariable scale = this.CreateVariable(node, Names.Combine(node.EquationPrefix, suffix, "SCALE"), 0, 1E20, 100 / node.CalculatedCurrentFeedFlowRate, 100);

				this.CreateEquation(node, scale.Name, NlpEquationType.Equal, 100).AddTerm(1, scale, total);

				// The calculated flows are used only for defaults. total2 is their sum, so a lump
				// whose present children total 5 out of 50 starts at 10 percent.
				MassFlowCollection flows = node.CalculatedCurrentFullMassComposition;

				double total2 = 0;

				for (int i = 0; i < CompositionDataCollection.Components.Count; ++i)
				{
					total2 += flows[i];
				}

				ComponentList list = BelneLia.Ethylene.Common.ComponentList.LumpingList;

				for (int i = 0; i < list.Components.Count; ++i)
				{
					double total3 = 0;
					double totalMixedMassSum = 0;
					double short1;
					double mwmin;
					double mwmax;

					ComponentEntry child = list.Components[i];

					NlpVariable variable;
					NlpEquation equation;

					string name;

					if (child.IsALump)
					{
						// CompositionIndex is one-based, hence the −1. Children whose variable is
						// null in this node add nothing, and a lump with no present child is
						// skipped entirely.
						mwmin = mwmax = short1 = child.ChildComponents[0].MolecularWeight;

						bool found = false;

						foreach (ComponentEntry childs in child.ChildComponents)
						{
							if (node.EquationVariables [childs.CompositionIndex - 1] != null) // check in node (to eliminate references to extinct besedes)
							{
								found = true;

								total3 += flows[childs.CompositionIndex - 1];
								totalMixedMassSum += flows[childs.CompositionIndex - 1] / childs.MolecularWeight;

								mwmin = Math.Min(mwmin, childs.MolecularWeight);
								mwmax = Math.Max(mwmax, childs.MolecularWeight);
							}
						}

						if (!found)
						{
							continue;
						}
					}
					else
					{
						if (node.EquationVariables [child.CompositionIndex - 1] == null)
						{
							continue;
						}

						total3 = flows[child.CompositionIndex - 1];

 						mwmin = mwmax = child.MolecularWeight;
					}

					// Output percentages may range from −5 to 110 around the nominal 0–100. Each
					// equals scale times the component flow, or times a lump sum.
					variable = this.CreateVariable(node, Names.Combine(node.EquationPrefix, child.Component.ToUpperInvariant(), suffix, "OUT"), -5, 110, 100 * total3 / total2, 10);

					collection.Add(variable);

					equation = this.CreateEquation(node, variable.Name, NlpEquationType.Equal, 0);

					equation.AddTerm(-1, variable);

					name = Names.Combine(node.EquationPrefix, child.ShortName.ToUpperInvariant());

					if (!child.IsALump)
					{
						equation.AddTerm(1, scale, node.EquationVariables[child.CompositionIndex - 1]);
					}
					else if (child.ChildComponents.Count == 1)
					{
						ComponentEntry child2 = child.ChildComponents[0];

						equation.AddTerm(1, scale, node.EquationVariables[child2.CompositionIndex - 1]);
					}
					else
					{
						// A lump with several children gets an extra sum variable, equal to the
						// flows of its children present in the node. The percentage then uses
						// scale times that sum.
						NlpVariable totalm = this.CreateVariable(node, Names.Combine(suffix, "LUMP", name, "SUM"), -1, 500, total3, 1);
						NlpEquation equationm = this.CreateEquation(node, totalm.Name, NlpEquationType.Equal, 0);
						equationm.AddTerm(-1, totalm);
						equation.AddTerm(1, scale, totalm);

						foreach (ComponentEntry childs in child.ChildComponents)
						{
							if (node.EquationVariables[childs.CompositionIndex - 1] != null)
							{
								equationm.AddTerm(1, node.EquationVariables[childs.CompositionIndex - 1]);
							}
						}
					}
				}

				return;
			}

			// In Plant mode the total-flow variable is built first so it exists for reports and
			// later steps, and each non-null component flow is listed directly.
			this.BuildMassFlowSumVariable(node, Names.Combine(node.EquationPrefix, suffix), node.EquationVariables);

            for(int c = 0; c < CompositionDataCollection.Components.Count; ++c)
            {
                if (node.EquationVariables[c] != null)
                {
                    collection.Add(node.EquationVariables[c]);
                }
            }
		}

        /// <summary>
        /// Plant mode hands off to GenerateFullInputs, so the rest runs only in PIMS mode. A null
        /// prefix falls back to the node's own prefix.
        /// </summary>
        public NlpVariable GenerateLumpedInputs(EquipmentNodeBase node, string equationPrefix, CompositionVariableCollection flows, CompositionFractionListDatum fixedValues, DoubleScalarDatum totalFlow, double carbonContentThreshold)
        {
			if (this.BuildMode == EquationBuildMode.Plant)
			{
				return this.GenerateFullInputs(node, equationPrefix, flows, fixedValues, totalFlow, carbonContentThreshold);
			}

            if (equationPrefix == null)
            {
                equationPrefix = node.EquationPrefix;
            }

            ComponentList list = BelneLia.Ethylene.Common.ComponentList.LumpingList;

            // An unknown or missing total flow defaults to 1. The typical value is also kept
            // positive: a total of 0 or less gives a typical value of 1.
            double total = totalFlow == null || totalFlow.HasCurrentState(DatumState.Unknown) ? 1 : totalFlow.CurrentValue;
            double totalx =  total > 0 ? total : 1;
            NlpDictionary collection = this.CreateCollection(node, Names.Combine(equationPrefix, "LUMP", "IN"), NlpDictionary.TransferDirection.Input);

            NlpVariable totalInput = this.CreateVariable(node, Names.Combine(equationPrefix, Names.TotalFlow, "IN"), -1, 500, total, totalx);
            // The sum of the percentage inputs. The scale equation makes scale·sum equal the total
            // input, so scale converts percentages into flows.
            NlpVariable totalEntry = this.CreateVariable(node, Names.Combine(equationPrefix, "SUM"), -1E20, 1E20, 100, 100);
            NlpEquation totalEquation = this.CreateEquation(node, totalEntry.Name, NlpEquationType.Equal, 0);
            totalEquation.AddTerm(-1, totalEntry);

            NlpVariable scale = this.CreateVariable(node, Names.Combine(equationPrefix, "SCALE"), 0, 1E20, 0.01, 0.01);
            NlpEquation scaleEquation = this.CreateEquation(node, scale.Name, NlpEquationType.Equal, 0);
            scaleEquation.AddTerm(-1, scale, totalEntry);
            scaleEquation.AddTerm(1, totalInput);

            for (int i = 0; i < list.Components.Count; ++i)
            {
                ComponentEntry child = list.Components[i];

                double percent;
                NlpVariable variable;

                // A threshold of zero or less turns filtering off. Otherwise a single component at
                // or above the threshold is skipped, and so is a lump with any child at or above
                // it.
                if (carbonContentThreshold > 0)
                {
                    if (child.IsALump)
                    {
                        bool good = true;

                        foreach(ComponentEntry childs in child.ChildComponents)
                        {
                            if (childs.CarbonContent >= carbonContentThreshold)
                            {
                                good = false;
                                break;
                            }
                        }
						if (!good)
                        {
                            continue;
                        }
                    }
                    else if (child.CarbonContent >= carbonContentThreshold)
                    {
                        continue;
                    }
                }

                percent = 0;

                // With fixed values, a lump's percentage is the sum of its children's fractions.
                // For example, 0.2 and 0.05 give a default of 25.
                if (fixedValues != null)
                {
                    if (child.IsALump)
                    {
                        foreach(ComponentEntry childs in child.ChildComponents)
                        {
                            percent += fixedValues.CurrentValue[childs.CompositionIndex - 1];
                        }
                    }
                    else
                    {
                        percent += fixedValues.CurrentValue[child.CompositionIndex - 1];
                    }
                }

                // This method only reaches here in PIMS mode, so the bounds are always −5 and 110.
                // Only the default follows the fixed values.
                variable = this.CreateVariable(node, Names.Combine(equationPrefix, child.Component.ToUpperInvariant(), "IN"),
                    fixedValues == null || this.BuildMode == EquationBuildMode.PIMS ? -5 : 100 * percent,
                    fixedValues == null || this.BuildMode == EquationBuildMode.PIMS ? 110 : 100 * percent,
                    fixedValues == null ? 0 : 100 * percent, 1);

                collection.Add(variable);

                totalEquation.AddTerm(1, variable);

                // A lump's percentage is split among its children in proportion to
                // ComponentFraction. Fractions 0.3 and 0.1 give p = 0.4 and shares of 0.75 and
                // 0.25. Children with a zero fraction get no flow variable, and their entry in
                // flows is left unchanged.
                if (child.IsALump)
                {
                    double p = 0;

                    foreach(ComponentEntry childs in child.ChildComponents)
                    {
                        p += childs.ComponentFraction;
                    }

                    foreach(ComponentEntry childs in child.ChildComponents)
                    {
                        if (childs.ComponentFraction > 0)
                        {
						NlpVariable variablex = this.CreateVariable(node, Names.Combine(equationPrefix, CompositionDataCollection.Components[childs.CompositionIndex - 1].Component.ToUpperInvariant()),
                            -1, 500, totalFlow != null ? totalFlow.CurrentValue / CompositionDataCollection.Components.Count : 0, 1);

							NlpEquation equationx = this.CreateEquation(node, variablex.Name, NlpEquationType.Equal, 0);
							equationx.AddTerm(-1, variablex);
							equationx.AddTerm(childs.ComponentFraction / p, variable, scale);

							flows[childs.CompositionIndex - 1] = variablex;
                        }
                    }
                }
            else
            {
						// A plain component's flow is its percentage input times scale.
						NlpVariable variablex = this.CreateVariable(node, Names.Combine(equationPrefix, CompositionDataCollection.Components[child.CompositionIndex - 1].Component.ToUpperInvariant()),
							-1, 500, totalFlow != null ?  totalFlow.CurrentValue / CompositionDataCollection.Components.Count : 0, 1);

						NlpEquation equationx = this.CreateEquation(node, variablex.Name, NlpEquationType.Equal, 0);
						equationx.AddTerm(-1, variablex);
						equationx.AddTerm(1, variable, scale);

						flows[child.CompositionIndex - 1] = variablex;
                }
            }

            // The total input is added to the collection after all percentage inputs and is
            // returned as the caller's handle.
            collection.Add(totalInput);

            return totalInput;
        }

        /// <summary>
        /// Creates one percentage input per component not filtered by carbon content, and a flow
        /// variable derived from it. The flow variable is stored in flows at the same index.
        /// Filtered components leave their flows entry untouched.
        /// </summary>
        public NlpVariable GenerateFullInputs(EquipmentNodeBase node, string equationPrefix, CompositionVariableCollection flows, CompositionFractionListDatum fixedValues, DoubleScalarDatum totalFlow, double carbonContentThreshold)
        {
            if (equationPrefix == null)
            {
                equationPrefix = node.EquationPrefix;
            }

			double total = totalFlow == null || totalFlow.HasCurrentState(DatumState.Unknown) ? 1 : totalFlow.CurrentValue;
			double totalx = total > 0 ? total : 1;

			// totalInput is added first, so it leads the Input collection.
			NlpDictionary collection = this.CreateCollection(node, Names.Combine(equationPrefix, "IN"), NlpDictionary.TransferDirection.Input);

			NlpVariable totalInput = this.CreateVariable(node, Names.Combine(equationPrefix, Names.TotalFlow, "IN"), -1, 500, total, totalx);
			collection.Add(totalInput);


			NlpVariable totalEntry = null;
			NlpEquation totalEquation = null;
			NlpVariable scale = null;

			// Only PIMS mode builds the sum-and-scale pair, where scale·sum equals the total
			// input. In Plant mode these three stay null and are not used.
			if (this.BuildMode == EquationBuildMode.PIMS)
			{
				totalEntry = this.CreateVariable(node, Names.Combine(equationPrefix, "SUM", "IN"), -1E20, 1E20, 100, 100);
				scale = this.CreateVariable(node, Names.Combine(equationPrefix, "SCALE"), 0, 1E20, (totalFlow != null ? totalFlow.CurrentValue : 1) / 100, 0.01);
				totalEquation = this.CreateEquation(node, totalEntry.Name, NlpEquationType.Equal, 0);
				totalEquation.AddTerm(-1, totalEntry);

				NlpEquation scaleEquation = this.CreateEquation(node, scale.Name, NlpEquationType.Equal, 0);
				scaleEquation.AddTerm(-1, scale, totalEntry);
				scaleEquation.AddTerm(1, totalInput);
			}
			
			CompositionFraction list = fixedValues == null ? null : fixedValues.CurrentList;

			for (int i = 0; i < CompositionDataCollection.Components.Count; ++i)
			{
				if (!(carbonContentThreshold > 0 && CompositionDataCollection.Components[i].CarbonContent >= carbonContentThreshold))
				{
					// In Plant mode with fixed values both bounds are 100·fraction, which pins the
					// input. For example, a fraction 0.25 is pinned at 25. Otherwise the bounds
					// are −5 to 110.
					NlpVariable variable = this.CreateVariable(node, Names.Combine(equationPrefix, CompositionDataCollection.Components[i].Component.ToUpperInvariant(), "IN"),
						list == null || this.BuildMode == EquationBuildMode.PIMS ? -5 : 100 * list[i], list == null || this.BuildMode == EquationBuildMode.PIMS ? 110 : 100 * list[i],
						list == null ? 0 : 100 * list[i], 10);

					// Links the input to element i of the fixed-value datum, so Update can refresh
					// it.
					this.LinkAdd(variable, fixedValues, i);

					collection.Add(variable);

					if (this.BuildMode == EquationBuildMode.PIMS)
					{
						totalEquation.AddTerm(1, variable);
					}

					double def;
				
					// The flow default is the fraction of the total, or an even split of the total
					// over all components when no fixed values are given.
					if (fixedValues != null)
					{
						def = list[i] * total;
					}
					else
					{
						def = total / CompositionDataCollection.Components.Count;
					}

					flows[i] = this.CreateVariable(node, Names.Combine(equationPrefix, CompositionDataCollection.Components[i].Component.ToUpperInvariant()), -1, 500, def, 1);

					NlpEquation equation = this.CreateEquation(node, flows[i].Name, NlpEquationType.Equal, 0);
					equation.AddTerm(-1, flows[i]);

					if (this.BuildMode == EquationBuildMode.PIMS)
					{
						equation.AddTerm(1, scale, variable);
					}
					else
					{
						// The Plant flow is 0.01 × total input × percentage. For example, a total
						// of 40 with 25 percent gives a flow of 10.
						equation.AddTerm(0.01, totalInput, variable);
					}
				}
			}

            return totalInput;
        }

		/// <summary>
		/// Sets hard bounds and then adds either soft penalised limits or hard limit equations. A
		/// missing penalty equation widens its limits to ±1E20, so they have no effect. With a
		/// collection, each limit becomes a pinned input variable that can be changed through that
		/// collection.
		/// </summary>
		public void SetLimitedValue(NlpVariable variable, NlpDictionary collection,
			double actualMinimum, double actualMaximum, double defaultValue,
			double operationMinimum, double operationMaximum, NlpEquation operationPenalty,
			double regressionMinimum, double regressionMaximum, NlpEquation regressionPenalty,
			bool softLimits)
		{
			if (variable == null)
			{
				throw new ArgumentNullException("variable");
			}

			// The owning node comes from the variable's tag. New limit variables and equations are
			// tagged with it, and it is null for untagged variables.
			EquipmentNodeBase node = variable.Tag as EquipmentNodeBase;

			if (operationPenalty == null)
			{
				operationMaximum = 1E20;
				operationMinimum = -1E20;
			}

			if (regressionPenalty == null)
			{
                regressionMaximum = 1E20;
				regressionMinimum = -1E20;
			}

			// sort out hard limits first...
			variable.Maximum = actualMaximum;
			variable.Minimum = actualMinimum;
			variable.Default = defaultValue;

            if (softLimits)
            {
				if (operationPenalty != null)
				{
					// The deviation is divided by this span. For operation limits 10 to 30 the
					// span is 20, so the weight is 1/20. An empty span falls back to the finite
					// hard range, then to the operation maximum, then to the smaller of the two
					// maxima.
					double scale = operationMaximum - operationMinimum;

					if (scale <= 0 && actualMinimum > -1E20 && actualMaximum < 1E20)
					{
						scale = actualMaximum - actualMinimum;
					}

					if (scale <= 0  && operationMaximum < 1E20)
					{
						scale = operationMaximum;
					}

					if (scale <= 0)
					{
						scale = Math.Min(actualMaximum, operationMaximum);
					}

					// sort out max...
					if (operationMaximum < actualMaximum)
					{
						if (collection != null)
						{
							NlpVariable max1 = this.CreateVariable(node, Names.Combine(variable.Name, "MAX", "IN"), 
								operationMaximum, operationMaximum, operationMaximum, variable.Typical);
							collection.Add(max1);
							variable.AddMaximum(max1, 1 / scale, Maths.Nlp.PenaltyDeviation.Subtract, operationPenalty, LPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
						}
						else
						{
							variable.AddMaximum(operationMaximum, 1 / scale, Maths.Nlp.PenaltyDeviation.Subtract, operationPenalty, LPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
						}
					}

					if (operationMinimum > actualMinimum)
					{
						if (collection != null)
						{
							NlpVariable min1 = this.CreateVariable(node, Names.Combine(variable.Name, "MIN", "IN"), 
								operationMinimum, operationMinimum, operationMinimum, variable.Typical);
							collection.Add(min1);
							variable.AddMinimum(min1, 1 / scale, Maths.Nlp.PenaltyDeviation.Subtract, operationPenalty, LPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
						}
						else
						{
							variable.AddMinimum(operationMinimum, 1 / scale, Maths.Nlp.PenaltyDeviation.Subtract, operationPenalty, LPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
						}
					}
				}

				// Regression limits also need UseRegressionLimitPenalty. Their span is found by
				// the same fallbacks as the operation span.
				if (regressionPenalty != null && LPSettings.UseRegressionLimitPenalty)
				{
					double scale = regressionMaximum - regressionMinimum;

					if (scale <= 0 && actualMinimum > -1E20 && actualMaximum < 1E20)
					{
						scale = actualMaximum - actualMinimum;
					}

					if (scale <= 0  && regressionMaximum < 1E20)
					{
						scale = regressionMaximum;
					}

					if (scale <= 0)
					{
						scale = Math.Min(actualMaximum, regressionMaximum);
					}

					// sort out max...
					if (regressionMaximum < actualMaximum)
					{
						// The soft maximum uses the larger of the operation and regression maxima,
						// and the soft minimum below uses the smaller minimum. With an operation
						// maximum of 80 and a regression maximum of 90, the limit is 90.
						variable.AddMaximum(Math.Max(operationMaximum, regressionMaximum), 1 / scale, Maths.Nlp.PenaltyDeviation.Subtract, regressionPenalty, LPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
					}

					if (regressionMinimum > actualMinimum)
					{
						variable.AddMinimum(Math.Min(operationMinimum, regressionMinimum), 1 / scale, Maths.Nlp.PenaltyDeviation.Subtract, regressionPenalty, LPSettings.UsePenaltySquared ? PenaltyMode.Squared : PenaltyMode.Linear);
					}
				}
		}
		else
		{
				// Without soft limits, only positive operation limits become hard equations. A
				// minimum is clamped up to the hard minimum, so a minimum of 0 or below adds
				// nothing.
				if (operationMinimum > 0)
				{
					double min = Math.Max(actualMinimum, operationMinimum);

					if (collection != null)
					{
						NlpVariable min1 = this.CreateVariable(node, Names.Combine(variable.Name, "MIN", "IN"), min, min, min, variable.Typical);
						// With a collection, the equation min1 − variable ≤ 0 keeps the variable
						// at or above the pinned limit variable.
						this.CreateEquation(node, min1.Name, NlpEquationType.LessOrEqual, 0).AddTerm(-1, variable).AddTerm(1, min1);
						collection.Add(min1);
					}
					else
					{
						this.CreateEquation(node, Names.Combine(variable.Name, "MIN"), NlpEquationType.GreaterOrEqual, min).AddTerm(1, variable);
					}
				}

				// Because a missing operation penalty set the maximum to 1E20, a hard maximum
				// equation is then still added, at the hard maximum.
				if (operationMaximum > 0)
				{
					double max = Math.Min(actualMaximum, operationMaximum);

					if (collection != null)
					{
						NlpVariable max1 = this.CreateVariable(node, Names.Combine(variable.Name, "MAX", "IN"), max, max, max, variable.Typical);
						this.CreateEquation(node, max1.Name, NlpEquationType.GreaterOrEqual, 0).AddTerm(-1, variable).AddTerm(1, max1);
						collection.Add(max1);
					}
					else
					{
						this.CreateEquation(node, Names.Combine(variable.Name, "MAX"), NlpEquationType.LessOrEqual, max).AddTerm(1, variable);
					}
				}
			}
		}

		/// <summary>
		/// Each overload registers one link for Update to refresh the variable from. They differ
		/// only in the source: a scalar datum, one element of a fraction list, or a min/max pair.
		/// </summary>
		public void LinkAdd(NlpVariable variable, DoubleScalarDatum datum, double offset = 0)
		{
			this._variableLinks.Add(new VariableToDoubleDatumLink(variable, datum, offset));
		}
		public void LinkAdd(NlpVariable variable, CompositionFractionListDatum datum, int index)
		{
			this._variableLinks.Add(new VariableToDoubleListLink(variable, datum, index));
		}
		public void LinkAdd(NlpVariable variable, DoubleScalarDatum min, DoubleScalarDatum max, double offset)
		{
			this._variableLinks.Add(new VariableToMinMaxDatumLink(variable, min, max, offset));
		}
		/// <summary>
		/// Removes the variable's link, so Update no longer refreshes it.
		/// </summary>
		public void LinkRemove(NlpVariable variable)
		{
			this._variableLinks.Remove(variable);
		}

		/// <summary>
		/// Adds a soft band around a value's last input, penalised linearly into the defibrillation
		/// penalty. It does nothing in PIMS mode, or when no setting gives this name a positive
		/// penalty.
		/// </summary>
		internal void AddDefibrillationEquations(EquipmentNodeBase node, NlpVariable currentValue, double? range, string name, VariableToCallbackLinkDelegate getValue, object data)
		{
			if (this.BuildMode == EquationBuildMode.PIMS)
			{
				return;
			}

			string [] data1 = this._root.FlowsheetModel.PlantSettings.SolverLPSettings.DefibrillationSettings;

			double percent = 0;
			double penalty = 0;

			// Each matching entry is read as a name followed by its percent and penalty. Matching
			// ignores case, and a later match overrides an earlier one. double.Parse throws on a
			// malformed number.
			for (int i = 0; i < data1.Length - 2; ++i)
			{
				if (string.Compare(name, data1[i], true, CultureInfo.InvariantCulture) == 0)
				{
					percent = double.Parse(data1[i + 1], CultureInfo.InvariantCulture);
					penalty = double.Parse(data1[i + 2], CultureInfo.InvariantCulture);
				}
			}

			if (penalty <= 0)
			{
				return;
			}

			// The input copies the variable's bounds, default and typical value. It joins the
			// shared DEFIB IN collection and gets a callback link, which is updated at once so the
			// input starts from the callback's current value.
			NlpVariable input = this.CreateVariable(node, Names.Combine(currentValue.Name, "DEFIB", "IN"),
				currentValue.Minimum, currentValue.Maximum, currentValue.Default, currentValue.Typical);

			this.AddLastInput(input);

			VariableToCallbackLink link = new VariableToCallbackLink(input, getValue, data);

			link.Update();

			this._variableLinks.Add(link);

			NlpVariable actualLow = this.CreateVariable(node, Names.Combine(currentValue.Name, "DEFIB", "MIN"),
				currentValue.Minimum * (1 - percent), currentValue.Maximum,
				currentValue.Default * (1 - percent), currentValue.Typical);

			// With a range the band is the input ± percent·range, and without one it is the input
			// × (1 ∓ percent). For percent 0.05 and input 200 with no range, the band is 190 to
			// 210. With a range of 50 the lower end is 197.5.
			if (range != null)
			{
				this.CreateEquation(node, actualLow.Name, NlpEquationType.Equal, percent * range.Value)
					.AddTerm(-1, actualLow)
					.AddTerm(1, input);
			}
			else
			{
				this.CreateEquation(node, actualLow.Name, NlpEquationType.Equal, 0)
					.AddTerm(-1, actualLow)
					.AddTerm(1 - percent, input);
			}

			NlpVariable actualHigh = this.CreateVariable(node, Names.Combine(currentValue.Name, "DEFIB", "MAX"),
				currentValue.Minimum, currentValue.Maximum * (1 + percent), currentValue.Default * (1 + percent), currentValue.Typical);

			if (range != null)
			{
				this.CreateEquation(node, actualHigh.Name, NlpEquationType.Equal, -percent * range.Value)
					.AddTerm(-1, actualHigh)
					.AddTerm(1, input);
			}
			else
			{
				this.CreateEquation(node, actualHigh.Name, NlpEquationType.Equal, 0)
					.AddTerm(-1, actualHigh)
					.AddTerm(1 + percent, input);
			}

			// The penalty is divided by the range, or by the variable's typical value when there
			// is no range, so deviations are weighed relative to that scale.
			double sd = penalty / (range == null ? currentValue.Typical : range.Value);

			// Reading DefibrillationPenaltyEquation creates the penalty equation if needed. The
			// PIMS check above keeps that property from throwing here.
			currentValue.AddMaximum(actualHigh, sd, Maths.Nlp.PenaltyDeviation.Subtract, this.DefibrillationPenaltyEquation, PenaltyMode.Linear);
			currentValue.AddMinimum(actualLow, sd, Maths.Nlp.PenaltyDeviation.Subtract, this.DefibrillationPenaltyEquation, PenaltyMode.Linear);
		}
		#endregion

		#region Data Members
        /// <summary>
        /// The number of equipment columns per composition table block.
        /// </summary>
        private const int _reportCompositionColumns = 10;
		/// <summary>
		/// The number of side-by-side variable tables in the variables section.
		/// </summary>
		private const int _reportVariableColumns = 3;

		private XlpSolver _solver;

        private IMessage _log;

        private bool _debug;
		/// <summary>
		/// Plant is the default until BuildMode is set.
		/// </summary>
		private EquationBuildMode _equationBuildMode = EquationBuildMode.Plant;

        /// <summary>
        /// The single shared object returned by NoUpdateTag.
        /// </summary>
        private static object _noObjectTag = "NoObjectTag";

		#endregion
	}
}
