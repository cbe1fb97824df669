/*
 * Builds the filter for a change-request list page: the search panel's clause, when present, is
 * joined with a current-user condition and handed to the list control during pre-render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Pages.Support.UserControls;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.Pages.Workplace
{
    public class Changes : BasePage
    {
        protected ChangesList ChangesListControl;
        protected ChangesSearchPanel ChangesSearchPanelControl;

        public override Guid TabulatorId
        {
            get
            {
                // Falls back to the My Change Requests tab when the base page reports no tabulator
                // (Guid.Empty).
                return base.TabulatorId != Guid.Empty ? base.TabulatorId : Constants.Tabulator_Workplace_MyChangeRequests;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            ChangesListControl.WhereExpression = GetFullWhereExpression();
            base.OnPreRender(e);
        }

        protected string GetFullWhereExpression()
        {
            List<string> whereExpressions = new List<string>();
            if (!string.IsNullOrEmpty(ChangesSearchPanelControl.WhereClause))
            {
                whereExpressions.Add(ChangesSearchPanelControl.WhereClause);
            }
            //Filter based on current user (direct access for submitter and indirect access through requestable service for recipient)
            whereExpressions.Add(Components.WorkplaceHelper.GetChangesCurrentUserIsRequestorOrRecipientWhereExpression());
            // The user condition is always added, so the result is never empty; with a panel
            // clause A and user clause U it reads "A AND U".
            return string.Join(" AND ", whereExpressions.ToArray());
        }
    }
}
