/*
 * Supplies shopping-cart data to a generic services list. On first use, it fetches the current
 * user's cart through the REST shopping-cart service, using the session's order recipient,
 * portfolio and currency. The data table, total costs and order total are all served from that
 * cached cart for the life of the instance. The process flags are fixed to false, while the
 * display options are settable flags with defaults. Links and client-side script strings are built
 * from service IDs and data-row values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Web.UI;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using talnerex.Portal.Client.Common;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.Components.DataTableConverters;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Security;
using UrlHelper = talnerex.Portal.UI.Utility.UrlHelper;

namespace talnerex.Portal.UI.Components
{
    public class ShoppingCartServicesList : IServicesList
    {
        public bool ShowRecipient
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Defaults to showing the remove icon until a caller turns it off.
        /// </summary>
        bool _showRemoveServiceIcon = true;
        public bool ShowRemoveServiceIcon
        {
            get
            {
                return _showRemoveServiceIcon;
            }
            set
            {
                _showRemoveServiceIcon = value;
            }
        }

        ShoppingCartInfo _shoppingCartInfo = null;
        private ShoppingCartInfo CartInfo
        {
            get
            {
                // The ??= pattern caches the first non-null cart. A null response is not cached,
                // so the next access calls the service again.
                return _shoppingCartInfo ??
                       (_shoppingCartInfo = GenericServiceFactory.ExecuteRest<ICatalogShoppingCartService, ShoppingCartInfo>(
                           svc => svc.GetShoppingCart(new ShoppingCartRequestInfo
                           {
                               UserId = SpsPrincipal.Current.Identity.UserFragmentID,
                               OrderRecipientId = SessionHelper.CurrentOrderRecipient,
                               CatalogId = SessionHelper.CurrentPortfolio,
                               CostsCurrencyCode = SessionHelper.CurrentUserCurrency.CurrencyCode,
                               ClientView = true
                           })));
            }
        }

        public DataTable GetDataSource(NameValueCollection parameters)
        {
            // Converts the cached cart to a table.
            return ShoppingCartServicesListTableConverter.ConvertToDataTable(CartInfo);
        }

        public bool ShowOrderAmountAsTextbox
        {
            get
            {
                return _showOrderAmountAsTextbox;
            }
            set
            {
                _showOrderAmountAsTextbox = value;
            }
        }
        bool _showOrderAmountAsTextbox = true;

        public bool AdditionalFormsReadonly
        {
            get
            {
                return _additionalFormsReadonly;
            }
            set
            {
                _additionalFormsReadonly = value;
            }
        }
        bool _additionalFormsReadonly = false;

        OrderCostsInfo _totalCosts = null;
        public OrderCostsInfo TotalCosts
        {
            get
            {
                // Cached on first read. Without a cart it falls back to an empty OrderCostsInfo,
                // and later reads keep returning that same object.
                if (_totalCosts == null)
                {
                    _totalCosts = CartInfo != null ? CartInfo.Costs : new OrderCostsInfo();
                }
                return _totalCosts;
            }
        }

        public bool ShowOnlyTotalCosts
        {
            get
            {
                return _showOnlyTotalCosts;
            }
            set
            {
                _showOnlyTotalCosts = value;
            }
        }
        bool _showOnlyTotalCosts = false;

        public string GetDetailsUrl(Control control, Guid serviceId)
        {
            return GetDetailsUrl(control, serviceId, Guid.Empty, null);
        }

        /// <summary>
        /// ServiceID and TabulatorID are passed to BuildUrl as name/value pairs. Any extra
        /// parameters are appended after '&amp;' as given, without encoding.
        /// </summary>
        public string GetDetailsUrl(Control control, Guid serviceId, Guid tabulatorId, string parameters)
        {
            var args = new List<string> { "ServiceID", serviceId.ToString(), "TabulatorID", tabulatorId.ToString() };
            var url = UrlHelper.BuildUrl("Pages/Catalog/ServiceDetails.aspx", args.ToArray());

            if (!string.IsNullOrEmpty(parameters))
                url = $"{url}&{parameters}";

            return url;
        }

        public string GetAdditionalServiceDetailsUrl(Control control, Guid objectId, Guid tabulatorId)
        {
            // The object ID is placed in the ServiceID slot of the details URL.
            return GetDetailsUrl(control, objectId, tabulatorId, null);
        }

        public string GetOnOrderAmountChangeJS(DataRow row)
        {

            var id = row.GetRowValue<Guid>("ID");
            // The flags are stored in the row as ints and compared with 1. They are then written
            // into the script as lowercase true/false literals.
            var oneServiceInstancePerOrder = row.GetRowValue<int>("AllowIdenticalInstances") == 1;
            var createMultipleBookings = row.GetRowValue<int>("CreateMultipleBookings") == 1;

            var serviceName = row.GetRowValue("ServiceFullName");
            var itemId = row.GetRowValue<Guid>("ItemID");
            var isCombinedService = row.GetRowValue<bool>("IsCombinedService");

            // The service name is escaped on the server and unescaped in the browser, so quotes in
            // the name cannot break the single-quoted script argument.
            return string.Format("OnShoppingCartItemOrderAmountChange(this,'{0}',unescape('{1}'),'{2}',{3},{4},{5});",
                id, Microsoft.JScript.GlobalObject.escape(serviceName), itemId, oneServiceInstancePerOrder.ToString().ToLower(),
                createMultipleBookings.ToString().ToLower(), isCombinedService.ToString().ToLower());
        }
        public bool IsUninstallationProcess { get { return false; } }
        public bool IsRepairProcess { get { return false; } }
        public bool IsRebookProcess { get { return false; } }
        public bool ShowAdditionalForms { get { return true; } }

        /// <summary>
        /// A setter can swap in a new list; otherwise an empty list is used.
        /// </summary>
        List<Guid> _notAllowedChangeQtyItems = new List<Guid>();
        public List<Guid> NotAllowedChangeQtyItems
        {
            get
            {
                return _notAllowedChangeQtyItems;
            }
            set
            {
                _notAllowedChangeQtyItems = value;
            }
        }

        public decimal OrderTotal
        {
            get
            {
                // The total always comes from the cached cart, or zero when there is none.
                // Assignments through the setter have no effect.
                return CartInfo != null ? CartInfo.Costs.Total : decimal.Zero;
            }
            set { }
        }
        public bool IsOrderCreated
        {
            get
            {
                return false;
            }
        }
    }
}
