/*
 * Flattens a sequence of ServiceData objects into a DataTable for binding. A fixed mapping list
 * gives each column's name, type and source property path. The converter creates the columns in
 * that order, then builds one row per service by reading each mapped property. Columns with no
 * direct property get special rules: type-dependent ObjectId columns, catalog currency symbols and
 * ids, and a portfolio flag. Currency ids are carried from the symbol column to the id column
 * within a row, so the mapping order matters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.Portal.Common.DataContracts;
using system = System;
using talnerex.Portal.Common.Utility;
using talnerex.SPS.Utility;
using talnerex.Portal.UI.ExtensioMethods;

namespace talnerex.Portal.UI.Components.DataTableConverters
{
    /// <summary>
    /// Static helper with no fields; each ConvertToDataTable call builds a fresh mapping array and
    /// table, so calls share no data.
    /// </summary>
    internal class ServiceListTableConverter
    {
        /// <summary>
        /// Lists the columns in table order. PropertyName is a dotted path into ServiceData, e.g.
        /// "AdditionalInstallationService.Price". An empty PropertyName marks a column that no
        /// property fills directly; a rule in ConvertToDataTable either sets it or leaves it null.
        /// Each currency symbol entry must stay before its matching currency id entry.
        /// </summary>
        private static PropertyMapping[] GetPropertiesMapping()
        {
            PropertyMapping[] mapping =
            {
                          new PropertyMapping { ColumnName = "Id", ColumnType= typeof(Guid), PropertyName = "Id" },
                          new PropertyMapping { ColumnName = "Expression-ObjectID", ColumnType= typeof(Guid), PropertyName = "ObjectId" },
                          new PropertyMapping { ColumnName = "TypeId", ColumnType= typeof(Guid), PropertyName = "TypeId" },
                          new PropertyMapping { ColumnName = "ArticleId", ColumnType= typeof(string), PropertyName = "ServiceNumber" },
                          new PropertyMapping { ColumnName = "ServiceName", ColumnType= typeof(string), PropertyName = "Name" },
                          new PropertyMapping { ColumnName = "ServiceDescription", ColumnType= typeof(string), PropertyName = "DescriptionHTML" },
                          new PropertyMapping { ColumnName = "ServiceState", ColumnType= typeof(int), PropertyName = "State" },
                          new PropertyMapping { ColumnName = "SSPImagePath", ColumnType= typeof(string), PropertyName = "ImagePath" },
                          new PropertyMapping { ColumnName = "TargetType", ColumnType= typeof(int), PropertyName = "TargetType" },
                          new PropertyMapping { ColumnName = "AllowIdenticalInstances", ColumnType = typeof(int), PropertyName = "AllowIdenticalInstances"},
                          new PropertyMapping { ColumnName = "CreateMultipleBookings", ColumnType = typeof(int), PropertyName = "CreateMultipleBookings" },
                          new PropertyMapping { ColumnName = "SSPFormTypeID", ColumnType= typeof(Guid), PropertyName = "CustomFormTypeID" },
                          new PropertyMapping { ColumnName = "PaymentMethod", ColumnType = typeof(int), PropertyName = "PaymentMethod" },
                          new PropertyMapping { ColumnName = "PaymentMethodDisplay", ColumnType = typeof(string), PropertyName = "PaymentMethodDisplayString" },
                          new PropertyMapping { ColumnName = "PaymentCycle", ColumnType = typeof(int), PropertyName = "PaymentCycle" },
                          new PropertyMapping { ColumnName = "PaymentCycleDisplay", ColumnType = typeof(string), PropertyName = "PaymentCycleDisplayString" },
                          new PropertyMapping { ColumnName = "InstallationCharge", ColumnType = typeof(int), PropertyName = "InstallationCharge"},
                          new PropertyMapping { ColumnName = "Amount", ColumnType = typeof(decimal), PropertyName = "Price" },
                          new PropertyMapping { ColumnName = "AmountInstallation", ColumnType = typeof(int), PropertyName = "AmountInstallation" },
                          new PropertyMapping { ColumnName = "AdditionalInstallationCharge", ColumnType = typeof(decimal), PropertyName = "AdditionalInstallationCharge"},
                          new PropertyMapping { ColumnName = "AdditionalInstallationService", ColumnType= typeof(Guid), PropertyName = "AdditionalInstallationService.Id" },
                          new PropertyMapping { ColumnName = "AdditionalServicePaymentMethod", ColumnType = typeof(int), PropertyName = "AdditionalInstallationService.PaymentMethod" },
                          new PropertyMapping { ColumnName = "AdditionalServicePaymentMethodDisplay", ColumnType = typeof(string), PropertyName = "AdditionalInstallationService.PaymentMethodDisplayString" },
                          new PropertyMapping { ColumnName = "AdditionalServicePaymentCycle", ColumnType = typeof(int), PropertyName = "AdditionalInstallationService.PaymentCycle" },
                          new PropertyMapping { ColumnName = "AdditionalServicePaymentCycleDisplay", ColumnType = typeof(string), PropertyName = "AdditionalInstallationService.PaymentCycleDisplayString" },
                          new PropertyMapping { ColumnName = "AdditionalServiceInstallationAmount", ColumnType = typeof(decimal), PropertyName = "AdditionalInstallationService.Price" },
                          new PropertyMapping { ColumnName = "ProvisioningProcessID", ColumnType = typeof(Guid), PropertyName = "ProvisioningProcessId" },
                          new PropertyMapping { ColumnName = "ProvisioningSSPFormTypeID", ColumnType = typeof(Guid), PropertyName = "ProvisioningFormTypeId" },
                          new PropertyMapping { ColumnName = "RequiredServicesCount", ColumnType = typeof(int), PropertyName = "RequiredServicesCount" },
                          new PropertyMapping { ColumnName = "ExcludingServicesCount", ColumnType = typeof(int), PropertyName = "ExcludingServicesCount" },
                          new PropertyMapping { ColumnName = "ServicesWithPriceCount", ColumnType = typeof(int), PropertyName = "ServicesWithPriceCount" },
                          new PropertyMapping { ColumnName = "AllowedPortfolios", ColumnType = typeof(int), PropertyName = ""},
                          new PropertyMapping { ColumnName = "UsedInTypeSPSArticleTypeGroup", ColumnType = typeof(Guid),  PropertyName = ""},
                          new PropertyMapping { ColumnName = "UsedInTypeSVCServiceTypeBundle", ColumnType = typeof(Guid),  PropertyName = ""},
                          new PropertyMapping { ColumnName = "UsedInTypeSVCServiceTypeConfigGroup", ColumnType = typeof(Guid),  PropertyName = ""},
                          new PropertyMapping { ColumnName = "ServiceCatalogId", ColumnType = typeof(Guid), PropertyName = "Catalog.Id" },
                          new PropertyMapping { ColumnName = "ServiceCatalogCurrencySymbol", ColumnType = typeof(string),  PropertyName = ""},
                          new PropertyMapping { ColumnName = "ServiceCatalogCurrencyId", ColumnType = typeof(Guid),  PropertyName = ""},
                          new PropertyMapping { ColumnName = "AdditionalServiceCatalogCurrencySymbol", ColumnType = typeof(string),  PropertyName = ""},
                          new PropertyMapping { ColumnName = "AdditionalServiceCatalogCurrencyId", ColumnType = typeof(Guid),  PropertyName = ""},
                          new PropertyMapping { ColumnName = "MinDeliveryTime", ColumnType = typeof(int), PropertyName = "MinDeliveryTime" },
                          new PropertyMapping { ColumnName = "MinDeliveryTimeUnit", ColumnType = typeof(int), PropertyName = "MinDeliveryTimeUnit" },
                          new PropertyMapping { ColumnName = "MaxDeliveryTime", ColumnType = typeof(int), PropertyName = "MaxDeliveryTime" },
                          new PropertyMapping { ColumnName = "MaxDeliveryTimeUnit", ColumnType = typeof(int), PropertyName = "MaxDeliveryTimeUnit" },
                          new PropertyMapping { ColumnName = "PrerequisitesAsql", ColumnType = typeof(string), PropertyName = "PrerequisitesAsql" },
                      };

            return mapping;
        }

        /// <summary>
        /// Returns a table named "ServiceData" with one column per mapping and one row per item, in
        /// enumeration order; an empty sequence yields the columns and no rows. Row arrays are
        /// filled in the same mapping order used to create the columns, so values line up with
        /// columns.
        /// </summary>
        public static DataTable ConvertToDataTable(IEnumerable<ServiceData> servicesData)
        {
            var propertiesMapping = GetPropertiesMapping();
            // Only public instance properties of ServiceData decide whether a mapping has a direct
            // source.
            var properties = typeof(ServiceData).GetProperties(BindingFlags.Instance | BindingFlags.Public);
            var dataTable = new DataTable("ServiceData");

            foreach (var mapping in propertiesMapping)
            {
                dataTable.Columns.Add(mapping.ColumnName, mapping.ColumnType);
            }

            // Hold the currency ids found while writing the symbol columns, so the later id
            // columns of the same row can use them.
            Guid currencyId = Guid.Empty;
            Guid additionalCurrencyId = Guid.Empty;

            foreach (ServiceData serviceData in servicesData)
            {
                // One slot per mapping; slots that no rule fills stay null.
                var data = new object[propertiesMapping.Count()];
                // Reset per row so a service without an adjusted catalog gets Guid.Empty, not the
                // previous row's currency id.
                currencyId = Guid.Empty;
                additionalCurrencyId = Guid.Empty;

                int index = 0;
                foreach (PropertyMapping mapping in propertiesMapping)
                {
                    // A mapping has a source when its whole path equals a property name or, for a
                    // dotted path, its first segment does; "Catalog.Id" matches the Catalog
                    // property. An empty PropertyName splits into one empty segment and matches
                    // nothing, which leaves the slot to the rules below.
                    PropertyInfo property = properties.ToList().Find(p =>
                    {
                        string[] mappingArr = mapping.PropertyName.Split('.');
                        return p.Name == mapping.PropertyName || (mappingArr.Length > 1 && p.Name == mappingArr[0]);
                    });

                    if (property != null)
                    {
                        // The whole dotted path, not just the matched first segment, is passed to
                        // GetPropertyValue.
                        data[index] = serviceData.GetPropertyValue(mapping.PropertyName);
                    }

                    // Because && binds tighter than ||, each column name is tested with its own
                    // type constant. For example, a service whose TypeId equals
                    // ServiceBundleTypeID gets its ObjectId only in
                    // UsedInTypeSVCServiceTypeBundle, and the other two UsedInType columns stay
                    // null.
                    if (mapping.ColumnName == "UsedInTypeSPSArticleTypeGroup" && serviceData.TypeId == PortalConsts.ServiceSetTypeID
                        || mapping.ColumnName == "UsedInTypeSVCServiceTypeConfigGroup" && serviceData.TypeId == PortalConsts.ConfigurationGroupTypeID
                        || mapping.ColumnName == "UsedInTypeSVCServiceTypeBundle" && serviceData.TypeId == PortalConsts.ServiceBundleTypeID)
                    {
                        data[index] = serviceData.ObjectId;
                    }

                    // The symbol is written only when the service has a catalog and PriceAdjusted
                    // is true; otherwise the slot stays null and currencyId stays Guid.Empty.
                    if (mapping.ColumnName == "ServiceCatalogCurrencySymbol")
                    {
                        if (serviceData.Catalog != null && serviceData.PriceAdjusted)
                        {
                            data[index] = serviceData.Catalog.CurrencySymbol;
                            // The active currency for the catalog's code supplies the id; when
                            // none is returned, the id falls back to Guid.Empty.
                            var currency = CurrencyHelper.GetActiveCurrencyByCode(serviceData.Catalog.CurrencyCode, false);
                            currencyId = currency != null ? currency.ID : system.Guid.Empty;
                        }
                    }

                    // Comes after the symbol column in mapping order, so it receives the id found
                    // for this row, or Guid.Empty.
                    if (mapping.ColumnName == "ServiceCatalogCurrencyId")
                    {
                        data[index] = currencyId;
                    }

                    // Same rule for the additional installation service: a null service, a null
                    // catalog or a false PriceAdjusted leaves the symbol null and the id
                    // Guid.Empty.
                    if (mapping.ColumnName == "AdditionalServiceCatalogCurrencySymbol")
                    {
                        if (serviceData.AdditionalInstallationService != null && serviceData.AdditionalInstallationService.Catalog != null && serviceData.AdditionalInstallationService.PriceAdjusted)
                        {
                            data[index] = serviceData.AdditionalInstallationService.Catalog.CurrencySymbol;
                            var currency = CurrencyHelper.GetActiveCurrencyByCode(serviceData.AdditionalInstallationService.Catalog.CurrencyCode, false);
                            additionalCurrencyId = currency != null ? currency.ID : system.Guid.Empty;
                        }
                    }

                    // Takes the id set by the additional symbol column just before it.
                    if (mapping.ColumnName == "AdditionalServiceCatalogCurrencyId")
                    {
                        data[index] = additionalCurrencyId;
                    }

                    // Reduces the catalog count to a flag: 3 allowed catalogs gives 1, and any
                    // count not above zero gives 0.
                    if (mapping.ColumnName == "AllowedPortfolios")
                    {
                        data[index] = serviceData.AllowedCatalogsNumber > 0 ? 1 : 0;
                    }

                    index++;
                }

                // Null entries take the column's default value when the row is added.
                dataTable.Rows.Add(data);
            }

            return dataTable;
        }
    }
}
