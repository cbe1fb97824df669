using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using Valnonex.ServiceCatalog.Contracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using Microsoft.JScript;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.Portal.UI.Components.DataTableConverters;

namespace talnerex.Portal.UI.Components
{
    /// <summary>
    /// UI services list.
    /// This class represents Services List which depends on order.
    /// Order Services List is shown when services are ordered (or appointment is made).
    /// </summary>
    public class OrderServicesList : IServicesList
    {
        #region [Fields]
        private bool _showRemoveServiceIcon = false;
        private bool _showOrderAmountAsTextbox = false;
        protected OrderCostsInfo _totalCosts = null;
        private bool _showOnlyMyApprovals = true;
        protected bool _isUninstallationProcess = false;
        protected bool _isRepairProcess = false;
        protected bool _isRebookProcess = false;
        protected bool _showAdditionalForms = true;
        private BookingsResponseInfo _bookingsResponse;
        private decimal _orderTotal;
        private Guid[] _approvalTaskIds;
        private List<Guid> _notAllowedChangeQtyItems = new List<Guid>();
        #endregion

        #region [IUIControlService implementation]
        /// <summary>
        /// Indicates whether the recipient can be changed
        /// </summary>
        public virtual bool ShowRecipient
        {
            get { return false; }
        }

        /// <summary>
        /// Type of order
        /// </summary>
        public virtual SelfServiceOrderType OrderType
        {
            get { return SelfServiceOrderType.Order; }
        }
        #endregion

        /// <summary>
        /// Objects ID of the current order/booking service to be used at various places, such as to sort out what services need not be shown at activity screen because those services they are out of the curreny decision.
        /// </summary>
        public Guid OrderObjectId
        {
            get;
            set;
        }

        #region [DataSource]
        /// <summary>
        /// Returns Order data source
        /// </summary>
        /// <returns></returns>
        public virtual DataTable GetDataSource(NameValueCollection parameters)
        {
            // Stays null when no parameters are passed or the request names no order; callers get
            // no table in that case and must handle null.
            DataTable dataSource = null;

            if (parameters != null)
            {
                //Get order guid
                var orderId = Order.GetOrderIDFromRequestParams(parameters);
                if (orderId != Guid.Empty)
                {
                    // Set before the bookings are loaded so that OrderObjectId matches the order
                    // of the latest load, and so that GetOnOrderAmountChangeJS passes this order
                    // to the client script.
                    this.OrderObjectId = orderId;
                    // Costs come back in the current user's currency, and decline reasons are
                    // loaded in the same call. ShowOnlyMyApprovals is read at this point, so it
                    // must be set before GetDataSource runs.
                    _bookingsResponse =
                        GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, BookingsResponseInfo>(
                            svc =>
                                svc.GetBookings(
                                    new BookingsRequestInfo
                                    {
                                        OrderObjectId = orderId,
                                        ConsiderOnlyCurrentUserApprovals = ShowOnlyMyApprovals,
                                        CostsCurrencyCode = SessionHelper.CurrentUserCurrency.CurrencyCode,
                                        LoadDeclineReasons = true
                                    }));
                    // TotalCosts later reads the same _bookingsResponse, so the table and the
                    // totals come from one service call.
                    dataSource = OrderServicesListTableConverter.ConvertToDataTable(_bookingsResponse.Bookings);
                }
            }

            return dataSource;
        }
        #endregion

        #region [IOrderServicesList implementation]
        /// <summary>
        /// Shows Remove Service icon
        /// </summary>
        public bool ShowRemoveServiceIcon
        {
            get { return _showRemoveServiceIcon; }
            set { _showRemoveServiceIcon = value; }
        }

        /// <summary>
        /// Show order amount as textbox.
        /// </summary>
        public bool ShowOrderAmountAsTextbox
        {
            get { return _showOrderAmountAsTextbox; }
            set { _showOrderAmountAsTextbox = value; }
        }

        /// <summary>
        /// Indicates that additional forms should be readonly
        /// </summary>
        public bool AdditionalFormsReadonly
        {
            get { return true; }
        }

