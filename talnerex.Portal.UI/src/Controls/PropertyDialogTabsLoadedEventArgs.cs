using System;
using System.Collections.Generic;
using talnerex.SPS.BizLayer.Common.ObjectDialogs;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// Event arguments for PropertyTabsLoaded event
    /// </summary>
    public class PropertyDialogTabsLoadedEventArgs : EventArgs
    {
        /// <summary>
        /// Sorted tabs
        /// </summary>
        public List<DialogTabInfo> SortedTabs;

        /// <summary>
        /// The list is kept by reference and not copied.
        /// </summary>
        public PropertyDialogTabsLoadedEventArgs(List<DialogTabInfo> sortedTabs)
        {
            SortedTabs = sortedTabs;
        }
    }
}
