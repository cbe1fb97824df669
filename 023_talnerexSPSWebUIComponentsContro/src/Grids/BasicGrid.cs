using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Infragistics.WebUI.UltraWebGrid;

namespace talnerex.SPS.WebUI.Components.Controls.Grids
{
    /// <summary>
    /// Base grid of the web UI: the grid's sort, group, column-move and paging requests as overridable
    /// hooks, the selected objects, the total row count (for custom paging), printing and export.
    /// </summary>
    public class BasicGrid : UltraWebGrid
    {
        private GuidToSelectedObjectInfoHashtable _selectedRows;

        /// <summary>Builds the client href of a pager link for a page number; null renders the default pager.</summary>
        public Func<int, string> GetClientPagingPattern { get; set; }

        /// <summary>Selected objects by object id.</summary>
        public GuidToSelectedObjectInfoHashtable SelectedRows
        {
            get
            {
                if (_selectedRows == null)
                    _selectedRows = ViewState["SelectedRows"] as GuidToSelectedObjectInfoHashtable ?? new GuidToSelectedObjectInfoHashtable();
                return _selectedRows;
            }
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

        /// <summary>Exports the grid's data; returns the url of the export, or null when there is none.</summary>
        protected virtual string RunExportToExcel()
        {
            return null;
        }

        protected override object SaveViewState()
        {
            if (_selectedRows != null)
                ViewState["SelectedRows"] = _selectedRows;
            return base.SaveViewState();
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
