/*
 * Code-behind for a master page whose load handler is empty.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace talnerex.Portal.UI.Pages.Catalog
{
    public class CatalogPreview1 : MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
