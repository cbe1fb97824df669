namespace talnerex.Portal.UI.Components
{
    using System;
    using System.Web;

    public static class BrowserHelper
    {
        /// <summary>
        /// determines if 'url' string is really an absolute url. If this method returns false then the link is a relative one and
        /// we should make it to an absolute one it as we got in .Portal.actions
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool IsAbsoluteUrl(string url)
        {
            Uri absoluteUri;
            return Uri.TryCreate(url, UriKind.Absolute, out absoluteUri);
        }

        public static bool BrowserSupportsPasteFromClipboard(HttpRequest request)
        {
            HttpBrowserCapabilities browser = request.Browser;

            // Minimum major version for each browser name; any name not listed returns false.
            return (browser.Browser.ToUpper() == "IE"      && ! (browser.MajorVersion < 11)) ||
                   (browser.Browser.ToUpper() == "FIREFOX" && ! (browser.MajorVersion < 22)) ||
                   (browser.Browser.ToUpper() == "CHROME"  && ! (browser.MajorVersion < 22)) ||
                   (browser.Browser.ToUpper() == "SAFARI"  && ! (browser.MajorVersion < 7 )) ||
                   (browser.Browser.ToUpper() == "OPERA"   && ! (browser.MajorVersion < 22)) ||
                   (browser.Browser.ToUpper() == "IPAD"    && ! (browser.MajorVersion < 6 )) ||
                   (browser.Browser.ToUpper() == "IPHONE"  && ! (browser.MajorVersion < 6 ));
        }
    }

}
