using System;
using System.Collections.Generic;

namespace talnerex.Portal.UI.Controls
{
    /// <summary>
    /// Collection of item for tab strip
    /// </summary>
    [Serializable]
    public class TabStripItemCollection : List<TabStripItem>
    {
        /// <summary>
        /// Selects the item at itemIndex and unselects the other 
        /// </summary>
        /// <param name="itemIndex">Index of item to select</param>
        public void SelectItem(int itemIndex)
        {
            // Clears every item first so only one stays selected; an index out of range throws
            // after the clearing is done.
            foreach (TabStripItem item in this)
            {
                item.Selected = false;
            }

            this[itemIndex].Selected = true;
        }
    }
}
