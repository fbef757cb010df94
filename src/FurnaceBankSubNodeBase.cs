#region Using Directives


#endregion

namespace BelneLia.Ethylene.Downstream
{
    /// <summary>
    /// This is the base class for the nodes contained by <see cref="FurnaceBankNode"/>.
    /// Each sub node contains a single furnace, including details of the protected
    /// nodes and performance parameters relating to it.
    /// </summary>
    public abstract class FurnaceBankSubNodeBase : EquipmentNodeBase
    {
        /// <summary>
        /// The parent node, this contains the complete furnace bank.
        /// </summary>
        public FurnaceBankNode Parent
        {
            get { return _parent; }
        }

        public FurnaceWrapper FurnaceWrapper
        {
            get { return _furnaceWrapper; }
        }

        #region Constructor

        /// <summary>
        /// Sub nodes start with no streams of their own and take their flowsheet model from the
        /// parent bank.
        /// </summary>
        protected FurnaceBankSubNodeBase(FurnaceBankNode parent, FurnaceWrapper furnaceWrapper)
            : base(parent.FlowsheetModel)
        {
            _parent = parent;
            _furnaceWrapper = furnaceWrapper;
            SetNumberStreams(0);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Always return null, we don't keep the details as we re-import these when we split the 
        /// nodes into the separate furnaces, and save them in our local DownstreamNode
        /// </summary>
        public override BelneLia.Ethylene.Downstream.EquipmentFeedNode EquipmentFeedStream
        {
            // The setter ignores assigned values, so the getter always yields null.
            get { return null; }
            set { }
        }

        /// <summary>
        /// Overrides the base class to not allow any editing
        /// </summary>
        public override EquipmentNodeEditBehaviour EditBehaviour()
        {
            // Sub nodes are built from the imported bank, so the user cannot edit them directly.
            return EquipmentNodeEditBehaviour.None;
        }

        public override bool IsReplaceableEndNode()
        {
            return false;
        }
        #endregion

        #region Equation Methods

        /// <summary>
        /// A sub node has no branch below it, so its branch build is just its own phase-1
        /// equations.
        /// </summary>
        internal override void BuildBranchEquationsPhase1(EquipmentNodeEquationSupport equations)
        {
            this.BuildEquationsPhase1(equations);
        }

        #endregion

        #region Data Refresh Methods

        /// <summary>
        /// The base does nothing. Subclasses that hold references into the re-imported bank
        /// override this.
        /// </summary>
        internal virtual void RefreshCachedObjects()
        {
        }

        #endregion

        #region Private Data

        private FurnaceBankNode _parent;
        private FurnaceWrapper _furnaceWrapper;

        #endregion
    }
}
