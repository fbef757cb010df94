/*
 * Edits an impurity splitter node. SetEquipment binds the node, shows its calculated feed flow as
 * a read-only value, and loads the grid with the node's current mass composition and its first two
 * streams. The Composition property and the split and output getters all pass straight through to
 * the grid control. Leaving the grid, or the editor as a whole, asks the flowsheet to update.
 */
using System;

namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
	/// <summary>
	/// Summary description for SplitProperties.
	/// </summary>
	public partial class ImpuritySplitProperties : BaseProperties
	{
		#region Fields

		private ImpuritySplitterNode _node;
		#endregion

		#region Construction

		public ImpuritySplitProperties()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Null is rejected before the base call, so base.SetEquipment never sees a null node.
		/// _node must be assigned before UpdateSplitInfo runs, because UpdateSplitInfo reads it.
		/// </summary>
		public void SetEquipment(ImpuritySplitterNode node)
		{
			if (node == null)
				throw new ArgumentNullException("node");
			base.SetEquipment (node);
			_node = node;
			feedtotalMassFlow.Datum = _node.CalculatedFeedFlowRateDatum;
			UpdateSplitInfo();
		}
		#endregion

		#region Composition handling

		private void UpdateSplitInfo()
		{
			// In the designer nothing is loaded, so the grid is left as InitializeComponent built
			// it.
			if (DesignMode)
				return;
			// The grid is set up as an impurity-split grid in mass flow before any data goes in.
			// InitialiseGrid always passes Percent as its third argument.
			InitialiseGrid(GridType.ImpuritySplit, CompositionType.MassFlow);
			Composition = _node.CalculatedCurrentFullMassComposition;
			// Only the first two entries of the node's Streams are passed to the grid.
			dbgcGrid.SetImpurities(_node.Streams[0], _node.Streams[1]);
		}
		#endregion
		#region Events

		private void dbgcGrid_Leave(object sender, EventArgs e)
		{
			DoFlowsheetNeedsUpdating();
		}

		private void SplitProperties_Leave(object sender, EventArgs e)
		{
			DoFlowsheetNeedsUpdating();
		}
		#endregion

		#region Implementation - Dispose

		protected override void Dispose (bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			// The tooltip is cleared and released whether or not disposing is true.
			if (toolTip1 != null)
			{
				toolTip1.RemoveAll();
				toolTip1 = null;
			}
			base.Dispose (disposing);
		}
		#endregion

		public void InitialiseGrid(GridType gridType, CompositionType compositionType) {

			dbgcGrid.InitialiseGrid(gridType, compositionType, CompositionType.Percent);
		}

		public CompositionDataCollection GetStreamSplits(string name) {

			return dbgcGrid.GetStreamSplits(name);
		}

		public CompositionDataCollection GetStreamOutputs(string name) {

			return dbgcGrid.GetStreamOutputs(name);
		}

		public CompositionDataCollection Composition
		{
			get 
			{ 
				return dbgcGrid.GetComposition();
			}
			set 
			{
				dbgcGrid.SetComposition(value);
			}
		}
	}
}