        /// <summary>
        /// Total costs for order showed in charges control.
        /// </summary>
        public OrderCostsInfo TotalCosts
        {
            get
            {
                // The result is cached on first read. If TotalCosts is read before GetDataSource
                // has run, it caches an empty OrderCostsInfo and keeps returning it after the
                // bookings load, unless it is set to null again.
                if (_totalCosts == null)
                {
                    if (_bookingsResponse != null)
                    {
                        // OrderType is virtual, so a subclass such as UninstallOrderServicesList
                        // picks the uninstall costs here without overriding this property.
                        switch (OrderType)
                        {
                            case SelfServiceOrderType.Order:
                                _totalCosts = _bookingsResponse.InstallCosts;
                                break;
                            case SelfServiceOrderType.Uninstall:
                                _totalCosts = _bookingsResponse.UninstallCosts;
                                break;
                            case SelfServiceOrderType.Repair:
                                _totalCosts = _bookingsResponse.RepairCosts;
                                break;
                            case SelfServiceOrderType.Rebook:
                                _totalCosts = _bookingsResponse.RebookCosts;
                                break;
                            default:
                                _totalCosts = new OrderCostsInfo();
                                break;
                        }
                        // OrderTotal is only filled as a side effect of this getter. Until
                        // TotalCosts has been read with bookings loaded, OrderTotal stays 0 unless
                        // it is set directly.
                        _orderTotal = _totalCosts.Total;
                    }
                    else
                    {
                        // No bookings loaded: empty costs are cached, and _orderTotal is not
                        // touched.
                        _totalCosts = new OrderCostsInfo();
                    }
                }
                return _totalCosts;
            }
            set
            {
                // Setting a value skips the OrderType lookup. Setting null makes the next read
                // compute the costs again.
                _totalCosts = value;
            }
        }

        /// <summary>
        /// Total order costs including order amount
        /// </summary>
        public decimal OrderTotal
        {
            get { return _orderTotal; }
            set { _orderTotal = value; }
        }

        /// <summary>
        /// Indicates whether only my approvals should be loaded.
        /// </summary>
        public bool ShowOnlyMyApprovals
        {
            get { return _showOnlyMyApprovals; }
            set { _showOnlyMyApprovals = value; }
        }

        /// <summary>
        /// Indicates that only total costs should be shown and not the detailed list of bookings.
        /// </summary>
        public bool ShowOnlyTotalCosts
        {
            get { return false; }
        }
        #endregion

        #region [IServicesList implementation]
        /// <summary>
        /// Gets URL for service details page
        /// </summary>
        /// <param name="control">Control which uses this class (from which we need to get context)</param>
        /// <param name="bookingId">Booking ID</param>
        /// <returns>Service Details URL</returns>
        public string GetDetailsUrl(Control control, Guid bookingId)
        {
            return GetDetailsUrl(control, bookingId, Guid.Empty, null);
        }

        /// <summary>
        /// Gets URL for service details page
        /// </summary>        
        /// <param name="bookingId">Booking ID</param>
        /// <returns>Service Details URL</returns>
        public string GetDetailsUrl(Control control, Guid bookingId, Guid tabulatorId, string parameters)
        {
            // Arguments go in name/value pairs. For example, BookingID, its guid, TabulatorID, and
            // Guid.Empty when no tab is chosen.
            var args = new List<string>();
            args.Add("BookingID");
            args.Add(bookingId.ToString());
            args.Add("TabulatorID");
            args.Add(tabulatorId.ToString());
            var context = HttpContext.Current;
            if (context != null)
            {
                // Compared without regard to case, so "Decide" and "DECIDE" also carry
                // Action=decide into the details link. Outside a request, HttpContext.Current is
                // null and the link is built without it.
                if (string.Compare(context.Request.Params["Action"], "decide", true) == 0)
                {
                    args.Add("Action");
                    args.Add("decide");
                }
            }
            var url = UrlHelper.BuildUrl("Pages/Workplace/BookingDetails.aspx", args.ToArray());
            if (!string.IsNullOrEmpty(parameters))
            {
                // Extra parameters are appended as they are given, with no encoding, and BuildUrl
                // is assumed to have already added a query part. Callers must pass a query
                // fragment without a leading '&'.
                url = string.Format("{0}&{1}", url, parameters);
            }

            return url;
        }

        /// <summary>
        /// Gets URL for Additional service details page
        /// </summary>        
        /// <param name="objectId">Service bookings ObjectId</param>
        /// <returns>Additional Service Details URL</returns>
        public string GetAdditionalServiceDetailsUrl(Control control, Guid objectId, Guid tabulatorId)
        {
            // Additional services open the same booking details page, keyed by their booking
            // object id.
            return GetDetailsUrl(control, objectId, tabulatorId, null);
        }

        /// <summary>
        /// Row changed JS function. Used for refreshing text boxes when the order amount should be shown as textboxes.
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        public string GetOnOrderAmountChangeJS(DataRow row)
        {
            // Placeholders are numbered by argument position, not by their order in the script.
            // {4} is the order id and is emitted as the second script argument, while {1} is the
            // service name. The name is escaped here and unescaped in the browser, so quotes in it
            // cannot break the string literal. {3} becomes a bare JavaScript true or false.
            return string.Format(
                    "OnServiceBookingOrderAmountChange(this,'{0}','{4}',unescape('{1}'),'{2}',{3});",
                    DataHelper.GetRowValue<Guid>(row, "ID"),
                    GlobalObject.escape(DataHelper.GetRowValue(row, "ServiceFullName")),
                    DataHelper.GetRowValue<Guid>(row, "ItemID"),
                    (DataHelper.GetRowValue<int>(row, "AllowIdenticalInstances") == 1).ToString().ToLower(),
                    OrderObjectId);
        }
        #endregion

