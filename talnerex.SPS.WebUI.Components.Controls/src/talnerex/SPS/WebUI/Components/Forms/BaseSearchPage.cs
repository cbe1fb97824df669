/*
 * Serves as the base for search pages: it resolves a tab definition from the "SearchTab" query
 * string, joins several filter sources into one validated where clause, routes postback events to
 * overridable handlers and writes the client-side variables and context messages the browser page
 * reads. TabulatorInfo is loaded lazily once per page instance and feeds nearly every other
 * member. Filter state sits in a hidden field and in ViewState, so it survives postbacks. Each
 * Process* handler updates one filter source and then calls the empty RequestLoad hook, which
 * subclasses override to reload data. OnInit wires the search panel and reads first-load query
 * values, and OnPreRender emits the type and tab scripts built from CurrentTypes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data;
using Valnonex.BizLogic.Common.UserProfile;
using Valnonex.Web.UI.Controls.UserProfile;
using talnerex.SPS.BizLayer.Client.Security;
using talnerex.SPS.BizLayer.Client.Tabulators;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.BizLayer.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.SessionManager;
using talnerex.SPS.WebUI.Components.Controls.Menues;
using talnerex.SPS.WebUI.Components.Controls.Search;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.Config;
using Infragistics.WebUI.UltraWebToolbar;
using talnerex.SPS.WebUI.Components.Logic.UserProfile;
using Ajax;
using Valnonex.Web.UI.Controls;
using talnerex.SPS.ApplicationController;
using talnerex.SPS.WebUI.Resources;


namespace talnerex.SPS.WebUI.Components.Forms
{
    public abstract partial class BaseSearchPage : BaseWebForm
    {
        /// <summary>
        /// Prefix for the per-tab user-profile key "SearchPageAutorefresh_{tab ObjectID}". The
        /// profile stored under this key holds both the auto-refresh settings and the custom grid
        /// layout choice.
        /// </summary>
        public static readonly string AutorefreshKey = "SearchPageAutorefresh";
        /// <summary>
        /// Per-request cache filled on first access to TabulatorInfo.
        /// </summary>
        private TabulatorInfo _tabulatorInfo;

        #region Private Fields

        /// <summary>
        /// Static, so one value is shared by every instance in the process. It is set only on a
        /// page's first (non-postback) load and is then read by LoadRequestedData on every request.
        /// </summary>
        private static bool _readUncommited;
        private HtmlInputHidden _filterStructureControl;
        private SearchPanel _searchPanelControl;

        #endregion

        #region Protected Properties

        protected string TabName
        {
            get
            {
                return TabulatorInfo == null ? String.Empty : TabulatorInfo.Title;
            }
        }

        protected Guid SearchTabId
        {
            get
            {
                // Guid's constructor throws when the "SearchTab" parameter is missing or
                // malformed, so every member that reaches TabulatorInfo needs a valid id in the
                // query string.
                return new Guid(Request.QueryString["SearchTab"]);
            }
        }

        /// <summary>
        /// Loads the tab definition on first access and applies the user's saved grid layout to it.
        /// Later reads within the same request return the cached object, so the profile lookup runs
        /// once per page instance.
        /// </summary>
        protected TabulatorInfo TabulatorInfo
        {
            get
            {
                if (_tabulatorInfo != null)
                    return _tabulatorInfo;
                _tabulatorInfo = TabulatorManager.Instance.GetSearchTabInfo(SearchTabId);
                SetUserDefinedGridlayout(_tabulatorInfo);
                return _tabulatorInfo;
            }
        }

        /// <summary>
        /// Replaces tabInfo.GridLayout with the user's custom layout when three things hold: the
        /// profile enables it, it names a non-empty id, and a grid-layout record with that id still
        /// exists. The existence check reads the record's "ID" value and treats an unparsable or
        /// empty result as Guid.Empty. A deleted layout therefore leaves the tab's default in
        /// place.
        /// </summary>
        private void SetUserDefinedGridlayout(TabulatorInfo tabInfo)
        {
            string key = string.Format("{0}_{1}", AutorefreshKey, tabInfo.ObjectID);
            TabulatorUserProfile tabtatorUserProfile = new TabulatorUserProfile();
            if (UserProfileManager.Instance.ContainsKey(key))
            {
                tabtatorUserProfile = UserProfileManager.Instance.GetProperty<TabulatorUserProfile>(key);
                if (tabtatorUserProfile.CustomColumnSettingId != Guid.Empty && tabtatorUserProfile.ActivateCustomGridlayout)
                {
                    Guid guid = ConvertHelper.ParseGuid(SPS.DataLayer.DataReader.ClassReader.GetValue(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSContentClassGridLayoutBase"), tabtatorUserProfile.CustomColumnSettingId, "ID"), Guid.Empty);
                    if (guid != Guid.Empty)
                    {
                        tabInfo.GridLayout = tabtatorUserProfile.CustomColumnSettingId;
                    }
                }
            }
        }

        protected HtmlInputHidden FilterStructureControl
        {
            // Filled lazily from the overridable factory and remains null on pages that do not
            // override GetFilterStructureControl.
            get { return _filterStructureControl ?? (_filterStructureControl = GetFilterStructureControl()); }
        }
        
        protected SearchPanel SearchPanelControl
        {
            get { return _searchPanelControl ?? (_searchPanelControl = GetSearchPanelControl()); }
        }
        
        protected string AdditionalCientScript
        {
            get;
            set;
        }

        protected TypeMetaInfo[] CurrentTypes
        {
            get;
            set;
        }

        protected string QuickFilterWhereClause
        {
            get
            {
                // Kept in ViewState so the chosen quick filter survives postbacks. When the key is
                // absent the getter returns an empty string, never null.
                return ViewState["QuickFilterWhereClause"] == null ? String.Empty : ViewState["QuickFilterWhereClause"] as String;
            }
            set
            {
                // Writes to ViewState only when the value changes.
                if (ViewState["QuickFilterWhereClause"] as String != value)
                    ViewState["QuickFilterWhereClause"] = value;
            }
        }

        protected string AdditionalExpression
        {
            get
            {
                return ViewState["AdditionalExpression"] == null ? String.Empty : ViewState["AdditionalExpression"] as String;
            }
            set
            {
                if (ViewState["AdditionalExpression"] as String != value)
                    ViewState["AdditionalExpression"] = value;
            }
        }

        protected virtual bool DisableExport
        {
            get
            {
                return false;
            }
        }

        protected virtual bool DisableUserProfileTabSettings
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Protected Methods
        

        #region Event Handlers
       
        protected override void OnPreRender(EventArgs e)
        {
            RegisterTabClientScript();
            RegisterAvailableTypes();

            if (!String.IsNullOrEmpty(AdditionalCientScript))
            {
                // Set by SearchPanelRun earlier in the request. The action-pane initialisation
                // call is appended after the caller's script so it runs once that script has run.
                ScriptManager.RegisterClientScriptBlock(this, GetType(), "AdditionalClientScript", AdditionalCientScript + "SearchPage().InitSearchPageActionPane();", true);
            }
            
            RegisterScripts();

            // All scripts are registered before base.OnPreRender runs.
            base.OnPreRender(e);
        }

        protected override void OnInit(EventArgs e)
        {
            // Exposes AjaxUserProfile's methods to client-side Ajax calls from this page.
            Ajax.Utility.RegisterTypeForAjax(typeof(AjaxUserProfile));
            // Runs before the postback check, so the search-run handler is attached on every
            // request, postbacks included.
            InitializeComponent();

            if (!Page.IsPostBack)
            {
                // On first load only, the structure filter comes from the query string. On
                // postbacks the hidden field keeps whatever the client posted back.
                FilterStructureControl.Value = Request.QueryString["FilterStructure"];
                _readUncommited = GetReadIsolationLevel();
            }            

            base.OnInit(e);
        }

        #endregion

        #region Validation and Data Load

        protected virtual void InitializeComponent()
        {
            if(SearchPanelControl != null)
            {
                SearchPanelControl.SearchRunEvent += SearchPanelOnSearchRun;
            }
        }

        protected virtual void PrepareQuickFilterWhereClause()
        {
            // Ignores a missing or empty value and the literal text "null". Otherwise the toolbar
            // key is mapped to the tab's filter expression.
            if (!String.IsNullOrEmpty(Request["QuickFltr"]) && QuickFilterWhereClause != Request["QuickFltr"] && Request["QuickFltr"] != null && Request["QuickFltr"] != "null")
            {
                QuickFilterWhereClause = GetQuickFilterExpressionByTBarKey(Request["QuickFltr"]);
            }
        }

        /// <summary>
        /// Emits a startup script on first load only. If both the user's profile and the global
        /// configuration enable auto-refresh, it fires 'MsgAutoRefresh' with the profile key and
        /// the rate in milliseconds. Otherwise it fires 'MsgResetAutoRefresh'.
        /// </summary>
        protected void PrepareRefreshInterval()
        {
            if (Page.IsPostBack || Page.IsCallback)
                return;
            
            var tabInfo = TabulatorInfo;
            if (tabInfo == null)
                return;

            string key = string.Format("{0}_{1}", AutorefreshKey, tabInfo.ObjectID);
            TabulatorUserProfile tabtatorUserProfile = new TabulatorUserProfile();
            if (UserProfileManager.Instance.ContainsKey(key))
            {
                tabtatorUserProfile = UserProfileManager.Instance.GetProperty<TabulatorUserProfile>(key);
            }

            if (tabtatorUserProfile.Autorefresh && talnerex.SPS.Utility.GlobalConfiguration.GlobalConfigurationProvider.Instance.GlobalConfiguration.EnableTabsAutoRefresh)
            {
                // Rate is read in minutes and converted to milliseconds: a Rate of 5 gives 5 * 60
                // * 1000 = 300000.
                ScriptManager.RegisterStartupScript(this, GetType(), "RefreshInterval", string.Format("document.attachEvent('onreadystatechange', function(){{ if(document.readyState=='complete') setTimeout(function(){{fireEventByKey('MsgAutoRefresh', '{0}' , {1} , true )}},100)}});", key, tabtatorUserProfile.Rate * 60 * 1000), true);
            }
            else
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "RefreshInterval",  "document.attachEvent('onreadystatechange', function(){{ if(document.readyState=='complete') setTimeout(function(){{fireEventByKey('MsgResetAutoRefresh')}},100)}});" , true);
            }
        }

        protected virtual string GetSearchPanelFinalWhereClause()
        {
            return SearchPanelControl == null ? String.Empty : SearchPanelControl.GetFinalWhereClause();
        }

        /// <summary>
        /// Joins the non-empty filter sources in a fixed order, wraps each in parentheses and links
        /// them with "and". For example, a structure filter "A=1", an empty search panel and a
        /// quick filter "B=2" give "(A=1) and (B=2)". The result is checked against the tab's
        /// object class. If validation throws, the user sees an alert and null is returned, so
        /// callers must treat null apart from an empty string, which means no filter at all.
        /// </summary>
        protected virtual string GetFinalWhereClause()
        {
            var finalWhereClauseBuilder = new StringBuilder();
            var tabInfo = TabulatorInfo;
            var whereElements = new[]
            {
                FilterStructureControl.Value,
                GetSearchPanelFinalWhereClause(),
                QuickFilterWhereClause,
                AdditionalExpression,
                tabInfo.WhereClause,
            };

            bool isFirst = true;
            foreach (var whereElement in whereElements)
            {
                if (string.IsNullOrEmpty(whereElement))
                    continue;

                if (isFirst)
                {
                    finalWhereClauseBuilder.Append(string.Format("({0})", whereElement));
                    isFirst = false;
                    continue;
                }
                
                finalWhereClauseBuilder.AppendFormat(" and ({0})", whereElement);
            }

            try
            {
                // An empty clause skips validation and is returned as is.
                if (finalWhereClauseBuilder.ToString() != string.Empty)
                    WhereExpressionParser.Validate(tabInfo.ObjectClassID, finalWhereClauseBuilder.ToString());
            }
            catch (Exception ex)
            {
                RegisterStartupAlert(ex);
                return null;
            }
            
            return finalWhereClauseBuilder.ToString();
        }

        protected virtual void RegisterScripts()
        {
            var tabInfo = TabulatorInfo;
            // Passes the tab's descriptions and ids to BaseSearchPage.js under the client names
            // listed, matched by position, so both arrays must stay in the same order and have the
            // same length.
            RegisterScriptFile("/SPS/Forms/BaseSearchPage.js", false,
                new [] { "qFilterHighDescription", "qFilterMediumDescription", "qFilterLowDescription", "tabulatorNameAsPageTitle", "tabulatorExpressionTypeID", "tabulatorExpressionObjectID", "tabulatorID", "tabulatorObjectID" , "objectClassID" },
                new [] { tabInfo.FilterHighDescription, tabInfo.FilterMediumDescription, tabInfo.FilterLowDescription, tabInfo.Title, tabInfo.TypeID.ToString(), tabInfo.ObjectID.ToString(), tabInfo.TabulatorID.ToString(), tabInfo.ObjectID.ToString(), tabInfo.ObjectClassID.ToString() }
                );
        }

        protected void InitializeNewPopupMenu(NewPopupMenu newPopupMenu)
        {
            var tabInfo = TabulatorInfo;
            newPopupMenu.InitMenu(tabInfo.ObjectClassID, false, true);
            newPopupMenu.DefaultTypeID = tabInfo.DefaultObjectTypeID;
            // An empty allowed-types list is passed on as null rather than as an empty array.
            newPopupMenu.AllowedTypes = tabInfo.AllowedTypes == null || tabInfo.AllowedTypes.Count == 0 ? null : tabInfo.AllowedTypes.ToArray();
            newPopupMenu.DefaultTypes = TabulatorManager.Instance.GetDefaultTypes();
        }

        /// <summary>
        /// Builds the list of types this tab offers. If type filtering is on and there is at least
        /// one allowed type, the list is restricted to those; otherwise every type of the tab's
        /// object class is used. Types the current user may not create are marked DisableUINew. The
        /// result feeds the g_curTypes and g_AvailableTypes scripts in OnPreRender, so this must
        /// run before then or both scripts come out empty.
        /// </summary>
        protected virtual void InitializeCurrentTypes()
        {
            var tabInfo = TabulatorInfo;

            TypeMetaInfo[] availableTypes = null;
            if (tabInfo.FilterByTypes && tabInfo.AllowedTypes != null && tabInfo.AllowedTypes.Count > 0)
            {
                availableTypes = TypesHelper.GetMetaInfo(tabInfo.AllowedTypes.ToArray());
            }
            else
            {
                availableTypes = TypesHelper.GetClassTypes(tabInfo.ObjectClassID);
            }

            foreach (var item in availableTypes)
            {
                if (!SecurityManager.Instance.CanCreate(item.TypeID))
                {
                    item.DisableUINew = true;
                }
            }
            CurrentTypes = availableTypes;
        }
        
        /// <summary>
        /// Binds the search panel to the tab on every request, because postbacks need the same
        /// class, type and tabulator settings. The panel's grid layout is replaced only when the
        /// tab has a non-empty layout, which may be the user's custom one.
        /// </summary>
        protected void InitializeSearchPanel()
        {
            var searchPanel = SearchPanelControl;
            if (searchPanel == null)
                return;
         
            searchPanel.UniqueBindingId = SearchTabId;
            TabulatorInfo tabInfo = TabulatorInfo;
            searchPanel.ObjectClassID = tabInfo.ObjectClassID;
            searchPanel.ObjectTypeID = tabInfo.TypeID;
            searchPanel.TabulatorId = tabInfo.TabulatorID;

            if (tabInfo.GridLayout != Guid.Empty)
            {
                searchPanel.GridLayoutID = tabInfo.GridLayout;
            }
            

            if (IsPostBack)
            {
                return;
            }

            var keyword = Request.QueryString["Keyword"];
            // A "Keyword" in the query string pre-fills the search box and runs the search right
            // away, on first load only.
            if (!string.IsNullOrEmpty(keyword))
            {
                searchPanel.searchArea.KeywordDefaultValue = keyword;
                SearchPanelRun();
            }
        }

        protected virtual void RegisterGlobalVariables()
        {
            // Archived data turns client actions off even if the tab itself allows them.
            RegisterGlobalVariable("g_disableActions", TabulatorInfo.UseArchivedData || TabulatorInfo.DisableActions);
        }

        protected void RegisterTaskPanelScripts()
        {
            // Subclasses add to the script through GetRunHandlersEventsSelectedRowsScript; the
            // base version adds nothing.
            ScriptManager.RegisterClientScriptBlock(this, GetType(), "RunupdateTaskPanelSelectedRows", GetRunHandlersEventsSelectedRowsScript(new StringBuilder()).ToString(), true);
            ScriptManager.RegisterClientScriptBlock(this, GetType(), "PublishContext", "$(function(){publishNewContext();});", true);
        }

        protected virtual StringBuilder GetRunHandlersEventsSelectedRowsScript(StringBuilder scriptdString)
        {
            return scriptdString;
        }

        protected void PublishTabulatorContext()
        {
            // Publishes the tab's capabilities to the top window's context aggregator as lowercase
            // JavaScript booleans. Archived data forces disableDelete to true.
            ScriptManager.RegisterClientScriptBlock(this, GetType(), "PublishTabulatorContext",
               $@"
				var context = new top.Valnonex.CurrentTabulatorContext(""{TabulatorInfo.TabulatorID}"");
				context.data.disableExport = {DisableExport.ToString().ToLower()};
				context.data.disableUserProfileTabSettings = {DisableUserProfileTabSettings.ToString().ToLower()};
				context.data.disableDelete = {(TabulatorInfo.UseArchivedData || TabulatorInfo.DisableDelete).ToString().ToLower()};
				top.Valnonex.ContextAggregator.publish(context);"
               , true);

            // Looks up the task panel iframe in the top window. If its body already has content,
            // it publishes the action panel's visibility at once; otherwise it waits for the
            // iframe's load event. Actions are shown only when the tab does not use archived data.
            ScriptManager.RegisterClientScriptBlock(this, GetType(), "PublishHideActionPanelContext", string.Format(@"$(function(){{var showActions = {0};var iframe = top.window.$('#TaskPanelFrame');if (iframe){{ var content = iframe.contents(); if(content.length > 0 && content.find('body').length > 0 && content.find('body').html().length > 0){{var html = content.find('body').html(); var actionPanelId = $(html).find('.ExpandablePanel_Top')[0].id;PublishContext(actionPanelId, showActions);}}else{{ $(iframe).load(function(){{ if ($(this).contents().length > 0) {{var html = $(this).contents().find('body').html();var actionPanelId = $(html).find('.ExpandablePanel_Top')[0].id; PublishContext(actionPanelId, showActions); }}  }});}} }}}}); function PublishContext(clientId, showActions){{var actionContext = new top.Valnonex.ActionPanelContext({{showActions:showActions, clientId:clientId}});top.Valnonex.ContextAggregator.publish(actionContext);}} ", (!TabulatorInfo.UseArchivedData).ToString().ToLower()), true);
        }

        protected void PublishWhereClauseContext(string whereClause)
        {
            ScriptManager.RegisterClientScriptBlock(this, GetType(), "PublishWhereClauseContext",
               $@"
$(function(){{
	Valnonex.ContextAggregator.publish(new Valnonex.CurrentWhereClauseContext(""{HtmlEncoder.UrlEncode(whereClause)}""));
}});", true);
        }

        /// <summary>
        /// Toolbar events are handled before page events. Both read the same posted event argument,
        /// so one request can trigger a handler from each.
        /// </summary>
        protected void ProcessEvents()
        {
            ProcessTopToolbarEvents();
            ProcessTopPageEvents();
        }

        /// <summary>
        /// Runs the subclass's data load inside a required transaction scope. Its isolation level
        /// is read-uncommitted when configuration allows dirty reads and read-committed otherwise.
        /// Complete is reached only if the load does not throw.
        /// </summary>
        protected void LoadRequestedData()
        {
            IsolationLevel isolationLevel = IsolationLevel.ReadCommitted;
            if (_readUncommited)
            {
                isolationLevel = IsolationLevel.ReadUncommitted;
            }
            using (SPSTransactionScope scope = new SPSTransactionScope(SPSTransactionScopeOption.Required, new SPSTransactionOptions(isolationLevel)))
            {
                LoadRequestedDataInControl();
                scope.Complete();
            }
        }

        protected virtual void LoadRequestedDataInControl()
        {
            
        }

        protected virtual void ProcessRefreshSingleRecord(string eventArg)
        {
            RequestLoad();
        }

        protected virtual void ProcessChangeStructureFilter()
        {
            // The structure filter posted back in the hidden field is URL-decoded before the
            // reload reads it through GetFinalWhereClause.
            FilterStructureControl.Value = HttpUtility.UrlDecode(FilterStructureControl.Value);
            RequestLoad();
        }

        protected virtual void ProcessRefresh()
        {
            RequestLoad();
        }

        protected virtual void ProcessAfterDelete()
        {
            
        }

        protected virtual void ProcessQuickFilter(string eventArg)
        {
            QuickFilterWhereClause = GetQuickFilterExpressionByTBarKey(eventArg);
            RequestLoad();
        }

        protected virtual void ProcessAdditionalFilter(string eventArg)
        {
            AdditionalExpression = eventArg;
            RequestLoad();
        }

        /// <summary>
        /// Takes an additional expression from the request when it differs from the stored one. If
        /// an "ASQLSessionID" is present, the cached search criteria for that id are then applied.
        /// An expression-based item is "and"-combined with any existing expression. An object-list
        /// item replaces the expression with an "[Expression-ObjectID] in ('id1','id2')" test.
        /// </summary>
        protected virtual void PrepareAdditionalWhereClause()
        {
            if (!string.IsNullOrEmpty(Request["AdditionalExpression"])
                                        && AdditionalExpression != Request["AdditionalExpression"]
                                        && Request["AdditionalExpression"] != null)
            {
                AdditionalExpression = Request["AdditionalExpression"];
            }

            if (!string.IsNullOrEmpty(Request["ASQLSessionID"]))
            {
                ASQLItem asqlItem = CacheManager<Dictionary<Guid, ASQLItem>, Guid, ASQLItem>.GetValue("SearchCriteria", new Guid(Request["ASQLSessionID"]));
                if (asqlItem.UseExpression)
                {
                    if (string.IsNullOrEmpty(AdditionalExpression))
                    {
                        AdditionalExpression = asqlItem.ASQLExpression;
                    }
                    else
                    {
                        AdditionalExpression = string.Format("({0}) and ({1})", AdditionalExpression, asqlItem.ASQLExpression);
                    }
                }
                else
                {
                    List<ObjectItem> objectsData = asqlItem.ObjectsData;
                    StringBuilder objectTagExpression = new StringBuilder();
                    if (objectsData.Count > 0)
                        objectTagExpression.Append("[Expression-ObjectID] in (");
                    for (int i = 0; i < objectsData.Count; i++)
                    {
                        objectTagExpression.AppendFormat("'{0}',", objectsData[i].ObjectId);
                    }
                    if (objectsData.Count > 0)
                    {
                        // Drops the trailing comma left by the loop: "in ('a','b'," becomes "in
                        // ('a','b')".
                        objectTagExpression.Remove(objectTagExpression.Length - 1, 1);
                        objectTagExpression.Append(")");
                    }
                    else
                    {
                        // An empty object list matches no object.
                        objectTagExpression.Append("1 <> 1");
                    }
                    if (objectTagExpression.Length > 0)
                    {
                        AdditionalExpression = objectTagExpression.ToString();
                    }
                    else
                    {
                        AdditionalExpression = string.Format("({0}) and ({1})", AdditionalExpression, objectTagExpression);
                    }
                }
            }
        }

        /// <summary>Hidden field holding the page's structure filter; pages that have one return it.</summary>
        protected virtual HtmlInputHidden GetFilterStructureControl()
        {
            return null;
        }

        protected virtual SearchPanel GetSearchPanelControl()
        {
            return null;
        }

        /// <summary>
        /// Called both by the panel's search event and by a keyword in the query string. The client
        /// script it stores is emitted in OnPreRender and fires 'MsgActionProcessStop' once the
        /// page has loaded.
        /// </summary>
        protected virtual void SearchPanelRun()
        {
            RequestLoad();
            AdditionalCientScript = "fireEventByKey('MsgActionProcessStop');";
            RegisterGlobalVariable("isPostBack", "false");
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Emits g_curTypes, an object keyed by type id. Each entry holds the encoded display name
        /// followed by four lowercase booleans in fixed order: multiple objects, extended dialog,
        /// no dialog, and new-object disabled. For example:
        /// {'&lt;id&gt;':['Name',false,true,false,false]}. An unset CurrentTypes produces "var
        /// g_curTypes={};".
        /// </summary>
        protected virtual void RegisterTabClientScript()
        {
            StringBuilder script = new StringBuilder();

            script.Append("var g_curTypes={");
            if (CurrentTypes != null)
            {
                int i = 0;
                foreach (TypeMetaInfo currentType in CurrentTypes)
                {
                    if (i > 0)
                        script.Append(",");
                    script.AppendFormat("'{0}':['{1}',{2},{3},{4},{5}]", currentType.TypeID, currentType.TypeDisplayName.JavaScriptStringEncode(false), currentType.IsMultipleObjects.ToString().ToLower(), currentType.IsExtendedDialog.ToString().ToLower(), currentType.IsNoDialog.ToString().ToLower(), currentType.DisableUINew.ToString().ToLower());
                    i++;
                }
            }
            script.Append("};");
            ScriptManager.RegisterClientScriptBlock(this, GetType(), "CurrentTypesInfo", script.ToString(), true);
        }

        protected void RegisterQuickFilterScripts()
        {
            var tabInfo = TabulatorInfo;
            RegisterQuickFilterScript("High", tabInfo.FilterHigh);
            RegisterQuickFilterScript("Medium", tabInfo.FilterMedium);
            RegisterQuickFilterScript("Low", tabInfo.FilterLow);
        }

        protected virtual void RegisterAdditionalParamsScript()
        {
            // The script tags are written inline, so registration passes false to stop
            // ScriptManager adding its own tags.
            ScriptManager.RegisterClientScriptBlock(this, GetType(),
                "AdditionalParams_script", string.Format("<script>var createObjectAdditionalParams='{0}'; </script>", HtmlEncoder.JavaScriptStringEncode(PrepareParameters(TabulatorInfo.AdditionalNewObjectParameters), false)), false);
        }
        
        /// <summary>
        /// Empty hook; every Process* handler and SearchPanelRun end by calling it, so subclasses
        /// override it to reload their data.
        /// </summary>
        protected virtual void RequestLoad()
        {
        }

        protected string GetQuickFilterWhereClause()
        {
            return GetQuickFilterWhereClause(TabulatorInfo);
        }

        #endregion

        #region Static Protected Methods

        /// <summary>
        /// Builds a SQL CASE expression that labels each row by which of the tab's quick filters it
        /// matches. Combined labels are formed from localized templates filled with the filter
        /// descriptions. Single quotes in the descriptions become backticks so they cannot end the
        /// SQL string literals they are placed in.
        /// </summary>
        public static string GetQuickFilterWhereClause(TabulatorInfo tabulatorInfo)
        {
            string whereClauseHigh = tabulatorInfo.FilterHigh;
            string whereClauseMedium = tabulatorInfo.FilterMedium;
            string whereClauseLow = tabulatorInfo.FilterLow;

            string highValue = tabulatorInfo.FilterHighDescription ?? string.Empty;
            string mediumValue = tabulatorInfo.FilterMediumDescription ?? string.Empty;
            string lowValue = tabulatorInfo.FilterLowDescription ?? string.Empty;
            return GetQuickFilterWhereClause(whereClauseHigh, whereClauseMedium, whereClauseLow,
                                             string.Format(GRM.GetString("QuickFilter.High.Medium.Low"), string.Format("{0} {3} {1} {3} {2}", highValue, mediumValue, lowValue, GRM.GetString("QuickFilter.And")).Replace('\'', '`')),
                                             string.Format(GRM.GetString("QuickFilter.High.Medium"), string.Format("{0} {2} {1}", highValue, mediumValue, GRM.GetString("QuickFilter.And")).Replace('\'', '`')),
                                             string.Format(GRM.GetString("QuickFilter.High.Low"), string.Format("{0} {2} {1}", highValue, lowValue, GRM.GetString("QuickFilter.And")).Replace('\'', '`')),
                                             string.Format(GRM.GetString("QuickFilter.Medium.Low"), string.Format("{0} {2} {1}", mediumValue, lowValue, GRM.GetString("QuickFilter.And")).Replace('\'', '`')),
                                             string.Format(GRM.GetString("QuickFilter.High"), highValue.Replace('\'', '`')),
                                             string.Format(GRM.GetString("QuickFilter.Medium"), mediumValue.Replace('\'', '`')),
                                             string.Format(GRM.GetString("QuickFilter.Low"), lowValue.Replace('\'', '`')),
                                             GRM.GetString("QuickFilter.NoMatch"));
        }

        #endregion

        #endregion

        #region Private Methods

        private void RegisterQuickFilterScript(string filterCode, string filterValue)
        {
            // Emits a global such as qIsFilterHigh = true, which is true only when that filter's
            // expression is non-empty.
            ScriptManager.RegisterClientScriptBlock(this, GetType(), string.Format("qFilter{0}_Script", filterCode),
                                                    string.Format("<script>var qIsFilter{1} =  {0}; </script>",
                                                                  (string.IsNullOrEmpty(filterValue) ? "false" : "true"), filterCode), false);
        }

        /// <summary>
        /// Normalises query parameters so they can be appended to an existing query string: "?a=1"
        /// becomes "&amp;a=1", "a=1" becomes "&amp;a=1", and "&amp;a=1" and "" are returned
        /// unchanged.
        /// </summary>
        private static string PrepareParameters(string parameters)
        {
            if (!parameters.StartsWith("&"))
            {
                if (parameters.StartsWith("?"))
                {
                    parameters = parameters.Substring(1, parameters.Length - 1);
                }
                if (!string.IsNullOrEmpty(parameters))
                {
                    parameters = "&" + parameters;
                }
            }
            return parameters;
        }

        #region Event Handlers

        private void ProcessTopToolbarEvents()
        {
            string eventArg = Request.Form[postEventArgumentID];
            if (!string.IsNullOrEmpty(eventArg))
            {
                // The "Refresh:" prefix is checked case-sensitively and the whole argument is
                // passed on. Other arguments are compared in lowercase, and unknown ones are
                // ignored.
                if (eventArg.StartsWith("Refresh:"))
                {
                    ProcessRefreshSingleRecord(eventArg);
                }
                else
                    switch (eventArg.ToLower())
                    {
                        case "changestructurefilter":
                            ProcessChangeStructureFilter();
                            break;
                        case "refresh":
                            ProcessRefresh();
                            break;
                        case "afterdelete":
                            ProcessAfterDelete();
                            break;
                    }
            }  
        }

        private void ProcessTopPageEvents()
        {
            string eventSource = Request.Form[postEventSourceID];
            string eventArg = Request.Form[postEventArgumentID];

            if (!String.IsNullOrEmpty(eventSource))
            {
                // The event source is compared case-insensitively; any other source does nothing.
                switch (eventSource.ToLower())
                {
                    case "quickfilter":
                        ProcessQuickFilter(eventArg);
                        break;
                    case "additionalfilter":
                        ProcessAdditionalFilter(eventArg);
                        break;
                }
            }
        }

        private void SearchPanelOnSearchRun(object sender, EventArgs e)
        {
            SearchPanelRun();
        }

        #endregion

        /// <summary>
        /// Maps a toolbar key to a filter expression: red to High, yellow to Medium, green to Low.
        /// "ShowAll" and unknown keys give an empty string, which removes the quick filter.
        /// </summary>
        private string GetQuickFilterExpressionByTBarKey(string tBarKey)
        {
            var tabInfo = TabulatorInfo;
            switch (tBarKey)
            {
                case "RedQuickFilter":
                    return tabInfo.FilterHigh;
                case "YellowQuickFilter":
                    return tabInfo.FilterMedium;
                case "GreenQuickFilter":
                    return tabInfo.FilterLow;
                case "ShowAll":
                    return String.Empty;
                default:
                    return String.Empty;
            }
        }

        private void RegisterAvailableTypes()
        {
            // Builds a complete script element, for example "<script> var g_AvailableTypes = new
            // Array('a','b');</script>". An unset CurrentTypes gives an empty array.
            var script = @"<script> var g_AvailableTypes =  new Array(";
            var seperator = "";
            if(CurrentTypes != null)
            {
                foreach (var currentType in CurrentTypes)
                {
                    script = string.Format("{0}{1}'{2}'", script, seperator, currentType.TypeID);
                    seperator = ",";
                }
            }
            script = script + ");</script>";
            ScriptManager.RegisterClientScriptBlock(this, GetType(), "scriptTasksPaneavailableTypes", script, false);
        }

        private bool GetReadIsolationLevel()
        {
            bool result;
            // A missing setting defaults to "false". A value that fails to parse leaves result
            // false, so dirty reads are used only when the setting parses as true.
            string isolationLevel = Provider.Instance.GetString("talnerex.SPS.Console-allowDirtySearchPageReads", "false");
            bool.TryParse(isolationLevel, out result);
            return result;
        }

        #endregion

        /// <summary>
        /// The WHEN branches run from most to least specific: all three, then the pairs, then the
        /// singles. A row matching several filters gets the combined label, because CASE takes the
        /// first true branch. With only High "H" and Low "L" set, the result is "CASE WHEN ((H) and
        /// (L)) THEN 'hl' WHEN (H) THEN 'h' WHEN (L) THEN 'l'  ELSE 'nomatch' END". With no filters
        /// set it is the empty SQL literal ''.
        /// </summary>
        public static string GetQuickFilterWhereClause(string whereClauseHigh, string whereClauseMedium,
                                                       string whereClauseLow, string highMediumLowValue, string highMediumValue, string highLowValue, string mediumLowValue, string highValue, string mediumValue, string lowValue, string noMatchValue)
        {
            string quickFilterWhereClause = "''";
            if (!String.IsNullOrEmpty(whereClauseHigh) || !String.IsNullOrEmpty(whereClauseMedium) || !String.IsNullOrEmpty(whereClauseLow))
            {
                quickFilterWhereClause = "CASE ";
                if (!String.IsNullOrEmpty(whereClauseHigh) && !String.IsNullOrEmpty(whereClauseMedium) && !String.IsNullOrEmpty(whereClauseLow))
                    quickFilterWhereClause += string.Format(
                        "WHEN (({0}) and ({1}) and ({2})) THEN '{3}' ", whereClauseHigh, whereClauseMedium,
                        whereClauseLow, highMediumLowValue);
                if (!String.IsNullOrEmpty(whereClauseHigh) && !String.IsNullOrEmpty(whereClauseMedium))
                    quickFilterWhereClause += string.Format(
                        "WHEN (({0}) and ({1})) THEN '{2}' ", whereClauseHigh, whereClauseMedium,
                        highMediumValue);
                if (!String.IsNullOrEmpty(whereClauseHigh) && !String.IsNullOrEmpty(whereClauseLow))
                    quickFilterWhereClause += string.Format(
                        "WHEN (({0}) and ({1})) THEN '{2}' ", whereClauseHigh, whereClauseLow,
                        highLowValue);
                if (!String.IsNullOrEmpty(whereClauseMedium) && !String.IsNullOrEmpty(whereClauseLow))
                    quickFilterWhereClause += string.Format(
                        "WHEN (({0}) and ({1})) THEN '{2}' ", whereClauseMedium, whereClauseLow,
                        mediumLowValue);
                if (!String.IsNullOrEmpty(whereClauseHigh))
                    quickFilterWhereClause += string.Format("WHEN ({0}) THEN '{1}' ",
                                                            whereClauseHigh, highValue);
                if (!String.IsNullOrEmpty(whereClauseMedium))
                    quickFilterWhereClause += string.Format("WHEN ({0}) THEN '{1}' ",
                                                            whereClauseMedium, mediumValue);
                if (!String.IsNullOrEmpty(whereClauseLow))
                    quickFilterWhereClause += string.Format("WHEN ({0}) THEN '{1}' ",
                                                            whereClauseLow, lowValue);
                quickFilterWhereClause += string.Format(" ELSE '{0}' END", noMatchValue);
            }
            return quickFilterWhereClause;
        }
    }
}
