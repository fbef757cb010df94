namespace BelneLia.Ethylene.Downstream.PropertyEditors
{
    using System;

    /// <summary>
    /// Class that holds click event details.
    /// </summary>
    public class FlowsheetClickEventArgs : EventArgs
    {
        /// <summary>
        /// New selection.
        /// </summary>
        private EquipmentNodeBase _newSelect;

        /// <summary>
        /// Old selection.
        /// </summary>
        private EquipmentNodeBase _oldSelection;

        /// <summary>
        /// Is this a feed stream selection?
        /// </summary>
        private bool _feedStreamSelect;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlowsheetClickEventArgs"/> class.
        /// </summary>
        /// <param name="newSelect">What we've newly selected.</param>
        /// <param name="oldSelection">What we are no longer selecting.</param>
        /// <param name="feedStreamSelect">Was this a feed stream selection?</param>
        public FlowsheetClickEventArgs(EquipmentNodeBase newSelect, EquipmentNodeBase oldSelection, bool feedStreamSelect)
        {
            // Either selection may be null: new when empty space is clicked, old when nothing was
            // selected before.
            this._newSelect = newSelect;
            this._oldSelection = oldSelection;
            // True also for a click on empty space, because the stream lookup is tried after
            // equipment misses.
            this._feedStreamSelect = feedStreamSelect;
        }

        /// <summary>
        /// Gets the selection (may be null) the user has made.
        /// </summary>
        public EquipmentNodeBase Selection
        {
            get
            {
                return this._newSelect;
            }
        }

        /// <summary>
        /// Gets the previous selection (may be null), before the new one was made.
        /// </summary>
        public EquipmentNodeBase OldSelection
        {
            get
            {
                return this._oldSelection;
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
