/*
 * Shows the details of one service booking whose ID comes from the request's BookingID value.
 * GetWhereExpression and GetAdditionalColumns shape the query for that booking. BindData stores
 * the result in _dataTable, and InitControls, run from OnPreRender, copies values from its single
 * row into the progress, summary and service-details child controls. InitControls relies on
 * BindData having run first; if the table is still null or has other than one row, the children
 * are left unset. The additional-information panel's visibility is decided last, on the page's
 * PreRenderComplete.
 */
using System;
using System.Data;
using System.Web.UI.HtmlControls;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Client.Common;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Pages.Catalog;
using talnerex.Portal.UI.Utility;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Utility;

namespace talnerex.Portal.UI.Pages.Workplace.UserControls
{
	
	public class BookingDetailsInfo : DataBoundUserControl
	{
        /// <summary>
        /// Cache for BookingID; Guid.Empty here means "not parsed yet", so a missing or unparsable
        /// request value is parsed again on each access.
        /// </summary>
        private Guid _bookingID = Guid.Empty;
		protected Panel pnlBookingSummary;
		protected BookingSummary bookingSummary;
		protected Panel pnlBookingProgressPanel;
		protected OrderProgress bookingProgress;
		protected Panel pnlServiceDetails;
		protected ServiceDetailsItems serviceDetailsItems;
		protected Panel pnlServiceAdditionalInformation;
		protected OrderAdditionalInformation serviceAdditionalInformation;
		protected ReturnServicesPopups returnServicesPopups;
        DataTable _dataTable;

        protected override Guid ObjectClassId
        {
            get
            {
                return PortalConsts.ServiceBookingClassBaseID;
            }
        }

        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Falls back to Guid.Empty, the default passed to ParseGuid, when the BookingID request
        /// value is absent or not a Guid.
        /// </summary>
        public Guid BookingID
        {
            get
            {
                if (_bookingID == Guid.Empty)
                {
                    _bookingID = ConvertHelper.ParseGuid(Request["BookingID"], Guid.Empty);
                }
                return _bookingID;
            }
        }

        public bool IsDeciderView
        {
            get
            {
                BasePage page = Page as BasePage;
                var backUrl = page != null ? page.BackUrl : string.Empty;
                // IndexOf must be greater than 0, so a match at the very start does not count:
                // "~/Decide.aspx" gives 2 and true, "Decide.aspx?x=1" gives 0 and false. A missing
                // Action parameter compares as unequal rather than matching.
                return backUrl.IndexOf("Decide.aspx", StringComparison.OrdinalIgnoreCase) > 0
                    || string.Compare(Request.Params["Action"], "decide", ignoreCase: true) == 0;
            }
        }

