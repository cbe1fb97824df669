/*
 * Turns an array of ServiceBookingInfo objects into a DataTable named "OrderServicesList", one row
 * per booking. The columns come from a fixed list of column name, column type and property path
 * entries. ConvertToDataTable builds the schema from that list, and FillBookingsDataRow then walks
 * every booking through the same list in the same order. For each entry it reads the booking's
 * value by property path, then overwrites certain columns with computed values: the parent
 * booking, the service group, a constant type ID and currency IDs. Because the columns and the row
 * values are both laid out from one shared array, column position and value position always line
 * up.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.UI.ExtensioMethods;
using talnerex.SPS.Contracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Utility.GlobalConfiguration;
using SPObjectKey = System.Guid;

namespace talnerex.Portal.UI.Components.DataTableConverters
{
    /// <summary>
    /// Holds no state: every method is static, and the mapping array and reflected property list
    /// are handed from method to method as arguments.
    /// </summary>
    internal class ServiceBookingListTableConverter
    {
        /// <summary>
        /// Builds a new mapping array on every call; ConvertToDataTable calls it once and passes
        /// that same array to FillBookingsDataRow, so column order and row value order match.
        /// </summary>
        private static PropertyMapping[] GetPropertiesMapping()
        {
            // Array order is column order. A dotted PropertyName is a path read below the booking,
            // e.g. "Service.RepairService.Price". An empty PropertyName never matches a reflected
            // property, so that column is set only by the special cases in FillBookingsDataRow or
            // stays unset. One property can feed several columns: OrderAmount fills OrderAmount,
            // AdditionalServiceOrderAmount and AmountRepair. Some names differ only in letter
            // case, such as AmountUnInstallation and AmountUninstallation; DataTable keeps them as
            // separate columns, but lookups by those names must then match case exactly.
            return new[]
            {
                new PropertyMapping{ ColumnName = "ServiceID", ColumnType = typeof(string), PropertyName = "ServiceIDString" },
                new PropertyMapping{ ColumnName = "ID", ColumnType = typeof(SPObjectKey), PropertyName = "FragmentID" },
                new PropertyMapping{ ColumnName = "ItemID", ColumnType = typeof(SPObjectKey), PropertyName = "ObjectID" },
                new PropertyMapping{ ColumnName = "ServiceFormObjectID", ColumnType = typeof(string), PropertyName = "CustomFormID" },
                new PropertyMapping{ ColumnName = "ServiceFormTypeID", ColumnType = typeof(string), PropertyName = "CustomFormTypeId" },
                new PropertyMapping{ ColumnName = "TechnicalTarget", ColumnType = typeof(SPObjectKey), PropertyName = "TargetID" },
                new PropertyMapping{ ColumnName = "ServiceTargetType", ColumnType = typeof(int), PropertyName = "Service.TargetType" },
                new PropertyMapping{ ColumnName = "AdditionalInstallationService", ColumnType = typeof(int), PropertyName = "AdditionalInstallationService" },
                new PropertyMapping{ ColumnName = "PaymentMethod", ColumnType = typeof(int), PropertyName = "PaymentMethod" },
                new PropertyMapping{ ColumnName = "PaymentMethodDisplay", ColumnType = typeof(string), PropertyName = "PaymentMethodDisplayString" },
                new PropertyMapping{ ColumnName = "PaymentCycle", ColumnType = typeof(int), PropertyName = "PaymentCycle" },
                new PropertyMapping{ ColumnName = "PaymentCycleDisplay", ColumnType = typeof(string), PropertyName = "PaymentCycleDisplayString" },
                new PropertyMapping{ ColumnName = "ServiceSetPriceType", ColumnType = typeof(int), PropertyName = "PriceType" },
                new PropertyMapping{ ColumnName = "SetPaymentMethod", ColumnType = typeof(int), PropertyName = "Parent.PaymentMethod" },
                new PropertyMapping{ ColumnName = "SetPaymentMethodDisplay", ColumnType = typeof(string), PropertyName = "Parent.PaymentMethodDisplayString" },
                new PropertyMapping{ ColumnName = "SetPaymentCycle", ColumnType = typeof(int), PropertyName = "Parent.PaymentCycle" },
                new PropertyMapping{ ColumnName = "SetPaymentCycleDisplay", ColumnType = typeof(string), PropertyName = "Parent.PaymentCycleDisplayString" },
                new PropertyMapping{ ColumnName = "PaymentAmount", ColumnType = typeof(decimal), PropertyName = "Price" },
                new PropertyMapping{ ColumnName = "OrderAmount", ColumnType = typeof(int), PropertyName = "OrderAmount" },
                new PropertyMapping{ ColumnName = "ServiceName", ColumnType = typeof(string), PropertyName = "ServiceName" },
                new PropertyMapping{ ColumnName = "InstallationCharge", ColumnType = typeof(int), PropertyName = "ChargeType" },
                new PropertyMapping{ ColumnName = "ServiceInstallationCharge", ColumnType = typeof(decimal), PropertyName = "AdditionalInstallationCharge" },
                new PropertyMapping{ ColumnName = "BookingTotalCosts", ColumnType = typeof(decimal), PropertyName = "TotalRecurringCostsInOneYear" },
                new PropertyMapping{ ColumnName = "BookingTotalUninstallationCharge", ColumnType = typeof(decimal), PropertyName = "TotalUninstallationCharge" },
                new PropertyMapping{ ColumnName = "UninstallationChargeType", ColumnType = typeof(int), PropertyName = "Service.UninstallationChargeType" },
                new PropertyMapping{ ColumnName = "UnInstallationChargeDisplay", ColumnType = typeof(string), PropertyName = "ChargeTypeDisplayString" },
                new PropertyMapping{ ColumnName = "AdditionalUninstallationCharge", ColumnType = typeof(decimal), PropertyName = "Service.AdditionalUninstallationCharge" },
                new PropertyMapping{ ColumnName = "AdditionalServiceOrderAmount", ColumnType = typeof(int), PropertyName = "OrderAmount" },
                new PropertyMapping{ ColumnName = "UnInstallationServiceAmount", ColumnType = typeof(decimal), PropertyName = "Service.UnInstallationService.Price" },
                new PropertyMapping{ ColumnName = "UnInstallationServiceID", ColumnType = typeof(SPObjectKey), PropertyName = "Service.UnInstallationService.ID" },
                new PropertyMapping{ ColumnName = "UnInstallationServiceName", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.ServiceName" },
                new PropertyMapping{ ColumnName = "AmountUnInstallation", ColumnType = typeof(int), PropertyName = "Service.AmountUnInstallation" },
                new PropertyMapping{ ColumnName = "UnInstallationServiceArticleID", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.ServiceID" },
                new PropertyMapping{ ColumnName = "AdditionalUnInstallationServicePaymentMethod", ColumnType = typeof(int), PropertyName = "Service.UnInstallationService.PaymentMethod" },
                new PropertyMapping{ ColumnName = "AdditionalUnInstallationServicePaymentMethodString", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.PaymentMethodDisplayString" },
                new PropertyMapping{ ColumnName = "AdditionalUnInstallationServicePaymentCycle", ColumnType = typeof(int), PropertyName = "Service.UnInstallationService.PaymentCycle" },
                new PropertyMapping{ ColumnName = "AdditionalUnInstallationServicePaymentCycleString", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.PaymentCycleDisplayString" },
                new PropertyMapping{ ColumnName = "RepairChargeType", ColumnType = typeof(int), PropertyName = "Service.RepairChargeType" },
                new PropertyMapping{ ColumnName = "RepairChargeDisplay", ColumnType = typeof(string), PropertyName = "ChargeTypeDisplayString" },
                new PropertyMapping{ ColumnName = "AdditionalRepairCharge", ColumnType = typeof(decimal), PropertyName = "Service.AdditionalRepairCharge" },
                new PropertyMapping{ ColumnName = "RepairServiceAmount", ColumnType = typeof(decimal), PropertyName = "Service.RepairService.Price" },
                new PropertyMapping{ ColumnName = "RepairServiceID", ColumnType = typeof(SPObjectKey), PropertyName = "Service.RepairService.ID" },
                new PropertyMapping{ ColumnName = "RepairServiceName", ColumnType = typeof(string), PropertyName = "Service.RepairService.ServiceName" },
                new PropertyMapping{ ColumnName = "AmountRepair", ColumnType = typeof(int), PropertyName = "OrderAmount" },
                new PropertyMapping{ ColumnName = "RepairServiceArticleID", ColumnType = typeof(string), PropertyName = "Service.RepairService.ServiceID" },
                new PropertyMapping{ ColumnName = "AdditionalRepairServicePaymentMethod", ColumnType = typeof(int), PropertyName = "Service.RepairService.PaymentMethod" },
                new PropertyMapping{ ColumnName = "AdditionalRepairServicePaymentMethodString", ColumnType = typeof(string), PropertyName = "Service.RepairService.PaymentMethodDisplayString" },
                new PropertyMapping{ ColumnName = "AdditionalRepairServicePaymentCycle", ColumnType = typeof(int), PropertyName = "Service.RepairService.PaymentCycle" },
                new PropertyMapping{ ColumnName = "AdditionalRepairServicePaymentCycleString", ColumnType = typeof(string), PropertyName = "Service.RepairService.PaymentCycleDisplayString" },
                new PropertyMapping{ ColumnName = "RecipientDisplayName", ColumnType = typeof(string), PropertyName = "RecipientName" },
                new PropertyMapping{ ColumnName = "AllowIdenticalInstances", ColumnType = typeof(int), PropertyName = "Service.AllowIdenticalInstances" },
                new PropertyMapping{ ColumnName = "CreateMultipleBookings", ColumnType = typeof(int), PropertyName = "Service.CreateMultipleBookings" },
                new PropertyMapping{ ColumnName = "ParentItem", ColumnType = typeof(SPObjectKey), PropertyName = string.Empty },
                new PropertyMapping{ ColumnName = "UsedInTypeSPSArticleTypeGroup", ColumnType = typeof(SPObjectKey), PropertyName = string.Empty },
                new PropertyMapping{ ColumnName = "UsedInTypeSVCServiceTypeConfigGroup", ColumnType = typeof(SPObjectKey), PropertyName = string.Empty },
                new PropertyMapping{ ColumnName = "UsedInTypeSVCServiceTypeBundle", ColumnType = typeof(SPObjectKey), PropertyName = string.Empty },
                new PropertyMapping{ ColumnName = "BookingCurrencyCode", ColumnType = typeof(string), PropertyName = "CurrencyCode" },
                new PropertyMapping{ ColumnName = "ServiceCatalogCurrencySymbol", ColumnType = typeof(string), PropertyName = "Service.Catalog.CurrencySymbol" },
                new PropertyMapping{ ColumnName = "ServiceCatalogCurrencyId", ColumnType = typeof(SPObjectKey), PropertyName = string.Empty }, // see CurrencyHelper
                new PropertyMapping{ ColumnName = "AdditionalServiceCatalogCurrencySymbol", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.Catalog.CurrencySymbol" },
                new PropertyMapping{ ColumnName = "AdditionalServiceCatalogCurrencyId", ColumnType = typeof(SPObjectKey), PropertyName = string.Empty }, // see CurrencyHelper
                new PropertyMapping{ ColumnName = "Expression-ObjectID", ColumnType = typeof(SPObjectKey), PropertyName = "ObjectID" },
                new PropertyMapping{ ColumnName = "BookingID", ColumnType = typeof(string), PropertyName = "BookingID" },
                new PropertyMapping{ ColumnName = "Service", ColumnType = typeof(SPObjectKey), PropertyName = "ServiceID" },
                new PropertyMapping{ ColumnName = "ServiceImageURL", ColumnType = typeof(string), PropertyName = "Service.ImagePath" },
                new PropertyMapping{ ColumnName = "ProvisionedDate", ColumnType = typeof(DateTime), PropertyName = "ProvisionedDate" },
                new PropertyMapping{ ColumnName = "Order", ColumnType = typeof(SPObjectKey), PropertyName = "OrderID" },
                new PropertyMapping{ ColumnName = "RecipientID", ColumnType = typeof(SPObjectKey), PropertyName = "Recipient" },
                new PropertyMapping{ ColumnName = "RecipientDisplay", ColumnType = typeof(string), PropertyName = "RecipientName" },
                new PropertyMapping{ ColumnName = "RequiredServicesCount", ColumnType = typeof(int), PropertyName = "Service.RequiredServicesCount" },
                new PropertyMapping{ ColumnName = "TargetComputerID", ColumnType = typeof(SPObjectKey), PropertyName = "TargetComputerId" },
                new PropertyMapping{ ColumnName = "IsReturnAllowed", ColumnType = typeof(int), PropertyName = "IsReturnAllowed" },
                new PropertyMapping{ ColumnName = "IsRebookAllowed", ColumnType = typeof(int), PropertyName = "IsRebookAllowed" },
                new PropertyMapping{ ColumnName = "IsRepairAllowed", ColumnType = typeof(int), PropertyName = "IsRepairAllowed" },
                new PropertyMapping{ ColumnName = "IsRateAllowed", ColumnType = typeof(int), PropertyName = "IsRateAllowed" },
                new PropertyMapping{ ColumnName = "SoftwareID", ColumnType = typeof(SPObjectKey), PropertyName = "Service.SoftwareId" },
                new PropertyMapping{ ColumnName = "ServiceTypeValue", ColumnType = typeof(int), PropertyName = "Service.ServiceType" },
                new PropertyMapping{ ColumnName = "ServiceTypeDisplayString", ColumnType = typeof(string), PropertyName = "Service.ServiceTypeDisplayString" },
                new PropertyMapping{ ColumnName = "CostCenterDisplay", ColumnType = typeof(string), PropertyName = "CostCenterName" },
                new PropertyMapping{ ColumnName = "UninstallationCharge", ColumnType = typeof(int), PropertyName = "Service.UninstallationChargeType" },
                new PropertyMapping{ ColumnName = "AdditionalUnInstallationCharge", ColumnType = typeof(decimal), PropertyName = "Service.AdditionalUninstallationCharge" },
                new PropertyMapping{ ColumnName = "AmountUninstallation", ColumnType = typeof(int), PropertyName = "Service.AmountUnInstallation" },
                new PropertyMapping{ ColumnName = "UninstallationService", ColumnType = typeof(SPObjectKey), PropertyName = "Service.AdditionalUninstallationService" },
                new PropertyMapping{ ColumnName = "UninstallationServicePrice", ColumnType = typeof(decimal), PropertyName = "Service.UnInstallationService.Price" },
                new PropertyMapping{ ColumnName = "UninstallationServiceName", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.ServiceName" },
                new PropertyMapping{ ColumnName = "UninstallationServicePaymentMethodDisplay", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.PaymentMethodDisplayString" },
                new PropertyMapping{ ColumnName = "OrderID", ColumnType = typeof(string), PropertyName = "OrderTicketNumber" },
                new PropertyMapping{ ColumnName = "RequestorDisplay", ColumnType = typeof(string), PropertyName = "OrderRequestorName" },
                new PropertyMapping{ ColumnName = "TargetAccount", ColumnType = typeof(string), PropertyName = "TargetAccountName" },
                new PropertyMapping{ ColumnName = "TargetTypeID", ColumnType = typeof(SPObjectKey), PropertyName = "TargetTypeId" },
                new PropertyMapping{ ColumnName = "TargetObjectID", ColumnType = typeof(SPObjectKey), PropertyName = "TargetObjectId" },
                new PropertyMapping{ ColumnName = "TargetComputer", ColumnType = typeof(string), PropertyName = "TargetComputerName" },
                new PropertyMapping{ ColumnName = "TargetService", ColumnType = typeof(string), PropertyName = "TargetServiceName" },
                new PropertyMapping{ ColumnName = "InstanceTypeID", ColumnType = typeof(SPObjectKey), PropertyName = "InstanceTypeId" },
                new PropertyMapping{ ColumnName = "InstanceAssetID", ColumnType = typeof(SPObjectKey), PropertyName = "InstanceAssetId" },
                new PropertyMapping{ ColumnName = "TargetAssetID", ColumnType = typeof(SPObjectKey), PropertyName = "TargetAssetId" },
                new PropertyMapping{ ColumnName = "InstanceDisplay", ColumnType = typeof(string), PropertyName = "InstanceName" },
                new PropertyMapping{ ColumnName = "ComputerLogonDate", ColumnType = typeof(DateTime), PropertyName = "InstanceComputerLogonDate" },
                new PropertyMapping{ ColumnName = "TypeID", ColumnType = typeof(SPObjectKey), PropertyName = string.Empty },
            };
        }

        /// <summary>
        /// Returns a table whose schema is always the full mapping list, with one row added for
        /// each booking in the input array.
        /// </summary>
        public static DataTable ConvertToDataTable(ServiceBookingInfo[] bookings)
        {
            var mappings = GetPropertiesMapping();

            // Only public instance properties of ServiceBookingInfo are candidates;
            // FillBookingsDataRow uses this list just to check that a mapping's top-level property
            // exists before reading it.
            var props = typeof(ServiceBookingInfo).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            var result = new DataTable("OrderServicesList");

            foreach (var mapping in mappings)
            {
                // Columns are added in mapping order with the declared CLR type, so a value later
                // placed at the same index must fit that type.
                result.Columns.Add(mapping.ColumnName, mapping.ColumnType);
            }

            // A null array yields the schema with zero rows; an empty array gives the same result
            // through the loop doing nothing.
            if (bookings != null)
            {
                FillBookingsDataRow(mappings, props, bookings, result);
            }
            return result;
        }

        /// <summary>
        /// Fills one row per booking, walking the mappings in array order. A cell first gets the
        /// value read by property path when the top-level property exists. A later special case for
        /// that column then replaces it. Cells that match no rule stay unset.
        /// </summary>
        private static void FillBookingsDataRow(PropertyMapping[] mappings, PropertyInfo[] props, ServiceBookingInfo[] bookings, DataTable table)
        {
            foreach (var booking in bookings)
            {
                // Sized to the mapping count so that slot i lines up with column i; slots no rule
                // touches remain null.
                var row = new object[mappings.Count()];
                int index = 0;
                foreach (var mapping in mappings)
                {
                    // Find only decides whether to read; if several properties matched, which one
                    // is returned would not matter, because the read below uses the mapping's full
                    // path, not the found PropertyInfo.
                    var prop = props.ToList().Find((p) =>
                    {
                        // Example: "Service.UnInstallationService.Price" splits into three parts
                        // and matches the property named "Service"; "PaymentMethod" splits into
                        // one part and must match by full name; string.Empty splits into one empty
                        // part and matches nothing.
                        var temp = mapping.PropertyName.Split('.');
                        return p.Name == mapping.PropertyName || (temp.Length > 1 && p.Name == temp[0]);
                    });
                    if(prop != null)
                    {
                        // The full dotted path goes to the GetPropertyValue extension, which
                        // resolves the nested value.
                        row[index] = booking.GetPropertyValue(mapping.PropertyName);
                    }

                    // A booking whose ParentBookingId is Guid.Empty leaves ParentItem unset, so
                    // only child bookings carry a parent reference.
                    if (mapping.ColumnName == "ParentItem" && booking.ParentBookingId != SPObjectKey.Empty)
                    {
                        row[index] = booking.ParentBookingId;
                    }

                    // && binds tighter than ||, so each column name is paired only with its own
                    // type constant. booking.Service is read only after the column name has
                    // matched. For a given booking, at most the one column whose type constant
                    // equals Service.TypeID gets Service.ObjectID; the other two stay unset.
                    if (mapping.ColumnName == "UsedInTypeSPSArticleTypeGroup" && booking.Service.TypeID == PortalConsts.ServiceSetTypeID ||
                        mapping.ColumnName == "UsedInTypeSVCServiceTypeConfigGroup" && booking.Service.TypeID == PortalConsts.ConfigurationGroupTypeID ||
                        mapping.ColumnName == "UsedInTypeSVCServiceTypeBundle" && booking.Service.TypeID == PortalConsts.ServiceBundleTypeID
                    )
                    {
                        row[index] = booking.Service.ObjectID;
                    }
                    // Every row gets the same ServiceBookingTypeID constant in this column,
                    // whatever the booking holds.
                    if (mapping.ColumnName == "TypeID")
                    {
                        row[index] = PortalConsts.ServiceBookingTypeID;
                    }

                    // Compared without regard to case through StringsEqual. Unlike ParentItem,
                    // both currency columns are always written, falling back to Guid.Empty rather
                    // than staying unset.
                    if (StringsEqual(mapping.ColumnName, "ServiceCatalogCurrencyId"))
                    {
                        // With no catalog, no lookup is made. Otherwise the catalog's currency
                        // code is looked up through CurrencyHelper, and a null result also falls
                        // back to Guid.Empty.
                        var currency = booking.Service.Catalog == null ? null : CurrencyHelper.GetActiveCurrencyByCode(booking.Service.Catalog.CurrencyCode, false);
                        row[index] = currency == null ? Guid.Empty : currency.ID;
                    }
                    if (StringsEqual(mapping.ColumnName, "AdditionalServiceCatalogCurrencyId"))
                    {
                        // UnInstallationService has to be cast to ServiceInfo to reach Catalog. A
                        // missing uninstallation service or a missing catalog both give Guid.Empty
                        // without a currency lookup.
                        var currency = booking.Service.UnInstallationService == null || ((ServiceInfo) booking.Service.UnInstallationService).Catalog == null ? null : CurrencyHelper.GetActiveCurrencyByCode(((ServiceInfo) booking.Service.UnInstallationService).Catalog.CurrencyCode, false);
                        row[index] = currency == null ? Guid.Empty : currency.ID;
                    }

                    // Advanced once per mapping, after all special cases, so every rule above
                    // writes into the slot of the current column.
                    ++index;
                }
                // The finished array is added positionally, slot i going to column i.
                table.Rows.Add(row);
            }
        }

        /// <summary>
        /// Ordinal, case-insensitive equality: "servicecatalogcurrencyid" and
        /// "ServiceCatalogCurrencyId" compare equal, while strings of different length never do.
        /// </summary>
        private static bool StringsEqual(string str1, string str2)
        {
            return string.Compare(str1, str2, StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
