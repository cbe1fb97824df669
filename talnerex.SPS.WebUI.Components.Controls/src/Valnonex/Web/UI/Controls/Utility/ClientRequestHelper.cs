/*
 * Classifies the browser by substring checks on the request's user agent and reports the
 * configured maximum request length. The Page overloads only pass page.Request on to the
 * HttpRequest ones. IsIE and IsFirefox build on GetBrowser, so the order of the checks there
 * decides every answer.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;

namespace Valnonex.Web.UI.Controls.Utility
{
    /// <summary>
    /// What the web controls need to know about the requesting browser, read from the request's user agent,
    /// and the request size limit of the application.
    /// </summary>
    public static class ClientRequestHelper
    {
        public enum Browser
        {
            Unknown,
            IE,
            IE6,
            IE7,
            IE8,
            FireFox,
            MozillaOther
        }

        /// <summary>Maximum request length in KB (httpRuntime maxRequestLength; 4096 when not configured).</summary>
        public static int MaxRequestLength
        {
            get
            {
                // Reads the httpRuntime section from the configuration; when it can't be read as
                // HttpRuntimeSection, the fallback 4096 applies.
                var section = ConfigurationManager.GetSection("system.web/httpRuntime") as HttpRuntimeSection;
                return section != null ? section.MaxRequestLength : 4096;
            }
        }

        public static Browser GetBrowser(Page page)
        {
            return GetBrowser(page.Request);
        }

        public static Browser GetBrowser(HttpRequest request)
        {
            // A request without a user agent matches nothing and yields Unknown.
            string agent = request.UserAgent ?? string.Empty;
            // The versioned checks come first because each of these strings also contains "MSIE",
            // which would otherwise give plain IE.
            if (agent.IndexOf("MSIE 6.", StringComparison.OrdinalIgnoreCase) >= 0)
                return Browser.IE6;
            if (agent.IndexOf("MSIE 7.", StringComparison.OrdinalIgnoreCase) >= 0)
                return Browser.IE7;
            if (agent.IndexOf("MSIE 8.", StringComparison.OrdinalIgnoreCase) >= 0)
                return Browser.IE8;
            // "Trident/" catches Internet Explorer 11, whose user agent has no "MSIE".
            if (agent.IndexOf("MSIE", StringComparison.OrdinalIgnoreCase) >= 0 || agent.IndexOf("Trident/", StringComparison.OrdinalIgnoreCase) >= 0)
                return Browser.IE;
            // Firefox must be tested before Mozilla, since Firefox's user agent also contains
            // "Mozilla". Most other browsers send "Mozilla" as well and end up as MozillaOther.
            if (agent.IndexOf("Firefox", StringComparison.OrdinalIgnoreCase) >= 0)
                return Browser.FireFox;
            if (agent.IndexOf("Mozilla", StringComparison.OrdinalIgnoreCase) >= 0)
                return Browser.MozillaOther;
            return Browser.Unknown;
        }

        public static bool IsIE(Page page)
        {
            return IsIE(page.Request);
        }

        public static bool IsIE(HttpRequest request)
        {
            Browser browser = GetBrowser(request);
            // Any of the four IE values counts, versioned or not.
            return browser == Browser.IE || browser == Browser.IE6 || browser == Browser.IE7 || browser == Browser.IE8;
        }

        public static bool IsFirefox(Page page)
        {
            return GetBrowser(page.Request) == Browser.FireFox;
        }

        /// <summary>The browser runs as a 64-bit process.</summary>
        public static bool IsX64(Page page)
        {
            string agent = page.Request.UserAgent ?? string.Empty;
            // A typical "Win64; x64" agent matches both tests; either one alone is enough.
            return agent.IndexOf("Win64", StringComparison.OrdinalIgnoreCase) >= 0 || agent.IndexOf("x64", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
