/*
 * Lists changes filtered by the search panel's clause AND a cost-center change condition. Load
 * sets the resource ID for the empty-list message. Pre-render builds and assigns the combined
 * filter. A browser-compatibility meta section is returned only for browsers that report clipboard
 * paste support.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.HtmlControls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.Homepage.UserControls;
using talnerex.Portal.UI.Pages.Support.UserControls;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.Pages.Homepage
{
    public class ChangesOverview : BasePage
    {
        protected ChangesList ChangesListControl;
        protected ChangeApprovalsSearchPanel ChangeApprovalsSearchPanelControl;

        #region Page_Load
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitControls();
        }

        private void InitControls()
        {
            this.ChangesListControl.DataList.EmptyListMessageResourceID = "ChangesOverview_EmptyList";
        }
        #endregion

        #region Page_PreRender
        protected override void OnPreRender(EventArgs e)
        {
            ChangesListControl.WhereExpression = this.GetFullWhereExpression();
            base.OnPreRender(e);
        }

        /// <summary>
        /// The cost-center part is always present; the panel clause is prepended only when
        /// non-empty. For example, panel clause "X" gives "X AND &lt;cost-center expression&gt;",
        /// while an empty panel gives the cost-center expression alone.
        /// </summary>
        protected string GetFullWhereExpression()
        {
            List<string> whereItems = new List<string>();
            if (!string.IsNullOrEmpty(this.ChangeApprovalsSearchPanelControl.WhereClause))
            {
                whereItems.Add(this.ChangeApprovalsSearchPanelControl.WhereClause);
            }
            whereItems.Add(HomePageHelper.GetCostCenterBasicChangeWhereExpression(null));
            return string.Join(" AND ", whereItems.ToArray());
        }
        #endregion

        protected override HtmlMeta GetBrowserCompatibilityMetaSection()
        {
            // Returns the Edge meta section only when the paste check returns true, and null in
            // every other case.
            return BrowserHelper.BrowserSupportsPasteFromClipboard(HttpContext.Current.Request) == true ? SupportHelper.GetMetaSectionIeEdge() : null;
        }
    }
}
