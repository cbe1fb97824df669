/*
 * Shows a paged, filterable list of objects of one class in an UltraWebGrid and keeps track of
 * which rows the user has checked. Every LoadFragmentList overload leads to the eight-argument
 * version. That version merges the caller's where clause with a keyword search into
 * _effectiveWhereClause, asks FragmentRequestBase for one row more than the page size to detect a
 * next page, binds the rows and sets up the pager. The row count, the select-all query and the
 * Ajax count parameters reuse that effective clause and the type restriction, so a load must run
 * first to set them. The fields travel through view state or control state via SaveState and
 * LoadState. The batch and select-all handlers wired in OnInit keep SelectedRows current, and
 * OnPreRender reloads when needed and emits client script.
 */
namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    using Infragistics.WebUI.UltraWebGrid;
    using Valnonex.PerformanceMonitoring.Contracts;
    using Valnonex.PerformanceMonitoring.Server;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Text;
    using System.Web.UI;
    using talnerex.SPS.DataLayer;
    using talnerex.SPS.DataLayer.Schema;
    using talnerex.SPS.WebUI.Components.Controls.Grids;
    using talnerex.SPS.WebUI.Components.Logic;
    using talnerex.SPS.Utility;
    using AttributeValueTypes = talnerex.SPS.DataLayer.Schema.AttributeType;

    public class FragmentGridStandardQuery : FragmentGrid
    {
        /// <summary>
        /// Last search keyword. The constructor sets it to "%", and each load that gets past the
        /// class check overwrites it, with null if the caller passed none.
        /// </summary>
        private string _keywrd;
        /// <summary>
        /// The caller's where clause exactly as given, before the keyword clause is merged in, so
        /// paging can repeat the same query.
        /// </summary>
        private string _whereCls;
        /// <summary>
        /// Set by the delete and select-all handlers so that OnPreRender reloads the grid. It is
        /// not saved with the other state, so it lasts for one request only.
        /// </summary>
        private bool _needRefreshData;
        private bool _enableOpenDataDialogOnDblclk;
        private bool _enableRefreshAfterUpdateData;
        /// <summary>
        /// Starts as an empty array, so the comma join in ShowNumberLoadData yields "" and the
        /// requests receive no type IDs.
        /// </summary>
        private Guid[] _restrictToTypeIds = new Guid[0];
        private bool _isLoaded;
        private bool _autoLoad = true;
        /// <summary>
        /// The filter actually sent to the data layer, including keyword and display-expression
        /// terms. It is also read by CalculateCount, the select-all query and ShowNumberLoadData,
        /// and it is saved so later postbacks filter the same way.
        /// </summary>
        private string _effectiveWhereClause;
        /// <summary>
        /// Name of the client-side function assigned as the grid's double-click handler, used only
        /// when EnableOpenDataDialogOnDblclk is true.
        /// </summary>
        private string _dblClickHandler = "FragmentGrid_OnRowDblClick";

        /// <summary>
        /// A handler sets handled to true to make LoadFragmentList return quietly instead of
        /// rethrowing the load error.
        /// </summary>
        public delegate void LoadFragmentListErrorHandler(Exception exception, out bool handled);

        // Events
        public event LoadFragmentListErrorHandler LoadFragmentListError;

        /// <summary>
        /// Name of the server method the client calls to count matching rows; ShowNumberLoadData
        /// supplies its parameters.
        /// </summary>
        public override string ShowNumberAjaxMethod
        {
            get
            {
                return @"CalculateCountFragmentGridStandardQuery";
            }
        }

        /// <summary>
        /// "%" is only the keyword before the first load; LoadFragmentList replaces it with its
        /// searchKeyword argument.
        /// </summary>
        public FragmentGridStandardQuery()
        {
            Keywrd = "%";
        }

        /// <summary>
        /// Copies the current query into the Ajax parameters so the client-side count uses the same
        /// filter as the displayed page. Carriage returns, line feeds and tabs in the clause become
        /// spaces, so it is sent as a single line.
        /// </summary>
        public override void ShowNumberLoadData()
        {
            ShowNumberAjaxMethodParams["clientID"] = ClientID;
            ShowNumberAjaxMethodParams["_classID"] = this.ObjectClassID;
            ShowNumberAjaxMethodParams["whereClause"] = String.IsNullOrEmpty(_effectiveWhereClause) ? string.Empty : _effectiveWhereClause.Replace("\r", " ").Replace("\n", " ").Replace("\t", " ");
            ShowNumberAjaxMethodParams["useArchiveSchema"] = ShowArchivedData ? "1" : "0";

            // Joins the type IDs with commas and no trailing comma: two Guids give "g1,g2" and an
            // empty array gives "".
            System.Text.StringBuilder restrictToTypeIds = new System.Text.StringBuilder();
            for (int i = 0; i < RestrictToTypeIds.Length; i++)
            {
                restrictToTypeIds.Append(RestrictToTypeIds[i].ToString());
                if (i < RestrictToTypeIds.Length - 1)
                {
                    restrictToTypeIds.Append(',');
                }
            }
            ShowNumberAjaxMethodParams["restrictToTypeIds"] = restrictToTypeIds.ToString();
            // The count is reported as valid only once a class ID has been set.
            IsValidShowNumberData = ObjClassID != Guid.Empty;
        }

        /// <summary>
        /// Read-only to the public; writes go through the protected Keywrd setter.
        /// </summary>
        public string Keyword
        {
            get
            {
                return (Keywrd);
            }
        }

        protected string Keywrd
        {
            get
            {
                return (this._keywrd);
            }
            set
            {

                this._keywrd = value;
            }

        }

        /// <summary>
        /// Returns the raw clause, not _effectiveWhereClause; FillDataContext passes this value on.
        /// </summary>
        public string WhereClause
        {
            get
            {
                return (WhereCls);
            }
        }

        protected string WhereCls
        {
            get
            {
                return (this._whereCls);
            }
            set
            {
                this._whereCls = value;
            }
        }

        public bool EnableOpenDataDialogOnDblclk
        {
            get
            {
                return _enableOpenDataDialogOnDblclk;
            }
            set
            {
                _enableOpenDataDialogOnDblclk = value;
            }
        }

        public bool EnableRefreshAfterUpdateData
        {
            get
            {
                return _enableRefreshAfterUpdateData;
            }
            set
            {
                _enableRefreshAfterUpdateData = value;
            }
        }

        public Guid[] RestrictToTypeIds
        {
            get
            {
                return _restrictToTypeIds;
            }
            set
            {
                _restrictToTypeIds = value;
            }
        }

        public bool AutoLoad
        {
            get
            {
                return _autoLoad;
            }
            set
            {
                _autoLoad = value;
            }
        }

        public bool IsLoaded
        {
            get
            {
                return _isLoaded;
            }
            set
            {
                _isLoaded = value;
            }
        }

        /// <summary>
        /// Defaults to true when nothing is stored in ViewState. It is read only in OnPreRender,
        /// and only in single-selection mode.
        /// </summary>
        [Description("Hide row selector")]
        public bool HideRowSelector
        {
            get
            {
                if (this.ViewState["HideRowSelector"] == null) return true;
                else return (bool)this.ViewState["HideRowSelector"];
            }
            set
            {
                this.ViewState["HideRowSelector"] = value;
            }
        }

        public string DblClickHandler
        {
            get
            {
                return this._dblClickHandler;
            }
            set
            {
                _dblClickHandler = value;
            }
        }

        /// <summary>
        /// When view state is enabled, returns null so the fields travel only through
        /// SaveViewState; otherwise the fields are wrapped around the base class's control state.
        /// </summary>
        protected override object SaveControlState()
        {
            if (EnableViewState)
                return null;

            return (SaveState(base.SaveControlState()));
        }

        //  This method undoes what SaveControlState did earlier in the page's lifecycle.
        protected override void LoadControlState(object state)
        {
            // With view state enabled, SaveControlState added no wrapper, so the state goes to the
            // base class unchanged.
            if (EnableViewState)
            {
                base.LoadControlState(state);
            }
            else
                base.LoadControlState(LoadState(state));
        }

        /// <summary>
        /// Expects the array built by SaveViewState and hands slot 0 back to the base class.
        /// </summary>
        protected override void LoadViewState(object state)
        {
            base.LoadViewState(LoadState(state));
        }

        protected override object SaveViewState()
        {
            return (SaveState(base.SaveViewState()));
        }

        /// <summary>
        /// Slot 0 holds the base state and slots 1 to 9 hold the fields; LoadState reads the same
        /// indexes, so both methods must change together.
        /// </summary>
        private object[] SaveState(object baseSaveObject)
        {
            object[] newState = new object[10];

            newState[0] = baseSaveObject;
            newState[1] = _keywrd;
            newState[2] = _whereCls;
            newState[3] = _enableOpenDataDialogOnDblclk;
            newState[4] = _enableRefreshAfterUpdateData;
            newState[5] = this._effectiveWhereClause;
            newState[6] = _restrictToTypeIds;
            newState[7] = _autoLoad;
            newState[8] = _isLoaded;
            newState[9] = _dblClickHandler;

            return (newState);
        }

        /// <summary>
        /// Restores each field from its slot and returns slot 0 for the base class. The bool slots
        /// are unboxed directly, so they must hold values written by SaveState.
        /// </summary>
        private object LoadState(object state)
        {
            object[] previousState = (object[])state;

            _keywrd = (string)previousState[1];
            _whereCls = (string)previousState[2];
            _enableOpenDataDialogOnDblclk = (bool)previousState[3];
            _enableRefreshAfterUpdateData = (bool)previousState[4];
            _effectiveWhereClause = (string)previousState[5];
            _restrictToTypeIds = (Guid[])previousState[6];
            _autoLoad = (bool)previousState[7];
            _isLoaded = (bool)previousState[8];
            _dblClickHandler = (string)previousState[9];
            return previousState[0];
        }

        /// <summary>
        /// Removes a deleted row's ID from the selection and flags a reload so the grid no longer
        /// shows the row.
        /// </summary>
        private void FragmentGridStandardQuery_DeleteRowBatch(object sender, RowEventArgs e)
        {
            if (SelectedRows.Contains(e.Row.Cells.FromKey("ID").Value))
                SelectedRows.Remove(e.Row.Cells.FromKey("ID").Value);

            _needRefreshData = true;
        }

        /// <summary>
        /// Only edits to the "Selected" checkbox column count; a null value is treated as "false",
        /// and the text match ignores case.
        /// </summary>
        private void FragmentGridStandardQuery_UpdateCellBatch(object sender, CellEventArgs e)
        {
            if (e.Cell.Column != null && e.Cell.Column.Key == "Selected")
            {
                if (e.Cell.Value == null)
                    e.Cell.Value = "false";

                if (string.Equals(e.Cell.Value.ToString(), "true", StringComparison.OrdinalIgnoreCase))
                {
                    // In single selection, clears the checkbox of each previously selected row
                    // still on this page and empties the map, so the new row is the only one left.
                    if (SingleSelection)
                    {
                        if (SelectedRows.Count > 0)
                        {
                            foreach (object objRowId in SelectedRows.Keys)
                            {
                                UltraGridRow row = Rows.FromKey(objRowId.ToString());
                                if (row != null)
                                {
                                    UltraGridCell cell = row.Cells.FromKey("Selected");
                                    if (cell != null)
                                    {
                                        cell.Value = "false";
                                    }
                                }
                            }
                        }
                        SelectedRows.Clear();
                    }

                    // ID is required; the expression columns are optional and fall back to
                    // Guid.Empty, an empty caption or a null state when the column or its value is
                    // missing.
                    Guid objectId = (Guid)e.Cell.Row.Cells.FromKey("ID").Value;
                    Guid exprivesionObjectId = e.Cell.Row.Cells.FromKey("Expression-ObjectID") != null && e.Cell.Row.Cells.FromKey("Expression-ObjectID").Value != null ? (Guid)e.Cell.Row.Cells.FromKey("Expression-ObjectID").Value : Guid.Empty;
                    Guid exprivesionTypeId = e.Cell.Row.Cells.FromKey("Expression-TypeID") != null && e.Cell.Row.Cells.FromKey("Expression-TypeID").Value != null ? (Guid)e.Cell.Row.Cells.FromKey("Expression-TypeID").Value : Guid.Empty;
                    string caption = e.Cell.Row.Cells.FromKey("Expression_ObjectTitle") != null && e.Cell.Row.Cells.FromKey("Expression_ObjectTitle").Value != null ? Convert.ToString(e.Cell.Row.Cells.FromKey("Expression_ObjectTitle").Value) : string.Empty;
                    int? state = e.Cell.Row.Cells.FromKey("Expression_AttrCommonState") != null ? (int?)e.Cell.Row.Cells.FromKey("Expression_AttrCommonState").Value : (int?)null;
                    SelectedObjectInfo item = new SelectedObjectInfo(objectId, exprivesionObjectId, exprivesionTypeId, caption, state);
                    // Turns the "&lt;" and "&gt;" entities in the display text back into angle
                    // brackets.
                    item.DisplayString = item.DisplayString.Replace("&lt;", "<").Replace("&gt;", ">");
                    // The selection map is keyed by the row's ID cell value, which OnInitRow and
                    // the other handlers also use.
                    SelectedRows[e.Cell.Row.Cells.FromKey("ID").Value] = item;
                }
                else
                {
                    if (SelectedRows.Contains(e.Cell.Row.Cells.FromKey("ID").Value))
                        SelectedRows.Remove(e.Cell.Row.Cells.FromKey("ID").Value);
                }
            }
        }

        /// <summary>
        /// Selects or clears every matching row across all pages. It runs a separate query for only
        /// type and ID columns, using the effective clause and type restriction. Because the map is
        /// cleared first, a false selectValue leaves the selection empty and the removals in the
        /// loop find nothing.
        /// </summary>
        private void FragmentGridStandardQuery_FillSelectAll(object sender, bool selectValue)
        {
            SelectedRows.Clear();

            FragmentRequestBase req = new FragmentRequestBase(this.ObjectClassID, ColumnSelectOption.TypeAndID, string.Empty);

            req.RestrictToTypeIds = _restrictToTypeIds;
            req.Where = _effectiveWhereClause;
            req.Load();

            foreach (DataRow row in req.DataSet.Tables[0].Rows)
            {
                if (selectValue)
                {
                    // ID, Expression-ObjectID and Expression-TypeID are cast directly, so the
                    // query must return them non-null; the title is null when that column is
                    // absent.
                    SelectedRows[row["ID"]] = new SelectedObjectInfo(
                        (Guid)row["ID"],
                        (Guid)row["Expression-ObjectID"],
                        (Guid)row["Expression-TypeID"],
                        row.Table.Columns["Expression_ObjectTitle"] != null ? (string)row["Expression_ObjectTitle"] : null,
                        row["Expression_AttrCommonState"] as int?);
                }
                else
                {
                    if (SelectedRows.Contains(row["ID"]))
                    {
                        SelectedRows.Remove(row["ID"]);
                    }
                }
            }
            _needRefreshData = true;
        }

        /// <summary>
        /// Works only on the rows bound to the current page: it sets each checkbox to "true" or
        /// "false" (bool.ToString lowered) and adds or removes the row in SelectedRows. It neither
        /// clears other pages' selections nor flags a reload.
        /// </summary>
        private void FragmentGridStandardQuery_FillSelectAllRowsCurrentPage(object sender, bool selectValue)
        {
            foreach (UltraGridRow row in Rows)
            {
                UltraGridCell selectCell = row.Cells.FromKey("Selected");
                if (selectCell != null)
                {
                    selectCell.Value = selectValue.ToString().ToLower();
                }
                if (selectValue)
                {
                    SelectedRows[row.Cells.FromKey("ID").Value] = new SelectedObjectInfo(
                        (Guid)row.Cells.FromKey("ID").Value,
                        (Guid)row.Cells.FromKey("Expression-ObjectID").Value,
                        (Guid)row.Cells.FromKey("Expression-TypeID").Value,
                        row.Cells.FromKey("Expression_ObjectTitle") != null && row.Cells.FromKey("Expression_ObjectTitle").Value != null ? (row.Cells.FromKey("Expression_ObjectTitle").Value).ToString() : null,
                        row.Cells.FromKey("Expression_AttrCommonState") != null ? row.Cells.FromKey("Expression_AttrCommonState").Value as int? : null);
                }
                else
                {
                    if (SelectedRows.Contains(row.Cells.FromKey("ID").Value))
                    {
                        SelectedRows.Remove(row.Cells.FromKey("ID").Value);
                    }
                }
            }
        }

        /// <summary>
        /// Convenience overload: no keyword or where clause, first page, default sorting.
        /// </summary>
        public void LoadFragmentList(Guid objectClassID)
        {
            LoadFragmentList(objectClassID, null, null);
        }

        /// <summary>
        /// Resets to page 1 and rebuilds the sort columns before loading from offset 0 with the
        /// pager's page size.
        /// </summary>
        public void LoadFragmentList(Guid objectClassID, string searchKeyword, string whereClause)
        {
            DisplayLayout.Pager.CurrentPageIndex = 1;
            ReloadSorting();
            LoadFragmentList(objectClassID, searchKeyword, whereClause, DisplayLayout.Pager.PageSize, 0, this.sortedBaseColumns);
        }

        /// <summary>
        /// Also starts on page 1, but uses the caller's orderBy without calling ReloadSorting.
        /// </summary>
        public void LoadFragmentList(Guid objectClassID, string searchKeyword, string whereClause, string[] orderBy)
        {
            DisplayLayout.Pager.CurrentPageIndex = 1;
            LoadFragmentList(objectClassID, searchKeyword, whereClause, DisplayLayout.Pager.PageSize, 0, orderBy);
        }

        public void LoadFragmentList(Guid objectClassID, string searchKeyword, string whereClause, string additinalColumns, string[] orderBy)
        {
            DisplayLayout.Pager.CurrentPageIndex = 1;
            LoadFragmentList(objectClassID, searchKeyword, whereClause, DisplayLayout.Pager.PageSize, 0, additinalColumns, orderBy);
        }

        /// <summary>
        /// Leaves the pager index as it is, so paging calls can pass their own offset.
        /// </summary>
        public void LoadFragmentList(Guid objectClassIDArg, string searchKeyword, string whereClauseArg, int maxFragmentCount, int startWithFragment)
        {
            LoadFragmentList(objectClassIDArg, searchKeyword, whereClauseArg, maxFragmentCount, startWithFragment, null, this.sortedBaseColumns);
        }

        public void LoadFragmentList(Guid objectClassIDArg, string searchKeyword, string whereClauseArg, int maxFragmentCount, int startWithFragment, string[] orderBy)
        {
            LoadFragmentList(objectClassIDArg,
                             searchKeyword,
                             whereClauseArg,
                             maxFragmentCount,
                             startWithFragment,
                             null,
                             orderBy);
        }


        /// <summary>
        /// Searches only the string attributes; the display expression is not searched.
        /// </summary>
        public void LoadFragmentList(Guid objectClassIDArg, string searchKeyword, string whereClauseArg, int maxFragmentCount, int startWithFragment, string additionalColumns, string[] orderBy)
        {
            this.LoadFragmentList(objectClassIDArg, searchKeyword, whereClauseArg, maxFragmentCount, startWithFragment, additionalColumns, orderBy, false);
        }

        /// <summary>
        /// Central load that every other overload reaches, either directly or through
        /// OnLoadFragmentList when paging.
        /// </summary>
        public void LoadFragmentList(Guid objectClassIDArg, string searchKeyword, string whereClauseArg,
            int maxFragmentCount, int startWithFragment, string additionalColumns, string[] orderBy, bool searchInDispEx)
        {
            // On the first GET, unless ShowDataDirectly is set or this is a callback, nothing is
            // loaded and no field changes; OnPreRender can still trigger a load when AutoLoad is
            // on.
            if (!this.Page.IsPostBack && !this.ShowDataDirectly && !this.Page.IsCallback)
            {
                // don't load data. Exit from the routine
                return;
            }
            PerformanceDataController.Instance.LogData("FragmentGridStandardQuery", "Server: LoadFragmentList Start", new TestRunProperty("ObjectClassId", objectClassIDArg.ToString()), new TestRunProperty("WhereExpression", whereClauseArg));

            // An empty class ID stops here after the start has been logged, before any field is
            // changed.
            if (objectClassIDArg == Guid.Empty) return;

            // The raw arguments are stored before merging so OnLoadFragmentList can repeat the
            // query.
            ObjClassID = objectClassIDArg;
            Keywrd = searchKeyword;
            WhereCls = whereClauseArg;
            
            // Example: where "A=1", keyword "ab" and string attributes Name and Code give "(A=1)
            // and (Name like 'ab%' or Code like 'ab%') ". A class with no string attribute gives a
            // null keyword clause, so only the where clause is used.
            if (searchKeyword != null && searchKeyword != "")
            {
                // Keyword parameter is given, so build the where clause and use
                // this one instead of the where clause
                string keywordClause = BuildKeywordLikeClause(searchKeyword, objectClassIDArg);
                if (keywordClause != null)
                    // Keyword expression found, box given where clause in parenthesis and use 
                    // keyword where clause
                    if (whereClauseArg != null && whereClauseArg != string.Empty)
                        _effectiveWhereClause = String.Format("({0}) and {1}", whereClauseArg, keywordClause);
                    else
                        _effectiveWhereClause = keywordClause;
                else
                    // no keyword expression found, use given where clause
                    _effectiveWhereClause = whereClauseArg;
            }
            else
            {
                _effectiveWhereClause = whereClauseArg;
            }
            // orderBy holds a column name followed by a direction; with none given,
            // DefaultOrderByAttribute ascending is used, otherwise ID ascending.
            if (orderBy == null)
            {
                if (this.DefaultOrderByAttribute != null)
                {
                    orderBy = new string[] { this.DefaultOrderByAttribute, "ASC" };
                }
                else
                {
                    orderBy = new string[] { "ID", "ASC" };
                }
            }

            // The grid's own computed columns always follow any columns the caller passed,
            // separated by a comma.
            additionalColumns = String.IsNullOrEmpty(additionalColumns) ? CalculateAdditionalColumns()
                                : String.Format("{0},{1}", additionalColumns, CalculateAdditionalColumns());

            // Also matches the keyword anywhere in the class's DisplayExpression ('%kw%'), while
            // attributes only match as a prefix. The term is inserted with OR before the last ')'
            // of the clause. Example: "(Name like 'ab%') " becomes "(Name like 'ab%' OR D LIKE
            // '%ab%') ". With no ')' past index 0, it is joined with AND or used alone.
            if (!String.IsNullOrEmpty(searchKeyword) && searchInDispEx)
            {
                string className = SPSDataEngineSchemaReader.ClassGetNameFromID(this.ObjectClassID);
                if (className != null)
                {
                    string sDispExpr = SPSDataEngineSchemaReader.ClassGetMetaInfo(className, "DisplayExpression");
                    if (sDispExpr != "")
                    {
                        string dispExprClause = sDispExpr + " LIKE '%" + searchKeyword.Replace("'", "''") + "%'";
                        int lastParenthesis = String.IsNullOrEmpty(this._effectiveWhereClause) ? -1 : this._effectiveWhereClause.LastIndexOf(")");
                        if (lastParenthesis > 0)
                        {
                            this._effectiveWhereClause = this._effectiveWhereClause.Substring(0, lastParenthesis) + " OR " + dispExprClause + this._effectiveWhereClause.Substring(lastParenthesis);
                        }
                        else
                        {
                            this._effectiveWhereClause = String.IsNullOrEmpty(this._effectiveWhereClause) ? dispExprClause : this._effectiveWhereClause + " AND " + dispExprClause;
                        }
                    }
                }
            }

            FragmentRequestBase req;
            // The archive scope is opened only for archived data and is disposed in the finally
            // block on success, error or early return.
            SchemaContextScope useArchivedConnectionScope = null;
            try
            {
                if (ShowArchivedData)
                {
                    useArchivedConnectionScope = new SchemaContextScope(ArchiveContext.UseArchivedConnection);
                }

                // With no extra columns, all columns are fetched; otherwise only type and ID
                // columns plus the listed extras.
                if (String.IsNullOrEmpty(additionalColumns))
                {
                    // Asks for one row past the page as a look-ahead: with a page size of 20, 21
                    // rows are requested, and receiving 21 means another page exists.
                    req = new FragmentRequestBase(ObjectClassID, ColumnSelectOption.AllColumns, additionalColumns, maxFragmentCount + 1, startWithFragment, orderBy);
                }
                else
                {
                    req = new FragmentRequestBase(ObjectClassID, ColumnSelectOption.TypeAndID, additionalColumns, maxFragmentCount + 1, startWithFragment, orderBy);
                }

                req.RestrictToTypeIds = _restrictToTypeIds;
                req.Where = _effectiveWhereClause;

                req.Load();
            }
            catch (Exception loadFragmentListError)
            {
                // If a subscriber sets handled to true, the method returns without binding, but
                // the keyword and where fields have already changed. Otherwise the exception is
                // rethrown with its original stack.
                if (this.LoadFragmentListError != null)
                {
                    bool eatException;
                    this.LoadFragmentListError(loadFragmentListError, out eatException);
                    if (eatException)
                    {
                        return;
                    }
                }

                throw;
            }
            finally
            {
                if (useArchivedConnectionScope != null)
                {
                    useArchivedConnectionScope.Dispose();
                }
            }

            PerformanceDataController.Instance.LogData("FragmentGridStandardQuery", "Server: LoadFragmentList Complete");
            int numRows = req.DataSet.Tables[0].Rows.Count;

            // An empty result past the first page puts back the previous page index and keeps the
            // old rows bound instead of showing an empty page.
            if (numRows == 0 && startWithFragment > 1)
            {
                // User click Last on empty grid.
                // Last must not be enabled!
                this.DisplayLayout.Pager.CurrentPageIndex = this.OldPageIndex;
                return;
            }

            // With maxFragmentCount 20, getting 21 rows sets IsNextPage; 20 or fewer rows clear
            // it.
            if ((numRows > 0) && ((numRows - 1) == maxFragmentCount))
                this.IsNextPage = true;
            else
                this.IsNextPage = false;

            if ((numRows > 0) && ((numRows - 1) == maxFragmentCount))
            {
                // Drops the look-ahead row so only a full page is bound; AcceptChanges commits the
                // removal, so the table carries no row marked deleted.
                numRows--;
                req.DataSet.Tables[0].Rows.RemoveAt(req.DataSet.Tables[0].Rows.Count - 1);
                req.DataSet.Tables[0].AcceptChanges();
            }

            this.DataSource = req.DataSet.Tables[0];
            this.DataBindWithoutHirarchy();

            this._isLoaded = true;

            // TotalRows is the count of rows on this page, not the count of all matches.
            this.TotalRows = numRows;

            // While more rows exist the pager is left open-ended at Int16.MaxValue; otherwise
            // offset / page size + 1, for example 40 / 20 + 1 = 3.
            if (this.IsNextPage)
                DisplayLayout.Pager.PageCount = Int16.MaxValue;
            else
                DisplayLayout.Pager.PageCount = (startWithFragment / maxFragmentCount) + 1;

            isFragmentListLoaded = true;

            // When the page holds more rows than overflowRows, select-all for the current page
            // switches from client-side to server-side.
            if (overflowRows < numRows && SelectAllMode == SelectMode.ClientCurrentPage)
                SelectAllMode = SelectMode.ServerCurrentPage;

            this.Bands[0].Key = "Fragments";
        }

        /// <summary>
        /// Builds an OR group of prefix LIKE tests over every String attribute of the class and
        /// returns null when the class has none. Single quotes are doubled, so "O'Neil" becomes
        /// 'O''Neil%'. The result ends with ") ", which the display-expression step later searches
        /// for.
        /// </summary>
        private string BuildKeywordLikeClause(string searchKeyword, Guid objClassID)
        {
            string whereClause = null;

            // check for single quotes in search string

            searchKeyword = searchKeyword.Replace("'", "''"); // escape single quote

            bool isFirstAttribute = true;

            foreach (SPSReaderAttribute attrClassDef in SPSDataEngineSchemaReader.ClassAttributeCollection(objClassID))
            {
                if (attrClassDef.AttributeValueType != AttributeValueTypes.String)
                {
                    // skip non string attribute
                    continue;
                }

                if (isFirstAttribute)
                {
                    whereClause = string.Format("({0} like '{1}%'", attrClassDef.Name, searchKeyword);
                    isFirstAttribute = false;
                }
                else
                {
                    whereClause += (string.Format(" or {0} like '{1}%'", attrClassDef.Name, searchKeyword));
                }
            }

            if (whereClause != null)
                whereClause += ") ";

            return (whereClause);
        }

        /// <summary>
        /// Paging and sorting in the base grid call back here; the stored keyword and raw where
        /// clause are reused, with no extra columns and no display-expression search.
        /// </summary>
        protected override void OnLoadFragmentList(int pageSize, int fristFragmentOffset, string[] sortedBaseColumnNames)
        {
            LoadFragmentList(ObjectClassID, this.Keywrd, this.WhereCls, pageSize, fristFragmentOffset, sortedBaseColumnNames);
        }

        /// <summary>
        /// Keys each row by its data key string, which the single-selection path looks up with
        /// Rows.FromKey. It also localizes DateTime cells, formats "__CC" companion columns and
        /// syncs the checkbox from SelectedRows.
        /// </summary>
        protected override void OnInitRow(RowEventArgs e)
        {
            base.OnInitRow(e);

            UltraGridRow row = e.Row;
            row.Key = row.DataKey.ToString();

            // check each cell for DateTime columns and convert it to local time
            foreach (UltraGridColumn column in this.Columns)
            {
                // For non-empty DateTime cells, a Format ending in "_UTC_" (any case) keeps the
                // cell's own GetText rendering; any other format converts the UTC value to local
                // time before formatting.
                if (String.Compare(column.DataType, "System.DateTime") == 0 &&
                   !String.IsNullOrEmpty(row.Cells.FromKey(column.Key).Text))
                {
                    if (!String.IsNullOrEmpty(column.Format) && column.Format.ToUpper().EndsWith("_UTC_"))
                    {
                        row.Cells.FromKey(column.Key).Text = row.Cells.FromKey(column.Key).GetText();
                    }
                    else
                    {
                        row.Cells.FromKey(column.Key).Text = ConvertHelper.UTCtoLocalTime((DateTime)row.Cells.FromKey(column.Key).Value).ToString(column.Format);
                    }
                }
                // A column with a "<key>__CC" companion is switched to string so it can hold
                // formatted text. Its decimal value is formatted with the column Format after
                // "&mask" is replaced by the companion cell's text: Format "N&mask", companion "2"
                // and value "3.14159" give "3.14".
                if (this.Columns.FromKey($"{column.Key}__CC") != null)
                {
                    var correctionColumn = row.Cells.FromKey($"{column.Key}__CC");
                    var valueColumn = row.Cells.FromKey(column.Key);

                    if (column.DataType != "System.String")
                    {
                        column.DataType = "System.String";
                    }
                    if (correctionColumn != null && valueColumn != null && valueColumn.Value != null)
                    {
                        if (Decimal.TryParse(valueColumn.Text, out decimal value))
                        {
                            valueColumn.Value = value.ToString(column.Format.Replace("&mask", correctionColumn.Text));
                        }
                    }
                }

            }

            // Rows whose Guid ID is in SelectedRows are checked, and any other row is unchecked.
            // An entry stored with a null value is filled with the IDs, an empty caption and a
            // null state.
            if (row.Cells.FromKey("Selected") != null)
            {
                object recordKey = row.Cells.FromKey("ID").Value;
                if (recordKey is Guid && SelectedRows.Contains(recordKey))
                {
                    object selRecord = SelectedRows[recordKey];
                    if (selRecord == null)
                    {
                        SelectedRows[recordKey] = new SelectedObjectInfo(
                            (Guid)recordKey,
                            (Guid)row.Cells.FromKey("Expression-ObjectID").Value,
                            (Guid)row.Cells.FromKey("Expression-TypeID").Value,
                            string.Empty,
                            null);
                    }
                    row.Cells.FromKey("Selected").Value = "true";
                }
                else
                    row.Cells.FromKey("Selected").Value = "false";
            }
        }

        // do not change grouped col cell UTC value to local (groupbyrow is ok)
        protected override void GroupRowUtcTimeToLocal(GroupByRow groupByRow) { }
        /// <summary>
        /// Empty overrides: DateTime cells are converted only in OnInitRow.
        /// </summary>
        protected override void CellUtcTimeToLocal(UltraGridCell groupByRow) { }


        /// <summary>
        /// Counts with the effective clause and type restriction from the last load; before any
        /// load, the clause is still null.
        /// </summary>
        protected override int CalculateCount()
        {
            return (GetRecordCount(this.ObjectClassID, _effectiveWhereClause, _restrictToTypeIds));
        }

        protected override string GetTitle()
        {
            string title = SPSDataEngineSchemaReader.ClassGetCultureInfo(ObjectClassID);
            return title;
        }

        /// <summary>
        /// Runs a COUNT(base.*) query with security and type-ID helper columns suppressed, and
        /// reads the "Result" column of the first row as an int.
        /// </summary>
        private int GetRecordCount(Guid classID, String asqlExpression, Guid[] restrictToTypeIds)
        {
            FragmentRequestBase fragmentReq =
                new FragmentRequestBase(classID, ColumnSelectOption.CountBaseColumn, "COUNT(base.*) as Result");
            fragmentReq.SuppressSecurityColumns = true;
            fragmentReq.SuppressTypeIDHelperColumn = true;
            fragmentReq.RestrictToTypeIds = restrictToTypeIds;
            fragmentReq.Where = asqlExpression;
            fragmentReq.Load();
            return (int)fragmentReq.DataSet.Tables[0].Rows[0]["Result"];
        }

        /// <summary>
        /// The data context gets the caller's raw where clause, not the merged effective clause,
        /// before the base class fills in the rest.
        /// </summary>
        protected override void FillDataContext()
        {
            context.WhereClause = WhereClause;
            base.FillDataContext();
        }

        /// <summary>
        /// RegisterRequiresControlState is needed for the control-state overrides to run at all.
        /// The four handlers are attached before base.OnInit runs.
        /// </summary>
        protected override void OnInit(System.EventArgs e)
        {
            // Register this control for persisting state
            Page.RegisterRequiresControlState(this);

            this.DeleteRowBatch += new DeleteRowBatchEventHandler(FragmentGridStandardQuery_DeleteRowBatch);
            this.UpdateCellBatch += new UpdateCellBatchEventHandler(FragmentGridStandardQuery_UpdateCellBatch);
            this.FillSelectAllRows += new FillSelectAllRowsEventHandler(FragmentGridStandardQuery_FillSelectAll);
            this.FillSelectAllRowsCurrentPage += new FillSelectAllRowsCurrentPageEventHandler(FragmentGridStandardQuery_FillSelectAllRowsCurrentPage);
            base.OnInit(e);
        }

        /// <summary>
        /// Reloads when nothing has loaded yet and AutoLoad is on, or when a delete or select-all
        /// has flagged a refresh; &amp;&amp; binds tighter than ||.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // The data is not already loaded, although it should (due to the not loaded lazy load initialization)...lets see
            if (!this.isFragmentListLoaded && this.AutoLoad || this._needRefreshData)
                ReloadFragmentList();

            // Single selection forces single-row and single-column selection types and shows row
            // selectors unless HideRowSelector is true.
            if (SingleSelection)
            {
                DisplayLayout.SelectTypeRowDefault = SelectType.Single;
                // Activate row selector only
                DisplayLayout.SelectTypeColDefault = SelectType.Single;
                if (!this.HideRowSelector)
                {
                    DisplayLayout.RowSelectorsDefault = RowSelectors.Yes;
                }
            }

            // Registers the double-click script file and a global "<ClientScriptID>_EnableRefresh"
            // variable holding "True" or "False", then sets the client double-click handler name.
            if (EnableOpenDataDialogOnDblclk)
            {
                ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/FragmentGridStandardQuery.js", false);
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "EnableRefresh_" + ClientID,
                    String.Format("<script lang=\"jscript\">var {0}_EnableRefresh = \"{1}\";</script>", ClientScriptID, EnableRefreshAfterUpdateData));

                DisplayLayout.ClientSideEvents.DblClickHandler = DblClickHandler;
            }

            // Always emits "<ClientScriptID>_ClassID" for client script. The registration key
            // includes ClientID, so each grid on a page registers its own block.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SPSClassID_" + ClientID,
                String.Format("<script lang=\"jscript\">var {0}_ClassID = \"{1}\";</script>", ClientScriptID, ObjectClassID.ToString()));

            base.OnPreRender(e);
        }
    }
}
