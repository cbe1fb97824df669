/*
 * Serves the knowledge-base rating dialog. RegisterScripts exposes this class to the Ajax library,
 * loads the actions script and passes it the localized dialog header and text. The browser then
 * calls the static RateArticle method to store a rating.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Ajax;
using Microsoft.JScript;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Utility;
using talnerex.ServiceManager.Client;

namespace talnerex.Portal.UI.Pages.Support.UserControls
{
    public class KBArticleActions : BaseUserControl
    {
        #region Controls

        protected UserControl rateDialog;

        #endregion Controls

        #region Overrided properties

        public override HtmlTable MainTableControl
        {
            get { return null; }
        }

        #endregion

        #region Overrided methods

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            Ajax.Utility.RegisterTypeForAjax(typeof(KBArticleActions));
            PageHelper.RegisterClientScriptInclude(Page, ResolveUrl("~/Portal/Pages/Support/UserControls/KBArticleActions.js"));

            // Both strings are escaped here and unescaped in the browser, so quotes in
            // translations cannot break the literals.
            string jsSnippet = string.Format("var rateDialogHeader = unescape('{0}'); var rateDialogText = unescape('{1}');",
                GlobalObject.escape(GetPageString("RateDialogHeader")),
                GlobalObject.escape(GetPageString("RateDialogText")));
            PageHelper.RegisterStartupJS(Page, "KBArticleActionsStartupJS", jsSnippet);
        }

        #endregion Overrided methods

        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static void RateArticle(string articleIdString, string rateString, string comments)
        {
            // An unparsable ID or rating becomes Guid.Empty or 0, and either one makes the call do
            // nothing; a rate string of abc, for example, is dropped without error.
            Guid articleID = ConvertHelper.ParseGuid(articleIdString, Guid.Empty);
            int rateValue = ConvertHelper.ParseInt(rateString, 0);

            if (articleID != Guid.Empty && rateValue != 0)
            {
                SVMServiceContainer.GetKBArticleService().Rate(articleID, rateValue, comments);
            }
        }
    }
}
