using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.BizLayer.Client.Tasks;

namespace talnerex.SPS.WebUI.Components.Controls.Grids
{
    /// <summary>What the grid's "select all" check box selects.</summary>
    public enum SelectMode
    {
        /// <summary>No "select all".</summary>
        None,
        /// <summary>The check box is linked to the row check boxes on the client; the server is not asked.</summary>
        Linked,
        /// <summary>The client selects the rows of the current page.</summary>
        ClientCurrentPage,
        /// <summary>The server selects the rows of the current page (FillSelectAllRowsCurrentPage).</summary>
        ServerCurrentPage,
        /// <summary>The server selects all rows of the query (FillSelectAllRows).</summary>
        Server
    }

    public delegate void FillSelectAllRowsEventHandler(object sender, bool selectValue);

    public delegate void FillSelectAllRowsCurrentPageEventHandler(object sender, bool selectValue);

    /// <summary>
    /// Base grid of the web UI: the grid's sort, group, column-move and paging requests as overridable
    /// hooks, the selected objects, the total row count (for custom paging), printing and export.
    /// </summary>
    public class BasicGrid : UltraWebGrid
    {
        private RecordCollection _selectedRows;

        /// <summary>Builds the client href of a pager link for a page number; null renders the default pager.</summary>
        public Func<int, string> GetClientPagingPattern { get; set; }

        /// <summary>Selected rows by row key (object id); the values are the rows' SelectedObjectInfo or the grid's own row data.</summary>
        public RecordCollection SelectedRows
        {
            get { return _selectedRows ?? (_selectedRows = new RecordCollection()); }
            set { _selectedRows = value; }
        }

        /// <summary>Count of all rows of the query (not only the page shown).</summary>
        public int TotalRows
        {
            get { return ViewState["TotalRows"] is int ? (int)ViewState["TotalRows"] : CalculateCount(); }
            set { ViewState["TotalRows"] = value; }
        }

        /// <summary>Id under which the client script addresses the grid.</summary>
        public string ClientScriptID => ClientID;

        public bool SelectAllEnable
        {
            get { return !(ViewState["SelectAllEnable"] is bool) || (bool)ViewState["SelectAllEnable"]; }
            set { ViewState["SelectAllEnable"] = value; }
        }

        /// <summary>State of the "select all" check box.</summary>
        public bool SelectAllStatus
        {
            get { return ViewState["SelectAllStatus"] is bool && (bool)ViewState["SelectAllStatus"]; }
            set { ViewState["SelectAllStatus"] = value; }
        }

        /// <summary>The grid renders for printing (all rows, no pager or client behaviour).</summary>
        public bool PrintView { get; set; }

        /// <summary>Rows of a page the client still selects itself; on more, a page's "select all" goes to the server.</summary>
        protected int overflowRows = 100;

        public SelectMode SelectAllMode
        {
            get { return ViewState["SelectAllMode"] is SelectMode ? (SelectMode)ViewState["SelectAllMode"] : SelectMode.Server; }
            set { ViewState["SelectAllMode"] = value; }
        }

        /// <summary>Raised when "select all" (or "select none") asks for all rows of the query.</summary>
        public event FillSelectAllRowsEventHandler FillSelectAllRows;

        /// <summary>Raised when "select all" (or "select none") asks for the rows of the current page.</summary>
        public event FillSelectAllRowsCurrentPageEventHandler FillSelectAllRowsCurrentPage;

        /// <summary>Page shown before the last page change.</summary>
        public int OldPageIndex
        {
            get { return ViewState["OldPageIndex"] is int ? (int)ViewState["OldPageIndex"] : 1; }
            set { ViewState["OldPageIndex"] = value; }
        }

        /// <summary>The query has rows after the current page (grids that page without counting).</summary>
        public bool IsNextPage
        {
            get { return ViewState["IsNextPage"] is bool && (bool)ViewState["IsNextPage"]; }
            set { ViewState["IsNextPage"] = value; }
        }

