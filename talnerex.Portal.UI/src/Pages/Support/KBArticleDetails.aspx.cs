/*
 * Knowledge base article detail page that reads ArticleID from the request. It builds one
 * breadcrumb entry whose link comes from SupportHelper for the article and the current tab, and
 * whose text is the article's display string. The kbArticle control renders the article itself.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Support
{
    public partial class KBArticleDetails : BasePage
    {
        public override bool KeepOnSavingNavigationHistory
        {
            get { return true; }
        }

        public override Guid TabulatorId
        {
            get
            {
                // The base tab id is used when set; otherwise the support tab, which also becomes
                // part of the breadcrumb link.
                return (base.TabulatorId != Guid.Empty) ?
                    base.TabulatorId :
                    Constants.TabulatorId_Support;
            }
        }

        private Guid _articleID = Guid.Empty;
        public Guid ArticleID
        {
            get
            {
                if (_articleID == Guid.Empty)
                {
                    // The HttpRequest indexer looks in the query string, form values, cookies and
                    // server variables, so ArticleID may come from any of them. Guid.Empty marks
                    // "not parsed yet", so an invalid value is parsed again on each access.
                    _articleID = ConvertHelper.ParseGuid(Request["ArticleID"], Guid.Empty);
                }
                return _articleID;
            }
        }

        public override List<NavigationItem> GetBreadCrumpNavigationItems()
        {
            List<NavigationItem> breadCrumbList = new List<NavigationItem>();
            if (ArticleID != Guid.Empty)
            {
                // No additional request parameters are passed for this breadcrumb.
                AppendArticleBreadCrump(breadCrumbList, ArticleID, null);
            }
            return breadCrumbList;
        }

        private void AppendArticleBreadCrump(List<NavigationItem> breadCrumps, Guid articleID, string requestParams)
        {
            // A null list or an empty article id adds nothing.
            if (breadCrumps != null && articleID != Guid.Empty)
            {
                var url = GetKBArticleDetailsURL(articleID, requestParams);
                var kbArticleString = SupportHelper.GetKBArticleDisplayString(articleID);
                breadCrumps.Add(new NavigationItem(url, kbArticleString));
            }
        }

        private string GetKBArticleDetailsURL(Guid kbArticleID, string additionalRequestParams)
        {
            return SupportHelper.GetKBArticleDetailsURL(Page, kbArticleID, TabulatorId, additionalRequestParams);
        }
    }
}
