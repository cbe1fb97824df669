/*
 * Drives a search page that shows one tabulator's objects in a fragment grid. On load it
 * configures the grid from the tabulator, including type restriction, auto-load, archived data,
 * where clauses and popup menu. On the first request it also adds layout or class columns plus
 * hidden state, object-ID and quick-filter columns, and loads data when a filter or auto-load asks
 * for it. Event handlers set the flags reloadGridView, isSearch and _selectAllhappens, which
 * pre-render reads after ProcessEvents and LoadRequestedData. Pre-render then orders the sort
 * columns, grouped ones first. It hashes the query into a GUID key, caches an ASQLItem under it
 * and publishes the key, selection maps and page flags to client script.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebNavigator;
using Valnonex.Web.UI.Controls;
using talnerex.SPS.BizLayer;
using talnerex.SPS.BizLayer.Common.Tabulators;
using talnerex.SPS.BizLayer.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.Utility.SessionManager;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Controls.Menues;
using talnerex.SPS.WebUI.Components.Controls.MsgExchange;
using talnerex.SPS.WebUI.Components.Controls.Search;
using System.Text;
using talnerex.SPS.BizLayer.Common;
using Valnonex.PerformanceMonitoring.Server;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.DataLayer.Schema.Internal;
using System.Web.Services;
using talnerex.SPS.WebUI.Components.Logic;
using System.Security.Cryptography;
using talnerex.SPS.Utility;
using talnerex.SPS.ApplicationController.General;
namespace talnerex.SPS.WebUI.Components.Forms
{
    public class Search : BaseSearchPage
    {
        #region -------------------------- constants -------------------------
        /// <summary>
        /// Compared with the grid's ObjectClassID to choose the schemaObjectTitle client variable
        /// on the first request.
        /// </summary>
        private static readonly Guid _schemaObjectTypeClassId = new Guid("18402719-45bc-4190-88cf-fe949f4c181b");
        private static readonly Guid _schemaObjectClassId = new Guid("f6c6c74a-ab2a-4e47-9d0b-57242ef63bbd");
        #endregion // constants

        #region ------------------------- controls ---------------------------
        protected FragmentGridStandardQuery resultGrid;
        protected SearchPanel searchPanel;
        protected NewPopupMenu newPopupMenu;
        protected M42FormDecorator FormDecorator1;
        protected HtmlInputHidden FilterStructure;
        protected HtmlInputHidden EraseSelectedRows;
        protected MsgSender MessageSender;
        protected HiddenField RunTaskInfo;
        protected M42UpdatePanel searchUpdatePanel;
        protected UpdateProgress searchUpdateProgress;
        protected ScriptManager scriptManager;
        protected Literal lScript;
        #endregion // controls

        #region ------------------------- members ----------------------------
        /// <summary>
        /// Set by RequestLoad. LoadRequestedDataInControl reads it to reload the grid, and
        /// OnPreRender reads it to mark isReload for the client.
        /// </summary>
        private bool reloadGridView;
        /// <summary>
        /// Taken from the UseAsFrame request value. RegisterScripts uses it to pick the
        /// quickStartItemId query value instead of TabName as the header.
        /// </summary>
        private bool _showBreadCrump;

        /// <summary>
        /// Rebuilt on every RegisterTabClientScript call. It maps each selected object type ID to
        /// its number of selected rows.
        /// </summary>
        private Hashtable _selectedTypes;
        /// <summary>
        /// Rebuilt alongside _selectedTypes. It maps each selected object state to its number of
        /// selected rows.
        /// </summary>
        private Hashtable _selectedStates;

        #endregion // members


        #region --------------------- initialization/shut down --------------

        public Search()
        {
            reloadGridView = false;
        }
        #endregion // initialization/shut down

        #region ------------------- control events handling ------------------
        protected override void OnLoad(EventArgs e)
        {
            SearchTaskExecutionManager.Register(Page);

            PerformanceDataController.Instance.LogData("SearchPage", "Server: OnLoad Start");
            base.OnLoad(e);
            // Read once after base.OnLoad. A null tabulator skips all grid setup and leads to the
            // no-sufficient-permission error below.
            TabulatorInfo tabulatorInfo = TabulatorInfo;
            try
            {
                reloadGridView = false;
                Guid objectTypeClassId = SearchTabId;
                if (tabulatorInfo != null)
                {
                    InitializeNewPopupMenu(newPopupMenu);

                    InitializeCurrentTypes();
                    resultGrid.UniqueBindingId = objectTypeClassId;
                    // This can be overridden by the AutoLoad request value, because
                    // PrepareAdditionalWhereClause runs after it.
                    resultGrid.AutoLoad = tabulatorInfo.InitialLoad;
                    resultGrid.ShowArchivedData = tabulatorInfo.UseArchivedData;
                    InitializeSearchPanel();

                    PrepareAdditionalWhereClause();
                    PrepareQuickFilterWhereClause();

                    // A missing value gives false. A non-boolean value throws FormatException,
                    // which the catch below turns into the bad-URL error.
                    _showBreadCrump = Convert.ToBoolean(Request["UseAsFrame"]);

                    RegisterGlobalVariables();

                    RegisterChangeModeScript();
                }
            }
            catch (Exception exc)
            {
                // Catches failures from every setup step above, including bool.Parse of the
                // AutoLoad request value.
                this.TransferError("Error.Title.InvalidPageRequest", "Error.Source.UI", "Error.Message.BadUrl", exc);
            }

            if (tabulatorInfo != null)
            {
                // The client sets EraseSelectedRows to "true" to drop server-side selections;
                // OnPreRender writes it back to "false" for the next round trip.
                CheckEraseFlagSelectedRows();

                if (!IsPostBack)
                {
                    // An empty GridLayout means no stored layout, so columns come from the object
                    // class itself.
                    if (tabulatorInfo.GridLayout == Guid.Empty)
                        resultGrid.AddColumnsOfClass(tabulatorInfo.ObjectClassID);
                    else
                        resultGrid.AddColumnsByGridLayout(tabulatorInfo.GridLayout);

                    AddStateHiddenColumn(resultGrid);
                    AddQuickColumn(resultGrid);
                    AddObjectIDHiddenColumn(resultGrid);
                    searchPanel.TimeStamp = resultGrid.GridLayoutTimeStamp;
                    try
                    {
                        // A non-empty filter structure or auto-load triggers the first data load.
                        // Otherwise only the column cookies are prepared and the grid stays empty.
                        if (!string.IsNullOrEmpty(FilterStructure.Value) || resultGrid.AutoLoad)
                        {
                            LoadFragmentList(tabulatorInfo.ObjectClassID, null, null);
                        }
                        else
                        {
                            resultGrid.PrepareColumnsCookies();
                        }
                    }
                    catch (SPSSecurityException exc)
                    {
                        // Security failures show the localized no-permission text followed by the
                        // exception message.
                        this.TransferError("Error.Title.General", "Error.Source.UI", String.Format("{0}: {1}", this.GetPageString("Error.Security.NoPermission"), exc.Message), exc);
                    }
                    catch (Exception exc)
                    {
                        this.TransferError("Error.Title.General", "Error.Source.UI", "Error.Message.Unknown", exc);
                    }
                }
            }
            else
            {
                this.TransferError("Error.Title.General", "Error.Source.UI", GetPageString("Error.Security.NoSufficientPermission"), new Exception(GetPageString("Error.Security.NoSufficientPermissionSupport")));
            }
            PerformanceDataController.Instance.LogData("SearchPage", "Server: OnLoad Complete");
        }

        protected override void OnInit(EventArgs e)
        {
            PerformanceDataController.Instance.LogData("SearchPage", "Server: OnInit Start");
            base.OnInit(e);
        }

        private bool _selectAllhappens = false;
        /// <summary>
        /// Raised by the grid when it selects all rows of the current page. The flag makes
        /// OnPreRender re-register task panel scripts and run PrepareDeleteAction on a postback.
        /// </summary>
        private void ResultGrid_FillSelectAllRowsCurrentPage(object sender, bool e)
        {
            _selectAllhappens = true;
        }

        /// <summary>
        /// Only marks the grid for reloading; the load itself happens later in OnPreRender through
        /// LoadRequestedData.
        /// </summary>
        protected void WhereClauseChanged(object sender, EventArgs args)
        {
            RequestLoad();
        }

        /// <summary>
        /// Set by SearchPanelRun so that RegisterTabClientScript also clears the client's
        /// g_mapSelectedFragments map.
        /// </summary>
        private bool isSearch = false;

        protected override void OnPreRender(EventArgs e)
        {
            PerformanceDataController.Instance.LogData("SearchPage", "Server: OnPreRenderComplete Start");
            PrepareRefreshInterval();
            var tabulatorInfo = TabulatorInfo;

            try
            {
                // Events run first because they can call RequestLoad, and LoadRequestedData must
                // see the reloadGridView flag that RequestLoad sets.
                ProcessEvents();
                LoadRequestedData();
            }
            catch (Exception exc)
            {
                TransferError("Error.Title.General", "Error.Source.UI", "Error.Message.Unknown", exc);
            }

            if (!IsPostBack )
            {
                RegisterGlobalVariable("isPostBack", IsPostBack.ToString().ToLower());
                if (resultGrid.ObjectClassID == _schemaObjectTypeClassId)
                {
                    RegisterGlobalVariable("schemaObjectTitle", GetPageString("ConfigurationItemTitle"));
                }
                else if (resultGrid.ObjectClassID == _schemaObjectClassId)
                {
                    RegisterGlobalVariable("schemaObjectTitle", GetPageString("DataDefinitionTitle"));
                }
            }

            // Tells the client whether the grid holds loaded data. Every postback counts as a
            // reload, as do a filter, auto-load, a requested reload or a client ReLoadGrid of
            // "true".
            if (!string.IsNullOrEmpty(FilterStructure.Value) || resultGrid.AutoLoad || reloadGridView || Request.Form["ReLoadGrid"] == "true" || IsPostBack)
            {
                RegisterGlobalVariable("isReload", "true");
                ScriptManager.RegisterClientScriptBlock(this, typeof(Search), "SetSearchMessage", @"SetSearchMessage('true');", true);
            }
            else
            {
                RegisterGlobalVariable("isReload", "false");
            }
            RegisterQuickFilterScripts();
            // The number of rows on earlier pages, with CurrentPageIndex treated as 1-based. For
            // example, page size 20 on page 3 gives 20 * 2 = 40.
            RegisterGlobalVariable("rowsbefore", resultGrid.DisplayLayout.Pager.PageSize * (resultGrid.DisplayLayout.Pager.CurrentPageIndex - 1));
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "isNextPage_Script", string.Format(@"<script>var isNextPage = {0} ; </script>", resultGrid.IsNextPage.ToString().ToLower()), false);
            RegisterAdditionalParamsScript();

            #region - preparing final where clause
            string whereClause = this.GetFinalWhereClause();
            #endregion - preparing final where clause

            #region - preparing column names
            List<string> columnList;
            List<string> sortColumns;

            columnList = new List<string>();

            if (resultGrid.SortedColumns != null)
                sortColumns = new List<string>(resultGrid.SortedColumns);
            else
                sortColumns = new List<string>();


            bool expandAllRows = false;
            // SortedColumns holds each column name followed by its direction. Each grouped column
            // and its direction move to the front of columnList. For example, sort
            // ["Name","ASC","Date","DESC"] grouped by "Date" gives ["Date","DESC","Name","ASC"].
            foreach (string grpColName in resultGrid.GroupColumns)
            {
                // A grouped column missing from the sort list stops rendering with an exception.
                if (!sortColumns.Contains(grpColName))
                    throw new ApplicationException("grouped column is not sorted.");

                int pos = sortColumns.IndexOf(grpColName);

                if (pos >= sortColumns.Count)
                    throw new ApplicationException("ASC or DESc must be specified for sorting column.");

                columnList.Add(grpColName);
                columnList.Add(sortColumns[pos + 1]);

                sortColumns.RemoveAt(pos + 1);
                sortColumns.RemoveAt(pos);

                if (!expandAllRows)
                    expandAllRows = true;
            }

            // Grid rows are expanded whenever at least one column is grouped, and the client
            // receives the same flag as expandAllRows.
            if (expandAllRows)
            {
                resultGrid.ExpandAll();
            }
            ScriptManager.RegisterStartupScript(this, this.GetType(), "ExpandAll_script", string.Format("var expandAllRows = {0}", expandAllRows.ToString().ToLower()), true);

            columnList.AddRange(sortColumns);

            string formatedSortedColumn = string.Empty;

            // Column names that have a DataExpression are replaced by it, both in columnList,
            // which is cached, and in the concatenated text used for the hash. Direction entries
            // are concatenated too.
            for (int i = 0; i < columnList.Count; i++)
            {
                FragmentGridColumnInfo fgci = resultGrid.FragmentGridColumnInfos[columnList[i]] as FragmentGridColumnInfo;
                if (fgci != null)
                    columnList[i] = String.IsNullOrEmpty(fgci.DataExpression)
                                        ? columnList[i]
                                        : fgci.DataExpression;
                formatedSortedColumn += columnList[i];
            }
            string restricted = string.Empty;
            // The concatenated type IDs make the cache key differ between type restrictions that
            // share the same where clause and sort.
            if (resultGrid.RestrictToTypeIds != null && resultGrid.RestrictToTypeIds.Length > 0)
            {
                foreach (var itm in resultGrid.RestrictToTypeIds)
                {

                    restricted += itm.ToString();
                }
            }
            #endregion - preparing column names 

            // The key combines class ID, final where clause, sort text and type restriction, so an
            // identical query maps to the same cache entry on every render.
            string asqlHashKey = getHash(tabulatorInfo.ObjectClassID.ToString() + whereClause + formatedSortedColumn + restricted);
            // Stores the where clause, ordered sort list, total row count, type restriction and
            // archived flag under the "SearchCriteria" cache; the client reads the entry back
            // through the ASQLSessionID key.
            CacheManager<Dictionary<Guid,ASQLItem>, Guid, ASQLItem>.SetValue("SearchCriteria", new Guid(asqlHashKey),
                     new ASQLItem(whereClause, columnList.ToArray(), resultGrid.TotalRows, resultGrid.RestrictToTypeIds) { UseArchivedData = tabulatorInfo.UseArchivedData }, 120);
            RegisterGlobalVariable("ASQLSessionID", asqlHashKey);
            // These hidden fields start each render at their defaults. The client changes them to
            // request a reload and to report a delete and its count, which
            // LoadRequestedDataInControl reads.
            ClientScript.RegisterHiddenField("ReLoadGrid", "false");
            ClientScript.RegisterHiddenField("ReLoadGridReason", "");
            ClientScript.RegisterHiddenField("ExecuteActionCount", "0");
            EraseSelectedRows.Value = "false";
            CheckPreDefinedLoader();
            // Task panel scripts are registered on the first request, and on a postback only after
            // select-all.
            if (_selectAllhappens || !IsPostBack)
            {
                RegisterTaskPanelScripts();
            }
            if (_selectAllhappens)
            {
                PrepareDeleteAction();
            }

            PublishTabulatorContext();
            PublishWhereClauseContext(whereClause);
            base.OnPreRender(e);
        }

        /// <summary>
        /// Gathers the IDs of CurrentTypes, and the distinct object type IDs and states among the
        /// selected rows, into arrays.
        /// </summary>
        private void PrepareDeleteAction()
        {
            Guid[] objTypeIDs = new Guid[CurrentTypes.Length];
            int i = 0;
            foreach (TypeMetaInfo item in CurrentTypes)
            {
                objTypeIDs[i++] = item.TypeID;

            }

            ArrayList SelectedClassesList = new ArrayList();
            ArrayList SelectedStatesList = new ArrayList();

            foreach (SelectedObjectInfo so in resultGrid.SelectedRows.Values)
            {
                if (!SelectedClassesList.Contains(so.ObjectTypeID))
                {
                    SelectedClassesList.Add(so.ObjectTypeID);
                }
                if (!SelectedStatesList.Contains(so.State))
                {
                    SelectedStatesList.Add(so.State);
                }
            }

            Guid[] hmTypeIDs = new Guid[SelectedClassesList.Count];
            SelectedClassesList.CopyTo(hmTypeIDs);

            int[] hmState = new int[SelectedStatesList.Count];
            SelectedStatesList.CopyTo(hmState);
        }

        //Workaround selected rows seems not properly persisted.
        protected override System.Text.StringBuilder GetRunHandlersEventsSelectedRowsScript(System.Text.StringBuilder scriptdString)
        {
            // For each selected row it emits client script that replaces or adds an SPSObjectItem
            // in g_mapSelectedFragments under the row's selection key. Entries that are not
            // SelectedObjectInfo are skipped.
            if (resultGrid.SelectedRows.Count > 0)
            {
                IDictionaryEnumerator idicMore = resultGrid.SelectedRows.GetEnumerator();
                while (idicMore.MoveNext())
                {
                    var selectedObject = idicMore.Value as SelectedObjectInfo;
                    if (selectedObject == null)
                        continue;
                    String oneFragment = String.Format("new SPSObjectItem('{0}',null,'{1}','{2}',{3})", selectedObject.ObjectTypeID, selectedObject.ObjectID, idicMore.Key, selectedObject.State);
                        scriptdString.Append(String.Format(" if (g_mapSelectedFragments.Exists('{0}')) {{g_mapSelectedFragments('{0}') = {1};}} else {{g_mapSelectedFragments.add('{0}',{1});}} ", idicMore.Key, oneFragment));
                }
            }
            return scriptdString;
        }
        #endregion --------------- control events handling ----------------

        #region ------------------- additional methods -----------------------

        private void ReloadGridDeletedRows()
        {
            int i;

            // The client reports how many objects the delete removed; a missing or non-numeric
            // count subtracts nothing.
            resultGrid.TotalRows -= (int.TryParse(Request.Form["ExecuteActionCount"], out i) ? i : 0);

            resultGrid.SelectedRows.Clear();
            // Page count is the rounded-up quotient. For example, 45 rows with page size 20 give 2
            // full pages plus 5 left over, so 3 pages.
            int rows = resultGrid.TotalRows / resultGrid.DisplayLayout.Pager.PageSize;
            int padRows = resultGrid.TotalRows % resultGrid.DisplayLayout.Pager.PageSize;

            int totalPages = rows + ((padRows > 0) ? 1 : 0);
            resultGrid.DisplayLayout.Pager.PageCount = totalPages;

            // Moves the current page back when deletion removes it. For example, 40 rows in 2
            // pages while on page 3 gives page 2; zero rows gives page 1.
            if (totalPages <= resultGrid.DisplayLayout.Pager.CurrentPageIndex)
                resultGrid.DisplayLayout.Pager.CurrentPageIndex = Math.Max(totalPages, 1);

            // Reloads only the current page, starting at offset (page - 1) * page size.
            this.LoadFragmentList(TabulatorInfo.ObjectClassID, resultGrid.DisplayLayout.Pager.PageSize, (resultGrid.DisplayLayout.Pager.CurrentPageIndex - 1) * resultGrid.DisplayLayout.Pager.PageSize);
        }

        private void CheckEraseFlagSelectedRows()
        {
            if (EraseSelectedRows != null && EraseSelectedRows.Value == "true")
                resultGrid.SelectedRows.Clear();
        }

        private String getHash(string value)
        {
            // Produces 32 uppercase hex digits without dashes, a form the Guid constructor accepts
            // for the cache key.
            return BitConverter.ToString(new MD5CryptoServiceProvider().ComputeHash(System.Text.ASCIIEncoding.ASCII.GetBytes(value))).Replace("-", "");
        }

        /// <summary>
        /// Logs the load failure, shows an error alert with the exception text, and reports it as
        /// handled so the grid does not treat it further.
        /// </summary>
        protected void ResultGridOnLoadFragmentListError(Exception exception, out bool handled)
        {
            BaseWebForm.LogError(exception);
            this.RegisterStartupAlert(string.Empty, this.GetPageString("Error.CannotLoadFragments"), exception.ToString(), StartupAlertIcon.Error);
            handled = true;
        }
        
        /// <summary>
        /// Without a page size the grid's own paging is used; with one, a missing start offset
        /// means 0. Both forms apply the final where clause.
        /// </summary>
        private void LoadFragmentList(Guid objectClassId, int? pageSize, int? startWith)
        {
            if(pageSize.HasValue)
            {
                resultGrid.LoadFragmentList(objectClassId, null, this.GetFinalWhereClause(), pageSize.Value, startWith ?? 0);
            }
            else
            {
                resultGrid.LoadFragmentList(objectClassId, null, this.GetFinalWhereClause());
            }
        }

        private void AddStateHiddenColumn(FragmentGrid grid)
        {
            string testvalue = string.Empty;
            // Internal-schema grids have no common state, so the column holds the constant 0.
            string expression = grid.IsInternalSchema ? "0" : "T(SPSCommonClassBase).State.Value";
            UltraGridColumn column = grid.AddColumnEx("CommonState", "CommonState", "0", false, expression, ref testvalue, 0, SortIndicator.None, Color.Transparent, string.Empty);
            column.BaseColumnName = "CommonState";
            column.Hidden = true;
        }
        private void AddObjectIDHiddenColumn(FragmentGrid grid)
        {
            ObjectClass objClass = SPSDataEngineSchemaReader.ObjectClasses[grid.ObjectClassID];
            // The column is added only for internal-schema grids whose class has no
            // Expression-ObjectID attribute.
            if (objClass.AttributeTable.Contains("Expression-ObjectID") || (!grid.IsInternalSchema && (grid.ObjectClassID != _schemaObjectTypeClassId || grid.ObjectClassID != _schemaObjectClassId)))
                return;

            // in case it is still there for sorting complexity
            grid.Columns.Remove(grid.Columns.FromKey("Expression-ObjectID"));

            // The column is keyed Expression-ObjectID, takes its value from the ID expression and
            // stays hidden.
            string testvalue = string.Empty;
            UltraGridColumn column = grid.AddColumnEx("[Expression-ObjectID]", "Expression-ObjectID", "0", true, "ID", ref testvalue, 0, SortIndicator.None, Color.Transparent, string.Empty, HorizontalAlign.NotSet, "System.String", false);
            column.BaseColumnName = "Expression-ObjectID";
            column.Hidden = true;
        }

        private void AddQuickColumn(FragmentGrid grid)
        {
            // The quick-filter where clause becomes the column's expression. When it is the empty
            // literal "''", sorting on the column is disabled.
            string filter = this.GetQuickFilterWhereClause();
            string testvalue = string.Empty;
            string imageTag = string.Format("<img src=\"/SPS/Images/column_header_flag.png\" title=\"{0}\" />", GRM.GetString("Grid.QuickFilter.Status"));
            UltraGridColumn column = grid.AddColumnEx(imageTag, "QuickFilter", "43", false, filter, ref testvalue, 1, filter == "''" ? SortIndicator.Disabled : SortIndicator.None, Color.White, string.Empty);
            column.BaseColumnName = "QuickFilter";
            column.CellStyle.HorizontalAlign = HorizontalAlign.Center;
            column.CellStyle.VerticalAlign = VerticalAlign.Middle;
            column.Header.Style.HorizontalAlign = HorizontalAlign.Center;

        }

        /// <summary>
        /// Kept for existing callers; it only forwards every argument to the base-class version.
        /// </summary>
        [Obsolete("Use BaseSearchPage.GetQuickFilterWhereClause instead")]
        public static string GetQuickFilterWhereClause(
            string whereClauseHigh, string whereClauseMedium, string whereClauseLow,
            string highMediumLowValue, string highMediumValue, string highLowValue, string mediumLowValue,
            string highValue, string mediumValue, string lowValue, string noMatchValue)
        {
            return BaseSearchPage.GetQuickFilterWhereClause(whereClauseHigh, whereClauseMedium, whereClauseLow, highMediumLowValue, highMediumValue, highLowValue, mediumLowValue, highValue, mediumValue, lowValue, noMatchValue);
        }

        private void CheckPreDefinedLoader()
        {
            // Acts only on the first request when PredefineLoader is present. A value of "true"
            // then opens the property dialog to modify the object named by TypeID and ObjectID.
            if (!(Page.IsPostBack || string.IsNullOrEmpty(Request.QueryString["PredefineLoader"])))
            {
                if (Request.QueryString["PredefineLoader"] == "true")
                {
                    RegisterOpenModalDialog("openPredefinedWindowScript", "Controls/Dialogs/PropertyDialogs/PropertyDialogContainer.aspx", String.Format("ObjectTypeID={0}&Action=Modify&ObjectID={1}", Request.QueryString["TypeID"], Request.QueryString["ObjectID"]), String.Empty, 1000, 750);
                }
            }
        }
        protected override void OnPreRenderComplete(EventArgs e)
        {
            base.OnPreRenderComplete(e);
            PerformanceDataController.Instance.LogData("SearchPage", "Server: OnPreRenderComplete Complete");
        }

        protected override void OnUnload(EventArgs e)
        {
            base.OnUnload(e);
            PerformanceDataController.Instance.LogData("SearchPage", "Server: OnUnload Complete");
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();
                // The header value is HTML-encoded whichever source it comes from.
                RegisterScriptFile("/SPS/Forms/Search.js", false, new[] { "totalRows", "headerValue", "useArchivedData" },
                                   new[] { resultGrid.TotalRows.ToString(), _showBreadCrump ? StringHtmlEncodeExtender.HtmlEncode(Request.QueryString["quickStartItemId"]) : StringHtmlEncodeExtender.HtmlEncode(TabName), TabulatorInfo.UseArchivedData.ToString().ToLower() });
            RegisterScriptFile("/SPS/Forms/ExecuteResult.js", false);

            RegisterScriptFile("/SPS/Workspaces/md5Crypt.js", false);
        }

        protected override void ProcessRefreshSingleRecord(string eventArg)
        {
            base.ProcessRefreshSingleRecord(eventArg);
            // The event argument carries a "Refresh:" prefix. Removing it leaves the row key that
            // the client uses to activate the refreshed row once the DOM is ready.
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "ActiveRow_Script", string.Format(@"$(function(){{fireEventByKey( 'MsgActivateSearchRow','{0}','{1}');}});", resultGrid.ClientScriptID, eventArg.Replace("Refresh:", "")), true);
        }

        protected override void ProcessAfterDelete()
        {
            base.ProcessAfterDelete();
            // Makes the client stop its action-processing state after a delete.
            AdditionalCientScript = "fireEventByKey('MsgActionProcessStop');";
        }
        #endregion// additional methods

        #region ------------------- protected members ------------------------
        protected override HtmlInputHidden GetFilterStructureControl()
        {
            return FilterStructure;
        }

        protected override SearchPanel GetSearchPanelControl()
        {
            return searchPanel;
        }

        protected override void RequestLoad()
        {
            base.RequestLoad();
            reloadGridView = true;
        }

        protected override void LoadRequestedDataInControl()
        {
            base.LoadRequestedDataInControl();
            // A reload requested after a delete, with a reported count, keeps the user's page
            // position. Every other reload clears the selection and loads from the start.
            if (reloadGridView || Request.Form["ReLoadGrid"] == "true")
            {
                if (Request.Form["ReLoadGridReason"] != null && Request.Form["ReLoadGridReason"] == "DeleteFired" && Request.Form["ExecuteActionCount"] != null)
                {
                    ReloadGridDeletedRows();
                }
                else
                {
                    resultGrid.SelectedRows.Clear();
                    LoadFragmentList(TabulatorInfo.ObjectClassID, null, null);
                }
            }
        }

        protected override void SearchPanelRun()
        {
            // A new search drops the previous selection on the server, and isSearch makes the
            // client drop it too.
            isSearch = true;
            resultGrid.SelectedRows.Clear();
            base.SearchPanelRun();
        }

        protected override void InitializeComponent()
        {
            base.InitializeComponent();
            resultGrid.FillSelectAllRowsCurrentPage += new FillSelectAllRowsCurrentPageEventHandler(this.ResultGrid_FillSelectAllRowsCurrentPage);
        }

        protected override void PrepareAdditionalWhereClause()
        {
            // bool.Parse throws for text other than "true" or "false"; the OnLoad catch turns that
            // into the bad-URL error.
            if (!string.IsNullOrEmpty(Request["AutoLoad"]))
            {
                resultGrid.AutoLoad = bool.Parse(Request["AutoLoad"]);
            }
            base.PrepareAdditionalWhereClause();
        }

        protected override void InitializeCurrentTypes()
        {
            base.InitializeCurrentTypes();
            int i = 0;
            // Mirrors the type IDs of CurrentTypes into the grid restriction. The same IDs feed
            // the cache key in OnPreRender.
            resultGrid.RestrictToTypeIds = new Guid[CurrentTypes.Length];
            foreach (TypeMetaInfo item in CurrentTypes)
            {
                resultGrid.RestrictToTypeIds[i++] = item.TypeID;
            }
        }

        protected override void RegisterGlobalVariables()
        {
            base.RegisterGlobalVariables();
 
            RegisterGlobalVariable("switchToSchedulerTitle", GetPageString("SwitchToSchedulerTitle")); 
        }

        protected override void RegisterTabClientScript()
        {
            base.RegisterTabClientScript();
            // Counts selected rows per type and per state. For example, three rows of type A with
            // states 1, 1 and 2 give types {A: 3} and states {1: 2, 2: 1}.
            _selectedTypes = new Hashtable();
            _selectedStates = new Hashtable();

            IDictionaryEnumerator entries = resultGrid.SelectedRows.GetEnumerator();
            while (entries.MoveNext())
            {
                SelectedObjectInfo info = (SelectedObjectInfo)entries.Value;
                if (!_selectedTypes.ContainsKey(info.ObjectTypeID)) _selectedTypes.Add(info.ObjectTypeID, 1);
                else _selectedTypes[info.ObjectTypeID] = (int)_selectedTypes[info.ObjectTypeID] + 1;

                if (!_selectedStates.ContainsKey(info.State)) _selectedStates.Add(info.State, 1);
                else _selectedStates[info.State] = (int)_selectedStates[info.State] + 1;
            }

            // The client maps are emptied before the new counts are written, so types and states
            // no longer selected disappear.
            string script = @"<script>g_mapSelectedTypes.RemoveAll();g_mapSelectedStates.RemoveAll();";
            if (isSearch)
            {
                script += "g_mapSelectedFragments.RemoveAll();";
            }
             

            entries = _selectedTypes.GetEnumerator();
            while (entries.MoveNext())
            {
                script += string.Format("if (g_mapSelectedTypes.Exists('{0}')) {{g_mapSelectedTypes('{0}') = '{1}';}} else {{g_mapSelectedTypes.add('{0}','{1}');}}",
                    entries.Key, entries.Value);
            }
            entries = _selectedStates.GetEnumerator();
            while (entries.MoveNext())
            {
                script += string.Format("if (g_mapSelectedStates.Exists('{0}')) {{g_mapSelectedStates('{0}') = '{1}';}} else {{g_mapSelectedStates.add('{0}','{1}');}}",
                    entries.Key, entries.Value);
            }
            
            script += "</script>";
            ScriptManager.RegisterClientScriptBlock(this, this.GetType(), "scriptSelectedTypesStates", script, false);
        }

        // 'SwitchToScheduler=true' according specific QuickStart is used as Url mark on which we have to
        // switch from Maximized mode to Expanded after loading the whole task panel.
        private void RegisterChangeModeScript()
        {
            // Only the exact lowercase value "true" sets the client flag.
            if (Request.QueryString["SwitchToScheduler"] == "true")
            {
                RegisterGlobalVariable("g_switchToScheduler", true);
            }
        }
        #endregion
    }
}
