/*
 * A navigation entry that holds nested entries of its own type, so entries form a tree.
 */
using System.Collections.Generic;
using talnerex.Portal.UI.Controls;

namespace talnerex.Portal.UI.Controls
{
    public class SideNavigationItem : NavigationItem
    {
        private List<SideNavigationItem> _childItems;

        public SideNavigationItem()
        {
        }

        public SideNavigationItem(string url, string text) : base(url, text)
        {
        }

        public List<SideNavigationItem> ChildItems
        {
            // Created lazily on first read, so callers can add children without a null check, even
            // after null was assigned through the setter.
            get { if (_childItems == null) _childItems = new List<SideNavigationItem>(); return _childItems; }
            set { _childItems = value; }
        }
    }
}
