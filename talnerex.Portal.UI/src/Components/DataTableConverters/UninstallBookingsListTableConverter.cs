/*
 * Flattens an array of service bookings, including their nested child bookings, into a DataTable
 * for an uninstall bookings grid. GetPropertiesMapping fixes each column's name, type and the
 * booking property path that feeds it, and the array order becomes the column order.
 * ConvertToDataTable builds the schema from those mappings, and FillBookingsDataRow then adds one
 * row per booking, depth first. Most cells are read by reflection through a dotted property path.
 * A few are set or overwritten by special cases: the parent booking id, the service object id for
 * group types, and catalog currency symbols and ids looked up through CurrencyHelper.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.Portal.UI.ExtensioMethods;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.Components.DataTableConverters
{
    /// <summary>
    /// Helper class to convert serviceBookingInfo[] to a 1 to 1 Datatable.
    /// </summary>
    internal class UninstallBookingsListTableConverter
    {
        /// <summary>
        /// Allocation of MCONTROL Datatable columnname to several service property 
        /// N.B.: respecting order of columns in Controller Grid
        /// </summary>
        private static PropertyMapping[] GetPropertiesMapping()
        {
            // The array size must equal the number of assigned slots, 0 to 49 here. An unassigned
            // slot stays null, and ConvertToDataTable would then throw when it reads
            // mapping.ColumnName, so a new column needs both a new index and a larger size.
            PropertyMapping[] mappings = new PropertyMapping[50];

            mappings[0] = new PropertyMapping { ColumnName = "ServiceID", ColumnType = typeof(Guid), PropertyName = "Service.ID" };
            // Two columns can share one source path, so ServiceID and Service both receive
            // Service.ID.
            mappings[1] = new PropertyMapping { ColumnName = "Service", ColumnType = typeof(Guid), PropertyName = "Service.ID" };
            mappings[2] = new PropertyMapping { ColumnName = "ID", ColumnType = typeof(Guid), PropertyName = "FragmentID" };
            mappings[3] = new PropertyMapping { ColumnName = "ItemID", ColumnType = typeof(Guid), PropertyName = "ObjectID" };
            mappings[4] = new PropertyMapping { ColumnName = "ServiceArticleID", ColumnType = typeof(string), PropertyName = "ServiceIDString" };
            mappings[5] = new PropertyMapping { ColumnName = "ServiceFormObjectID", ColumnType = typeof(string), PropertyName = "CustomFormID" };
            mappings[6] = new PropertyMapping { ColumnName = "ServiceFormTypeID", ColumnType = typeof(string), PropertyName = "CustomFormTypeId" };
            mappings[7] = new PropertyMapping { ColumnName = "TechnicalTarget", ColumnType = typeof(Guid), PropertyName = "TargetID" };
            mappings[8] = new PropertyMapping { ColumnName = "ServiceTargetType", ColumnType = typeof(int), PropertyName = "Service.TargetType" };
            mappings[9] = new PropertyMapping { ColumnName = "AdditionalInstallationService", ColumnType = typeof(int), PropertyName = "AdditionalInstallationService" };
            mappings[10] = new PropertyMapping { ColumnName = "PaymentMethod", ColumnType = typeof(int), PropertyName = "PaymentMethod" };
            mappings[11] = new PropertyMapping { ColumnName = "PaymentMethodDisplay", ColumnType = typeof(string), PropertyName = "PaymentMethodDisplayString" };
            mappings[12] = new PropertyMapping { ColumnName = "PaymentCycle", ColumnType = typeof(int), PropertyName = "PaymentCycle" };
            mappings[13] = new PropertyMapping { ColumnName = "PaymentCycleDisplay", ColumnType = typeof(string), PropertyName = "PaymentCycleDisplayString" };
            mappings[14] = new PropertyMapping { ColumnName = "ServiceSetPriceType", ColumnType = typeof(int), PropertyName = "PriceType" };
            mappings[15] = new PropertyMapping { ColumnName = "ServiceSetAdditionalCharge", ColumnType = typeof(decimal), PropertyName = "Price" };
            mappings[16] = new PropertyMapping { ColumnName = "ServiceSetSurcharge", ColumnType = typeof(decimal), PropertyName = "Surcharge" };
            // Paths starting with "Parent." are matched on their first segment, so the
            // ServiceBookingInfo type must expose a public Parent property for these columns to be
            // filled.
            mappings[17] = new PropertyMapping { ColumnName = "SetPaymentMethod", ColumnType = typeof(int), PropertyName = "Parent.PaymentMethod" };
            mappings[18] = new PropertyMapping { ColumnName = "SetPaymentMethodDisplay", ColumnType = typeof(string), PropertyName = "Parent.PaymentMethodDisplayString" };
            mappings[19] = new PropertyMapping { ColumnName = "SetPaymentCycle", ColumnType = typeof(int), PropertyName = "Parent.PaymentCycle" };
            mappings[20] = new PropertyMapping { ColumnName = "SetPaymentCycleDisplay", ColumnType = typeof(string), PropertyName = "Parent.PaymentCycleDisplayString" };
            mappings[21] = new PropertyMapping { ColumnName = "ServiceAmount", ColumnType = typeof(decimal), PropertyName = "Price" };
            mappings[22] = new PropertyMapping { ColumnName = "OrderAmount", ColumnType = typeof(int), PropertyName = "OrderAmount" };
            mappings[23] = new PropertyMapping { ColumnName = "ServiceName", ColumnType = typeof(string), PropertyName = "ServiceName" };
            mappings[24] = new PropertyMapping { ColumnName = "InstallationCharge", ColumnType = typeof(int), PropertyName = "ChargeType" };
            mappings[25] = new PropertyMapping { ColumnName = "ServiceInstallationCharge", ColumnType = typeof(decimal), PropertyName = "AdditionalInstallationCharge" };
            mappings[26] = new PropertyMapping { ColumnName = "UninstallationChargeType", ColumnType = typeof(int), PropertyName = "Service.UninstallationChargeType" };
            // The column is typed string, as it holds the charge type display string.
            mappings[27] = new PropertyMapping { ColumnName = "UnInstallationChargeDisplay", ColumnType = typeof(string), PropertyName = "ChargeTypeDisplayString" };
            mappings[28] = new PropertyMapping { ColumnName = "AdditionalUninstallationCharge", ColumnType = typeof(decimal), PropertyName = "Service.AdditionalUninstallationCharge" };
            mappings[29] = new PropertyMapping { ColumnName = "AdditionalServiceOrderAmount", ColumnType = typeof(int), PropertyName = "OrderAmount" }; //Cheated: not direct property would be "Service.UnInstallationService.AmountUnInstallation" 
            mappings[30] = new PropertyMapping { ColumnName = "UnInstallationServiceAmount", ColumnType = typeof(decimal), PropertyName = "Service.UnInstallationService.Price" };
            mappings[31] = new PropertyMapping { ColumnName = "UnInstallationServiceID", ColumnType = typeof(Guid), PropertyName = "Service.UnInstallationService.ID" };
            mappings[32] = new PropertyMapping { ColumnName = "UnInstallationServiceName", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.ServiceName" };
            mappings[33] = new PropertyMapping { ColumnName = "AmountUnInstallation", ColumnType = typeof(int), PropertyName = "Service.AmountUnInstallation" };
            mappings[34] = new PropertyMapping { ColumnName = "UnInstallationServiceArticleID", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.ServiceID" };
            mappings[35] = new PropertyMapping { ColumnName = "AdditionalUnInstallationServicePaymentMethod", ColumnType = typeof(int), PropertyName = "Service.UnInstallationService.PaymentMethod" };
            mappings[36] = new PropertyMapping { ColumnName = "AdditionalUnInstallationServicePaymentMethodString", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.PaymentMethodDisplayString" };
            mappings[37] = new PropertyMapping { ColumnName = "AdditionalUnInstallationServicePaymentCycle", ColumnType = typeof(int), PropertyName = "Service.UnInstallationService.PaymentCycle" };
            mappings[38] = new PropertyMapping { ColumnName = "AdditionalUnInstallationServicePaymentCycleString", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.PaymentCycleDisplayString" };
            mappings[39] = new PropertyMapping { ColumnName = "RecipientDisplayName", ColumnType = typeof(string), PropertyName = "RecipientName" };
            mappings[40] = new PropertyMapping { ColumnName = "AllowIdenticalInstances", ColumnType = typeof(int), PropertyName = "Service.AllowIdenticalInstances" };
            mappings[41] = new PropertyMapping { ColumnName = "CreateMultipleBookings", ColumnType = typeof(int), PropertyName = "Service.CreateMultipleBookings" };
            // An empty PropertyName never matches a reflected property name, so this column and
            // the other empty-path columns stay null unless a special case in FillBookingsDataRow
            // assigns them.
            mappings[42] = new PropertyMapping { ColumnName = "ParentItem", ColumnType = typeof(Guid), PropertyName = "" };
            mappings[43] = new PropertyMapping { ColumnName = "UsedInTypeSPSArticleTypeGroup", ColumnType = typeof(Guid), PropertyName = "" };
            mappings[44] = new PropertyMapping { ColumnName = "UsedInTypeSVCServiceTypeConfigGroup", ColumnType = typeof(Guid), PropertyName = "" };
            mappings[45] = new PropertyMapping { ColumnName = "UsedInTypeSVCServiceTypeBundle", ColumnType = typeof(Guid), PropertyName = "" };
            // This path is read first, but the cell is then overwritten by
            // GetServiceCatalogSymbol, which gives an empty string instead of a reflected value
            // when the catalog is missing.
            mappings[46] = new PropertyMapping { ColumnName = "ServiceCatalogCurrencySymbol", ColumnType = typeof(string), PropertyName = "Service.Catalog.CurrencySymbol" }; //Get the Service Catalog Currency Symbol
            mappings[47] = new PropertyMapping { ColumnName = "ServiceCatalogCurrencyId", ColumnType = typeof(Guid), PropertyName = "" };
            mappings[48] = new PropertyMapping { ColumnName = "AdditionalServiceCatalogCurrencySymbol", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.Catalog.CurrencySymbol" }; //Get the Service Catalog Currency Symbol of additional service
            mappings[49] = new PropertyMapping { ColumnName = "AdditionalServiceCatalogCurrencyId", ColumnType = typeof(Guid), PropertyName = "" };
            return mappings;
        }

        /// <summary>
        /// Returns a table with the full 50-column schema even when bookings is null, just with no
        /// rows. The public instance properties are reflected once here and passed down through
        /// every recursive fill.
        /// </summary>
        public static DataTable ConvertToDataTable(ServiceBookingInfo[] bookings)
        {
            var mappings = GetPropertiesMapping();
            var props = typeof(ServiceBookingInfo).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var table = new DataTable("UninstallBookingsList");
            foreach (var mapping in mappings)
            {
                // Cells holding null are stored as the column default when the row is added, which
                // is DBNull because no defaults are set here.
                table.Columns.Add(mapping.ColumnName, mapping.ColumnType);
            }
            if (bookings != null)
            {
                FillBookingsDataRow(mappings, props, bookings, table);
            }

            return table;
        }

        /// <summary>
        /// Appends rows for the given bookings and, recursively, their ChildServices to the same
        /// table with the same mappings. Each child row therefore comes directly after its parent's
        /// row, and grandchildren come directly after their own parent's row.
        /// </summary>
        private static void FillBookingsDataRow(PropertyMapping[] mappings, PropertyInfo[] props, ServiceBookingInfo[] bookings, DataTable table)
        {
            foreach (var booking in bookings)
            {
                // The row array has one cell per mapping, and counter keeps each cell index
                // aligned with the column created from that same mapping.
                var row = new object[mappings.Count()];
                var counter = 0;
                foreach (var mapping in mappings)
                {
                    // A mapping matches when a property name equals the whole path, or when the
                    // path is dotted and its first segment names a property. For example,
                    // "Service.UnInstallationService.Price" matches the Service property. Only
                    // that first segment is checked; resolving the deeper segments is left to
                    // GetPropertyValue.
                    var property = props.ToList().Find(p =>
                    {
                        var propertySplit = mapping.PropertyName.Split('.');

                        return p.Name == mapping.PropertyName || (propertySplit.Length > 1 && p.Name == propertySplit[0]);
                    });

                    if (property != null)
                    {
                        // The full dotted path is passed, not just the matched property, so nested
                        // values such as Service.Catalog.CurrencySymbol are read in one call.
                        row[counter] = booking.GetPropertyValue(mapping.PropertyName);
                    }

                    // The special cases below run after the reflected value, so any of them that
                    // applies replaces it. ParentItem stays null for top-level bookings, whose
                    // ParentBookingId is Guid.Empty.
                    if (mapping.ColumnName == "ParentItem" && booking.ParentBookingId != Guid.Empty)
                    {
                        row[counter] = booking.ParentBookingId;
                    }

                    // The && operators bind tighter than ||, so each column name is paired only
                    // with its own type constant. For example, a service whose TypeID equals
                    // ServiceBundleTypeID writes Service.ObjectID into
                    // UsedInTypeSVCServiceTypeBundle and leaves the other two group columns null.
                    if (mapping.ColumnName == "UsedInTypeSPSArticleTypeGroup" && booking.Service.TypeID == PortalConsts.ServiceSetTypeID
                        || (mapping.ColumnName == "UsedInTypeSVCServiceTypeConfigGroup" && booking.Service.TypeID == PortalConsts.ConfigurationGroupTypeID || mapping.ColumnName == "UsedInTypeSVCServiceTypeBundle" && booking.Service.TypeID == PortalConsts.ServiceBundleTypeID))
                    {
                        //In this Context, "Generic und BundleID = ServiceTypeArticle ID" Service.Type = Bundle/Generic..(group type) = ArticleTypeGroup
                        row[counter] = booking.Service.ObjectID;
                    }

                    if (mapping.ColumnName == "ServiceCatalogCurrencySymbol")
                    {
                        row[counter] = GetServiceCatalogSymbol(booking);
                    }

                    // ServiceCatalogCurrencyId has an empty path, so this helper is its only
                    // source of a value.
                    if (mapping.ColumnName == "ServiceCatalogCurrencyId")
                    {
                        row[counter] = GetServiceCatalogCurrencyId(booking);
                    }

                    if (mapping.ColumnName == "AdditionalServiceCatalogCurrencySymbol")
                    {
                        row[counter] = GetAdditionalServiceCatalogSymbol(booking);
                    }

                    // As with the service currency id, the empty path means only this helper fills
                    // the column.
                    if (mapping.ColumnName == "AdditionalServiceCatalogCurrencyId")
                    {
                        row[counter] = GetAdditionalServiceCatalogCurrencyId(booking);
                    }

                    // The counter advances for every mapping, whether or not it matched a property
                    // or a special case. This keeps later cells in their columns.
                    counter++;
                }

                // The parent row is added before the recursion, which is what places child rows
                // after it.
                table.Rows.Add(row);
                if (booking.ChildServices != null)
                {
                    FillBookingsDataRow(mappings, props, booking.ChildServices, table);
                }
            }
        }

        /// <summary>
        /// Returns the service catalog's currency symbol. It returns an empty string when the
        /// booking, its service or the catalog is null.
        /// </summary>
        private static string GetServiceCatalogSymbol(ServiceBookingInfo booking)
        {
            if (booking?.Service?.Catalog != null)
            {
                return booking.Service.Catalog.CurrencySymbol;
            }
            return string.Empty;
        }

        /// <summary>
        /// Resolves the catalog's currency code to an active currency through CurrencyHelper and
        /// returns that currency's ID. It returns Guid.Empty when the catalog is missing or no
        /// active currency is returned.
        /// </summary>
        private static Guid GetServiceCatalogCurrencyId(ServiceBookingInfo booking)
        {
            var currCode = Guid.Empty;
            if (booking?.Service?.Catalog != null)
            {
                var activeCurrency = CurrencyHelper.GetActiveCurrencyByCode(booking.Service.Catalog.CurrencyCode, false);
                currCode = activeCurrency?.ID ?? Guid.Empty;
            }
            return currCode;
        }

        private static string GetAdditionalServiceCatalogSymbol(ServiceBookingInfo booking)
        {
            // UnInstallationService is cast to ServiceInfo to reach its Catalog. A null service
            // chain makes the whole expression null, so the method falls through to the empty
            // string.
            if (((ServiceInfo)booking?.Service?.UnInstallationService)?.Catalog != null)
            {
                return ((ServiceInfo)booking.Service.UnInstallationService).Catalog.CurrencySymbol;
            }
            return string.Empty;
        }

        /// <summary>
        /// Works like GetServiceCatalogCurrencyId, but uses the catalog of the service's
        /// UnInstallationService and returns Guid.Empty when that chain or the currency lookup
        /// yields nothing.
        /// </summary>
        private static Guid GetAdditionalServiceCatalogCurrencyId(ServiceBookingInfo booking)
        {
            var currCode = Guid.Empty;
            if (((ServiceInfo)booking?.Service?.UnInstallationService)?.Catalog != null)
            {
                var activeCurrency = CurrencyHelper.GetActiveCurrencyByCode(((ServiceInfo)booking.Service.UnInstallationService).Catalog.CurrencyCode, false);
                currCode = activeCurrency?.ID ?? Guid.Empty;
            }
            return currCode;
        }
    }
}
