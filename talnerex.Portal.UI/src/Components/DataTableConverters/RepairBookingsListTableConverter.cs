/*
 * Flattens an array of service bookings, including their nested child bookings, into an ADO.NET
 * DataTable named "RepairBookingsList". The columns come from a fixed list of mappings, each
 * giving a column name, a column type and a dotted property path. ConvertToDataTable builds the
 * schema from that list, then FillBookingsDataRow walks each booking and reads each mapped path
 * through the GetPropertyValue extension. It then overrides a handful of columns whose values need
 * conditions or currency lookups. Because child bookings are written recursively right after their
 * parent, the rows come out in depth-first order.
 */
using System;
using System.Data;
using talnerex.SPS.Contracts.Portal.DataContracts;
using System.Reflection;
using System.Linq;
using talnerex.Portal.UI.ExtensioMethods;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.Common.DataContracts;

namespace talnerex.Portal.UI.Components.DataTableConverters
{
    /// <summary>
    /// Holds no state; every member is static, so the mapping list is rebuilt on each conversion.
    /// </summary>
    internal class RepairBookingsListTableConverter
    {
        /// <summary>
        /// Each entry's path starts at ServiceBookingInfo, for example
        /// "Service.RepairService.Price". Column names must stay unique, since
        /// DataTable.Columns.Add throws DuplicateNameException on a repeated name. Paths may
        /// repeat: "ServiceID" and "Service" both read Service.ID, and "ServiceSetAdditionalCharge"
        /// and "ServiceAmount" both read Price. An empty path never matches a property, so those
        /// columns get a value only from the special cases in FillBookingsDataRow.
        /// </summary>
        private static PropertyMapping[] GetPropertiesMapping()
        {
            PropertyMapping[] properties = new PropertyMapping[]{
                    new PropertyMapping() { ColumnName = "ServiceID", ColumnType = typeof(Guid), PropertyName = "Service.ID"},
                    new PropertyMapping() { ColumnName = "Service", ColumnType = typeof(Guid), PropertyName = "Service.ID" },
                    new PropertyMapping() { ColumnName = "ID", ColumnType = typeof(Guid), PropertyName = "FragmentID" },
                    new PropertyMapping() { ColumnName = "ItemID", ColumnType = typeof(Guid), PropertyName = "ObjectID" },
                    new PropertyMapping() { ColumnName = "ServiceArticleID", ColumnType = typeof(string), PropertyName = "ServiceIDString" },
                    new PropertyMapping() { ColumnName = "ServiceFormObjectID", ColumnType = typeof(string), PropertyName = "CustomFormID" },
                    new PropertyMapping() { ColumnName = "ServiceFormTypeID", ColumnType = typeof(string), PropertyName = "CustomFormTypeId" },
                    new PropertyMapping() { ColumnName = "TechnicalTarget", ColumnType = typeof(Guid), PropertyName = "TargetID" },
                    new PropertyMapping() { ColumnName = "ServiceTargetType", ColumnType = typeof(int), PropertyName = "Service.TargetType" },
                    new PropertyMapping() { ColumnName = "AdditionalInstallationService", ColumnType = typeof(int), PropertyName = "AdditionalInstallationService" },
                    new PropertyMapping() { ColumnName = "PaymentMethod", ColumnType = typeof(int), PropertyName = "PaymentMethod" },
                    new PropertyMapping() { ColumnName = "PaymentMethodDisplay", ColumnType = typeof(string), PropertyName = "PaymentMethodDisplayString" },
                    new PropertyMapping() { ColumnName = "PaymentCycle", ColumnType = typeof(int), PropertyName = "PaymentCycle" },
                    new PropertyMapping() { ColumnName = "PaymentCycleDisplay", ColumnType = typeof(string), PropertyName = "PaymentCycleDisplayString" },
                    new PropertyMapping() { ColumnName = "ServiceSetPriceType", ColumnType = typeof(int), PropertyName = "PriceType" },
                    new PropertyMapping() { ColumnName = "ServiceSetAdditionalCharge", ColumnType = typeof(decimal), PropertyName = "Price" },
                    new PropertyMapping() { ColumnName = "ServiceSetSurcharge", ColumnType = typeof(decimal), PropertyName = "Surcharge" },
                    new PropertyMapping() { ColumnName = "SetPaymentMethod", ColumnType = typeof(int), PropertyName = "Parent.PaymentMethod" },
                    new PropertyMapping() { ColumnName = "SetPaymentMethodDisplay", ColumnType = typeof(string), PropertyName = "Parent.PaymentMethodDisplayString" },
                    new PropertyMapping() { ColumnName = "SetPaymentCycle", ColumnType = typeof(int), PropertyName = "Parent.PaymentCycle" },
                    new PropertyMapping() { ColumnName = "SetPaymentCycleDisplay", ColumnType = typeof(string), PropertyName = "Parent.PaymentCycleDisplayString" },
                    new PropertyMapping() { ColumnName = "ServiceAmount", ColumnType = typeof(decimal), PropertyName = "Price" },
                    new PropertyMapping() { ColumnName = "OrderAmount", ColumnType = typeof(int), PropertyName = "OrderAmount" },
                    new PropertyMapping() { ColumnName = "ServiceName", ColumnType = typeof(string), PropertyName = "ServiceName" },
                    new PropertyMapping() { ColumnName = "InstallationCharge", ColumnType = typeof(int), PropertyName = "ChargeType" },
                    new PropertyMapping() { ColumnName = "ServiceInstallationCharge", ColumnType = typeof(decimal), PropertyName = "AdditionalInstallationCharge" },
                    new PropertyMapping() { ColumnName = "UninstallationChargeType", ColumnType = typeof(int), PropertyName = "Service.UninstallationChargeType" },
                    new PropertyMapping() { ColumnName = "UnInstallationChargeDisplay", ColumnType = typeof(string), PropertyName = "ChargeTypeDisplayString" },
                    new PropertyMapping() { ColumnName = "AdditionalUninstallationCharge", ColumnType = typeof(decimal), PropertyName = "Service.AdditionalUninstallationCharge" },
                    new PropertyMapping() { ColumnName = "AdditionalServiceOrderAmount", ColumnType = typeof(int), PropertyName = "OrderAmount" },
                    new PropertyMapping() { ColumnName = "UnInstallationServiceAmount", ColumnType = typeof(decimal), PropertyName = "Service.UnInstallationService.Price" },
                    new PropertyMapping() { ColumnName = "UnInstallationServiceID", ColumnType = typeof(Guid), PropertyName = "Service.UnInstallationService.ID" },
                    new PropertyMapping() { ColumnName = "UnInstallationServiceName", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.ServiceName" },
                    new PropertyMapping() { ColumnName = "AmountUnInstallation", ColumnType = typeof(int), PropertyName = "Service.AmountUnInstallation" },
                    new PropertyMapping() { ColumnName = "UnInstallationServiceArticleID", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.ServiceID" },
                    new PropertyMapping() { ColumnName = "AdditionalUnInstallationServicePaymentMethod", ColumnType = typeof(int), PropertyName = "Service.UnInstallationService.PaymentMethod" },
                    new PropertyMapping() { ColumnName = "AdditionalUnInstallationServicePaymentMethodString", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.PaymentMethodDisplayString" },
                    new PropertyMapping() { ColumnName = "AdditionalUnInstallationServicePaymentCycle", ColumnType = typeof(int), PropertyName = "Service.UnInstallationService.PaymentCycle" },
                    new PropertyMapping() { ColumnName = "AdditionalUnInstallationServicePaymentCycleString", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.PaymentCycleDisplayString" },
                    new PropertyMapping() { ColumnName = "RepairChargeType", ColumnType = typeof(int), PropertyName = "Service.RepairChargeType" },
                    new PropertyMapping() { ColumnName = "RepairChargeDisplay", ColumnType = typeof(string), PropertyName = "ChargeTypeDisplayString" },
                    new PropertyMapping() { ColumnName = "AdditionalRepairCharge", ColumnType = typeof(decimal), PropertyName = "Service.AdditionalRepairCharge" },
                    new PropertyMapping() { ColumnName = "RepairServiceAmount", ColumnType = typeof(decimal), PropertyName = "Service.RepairService.Price" },
                    new PropertyMapping() { ColumnName = "RepairServiceID", ColumnType = typeof(Guid), PropertyName = "Service.RepairService.ID" },
                    new PropertyMapping() { ColumnName = "AdditionalRepairService", ColumnType = typeof(Guid), PropertyName = "Service.RepairService.ID" },
                    new PropertyMapping() { ColumnName = "RepairServiceName", ColumnType = typeof(string), PropertyName = "Service.RepairService.ServiceName" },
                    new PropertyMapping() { ColumnName = "AmountRepair", ColumnType = typeof(int), PropertyName = "OrderAmount" },
                    new PropertyMapping() { ColumnName = "RepairServiceArticleID", ColumnType = typeof(string), PropertyName = "Service.RepairService.ServiceID" },
                    new PropertyMapping() { ColumnName = "AdditionalRepairServicePaymentMethod", ColumnType = typeof(int), PropertyName = "Service.RepairService.PaymentMethod" },
                    new PropertyMapping() { ColumnName = "AdditionalRepairServicePaymentMethodString", ColumnType = typeof(string), PropertyName = "Service.RepairService.PaymentMethodDisplayString" },
                    new PropertyMapping() { ColumnName = "AdditionalRepairServicePaymentCycle", ColumnType = typeof(int), PropertyName = "Service.RepairService.PaymentCycle" },
                    new PropertyMapping() { ColumnName = "AdditionalRepairServicePaymentCycleString", ColumnType = typeof(string), PropertyName = "Service.RepairService.PaymentCycleDisplayString" },
                    new PropertyMapping() { ColumnName = "RecipientDisplayName", ColumnType = typeof(string), PropertyName = "RecipientName" },
                    new PropertyMapping() { ColumnName = "AllowIdenticalInstances", ColumnType = typeof(int), PropertyName = "Service.AllowIdenticalInstances" },
                    new PropertyMapping() { ColumnName = "CreateMultipleBookings", ColumnType = typeof(int), PropertyName = "Service.CreateMultipleBookings" },
                    new PropertyMapping() { ColumnName = "ParentItem", ColumnType = typeof(Guid), PropertyName = "" },
                    new PropertyMapping() { ColumnName = "UsedInTypeSPSArticleTypeGroup", ColumnType = typeof(Guid), PropertyName = "" },
                    new PropertyMapping() { ColumnName = "UsedInTypeSVCServiceTypeConfigGroup", ColumnType = typeof(Guid), PropertyName = "" },
                    new PropertyMapping() { ColumnName = "UsedInTypeSVCServiceTypeBundle", ColumnType = typeof(Guid), PropertyName = "" },
                    new PropertyMapping() { ColumnName = "ServiceCatalogCurrencySymbol", ColumnType = typeof(string), PropertyName = "Service.Catalog.CurrencySymbol" },
                    new PropertyMapping() { ColumnName = "ServiceCatalogCurrencyId", ColumnType = typeof(Guid), PropertyName = ""},
                    new PropertyMapping() { ColumnName = "AdditionalServiceCatalogCurrencySymbol", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.Catalog.CurrencySymbol" },
                    new PropertyMapping() { ColumnName = "AdditionalServiceCatalogCurrencyId", ColumnType = typeof(Guid), PropertyName = ""}
                };

            return properties;
        }

        /// <summary>
        /// A null bookings array returns a table that has the full schema but no rows, and an empty
        /// array gives the same result. Each value must fit its column's declared type, or adding
        /// the row fails.
        /// </summary>
        public static DataTable ConvertToDataTable(ServiceBookingInfo[] bookings)
        {
            PropertyMapping[] properties = GetPropertiesMapping();
            // Only public instance properties are listed. They are used to check that the first
            // segment of a mapping path exists before the path is read.
            PropertyInfo[] itemProps = typeof(ServiceBookingInfo).GetProperties(BindingFlags.Instance | BindingFlags.Public);

            DataTable table = new DataTable("RepairBookingsList");
            foreach (var property in properties)
            {
                // Columns are added in mapping order, and FillBookingsDataRow places values by the
                // same index, so the two orders must never diverge.
                table.Columns.Add(property.ColumnName, property.ColumnType);
            }

            if (bookings != null)
            {
                FillBookingsDataRow(properties, itemProps, bookings, table);
            }
            return table;
        }

        /// <summary>
        /// Calls itself for child bookings, passing the already built mappings and property list
        /// down rather than rebuilding them at each level.
        /// </summary>
        private static void FillBookingsDataRow(PropertyMapping[] mappings, PropertyInfo[] props, ServiceBookingInfo[] bookings, DataTable table)
        {
            foreach (var item in bookings)
            {
                // Holds one slot per mapping. A slot that no branch below sets stays null.
                object[] values = new object[mappings.Count()];

                int index = 0;
                foreach (var mapping in mappings)
                {
                    // A property matches if its name equals the whole path or, for a dotted path,
                    // the first segment. For example, "Service.RepairService.Price" splits into
                    // three parts and matches the property "Service", while "ServiceIDString" has
                    // no dot and must match exactly. An empty path splits into a single empty name
                    // and matches nothing.
                    PropertyInfo prop = props.ToList().Find(p => { var names = mapping.PropertyName.Split(new char[] { '.' }); return p.Name == mapping.PropertyName || (names.Length > 1 && p.Name == names[0]); });
                    if (prop != null)
                    {
                        // The whole dotted path is handed to the extension, not just the first
                        // segment that was matched above.
                        values[index] = item.GetPropertyValue(mapping.PropertyName);
                    }

                    // Only bookings that carry a non-empty parent id get this column, so top-level
                    // rows leave it unset.
                    if (mapping.ColumnName == "ParentItem" && item.ParentBookingId != Guid.Empty)
                    {
                        values[index] = item.ParentBookingId;
                    }

                    // These three columns have empty paths, so this is their only source. Each one
                    // receives the service's ObjectID only when Service.TypeID equals that
                    // column's type constant.
                    if ((mapping.ColumnName == "UsedInTypeSPSArticleTypeGroup" && item.Service.TypeID == PortalConsts.ServiceSetTypeID) ||
                        (mapping.ColumnName == "UsedInTypeSVCServiceTypeConfigGroup" && item.Service.TypeID == PortalConsts.ConfigurationGroupTypeID) ||
                        (mapping.ColumnName == "UsedInTypeSVCServiceTypeBundle" && item.Service.TypeID == PortalConsts.ServiceBundleTypeID))
                    {
                        values[index] = item.Service.ObjectID;
                    }

                    // Replaces whatever the path read with the catalog symbol, or an empty string
                    // when the service or its catalog is missing.
                    if (mapping.ColumnName == "ServiceCatalogCurrencySymbol")
                    {
                        values[index] = GetServiceCatalogSymbol(item);
                    }
                    // Takes the symbol from the RepairService's catalog, which replaces the value
                    // read through this mapping's own UnInstallationService path.
                    if (mapping.ColumnName == "AdditionalServiceCatalogCurrencySymbol")
                    {
                        values[index] = GetAdditionalServiceCatalogSymbol(item);
                    }
                    // Compares names ignoring case, unlike the == checks above. The id is
                    // Guid.Empty when there is no catalog or when the lookup by currency code
                    // returns null.
                    if (StringsEqual(mapping.ColumnName, "ServiceCatalogCurrencyId"))
                    {
                        var currency = item.Service.Catalog != null ? CurrencyHelper.GetActiveCurrencyByCode(item.Service.Catalog.CurrencyCode, false) : null;
                        values[index] = currency != null ? currency.ID : Guid.Empty;
                    }
                    if (StringsEqual(mapping.ColumnName, "AdditionalServiceCatalogCurrencyId"))
                    {
                        // RepairService is cast to ServiceInfo to reach its Catalog. As with the
                        // column above, a missing RepairService, catalog or currency leaves
                        // Guid.Empty.
                        var currency = item.Service.RepairService != null && ((ServiceInfo)item.Service.RepairService).Catalog != null ?
                                       CurrencyHelper.GetActiveCurrencyByCode(((ServiceInfo)item.Service.RepairService).Catalog.CurrencyCode, false) : null;
                        values[index] = currency != null ? currency.ID : Guid.Empty;
                    }

                    // The index advances for every mapping, matched or not, so each value stays
                    // aligned with its column.
                    index++;
                }

                // The parent row goes in first, and then its children are added straight after it.
                table.Rows.Add(values);

                // Child bookings reuse the same mappings and property list, so they share the
                // table's schema. Each nesting level adds one more recursion depth.
                if (item.ChildServices != null)
                {
                    FillBookingsDataRow(mappings, props, item.ChildServices, table);
                }
            }
        }

        /// <summary>
        /// Uses an ordinal, case-insensitive comparison, so "serviceCatalogCurrencyId" matches
        /// "ServiceCatalogCurrencyId". Two null strings also compare equal.
        /// </summary>
        private static bool StringsEqual(string str1, string str2)
        {
            return string.Compare(str1, str2, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Each link in the chain is checked, so a missing booking, service or catalog yields an
        /// empty string rather than null.
        /// </summary>
        private static string GetServiceCatalogSymbol(ServiceBookingInfo booking)
        {
            if (booking != null && booking.Service != null && booking.Service.Catalog != null)
            {
                return booking.Service.Catalog.CurrencySymbol;
            }
            return string.Empty;
        }

        /// <summary>
        /// Follows the same rule as GetServiceCatalogSymbol, but goes through RepairService cast to
        /// ServiceInfo to reach its Catalog.
        /// </summary>
        private static string GetAdditionalServiceCatalogSymbol(ServiceBookingInfo booking)
        {
            if (booking != null && booking.Service != null && booking.Service.RepairService != null && ((ServiceInfo)booking.Service.RepairService).Catalog != null)
            {
                return ((ServiceInfo)booking.Service.RepairService).Catalog.CurrencySymbol;
            }
            return string.Empty;
        }
    }
}