        #region [IBookingsListControl implementation]
        /// <summary>
        /// Indicates that the service list is used in uninstallation process
        /// </summary>
        public bool IsUninstallationProcess
        {
            get { return _isUninstallationProcess; }
            set { _isUninstallationProcess = value; }
        }

        /// <summary>
        /// Indicates that the service list is used in repair process
        /// </summary>
        public bool IsRepairProcess
        {
            get { return _isRepairProcess; }
            set { _isRepairProcess = value; }
        }

        /// <summary>
        /// Indicates that the service list is used in rebook process
        /// </summary>
        public bool IsRebookProcess
        {
            get { return _isRebookProcess; }
            set { _isRebookProcess = value; }
        }

        /// <summary>
        /// Indicates that order or activity page should show Additional forms or not.
        /// </summary>
        public bool ShowAdditionalForms
        {
            get { return _showAdditionalForms; }
        }

        /// <summary>
        /// Approval task to be decided in case of decide action
        /// </summary>
        public Guid[] ApprovalTaskIds
        {
            get { return _approvalTaskIds; }
            set { _approvalTaskIds = value; }
        }

        /// <summary>
        /// Service bookings in which quantity cannot be changed on UI
        /// </summary>
        public List<Guid> NotAllowedChangeQtyItems
        {
            get { return _notAllowedChangeQtyItems; }
            set { _notAllowedChangeQtyItems = value; }
        }
        #endregion

