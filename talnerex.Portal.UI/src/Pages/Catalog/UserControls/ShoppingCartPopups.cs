using talnerex.Portal.UI.Controls;

namespace talnerex.Portal.UI.Pages.Catalog.UserControls
{    
    /// <summary> Provides controls and funtionality for the Shopping Cart Popups. </summary>
    public class ShoppingCartPopups : BaseUserControl
    {
        /// <summary> Gets the main table control of the user control. </summary>
        /// <remarks> Not used in this control. </remarks>
        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get
            {
                // Returning null means this control has no main table; anything that reads
                // MainTableControl must cope with null here.
                return null;
            }
        }
    }
}
