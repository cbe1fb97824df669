using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.BizLayer.Common.ObjectDialogs;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;
namespace talnerex.Portal.UI.Components
{
    /// <summary>
    /// Provides helper methods for object dialog tab operations
    /// </summary>
    public class ObjectDialogTabsHelper
    {
        /// <summary>
        /// Get first control URL from organisation dialog
        /// </summary>
        /// <param name="tabs">Tabs dictionary</param>
        /// <returns>First tab control URL</returns>
        public static string GetFirstControlUrl(Dictionary<int, List<DialogTabInfo>> tabs)
        {
            return DialogContentContainerHolder.ReceiveFirstContent(tabs);
        }

        /// <summary>
        /// Get the object dialog tabs for specified type
        /// </summary>
        /// <param name="typeId">The object type id</param>
        /// <param name="tabCollection">The object dialog tab collection</param>
        /// <returns>A list with all visible tabs sorted by position</returns>
        public static List<DialogTabInfo> GetTabs(Guid typeId, out Dictionary<int, List<DialogTabInfo>> tabCollection)
        {
            Dictionary<int, List<DialogTabInfo>> ddict = DialogContentContainerHolder.LoadTabs(typeId);
            List<DialogTabInfo> tabs = new List<DialogTabInfo>();

            foreach (KeyValuePair<int, List<DialogTabInfo>> keyValue in ddict)
            {
                foreach (DialogTabInfo info in keyValue.Value)
                {
                    tabs.Add(info);
                }
            }

            // Tabs from all dictionary groups are flattened and ordered by Position only.
            // List.Sort is not stable, so tabs with equal positions have no fixed order.
            tabs.Sort(new TabComparer());

            // The original grouped dictionary is handed back unchanged, alongside the flat list.
            tabCollection = ddict;
            return tabs;
        }

        /// <summary>
        /// Comparer class to sort the tabs according to Tab position attribute
        /// </summary>
        private class TabComparer : IComparer<DialogTabInfo>
        {
            /// <summary>
            /// Compare dialog tabs according to tab position attribute
            /// </summary>
            /// <param name="x">First dialog tab</param>
            /// <param name="y">Second dialog tab</param>
            /// <returns>Dialog tab compare result</returns>
            public int Compare(DialogTabInfo x, DialogTabInfo y)
            {
                if (x.Position < y.Position)
                {
                    return -1;
                }
                else if (x.Position == y.Position)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }
    }
}
