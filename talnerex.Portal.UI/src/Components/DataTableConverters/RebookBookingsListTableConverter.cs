/*
 * Flattens an array of service bookings, including their nested child bookings, into a DataTable
 * named RebookBookingsList. The table's columns come from a fixed list of column-to-property
 * mappings. ConvertToDataTable first builds the column schema from GetPropertiesMapping, then
 * hands the mappings and the reflected public instance properties of ServiceBookingInfo to
 * FillBookingsDataRow. That method reads each booking's mapped property paths through the
 * GetPropertyValue extension, then overwrites some columns with values worked out from the parent
 * booking id, the service type and the catalog currency. Column order in the schema and value
 * order in each row both follow the mapping array, so the two must stay aligned.
 */
namespace talnerex.Portal.UI.Components.DataTableConverters
{
    #region using
    using System;
    using System.Data;
    using System.Linq;
    using System.Reflection;
    using talnerex.Portal.Common.DataContracts;
    using talnerex.Portal.Common.Utility;
    using talnerex.Portal.UI.ExtensioMethods;
    using talnerex.SPS.Contracts.Portal.DataContracts;
    using talnerex.SPS.Utility.GlobalConfiguration;
    #endregion

    /// <summary>
    /// Every member is static and each conversion rebuilds its mapping array, so no state is kept
    /// between calls.
    /// </summary>
    internal class RebookBookingsListTableConverter
    {
        #region methods

