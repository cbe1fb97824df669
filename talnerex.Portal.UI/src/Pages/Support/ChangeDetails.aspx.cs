/*
 * Shows one support change. The change id is read from the ChangeId query string and handed to the
 * change and progress user controls during Init. The same id is then reused for the breadcrumb
 * and, through the change control's decider view, for choosing the active tab.
 */
using System;
using System.Collections.Generic;
using talnerex.Portal.UI.Components;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Support
{
    public class ChangeDetails : BasePage
    {
        protected talnerex.Portal.UI.Controls.Panel ChangePanel;
        protected UserControls.Change ChangeControl;
        protected UserControls.ChangeProgress ChangeProgressControl;

        /// <summary>
        /// Guid.Empty means not parsed yet. The getter parses again on every access while the value
        /// stays empty, so a missing or unparsable ChangeId keeps returning Guid.Empty.
        /// </summary>
        private Guid _changeId = Guid.Empty;
        public Guid ChangeID
        {
            get
            {
                if (_changeId == Guid.Empty)
                {
                    _changeId = ConvertHelper.ParseGuid(Request.QueryString["ChangeId"], Guid.Empty);
                }
                return _changeId;
            }
        }
        public override bool KeepOnSavingNavigationHistory
        {
            get { return true; }
        }

        public override Guid TabulatorId
        {
            get
            {
                // A non-empty tab from the base page wins. Otherwise the change control's decider
                // view selects the change-approvals tab, and any other view selects the support
                // changes tab.
                return base.TabulatorId != Guid.Empty ? base.TabulatorId : (ChangeControl.IsDeciderView ? Constants.TabulatorId_Decide_ChangeApprovals : Constants.TabulatorId_Support_Changes);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Both child controls receive the same id here, before the page's Load stage.
            ChangeControl.ChangeID = ChangeID;
            ChangeProgressControl.ChangeId = ChangeID;
            base.OnInit(e);
        }

        public override List<NavigationItem> GetBreadCrumpNavigationItems()
        {
            List<NavigationItem> breadCrumpItems = new List<NavigationItem>();
            // Without a valid id no entry is added, so the breadcrumb list is empty.
            if (ChangeID != Guid.Empty)
            {
                breadCrumpItems.Add(new NavigationItem(Request.Url.ToString(), SupportHelper.GetChangeDisplayString(ChangeID)));
            }
            return breadCrumpItems;
        }

        protected override HtmlMeta GetBrowserCompatibilityMetaSection()
        {
            // Returns null, meaning no meta section, when the helper reports that the browser
            // cannot paste from the clipboard.
            return BrowserHelper.BrowserSupportsPasteFromClipboard(HttpContext.Current.Request) ? SupportHelper.GetMetaSectionIeEdge() : null;
        }
    }
}
