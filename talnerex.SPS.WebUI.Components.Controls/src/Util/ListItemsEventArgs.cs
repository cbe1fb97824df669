using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace talnerex.SPS.WebUI.Components.Controls.Util
{
    /// <summary>
    /// Event args for list items event
    /// </summary>
    public class ListItemsEventArgs : System.EventArgs
    {
        #region Fields

        /// <summary>
        /// The list reference is stored as given, so changes by handlers are seen by the raiser.
        /// </summary>
        private readonly IList<ListItem> _items;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ListItemsEventArgs"/> class.
        /// </summary>
        /// <param name="items">The items.</param>
        public ListItemsEventArgs(IList<ListItem> items)
        {
            _items = items;
        }

        #endregion

        /// <summary>
        /// Gets the list of items.
        /// </summary>
        /// <value>The list of items.</value>
        public IList<ListItem> Items
        {
            get { return _items; }
        }
    }
}
