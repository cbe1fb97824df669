/*
 * Gives the master page's client script the portal search page URL and the logout URL, and exposes
 * an Ajax method that ends the server session.
 */
using talnerex.Portal.UI;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Config;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Threading;

namespace talnerex.Portal.UI.UserControls
{
    public class MasterPageActions : BaseUserControl
    {
        public override HtmlTable MainTableControl
        {
            get { return (null); }
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/UserControls/MasterPageActions.js"));

            // When STS is enabled, its logout redirect is chosen over the RENVILIO Accounts single
            // sign-on logout.
            bool isSTSEnabled = talnerex.SPS.Config.Provider.Settings.GetBoolean("talnerex.SPS.Console-enableSts", false);

            // The STS redirect goes back to the quick start page with StsLogout=1 added to its
            // absolute URL.
            Uri stsLogoutUri = new Uri(this.Request.Url, this.ResolveUrl("~/Portal/Pages/HomepageQuickStart.aspx"));
            String stsLogoutRedirectUrl = String.Format("{0}?StsLogout=1", stsLogoutUri.AbsoluteUri);
            // The logon page is asked to end the session and then return to the quick start page,
            // with the current UI culture and culture passed on.
            string relativeLogoutUrl = String.Format(@"Logon/AuthLogon.aspx?EndSession=1&IsPortal=1&ReturnUrl={0}&explicitLanguage={1}&explicitCulture={2}", new Uri(this.Request.Url, this.ResolveUrl("~/Portal/Pages/HomepageQuickStart.aspx")), Thread.CurrentThread.CurrentUICulture.Name, Thread.CurrentThread.CurrentCulture.Name);
            String absoluteLogoutUrl = M42AccountsHelper.GetAbsoluteSpsUrl(this.Request, relativeLogoutUrl);

            bool m42AccountsSsoEnabled = GlobalConfigurationProvider.Instance.M42AccountsConfiguration.SsoEnabled;
            // The accounts single sign-on logout URL is used only when single sign-on is on and
            // STS is off. When STS is on, the STS redirect is used; when both are off, the plain
            // absolute logout URL is used.
            string logoffUrl = string.Format(" var portalSearchPageUrl = '{0}'; var logoutUrl = '{1}';", 
                this.ResolveUrl("~/Portal/Pages/PortalSearch.aspx"), 
                (m42AccountsSsoEnabled && !isSTSEnabled ? M42AccountsHelper.GetM42AccountsLogoutUrl(absoluteLogoutUrl) : (isSTSEnabled ? stsLogoutRedirectUrl : absoluteLogoutUrl)));

            PageHelper.RegisterStartupJS(this.Page, "MasterPageActionsStartupJS", logoffUrl);

            // This registration lets the client script call the static Logout method through Ajax.
            Ajax.Utility.RegisterTypeForAjax(typeof(MasterPageActions), this.Page);
        }

        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static void Logout()
        {
            // Order recipient details are cleared only when the shopping cart is empty, and the
            // session is abandoned in either case.
            if (ShoppingCartHelper.ShoppingCartItemsCount == 0)
                SessionHelper.ClearAllOrderRecipientInfo();

            HttpContext.Current.Session.Abandon();
        }
    }
}
