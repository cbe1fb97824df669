/*
 * Builds the DataTables behind a layered catalog service preview: top-level services, the set
 * members under them at deeper layers, and group header rows over those members. GetTable picks a
 * loader from OrderLayer and caches the result in ResultDataTable, so a second call returns the
 * same table without querying again. Each loader reads InServiceCollection, fills rows that all
 * follow one column template, and stores the KeyService items it consumed or produced in
 * OutServiceCollection. Child rows carry UniqueTopKey and UniqueBottomKey values built from their
 * parent's key. Header mode instead groups an already built Source table by parent and group name,
 * while the static helpers wrap the catalog REST calls, currency formatting and grid column
 * mappings.
 */
namespace talnerex.Portal.WebUI.Controls.CatalogControls
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web.UI.WebControls;
    using Valnonex.ServiceCatalog.Contracts.DataContracts;
    using Valnonex.Services.Client;
    using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
    using talnerex.Portal.WebUI.Controls.LayerControl;
    using talnerex.SPS.Utility.GlobalConfiguration;
    using talnerex.SPS.DataLayer;
    using talnerex.SPS.WebUI.Resources;
    using talnerex.SPS.Contracts.Portal.DataContracts;

    [Serializable]
    public class LayerPreview : LayerBase
    {
        /// <summary>
        /// Input items for this layer; when it is null or empty, GetTable loads nothing and returns
        /// null rather than an empty table.
        /// </summary>
        public IEnumerable<KeyService> InServiceCollection { get; set; }

        /// <summary>
        /// Set by the loaders: LoadServices stores the whole input list, including items that were
        /// not ServiceData, while LoadDetails stores one new KeyService per child row it started
        /// filling.
        /// </summary>
        public IEnumerable<KeyService> OutServiceCollection { get; set; }

        /// <summary>
        /// Cache that GetTable checks before anything else; once it is non-null, later calls return
        /// it unchanged even if the inputs change, so it must be cleared to force a rebuild.
        /// </summary>
        public DataTable ResultDataTable { get; set; }

        /// <summary>
        /// Detail table read only in header mode; its ParentID, GroupName and UniqueTopKey columns
        /// feed GetHeaderTable.
        /// </summary>
        public DataTable Source { get; set; }

        /// <summary>
        /// Selects header mode, in which GetTable ignores OrderLayer and InServiceCollection.
        /// </summary>
        public bool IsHeader { get; set; }

        /// <summary>
        /// Passed with SearchType to GetComplexDetails when LoadDetails runs in forced mode.
        /// </summary>
        public Guid SearchObjectId { get; set; }

        /// <summary>
        /// Decides which of the four id fields of the preview request receives SearchObjectId.
        /// </summary>
        public SearchType SearchType { get; set; }

        public LayerPreview(string tablename) : base(tablename)
        {
        }

        /// <summary>
        /// Sends one paged preview request in which the single id goes to the filter field matching
        /// type and the other three stay Guid.Empty; for example, type Role sets only RoleId =
        /// userid. A SearchType outside these four leaves every filter empty. The returned array is
        /// copied into a list.
        /// </summary>
        public static IEnumerable<ServiceData> GetServices(Guid userid, SearchType type, int pagesize, int pageindex)
        {
            return GenericServiceFactory.ExecuteRest<ICatalogService, ServiceData[]>(
                svc => svc.GetServicesPreview(new ServicesPreviewInfo
                {
                    PageIndex = pageindex,
                    PageSize = pagesize,
                    UserId = type == SearchType.User ? userid : Guid.Empty,
                    RoleId = type == SearchType.Role ? userid : Guid.Empty,
                    LocationId = type == SearchType.Location ? userid : Guid.Empty,
                    OrgUnitId = type == SearchType.OrgUnit ? userid : Guid.Empty
                })).ToList();
        }

        public static ServiceInfoDetail GetDetails(Guid serviceId)
        {
            // The id is sent in its default string form rather than as a Guid.
            var details = GenericServiceFactory.ExecuteRest<ICatalogService, ServiceInfoDetail>(svc => svc.GetServiceDetails(serviceId.ToString()));
            return details;
        }

        /// <summary>
        /// Uses the same id-to-filter mapping as GetServices, but for a single service; LoadDetails
        /// takes the returned ChildServices as the set members in forced mode.
        /// </summary>
        public static ServiceInfoDetail GetComplexDetails(Guid serviceId, Guid searchObjectId, SearchType type)
        {
            var details = GenericServiceFactory.ExecuteRest<ICatalogService, ServiceInfoDetail>(
                svc => svc.GetServiceDetailsPreview(new ServiceDetailsPreviewInfo
                {
                    ServiceId = serviceId,
                    UserId = type == SearchType.User ? searchObjectId : Guid.Empty,
                    RoleId = type == SearchType.Role ? searchObjectId : Guid.Empty,
                    LocationId = type == SearchType.Location ? searchObjectId : Guid.Empty,
                    OrgUnitId = type == SearchType.OrgUnit ? searchObjectId : Guid.Empty
                }));
            return details;
        }

        /// <summary>
        /// Type id used as a filter only for layer 2, where ServiceData items with this TypeId are
        /// dropped before their children are fetched.
        /// </summary>
        private static readonly Guid ServiceType = new Guid("4A9F2C6B-FAFD-4475-8DE0-9CCC62D7D274");

        public override DataTable GetTable()
        {
            // A cached result wins over everything, including IsHeader.
            if (this.ResultDataTable != null)
            {
                return this.ResultDataTable;
            }
            if (this.IsHeader == false)
            {
                // OrderLayer comes from LayerBase, and only 0, 2, 4 and 6 load anything; any other
                // value returns null. Layer 0 lists the services themselves, while layers 2, 4 and
                // 6 list the children of the incoming items, and layer 2 also excludes
                // ServiceType.
                switch (this.OrderLayer)
                {
                    case 0:
                        // Both a non-empty input and a non-empty LayerName are required; otherwise
                        // the result stays null.
                        if (this.InServiceCollection?.Any() == true && string.IsNullOrEmpty(this.LayerName) == false)
                        {
                            this.ResultDataTable = this.LoadServices(this.InServiceCollection, this.LayerName);
                        }
                        return this.ResultDataTable;

                    case 2:
                        if (this.InServiceCollection?.Any() == true && string.IsNullOrEmpty(this.LayerName) == false)
                        {
                            this.ResultDataTable = this.LoadChildServices(this.InServiceCollection, this.LayerName, ServiceType);
                        }
                        return this.ResultDataTable;

                    case 4:
                        if (this.InServiceCollection?.Any() == true && string.IsNullOrEmpty(this.LayerName) == false)
                        {
                            this.ResultDataTable = this.LoadChildServices(this.InServiceCollection, this.LayerName);
                        }
                        return this.ResultDataTable;

                    case 6:
                        if (this.InServiceCollection?.Any() == true && string.IsNullOrEmpty(this.LayerName) == false)
                        {
                            this.ResultDataTable = this.LoadChildServices(this.InServiceCollection, this.LayerName);
                        }
                        return this.ResultDataTable;

                    default:
                        return this.ResultDataTable;
                }
            }
            // Without a Source, header mode returns null.
            if (this.Source != null) this.ResultDataTable = GetHeaderTable(this.LayerName, this.Source);
            return this.ResultDataTable;
        }

        /// <summary>
        /// Chooses how children are found from the types present in the input. If any item is
        /// ServiceData, items whose TypeId is in filterByType are removed and the children of the
        /// rest are fetched from the catalog in forced mode. If no item is a
        /// CombinedServiceElementInfo, an empty table is built. Otherwise only combined elements
        /// that have child services are expanded from their own ChildServices.
        /// </summary>
        private DataTable LoadChildServices(IEnumerable<KeyService> keyServices, string tablename, params Guid[] filterByType)
        {
            // check if this is the children
            var setks = keyServices as IList<KeyService> ?? keyServices.ToList();
            if (setks.Any(s => s.ValueType == typeof(ServiceData)))
            {
                var cks = setks.Where(s => !filterByType.Contains(((ServiceData)s.Value).TypeId)).ToList();
                return this.LoadDetails(cks, tablename, true);
            }

            // without check, if combinedserviceelementinfo not contained
            if (setks.All(s => s.ValueType != typeof(CombinedServiceElementInfo)))
            {
                // The empty list still goes through LoadDetails, so the caller gets a table with
                // the full column set and OutServiceCollection is reset to an empty list.
                return this.LoadDetails(new List<KeyService>(), tablename, true);
            }

            // Lazy filter that drops items whose Value is not a CombinedServiceElementInfo or
            // whose ChildServices is null or empty.
            var comps = setks.Where(ks =>
            {
                var s = ks.Value as CombinedServiceElementInfo;
                return s?.ChildServices?.Any() == true;
            });

            return this.LoadDetails(comps, tablename);
        }

        /// <summary>
        /// Builds one row per ServiceData item and silently skips other values, as well as any item
        /// whose row filling throws, such as a failed pickup lookup. The row ID is the service id
        /// followed by the table name, and UniqueBottomKey is the item's Key, the same Key that
        /// LoadDetails prefixes onto child keys when this item is expanded.
        /// </summary>
        private DataTable LoadServices(IEnumerable<KeyService> keyServices, string tablename)
        {
            var table = GetTableTemplate(tablename);

            // BeginLoadData suspends notifications, index upkeep and constraint checks while rows
            // are added; EndLoadData turns them back on.
            table.BeginLoadData();
            var ks = keyServices as IList<KeyService> ?? keyServices.ToList();
            foreach (var kservice in ks)
            {
                if (!(kservice.Value is ServiceData s))
                    continue;

                var row = table.NewRow();
                try
                {
                    // The catalog's own currency symbol wins, and services without a catalog fall
                    // back to the configured default currency.
                    var currencysymbol = s.Catalog == null ? GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencySymbol : s.Catalog.CurrencySymbol;
                    row["ID"] = s.Id + tablename;
                    row["ServiceName"] = s.ServiceNumber + " " + s.Name;
                    // Enum values are cast to int and resolved to display text through the named
                    // pickup list.
                    row["PaymentMethod"] = PickupBroker.Instance.GetPickupValueString("SVCServicePickupPaymentMethod",
                        "DisplayString", "Value", (int)s.PaymentMethod);
                    row["PaymentCycle"] = PickupBroker.Instance.GetPickupValueString("SVCServicePickupPaymentCycle",
                        "DisplayString", "Value", (int)s.PaymentCycle);
                    row["Amount"] = GetFormattedCurrency(currencysymbol, s.Price);
                    row["InstallationCharge"] = GetFormattedCurrency(currencysymbol, s.AdditionalInstallationCharge);
                    row["RepairCharge"] = GetFormattedCurrency(currencysymbol, s.AdditionalRepairCharge);
                    row["UninstallationCharge"] = GetFormattedCurrency(currencysymbol, s.AdditionalUninstallationCharge);
                    // PaymentInSet and ChargeInSet apply only to set members, so they stay empty
                    // for top-level services.
                    row["PaymentInSet"] = "";
                    row["TypeID"] = s.TypeId;
                    row["ChargeInSet"] = "";
                    row["Catalog"] = s.Catalog == null ? string.Empty : s.Catalog.Name;

                    // Every top-level row shares this same literal top key.
                    row["UniqueTopKey"] = "UniqueTopKey";
                    row["UniqueBottomKey"] = kservice.Key;
                }
                catch
                {
                    continue;
                }

                table.Rows.Add(row);
            }
            table.EndLoadData();
            // AcceptChanges marks all rows Unchanged, so the table starts without pending
            // additions.
            table.AcceptChanges();
            // Stores the whole input list, not just the items that produced rows.
            this.OutServiceCollection = ks;
            return table;
        }

        /// <summary>
        /// Produces one row per child element of each input item. With isForced, each item must
        /// hold a ServiceData, and its children are fetched from the catalog using the current
        /// SearchObjectId and SearchType. Otherwise each item must hold a
        /// CombinedServiceElementInfo, and its own ChildServices are used. Only the filling of row
        /// fields is guarded; the service call and the element lookup sit outside the try, so their
        /// exceptions leave the method.
        /// </summary>
        private DataTable LoadDetails(IEnumerable<KeyService> combinedServices, string tablename, bool isForced = false)
        {
            var keys = new List<KeyService>();
            var table = GetTableTemplate(tablename);
            table.BeginLoadData();
            foreach (var combined in combinedServices)
            {
                List<CombinedServiceElementInfo> elements;
                Guid primaryID;
                if (isForced)
                {
                    var combbo = combined.Value as ServiceData;
                    // Makes one REST call per service, so a layer of n services costs n round
                    // trips.
                    elements = GetComplexDetails(combbo.Id, this.SearchObjectId, this.SearchType).ChildServices.ToList();
                    primaryID = combbo.Id;
                }
                else
                {
                    var outerBo = combined.Value as CombinedServiceElementInfo;
                    primaryID = outerBo.ID;
                    // Uses the element's own children, so this path makes no service call.
                    elements = ((ServiceInfoDetail)outerBo)?.ChildServices.ToList();
                }
                foreach (var element in elements)
                {
                    var row = table.NewRow();
                    // this is a group element create the context
                    try
                    {
                        // Combines parent service, table name and element, so the same element
                        // under two parents gets distinct ids.
                        row["ID"] = primaryID + tablename + element.ID;
                        var currency = element.Catalog == null ? GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencySymbol : element.Catalog.CurrencySymbol;
                        row["ServiceName"] = element.ServiceID + " " + element.ServiceName;
                        // PaymentInSet uses the set-specific pickup list keyed by PriceType,
                        // unlike the service-level lists used below.
                        row["PaymentInSet"] = PickupBroker.Instance.GetPickupValueString("SVCServiceSetPickupPaymentMethod", "DisplayString", "Value", (int)element.PriceType);
                        if (element.PriceType == ServicePriceType.OneTimePrice)
                        {
                            row["PaymentMethod"] = PickupBroker.Instance.GetPickupValueString("SVCServicePickupPaymentMethod", "DisplayString", "Value", (int)element.PaymentMethod);
                            row["PaymentCycle"] = PickupBroker.Instance.GetPickupValueString("SVCServicePickupPaymentCycle", "DisplayString", "Value", (int)element.PaymentCycle);
                        }
                        // Only OneTimePrice fills PaymentMethod, PaymentCycle and the four charge
                        // columns, and only ServicePriceIncludes fills ChargeInSet; any other
                        // price type leaves all of them DBNull.
                        switch (element.PriceType)
                        {
                            case ServicePriceType.OneTimePrice:
                                row["Amount"] = GetFormattedCurrency(currency, element.Price);
                                row["InstallationCharge"] = GetFormattedCurrency(currency, element.AdditionalInstallationCharge);
                                row["RepairCharge"] = GetFormattedCurrency(currency, element.AdditionalRepairCharge);
                                row["UninstallationCharge"] = GetFormattedCurrency(currency, element.AdditionalUninstallationCharge);
                                break;

                            case ServicePriceType.ServicePriceIncludes:
                                row["ChargeInSet"] = GetFormattedCurrency(currency, element.Price);
                                break;
                        }
                        row["Catalog"] = element.Catalog == null ? string.Empty : element.Catalog.Name;
                        row["IsAlternativeSet"] = element.IsAlternativeSet;
                        row["DefaultChecked"] = Convert.ToBoolean(element.IsPreselected);
                        row["TypeID"] = element.TypeID;
                        // Example: parent key "K", primaryID P and group "G" give the top key
                        // "K-PG". Every child of the same parent in the same group shares this
                        // key, and GetHeaderTable later copies it into the header row's
                        // UniqueBottomKey.
                        row["UniqueTopKey"] = combined.Key + "-" + primaryID + element.GroupName;
                        // Made of the element id plus the service group id under the parent key.
                        // The identical string becomes the Key of the KeyService recorded next, so
                        // the row and its item can be matched.
                        row["UniqueBottomKey"] = combined.Key + "-" + element.ID + element.ServiceGroupId;

                        // Added before ParentID and GroupName are set. ValueType is the element's
                        // runtime type, and LoadChildServices expands it only when that type is
                        // exactly CombinedServiceElementInfo.
                        keys.Add(new KeyService
                        {
                            Key = combined.Key + "-" + element.ID + element.ServiceGroupId,
                            Value = element,
                            ValueType = element.GetType()
                        });
                        // ParentID together with GroupName is what GetHeaderTable groups on.
                        row["ParentID"] = combined.Key;
                        row["GroupName"] = element.GroupName;
                    }
                    catch
                    {
                        continue;
                    }
                    table.Rows.Add(row);
                }
            }

            table.EndLoadData();
            table.AcceptChanges();
            // Replaces OutServiceCollection with the child items, dropping the incoming ones.
            this.OutServiceCollection = keys;
            return table;
        }

        /// <summary>
        /// Emits one header row for each distinct ParentID+GroupName pair in the detail table, in
        /// first-seen order, and skips rows where both are null or empty. Each header row gets a
        /// fresh random ID, shows the group name and uses ParentID as its top key. Its bottom key
        /// is the detail row's UniqueTopKey, which equals the top key of that group's detail rows.
        /// </summary>
        private static DataTable GetHeaderTable(string nameTable, DataTable table)
        {
            var lookingkeys = new List<string>();
            var outtable = GetTableTemplate(nameTable);
            outtable.BeginLoadData();
            foreach (DataRow row in table.Rows)
            {
                // Field<string> returns null for DBNull, and concatenation treats null as empty,
                // so a row with neither value yields "".
                var key = row.Field<string>("ParentID") + row.Field<string>("GroupName");
                // The seen keys are kept in a List, so each lookup is linear in the number of
                // groups found so far.
                if (string.IsNullOrEmpty(key) || lookingkeys.Contains(key))
                    continue;
                lookingkeys.Add(key);
                var newrow = outtable.NewRow();
                try
                {
                    newrow["ID"] = Guid.NewGuid();
                    newrow["ServiceName"] = row.Field<string>("GroupName");
                    newrow["UniqueTopKey"] = row.Field<string>("ParentID");
                    newrow["UniqueBottomKey"] = row.Field<string>("UniqueTopKey");
                }
                catch
                {
                    continue;
                }
                outtable.Rows.Add(newrow);
            }
            outtable.EndLoadData();
            outtable.AcceptChanges();
            return outtable;
        }

        /// <summary>
        /// Every table built here shares this schema, so content and header tables line up column
        /// for column. All columns are strings except IsAlternativeSet and DefaultChecked (bool)
        /// and TypeID (Guid), and any column a loader does not set stays DBNull.
        /// </summary>
        private static DataTable GetTableTemplate(string tableName)
        {
            var table = new DataTable(tableName);
            table.Columns.Add(new DataColumn("ID", typeof(string)));
            table.Columns.Add(new DataColumn("ServiceName", typeof(string)));
            table.Columns.Add(new DataColumn("PaymentMethod", typeof(string)));
            table.Columns.Add(new DataColumn("PaymentCycle", typeof(string)));
            table.Columns.Add(new DataColumn("Amount", typeof(string)));
            table.Columns.Add(new DataColumn("InstallationCharge", typeof(string)));
            table.Columns.Add(new DataColumn("RepairCharge", typeof(string)));
            table.Columns.Add(new DataColumn("UninstallationCharge", typeof(string)));
            table.Columns.Add(new DataColumn("PaymentInSet", typeof(string)));
            table.Columns.Add(new DataColumn("ChargeInSet", typeof(string)));
            table.Columns.Add(new DataColumn("Catalog", typeof(string)));

            table.Columns.Add(new DataColumn("UniqueTopKey", typeof(string)));
            table.Columns.Add(new DataColumn("UniqueBottomKey", typeof(string)));
            table.Columns.Add(new DataColumn("GroupName", typeof(string)));
            table.Columns.Add(new DataColumn("ParentID", typeof(string)));
            table.Columns.Add(new DataColumn("IsAlternativeSet", typeof(bool)));
            table.Columns.Add(new DataColumn("DefaultChecked", typeof(bool)));

            table.Columns.Add(new DataColumn("TypeID", typeof(Guid)));

            return table;
        }

        /// <summary>
        /// Prepends the symbol with no space and formats with grouping and exactly two decimals in
        /// the current culture; for example, "$" with 1234.5 gives "$1,234.50" under an English
        /// culture, and -3 gives "$-3.00".
        /// </summary>
        private static string GetFormattedCurrency(string currencysymbol, decimal value)
        {
            return String.Format("{0}{1:#,##0.00}", currencysymbol, value);
        }

        /// <summary>
        /// Grid layout for content rows: ID is hidden, captions come from the resources for
        /// baseType, and Order sets column position. The key columns, TypeID and the two flags
        /// exist in the table but are not mapped here.
        /// </summary>
        public static List<LayerField> GetContentMappingFields(Type baseType)
        {
            return new List<LayerField>
            {
                new LayerField{Key = "ID", ColumnName = "ID", Hidden = true, Order = 1},
                new LayerField{Key = "ServiceName", ColumnName = "ServiceName", Width = 250, Order = 7, HorizontalAlign = HorizontalAlign.Left, Multiline = true, Caption = GetPageString(baseType, "ServiceName")},
                new LayerField{Key = "PaymentMethod", ColumnName = "PaymentMethod", Width = 100, Order = 11, HorizontalAlign = HorizontalAlign.Left, Caption = GetPageString(baseType, "PaymentMethod")},
                new LayerField{Key = "PaymentCycle", ColumnName = "PaymentCycle", Width = 100, Order = 12, HorizontalAlign = HorizontalAlign.Left, Caption = GetPageString(baseType, "PaymentCycle")},
                new LayerField{Key = "Amount", ColumnName = "Amount", Width = 60, Order = 13, HorizontalAlign = HorizontalAlign.Right, Caption = GetPageString(baseType, "Amount")},
                new LayerField{Key = "InstallationCharge", ColumnName = "InstallationCharge", Width = 60, Order = 15, HorizontalAlign = HorizontalAlign.Right, Caption = GetPageString(baseType, "InstallationCharge")},
                new LayerField{Key = "RepairCharge", ColumnName = "RepairCharge", Width = 60, Order = 17, HorizontalAlign = HorizontalAlign.Right, Caption = GetPageString(baseType, "RepairCharge")},
                new LayerField{Key = "UninstallationCharge", ColumnName = "UninstallationCharge", Width = 60, HorizontalAlign = HorizontalAlign.Right, Order = 18, Caption = GetPageString(baseType, "UninstallationCharge")},
                new LayerField{Key = "PaymentInSet", ColumnName = "PaymentInSet", Width = 100, Order = 19, HorizontalAlign = HorizontalAlign.Left, Caption = GetPageString(baseType, "PaymentInSet")},
                new LayerField{Key = "ChargeInSet", ColumnName = "ChargeInSet", Width = 60, Order = 20, HorizontalAlign = HorizontalAlign.Right, Caption = GetPageString(baseType, "ChargeInSet")},
                new LayerField{Key = "Catalog", ColumnName = "Catalog", Width = 150, Order = 21, HorizontalAlign = HorizontalAlign.Left, Caption = GetPageString(baseType, "Catalog")}
            };
        }

        /// <summary>
        /// Has the same columns as the content mapping but without captions; ServiceName is not
        /// updatable and moves to Order 2.
        /// </summary>
        public static List<LayerField> GetHeaderMappingFields()
        {
            return new List<LayerField>
            {
                new LayerField{Key = "ID", ColumnName = "ID", Hidden = true, Order = 1},
                new LayerField{Key = "ServiceName", ColumnName = "ServiceName", Order = 2, Width = 250, AllowUpdate = false},
                new LayerField{Key = "PaymentMethod", ColumnName = "PaymentMethod", Width = 100, Order = 11, HorizontalAlign = HorizontalAlign.Left},
                new LayerField{Key = "PaymentCycle", ColumnName = "PaymentCycle", Width = 100, Order = 12, HorizontalAlign = HorizontalAlign.Left},
                new LayerField{Key = "Amount", ColumnName = "Amount", Width = 60, Order = 13, HorizontalAlign = HorizontalAlign.Right},
                new LayerField{Key = "InstallationCharge", ColumnName = "InstallationCharge", Width = 60, Order = 15, HorizontalAlign = HorizontalAlign.Right},
                new LayerField{Key = "RepairCharge", ColumnName = "RepairCharge", Width = 60, Order = 17, HorizontalAlign = HorizontalAlign.Right},
                new LayerField{Key = "UninstallationCharge", ColumnName = "UninstallationCharge", Width = 60, HorizontalAlign = HorizontalAlign.Right, Order = 18},
                new LayerField{Key = "PaymentInSet", ColumnName = "PaymentInSet", Width = 100, Order = 19, HorizontalAlign = HorizontalAlign.Left},
                new LayerField{Key = "ChargeInSet", ColumnName = "ChargeInSet", Width = 60, Order = 20, HorizontalAlign = HorizontalAlign.Right},
                new LayerField{Key = "Catalog", ColumnName = "Catalog", Width = 150, Order = 21, HorizontalAlign = HorizontalAlign.Left}
            };
        }

        public static string GetPageString(Type baseType, string id)
        {
            // The type's full name and assembly select the resource set in which id is looked up
            // through GRM.GetString.
            var fullname = baseType.FullName;
            var ass = baseType.Assembly;
            return GRM.GetString(ass, fullname, id);
        }

    }

    /// <summary>
    /// Pairs a value with a string key and a declared type. LoadChildServices checks ValueType
    /// while LoadServices tests Value itself, so the two must agree.
    /// </summary>
    public class KeyService
    {
        public string Key { get; set; }
        public object Value { get; set; }
        public Type ValueType { get; set; }
    }
}