        #region [Private and protected methods]
        /// <summary>
        /// Select additional columns description
        /// </summary>
        /// <returns>Additional columns description</returns>
        protected virtual string SelectAdditionalColumns()
        {
            // Each column alias is a name the list reads from the row. Renaming an alias breaks
            // every consumer that reads that column. Entries are joined only by their trailing
            // commas, so a new entry must end with one.
            var columns =
"BookingID, ServiceName, AdditionalInstallationService," +
"ID as ID," +
"Service.[Expression-ObjectID] as ServiceObjectID," +
"[Expression-ObjectID] as ItemID," +
"ParentBooking as ParentItem," +
"ApprovalStatus, " +
"Comment," +
"OrderAmount as OrderAmount," +
"ServiceID as ServiceArticleID," +
"Order.[Expression-ObjectID] as OrderObjectID," +
"AdditionalInstallationCharge as ServiceInstallationCharge," +
"Subquery(SVCServiceBookingClassBase as bok, bok.PaymentAmount, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as InstallationServiceAmount," +
"Subquery(SVCServiceBookingClassBase as bok, bok.ServiceID, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as InstallationServiceArticleID," +
"Service.AdditionalUninstallationService.PaymentMethod as AdditionalUnInstallationServicePaymentMethod," +
"Service.AdditionalUninstallationService.PaymentMethod.DisplayString as AdditionalUnInstallationServicePaymentMethodString," +
"Service.AdditionalUninstallationService.PaymentCycle.DisplayString as AdditionalUnInstallationServicePaymentCycleString," +
"Subquery(SVCServiceBookingClassBase as bok, bok.PaymentMethod, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as AdditionalInstallationServicePaymentMethod," +
"Subquery(SVCServiceBookingClassBase as bok, bok.PaymentMethod.DisplayString, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as AdditionalInstallationServicePaymentMethodString," +
"Subquery(SVCServiceBookingClassBase as bok, bok.PaymentCycle.DisplayString, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as AdditionalInstallationServicePaymentCycleString," +
"Subquery(SVCServiceBookingClassBase as bok, bok.OrderAmount, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as AdditionalServiceOrderAmount," +
"1 as AmountInstallation, " +
"Service.AllowIdenticalInstances as AllowIdenticalInstances," +
"Service.CreateMultipleBookings as CreateMultipleBookings," +
"Subquery(SVCServiceBookingClassBase as bok, bok.Target, base.ID = bok.ParentBooking And bok.Service = base.Service.AdditionalInstallationService) as AdditionalServiceTechnicalTarget," +
"Subquery(SVCServiceBookingClassBase as bok, bok.Service.TargetType, base.ID = bok.ParentBooking And bok.Service = base.Service.AdditionalInstallationService)  as AdditionalServiceTargetType," +
"Subquery(SVCServiceBookingClassBase as bok, COALESCE(bok.SimpleServiceForm.ID, bok.ServiceForm.UsedInType), base.ID = bok.ParentBooking And bok.Service = base.Service.AdditionalInstallationService) as AdditionalServiceFormObjectID," +
"Subquery(SVCServiceBookingClassBase as bok, COALESCE(bok.SimpleServiceForm.TypeID, bok.ServiceForm.TypeID), base.ID = bok.ParentBooking And bok.Service = base.Service.AdditionalInstallationService) as AdditionalServiceFormTypeID," +
"Subquery(SVCServiceBookingClassBase as bok, bok.[Expression-ObjectID], base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as InstallationServiceID," +
"Subquery(SVCServiceBookingClassBase as bok, bok.ServiceName, base.ID = bok.ParentBooking And bok.AdditionalInstallationService = 1) as AdditionalInstallationServiceName," +
"ChargeType as InstallationCharge," +
"ChargeType.DisplayString as InstallationChargeDisplay," +
"AdditionalInstallationCharge," +
"Service.ID as ServiceID," +
"COALESCE(SimpleServiceForm.ID, ServiceForm.UsedInType) as ServiceFormObjectID," +
"COALESCE(SimpleServiceForm.TypeID, ServiceForm.TypeID) as ServiceFormTypeID," +
"Service.TargetType as ServiceTargetType," +
"Target as TechnicalTarget," +
"Service.UsedInTypeSPSArticleTypeGroup as UsedInTypeSPSArticleTypeGroup," +
"Service.UsedInTypeSVCServiceTypeBundle as UsedInTypeSVCServiceTypeBundle," +
"Service.UsedInTypeSVCServiceTypeConfigGroup as UsedInTypeSVCServiceTypeConfigGroup," +
"PaymentAmount as ServiceAmount," + ServiceCatalogCurrencySymbolExpression() + "," +
"PaymentMethod as PaymentMethod," +
"PaymentMethod.DisplayString as PaymentMethodDisplay," +
"Subquery(SPSArticleGroupClassArticle as artg, artg.AdditionalCharge, artg.Article = base.Service.ID And base.ParentBooking.Service = artg.T(SPSArticleClassBase).ID) as ServiceSetAdditionalCharge," +
"PriceType as ServiceSetPriceType," +
"PaymentCycle.DisplayString as PaymentCycleDisplay," +
"ParentBooking.PaymentCycle.DisplayString as SetPaymentCycleDisplay," +
"ParentBooking.PaymentMethod.DisplayString as SetPaymentMethodDisplay," +
"ParentBooking.PaymentMethod as SetPaymentMethod," +
string.Format("CASE WHEN ApprovalStatus <> {0} THEN NULL ELSE\r\n                        SUBQUERY(SVCApprovalTaskClassBase As Task, Task.Reason, Task.Bookings.ID = base.ID AND Task.T(SPSCommonClassBase).State = {1} AND Task.Reason IS NOT NULL AND NOT EXISTS(SUBQUERY(SVCApprovalTaskClassBase As Task2, Task2.ID, Task2.ID = Task.ID AND Task2.ApprovedBookings.ID = base.ID))) \r\n                        END As DeclineReason",
                            2,
                            204);
            // The checkbox column is appended only when there are approval tasks to decide.
            // Without any, the ShowCheckbox column does not exist in the row.
            if (ApprovalTaskIds != null && ApprovalTaskIds.Length > 0)
            {
                columns += GetShowDecideCheckBoxQuery(OrderType);
            }

            return columns;
        }

        private string ServiceCatalogCurrencySymbolExpression()
        {
            // The symbol is embedded as a quoted literal, so a quote character in the configured
            // symbol would break the query.
            return string.Format("'{0}' as ServiceCatalogCurrencySymbol, '{1}' as ServiceCatalogCurrencyId", GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencySymbol, GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.ID);
        }

        /// <summary>
        /// Generates additional select columns query to show the decide checkboxes
        /// </summary>
        /// <returns></returns>
        protected string GetShowDecideCheckBoxQuery(SelfServiceOrderType orderType)
        {
            // Starts with a comma because it is appended after the last column. ShowCheckbox is 1
            // only when a pending (not yet proceeded) approval of this order type links the
            // booking to one of ApprovalTaskIds.
            return string.Format(
                    @",CASE WHEN Subquery([SchemaRelation-SVCApprovalTaskClassBase2SVCServiceBookingClassBase] AS Approvals, Approvals.ID, Approvals.ApprovalTasks = base.ID AND Approvals.ApprovalTasks.OrderType = {0} AND Approvals.Bookings.Proceeded = 0 AND {1}) IS NULL THEN 0 ELSE 1 END AS ShowCheckbox",
                    (int)orderType,
                    AsqlHelper.BuildInCondition("Approvals.Bookings.[Expression-ObjectID]", ApprovalTaskIds));
        }
        #endregion

        #region Extension Point PublicBookList
        public bool IsOrderCreated
        {
            get { return true; }
        }

        #endregion
    }
}