        /// <summary>
        /// Post back argument "SelectAll:true" or "SelectAll:false" is the "select all" check box; in
        /// mode Server it selects all rows of the query, else the rows of the current page.
        /// </summary>
        public override void RaisePostBackEvent(string eventArgument)
        {
            const string selectAll = "SelectAll:";
            if (eventArgument == "ExportExcel")
            {
                ExportToExcel();
                return;
            }
            if (eventArgument == null || !eventArgument.StartsWith(selectAll) || SelectAllMode == SelectMode.None)
            {
                base.RaisePostBackEvent(eventArgument);
                return;
            }
            bool selectValue = bool.Parse(eventArgument.Substring(selectAll.Length));
            SelectAllStatus = selectValue;
            if (SelectAllMode == SelectMode.Server)
                FillSelectAllRows?.Invoke(this, selectValue);
            else
                FillSelectAllRowsCurrentPage?.Invoke(this, selectValue);
        }

        /// <summary>Binds the data source to the first band only; child bands are dropped.</summary>
        public void DataBindWithoutHirarchy()
        {
            while (Bands.Count > 1)
                Bands.RemoveAt(Bands.Count - 1);
            DataBind();
        }

        /// <summary>Number of pages of the query's rows (at least one).</summary>
        protected int CalculatePageCount()
        {
            int pageSize = DisplayLayout.Pager.PageSize;
            int count = CalculateCount();
            if (pageSize <= 0 || count <= 0)
                return 1;
            return (count + pageSize - 1) / pageSize;
        }

        /// <summary>Client script that opens the export a task produced; null when it gave no url.</summary>
        protected string GenerateExportToExcelScript(TaskResult taskResult)
        {
            if (taskResult == null || string.IsNullOrEmpty(taskResult.Url))
                return null;
            return string.Format("window.open('{0}','_blank');", HttpUtility.JavaScriptStringEncode(taskResult.Url));
        }

        /// <summary>Sorts by the column only (a new sort replaces the old one). Returns true to cancel.</summary>
        public virtual bool OnSortColumn(int bandNo, int columnNo)
        {
            return OnSortColumn(bandNo, columnNo, false);
        }

        /// <summary>Sorts by the column; with shift the column is added to the sorted columns. Returns true to cancel.</summary>
        public virtual bool OnSortColumn(int bandNo, int columnNo, bool shiftKey)
        {
            UltraGridBand band = Bands[bandNo];
            UltraGridColumn column = band.Columns[columnNo];
            if (!shiftKey)
                band.SortedColumns.RemoveAll(c => c != column && !c.IsGroupByColumn);
            if (!band.SortedColumns.Contains(column))
                band.SortedColumns.Add(column);
            return false;
        }

        public virtual bool OnGroupColumn(UltraGridColumn column)
        {
            column.IsGroupByColumn = true;
            return false;
        }

        public virtual bool OnUnGroupColumn(UltraGridColumn column)
        {
            column.IsGroupByColumn = false;
            return false;
        }

        /// <summary>Moves the column to the given position within its band.</summary>
        public virtual bool OnColumnMove(UltraGridColumn column, object index)
        {
            ColumnsCollection columns = column.Band != null ? column.Band.Columns : Columns;
            int position = Convert.ToInt32(index);
            columns.Remove(column);
            columns.Insert(Math.Min(Math.Max(position, 0), columns.Count), column);
            return false;
        }

        public virtual bool OnPageIndexChanged(int newPageIndex, int oldPageIndex)
        {
            return false;
        }

        protected override void OnPageIndexChanged(PageEventArgs e)
        {
            int oldPageIndex = ViewState["PageIndex"] is int ? (int)ViewState["PageIndex"] : 1;
            ViewState["PageIndex"] = e.NewPageIndex;
            if (!OnPageIndexChanged(e.NewPageIndex, oldPageIndex))
                base.OnPageIndexChanged(e);
        }

        protected override void OnInitializeRow(RowEventArgs e)
        {
            OnInitRow(e);
            base.OnInitializeRow(e);
        }

        /// <summary>Sets up a bound row: dates of group rows and cells are shown in local time.</summary>
        protected virtual void OnInitRow(RowEventArgs e)
        {
            GroupByRow groupRow = e.Row as GroupByRow;
            if (groupRow != null)
            {
                GroupRowUtcTimeToLocal(groupRow);
                return;
            }
            foreach (UltraGridCell cell in e.Row.Cells)
                CellUtcTimeToLocal(cell);
        }