        /// <summary>
        /// Each entry gives a column name, its CLR column type and a property path on
        /// ServiceBookingInfo, where a dotted path such as Service.RepairService.Price walks into
        /// nested objects; the array order becomes the table's column order.
        /// </summary>
        private static PropertyMapping[] GetPropertiesMapping()
        {
            // Several columns read the same path: ServiceID and Service both take Service.ID, and
            // OrderAmount feeds three columns. The six entries with an empty PropertyName never
            // match a property and get values only from the column-name checks in
            // FillBookingsDataRow.
            return new PropertyMapping[] {                                       
                new PropertyMapping() {ColumnName = "ServiceID",                 ColumnType = typeof(Guid),   PropertyName = "Service.ID"},
                new PropertyMapping() {ColumnName = "Service",                   ColumnType = typeof(Guid),   PropertyName = "Service.ID"},
                new PropertyMapping() {ColumnName = "ID",                        ColumnType = typeof(Guid),   PropertyName = "FragmentID"}, 
                new PropertyMapping() {ColumnName = "ItemID",                    ColumnType = typeof(Guid),   PropertyName = "ObjectID"},
                new PropertyMapping() {ColumnName = "ServiceArticleID",          ColumnType = typeof(string),   PropertyName = "ServiceIDString"},               
                new PropertyMapping() {ColumnName = "ServiceFormObjectID",       ColumnType = typeof(string), PropertyName = "CustomFormID"},
                new PropertyMapping() {ColumnName = "ServiceFormTypeID",         ColumnType = typeof(string), PropertyName = "CustomFormTypeId"},
                new PropertyMapping() {ColumnName = "TechnicalTarget",           ColumnType = typeof(Guid),   PropertyName = "TargetID"},   
                new PropertyMapping() {ColumnName = "ServiceTargetType",         ColumnType = typeof(int),    PropertyName = "Service.TargetType"},     
                new PropertyMapping() {ColumnName = "AdditionalInstallationService", ColumnType = typeof(int),   PropertyName = "AdditionalInstallationService"},        
                new PropertyMapping() {ColumnName = "PaymentMethod",             ColumnType = typeof(int),    PropertyName = "PaymentMethod"},    
                new PropertyMapping() {ColumnName = "PaymentMethodDisplay",       ColumnType = typeof(string), PropertyName = "PaymentMethodDisplayString"},                                               
                new PropertyMapping() {ColumnName = "PaymentCycle",              ColumnType = typeof(int),    PropertyName = "PaymentCycle"},  
                new PropertyMapping() {ColumnName = "PaymentCycleDisplay",       ColumnType = typeof(string), PropertyName = "PaymentCycleDisplayString"},                                                                                     
                new PropertyMapping() {ColumnName = "ServiceSetPriceType",       ColumnType = typeof(int), PropertyName = "PriceType"},  
                new PropertyMapping() {ColumnName = "ServiceSetAdditionalCharge",ColumnType = typeof(decimal), PropertyName = "Price"},
                new PropertyMapping() {ColumnName = "ServiceSetSurcharge",       ColumnType = typeof(decimal), PropertyName = "Surcharge"},
                new PropertyMapping() {ColumnName = "SetPaymentMethod",          ColumnType = typeof(int),    PropertyName = "Parent.PaymentMethod"},                                     
                new PropertyMapping() {ColumnName = "SetPaymentMethodDisplay",   ColumnType = typeof(string), PropertyName = "Parent.PaymentMethodDisplayString"},                                                                                        
                new PropertyMapping() {ColumnName = "SetPaymentCycle",           ColumnType = typeof(int),    PropertyName = "Parent.PaymentCycle"},                                         
                new PropertyMapping() {ColumnName = "SetPaymentCycleDisplay",    ColumnType = typeof(string), PropertyName = "Parent.PaymentCycleDisplayString"},                                                   
                new PropertyMapping() {ColumnName = "ServiceAmount",             ColumnType = typeof(decimal),PropertyName = "Price"},                        
                new PropertyMapping() {ColumnName = "OrderAmount",               ColumnType = typeof(int),    PropertyName = "OrderAmount"},      
                new PropertyMapping() {ColumnName = "ServiceName",               ColumnType = typeof(string), PropertyName = "ServiceName"},
                new PropertyMapping() {ColumnName = "InstallationCharge",        ColumnType = typeof(int),    PropertyName = "ChargeType"}, 
                new PropertyMapping() {ColumnName = "ServiceInstallationCharge", ColumnType = typeof(decimal),PropertyName = "AdditionalInstallationCharge"},                                                                                                                                        
                new PropertyMapping() {ColumnName = "UninstallationChargeType",  ColumnType = typeof(int),    PropertyName = "Service.UninstallationChargeType"},
                new PropertyMapping() {ColumnName = "UnInstallationChargeDisplay",ColumnType = typeof(string),PropertyName = "ChargeTypeDisplayString"},
                new PropertyMapping() {ColumnName = "AdditionalUninstallationCharge",ColumnType =typeof(decimal),PropertyName="Service.AdditionalUninstallationCharge"},
                new PropertyMapping() {ColumnName = "AdditionalServiceOrderAmount", ColumnType = typeof(int),   PropertyName = "OrderAmount"},
                new PropertyMapping() {ColumnName = "UnInstallationServiceAmount",  ColumnType = typeof(decimal),PropertyName = "Service.UnInstallationService.Price"},
                new PropertyMapping() {ColumnName = "UnInstallationServiceID",      ColumnType = typeof(Guid),   PropertyName = "Service.UnInstallationService.ID"},
                new PropertyMapping() {ColumnName = "UnInstallationServiceName",    ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.ServiceName"},
                new PropertyMapping() {ColumnName = "AmountUnInstallation",         ColumnType =  typeof(int),   PropertyName ="Service.AmountUnInstallation" },
                new PropertyMapping() {ColumnName = "UnInstallationServiceArticleID",ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.ServiceID"},
                new PropertyMapping() {ColumnName = "AdditionalUnInstallationServicePaymentMethod", ColumnType  = typeof(int), PropertyName = "Service.UnInstallationService.PaymentMethod"},
                new PropertyMapping() {ColumnName = "AdditionalUnInstallationServicePaymentMethodString", ColumnType = typeof(String), PropertyName = "Service.UnInstallationService.PaymentMethodDisplayString"},
                new PropertyMapping() {ColumnName = "AdditionalUnInstallationServicePaymentCycle", ColumnType = typeof(int), PropertyName = "Service.UnInstallationService.PaymentCycle"},
                new PropertyMapping() {ColumnName = "AdditionalUnInstallationServicePaymentCycleString", ColumnType = typeof(String), PropertyName = "Service.UnInstallationService.PaymentCycleDisplayString"},
                new PropertyMapping() {ColumnName = "RepairChargeType",             ColumnType = typeof(int), PropertyName = "Service.RepairChargeType"},
                new PropertyMapping() {ColumnName = "RepairChargeDisplay",          ColumnType = typeof(string), PropertyName = "ChargeTypeDisplayString"},
                new PropertyMapping() {ColumnName = "AdditionalRepairCharge",       ColumnType = typeof(decimal), PropertyName = "Service.AdditionalRepairCharge"},
                new PropertyMapping() {ColumnName = "RepairServiceAmount",          ColumnType = typeof(decimal), PropertyName = "Service.RepairService.Price"},
                new PropertyMapping() {ColumnName = "RepairServiceID",              ColumnType = typeof(Guid),   PropertyName = "Service.RepairService.ID"},
                new PropertyMapping() {ColumnName = "RepairServiceName",            ColumnType = typeof(string), PropertyName = "Service.RepairService.ServiceName"},
                new PropertyMapping() {ColumnName = "AmountRepair",                 ColumnType = typeof(int),    PropertyName = "OrderAmount"},
                new PropertyMapping() {ColumnName = "RepairServiceArticleID",       ColumnType = typeof(string), PropertyName = "Service.RepairService.ServiceID"},
                new PropertyMapping() {ColumnName = "AdditionalRepairServicePaymentMethod", ColumnType  = typeof(int), PropertyName = "Service.RepairService.PaymentMethod"},
                new PropertyMapping() {ColumnName = "AdditionalRepairServicePaymentMethodString", ColumnType = typeof(String), PropertyName = "Service.RepairService.PaymentMethodDisplayString"},
                new PropertyMapping() {ColumnName = "AdditionalRepairServicePaymentCycle", ColumnType = typeof(int), PropertyName = "Service.RepairService.PaymentCycle"},
                new PropertyMapping() {ColumnName = "AdditionalRepairServicePaymentCycleString", ColumnType = typeof(String), PropertyName = "Service.RepairService.PaymentCycleDisplayString"},
                new PropertyMapping() {ColumnName = "RecipientDisplayName",         ColumnType = typeof(String), PropertyName = "RecipientName"},
                new PropertyMapping() {ColumnName = "AllowIdenticalInstances",      ColumnType = typeof(int), PropertyName = "Service.AllowIdenticalInstances"},
                new PropertyMapping() {ColumnName = "CreateMultipleBookings",       ColumnType = typeof(int), PropertyName = "Service.CreateMultipleBookings"},
                new PropertyMapping() {ColumnName = "ParentItem",                   ColumnType = typeof(Guid), PropertyName = ""},
                new PropertyMapping() {ColumnName = "UsedInTypeSPSArticleTypeGroup", ColumnType = typeof(Guid), PropertyName = ""},
                new PropertyMapping() {ColumnName = "UsedInTypeSVCServiceTypeConfigGroup", ColumnType = typeof(Guid), PropertyName = ""},
                new PropertyMapping() {ColumnName = "UsedInTypeSVCServiceTypeBundle", ColumnType = typeof(Guid), PropertyName = ""},
                new PropertyMapping() {ColumnName = "ServiceCatalogCurrencySymbol", ColumnType = typeof(string), PropertyName = "Service.Catalog.CurrencySymbol"},
                new PropertyMapping() {ColumnName = "ServiceCatalogCurrencyId", ColumnType = typeof(Guid), PropertyName = ""},
                new PropertyMapping() {ColumnName = "AdditionalServiceCatalogCurrencySymbol", ColumnType = typeof(string), PropertyName = "Service.UnInstallationService.Catalog.CurrencySymbol"},
                new PropertyMapping() {ColumnName = "AdditionalServiceCatalogCurrencyId", ColumnType = typeof(Guid), PropertyName = ""},
            };
        }

        /// <summary>
        /// Returns a table with the full column schema even when bookings is null or empty, in
        /// which case the table simply has no rows.
        /// </summary>
        public static DataTable ConvertToDataTable(ServiceBookingInfo[] bookings)
        {
            var properties = GetPropertiesMapping();
            // Reflected once per call and reused for every booking and child booking, so the
            // lookup in FillBookingsDataRow can test whether a mapping's top-level property
            // exists.
            var props = typeof(ServiceBookingInfo).GetProperties(BindingFlags.Public | BindingFlags.Instance);

            var table = new DataTable("RebookBookingsList");

            foreach (var map in properties)
            {
                // Columns are added in mapping order, and rows are later filled by position rather
                // than by name. Column names must stay unique, because DataColumnCollection
                // rejects a duplicate name.
                table.Columns.Add(map.ColumnName, map.ColumnType);
            }

            if (bookings != null)
            {
                FillBookingsDataRow(properties, props, bookings, table);
            }

            return table;
        }

        /// <summary>
        /// Appends one row per booking, then recurses into ChildServices so children follow their
        /// parent depth first; for example, parent A with children B and C, where B has child D,
        /// yields rows A, B, D, C.
        /// </summary>
        private static void FillBookingsDataRow(PropertyMapping[] mappings, PropertyInfo[] props, ServiceBookingInfo[] bookings, DataTable table)
        {
            foreach (var booking in bookings)
            {
                // Positional buffer with one slot per column. The slots of unmatched mappings stay
                // null unless one of the column-name checks below sets them.
                var dataRow = new object[mappings.Count()];
                var index = 0;

                foreach (var mapping in mappings)
                {
                    //getting business object property
                    var bObjectProp = props.ToList().Find(new Predicate<PropertyInfo>(p =>
                    {
                        // A name without a dot splits into one element, so only the full-name test
                        // can match it; an empty PropertyName splits into a single empty string
                        // and never matches any property.
                        string[] mapProperiesList = mapping.PropertyName.Split('.');

                        // For Service.UnInstallationService.Price the segments are Service,
                        // UnInstallationService and Price, so the match is made on the top-level
                        // property Service only.
                        return p.Name == mapping.PropertyName || (mapProperiesList.Length > 1 && p.Name == mapProperiesList[0]);
                    }));

                    //if exist then fetch and add value
                    if (bObjectProp != null)
                    {
                        // The full dotted path, not just the matched segment, is handed to
                        // GetPropertyValue.
                        dataRow[index] = booking.GetPropertyValue(mapping.PropertyName);
                    }

                    // ParentItem has no property path, so it stays null for bookings whose
                    // ParentBookingId is Guid.Empty and holds the parent id otherwise.
                    if (mapping.ColumnName == "ParentItem")
                    {
                        if (booking.ParentBookingId != Guid.Empty)
                        {
                            dataRow[index] = booking.ParentBookingId;
                        }
                    }

                    // The && operator binds tighter than ||, so each of the three columns is
                    // paired only with its own service type id; a booking whose service TypeID
                    // equals ServiceBundleTypeID puts the service's ObjectID into
                    // UsedInTypeSVCServiceTypeBundle. Short-circuiting means booking.Service is
                    // read here only once the column name already matches.
                    if (mapping.ColumnName == "UsedInTypeSPSArticleTypeGroup" && booking.Service.TypeID == PortalConsts.ServiceSetTypeID ||
                        mapping.ColumnName == "UsedInTypeSVCServiceTypeConfigGroup" && booking.Service.TypeID == PortalConsts.ConfigurationGroupTypeID ||
                        mapping.ColumnName == "UsedInTypeSVCServiceTypeBundle" && booking.Service.TypeID == PortalConsts.ServiceBundleTypeID)
                    {
                        dataRow[index] = booking.Service.ObjectID;
                    }

                    // Compared without regard to case through StringsEqual, unlike the exact ==
                    // checks above. The currency is looked up by the catalog's currency code with
                    // showErrorIfNotExists false. Both a missing catalog and an unresolved code
                    // produce Guid.Empty rather than a null cell.
                    if (StringsEqual(mapping.ColumnName, "ServiceCatalogCurrencyId"))
                    {
                        Currency serviceCurrency = booking.Service.Catalog != null
                                           ? CurrencyHelper.GetActiveCurrencyByCode(booking.Service.Catalog.CurrencyCode, showErrorIfNotExists: false)
                                           : null;

                        dataRow[index] = serviceCurrency != null ? serviceCurrency.ID : Guid.Empty;
                    }

                    if (StringsEqual(mapping.ColumnName, "AdditionalServiceCatalogCurrencyId"))
                    {
                        // Same rule for the uninstallation service's catalog. The null check on
                        // UnInstallationService comes first, so the ServiceInfo cast and the
                        // Catalog access only run when that reference is set.
                        Currency additionalServiceCurrency = booking.Service.UnInstallationService != null
                                           && ((ServiceInfo)booking.Service.UnInstallationService).Catalog != null
                                           ? CurrencyHelper.GetActiveCurrencyByCode(((ServiceInfo)booking.Service.UnInstallationService).Catalog.CurrencyCode, showErrorIfNotExists: false)
                                           : null;

                        dataRow[index] = additionalServiceCurrency != null ? additionalServiceCurrency.ID : Guid.Empty;
                    }

                    // Advanced for every mapping, matched or not, so each value lands under the
                    // column added at the same position.
                    index++;
                }

                // The row is added before the recursion below, which places a parent ahead of all
                // its descendants in the table.
                table.Rows.Add(dataRow);

                if (booking.ChildServices != null)
                {
                    // Children reuse the same mappings and reflected properties, so they share the
                    // parent's column layout. The recursion stops at bookings whose ChildServices
                    // is null or empty.
                    FillBookingsDataRow(mappings, props, booking.ChildServices, table);
                }
            }
        }

        /// <summary>
        /// Ordinal equality that ignores case; for example, servicecatalogcurrencyid matches
        /// ServiceCatalogCurrencyId. Two nulls compare equal, while null against a non-null string
        /// does not.
        /// </summary>
        private static bool StringsEqual(string str1, string str2)
        {
            return String.Compare(str1, str2, StringComparison.OrdinalIgnoreCase) == 0;
        }

        #endregion
    }
}
