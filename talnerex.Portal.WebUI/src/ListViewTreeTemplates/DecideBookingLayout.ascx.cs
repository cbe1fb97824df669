/*
 * User control code-behind whose Page_Load handler is empty and does nothing.
 */
using System;
using System.Web.UI;

namespace talnerex.Portal.WebUI.ListViewTreeTemplates
{
    public partial class DecideBookingLayoutTemplate : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