        protected virtual void GroupRowUtcTimeToLocal(GroupByRow row)
        {
            foreach (UltraGridCell cell in row.Cells)
                CellUtcTimeToLocal(cell);
        }

        protected virtual void CellUtcTimeToLocal(UltraGridCell cell)
        {
            if (cell.Value is DateTime && ((DateTime)cell.Value).Kind != DateTimeKind.Local)
                cell.Value = DateTime.SpecifyKind((DateTime)cell.Value, DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>
        /// Ajax method (of the page's registered Ajax types) the client calls to count the grid's rows after
        /// the page shows, with ShowNumberAjaxMethodParams; null: the count is not shown.
        /// </summary>
        public virtual string ShowNumberAjaxMethod
        {
            get { return null; }
        }

        public Dictionary<string, object> ShowNumberAjaxMethodParams { get; } = new Dictionary<string, object>();

        /// <summary>Set by ShowNumberLoadData when the parameters suffice to count.</summary>
        public bool IsValidShowNumberData { get; set; }

        /// <summary>Fills ShowNumberAjaxMethodParams (and IsValidShowNumberData) before the page renders.</summary>
        public virtual void ShowNumberLoadData()
        {
        }

        /// <summary>Title of the grid's content (printing, export).</summary>
        protected virtual string GetTitle()
        {
            return ID;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (ShowNumberAjaxMethod == null || Page == null)
                return;
            ShowNumberLoadData();
            if (!IsValidShowNumberData)
                return;
            string args = string.Join(",", ShowNumberAjaxMethodParams.Select(p => string.Format("'{0}':'{1}'", HttpUtility.JavaScriptStringEncode(p.Key), HttpUtility.JavaScriptStringEncode(Convert.ToString(p.Value)))));
            Page.ClientScript.RegisterStartupScript(GetType(), "ShowNumber" + ClientID,
                string.Format("SPS.Grid.ShowNumber('{0}','{1}',{{{2}}});", ClientID, ShowNumberAjaxMethod, args), true);
        }

        /// <summary>Number of rows the grid holds; grids paging on the server count their query.</summary>
        protected virtual int CalculateCount()
        {
            return Rows.Count;
        }

        /// <summary>Script of an export, offered to the grid's container before the grid registers it.</summary>
        public class RunExportEventArgs : EventArgs
        {
            public RunExportEventArgs(string script)
            {
                Script = script;
            }

            public string Script { get; private set; }
        }

        /// <summary>Returns true when the handler has placed the export script itself.</summary>
        public delegate bool RunExportEventHandler(object sender, RunExportEventArgs args);

        public event RunExportEventHandler RegisterExportScript;

        /// <summary>Post back argument "ExportExcel" (the toolbar button's key): exports and opens the result.</summary>
        protected void ExportToExcel()
        {
            string script = RunExportToExcel();
            if (string.IsNullOrEmpty(script))
                return;
            if (RegisterExportScript != null && RegisterExportScript(this, new RunExportEventArgs(script)))
                return;
            if (Page != null)
                Page.ClientScript.RegisterStartupScript(GetType(), "Export" + ClientID, script, true);
        }

        /// <summary>Exports the grid's data; returns the client script that opens the export, or null when there is none.</summary>
        protected virtual string RunExportToExcel()
        {
            return null;
        }

        /// <summary>
        /// View state of eight slots: 0 the grid's own, 5 the selected rows; the other slots stay empty. Derived
        /// grids rely on slot 5 (they keep the selection in the session and append their own slots).
        /// </summary>
        protected override object SaveViewState()
        {
            object[] state = new object[8];
            state[0] = base.SaveViewState();
            state[5] = _selectedRows;
            return state;
        }

        protected override void LoadViewState(object savedState)
        {
            object[] state = savedState as object[];
            if (state == null)
            {
                base.LoadViewState(savedState);
                return;
            }
            base.LoadViewState(state[0]);
            _selectedRows = state[5] as RecordCollection;
        }

        /// <summary>HTML-encodes the text of a cell once, unless the column renders encoded already.</summary>
        public static void EnsureCellValueEncoded(UltraGridCell cell)
        {
            if (cell == null || cell.Value == null || (cell.Column != null && cell.Column.HTMLEncodeContent))
                return;
            string text = cell.Value as string;
            if (text != null)
                cell.Value = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(text));
        }
    }
}
