using System;
using System.Net;
using System.Web;
using talnerex.SPS.Config;

namespace talnerex.SPS.WebUI.Components.Controls.Reports
{
    /// <summary>Hands the user's authentication cookies on to the report server.</summary>
    public static class Utilities
    {
        /// <summary>Cookie of the report server's forms authentication extension.</summary>
        public const string CustomAuthCookieName = "sqlAuthCookie";

        /// <summary>The web cookie as a cookie for the report server's host (setting talnerex.SPS.ReportingServices-server); null for null.</summary>
        public static Cookie TranslateCookie(HttpCookie cookie)
        {
            if (cookie == null)
                return null;
            Uri server;
            string domain = Uri.TryCreate(Provider.Settings["talnerex.SPS.ReportingServices-server"], UriKind.Absolute, out server) ? server.Host : HttpContext.Current.Request.Url.Host;
            return new Cookie(cookie.Name, cookie.Value, "/", domain);
        }
    }
}
