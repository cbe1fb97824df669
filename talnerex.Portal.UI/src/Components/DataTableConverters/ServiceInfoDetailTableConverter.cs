/*
 * Builds an ADO.NET DataTable with one fixed column layout from either a service detail or a
 * service booking, so both can be shown through the same table-based UI. A table of column
 * mappings pairs each column name and type with a property path on the input object. The generic
 * converter reads each path by reflection, then overrides or fills certain columns through
 * special-case rules: parent IDs for the "UsedInType" columns, order-dependent amounts and charges
 * for bookings, and currency symbols and IDs resolved through CurrencyHelper. Currency ID columns
 * read a value stored while the matching symbol column of the same row was handled, so the order
 * of the mappings matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.Utility;
using GlobalConfiguration = talnerex.SPS.Utility.GlobalConfiguration;
using OrderType = Valnonex.ServiceCatalog.Contracts.DataContracts.OrderType;

namespace talnerex.Portal.UI.Components.DataTableConverters
{
    using ExtensioMethods;
    
    /// <summary>
    /// Static helper that turns ServiceInfoDetail or ServiceBookingInfo instances into a single-row
    /// DataTable named "ServiceData", using the column layout from GetColumnsMappings.
    /// </summary>
    class ServiceInfoDetailTableConverter
    {
        /// <summary>
        /// Returns the column layout. Array order sets both the DataTable column order and the
        /// index of each value in a row, so entries can't be reordered freely. An empty
        /// PropertyName means reflection fills nothing; such a column is either set by a rule in
        /// ConvertToDataTable or stays null in the row array.
        /// </summary>
        private static PropertyMapping[] GetColumnsMappings(bool forBooking)
        {
            // A booking holds the service definition under its Service property, so booking paths
            // are prefixed. For example, with forBooking true the "TypeId" column reads
            // "Service.TypeID"; with false it reads "TypeID" directly.
            string ServicePrefix = (forBooking) ? "Service." : String.Empty;
            // Entries that use forBooking?"":... have no reflected source for bookings; several of
            // them (AmountInstallation, InstallationCharge, AdditionalInstallationCharge and their
            // uninstall partners) are filled for bookings by the rules further down. The columns
            // "AdditionalServiceInstallationAmount" and "AdditionalInstallationServiceAmount" both
            // read the same InstallationService.Price path.
            return new PropertyMapping[]
            {
                new PropertyMapping{ColumnName = "Id", ColumnType = typeof(Guid), PropertyName = ServicePrefix +"ID"},
                new PropertyMapping{ColumnName = "TypeId", ColumnType = typeof(Guid), PropertyName = ServicePrefix+"TypeID"},
                new PropertyMapping{ColumnName = "ArticleId", ColumnType = typeof(string), PropertyName = ServicePrefix+ "ServiceID"},
                new PropertyMapping{ColumnName = "SSPName", ColumnType = typeof(string), PropertyName = "ServicePortalName"},
                new PropertyMapping{ColumnName = "SSPDescriptionHTML", ColumnType = typeof(string), PropertyName = ServicePrefix+ "DescriptionHTML"},
                new PropertyMapping{ColumnName = "SSPImagePath", ColumnType = typeof(string), PropertyName = ServicePrefix+ "ImagePath"},
                new PropertyMapping{ColumnName = "TargetType", ColumnType = typeof(int), PropertyName = ServicePrefix+ "TargetType"},
                new PropertyMapping{ColumnName = "AllowIdenticalInstances", ColumnType = typeof(int), PropertyName = ServicePrefix+ "AllowIdenticalInstances"},
                new PropertyMapping{ColumnName = "CreateMultipleBookings", ColumnType = typeof(int), PropertyName = ServicePrefix+ "CreateMultipleBookings"},
                new PropertyMapping{ColumnName = "Status", ColumnType = typeof(int), PropertyName = ServicePrefix+ "State"},
                new PropertyMapping{ColumnName = "ProvisioningProcessID", ColumnType = typeof(Guid), PropertyName = ServicePrefix+ "ProvisioningProcessID"},
                new PropertyMapping{ColumnName = "SSPFormTypeID", ColumnType = typeof(Guid), PropertyName = ServicePrefix+ "CustomFormTypeID"},
                new PropertyMapping{ColumnName = "ServiceTypeDisplay", ColumnType = typeof(string), PropertyName = ServicePrefix+ "ServiceTypeDisplayString"},
                new PropertyMapping{ColumnName = "AvailabeToUser", ColumnType = typeof(int), PropertyName = forBooking?"":"AvailabeToUser"},
                new PropertyMapping{ColumnName = "PaymentMethod", ColumnType = typeof(int), PropertyName ="PaymentMethod"},
                new PropertyMapping{ColumnName = "PaymentMethodDisplay", ColumnType = typeof(string), PropertyName ="PaymentMethodDisplayString"},
                new PropertyMapping{ColumnName = "PaymentCycle", ColumnType = typeof(int), PropertyName ="PaymentCycle"},
                new PropertyMapping{ColumnName = "PaymentCycleDisplay", ColumnType = typeof(string), PropertyName ="PaymentCycleDisplayString"},
                new PropertyMapping{ColumnName = "InstallationCharge", ColumnType = typeof(int), PropertyName = forBooking?"":"ChargeType"},
                new PropertyMapping{ColumnName = "UnInstallationCharge", ColumnType = typeof(int), PropertyName = forBooking?"":"UninstallationChargeType"},
                new PropertyMapping{ColumnName = "Amount", ColumnType = typeof(decimal), PropertyName = "Price"},
                new PropertyMapping{ColumnName = "AmountInstallation", ColumnType = typeof(int), PropertyName =forBooking?"":"AmountInstallation"},
                new PropertyMapping{ColumnName = "AdditionalInstallationCharge", ColumnType = typeof(decimal), PropertyName =forBooking?"":"AdditionalInstallationCharge"},
                new PropertyMapping{ColumnName = "AdditionalInstallationServiceID", ColumnType = typeof(Guid), PropertyName = ServicePrefix + "InstallationService.ID"},
                new PropertyMapping{ColumnName = "AdditionalInstallationServiceName", ColumnType = typeof(string), PropertyName = ServicePrefix +"InstallationService.ServiceName"},
                new PropertyMapping{ColumnName = "AdditionalServiceInstallationAmount", ColumnType = typeof(decimal), PropertyName = ServicePrefix + "InstallationService.Price"},
                new PropertyMapping{ColumnName = "AdditionalInstallationServiceAmount", ColumnType = typeof(decimal), PropertyName = ServicePrefix + "InstallationService.Price"},
                new PropertyMapping{ColumnName = "AdditionalInstallationServicePaymentMethod", ColumnType = typeof(int), PropertyName = ServicePrefix + "InstallationService.PaymentMethod"},
                new PropertyMapping{ColumnName = "AdditionalInstallationServicePaymentMethodDisplay", ColumnType = typeof(string), PropertyName = ServicePrefix+ "InstallationService.PaymentMethodDisplayString"},
                new PropertyMapping{ColumnName = "AdditionalInstallationServicePaymentCycle", ColumnType = typeof(int), PropertyName = ServicePrefix+ "InstallationService.PaymentCycle"},
                new PropertyMapping{ColumnName = "AdditionalInstallationServicePaymentCycleDisplay", ColumnType = typeof(string), PropertyName = ServicePrefix+ "InstallationService.PaymentCycleDisplayString"},
    
                new PropertyMapping{ColumnName = "AdditionalUnInstallationServiceID", ColumnType = typeof(Guid), PropertyName = ServicePrefix +"UnInstallationService.ID"},
                new PropertyMapping{ColumnName = "AdditionalUnInstallationServiceName", ColumnType = typeof(string), PropertyName = ServicePrefix +"UnInstallationService.ServiceName"},
                new PropertyMapping{ColumnName = "AdditionalUnInstallationServiceAmount", ColumnType = typeof(decimal), PropertyName = ServicePrefix+ "UnInstallationService.Price"},
                new PropertyMapping{ColumnName = "AdditionalUnInstallationServicePaymentMethod", ColumnType = typeof(int), PropertyName = ServicePrefix + "UnInstallationService.PaymentMethod"},
                new PropertyMapping{ColumnName = "AdditionalUnInstallationServicePaymentMethodDisplay", ColumnType = typeof(string), PropertyName = ServicePrefix+ "UnInstallationService.PaymentMethodDisplayString"},
                new PropertyMapping{ColumnName = "AdditionalUnInstallationServicePaymentCycle", ColumnType = typeof(int), PropertyName = ServicePrefix+ "UnInstallationService.PaymentCycle"},
                new PropertyMapping{ColumnName = "AdditionalUnInstallationServicePaymentCycleDisplay", ColumnType = typeof(string), PropertyName = ServicePrefix+ "UnInstallationService.PaymentCycleDisplayString"},
                new PropertyMapping{ColumnName = "AmountUnInstallation", ColumnType = typeof(int), PropertyName = forBooking?"":"AmountUnInstallation"},
                new PropertyMapping{ColumnName = "AdditionalUninstallationCharge", ColumnType = typeof(decimal), PropertyName =forBooking?"":"AdditionalUninstallationCharge"},
                new PropertyMapping{ColumnName = "RatingCount", ColumnType = typeof(int), PropertyName =forBooking?"":"RatingsCount"},
                new PropertyMapping{ColumnName = "AverageRate", ColumnType = typeof(decimal), PropertyName =ServicePrefix+ "AverageRate"},
                new PropertyMapping{ColumnName = "ServiceCatalogName", ColumnType = typeof(string), PropertyName =  "Catalog.Name"},
                new PropertyMapping{ColumnName = "UsedInTypeSPSArticleTypeGroup", ColumnType = typeof(Guid), PropertyName = ""},
                new PropertyMapping{ColumnName = "UsedInTypeSVCServiceTypeBundle", ColumnType = typeof(Guid), PropertyName = ""},
                new PropertyMapping{ColumnName = "UsedInTypeSVCServiceTypeConfigGroup", ColumnType = typeof(Guid), PropertyName = ""},    
                new PropertyMapping{ColumnName = "ServiceCatalogId", ColumnType = typeof(Guid), PropertyName = "Catalog."+"Id"},
                new PropertyMapping{ColumnName = "ServiceCatalogCurrencySymbol", ColumnType = typeof(string), PropertyName = ""},
                new PropertyMapping{ColumnName = "ServiceCatalogCurrencyId", ColumnType = typeof(Guid), PropertyName = ""},
                new PropertyMapping{ColumnName = "AdditionalServiceCatalogCurrencySymbol", ColumnType = typeof(string), PropertyName = ""},
                new PropertyMapping{ColumnName = "AdditionalServiceCatalogCurrencyId", ColumnType = typeof(Guid), PropertyName = ""},
                new PropertyMapping{ColumnName = "AdditionalUninstallServiceCatalogCurrencySymbol", ColumnType = typeof(string), PropertyName = ""},
                new PropertyMapping{ColumnName = "AdditionalUninstallServiceCatalogCurrencyId", ColumnType = typeof(Guid), PropertyName = ""},
                new PropertyMapping{ColumnName = "MinDeliveryTime", ColumnType = typeof(int), PropertyName =ServicePrefix+ "MinDeliveryTime"},
                new PropertyMapping{ColumnName = "MinDeliveryTimeUnit", ColumnType = typeof(int), PropertyName =ServicePrefix+ "MinDeliveryTimeUnit"},
                new PropertyMapping{ColumnName = "MaxDeliveryTime", ColumnType = typeof(int), PropertyName =ServicePrefix+ "MaxDeliveryTime"},
                new PropertyMapping{ColumnName = "MaxDeliveryTimeUnit", ColumnType = typeof(int), PropertyName =ServicePrefix+ "MaxDeliveryTimeUnit"},
                new PropertyMapping { ColumnName = "PrerequisitesAsql", ColumnType = typeof(string), PropertyName = "PrerequisitesAsql" },
                new PropertyMapping { ColumnName = "Comment", ColumnType = typeof(string), PropertyName = forBooking?"Comment":"" }
            };
        }
        
        /// <summary>
        /// Wraps the detail in a one-element array so the generic converter sees an array type and
        /// produces a table with exactly one row, using the non-booking property paths.
        /// </summary>
        public static DataTable ConvertToDataTable(ServiceInfoDetail service)
        {
            return ConvertToDataTable(new ServiceInfoDetail[]{service},false);
        }

        /// <summary>
        /// Same as the detail overload, but selects the booking layout, where service fields are
        /// read through the "Service." prefix.
        /// </summary>
        public static DataTable ConvertToDataTable(ServiceBookingInfo booking)
        {
            return ConvertToDataTable(new ServiceBookingInfo[] { booking }, true);
        }
        
        /// <summary>
        /// T must be an array type: GetElementType returns null for other IEnumerable types such as
        /// List&lt;T&gt;, and the GetProperties call would then throw. The element type, not each
        /// item's runtime type, decides which properties can be matched.
        /// </summary>
        static DataTable ConvertToDataTable<T>(T servicesData, bool forBooking)
            where T: IEnumerable
        {
            // Mappings are built once per call and shared by column creation and every row, so
            // column positions and value indexes line up.
            PropertyMapping[] mappings = GetColumnsMappings(forBooking);
            Type paramType = typeof(T);
            // Public instance properties, including inherited ones, are looked up once here and
            // searched by name for every mapping of every row.
            PropertyInfo[] propertyInfos = paramType.GetElementType().GetProperties
                                    (BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);

               
            DataTable result = new DataTable("ServiceData");
            foreach (PropertyMapping propMapping in mappings)
                result.Columns.Add(propMapping.ColumnName, propMapping.ColumnType);

            // Declared outside the row loop and shared between a currency symbol column and its
            // matching ID column. Each symbol column always reassigns its variable, so the ID
            // column sees the value computed for the current row.
            Guid? serviceCatalogCurrencyId = Guid.Empty;
            Guid? additionalServiceCatalogCurrencyId = Guid.Empty;
            Guid? additionalUninstallServiceCatalogCurrencyId = Guid.Empty;
               
            foreach (var service in servicesData)
            {
                // One slot per column, filled in mapping order; a slot that no rule sets stays
                // null.
                object[] values = new object[mappings.Count()];
            
                int index = 0;
                foreach (PropertyMapping mapping in mappings)
                {
                    // A mapping matches a property when its whole path equals the property name,
                    // or when a dotted path's first segment does. For example,
                    // "Service.InstallationService.Price" matches the property "Service". An empty
                    // path splits into one empty segment and matches nothing, so the slot is left
                    // null.
                    PropertyInfo propertyInfo = propertyInfos.ToList().Find(
                                    (p) => { string[] p2s = mapping.PropertyName.Split('.'); return p.Name == mapping.PropertyName || (p2s.Length>1 && p.Name == p2s[0]); });
                    // The full dotted path, not just the matched property, is handed to the
                    // GetPropertyValue extension, which is only called when the first segment
                    // exists on the element type.
                    if (propertyInfo != null)
                        values[index] = service.GetPropertyValue(mapping.PropertyName);

                    // Type and parent ID default to the portal service type and Guid.Empty, and
                    // are replaced from whichever input type this item is. They are recomputed for
                    // every mapping, not once per row.
                    Guid serviceTypeID = Common.DataContracts.PortalConsts.ServiceTypeID;
                    Guid parentID = Guid.Empty;
                    
                    var serviceInfo = service as ServiceInfoDetail;
                    if (serviceInfo != null)
                    {
                        serviceTypeID = serviceInfo.TypeID;
                        parentID = serviceInfo.ObjectID;
                    }
                    var serviceBookingInfo = service as ServiceBookingInfo;
                    if (serviceBookingInfo != null)
                    {
                        // For a booking, the type and parent come from the nested Service object,
                        // which this code reads without a null check.
                        serviceTypeID = serviceBookingInfo.Service.TypeID;
                        parentID = serviceBookingInfo.Service.ObjectID;
                    }
                    
                    // Each "UsedInType" column holds the item's ObjectID only when the item's type
                    // matches that column's group type, bundle type or configuration group type.
                    // Otherwise the slot stays null, because these mappings have empty property
                    // paths.
                    if ((StringAreEqual(mapping.ColumnName, "UsedInTypeSPSArticleTypeGroup") && serviceTypeID == Common.DataContracts.PortalConsts.ServiceSetTypeID)
                        || (StringAreEqual (mapping.ColumnName, "UsedInTypeSVCServiceTypeConfigGroup") && serviceTypeID == Common.DataContracts.PortalConsts.ConfigurationGroupTypeID)
                        || (StringAreEqual(mapping.ColumnName, "UsedInTypeSVCServiceTypeBundle") && serviceTypeID == Common.DataContracts.PortalConsts.ServiceBundleTypeID))
                       values[index] = parentID;

                    // For bookings, the order amount goes to exactly one of the two amount
                    // columns, chosen by OrderType. For example, an uninstallation order with
                    // OrderAmount 3 yields AmountInstallation 0 and AmountUnInstallation 3.
                    if (serviceBookingInfo!=null && StringAreEqual(mapping.ColumnName, "AmountInstallation"))
                    { 
                        if (serviceBookingInfo != null)
                            values[index] = serviceBookingInfo.OrderType == (int)OrderType.Installation ? serviceBookingInfo.OrderAmount : 0;
                    }
                    if (serviceBookingInfo != null && StringAreEqual(mapping.ColumnName, "AmountUnInstallation"))
                    {
                        if (serviceBookingInfo != null)
                            values[index] = serviceBookingInfo.OrderType == (int)OrderType.Uninstallation ? serviceBookingInfo.OrderAmount : 0;
                    }
                    // The booking's own ChargeType is used when the order type matches this
                    // column; otherwise the charge type configured on the service definition is
                    // shown.
                    if (serviceBookingInfo != null && StringAreEqual(mapping.ColumnName, "InstallationCharge"))
                        values[index] = (serviceBookingInfo.OrderType == (int)OrderType.Installation) ? serviceBookingInfo.ChargeType : serviceBookingInfo.Service.InstallationChargeType;

                    if (serviceBookingInfo != null && StringAreEqual(mapping.ColumnName, "UnInstallationCharge"))
                        values[index] = (serviceBookingInfo.OrderType == (int)OrderType.Uninstallation) ? serviceBookingInfo.ChargeType : serviceBookingInfo.Service.UninstallationChargeType;

                    // Same order-type choice for the additional charges: the booking's amount for
                    // the matching order type, otherwise the service definition's additional
                    // charge.
                    if (serviceBookingInfo != null && StringAreEqual(mapping.ColumnName, "AdditionalInstallationCharge"))
                        values[index] = (serviceBookingInfo.OrderType == (int)OrderType.Installation) ? serviceBookingInfo.AdditionalInstallationCharge : serviceBookingInfo.Service.AdditionalInstallationCharge;

                    if (serviceBookingInfo != null && StringAreEqual(mapping.ColumnName, "AdditionalUninstallationCharge"))
                        values[index] = (serviceBookingInfo.OrderType == (int)OrderType.Uninstallation) ? serviceBookingInfo.AdditionalInstallationCharge : serviceBookingInfo.Service.AdditionalUninstallationCharge;

                    // Resolves the main currency symbol. For a detail, it is used only when a
                    // catalog exists and PriceAdjusted is set; the symbol comes from the catalog,
                    // and the ID from the active currency with the catalog's code. For a booking,
                    // both come from the active currency matching the booking's CurrencyCode, and
                    // the symbol is written only if such a currency is found.
                    if (StringAreEqual(mapping.ColumnName, "ServiceCatalogCurrencySymbol"))
                    {
                        GlobalConfiguration.Currency catalogCurrency = null;

                        if (serviceInfo != null && serviceInfo.Catalog != null && serviceInfo.PriceAdjusted)
                        {
                            values[index] = serviceInfo.Catalog.CurrencySymbol;
                            catalogCurrency = CurrencyHelper.GetActiveCurrencyByCode(serviceInfo.Catalog.CurrencyCode);                            
                        }

                        if (serviceBookingInfo != null && !string.IsNullOrEmpty(serviceBookingInfo.CurrencyCode))
                        {
                            catalogCurrency = CurrencyHelper.GetActiveCurrencyByCode(serviceBookingInfo.CurrencyCode);

                            if (catalogCurrency != null)
                                values[index] = catalogCurrency.CurrencySymbol;
                        }

                        // Falls back to Guid.Empty when no active currency was found or neither
                        // branch applied. The following ID column copies this value.
                        serviceCatalogCurrencyId = catalogCurrency != null ? catalogCurrency.ID : Guid.Empty;
                    }
                    // Works only because "ServiceCatalogCurrencyId" comes after
                    // "ServiceCatalogCurrencySymbol" in the mappings; if the order were swapped,
                    // this would read the previous row's value, or Guid.Empty on the first row.
                    if (StringAreEqual(mapping.ColumnName, "ServiceCatalogCurrencyId"))
                        values[index] = serviceCatalogCurrencyId;

                    // Same resolution as the main currency, applied to the additional installation
                    // service. The detail uses its InstallationService catalog, while the booking
                    // uses a child booking's currency code.
                    if (StringAreEqual(mapping.ColumnName, "AdditionalServiceCatalogCurrencySymbol"))
                    {
                        GlobalConfiguration.Currency catalogCurrency = null;

                        if (serviceInfo != null && serviceInfo.InstallationService != null && serviceInfo.InstallationService.Catalog != null && serviceInfo.InstallationService.PriceAdjusted)
                        {
                            values[index] = serviceInfo.InstallationService.Catalog.CurrencySymbol;
                            catalogCurrency = CurrencyHelper.GetActiveCurrencyByCode(serviceInfo.InstallationService.Catalog.CurrencyCode);
                        }

                        if (serviceBookingInfo != null && serviceBookingInfo.ChildServices != null )
                        {
                            // Takes the first child booking whose AdditionalInstallationService
                            // flag is set; List.Find returns null when none matches, and the
                            // symbol is then left as the detail branch set it, or null.
                            ServiceBookingInfo additionalServiceBooking = serviceBookingInfo.ChildServices.ToList().Find((ServiceBookingInfo b)=> b.AdditionalInstallationService);
                            if (additionalServiceBooking != null && !string.IsNullOrEmpty(additionalServiceBooking.CurrencyCode))
                            {    
                                catalogCurrency = CurrencyHelper.GetActiveCurrencyByCode(additionalServiceBooking.CurrencyCode);

                                if (catalogCurrency != null)
                                    values[index] = catalogCurrency.CurrencySymbol;
                            }
                        }
                        
                        // Read back by the "AdditionalServiceCatalogCurrencyId" column, which
                        // comes later in the mapping order.
                        additionalServiceCatalogCurrencyId = catalogCurrency != null ? catalogCurrency.ID : Guid.Empty;

                    }
                    if (StringAreEqual(mapping.ColumnName, "AdditionalServiceCatalogCurrencyId"))
                        values[index] = additionalServiceCatalogCurrencyId;

                    // Uninstallation counterpart. The detail path reads UnInstallationService and
                    // its catalog, and the booking path resolves a child booking's currency code.
                    if (StringAreEqual(mapping.ColumnName, "AdditionalUninstallServiceCatalogCurrencySymbol"))
                    {
                        GlobalConfiguration.Currency catalogCurrency = null;

                        if (serviceInfo != null && serviceInfo.UnInstallationService != null && serviceInfo.UnInstallationService.Catalog != null && serviceInfo.UnInstallationService.PriceAdjusted)
                        {
                            values[index] = serviceInfo.UnInstallationService.Catalog.CurrencySymbol;
                            catalogCurrency = CurrencyHelper.GetActiveCurrencyByCode(serviceInfo.UnInstallationService.Catalog.CurrencyCode);
                        }

                        if (serviceBookingInfo != null && serviceBookingInfo.ChildServices != null)
                        {
                            // Chooses the child booking with the same
                            // AdditionalInstallationService test used for the installation symbol
                            // column above.
                            ServiceBookingInfo additionalServiceBooking = serviceBookingInfo.ChildServices.ToList().Find((ServiceBookingInfo b) => b.AdditionalInstallationService);
                            if (additionalServiceBooking != null && !string.IsNullOrEmpty(additionalServiceBooking.CurrencyCode))
                            {
                                catalogCurrency = CurrencyHelper.GetActiveCurrencyByCode(additionalServiceBooking.CurrencyCode);

                                if (catalogCurrency != null)
                                    values[index] = catalogCurrency.CurrencySymbol;
                            }
                        }

                        // Guid.Empty when no currency was resolved; the following ID column copies
                        // this value into the row.
                        additionalUninstallServiceCatalogCurrencyId = catalogCurrency != null ? catalogCurrency.ID : Guid.Empty;
                    }
                    if (StringAreEqual(mapping.ColumnName, "AdditionalUninstallServiceCatalogCurrencyId"))
                        values[index] = additionalUninstallServiceCatalogCurrencyId;
                    // Advanced after every mapping so each rule writes into the slot for its own
                    // column.
                    index++;
                }

                // The array is in column order, so values land in the matching columns. Null slots
                // become empty cells.
                result.Rows.Add(values);
            }
            return result;
        }
        /// <summary>
        /// Case-insensitive, culture-invariant name comparison. For example, "amountinstallation"
        /// matches "AmountInstallation".
        /// </summary>
        private static bool StringAreEqual(string str1, string str2)
        {
            return String.Compare(str1, str2, true, System.Globalization.CultureInfo.InvariantCulture) == 0;
        }
    }
}
