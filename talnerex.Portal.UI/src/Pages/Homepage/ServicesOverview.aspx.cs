using System;
using System.Collections.Generic;

using System.Web.UI.HtmlControls;

using talnerex.SPS.DataLayer;
using asqlHelper = talnerex.SPS.Utility.AsqlHelper;

using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Pages.Homepage.UserControls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.WebUI.Resources;

using talnerex.Portal.UI.Pages.Workplace.UserControls;

namespace talnerex.Portal.UI.Pages.Homepage
{
    public partial class ServicesOverview : BasePage
    {
        public override Guid TabulatorId
        {
            // A tabulator id supplied by the base page takes precedence, and this page's own id is
            // used only as the fallback.
            get { return base.TabulatorId != Guid.Empty ? base.TabulatorId : Constants.TabulatorId_ServicesOverview; }
        }

        /// <summary>
        /// A Where-Clause that the user entered using the search panel of this page.
        /// </summary>
        /// <returns>The where expression or <c>string.Empty</c>.</returns>
        public string FiltersWhereExpression
        {
            get
            {
                return this.servicesOverviewSearchPanel.WhereClause;
            }
        }

        /// <summary>
        /// The flag is set in PreLoad so the bookings list already knows it is on this page when
        /// its own Load runs.
        /// </summary>
        protected override void OnPreLoad(EventArgs e)
        {
            base.OnPreLoad(e);
            this.serviceBookingsList.UsedByServicesOverviewPage = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            InitControls();
        }

        /// <summary>
        /// The filter is composed in PreRender because the search panel's WhereClause is only final
        /// after postback events have been handled.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            this.serviceBookingsList.WhereExpression = ComposeWhereExpression();
        }

        /// <summary>
        /// Joins all conditions with AND; the parent-booking and cost-centre conditions are always
        /// present, so the result is never empty.
        /// </summary>
        private string ComposeWhereExpression()
        {
            List<string> whereExpressions = new List<string>();
            List<Guid> typesList = new List<Guid>();

            // ObjLinks is a ';'-separated list of Guids; entries that cannot be parsed become
            // Guid.Empty.
            if (!string.IsNullOrEmpty(Request.QueryString.Get("ObjLinks")))
            {
                string[] strTypes = Request.QueryString.Get("ObjLinks").Split(new char[] { ';' });
                foreach (string item in strTypes)
                {
                    typesList.Add(SPS.Utility.ConvertHelper.ParseGuid(item, Guid.Empty));
                }
                // Remove drops only the first Guid.Empty, so further unparseable entries stay in
                // the list.
                typesList.Remove(Guid.Empty);
            }

            Guid objectTypeID = SPS.Utility.ConvertHelper.ParseGuid(Request.QueryString.Get("ObjectTypeID"), Guid.Empty);

            ////////////////////////////////////////////////////
            // Always show only the parent booking(folders)
            // and not the orderItems
            whereExpressions.Add("ParentBooking IS NULL");
            //////////////////////////////////////////////////////

            //////////////////////////////////////////////////////
            // Filter by CostCenter
            whereExpressions.Add(HomePageHelper.GetCostCenterBasicServiceBookingWhereExpression(true));

            // Filter by AccountingState NOT YET BILLED and 'This month'
            if (!Page.IsPostBack && !string.IsNullOrEmpty(Request.QueryString["OpenThisMonth"]))
            {
                // AccountingState NOT YET BILLED
                whereExpressions.Add(
                    string.Format(
                        "(AccountingStatus = {0})", 0
                    )
                );

                // Uses the UTC month, so near a month boundary the start date can differ from the
                // user's local month; in March 2024 this gives #2024-03-01 00:00:00#.
                whereExpressions.Add(
                    string.Format(
                        "ProvisionedDate >= #{0:0000}-{1:00}-01 00:00:00#",
                        DateTime.UtcNow.Year,
                        DateTime.UtcNow.Month)
                );
            }

            // Apply filters given in the search panel
            if (!string.IsNullOrEmpty(this.FiltersWhereExpression))
            {
                whereExpressions.Add(this.FiltersWhereExpression);
            }

            // Apply filters given in the QueryString
            //
            // Request.QueryString.Get("ObjectTypeID")
            // Service catalog items have type SVCServiceBookingTypeID
            if (objectTypeID == SPSDataEngineSchemaReader.TypeGetIDFromName("SVCServiceBookingType"))
            {
                // The type filter applies only when ObjectTypeID names the service booking type
                // and at least one valid Guid came through; otherwise ObjLinks is ignored.
                if (typesList.Count > 0)
                {
                    whereExpressions.Add(
                        string.Format(
                            "({0})",
                            asqlHelper.BuildInCondition("UsedInTypeSVCServiceBookingType", typesList)));
                }
            }

            return string.Join(" AND ", whereExpressions.ToArray());
        }

        private void InitControls()
        {
            InitBookingsList();
            InitSearchPanel();
        }

        private void InitBookingsList()
        {
            this.serviceBookingsList.DataList.EmptyListMessageResourceID = "ServicesOverview_EmptyList";
            // Because we are filtering the list only on Service Bookings and not also on their Order Items (children)
            // we can only show the Recipient, because the Requestor is not set on a parent booking.
            this.serviceBookingsList.ShowRecipientInsteadOfRequestor = true;
        }

        private void InitSearchPanel()
        {
            // Search terms from the request only seed the first view; on postbacks the panel keeps
            // what the user typed.
            if (!Page.IsPostBack)
            {
                this.servicesOverviewSearchPanel.SearchTerms = Request["SearchTerms"];
            }
        }
    }
}
