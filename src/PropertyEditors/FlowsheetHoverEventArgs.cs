namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    using System;

    /// <summary>
    /// Class to hold flowsheet hover action.
    /// </summary>
    public class FlowsheetHoverEventArgs : EventArgs
    {
        /// <summary>
        /// Who we're hovering over.
        /// </summary>
        private EquipmentNodeBase _hover;

        /// <summary>
        /// Is this a feed stream hover?
        /// </summary>
        private bool _feedStreamSelect;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlowsheetHoverEventArgs"/> class.
        /// </summary>
        /// <param name="hover">What we're hovering over (if anything).</param>
        /// <param name="feedStreamSelect">Is this a feed stream selection?</param>
        public FlowsheetHoverEventArgs(EquipmentNodeBase hover, bool feedStreamSelect)
        {
            // Null when the pointer moves off every item.
            this._hover = hover;
            // True whenever the equipment lookup missed, including when nothing was found at all.
            this._feedStreamSelect = feedStreamSelect;
        }

        /// <summary>
        /// Gets the selection (may be null) the user is hovering over.
        /// </summary>
        public EquipmentNodeBase EquipmentNode
        {
            get
            {
                return this._hover;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this selection is a feedstream.
        /// </summary>
        public bool IsFeedStreamSelection
        {
            get
            {
                return this._feedStreamSelect;
            }
        }
    }
}
