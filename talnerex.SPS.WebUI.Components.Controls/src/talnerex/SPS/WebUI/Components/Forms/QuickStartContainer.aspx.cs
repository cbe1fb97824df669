/*
 * Reads a wizard URL from the query string and loads it into the content iframe only when it
 * passes a URL check: either an absolute http or https address, or a relative address with no
 * colon before its first '/', '?' or '#'. Before rendering, it registers the client script file
 * and header variable. It also emits search-page flags, plus a readystate handler when the
 * isSearchPage query value is true.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using talnerex.SPS.WebUI.Components.Controls.MsgExchange;
using talnerex.SPS.WebUI.Components.Logic;

namespace talnerex.SPS.WebUI.Components.Forms
{
    public class QuickStartContainer : BaseWebForm 
    {
        #region -------------------------- members ---------------------------

        private const string WizardUrlParameterName = "wizardUrl";
        private const string IsSearchPageParameterName = "isSearchPage";

        protected MsgIframe ContentFrame;
        protected HtmlForm form1;

        #endregion// members ---------------------------


        #region --------------------- events handling ------------------------
        protected void Page_Load(object sender, EventArgs e)
        {
            string wizardUrl = Request.QueryString[WizardUrlParameterName];
            // When the check fails, the iframe keeps whatever SRC the markup gave it.
            if (IsWebUrl(wizardUrl))
            {
                ContentFrame.Attributes["SRC"] = wizardUrl;
            }
        }

        /// <summary>
        /// Null, empty or control-character input is rejected first. The trimmed text must then
        /// parse as a Uri. Absolute results pass only with the http or https scheme. Relative
        /// results pass only if the text before the first '/', '?' or '#' has no colon. For
        /// example, "page.aspx?x=a:b" gives head "page.aspx" and passes, while "a:b/c" gives head
        /// "a:b" and fails.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || url.Any(char.IsControl))
                return false;

            Uri uri;
            if (!Uri.TryCreate(url.Trim(), UriKind.RelativeOrAbsolute, out uri))
                return false;

            if (uri.IsAbsoluteUri)
                return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;

            // The head is cut from the untrimmed url, so leading spaces stay in it; a colon in the
            // head still causes rejection.
            int pathEnd = url.IndexOfAny(new[] { '/', '?', '#' });
            string head = pathEnd < 0 ? url : url.Substring(0, pathEnd);
            return !head.Contains(":");
        }

        protected override void OnPreRender(EventArgs e)
        {
            ScriptHelper.RegisterScriptFile(this.Page, "/SPS/Forms/QuickStartContainer.js", true );
            RegisterGlobalVariable("quickstartHeaderValue", true );

            // Convert.ToBoolean returns false for a missing parameter and throws FormatException
            // for text other than "true" or "false", in any case.
            if (Convert.ToBoolean(Request.QueryString[IsSearchPageParameterName]))
            {
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "SetGlobalIsSearchPage", @"var g_bIsSearchPage = true;", true);
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "SetSearchPage", @"var SPS;", true);
                // The startup script attaches the client PageLoaded function to document
                // readystate changes, only on search pages.
                Page.ClientScript.RegisterStartupScript(GetType(), "QuickStartPageLoaded", "document.attachEvent('onreadystatechange', PageLoaded);", true);
            }
            else
            {
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "SetGlobalIsSearchPage", @"var g_bIsSearchPage = false;", true);
            }

            base.OnPreRender(e);
        }
        #endregion // events handling ------------------------

        #region -------------------- private classes --------------------------

        /// <summary>
        /// get parameters from URL
        /// </summary>
        private class ParamettersHelper
        {
            private readonly HttpRequest _request;

            public ParamettersHelper(HttpRequest request)
            {
                _request = request;
            }


            /// <summary>
            /// Returns the raw query-string value for the name, or null when the parameter is
            /// absent.
            /// </summary>
            public string this[string propertyName]
            {
                get
                {
                    return _request.QueryString[propertyName];
                }
            }
        }

        #endregion // private classes
    }
}
