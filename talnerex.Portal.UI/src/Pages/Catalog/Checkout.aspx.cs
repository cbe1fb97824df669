/*
 * Hosts the order checkout control and adjusts navigation to the way the user arrived. The tab id
 * falls back to the catalog tab when the base gives none. Arriving from the workplace services tab
 * turns off saving of navigation history, and OnInit decides this before the base initialization
 * runs. Breadcrumbs and parent tab titles switch to return or repair wording depending on which
 * session booking list is set, and uninstallation is checked first.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Pages.Catalog.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.Portal.Client;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.BizLayer.Common;
using talnerex.SPS.Config;
using talnerex.SPS.Contracts;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Catalog
{
    public class Checkout : BasePage
    {
        #region Overrides

        /// <summary>
        /// This defaults to true, and only OnInit can clear it.
        /// </summary>
        private bool _keepOnSavingNavigationHistory = true;

        public override bool KeepOnSavingNavigationHistory
        {
            get { return _keepOnSavingNavigationHistory; }
        }

        public override Guid TabulatorId
        {
            get
            {
                var tabulatorId = base.TabulatorId;

                // Guid.Empty from the base means no tab was determined, so checkout is counted
                // under the catalog tab.
                if (tabulatorId == Guid.Empty)
                {
                    tabulatorId = Constants.TabulatorId_Catalog;
                }

                return tabulatorId;
            }
        }

        #endregion

        #region Page events
        protected override void OnInit(EventArgs e)
        {
            // This is decided before base.OnInit, so the flag already holds its final value while
            // the base initialization runs.
            if (TabulatorId == Constants.TabulatorId_Workplace_Services)
            {
                _keepOnSavingNavigationHistory = false;
            }

            RegisterLanguageChangeConfirmation = true;

            base.OnInit(e);
        }
        #endregion

        #region Controls
        protected OrderCheckout orderCheckout;

        #endregion

        public override List<NavigationItem> GetBreadCrumpNavigationItems()
        {
            var items = new List<NavigationItem>();

            if (TabulatorId == Constants.TabulatorId_ServicesOverview)
            {
                string servicesUrl = this.ResolveUrl("~/Portal/Pages/HomePage/ServicesOverview.aspx");
                // For example, the URL becomes ".../ServicesOverview.aspx?TabulatorID=<tab id>".
                servicesUrl = String.Format("{0}?TabulatorID={1}", servicesUrl, TabulatorId);

                // If both booking lists are set, uninstallation wins; if neither is set, no parent
                // crumb is added.
                if (SessionHelper.BookingsForUninstallation != null)
                {
                    items.Add(new NavigationItem(servicesUrl, GetPageString("ReturnServices")));
                }
                else if (SessionHelper.BookingsForRepair != null)
                {
                    items.Add(new NavigationItem(servicesUrl, GetPageString("RepairServices")));
                }
            }

            // The checkout crumb always comes last and points at the current request URL.
            items.Add(new NavigationItem(Request.Url.ToString(), GetPageString("Checkout")));

            return items;
        }

        public override List<NavigationItem> GetBreadCrumsItemsFromParentTabulators(List<TabulatorInfo> parentTabulators)
        {
            foreach (var tabulator in parentTabulators)
            {
                // Titles are changed in place before the base builds the items, so the crumbs show
                // the return or repair wording.
                if (tabulator.TabulatorID == Constants.TabulatorId_Workplace_Services)
                {
                    if (SessionHelper.BookingsForUninstallation != null)
                    {
                        tabulator.Title = GetPageString("ReturnServices");
                    }
                    else if (SessionHelper.BookingsForRepair != null)
                    {
                        tabulator.Title = GetPageString("RepairServices");
                    }
                }
            }

            return base.GetBreadCrumsItemsFromParentTabulators(parentTabulators);
        }
    }


}
