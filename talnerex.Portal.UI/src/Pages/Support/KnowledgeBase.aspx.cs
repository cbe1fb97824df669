/*
 * Knowledge base search page. On the first request it seeds the advanced search panel with the
 * SearchTerms request value, which the Support page sends when it redirects here. At pre-render it
 * passes the panel's where clause to the article list.
 */
using System;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Support
{
    public partial class KnowledgeBase : BasePage
    {

        public override Guid TabulatorId
        {
            get
            {
                return (base.TabulatorId != Guid.Empty) ?
                    base.TabulatorId : 
                    Constants.TabulatorId_Support_KnowledgeBase;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitSearchPanel();
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Read at pre-render so the list uses the criteria as updated by any search submitted
            // in this postback.
            kbArticlesList.WhereExpression = kbArticlesAdvancedSearchPanel.WhereClause;
            base.OnPreRender(e);
        }

        private void InitSearchPanel()
        {
            // first request
            if (!IsPostBack)
            {
                // set value from URL
                kbArticlesAdvancedSearchPanel.SearchTerms = Request["SearchTerms"];
            }
        }
    }
}
