/*
 * Code-behind for a plain ASP.NET page that declares its form and adds no behavior beyond the
 * standard page load.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.Security;



namespace talnerex.Portal.UI.SecurePages
{
    public class StartWarning : System.Web.UI.Page
    {
        protected HtmlForm Form1;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }
    }
}
