using System;
using System.Web;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.Utility
{
    /// <summary>
    /// Urls for the accounts single sign-on (M42Accounts configuration: Server, SsoClientId). The
    /// accounts server is an OpenID Connect provider; its logout is the provider's end-session
    /// endpoint (connect/endsession), which sends the browser back to the given url.
    /// </summary>
    public static class M42AccountsHelper
    {
        /// <summary>The url relative to the application root (e.g. "Logon/AuthLogon.aspx?...") made absolute for the request.</summary>
        public static string GetAbsoluteSpsUrl(HttpRequest request, string relativeUrl)
        {
            string applicationRoot = VirtualPathUtility.AppendTrailingSlash(request.ApplicationPath ?? "/");
            return new Uri(request.Url, applicationRoot + relativeUrl.TrimStart('/')).AbsoluteUri;
        }

        /// <summary>Logout at the accounts server, returning to returnUrl afterwards.</summary>
        public static string GetM42AccountsLogoutUrl(string returnUrl)
        {
            M42AccountsConfigurationAttributes configuration = GlobalConfigurationProvider.Instance.M42AccountsConfiguration;
            return string.Format("{0}/connect/endsession?client_id={1}&post_logout_redirect_uri={2}",
                configuration.Server.TrimEnd('/'), Uri.EscapeDataString(configuration.SsoClientId ?? string.Empty), Uri.EscapeDataString(returnUrl));
        }
    }
}
