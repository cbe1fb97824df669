/*
 * Turns the rows of a checkout table into the CheckoutServiceInfo items the order pages show, and
 * supplies what those rows are built from. AppendAdditionalColumns adds the columns GetCheckout
 * reads and a source may lack. GetCheckout walks the rows in table order, nesting each row under
 * an earlier row whose ItemID its ParentItem names. BookingColumnDefinitions maps checkout column
 * names to booking property paths, with order-specific entries added by the caller.
 * GetBookingsResponse loads the bookings of an uninstallation or repair order by filling a where
 * template with the chosen bookings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using talnerex.Portal.BizLayer.Components;
using talnerex.Portal.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.Client.Common
{
    /// <summary>
    /// The checkout: the rows of a services (or bookings) table, one per service or booking, made
    /// into the items the order pages show. A row whose ParentItem is the ItemID of another row is
    /// an element of that row's combined service; a row of an additional (installation,
    /// uninstallation, repair) service booking is shown with the item it belongs to.
    /// </summary>
    public static partial class OrderHelper
    {
        // Columns the checkout reads that a source may lack; they stay empty then.
        private static readonly Dictionary<string, Type> AdditionalColumns = new Dictionary<string, Type>
        {
            { "ParentItem", typeof(Guid) },
            { "ShowOrderAmountAsTextBox", typeof(bool) },
            { "ServiceCatalogCurrencySymbol", typeof(string) },
            { "ServiceCatalogCurrencyId", typeof(Guid) },
            { "AdditionalServiceCatalogCurrencySymbol", typeof(string) },
            { "AdditionalServiceCatalogCurrencyId", typeof(Guid) }
        };

        // Columns of the service forms and targets, which only the catalog's own lists carry.
        private static readonly Dictionary<string, Type> CatalogColumns = new Dictionary<string, Type>
        {
            { "ServiceFormObjectID", typeof(Guid) },
            { "ServiceFormTypeID", typeof(Guid) },
            { "TechnicalTarget", typeof(Guid) }
        };

        /// <summary>
        /// Adds the columns the checkout reads and the table lacks (with the form and target columns
        /// for the catalog's lists).
        /// </summary>
        public static void AppendAdditionalColumns(DataTable dataTable, bool catalogList)
        {
            // The additional columns come before the catalog columns. No key appears in both
            // dictionaries, so no column is added twice.
            foreach (var column in catalogList ? AdditionalColumns.Concat(CatalogColumns) : AdditionalColumns)
            {
                // A column the table already has is left alone, even if its type differs from the
                // one listed here.
                if (!dataTable.Columns.Contains(column.Key))
                    dataTable.Columns.Add(column.Key, column.Value);
            }
        }

        /// <summary>
        /// The checkout items of the table, in its order. The charge shown is the installation
        /// charge, or the uninstallation or repair charge for those orders; filled service forms are
        /// shown only with showAdditionalForms.
        /// </summary>
        public static CheckoutServiceInfo[] GetCheckout(DataTable dataTable, bool isUninstallation, bool isRepair, bool isRebook, bool showAdditionalForms = false)
        {
            // Uninstallation wins over repair. With only isRepair set, the additional service is
            // read from RepairServiceID, RepairServiceName, RepairServiceArticleID and
            // RepairServiceAmount.
            string additionalPrefix = isUninstallation ? "UnInstallationService" : isRepair ? "RepairService" : "InstallationService";
            // The charge column is picked the same way as the prefix. A missing or empty value
            // parses to 0 and is cast to InstallationCharge.
            string chargeColumn = isUninstallation ? "UninstallationChargeType" : isRepair ? "RepairChargeType" : "InstallationCharge";
            // result holds only the top-level items, in row order.
            var result = new List<CheckoutServiceInfo>();
            // items holds every item seen so far by its ItemID, top-level or nested, so later rows
            // can find their parent at any depth.
            var items = new Dictionary<Guid, CheckoutServiceInfo>();
            foreach (DataRow row in dataTable.Rows)
            {
                // Rows of additional installation services are not items of their own. They show
                // up through the prefix columns of the item they belong to. A table without this
                // column keeps all its rows.
                if (ConvertHelper.ParseBool(Value(row, "AdditionalInstallationService"), false))
                    continue;

                // A column that is missing or empty gives its default: Guid.Empty, an empty
                // string, 0 for the enums, and 1 for OrderAmount. ShowCheckbox starts true and is
                // cleared only for nested elements.
                var item = new CheckoutServiceInfo
                {
                    ID = ConvertHelper.ParseGuid(Value(row, "ID"), Guid.Empty),
                    ItemID = ConvertHelper.ParseGuid(Value(row, "ItemID"), Guid.Empty),
                    ParentItem = ConvertHelper.ParseGuid(Value(row, "ParentItem"), Guid.Empty),
                    ShoppingCartItemID = ConvertHelper.ParseGuid(Value(row, "ShoppingCartItemID"), Guid.Empty),
                    ServiceID = ConvertHelper.ParseGuid(Value(row, "ServiceID"), Guid.Empty),
                    ServiceArticleID = ConvertHelper.ParseString(Value(row, "ServiceArticleID"), string.Empty),
                    ServiceName = ConvertHelper.ParseString(Value(row, "ServiceName"), string.Empty),
                    ServiceElementId = ConvertHelper.ParseGuid(Value(row, "ServiceElement"), Guid.Empty),
                    OrderAmount = ConvertHelper.ParseInt(Value(row, "OrderAmount"), 1),
                    AllowIdenticalInstances = ConvertHelper.ParseBool(Value(row, "AllowIdenticalInstances"), false),
                    CreateMultipleBookings = ConvertHelper.ParseBool(Value(row, "CreateMultipleBookings"), false),
                    ShowOrderAmountAsTextbox = ConvertHelper.ParseBool(Value(row, "ShowOrderAmountAsTextBox"), false),
                    Payment = ConvertHelper.ParseString(Value(row, "PaymentMethodDisplay"), string.Empty),
                    Price = ConvertHelper.ParseDecimal(Value(row, "ServiceAmount"), decimal.Zero),
                    PaymentCycle = (PaymentCycle)ConvertHelper.ParseInt(Value(row, "PaymentCycle"), 0),
                    PriceType = (ServicePriceType)ConvertHelper.ParseInt(Value(row, "ServiceSetPriceType"), 0),
                    ChargeInSet = ConvertHelper.ParseDecimal(Value(row, "ServiceSetAdditionalCharge"), decimal.Zero),
                    ChargeType = (InstallationCharge)ConvertHelper.ParseInt(Value(row, chargeColumn), 0),
                    ServiceCatalogCurrencySymbol = ConvertHelper.ParseString(Value(row, "ServiceCatalogCurrencySymbol"), string.Empty),
                    ServiceCatalogCurrencyId = ConvertHelper.ParseGuid(Value(row, "ServiceCatalogCurrencyId"), Guid.Empty),
                    AdditionalServiceCatalogCurrencySymbol = ConvertHelper.ParseString(Value(row, "AdditionalServiceCatalogCurrencySymbol"), string.Empty),
                    AdditionalServiceCatalogCurrencyId = ConvertHelper.ParseGuid(Value(row, "AdditionalServiceCatalogCurrencyId"), Guid.Empty),
                    TargetType = (ServiceTargetType)ConvertHelper.ParseInt(Value(row, "ServiceTargetType"), 0),
                    TechnicalTarget = ConvertHelper.ParseGuid(Value(row, "TechnicalTarget"), Guid.Empty),
                    RecipientDisplayName = ConvertHelper.ParseString(Value(row, "RecipientDisplayName"), string.Empty),
                    ShowCheckbox = true
                };
                // A rebooking keeps the services as they are, so nothing is charged for them.
                item.SkipCharge = isRebook;
                // Without showAdditionalForms, ServiceFormObjectID and ServiceFormTypeID are not
                // set from the row at all.
                if (showAdditionalForms)
                {
                    item.ServiceFormObjectID = ConvertHelper.ParseGuid(Value(row, "ServiceFormObjectID"), Guid.Empty);
                    item.ServiceFormTypeID = ConvertHelper.ParseGuid(Value(row, "ServiceFormTypeID"), Guid.Empty);
                }

                // Guid.Empty, whether from a missing column or an empty value, means the row has
                // no additional service of this kind.
                Guid additionalServiceId = ConvertHelper.ParseGuid(Value(row, additionalPrefix + "ID"), Guid.Empty);
                if (additionalServiceId != Guid.Empty)
                {
                    // The additional service takes the additional currency already read into the
                    // item. Its OrderAmount falls back to the item's own amount. For example, with
                    // OrderAmount 3 and no AdditionalServiceOrderAmount, it is 3.
                    item.AdditionalService = new CheckoutServiceInfo
                    {
                        ServiceID = additionalServiceId,
                        ServiceName = ConvertHelper.ParseString(Value(row, additionalPrefix + "Name"), string.Empty),
                        ServiceArticleID = ConvertHelper.ParseString(Value(row, additionalPrefix + "ArticleID"), string.Empty),
                        Price = ConvertHelper.ParseDecimal(Value(row, additionalPrefix + "Amount"), decimal.Zero),
                        OrderAmount = ConvertHelper.ParseInt(Value(row, "AdditionalServiceOrderAmount"), item.OrderAmount),
                        ServiceCatalogCurrencySymbol = item.AdditionalServiceCatalogCurrencySymbol,
                        ServiceCatalogCurrencyId = item.AdditionalServiceCatalogCurrencyId
                    };
                }

                CheckoutServiceInfo parent;
                // Only rows read earlier are in items. So if a parent row comes after its element,
                // the element stays a top-level item with a checkbox.
                if (item.ParentItem != Guid.Empty && items.TryGetValue(item.ParentItem, out parent))
                {
                    // An element of a combined service is ordered with its parent, so it gets no
                    // checkbox of its own.
                    item.ShowCheckbox = false;
                    // For example, row A with ItemID a and then row B with ParentItem a puts B in
                    // A.ServiceSetServices, and B is not in the result.
                    parent.ServiceSetServices.Add(item);
                }
                else
                {
                    result.Add(item);
                }
                // The item is registered only after it has been placed, so a row whose ParentItem
                // equals its own ItemID cannot find itself. When two rows share an ItemID, the
                // first one stays the parent for later rows.
                if (item.ItemID != Guid.Empty && !items.ContainsKey(item.ItemID))
                    items.Add(item.ItemID, item);
            }
            return result.ToArray();
        }

        // The row's value of the column, or null when the table has no such column.
        private static object Value(DataRow row, string column)
        {
            // This lets GetCheckout read tables that never went through AppendAdditionalColumns.
            return row.Table.Columns.Contains(column) ? row[column] : null;
        }

        // The columns every booking checkout table has, followed by the order's own (extra).
        internal static IDictionary<string, string> BookingColumnDefinitions(IDictionary<string, string> extra)
        {
            // Keys are checkout column names and values are booking property paths. Several
            // columns share one path: ServiceAmount and ServiceSetAdditionalCharge both read
            // Price, and OrderAmount and AdditionalServiceOrderAmount both read OrderAmount.
            var columns = new Dictionary<string, string>
            {
                { "ServiceID", "Service.ID" },
                { "ID", "FragmentID" },
                { "ItemID", "ObjectID" },
                { "ParentItem", "Parent.ObjectID" },
                { "ServiceArticleID", "ServiceIDString" },
                { "ServiceFormObjectID", "CustomFormID" },
                { "ServiceFormTypeID", "CustomFormTypeId" },
                { "TechnicalTarget", "TargetID" },
                { "ServiceTargetType", "Service.TargetType" },
                { "AdditionalInstallationService", "AdditionalInstallationService" },
                { "PaymentMethod", "PaymentMethod" },
                { "PaymentMethodDisplay", "PaymentMethodDisplayString" },
                { "PaymentCycle", "PaymentCycle" },
                { "PaymentCycleDisplay", "PaymentCycleDisplayString" },
                { "ServiceSetPriceType", "PriceType" },
                { "ServiceSetAdditionalCharge", "Price" },
                { "ServiceSetSurcharge", "Surcharge" },
                { "ServiceAmount", "Price" },
                { "OrderAmount", "OrderAmount" },
                { "ServiceName", "ServiceName" },
                { "InstallationCharge", "ChargeType" },
                { "ServiceInstallationCharge", "AdditionalInstallationCharge" },
                { "AdditionalServiceOrderAmount", "OrderAmount" },
                { "RecipientDisplayName", "RecipientName" },
                { "AllowIdenticalInstances", "Service.AllowIdenticalInstances" },
                { "CreateMultipleBookings", "Service.CreateMultipleBookings" },
                { "ServiceCatalogCurrencySymbol", "Service.Catalog.CurrencySymbol" }
            };
            // An extra entry replaces a base entry with the same key and adds any other. extra
            // must not be null, since the foreach would throw on it.
            foreach (var column in extra)
                columns[column.Key] = column.Value;
            return columns;
        }

        // The bookings (with their elements and costs) an uninstallation or repair order is made of.
        internal static BookingsResponseInfo GetBookingsResponse(string bookingClause, Guid[] bookingObjectIds, string currencyCode, bool forUninstallation)
        {
            // bookingClause is a format template whose {0} receives the condition on the chosen
            // bookings. With RepairOrderHelper.BookingClause the result is that condition followed
            // by " AND Uninstalled = 0". An empty currencyCode is passed through unchanged.
            return BookingsRequest.GetBookings(new BookingsRequestInfo
            {
                WhereExpression = string.Format(bookingClause, AsqlHelper.BuildInCondition("[Expression-ObjectID]", bookingObjectIds)),
                CostsCurrencyCode = currencyCode,
                ForUninstallation = forUninstallation,
                LoadChildren = true,
                ExcludeAdditionalServices = true,
                UseCatalogFromBookingOrRecipient = true
            });
        }
    }
}
