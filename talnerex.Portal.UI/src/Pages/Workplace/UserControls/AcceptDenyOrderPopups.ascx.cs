/*
 * Adds the accept/deny order popup script to the page and defines localized headers and texts for
 * accepting an order or a booking as global JavaScript variables; the texts switch to their rating
 * variants unless order rating is disabled in the service catalog configuration.
 */
using Microsoft.JScript;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
    public class AcceptDenyOrderPopups : BaseUserControl
    {
        private readonly bool _isRatingEnabled = !GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.DisableOrderRating;

        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get { return null; }
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();
            PageHelper.RegisterClientScriptInclude(Page, ResolveUrl("~/Portal/Pages/Workplace/AcceptDenyOrderPopups.js"));
            // Each string is escaped here with JScript escape and decoded by unescape in the
            // browser, so quotes or line breaks in translations cannot break the string literals.
            string startupScript = string.Format(
                @"var acceptOrderHeader = unescape('{0}'); var acceptOrderText = unescape('{1}');
										var acceptBookingHeader = unescape('{2}'); var acceptBookingText = unescape('{3}');",
                GlobalObject.escape(GetPageString("AcceptOrderHeader")),
                GlobalObject.escape(GetPageString(_isRatingEnabled ? "AcceptOrderText.Rating" : "AcceptOrderText")),
                GlobalObject.escape(GetPageString("AcceptBookingHeader")),
                GlobalObject.escape(GetPageString(_isRatingEnabled ? "AcceptBookingText.Rating" : "AcceptBookingText")));
            PageHelper.RegisterStartupJS(Page, "AcceptDenyOrderPopupsVariables", startupScript);
        }
    }
}
