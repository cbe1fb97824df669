/*
 * Lists support changes filtered by the search panel. On the first request the panel's status
 * filter is set to open. Just before rendering, the panel's where clause is combined with the
 * user's basic change condition and handed to the list control.
 */
using System;
using System.Collections.Generic;
using talnerex.Portal.UI.Components;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.Pages.Support
{
    public class Changes : BasePage
    {
        protected UserControls.ChangesList ChangesListControl;
        protected UserControls.ChangesSearchPanel ChangesSearchPanelControl;

       public override Guid TabulatorId
        {
            get
            {
                return base.TabulatorId != Guid.Empty ? base.TabulatorId : Constants.TabulatorId_Support_Changes;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // This runs at PreRender, after Load and the postback events, so the panel's current
            // where clause is the one used.
            ChangesListControl.WhereExpression = GetFullWhereExpression();

            base.OnPreRender(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Only on the first request; the filter is not reset here on postbacks.
            if(!IsPostBack)
            {
                ChangesSearchPanelControl.SetFilterStatusOpen();
            }
        }

        /// <summary>
        /// Gets the full where expression (search filters are prepended with the static part).
        /// </summary>
        /// <returns>string representing the full where expression</returns>
        protected string GetFullWhereExpression()
        {
            List<string> expressionItems = new List<string>();

            // additionalWhereClause & statistic filter
            if (!String.IsNullOrEmpty(ChangesSearchPanelControl.WhereClause))
            {
                expressionItems.Add(ChangesSearchPanelControl.WhereClause);
            }

            // The basic user condition is always added last. With an empty search clause the
            // result is that condition alone; with clause "A" it becomes "A AND " followed by the
            // basic condition.
            expressionItems.Add(SupportHelper.GetUserChangeBasicWhereExpression());

            return String.Join(" AND ", expressionItems.ToArray());
        }
    }
}
