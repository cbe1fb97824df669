/*
 * Defines whether an item is displayed as a catalog item or as a sub-catalog item.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Infragistics.WebUI.WebDataInput;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebNavigator;
using Infragistics.WebUI.UltraWebTab;

using Valnonex.Contracts.Platform;

using talnerex.Portal.WebUI.Controls.CatalogControls;
using talnerex.Portal.WebUI.Controls.LayerControl;

using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.WebUI.Wizards.EditCatalogItem
{
    public enum TypeDisplaying
    {
        /// <summary>
        /// Neither member has an explicit value, so CatalogItem is 0 and SubCatalogItem is 1.
        /// </summary>
        CatalogItem,
        SubCatalogItem,
    }
}
