/*
 * Sorted dictionary of ICustomData entries keyed by string, whose keys and values are also offered
 * as non-generic collections.
 */
using System.Collections;
using System.Collections.Generic;

namespace talnerex.SPS.WebUI.Components.Controls.Dialogs
{
    public class CustomDataContainer : SortedDictionary<string, ICustomData>
    {
        /// <summary>
        /// Hides the base Keys. Code that holds this object through a SortedDictionary reference
        /// still gets the generic KeyCollection.
        /// </summary>
        public virtual ICollection Keys
        {
            get
            {
                return base.Keys;
            }
        }

        public virtual ICollection Values
        {
            get
            {
                return base.Values;
            }
        }
    }
}
