/*
 * Builds the bookings list shown when a user selects existing bookings for uninstallation, without
 * loading them through an order ID. The constructor takes the selected booking IDs. GetDataSource
 * sends them to the catalog REST service to prepare the uninstallation set, then loads those
 * bookings and keeps the response, which TotalCosts later reads for the uninstall costs.
 * OrderTotal is derived from TotalCosts, so GetDataSource must run before either cost member is
 * read. Most display switches return fixed values, and IsOrderCreated reports false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using talnerex.Portal.UI.Components.DataTableConverters;
using talnerex.SPS.Utility;
using System.Collections.Specialized;
using Valnonex.Services.Client;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Client;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using System.Web;
using System.Web.UI;
using Valnonex.ServiceCatalog.Contracts;

namespace talnerex.Portal.UI.Components
{
    public class UninstallBookingsList : IServicesList
    {
        #region [Fields]        
        /// <summary>
        /// Booking IDs chosen by the caller; they are only the input to the preparation call, and
        /// the rows finally shown are the IDs that call returns.
        /// </summary>
        private Guid[] _bookingIds;
        private bool _showRecipient = false;
        private bool _showRemoveServiceIcon = false;
        private OrderCostsInfo _totalCosts = null;
        /// <summary>
        /// Defaults to true, since the list exists for uninstallation, but it stays settable
        /// through IsUninstallationProcess.
        /// </summary>
        private bool _isUninstallationProcess = true;
        private List<Guid> _notAllowedChangeQtyItems = new List<Guid>();
        /// <summary>
        /// Filled by GetDataSource and read lazily by TotalCosts; it stays null until a data source
        /// has been loaded with at least one booking ID.
        /// </summary>
        private BookingsResponseInfo _bookingsResponse;

        #endregion

        #region [Constructor]
        public UninstallBookingsList(Guid[] ids)
        {
            _bookingIds = ids;
        }
        #endregion
        
        #region [IList implementation]
        public DataTable GetDataSource(NameValueCollection parameters)
        {
            DataTable dataSource = null;

            // Null or empty input skips both service calls and returns a null table, which also
            // leaves TotalCosts with empty costs.
            if (_bookingIds != null && _bookingIds.Length > 0)
            {
                // The service returns the booking IDs that make up the uninstallation. The current
                // ShowRecipient value is sent as the cost center decider flag, so it has to be set
                // before this call.
                var bookingIds = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, Guid[]>(svc => svc.PrepareUninstallBookings(new RelatedBookingsRequestInfo()
                {
                    BookingIds = _bookingIds,
                    UserIsCostCenterDecider = this.ShowRecipient
                }));
                // When preparation returns no IDs, the always-false predicate 1 <> 1 still runs
                // GetBookings but matches no rows. For example, three selected IDs with an empty
                // preparation result give an empty table, not null. Otherwise the IN condition on
                // the object IDs is inserted into the helper's booking clause.
                var whereExpression = bookingIds.Length > 0 ? string.Format(UninstallationOrderHelper.BookingClause, AsqlHelper.BuildInCondition("[Expression-ObjectID]", bookingIds)) : "1 <> 1";
                // Additional services are excluded from the result, and costs are requested in the
                // current user's currency.
                _bookingsResponse = GenericServiceFactory.ExecuteRest<ICatalogOrderRestService, BookingsResponseInfo>(svc => svc.GetBookings(new BookingsRequestInfo()
                {
                    WhereExpression = whereExpression,
                    CostsCurrencyCode = SessionHelper.CurrentUserCurrency.CurrencyCode,
                    ExcludeAdditionalServices = true,
                    UseCatalogFromBookingOrRecipient = true
                }));
                dataSource = UninstallBookingsListTableConverter.ConvertToDataTable(_bookingsResponse.Bookings);
            }

            return dataSource;
        }
        #endregion

        #region [IOrderServicesList implementation]
        /// <summary>
        /// Besides its display role, this flag is sent as UserIsCostCenterDecider when the bookings
        /// are prepared.
        /// </summary>
        public bool ShowRecipient
        {
            get { return _showRecipient; }
            set { _showRecipient = value; }
        }

        public bool ShowRemoveServiceIcon
        {
            get { return _showRemoveServiceIcon; }
            set { _showRemoveServiceIcon = value; }
        }

        public bool ShowOrderAmountAsTextbox
        {
            get { return false; }
        }

        public bool AdditionalFormsReadonly
        {
            get { return false; }
        }

        public OrderCostsInfo TotalCosts
        {
            get
            {
                // The first read fixes the value. If it happens before GetDataSource has stored a
                // response, an empty OrderCostsInfo is cached, and a later load does not replace
                // it because there is no setter.
                if (_totalCosts == null)
                {
                    _totalCosts = _bookingsResponse != null ? _bookingsResponse.UninstallCosts : new OrderCostsInfo();
                }

                return _totalCosts;
            }
        }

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
            // Unlike OrderServicesList, this does not carry over an Action=decide request
            // parameter. Extra parameters are appended verbatim after an ampersand.
            var args = new List<string>();
            args.Add("BookingID");
            args.Add(bookingId.ToString());
            args.Add("TabulatorID");
            args.Add(tabulatorId.ToString());
            var url = UrlHelper.BuildUrl("Pages/Workplace/BookingDetails.aspx", args.ToArray());
            if (!string.IsNullOrEmpty(parameters))
            {
                url = string.Format("{0}&{1}", url, parameters);
            }

            return url;
        }

        /// <summary>
        /// Gets URL for service details page
        /// </summary>        
        /// <param name="control">Control which uses this class (from which we need to get context)</param>
        /// <param name="serviceId">Service ID</param>
        /// <returns>Service Details URL</returns>
        public string GetAdditionalServiceDetailsUrl(Control control, Guid serviceId, Guid tabulatorId)
        {
            // Links by service ID to the catalog service page rather than to the booking details
            // page.
            var args = new List<string>();
            args.Add("ServiceID");
            args.Add(serviceId.ToString());
            args.Add("TabulatorID");
            args.Add(tabulatorId.ToString());
            return UrlHelper.BuildUrl("Pages/Catalog/ServiceDetails.aspx", args.ToArray());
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
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Indicates that the service list is used in rebook process
        /// </summary>
        public bool IsRebookProcess
        {
            get
            {
                return false;
            }
        }

        public bool ShowAdditionalForms
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Service bookings in which quantity cannot be changed on UI
        /// </summary>
        public List<Guid> NotAllowedChangeQtyItems
        {
            get { return _notAllowedChangeQtyItems; }
            set { _notAllowedChangeQtyItems = value; }
        }

        protected virtual OrderCostsInfo GetOrderCosts()
        {
            return UninstallationOrderHelper.GetOrderCosts(this._bookingIds, null);
        }
        #endregion

        #region [Private and protected methods]

        /// <summary>
        /// Select additional columns description
        /// </summary>
        /// <returns>Additional columns description</returns>
        protected virtual string SelectAdditionalColumns()
        {
            // Uses the column list shared through the uninstallation helper instead of building
            // its own.
            return UninstallationOrderHelper.Columns;
        }

        #endregion

        #region Implementation on IServiceList Interface
        public string GetOnOrderAmountChangeJS(DataRow data)
        {
            // No script is emitted; order amounts are never shown as text boxes here, because
            // ShowOrderAmountAsTextbox always returns false.
            return string.Empty;
        }

        public decimal OrderTotal
        {
            get
            {
                // Always derived from TotalCosts, and reading it triggers that property's lazy
                // load. The setter discards any assigned value.
                return this.TotalCosts.Total;
            }
            set
            {
               
            }
        }
        #endregion

        #region Extension Point PublicBookList
        /// <summary>
        /// Always false, whereas OrderServicesList returns true.
        /// </summary>
        public bool IsOrderCreated
        {
            get { return false; }
        }

        #endregion
    }
}