        public DataTable BookingDataTable
        {
            get
            {
                return _dataTable;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Set before base.OnInit so the child builds its query for a booking, not for a cart
            // or an order.
            serviceAdditionalInformation.InformationSourceType = OrderAdditionalInformationSourceType.Booking;
            // PreRenderComplete fires after every control's PreRender, so the child's state is
            // fully in place when PagePreRenderComplete reads it.
            Page.PreRenderComplete += PagePreRenderComplete;
            base.OnInit(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            InitControls();
        }

        private void InitControls()
        {
            pnlBookingProgressPanel.HeaderText = GetPageString("BookingProgress.Header");
            pnlBookingSummary.HeaderText = GetPageString("BookingSummary.Header");
            pnlServiceDetails.HeaderText = GetPageString("ServiceDetails.Header");
            pnlServiceAdditionalInformation.HeaderText = GetPageString("ServiceAdditionalInformation.Header");

            // With no BookingID only the panel headers are set and every child control keeps its
            // defaults.
            if (BookingID != Guid.Empty)
            {
                if (BookingDataTable != null && BookingDataTable.Rows.Count == 1)
                {
                    DataRow row = BookingDataTable.Rows[0];

                    bookingProgress.BookingOrderID = DataHelper.GetRowValue<Guid>(row, "OrderObjectID");
                    bookingProgress.BookingID = BookingID;
                    bookingProgress.Name = row["Booking"].ToString();

                    // Compare CostCenterAdministrator and CurrentUser (as admin) and current user being consumer who has opened decider-view
                    bool isCostCenterDeciderView = row["CostCenterAdministrator"] is Guid && (Guid)row["CostCenterAdministrator"] == SessionHelper.CurrentUserID;
                    bool isConsumer = ConvertHelper.ParseGuid(row["Consumer"], Guid.Empty) == SessionHelper.CurrentUserID;

                    if (isCostCenterDeciderView && isConsumer)
                    {
                        // A user who is both administrator and consumer gets the cost-center view
                        // only when IsCostCenterView is exactly "1"; a missing parameter turns it
                        // off.
                        isCostCenterDeciderView = string.CompareOrdinal(Request.QueryString["IsCostCenterView"], "1") == 0; // convert special views (use referrer pages)
                    }

                    // Each action button is turned on only when its flag is 1 and the current user
                    // is the consumer; otherwise the property is not assigned at all, so the
                    // child's default stays.
                    bool showReturnButton = ConvertHelper.ParseInt(row["IsReturnAllowed"], 0) == 1;
                    if (showReturnButton && isConsumer)
                    {
                        bookingProgress.ShowReturnButton = true;
                    }

                    bool showRepairButton = ConvertHelper.ParseInt(row["IsRepairAllowed"], 0) == 1;
                    if (showRepairButton && isConsumer)
                {
                        bookingProgress.ShowRepairButton = true;
                    }

                    bool showRateButton = ConvertHelper.ParseInt(row["IsRateAllowed"], 0) == 1;
                    if (showRateButton && isConsumer)
                    {
                        bookingProgress.ShowRateButton = true;
                    }

                    bookingProgress.IsCostCenterDeciderView = isCostCenterDeciderView;
                    bookingProgress.RecipientID = DataHelper.GetRowValue<Guid>(row, "RecipientID");
                    bookingProgress.RequestorID = DataHelper.GetRowValue<Guid>(row, "RequestorID");
                    bookingProgress.ExistsOtherDeciders = DataHelper.GetRowValue<int>(row, "ExistsOtherDeciders") == 1;

                    returnServicesPopups.IsCostCenterDeciderView = isCostCenterDeciderView;

                    BookingProvisioningStatus provisioningStatus = DataHelper.GetRowValue<BookingProvisioningStatus>(row, "ProvisioningStatus");
                    BookingAcceptanceStatus acceptanceStatus = DataHelper.GetRowValue<BookingAcceptanceStatus>(row, "AcceptanceStatus");
                    BookingApprovalStatus approvalStatus = DataHelper.GetRowValue<BookingApprovalStatus>(row, "ApprovalStatus");
                    // The three separate booking statuses are merged into one order state for the
                    // progress display.
                    bookingProgress.State = Components.Order.ConvertBookingStatesToOrderState(provisioningStatus, approvalStatus, acceptanceStatus);

                    bookingSummary.BookingSummaryData = BookingDataTable;

                    serviceDetailsItems.ServiceID = DataHelper.GetRowValue<Guid>(row, "ServiceID");
                    // Uses the package-aware name instead of the raw service name column.
                    serviceDetailsItems.ServiceName = GetBookingName(row);
                }
            }
        }

        /// <summary>
        /// Builds the name shown for the booking's service, prefixing packages with the localized
        /// "Set" text. A row counts as a package when UsedInTypeSPSArticleTypeGroup is non-empty,
        /// so name "X" with page string S becomes "S X". A null row gives an empty string.
        /// </summary>
        private string GetBookingName(DataRow bookingRow)
        {
            string name = string.Empty;
            if (bookingRow != null)
            {
                bool isPackage = DataHelper.GetRowValue<Guid>(bookingRow, "UsedInTypeSPSArticleTypeGroup") != Guid.Empty;
                name = DataHelper.GetRowValue(bookingRow, "BookingServiceName");

                if (isPackage)
                {
                    name = string.Format("{0} {1}", GetPageString("Set"), name);
                }
            }
            return name;
        }

        private void PagePreRenderComplete(Object sender, EventArgs e)
        {
            // custom form exists => show the control
            pnlServiceAdditionalInformation.Visible = serviceAdditionalInformation.OrderFormObjectTypeID != Guid.Empty;
        }

        /// <summary>
        /// The three parts are joined with commas into one column list;
        /// UsedInTypeSPSArticleTypeGroup feeds GetBookingName and ExistsOtherDeciders is read as an
        /// int in InitControls.
        /// </summary>
        protected override string GetAdditionalColumns()
        {
            string[] additionalColumns = new string[]
            {
                WorkplaceHelper.GetBookingDetailsAdditionalColumns(),
                "Service.UsedInTypeSPSArticleTypeGroup as UsedInTypeSPSArticleTypeGroup",
                Order.ExistOtherDecidersForBookingSubQuery(SessionHelper.CurrentUserID, "ExistsOtherDeciders")
            };

            return string.Join(",", additionalColumns);
        }

        protected override string GetWhereExpression()
        {
            // Restricts the query to the one booking named by BookingID.
            return string.Format("[Expression-ObjectID] = '{0}'", BookingID);
        }

        protected override void InitSelectParams(FragmentRequestParams selectParams)
        {
            // Set before the base call so the request returns display columns alongside the raw
            // ones.
            selectParams.ColumnSelectionOption = SPS.DataLayer.ColumnSelectOption.CreateDisplayColumns;
            base.InitSelectParams(selectParams);
        }

        /// <summary>
        /// Display values are filled into the table before it is stored, so InitControls and the
        /// summary see the filled data.
        /// </summary>
        protected override void BindData(DataTable data)
        {
            WorkplaceHelper.FillInstanceDisplay(data);
            _dataTable = data;
        }
    }
}
