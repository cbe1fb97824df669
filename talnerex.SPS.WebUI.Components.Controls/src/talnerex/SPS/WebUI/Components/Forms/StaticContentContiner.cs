/*
 * Page type derived from BaseWebForm that adds nothing except a protected reference to its HTML
 * form control.
 */
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.BizLayer.Client.Tabulators;

namespace talnerex.SPS.WebUI.Components.Forms
{
    public class StaticContentContiner : BaseWebForm
    {
        protected HtmlForm form;
    }
}
