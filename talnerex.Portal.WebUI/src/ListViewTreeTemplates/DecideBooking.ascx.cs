using System.Web.UI;

namespace talnerex.Portal.WebUI.ListViewTreeTemplates
{
    public partial class DecideBookingItemTemplate : System.Web.UI.UserControl
    {

    }
}
