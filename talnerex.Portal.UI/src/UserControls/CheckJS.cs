using System.Web.UI;

namespace talnerex.Portal.UI.UserControls
{
    /// <summary>
    /// Finds out whether the browser runs scripts. A browser without scripts follows the noscript
    /// refresh this control renders and asks for the same page again with "nojs=1"; that request
    /// reports IsJSEnabled false.
    /// </summary>
    public class CheckJS : Control
    {
        public const string NoScriptParameter = "nojs";

        public bool IsJSEnabled
        {
            get { return Page.Request.QueryString[NoScriptParameter] != "1"; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            string url = Page.Request.RawUrl;
            url += (url.IndexOf('?') < 0 ? "?" : "&") + NoScriptParameter + "=1";
            writer.Write("<noscript><meta http-equiv=\"refresh\" content=\"0;url={0}\" /></noscript>", System.Web.HttpUtility.HtmlAttributeEncode(url));
        }
    }
}
