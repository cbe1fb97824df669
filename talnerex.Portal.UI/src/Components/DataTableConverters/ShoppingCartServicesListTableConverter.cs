/*
 * Flattens a shopping cart and its nested items into a single DataTable with one row per cart
 * item, so the UI can bind to a fixed set of named columns. GetPropertiesMapping defines the
 * columns in order: each entry has a column name, a column type and either a property path read
 * from the item or an empty path for columns that are filled in code. ConvertToDataTable creates
 * the columns in that order and starts the walk over the top-level items.
 * AddShoppingCartItemsDataRowsToTable fills a value array in the same order for each item, adds
 * the row, then recurses into the item's children, which are told who their parent is. The value
 * array is matched to the columns by position, so the mapping order is the one contract all three
 * methods share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.UI.ExtensioMethods;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.Portal.UI.Components.DataTableConverters
{
    /// <summary>
    /// Stateless helper; everything it needs comes in through the arguments of ConvertToDataTable,
    /// and the column layout is rebuilt on every call.
    /// </summary>
    internal class ShoppingCartServicesListTableConverter
    {
        /// <summary>
        /// Returns the column layout as a new array each time. Several columns read the same path,
        /// so their cells hold the same value: ID and ShoppingCartItemID both read ID, ItemID,
        /// ServiceID and Service all read Service.ID, and OrderAmount and
        /// AdditionalServiceOrderAmount both read Amount.
        /// </summary>
        private static PropertyMapping[] GetPropertiesMapping()
        {
            // An entry with an empty PropertyName is skipped by the property lookup and stays null
            // unless a column-name case in AddShoppingCartItemsDataRowsToTable fills it. The order
            // matters in two ways: cell values are matched to columns by index, and each currency
            // symbol column must come before its currency id column.
            var mappings = new[]
            {
                new PropertyMapping {ColumnName = "ID", ColumnType = typeof(Guid), PropertyName = "ID"},
                new PropertyMapping
                    {ColumnName = "ShoppingCartItemID", ColumnType = typeof(Guid), PropertyName = "ID"},
                new PropertyMapping
                    {ColumnName = "ItemID", ColumnType = typeof(Guid), PropertyName = "Service.ID"},
                new PropertyMapping
                    {ColumnName = "ServiceID", ColumnType = typeof(Guid), PropertyName = "Service.ID"},
                new PropertyMapping {ColumnName = "Service", ColumnType = typeof(Guid), PropertyName = "Service.ID"},
                new PropertyMapping
                    {ColumnName = "ServiceArticleID", ColumnType = typeof(string), PropertyName = "Service.ServiceID"},
                new PropertyMapping
                {
                    ColumnName = "ServiceObjectID", ColumnType = typeof(Guid),
                    PropertyName = "Service.ObjectID"
                },
                new PropertyMapping
                {
                    ColumnName = "ServiceName", ColumnType = typeof(string),
                    PropertyName = "Service.ServicePortalName"
                },
                new PropertyMapping
                    {
                        ColumnName = "PaymentMethod", ColumnType = typeof(int),
                        PropertyName = "Service.PaymentMethod"
                    },
                new PropertyMapping
                {
                    ColumnName = "PaymentMethodDisplay",
                    ColumnType = typeof(string),
                    PropertyName = "Service.PaymentMethodDisplayString"
                },
                new PropertyMapping
                    {
                        ColumnName = "PaymentCycle", ColumnType = typeof(int),
                        PropertyName = "Service.PaymentCycle"
                    },
                new PropertyMapping
                {
                    ColumnName = "PaymentCycleDisplay", ColumnType = typeof(string),
                    PropertyName = "Service.PaymentCycleDisplayString"
                },
                new PropertyMapping
                {
                    ColumnName = "AllowIdenticalInstances", ColumnType = typeof(int),
                    PropertyName = "Service.AllowIdenticalInstances"
                },
                new PropertyMapping
                {
                    ColumnName = "CreateMultipleBookings", ColumnType = typeof(int),
                    PropertyName = "Service.CreateMultipleBookings"
                },
                new PropertyMapping
                {
                    ColumnName = "InstallationCharge", ColumnType = typeof(int),
                    PropertyName = "Service.ChargeType"
                },
                new PropertyMapping
                {
                    ColumnName = "InstallationChargeDisplay",
                    ColumnType = typeof(string),
                    PropertyName = "Service.ChargeTypeDisplayString"
                },
                new PropertyMapping
                {
                    ColumnName = "ServiceInstallationCharge", ColumnType = typeof(decimal),
                    PropertyName = "Service.AdditionalInstallationCharge"
                },
                new PropertyMapping
                {
                    ColumnName = "AmountInstallation",
                    ColumnType = typeof(int),
                    PropertyName = "Service.AmountInstallation"
                },
                new PropertyMapping
                {
                    ColumnName = "InstallationServiceID",
                    ColumnType = typeof(Guid),
                    PropertyName = "Service.InstallationService.ID"
                },
                new PropertyMapping
                    {ColumnName = "AdditionalServiceOrderAmount", ColumnType = typeof(int), PropertyName = "Amount"},
                new PropertyMapping
                {
                    ColumnName = "AdditionalInstallationServiceName", ColumnType = typeof(string),
                    PropertyName = "Service.InstallationService.ServiceName"
                },
                new PropertyMapping
                {
                    ColumnName = "InstallationServiceAmount", ColumnType = typeof(decimal),
                    PropertyName = "Service.InstallationService.Price"
                },
                new PropertyMapping
                {
                    ColumnName = "InstallationServiceArticleID",
                    ColumnType = typeof(string),
                    PropertyName = "Service.InstallationService.ServiceID"
                },
                new PropertyMapping
                    {ColumnName = "AdditionalServiceFormObjectID", ColumnType = typeof(Guid), PropertyName = ""},
                new PropertyMapping
                    {ColumnName = "AdditionalServiceFormTypeID", ColumnType = typeof(Guid), PropertyName = ""},
                new PropertyMapping
                {
                    ColumnName = "AdditionalServiceTargetType",
                    ColumnType = typeof(int),
                    PropertyName = "Service.InstallationService.TargetType"
                },
                new PropertyMapping
                    {ColumnName = "AdditionalServiceTechnicalTarget", ColumnType = typeof(int), PropertyName = ""},
                new PropertyMapping
                {
                    ColumnName = "AdditionalInstallationServicePaymentMethod", ColumnType = typeof(int),
                    PropertyName = "Service.InstallationService.PaymentMethod"
                },
                new PropertyMapping
                {
                    ColumnName = "AdditionalInstallationServicePaymentMethodString", ColumnType = typeof(string),
                    PropertyName = "Service.InstallationService.PaymentMethodDisplayString"
                },
                new PropertyMapping
                {
                    ColumnName = "AdditionalInstallationServicePaymentCycle", ColumnType = typeof(int),
                    PropertyName = "Service.InstallationService.PaymentCycle"
                },
                new PropertyMapping
                {
                    ColumnName = "AdditionalInstallationServicePaymentCycleString", ColumnType = typeof(string),
                    PropertyName = "Service.InstallationService.PaymentCycleDisplayString"
                },
                new PropertyMapping
                    {ColumnName = "ParentItem", ColumnType = typeof(Guid), PropertyName = "ParentItem"},
                new PropertyMapping
                    {ColumnName = "OrderAmount", ColumnType = typeof(int), PropertyName = "Amount"},
                new PropertyMapping
                    {ColumnName = "ServiceAmount", ColumnType = typeof(decimal), PropertyName = "Service.Price"},
                new PropertyMapping
                    {ColumnName = "ServiceFormObjectID", ColumnType = typeof(Guid), PropertyName = "FormObjectId"},
                new PropertyMapping
                {
                    ColumnName = "ServiceFormTypeID",
                    ColumnType = typeof(Guid),
                    PropertyName = "Service.CustomFormTypeID"
                },
                new PropertyMapping
                    {ColumnName = "ServiceTargetType", ColumnType = typeof(int), PropertyName = "Service.TargetType"},
                new PropertyMapping {ColumnName = "TechnicalTarget", ColumnType = typeof(Guid), PropertyName = "TargetId"},
                new PropertyMapping
                    {ColumnName = "ServiceSetPriceType", ColumnType = typeof(int), PropertyName = "CombinedServicePriceType"},
                new PropertyMapping
                {
                    ColumnName = "ServiceSetPriceTypeDisplay",
                    ColumnType = typeof(string),
                    PropertyName = "CombinedServicePriceTypeString"
                },
                new PropertyMapping
                {
                    ColumnName = "ServiceSetAdditionalCharge",
                    ColumnType = typeof(decimal),
                    PropertyName = "CombinedServiceAdditionalCharge"
                },
                new PropertyMapping
                {
                    ColumnName = "TargetServiceId",
                    ColumnType = typeof(Guid),
                    PropertyName = "TargetServiceId"
                },
                new PropertyMapping
                    {ColumnName = "SetPaymentMethod", ColumnType = typeof(int), PropertyName = ""},
                new PropertyMapping
                    {
                        ColumnName = "SetPaymentMethodDisplay",
                        ColumnType = typeof(string),
                        PropertyName = ""
                    },
                new PropertyMapping {ColumnName = "SetPaymentCycle", ColumnType = typeof(int), PropertyName = ""},
                new PropertyMapping
                    {
                        ColumnName = "SetPaymentCycleDisplay",
                        ColumnType = typeof(string),
                        PropertyName = ""
                    },
                new PropertyMapping
                {
                    ColumnName = "AdditionalInstallationService", ColumnType = typeof(int),
                    PropertyName = ""
                },
                new PropertyMapping
                {
                    ColumnName = "UsedInTypeSPSArticleTypeGroup",
                    ColumnType = typeof(Guid),
                    PropertyName = ""
                },
                new PropertyMapping
                {
                    ColumnName = "UsedInTypeSVCServiceTypeBundle",
                    ColumnType = typeof(Guid),
                    PropertyName = ""
                },
                new PropertyMapping
                {
                    ColumnName = "UsedInTypeSVCServiceTypeConfigGroup",
                    ColumnType = typeof(Guid),
                    PropertyName = ""
                },
                new PropertyMapping
                {
                    ColumnName = "ServiceCatalogId",
                    ColumnType = typeof(Guid),
                    PropertyName = "Service.Catalog.Id"
                },
                new PropertyMapping
                    {ColumnName = "ServiceCatalogCurrencySymbol", ColumnType = typeof(string), PropertyName = ""},
                new PropertyMapping
                    {ColumnName = "ServiceCatalogCurrencyId", ColumnType = typeof(Guid), PropertyName = ""},
                new PropertyMapping
                {
                    ColumnName = "AdditionalServiceCatalogCurrencySymbol",
                    ColumnType = typeof(string),
                    PropertyName = ""
                },
                new PropertyMapping
                    {ColumnName = "AdditionalServiceCatalogCurrencyId", ColumnType = typeof(Guid), PropertyName = ""},
                new PropertyMapping
                    {ColumnName = "ShowOrderAmountAsTextBox", ColumnType = typeof(int), PropertyName = ""}
            };

            // The caller depends on this array's order matching the column order it builds from
            // the same array.
            return mappings;
        }

        /// <summary>
        /// Builds the table for one cart, reading cartInfo.Items without checking cartInfo itself.
        /// A null Items collection gives a table with all columns and no rows.
        /// </summary>
        public static DataTable ConvertToDataTable(ShoppingCartInfo cartInfo)
        {
            // Both the columns below and every row's values come from this one array, which keeps
            // their positions aligned.
            var mappings = GetPropertiesMapping();
            // These PropertyInfo objects are handed down to the row builder, which only requires
            // them to be non-null.
            var properties = typeof(ServiceData).GetProperties(BindingFlags.Public | BindingFlags.Instance);
            // The table takes its name from the cart type's name rather than from anything in the
            // cart data.
            var table = new DataTable(typeof(ShoppingCartInfo).Name);
            // Columns are created in mapping order, so column k matches mappings[k] and index k of
            // every value array built later.
            foreach (var mapping in mappings)
            {
                table.Columns.Add(mapping.ColumnName, mapping.ColumnType);
            }

            // Top-level items are passed with a null parent. This null is what marks their rows as
            // top level, sets ShowOrderAmountAsTextBox to true and leaves the Set* payment columns
            // empty.
            AddShoppingCartItemsDataRowsToTable(table, cartInfo.Items, null, mappings, properties);
            return table;
        }

        /// <summary>
        /// Appends one row per item, each immediately followed by the rows of its children, depth
        /// first. For an item A with child B and grandchild C, the rows come out in the order A, B,
        /// C. Because each child receives its direct parent, C's Set* columns are copied from B,
        /// not from A.
        /// </summary>
        private static void AddShoppingCartItemsDataRowsToTable(DataTable table,
            IEnumerable<ShoppingCartItemInfoDetails> cartItems, ShoppingCartItemInfoDetails parentCartItem,
            PropertyMapping[] mappings, PropertyInfo[] properties)
        {
            // Any null argument ends the call without adding rows. This is also how items that
            // have no child collection end their recursion.
            if (cartItems == null || mappings == null || properties == null)
                return;

            foreach (var cartitem in cartItems)
            {
                // There is one slot per mapping; i walks the slots in step with the mappings, so
                // slot k fills column k.
                object[] rowData = new object[mappings.Count()];
                int i = 0;

                // These are reset for each item. The symbol columns set them and the id columns
                // that follow read them, so an item never picks up another item's currency.
                Guid currencyId = Guid.Empty, installationCurrencyId = Guid.Empty;

                // A column can match both the property path step and a column-name case below. The
                // later assignment wins, and the one that runs last is the one that stays.
                foreach (var mapping in mappings)
                {
                    // Columns with an empty path are left to the column-name cases below or stay
                    // null.
                    if (!string.IsNullOrEmpty(mapping.PropertyName))
                    {
                        var value = cartitem.GetPropertyValue(mapping.PropertyName);
                        // An empty Guid read from a property is treated like a missing value. For
                        // example, if the item has no ParentItem, Guid.Empty is read and the slot
                        // stays null, so the cell gets the column default instead of an all-zero
                        // Guid.
                        var emptyGuid = value is Guid && (Guid) value == Guid.Empty;
                        // The value is looked up again here, not taken from the variable above.
                        // The result is stored only when it is not an empty Guid.
                        if (!emptyGuid)
                            rowData[i] = cartitem.GetPropertyValue(mapping.PropertyName);
                    }

                    // Holds 1 when the item was added as required and 0 otherwise. The item must
                    // be a ShoppingCartItemInfo here, or the cast throws.
                    if (mapping.ColumnName == "AdditionalInstallationService")
                    {
                        rowData[i] = (((ShoppingCartItemInfo)cartitem).AddedAsRequired) ? 1 : 0;
                    }

                    #region Service type article property group or configuration group or bundle

                    // Each of the three UsedInType columns gets the service's ObjectID only when
                    // the service type matches that column's type constant. A service of any other
                    // type leaves all three null. The code reads cartitem.Service without a null
                    // check, so every item must have a service.
                    if ((mapping.ColumnName == "UsedInTypeSPSArticleTypeGroup" &&
                         cartitem.Service.TypeID == PortalConsts.ServiceSetTypeID)
                        || (mapping.ColumnName == "UsedInTypeSVCServiceTypeConfigGroup" &&
                            cartitem.Service.TypeID == PortalConsts.ConfigurationGroupTypeID)
                        || (mapping.ColumnName == "UsedInTypeSVCServiceTypeBundle" &&
                            cartitem.Service.TypeID == PortalConsts.ServiceBundleTypeID))
                    {
                        rowData[i] = cartitem.Service.ObjectID;
                    }

                    #endregion

                    #region PaymentMethod and PaymentCycle by Service Set or Service Configuration Group

                    // Only child items receive the Set* payment method and cycle. These are copied
                    // from the direct parent's service, so a child row shows the set's or group's
                    // payment terms next to its own Service.PaymentMethod and
                    // Service.PaymentCycle.
                    if (parentCartItem != null)
                    {
                        if (mapping.ColumnName == "SetPaymentMethod")
                            rowData[i] = parentCartItem.Service.PaymentMethod;
                        if (mapping.ColumnName == "SetPaymentMethodDisplay")
                            rowData[i] = parentCartItem.Service.PaymentMethodDisplayString;
                        if (mapping.ColumnName == "SetPaymentCycle")
                            rowData[i] = parentCartItem.Service.PaymentCycle;
                        if (mapping.ColumnName == "SetPaymentCycleDisplay")
                            rowData[i] = parentCartItem.Service.PaymentCycleDisplayString;
                    }
                    #endregion

                    #region Currency

                    // The symbol is filled only for a price-adjusted service that has a catalog.
                    // In the same step, the currency id is looked up by the catalog's currency
                    // code and kept for the ServiceCatalogCurrencyId column, which comes later in
                    // the mapping order.
                    if (mapping.ColumnName == "ServiceCatalogCurrencySymbol" && cartitem.Service.PriceAdjusted && cartitem.Service.Catalog != null)
                    {
                        rowData[i] = cartitem.Service.Catalog.CurrencySymbol;
                        // The lookup may return null; in that case the id stays Guid.Empty.
                        Currency serviceCartCurrency = talnerex.Portal.Common.Utility.CurrencyHelper.GetActiveCurrencyByCode(cartitem.Service.Catalog.CurrencyCode, false);
                        // This Guid.Empty is written to the cell as it is. The empty-Guid skip
                        // applies only to values read through property paths.
                        currencyId = (serviceCartCurrency == null ? Guid.Empty : serviceCartCurrency.ID);
                    }
                    // This check repeats the condition on the symbol column, so the id column is
                    // filled exactly when the symbol column was. It writes Guid.Empty if the
                    // symbol column found no active currency.
                    if (mapping.ColumnName == "ServiceCatalogCurrencyId" && cartitem.Service.PriceAdjusted && cartitem.Service.Catalog != null)
                    {
                        rowData[i] = currencyId;
                    }
                    // The same currency handling for the installation service, which the code
                    // casts to ServiceInfo to reach its catalog. The symbol column must come
                    // before AdditionalServiceCatalogCurrencyId so that installationCurrencyId is
                    // set before it is read.
                    if (mapping.ColumnName == "AdditionalServiceCatalogCurrencySymbol" && cartitem.Service.InstallationService != null && ((ServiceInfo)cartitem.Service.InstallationService).Catalog != null)
                    {
                        rowData[i] = ((ServiceInfo)cartitem.Service.InstallationService).Catalog.CurrencySymbol;
                        // The currency is looked up by the installation service's own catalog
                        // currency code, so it can differ from the main service's currency.
                        Currency serviceCatalogCurrency = talnerex.Portal.Common.Utility.CurrencyHelper.GetActiveCurrencyByCode(((ServiceInfo)cartitem.Service.InstallationService).Catalog.CurrencyCode, false);
                        installationCurrencyId = (serviceCatalogCurrency == null ? Guid.Empty : serviceCatalogCurrency.ID);
                    }
                    // The condition matches the installation symbol column; the value is
                    // Guid.Empty when no active currency was found.
                    if (mapping.ColumnName == "AdditionalServiceCatalogCurrencyId" && cartitem.Service.InstallationService != null && ((ServiceInfo)cartitem.Service.InstallationService).Catalog != null)
                    {
                        rowData[i] = installationCurrencyId;
                    }
                    #endregion

                    // True for top-level rows and false for child rows, based only on whether a
                    // parent item was passed in.
                    if (mapping.ColumnName == "ShowOrderAmountAsTextBox")
                        rowData[i] = (parentCartItem == null);

                    // This must run for every mapping, even unmatched ones, or all later values
                    // would land in the wrong columns.
                    i++;
                }

                // Null slots take the column's default value when the row is added. The parent's
                // row is therefore always added before its children's rows.
                table.Rows.Add(rowData);

                // Children are added with this item as their parent, and the same mappings and
                // properties are passed down. The recursion goes as deep as the nesting, with one
                // level per call.
                if (cartitem.Items != null && cartitem.Items.Length > 0)
                    AddShoppingCartItemsDataRowsToTable(table, cartitem.Items, cartitem, mappings, properties);
            }
        }
    }
}
