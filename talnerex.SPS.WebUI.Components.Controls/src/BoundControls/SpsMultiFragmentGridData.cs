using System;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// Marked serializable so the row count can be kept in serialized state, such as view state.
    /// </summary>
    [Serializable]
    public class SpsMultiFragmentGridData
    {
        /// <summary>
        /// Gets or sets number of rows
        /// </summary>
        public int RowsCount { get; set; }
    }
}
