/*
 * Builds and binds a three-level grid of priced services for one or more catalogs, then turns the
 * grid's rows back into CatalogItem objects for client script. On the first load, OnLoad resolves
 * the catalogs and their exchange rates, loads service rows (top) and set member rows (bottom),
 * and derives set header rows (middle) from the bottom rows. Every top and bottom row is copied
 * once per catalog, with prices converted by that catalog's rate. The resulting DataSet, linked by
 * string keys, is kept in ViewState and rebound to TabGrid on every request, where InitializeRow
 * formats cells by level. In OnPreRender, CollectPageData walks the bound rows, checks price cells
 * and reflects them into CatalogItem instances that are written as JSON into a page script block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;
using Valnonex.BizLogic.Common.UserProfile;
using Valnonex.ServiceCatalog.Contracts;
using Valnonex.ServiceCatalog.Contracts.DataContracts;
using Valnonex.ServiceCatalog.Contracts.ServiceContracts;
using Valnonex.Services.Client;
using talnerex.Portal.Common.DataContracts;
using talnerex.Portal.WebUI.Utility;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Utility;
using talnerex.Portal.WebUI.Controls.CatalogControls;
using CatalogInfo = talnerex.Portal.WebUI.Controls.CatalogControls.CatalogInfo;

namespace talnerex.Portal.WebUI.Controls
{
    /// <summary>
    /// A user control whose grid data survives postbacks through ViewState. CatalogObjects and
    /// ServiceObjects must be assigned before the first OnLoad, because that load dereferences both
    /// of them.
    /// </summary>
    public class CatalogItems : BaseUserControl
    {
        #region MainTabsConfigDefinition
        /// <summary>
        /// Names of the three DataTables. They also serve as the DataSet table keys in GetDataSet,
        /// and InitializeRow and UpdateCollection compare them with each grid row's
        /// Band.BaseTableName to tell the levels apart.
        /// </summary>
        private const string topTableName = "Top";
        private const string middleTableName = "Middle";
        private const string bottomTableName = "Bottom";

        /// <summary>
        /// Its Columns (band 0) drive the pickup setup, the header texts and the columns copied to
        /// the bottom band. They also supply the keys that UpdateCollection reads back from every
        /// row.
        /// </summary>
        protected BasicGrid TabGrid;

        #region Properties

        private DataTable AllActiveCurrencies { get; set; }
        /// <summary>
        /// Columns that hold money values. They receive FormatMask in band 0 and are the only
        /// entries ValidatePageData parses as decimals. UpdateCollection renames keys ending in
        /// __CC before that check, so currency code columns never match.
        /// </summary>
        public List<string> PriceColumnKeys { get; set; }
        public List<string> AllowEditingKeys { get; set; }

        /// <summary>
        /// Grid row values keyed by row ID string and kept in ViewState. When nothing is stored,
        /// the getter returns a new empty dictionary on each call, so changes to that instance are
        /// lost unless it is assigned back through the setter.
        /// </summary>
        public Dictionary<string, List<KeyValue>> Collection
        {
            get
            {
                return ViewState["CatalogItems"] == null ? new Dictionary<string, List<KeyValue>>() : (Dictionary<string, List<KeyValue>>)ViewState["CatalogItems"];
            }
            set
            {
                ViewState["CatalogItems"] = value;
            }
        }

        /// <summary>
        /// Only the ObjectId of each value is used. Both dictionaries must be set before the first
        /// OnLoad reads them.
        /// </summary>
        public Dictionary<Guid, FragmentInfo> CatalogObjects { get; set; }
        public Dictionary<Guid, FragmentInfo> ServiceObjects { get; set; }
        public List<CatalogItem> CatalogCollection { get; set; }
        /// <summary>
        /// Distinct catalog object IDs, rebuilt by InitializeCatalogs and CollectPageData. The
        /// session fallback in InitializeCatalogs takes the first element of this list.
        /// </summary>
        private List<Guid> CatalogObjectIdCollection { get; set; }
        public SPSObject DataObject { get; set; }
        public bool DefineCustomPrice { get; set; }
        public string DefaultCurrency { get; set; }
        private const string _serviceGroupIconPath = "Icons/16x16/elements_selection.png";
        /// <summary>
        /// Applied to band 0 price columns. Its #,##0.00 pattern shows 1234.5 as 1,234.50.
        /// </summary>
        private string FormatMask = "&mask #,##0.00";
        public CatalogControls.Direction Direction { get; set; }
        /// <summary>
        /// When true, InitializeRow passes null instead of the service name to CreateCellContent,
        /// and UpdateCollection keeps only bottom rows whose SpyHidden cell parses to 1. When
        /// false, all bottom rows are kept.
        /// </summary>
        public bool AllowCustomChoiceOfRows { get; set; }
        /// <summary>
        /// True when at least one resolved catalog uses a currency other than the default.
        /// InitializeCatalogs sets it on the first load only, and it is not kept in ViewState.
        /// </summary>
        public bool NotDefaultCurrencyExists { get; set; }

        /// <summary>
        /// Stored in ViewState, so the set is serialized into the page and rebound from there on
        /// every postback instead of being reloaded from the data layer.
        /// </summary>
        public DataSet MainSet
        {
            get
            {
                return ViewState["MainDataSet"] == null ? null : (DataSet)ViewState["MainDataSet"];
            }
            set
            {
                ViewState["MainDataSet"] = value;
            }
        }

        /// <summary>
        /// Reads as true until OnLoad sets it false, and the first read also writes true into
        /// ViewState. Because the flag lives in ViewState, catalog loading runs once per page
        /// instance, not on every request.
        /// </summary>
        private bool IsPageFirstLoad
        {
            get
            {
                if (ViewState["IsPageFirstLoad"] == null)
                {
                    ViewState["IsPageFirstLoad"] = true;
                }
                return (bool)ViewState["IsPageFirstLoad"];
            }
            set
            {
                ViewState["IsPageFirstLoad"] = value;
            }
        }

        /// <summary>
        /// Catalogs resolved on the first load, with their names, currencies and exchange rates,
        /// saved in ViewState. The value is null until that load has run.
        /// </summary>
        public List<CatalogInfo> CatalogInfo
        {
            get
            {
                return ViewState["CatalogInfo"] == null ? null : ViewState["CatalogInfo"] as List<CatalogInfo>;
            }
            set
            {
                ViewState["CatalogInfo"] = value;
            }
        }
        /// <summary>
        /// Key passed to SessionDataContainerHelper when InitializeCatalogs looks for a newly
        /// created catalog in session data.
        /// </summary>
        public Guid SessionIdGuid { get; set; }
        #endregion

        /// <summary>
        /// Prepares lookup lists and the row handler before any binding. The handler must be
        /// attached here because OnLoad binds the grid and InitializeRow fires during DataBind.
        /// DefaultCurrency is the global default code, since the helper is called without its
        /// iscomplex flag.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            DefaultCurrency = GetDefaultCurrencySymbol();
            PriceColumnKeys = new List<string>
                                  {
                                       "Amount",
                                       "InstallationCharge",
                                       "RepairCharge",
                                       "UninstallationCharge",
                                       "ChargeInSet"
                                  };
            AllowEditingKeys = new List<string>
                               {
                                    "Amount",
                                    "InstallationCharge",
                                    "RepairCharge",
                                    "UninstallationCharge",
                                    "ChargeInSet",
                                    "PaymentMethod",
                                    "PaymentCycle",
                                    "PaymentInSet"
                               };
            AllActiveCurrencies = FragmentRequestBase.SimpleLoad(PortalConsts.SPSCurrencyClassBase,
                                                                  "CurrencySymbol, CurrencyCode, ID", "IsActive = 1");
            TabGrid.InitializeRow += new InitializeRowEventHandler(TabGrid_InitializeRow);
            TabGrid.CssClass += " CommonBorderNoTop";
            base.OnInit(e);
        }

        /// <summary>
        /// The first load builds MainSet in a fixed order. Catalogs with their rates come first,
        /// since every table is copied per catalog. Top rows follow, because their group IDs select
        /// the bottom rows. Bottom rows come before middle rows, which are derived from them. Later
        /// requests skip all of this and only rebind the stored set.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (IsPageFirstLoad)
            {
                // An empty catalog list only raises a startup alert; the loading steps below still
                // run.
                if (CatalogObjects.Count == 0)
                    RegisterStartupAlert(GetPageString("Error.InputTitle"), GetPageString("Error.Services"));
                // Turns qualifying band 0 columns into drop-downs before data is bound.
                SetupPickupColumns();
                var catalogsCollection = InitializeCatalogs();
                var servicesCollection = ServiceObjects.Values.Select(info => info.ObjectId).ToList();
                var topTable = GetTopTable(servicesCollection, catalogsCollection, topTableName);
                // Top rows whose GroupID is not empty. The query gives a service its own ID as
                // GroupID only when UsedInTypeSPSArticleTypeService is null. With two catalogs,
                // the same group ID appears twice, once for each copy.
                var groupCollection = topTable.Rows.Cast<DataRow>().Where(row =>
                {
                    Guid emptyGuid = Guid.Empty;
                    return !emptyGuid.Equals((Guid)row["GroupID"]);
                }).Select(row => (Guid)row["GroupID"]).ToList();
                var bottomTable = GetBottomTable(groupCollection, catalogsCollection, bottomTableName);
                // Built from bottomTable rather than from the data layer, so it must follow
                // GetBottomTable.
                var middleTable = GetHeaderTable(middleTableName, bottomTable);
                MainSet = GetDataSet(topTable, middleTable, bottomTable);
                IsPageFirstLoad = false;
                CatalogInfo = catalogsCollection;
            }
            // Runs on every request, including the first, so the bands and bound rows are rebuilt
            // from the stored set each time.
            if (MainSet != null)
                BindDataToGridandTabs(MainSet);
        }

        /// <summary>
        /// Called for each bound row at every level. The row's Band.BaseTableName and each cell's
        /// column key decide what happens: name cells get their display HTML rewritten, and price
        /// cells that do not apply at that level are cleared.
        /// </summary>
        private void TabGrid_InitializeRow(object sender, RowEventArgs e)
        {
            DataRowView row = (DataRowView)e.Data;
            UltraGridRow uRow = e.Row;

            foreach (UltraGridCell cell in uRow.Cells)
            {
                // Changes the column's CellStyle, so the change affects every cell of that column,
                // not only this row.
                if (cell.Column.Type == ColumnType.CheckBox)
                {
                    cell.Column.CellStyle.HorizontalAlign = HorizontalAlign.Center;
                    cell.Column.CellStyle.CssClass += "fixGridCheckBox fixCheckBox";
                }

                //Format service name
                if (cell.Column.BaseColumnName.Equals("ServiceName"))
                {
                    // Top rows show the group icon followed by the service name.
                    if (uRow.Band.BaseTableName.Equals(topTableName))
                    {
                        Control htmlServiceGroupIcon = CatalogItemsHtmlHelper.CreateHtmlImage(_serviceGroupIconPath);
                        cell.Value = CatalogItemsHtmlHelper.GetCellOutherHtml(htmlServiceGroupIcon, row["ServiceName"]);
                    }
                    else if (uRow.Band.BaseTableName.Equals(bottomTableName))
                    {
                        // The group name passed to CreateRadioButton joins set name, catalog ID
                        // and group ID. For example, set S of one group shown in two catalogs
                        // yields two different group names.
                        string groupName = row["SetNameDisplay"] + row["CatalogID"].ToString() + row["GroupID"];
                        string serviceName = row["ServiceName"].ToString();
                        var DefaultChecked = Convert.ToBoolean(row["DefaultChecked"]);
                        HtmlImage htmlLabelIcon = CatalogItemsHtmlHelper.CreateHtmlImage(
                                      CatalogItemsHtmlHelper.GetIconPath(CombinedServiceType.Service));
                        // Alternative sets get a check box and other sets a radio button. The
                        // row's DefaultChecked value sets the initial state.
                        Control checkOrRadio = Convert.ToBoolean(row["IsAlternativeSet"]) ?
                                     CatalogItemsHtmlHelper.CreateCheckBox(serviceName, DefaultChecked,false)
                                     : CatalogItemsHtmlHelper.CreateRadioButton(serviceName, groupName, DefaultChecked,false);
                        Control commoHtmlContainer = CatalogItemsHtmlHelper.CreateCellContent(htmlLabelIcon,
                                      checkOrRadio, null, AllowCustomChoiceOfRows ? null : serviceName);
                        cell.Value = CatalogItemsHtmlHelper.GetCellOutherHtml(commoHtmlContainer, null);
                    }
                }
                // Bottom rows show no payment or price values of their own. These cells are
                // cleared and locked, so within this request UpdateCollection reads them as null
                // and ValidatePageData skips them.
                if (uRow.Band.BaseTableName.Equals(bottomTableName))
                {
                    if (cell.Column.Key.Equals("PaymentCycle") || cell.Column.Key.Equals("PaymentMethod") || cell.Column.Key.Equals("Amount") || cell.Column.Key.Equals("InstallationCharge") || cell.Column.Key.Equals("RepairCharge") || cell.Column.Key.Equals("UninstallationCharge") || 
                        cell.Column.Key.Equals("Amount__CC") || cell.Column.Key.Equals("InstallationCharge__CC") || cell.Column.Key.Equals("RepairCharge__CC") || cell.Column.Key.Equals("UninstallationCharge__CC"))
                    {
                        cell.AllowEditing = AllowEditing.No;
                        cell.Value = null;
                    }
                       
                }
                // Top rows never carry set payment or charge values, so these cells are cleared
                // and locked.
                if(uRow.Band.BaseTableName.Equals(topTableName))
                {
                    if (cell.Column.Key.Equals("PaymentInSet") || cell.Column.Key.Equals("ChargeInSet") || cell.Column.Key.Equals("ChargeInSet__CC"))
                    {
                        cell.AllowEditing = AllowEditing.No;
                        cell.Value = null;
                    }
                }
            }
        }

        /// <summary>
        /// Runs after OnLoad has bound the grid, so CollectPageData here reads the freshly bound
        /// rows. It also rewrites Collection in ViewState and may register validation alerts.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            TabGrid.DisplayLayout.RowStyleDefault.CssClass = "igGridCell";
            TabGrid.DisplayLayout.RowAlternateStyleDefault.CssClass = "igGridCell";

            
            // Passes four values to CatalogItems.js: the default currency, the custom price flag
            // as 0 or 1, the collected items as a JSON string, and the grid's client ID.
            // Registration is keyed by control type and key, so with two instances on one page
            // only the first block is emitted.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "CurrentCurrency", String.Format(@"
var CurrentCurrency = '{0}'; 
var AllowedCustomPrice = {1};
var CatalogItemsJson = '{2}';
var CatalogGridControl = '{3}';",

HttpUtility.JavaScriptStringEncode(DefaultCurrency),
Convert.ToInt32(DefineCustomPrice), 
HttpUtility.JavaScriptStringEncode(new DataContractJsonSerializer().ToJson(CollectPageData())),
TabGrid.ClientID
), true);
            RegisterScriptFile(ResolveUrl("~/ServiceCatalog/Controls/CatalogItems.js"), false);
            // If a column key is missing, the exception stops the remaining header assignments and
            // is shown as an alert. base.OnPreRender runs in every case.
            try
            {
                TabGrid.Columns.FromKey("ID").HeaderText = "ID";
                TabGrid.Columns.FromKey("CurrencyCode").HeaderText = "CurrencyCode";
                TabGrid.Columns.FromKey("ServiceID").HeaderText = "ServiceID";
                TabGrid.Columns.FromKey("ArticleID").HeaderText = "ColArticleID";
                TabGrid.Columns.FromKey("GroupID").HeaderText = "ColGroupID";
                TabGrid.Columns.FromKey("ObjectID").HeaderText = "ColObjectID";
                TabGrid.Columns.FromKey("ServiceName").HeaderText = Direction == CatalogControls.Direction.ServiceToCatalog ? GetPageString("CatalogName") : GetPageString("ServiceName");
                TabGrid.Columns.FromKey("SpyHidden").HeaderText = "SpyHiddenValue";
                TabGrid.Columns.FromKey("Visible").HeaderText = GetPageString("Visible");
                TabGrid.Columns.FromKey("CustomPrice").HeaderText = GetPageString("CustomPrice");
                TabGrid.Columns.FromKey("PaymentMethod").HeaderText = GetPageString("PaymentMethod");
                TabGrid.Columns.FromKey("PaymentCycle").HeaderText = GetPageString("PaymentCycle");
                TabGrid.Columns.FromKey("Amount").HeaderText = GetPageString("Amount");
                TabGrid.Columns.FromKey("InstallationCharge").HeaderText = GetPageString("InstallationCharge");
                TabGrid.Columns.FromKey("RepairCharge").HeaderText = GetPageString("RepairCharge");
                TabGrid.Columns.FromKey("UninstallationCharge").HeaderText = GetPageString("UninstallationCharge");
                TabGrid.Columns.FromKey("PaymentInSet").HeaderText = GetPageString("PaymentInSet");
                TabGrid.Columns.FromKey("ChargeInSet").HeaderText = GetPageString("ChargeInSet");
            }
            catch (Exception ex)
            {
                RegisterStartupAlert(ex);
            }
            finally
            {
                base.OnPreRender(e);
            }
        }
        #endregion

        #region TopMiddle_Catalog

        /// <summary>
        /// Calls the catalog service's GetCurrencyRate with target first and source second.
        /// InitializeCatalogs passes the default code as source and the catalog currency as target,
        /// and the returned Rate later multiplies every price copied for that catalog.
        /// </summary>
        private ExchangeRateInfo GetExchangeRate(string source, string target)
        {
            return GenericServiceFactory.ExecuteRest<ICatalogService, ExchangeRateInfo>(svc => svc.GetCurrencyRate(target, source));
        }

        /// <summary>
        /// Resolves the catalogs to show and attaches an exchange rate to each one. Catalogs come
        /// from the portfolio rows matching CatalogObjects. Outside ServiceToCatalog mode, if none
        /// are found, a single catalog is built from session data instead. One rate request is made
        /// per resolved catalog.
        /// </summary>
        private List<CatalogInfo> InitializeCatalogs()
        {
            CatalogObjectIdCollection = CatalogObjects.Values.ToList().Select(
                info => info.ObjectId).Distinct().ToList();
            var objectIdCondition =
                AsqlHelper.BuildInCondition("[Expression-ObjectID]", CatalogObjectIdCollection);
            DataTable catalogsInfoTable = FragmentRequestBase.SimpleLoad(PortalConsts.SpsPortfolioClassBaseId,
                                 "Name as CatalogName, [Expression-ObjectID] as CatalogObjectID, Currency.CurrencySymbol as CurrencySymbol, Currency.CurrencyCode as CurrencyCode, Currency.ID as CurrencyID",
                                 objectIdCondition);

            var currentCatalogsCollection = new List<CatalogInfo>();
            // In ServiceToCatalog mode only stored catalogs count, and there is no session
            // fallback.
            if (Direction == CatalogControls.Direction.ServiceToCatalog)
            {
                currentCatalogsCollection = catalogsInfoTable.Rows.Count > 0 ? GetSelectedCatalog(catalogsInfoTable)
                    : new List<CatalogInfo>();
                    
            }
            else if (catalogsInfoTable.Rows.Count > 0)
            {
                currentCatalogsCollection = GetSelectedCatalog(catalogsInfoTable);
            }
            else
            {
                Hashtable sessionData = SessionDataContainerHelper.GetSessionData<Hashtable>(
                SessionIdGuid, "NewCatalogObject");
                // Session data is used only when it holds exactly two entries, read as CatalogName
                // and CatalogCurrency. The catalog takes the first distinct ID from
                // CatalogObjects, so at least one entry must exist.
                if (sessionData != null && sessionData.Count == 2)
                {
                    currentCatalogsCollection.Add(new CatalogInfo
                    {
                        CatalogObjectID = CatalogObjectIdCollection[0],
                        CatalogName = sessionData["CatalogName"].ToString(),
                        CurrencyCode = sessionData["CatalogCurrency"].ToString(),
                        DefaultCode = DefaultCurrency
                    });
                }
            }
            // Each catalog gets a rate from the service, even when its currency equals the
            // default. The returned Rate and Date are stored on the catalog object.
            currentCatalogsCollection.ForEach(ctg =>
            {
                var exchangeRate = GetExchangeRate(ctg.DefaultCode, ctg.CurrencyCode);
                ctg.ExchangeRate = exchangeRate.Rate;
                ctg.ExchangeDate = exchangeRate.Date;
            });
            // Compares currency codes. A catalog whose code was null in the data already received
            // DefaultCurrency in GetSelectedCatalog, so it counts as default.
            NotDefaultCurrencyExists = currentCatalogsCollection.Exists(ctg => ctg.CurrencyCode != ctg.DefaultCode);
            return currentCatalogsCollection;
        }

        /// <summary>
        /// Returns an empty list when validation fails. Otherwise it returns one CatalogItem per
        /// entry of the freshly validated Collection, with UniqueKey set to the entry key, which is
        /// the row's ID string. Price values have already been replaced with decimals by
        /// ValidatePageData before the reflection copy assigns them.
        /// </summary>
        public List<CatalogItem> CollectPageData()
        {
            CatalogCollection = new List<CatalogItem>();
            if (ValidatePageData())
            {
                CatalogItem item;
                foreach (var cell in Collection)
                {
                    item = ConvertListToItem<CatalogItem>(cell.Value);
                    item.UniqueKey = cell.Key;
                    CatalogCollection.Add(item);
                }
                // This list is not kept in ViewState, and InitializeCatalogs runs only on the
                // first load, so this line is what fills it on postbacks.
                CatalogObjectIdCollection = CatalogObjects.Values.ToList().Select(
                    info => info.ObjectId).Distinct().ToList();
            }
            return CatalogCollection;
        }

        /// <summary>
        /// Rebuilds Collection from the current grid rows and checks that every non-null price
        /// value parses as a decimal. It returns false with a startup alert when the grid has no
        /// rows, when a price fails to parse, or when anything else throws.
        /// </summary>
        public bool ValidatePageData()
        {
            string errorMessage = string.Empty;
            if (TabGrid.Rows.Count == 0)
            {
                
                RegisterStartupAlert(GetPageString("Error.InputTitle"), GetPageString("Error.Services"));
                return false;
            }

            try
            {
                var newCollection = new Dictionary<string, List<KeyValue>>();
                UpdateCollection(newCollection, TabGrid.Rows, row => true);
                // Collection is replaced before values are checked, so even data that fails
                // validation is kept in ViewState. Successful checks convert values in place
                // inside these same lists.
                Collection = newCollection;
                foreach (KeyValuePair<string, List<KeyValue>> cell in newCollection)
                {
                    try
                    {
                        foreach (var keyValue in cell.Value)
                        {
                            // Only price keys are parsed, using the current culture. A value whose
                            // text is 12.5 becomes the decimal 12.5, while text that fails to
                            // parse ends the whole validation.
                            if (PriceColumnKeys.Contains(keyValue.BaseName))
                            {
                                if (keyValue.Value == null)
                                    continue;
                                if (!ValidateDecimal(keyValue)) errorMessage = "Error.Validation";
                            }
                            // errorMessage is only set just above, so the throw happens on the
                            // failing value itself and lands in the catch that shows the alert.
                            if (!string.IsNullOrEmpty(errorMessage))
                                throw new Exception();
                        }
                    }
                    catch
                    {
                        RegisterStartupAlert(GetPageString("Error.ValidationTitle"), GetPageString("Error.Validation"));
                        return false;
                    }
                }
            }
            catch 
            {
                RegisterStartupAlert(GetPageString("Error.ValidationTitle"), GetPageString("Error.Validation"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies each accepted row's band 0 column values into the dictionary under the row's key,
        /// then descends through middle rows into their bottom rows. ValidatePageData accepts every
        /// top row, bottom rows pass through the filter built below, and middle rows are never
        /// stored themselves. Any exception while handling a row drops that row silently.
        /// </summary>
        private void UpdateCollection(Dictionary<string, List<KeyValue>> collection, RowsCollection rows, Func<UltraGridRow, bool> check)
        {
            foreach (UltraGridRow row in rows)
            {
                try
                {
                    if (check.Invoke(row))
                    {
                        // string.Join with a single element ignores the separator, so the key is
                        // just the row's DataKey GUID as text. DataKey is the ID column, which
                        // GetContentsTable fills with a new GUID per row.
                        var keyPair = string.Join(row.Band.BaseTableName, new object[] { (Guid)row.DataKey });
                        // A repeated key replaces the earlier entry instead of making Add throw.
                        if (collection.ContainsKey(keyPair)) collection.Remove(keyPair);
                        List<KeyValue> cellValue = new List<KeyValue>();
                        // Every row is read using band 0 column keys. Band 2 columns were copied
                        // from band 0, so the same keys exist on bottom rows.
                        foreach (UltraGridColumn column in TabGrid.Columns)
                        {
                            string key = column.Key;
                                                        
                            // Currency code columns are renamed before the names are matched to
                            // PriceColumnKeys and to CatalogItem properties; for example,
                            // Amount__CC becomes AmountCc.
                            if (key.EndsWith("__CC")) key = key.Replace("__CC","Cc");

                            cellValue.Add(new KeyValue { BaseName = key, Value = row.Cells.FromKey(column.Key).Value });
                        }
                        collection.Add(keyPair, cellValue);
                        // Only middle rows that have children are followed, and their children are
                        // bottom rows.
                        if (row.HasChildRows)
                        {
                            foreach (UltraGridRow subRow in row.Rows)
                            {
                                if (!subRow.HasChildRows)
                                    continue;
                                if (!subRow.Band.BaseTableName.Equals(middleTableName))
                                    continue;
                                UpdateCollection(collection, subRow.Rows, t =>
                                {
                                    // Without custom row choice, every bottom row is kept. With
                                    // it, a row is kept only if its SpyHidden cell is a string
                                    // parsing to 1: "1" is kept, while "0" or an empty cell is
                                    // not. A non-string value makes the cast throw, and the catch
                                    // drops the row.
                                    if (!AllowCustomChoiceOfRows)
                                        return true;
                                    int spyHidden;
                                    return int.TryParse((string)t.Cells.FromKey("SpyHidden").Value, out spyHidden) && spyHidden == 1;
                                });
                            }
                        }
                    }
                }
                catch { }
            }
        }
        #endregion

        #region Top belongs to Service or Catalog

        /// <summary>
        /// Turns portfolio rows into CatalogInfo objects. Rows without a catalog ID are skipped,
        /// and only the first row per ID is kept. A missing currency code falls back to
        /// DefaultCurrency, which is also each catalog's DefaultCode.
        /// </summary>
        private List<CatalogInfo> GetSelectedCatalog(DataTable catalogsTable)
        {
            List<CatalogInfo> result = new List<CatalogInfo>();
            foreach (DataRow currentRow in catalogsTable.Rows)
            {
                if (currentRow.IsNull("CatalogObjectID"))
                    continue;
                if (result.Exists(catalog => catalog.CatalogObjectID == currentRow.Field<Guid>("CatalogObjectID")))
                    continue;
                result.Add(new CatalogInfo
                {
                    CatalogObjectID = currentRow.Field<Guid>("CatalogObjectID"),
                    CatalogName = currentRow.Field<string>("CatalogName"),
                    CurrencyCode = currentRow.IsNull("CurrencyCode") ? DefaultCurrency : currentRow.Field<string>("CurrencyCode"),
                    DefaultCode = DefaultCurrency
                });
            }
            return result;
        }

        #endregion

        #region Tab bottom/middle and top content database

        /// <summary>
        /// Loads the requested services with their prices and empty catalog placeholders, copies
        /// them once per catalog and reshapes them to the shared template. The parameter
        /// topTableName hides the class constant of the same name; OnLoad passes that constant.
        /// </summary>
        private DataTable GetTopTable(IEnumerable<Guid> servicesCollection, IEnumerable<CatalogInfo> catalogCollection, string topTableName)
        {
            // GroupID is the service's own ID when UsedInTypeSPSArticleTypeService is null, and
            // Guid.Empty otherwise. CatalogID, CatalogName, CurrencyCode and ExchangeRate are
            // placeholders that CloneAndMergeTables overwrites for each catalog.
            DataTable topTable = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceClassBaseID,
                @"ID as FragmentID, ArticleID, ArticleID + ' ' + Name as ServiceName, Case When UsedInTypeSPSArticleTypeService Is null Then ID Else '00000000-0000-0000-0000-000000000000' End as GroupID, [Expression-ObjectID] as ObjectID, 
					'00000000-0000-0000-0000-000000000000' as CatalogID, '' as CatalogName, '' as CurrencyCode, 1.0 as ExchangeRate,
					PaymentMethod as PaymentMethod, PaymentCycle as PaymentCycle, 
					Amount as Amount, Amount__CC as Amount__CC, 
					AdditionalInstallationCharge as InstallationCharge, AdditionalInstallationCharge__CC as InstallationCharge__CC,
					AdditionalRepairCharge as RepairCharge, AdditionalRepairCharge__CC as RepairCharge__CC, 
					AdditionalUninstallationCharge as UninstallationCharge, AdditionalUninstallationCharge__CC as UninstallationCharge__CC, SSPName as PortalName, '00000000-0000-0000-0000-000000000000' as ServiceGroup",
                                  AsqlHelper.BuildInCondition("[Expression-ObjectID]", servicesCollection));
            topTable = CloneAndMergeTables(topTable, catalogCollection);
            return GetContentsTable(topTableName, topTable);
        }

        /// <summary>
        /// Loads ServiceSetRelationClassID rows whose T(SPSArticleClassBase).ID is among the given
        /// group IDs, each joined to its article's prices and set details. The rows are then copied
        /// per catalog and reshaped the same way GetTopTable does it.
        /// </summary>
        private DataTable GetBottomTable(IEnumerable<Guid> groupCollection, IEnumerable<CatalogInfo> catalogCollection, string bottomTableName)
        {
            DataTable bottomTable = FragmentRequestBase.SimpleLoad(PortalConsts.ServiceSetRelationClassID,
                @"Article as FragmentID, Article.ArticleID as ArticleID, Article.ArticleID + ' ' + Article.Name as ServiceName, T(SPSArticleClassBase).ID as GroupID, Article.[Expression-ObjectID] as ObjectID, 
					SetName.Position AS SetPosition,
					SetName.DisplayString AS SetNameDisplay,
					SetName.AlternativeSet AS IsAlternativeSet, 
					Order as OrderInSet,
					PriceType as PaymentInSet,
					AdditionalCharge as ChargeInSet,
					'00000000-0000-0000-0000-000000000000' as CatalogID, '' as CatalogName, '' as CurrencyCode, 1.0 as ExchangeRate,
					Article.PaymentMethod as PaymentMethod, Article.PaymentCycle as PaymentCycle, 
					Article.Amount as Amount, Article.Amount__CC as Amount__CC, 
					Article.AdditionalInstallationCharge as InstallationCharge, Article.AdditionalInstallationCharge__CC as InstallationCharge__CC,
					Article.AdditionalRepairCharge as RepairCharge, Article.AdditionalRepairCharge__CC as RepairCharge__CC, 
					Article.AdditionalUninstallationCharge as UninstallationCharge, Article.AdditionalUninstallationCharge__CC as UninstallationCharge__CC,
					IsPreselected as DefaultChecked, Article.SSPName as PortalName, ID as ServiceGroup",
                                     AsqlHelper.BuildInCondition("T(SPSArticleClassBase).ID", groupCollection));
            bottomTable = CloneAndMergeTables(bottomTable, catalogCollection);
            return GetContentsTable(bottomTableName, bottomTable);
        }

        /// <summary>
        /// Produces one copy of every source row per catalog, with that catalog's ID, name,
        /// currency and rate written in; for example, 3 services and 2 catalogs give 6 rows. Null
        /// catalogs are skipped. With no catalogs, the result has the source columns but no rows.
        /// </summary>
        private DataTable CloneAndMergeTables(DataTable sourceTable, IEnumerable<CatalogInfo> clonetemplate)
        {
            List<CatalogInfo> orderedClone = clonetemplate.ToList().OrderBy(catalog => catalog.CatalogName).ToList();
            DataTable baseTable = sourceTable.Clone();
            // The copy's CatalogID and ExchangeRate columns are retyped while the table is still
            // empty, because DataType cannot change once a column holds data. The new types let
            // the Field<Guid> and Field<decimal> reads in GetContentsTable succeed.
            baseTable.Columns["CatalogID"].DataType = typeof(Guid);
            baseTable.Columns["ExchangeRate"].DataType = typeof(decimal);
            foreach (var catalog in orderedClone)
            {
                if (catalog == null)
                    continue;
                //Clone template
                DataTable clone = baseTable.Clone();
                //Copy all rows
                foreach (DataRow row in sourceTable.Rows)
                    clone.Rows.Add(row.ItemArray);
                // Each copy is a separate table, so overwriting its catalog columns leaves
                // sourceTable and earlier copies untouched.
                foreach (DataRow row in clone.Rows)
                {
                    row["CatalogID"] = catalog.CatalogObjectID;
                    row["CatalogName"] = catalog.CatalogName;
                    row["CurrencyCode"] = string.IsNullOrEmpty(catalog.CurrencyCode) ? DefaultCurrency : catalog.CurrencyCode;
                    row["ExchangeRate"] = catalog.ExchangeRate;
                }
                // The first copy becomes the result outright. Later copies are merged in, and
                // since the tables have no primary key, Merge appends their rows.
                if (orderedClone.IndexOf(catalog) == 0)
                    baseTable = clone;
                else
                    baseTable.Merge(clone);
            }
            return baseTable;
        }

        /// <summary>
        /// Expects the tables in the order top, middle, bottom. The top table is always added. The
        /// middle and bottom tables and both relations are added only when the bottom table has
        /// rows; otherwise the set has a single level.
        /// </summary>
        private static DataSet GetDataSet(params DataTable[] tables)
        {
            DataTable topTable = tables[0];
            DataTable middleTable = tables[1];
            DataTable bottomTable = tables[2];
            DataSet tabSet = new DataSet();
            tabSet.Tables.Add(topTable);
            if (bottomTable.Rows.Count > 0)
            {
                tabSet.Tables.Add(middleTable);
                // Relations.Add also creates a unique constraint on the parent column and a
                // foreign key on the child. So each UniqueKeyTopMiddle in the top table must be
                // distinct, and each middle row needs a top row with its key; for example, middle
                // key G-C needs a top row keyed G-C. A violation makes Add throw.
                tabSet.Relations.Add(tabSet.Tables[topTableName].Columns["UniqueKeyTopMiddle"],
                                     tabSet.Tables[middleTableName].Columns["UniqueKeyTopMiddle"]);
                tabSet.Tables.Add(bottomTable);
                tabSet.Relations.Add(tabSet.Tables[middleTableName].Columns["UniqueKey"], tabSet.Tables[bottomTableName].Columns["UniqueKey"]);
            }
            tabSet.AcceptChanges();
            return tabSet;
        }

        /// <summary>
        /// Rebuilds bands 1 and 2 on each call and binds the full DataSet, with bands following the
        /// relation chain top, middle, bottom. Band 0 shows top rows with the grid's existing
        /// columns. Band 1, the object named topTableBand, shows middle rows. Band 2,
        /// bottomTableBand, shows bottom rows using a copy of band 0's columns.
        /// </summary>
        private void BindDataToGridandTabs(DataSet completeSet)
        {
            UltraWebGrid tabGrid = TabGrid;
            //Define and assign first band
            tabGrid.Bands[0].DataKeyField = "ID";
            // All levels key rows on the ID column. Middle rows leave ID null, which
            // UpdateCollection never reads because it only passes through them.
            var topTableBand = new UltraGridBand
                                   {
                                       DataKeyField = tabGrid.Bands[0].DataKeyField,
                                       ColHeadersVisible = ShowMarginInfo.No,
                                       Expandable = Expandable.Yes,
                                   }; 
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "CurrencyCode", Key = "CurrencyCode", Hidden = true });
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "ID", Key = "ID", Hidden = true });
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "ServiceID", Key = "ServiceID", Hidden = true });
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "GroupID", Key = "GroupID", Hidden = true });
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "CatalogID", Key = "CatalogID", Hidden = true });
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "ObjectID", Key = "ObjectID", Hidden = true });
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "ServiceGroup", Key = "ServiceGroup", Hidden = true });
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "ServiceName", Key = "ServiceName", Hidden = false, Width = 300, AllowUpdate = AllowUpdate.No });
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "PaymentMethod", Key = "PaymentMethod", Hidden = false, Width = 220, AllowUpdate = AllowUpdate.No });
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "PaymentCycle", Key = "PaymentCycle", Hidden = false, Width = 100, AllowUpdate = AllowUpdate.No });
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "Amount", Key = "Amount", Hidden = false, Width = 60, AllowUpdate = AllowUpdate.No });
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "InstallationCharge", Key = "InstallationCharge", Hidden = false, Width = 60, AllowUpdate = AllowUpdate.No });
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "RepairCharge", Key = "RepairCharge", Hidden = false, Width = 60, AllowUpdate = AllowUpdate.No });
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "UninstallationCharge", Key = "UninstallationCharge", Hidden = false, Width = 60, AllowUpdate = AllowUpdate.No });
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "PaymentInSet", Key = "PaymentInSet", Hidden = false, Width = 100, AllowUpdate = AllowUpdate.No });
            topTableBand.Columns.Add(new UltraGridColumn { BaseColumnName = "ChargeInSet", Key = "ChargeInSet", Hidden = false, Width = 60, AllowUpdate = AllowUpdate.No });
            //Remove band if grid already configured
            if (tabGrid.Bands[1] != null) tabGrid.Bands.Remove(tabGrid.Bands[1]);
            //Add to current grid
            tabGrid.Bands.Add(topTableBand);

            //Format column values
            foreach (UltraGridColumn column in tabGrid.Bands[0].Columns)
            {
                // Runs before CopyFrom, so band 2 copies the columns after the mask has been set.
                if (PriceColumnKeys.Contains(column.BaseColumnName))
                    column.Format = FormatMask;
            }
             
            //Define and assign second tab
            var bottomTableBand = new UltraGridBand
                                      {
                                          DataKeyField = tabGrid.Bands[0].DataKeyField,
                                          ColHeadersVisible = ShowMarginInfo.No,
                                          AllowAdd = AllowAddNew.Yes,
                                          Expandable = Expandable.Yes
                                      };
            // Copies band 0's columns, not band 1's, so bottom rows carry the same column keys as
            // top rows.
            bottomTableBand.Columns.CopyFrom(tabGrid.Bands[0].Columns);
            // Name column widths shrink by one indentation per level. For example, with band 0 at
            // 300 px and an indentation of 20 px, band 1 gets 280 px and band 2 gets 260 px, so
            // the further indented rows end at the same edge.
            topTableBand.Columns.FromKey("ServiceName").Width = Unit.Pixel((int)tabGrid.Bands[0].Columns.FromKey("ServiceName").Width.Value - bottomTableBand.Indentation);

            bottomTableBand.Columns.FromKey("ServiceName").Width = Unit.Pixel((int)tabGrid.Bands[0].Columns.FromKey("ServiceName").Width.Value - 2 * bottomTableBand.Indentation);
            // Taken from the copied band 0 columns, so band 0 must have a column with the key
            // Visible.
            bottomTableBand.Columns.FromKey("Visible").AllowUpdate = AllowUpdate.No;
            
            // Any existing band 2 is dropped first, so each rebind adds exactly one band at that
            // position.
            if (tabGrid.Bands[2] != null) tabGrid.Bands.Remove(tabGrid.Bands[2]);
            
            tabGrid.Bands.Add(bottomTableBand);

            // Binding fires InitializeRow for each row, and ExpandAll then opens every level.
            tabGrid.DataSource = completeSet;
            tabGrid.DataBind();
            tabGrid.ExpandAll();
        }

        /// <summary>
        /// Defines one schema for all three tables, so the relations in GetDataSet join columns of
        /// equal type and every band finds the same column keys. Prices are decimal, and each __CC
        /// column holds the currency code for the matching price as text.
        /// </summary>
        private DataTable GetTableTemplate(string tableName)
        {
            DataTable tableTemplate = new DataTable(tableName);
            tableTemplate.Columns.Add(new DataColumn("CurrencyCode", typeof(string)));
            tableTemplate.Columns.Add(new DataColumn("ID", typeof(Guid)));
            tableTemplate.Columns.Add(new DataColumn("ServiceID", typeof(Guid)));
            tableTemplate.Columns.Add(new DataColumn("ArticleID", typeof(string)));
            tableTemplate.Columns.Add(new DataColumn("ServiceName", typeof(string)));
            tableTemplate.Columns.Add(new DataColumn("PortalName", typeof(string)));
            tableTemplate.Columns.Add(new DataColumn("Visible", typeof(bool)));
            tableTemplate.Columns.Add(new DataColumn("CustomPrice", typeof(bool)));
            tableTemplate.Columns.Add(new DataColumn("PaymentMethod", typeof(int)));
            tableTemplate.Columns.Add(new DataColumn("PaymentCycle", typeof(int)));
            tableTemplate.Columns.Add(new DataColumn("Amount", typeof(decimal)));
            tableTemplate.Columns.Add(new DataColumn("Amount__CC", typeof(string)));
            tableTemplate.Columns.Add(new DataColumn("InstallationCharge", typeof(decimal)));
            tableTemplate.Columns.Add(new DataColumn("InstallationCharge__CC", typeof(string)));
            tableTemplate.Columns.Add(new DataColumn("RepairCharge", typeof(decimal)));
            tableTemplate.Columns.Add(new DataColumn("RepairCharge__CC", typeof(string)));
            tableTemplate.Columns.Add(new DataColumn("UninstallationCharge", typeof(decimal)));
            tableTemplate.Columns.Add(new DataColumn("UninstallationCharge__CC", typeof(string)));
            tableTemplate.Columns.Add(new DataColumn("PaymentInSet", typeof(int)));
            tableTemplate.Columns.Add(new DataColumn("ChargeInSet", typeof(decimal)));
            tableTemplate.Columns.Add(new DataColumn("ChargeInSet__CC", typeof(string)));
            tableTemplate.Columns.Add(new DataColumn("GroupID", typeof(Guid)));
            tableTemplate.Columns.Add(new DataColumn("ObjectID", typeof(Guid)));
            tableTemplate.Columns.Add(new DataColumn("SetPosition", typeof(int)));
            tableTemplate.Columns.Add(new DataColumn("SetNameDisplay", typeof(string)));
            tableTemplate.Columns.Add(new DataColumn("IsAlternativeSet", typeof(bool)));
            tableTemplate.Columns.Add(new DataColumn("OrderInSet", typeof(int)));
            tableTemplate.Columns.Add(new DataColumn("UniqueKey", typeof(string)));
            tableTemplate.Columns.Add(new DataColumn("UniqueKeyTopMiddle", typeof(string)));
            tableTemplate.Columns.Add(new DataColumn("Level", typeof(int)));
            tableTemplate.Columns.Add(new DataColumn("CatalogID", typeof(Guid)));
            tableTemplate.Columns.Add(new DataColumn("DefaultChecked", typeof(bool)));
            tableTemplate.Columns.Add(new DataColumn("ServiceGroup", typeof(Guid)));
            return tableTemplate;
        }

        /// <summary>
        /// Reshapes loaded rows into the template: it assigns fresh row IDs, converts prices by the
        /// row's exchange rate, fills the currency code columns and builds the keys that link the
        /// levels. Any row that throws while being copied is logged and left out.
        /// </summary>
        private DataTable GetContentsTable(string nameTable, DataTable table)
        {
            DataTable tableTemplate = GetTableTemplate(nameTable);
            // Load mode suspends notifications, index upkeep and constraint checks until
            // EndLoadData.
            tableTemplate.BeginLoadData();
            // Bottom rows are ordered by set position and then by order in set, and GetHeaderTable
            // inherits that order. Top rows are ordered by ServiceName before any catalog suffix
            // is added.
            DataRow[] sourceRows = nameTable.Equals(bottomTableName) ? table.Select("", "SetPosition ASC, OrderInSet ASC")
                : table.Select("", "ServiceName ASC");
            foreach (DataRow row in sourceRows)
            {
                DataRow newRow = tableTemplate.NewRow();
                try
                {
                    var currencyCode = row.Field<string>("CurrencyCode");
                    var rate = row.Field<decimal>("ExchangeRate");
                    // A new GUID is made each time the set is built. It stays stable afterwards
                    // only because MainSet is kept in ViewState, and it becomes both the grid
                    // DataKey and the Collection key.
                    newRow["ID"] = Guid.NewGuid();
                    newRow["ServiceID"] = row.Field<Guid>("FragmentID");
                    newRow["ArticleID"] = row.Field<string>("ArticleID");
                    //If when top table add /catalog name
                    newRow["ServiceName"] = nameTable.Equals(topTableName) && Direction ==
                        CatalogControls.Direction.ServiceToCatalog
                     ? String.Format(@"{0} / {1}", row.Field<string>("ServiceName"), row.Field<string>("CatalogName"))
                     : row.Field<string>("ServiceName");
                    newRow["PortalName"] = row.Field<string>("PortalName");
                    // Every row carries the same DefineCustomPrice value.
                    newRow["CustomPrice"] = DefineCustomPrice;
                    newRow["PaymentMethod"] = DBNull.Value;
                    newRow["PaymentCycle"] = DBNull.Value;
                    if (!row.IsNull("PaymentMethod"))
                        newRow["PaymentMethod"] = row.Field<int>("PaymentMethod");
                    if (!row.IsNull("PaymentCycle"))
                        newRow["PaymentCycle"] = row.Field<int>("PaymentCycle");
                    newRow["CurrencyCode"] = currencyCode;
                    // A null price stays null; otherwise it is converted, so Amount 100 at rate
                    // 1.25 becomes 125. The matching __CC column gets the catalog's currency code
                    // in both cases.
                    if (!row.IsNull("Amount"))
                        newRow["Amount"] = row.Field<decimal>("Amount")*rate;
                    newRow["Amount__CC"] = currencyCode; 
                    if (!row.IsNull("InstallationCharge"))
                        newRow["InstallationCharge"] = row.Field<decimal>("InstallationCharge") * rate;
                    newRow["InstallationCharge__CC"] = currencyCode;
                    if (!row.IsNull("RepairCharge"))
                        newRow["RepairCharge"] = row.Field<decimal>("RepairCharge") * rate;
                    newRow["RepairCharge__CC"] = currencyCode;
                    if (!row.IsNull("UninstallationCharge"))
                        newRow["UninstallationCharge"] = row.Field<decimal>("UninstallationCharge") * rate;
                    newRow["UninstallationCharge__CC"] = currencyCode;
                    // Field<Guid> throws on a null value, so a row missing GroupID, ObjectID,
                    // CatalogID or ServiceGroup lands in the catch and is dropped.
                    newRow["GroupID"] = row.Field<Guid>("GroupID");
                    newRow["ObjectID"] = row.Field<Guid>("ObjectID");
                    newRow["CatalogID"] = row.Field<Guid>("CatalogID");
                    // Records depth as 1 for top rows and 2 for bottom rows; middle rows leave it
                    // null.
                    newRow["Level"] = nameTable.Equals(topTableName) ? 1 : 2;
                    newRow["ServiceGroup"] = row.Field<Guid>("ServiceGroup");

                    if (nameTable.Equals(topTableName))
                    {
                        newRow["Visible"] = true;
                        // Services with a group link their middle rows through
                        // "GroupID-CatalogID", matching the body key built in GetHeaderTable; rows
                        // without a group use "ObjectID-CatalogID", which has no matching middle row.
                        newRow["UniqueKeyTopMiddle"] = row.Field<Guid>("GroupID").Equals(Guid.Empty)
                          ? string.Format("{0}-{1}", row.Field<Guid>("ObjectID"), row.Field<Guid>("CatalogID")) : string.Format("{0}-{1}", row.Field<Guid>("GroupID"), row.Field<Guid>("CatalogID"));
                        newRow["PaymentInSet"] = DBNull.Value;
                    }
                    if (nameTable.Equals(bottomTableName))
                    {
                        newRow["Visible"] = false;
                        newRow["SetPosition"] = row.Field<int>("SetPosition");
                        newRow["SetNameDisplay"] = row.Field<string>("SetNameDisplay");
                        newRow["IsAlternativeSet"] = row["IsAlternativeSet"];
                        newRow["OrderInSet"] = row.Field<int>("OrderInSet");
                        // Built as group-catalog-set, for example G-C-S. GetHeaderTable builds the
                        // same string for its header row, which links each bottom row to its
                        // header.
                        newRow["UniqueKey"] = string.Format("{0}-{1}-{2}", row.Field<Guid>("GroupID"), row.Field<Guid>("CatalogID"), row.Field<string>("SetNameDisplay"));
                        newRow["DefaultChecked"] = Convert.ToBoolean(row["DefaultChecked"]);
                        // Parsed through ConvertHelper.ParseInt with 10 as the second argument.
                        // Values 10 and 20 replace the article's own pricing with zeros, and only
                        // 10 also sets PaymentMethod to 2.
                        var priceType = ConvertHelper.ParseInt(row["PaymentInSet"], 10);
                        newRow["PaymentInSet"] = priceType;
                        if (priceType == 10 || priceType == 20)
                        {
                            if (priceType == 10)
                            {
                                newRow["PaymentMethod"] = 2;
                            }
                            newRow["PaymentCycle"] = 0;
                            newRow["Amount"] = 0;
                            newRow["InstallationCharge"] = 0;
                            newRow["UninstallationCharge"] = 0;
                            newRow["RepairCharge"] = 0;
                        }
                        // Only type 20 carries a set charge, converted like the other prices; a
                        // charge of 5 at rate 2 gives 10. Every other type stores zero.
                        newRow["ChargeInSet"] = priceType == 20 ? row.Field<decimal>("ChargeInSet") * rate : Decimal.Zero;
                        newRow["ChargeInSet__CC"] = currencyCode;
                    }
                }
                catch
                {
                    // The warning carries no row detail, and the row is not added.
                    LogHelper.WriteFormat(LogType.WARN, "Catalog items grid exeption occurs.");
                    continue;
                }
                tableTemplate.Rows.Add(newRow);
            }
            tableTemplate.EndLoadData();
            tableTemplate.AcceptChanges();
            return tableTemplate;
        }

        /// <summary>
        /// Derives one set header row per distinct combination of group, catalog and set name from
        /// the bottom rows, in the order they appear there. Each header holds the key its bottom
        /// rows use (UniqueKey) and the key of its top row (UniqueKeyTopMiddle). For example,
        /// bottom rows for sets A, A and B of group G in catalog C give headers G-C-A and G-C-B,
        /// both under G-C.
        /// </summary>
        private DataTable GetHeaderTable(string nameTable, DataTable table)
        {
            var distinct = new List<string>();
            DataTable tableTemplate = GetTableTemplate(nameTable);
            tableTemplate.BeginLoadData();
            foreach (DataRow row in table.Rows)
            {
                string body = row.Field<Guid>("GroupID") + "-" + row.Field<Guid>("CatalogID");
                string exist = body + "-" + row.Field<string>("SetNameDisplay");
                if (string.IsNullOrEmpty(exist))
                    continue;
                if (distinct.Contains(exist))
                    continue;
                distinct.Add(exist);
                DataRow newRow = tableTemplate.NewRow();
                try
                {
                    // ServiceID gets a random GUID, while ID, prices and Level stay null for
                    // header rows.
                    newRow["ServiceID"] = Guid.NewGuid();
                    newRow["GroupID"] = row.Field<Guid>("GroupID");
                    newRow["CatalogID"] = row.Field<Guid>("CatalogID");
                    newRow["ObjectID"] = row.Field<Guid>("ObjectID");
                    // The set name is shown in the name column.
                    newRow["ServiceName"] = row.Field<string>("SetNameDisplay");
                    newRow["UniqueKey"] = exist;
                    newRow["UniqueKeyTopMiddle"] = body;
                }
                catch
                {
                    continue;
                }
                tableTemplate.Rows.Add(newRow);
            }
            tableTemplate.EndLoadData();
            tableTemplate.AcceptChanges();
            return tableTemplate;
        }
        #endregion

        /// <summary>
        /// Turns band 0 columns into drop-downs when the matching attribute of the service item
        /// class has PickupAttribute equal to 0. Key columns, Selected, expression columns, __Value
        /// columns and ImagePickup are left alone.
        /// </summary>
        private void SetupPickupColumns()
        {
            foreach (UltraGridColumn column in TabGrid.Columns)
            {
                if (column.Key == "ID" || column.Key == "CurrencyCode" || column.Key == "Selected" ||
                     column.Key == "Expression-TypeID" || column.Key == "Expression-ObjectID" ||
                     column.BaseColumnName.EndsWith("__Value") || column.BaseColumnName == "ImagePickup")
                    continue;
                var attributeCollection = SPSDataEngineSchemaReader.ClassAttributeCollection(PortalConsts.SVCPortfolioClassServiceItemId);
                // Columns are matched after removing Expression_Attr from the name, so
                // Expression_AttrX is looked up as X. A missing attribute leaves the column
                // unchanged.
                var readerAttribute = attributeCollection[column.BaseColumnName.Replace("Expression_Attr", "")];
                if (readerAttribute == null || readerAttribute.PickupAttribute != 0)
                    continue;
                PickupItemsProvider provider = new PickupItemsProvider(readerAttribute);
                column.Type = ColumnType.DropDownList;
                column.ValueList.ValueListItems.Clear();
                // Clearing first drops any items the column already had. The first entry has the
                // text null as its value and shows the HTML-encoded SelectAValue page string in
                // angle brackets.
                column.ValueList.ValueListItems.Add("null", StringHtmlEncodeExtender.HtmlEncode(string.Format("<{0}>", GetPageString("SelectAValue"))));
                foreach (PickupItem item in provider.GetItems())
                {
                    var itemDisplay = StringHtmlEncodeExtender.HtmlEncode(item.DisplayString);
                    // An empty display text is replaced by a single space.
                    var listValue = new ValueListItem(!string.IsNullOrEmpty(itemDisplay) ? itemDisplay : " " , item.Value);
                    column.ValueList.ValueListItems.Add(listValue);
                }
            }
        }

        /// <summary>
        /// Returns a currency code, not a symbol. Without iscomplex, as OnInit calls it, the result
        /// is the global default currency code. With iscomplex, DataObject must be set, and the
        /// profile currency from UserProfileManager is returned only when the type's
        /// UseUserCurrency meta value parses as true; otherwise the global default is used.
        /// </summary>
        protected string GetDefaultCurrencySymbol(bool iscomplex = false)
        {
            if (iscomplex)
            {
                //Get type ref by this id
                var usecurrency = SPSDataEngineSchemaReader.TypeGetMetaInfo(DataObject.TypeID, "UseUserCurrency");
                return string.IsNullOrEmpty(usecurrency) || !ConvertHelper.ParseBool(usecurrency, false) ? GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode :
                    UserProfileManager.Instance.GetUserProfile(new Guid()).Currency;
            }
            return GlobalConfigurationProvider.Instance.GlobalConfiguration.DefaultCurrency.CurrencyCode;
        }

        /// <summary>
        /// Parses the value's text with the current culture and, on success, replaces the value
        /// with the decimal, so the later reflection copy assigns a decimal. The caller must skip
        /// null values, since ToString is called on Value.
        /// </summary>
        private static bool ValidateDecimal(KeyValue instance)
        {
            decimal decimalValue;
            if (decimal.TryParse(instance.Value.ToString(), out decimalValue))
            {
                instance.Value = decimalValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates T with its parameterless constructor and sets each public property whose name
        /// equals a pair's BaseName. Pairs without such a property are ignored. Values are assigned
        /// as they are, so a value whose type does not match the property makes SetValue throw.
        /// </summary>
        private static T ConvertListToItem<T>(IEnumerable<KeyValue> listKeyValue) where T : class
        {
            T item = Activator.CreateInstance<T>();
            foreach (KeyValue pair in listKeyValue)
            {
                PropertyInfo prop = typeof(T).GetProperty(pair.BaseName);
                if (prop != null)
                {
                    // Boolean properties get their value reparsed from text. Boolean.Parse accepts
                    // only true or false in any letter case, so null or other text throws.
                    if (prop.PropertyType == typeof(Boolean)) pair.Value = Boolean.Parse(pair.Value.ToString());
                    prop.SetValue(item, pair.Value, null);
                }

            }
            return item;
        }
    }
}
