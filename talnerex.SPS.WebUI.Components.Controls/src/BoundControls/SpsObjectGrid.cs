/*
 * Lists, in a pageable grid, the referenced-class records that a relation attribute of the
 * container's object links to. Links added or removed in the dialog but not yet saved are kept in
 * a RelationObjectsUnitOfWork, stored per ClientID in the dialog's session data container, or in a
 * field when there is none. GetLinkedRecordsWhereClause merges the stored links with that unit of
 * work into one ASQL condition for the request in OnLoadFragmentList. OnLoad binds the rows and
 * raises GridInitialized. OnPreRender binds again and can publish the opposite condition as a
 * script variable for the browse dialog.
 */
using System;
using System.Data;
using System.Web.UI;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// Handler for GridInitialized; it receives only the grid.
    /// </summary>
    public delegate void GridInitializedHandler(object sender);

    /// <summary>
    /// Grid of the records that the relation attribute SpsClass.SpsAttribute of the container's object
    /// links to. Links added or removed in the dialog and not yet saved (TemporaryRelationObjects) are
    /// shown as they will be after saving.
    /// </summary>
    public class SpsObjectGrid : FragmentGrid
    {
        /// <summary>
        /// Keeps BuildColumns to a single run per control instance across the loads in OnLoad and
        /// OnPreRender.
        /// </summary>
        private bool _columnsBuilt;
        /// <summary>
        /// Fallback unit of work when no session container is found; it lives only as long as this
        /// control instance.
        /// </summary>
        private RelationObjectsUnitOfWork _unitOfWork;

        /// <summary>Raised once the rows of the request are bound, before post back events run.</summary>
        public event GridInitializedHandler GridInitialized;

        public SpsObjectGrid()
        {
            // Rows are keyed by ID; OnInitRow copies this into the row key and checks the ID cell
            // against SelectedRows.
            Bands.FromKey("Fragments").DataKeyField = "ID";
        }

        public string SpsClass
        {
            get { return (ViewState["SpsClass"] as string) ?? string.Empty; }
            set { ViewState["SpsClass"] = value; }
        }

        public string SpsAttribute
        {
            get { return (ViewState["SpsAttribute"] as string) ?? string.Empty; }
            set { ViewState["SpsAttribute"] = value; }
        }

        public string SpsType
        {
            get { return (ViewState["SpsType"] as string) ?? string.Empty; }
            set { ViewState["SpsType"] = value; }
        }

        /// <summary>Name of the grid layout for the columns; without one the columns come from the referenced class.</summary>
        public string GridLayout
        {
            get { return ViewState["GridLayout"] as string; }
            set { ViewState["GridLayout"] = value; }
        }

        public string DisplayNameExpression
        {
            get { return ViewState["DisplayNameExpression"] as string; }
            // When set, BuildColumns adds a display name column built from this expression instead
            // of the class default.
            set { ViewState["DisplayNameExpression"] = value; }
        }

        /// <summary>Further condition on the linked records.</summary>
        public string WhereClause
        {
            // Empty when unset, so GetLinkedRecordsWhereClause uses the link condition alone.
            get { return (ViewState["WhereClause"] as string) ?? string.Empty; }
            set { ViewState["WhereClause"] = value; }
        }

        public string SortColumn
        {
            // Used only when the caller passes no sort columns, always ascending.
            get { return ViewState["SortColumn"] as string; }
            set { ViewState["SortColumn"] = value; }
        }

        public bool ReadOnly
        {
            get { return ViewState["ReadOnly"] is bool && (bool)ViewState["ReadOnly"]; }
            set { ViewState["ReadOnly"] = value; }
        }

        public bool AutoGenerateClassColumns
        {
            get { return ViewState["AutoGenerateClassColumns"] is bool && (bool)ViewState["AutoGenerateClassColumns"]; }
            set { ViewState["AutoGenerateClassColumns"] = value; }
        }

        /// <summary>A double click on a row opens the linked object.</summary>
        public bool AllowNavigation
        {
            get { return ViewState["AllowNavigation"] is bool && (bool)ViewState["AllowNavigation"]; }
            set { ViewState["AllowNavigation"] = value; }
        }

        /// <summary>The browse dialog leaves out the records already linked (script variable _WhereExcludeExpression).</summary>
        public bool EnableWhereExcludeExpression
        {
            get { return ViewState["EnableWhereExcludeExpression"] is bool && (bool)ViewState["EnableWhereExcludeExpression"]; }
            set { ViewState["EnableWhereExcludeExpression"] = value; }
        }

        /// <summary>1-based index of the fragment of SpsClass in the object that holds the links.</summary>
        public int DataIndex
        {
            // An unset value reads as 1.
            get { return ViewState["DataIndex"] is int ? (int)ViewState["DataIndex"] : 1; }
            set { ViewState["DataIndex"] = value; }
        }

        public SPSObject DataObject
        {
            get
            {
                // Null outside a bound container, which makes IsValid false so nothing loads or
                // renders.
                ISPSBoundControlsContainer container = SPSBoundControlsContainerHelper.GetContainer(this);
                return container == null ? null : container.SpsObject;
            }
        }

        private SPSReaderAttribute Attribute
        {
            get
            {
                // No schema lookup while class or attribute is unset; the null then empties
                // ReferencedClassID and makes IsValid false.
                if (SpsClass.Length == 0 || SpsAttribute.Length == 0)
                    return null;
                return SPSDataEngineSchemaReader.ClassGetReaderAttribute(SpsClass, SpsAttribute);
            }
        }

        public Guid ReferencedClassID
        {
            get
            {
                SPSReaderAttribute attribute = Attribute;
                return attribute == null ? Guid.Empty : attribute.ReferencedClassID;
            }
        }

        public bool IsValid
        {
            // Load and render check this. GetLinkedRecordsWhereClause dereferences Attribute and
            // DataObject without a check, so its callers need it to be true.
            get { return DataObject != null && ReferencedClassID != Guid.Empty; }
        }

        /// <summary>Links added and removed since the object was loaded; kept in the dialog's session (outside a dialog: for the request).</summary>
        public RelationObjectsUnitOfWork TemporaryRelationObjects
        {
            get
            {
                ISessionDataContainer session = SPSSessionDataContainerHelper.GetContainer(this);
                // Without a session container the per-instance object is returned, so pending
                // links last only for this request.
                if (session == null)
                    return _unitOfWork ?? (_unitOfWork = new RelationObjectsUnitOfWork());
                // Keyed by ClientID so that several grids in one dialog keep separate pending
                // links.
                string key = "RelationObjectsUnitOfWork_" + ClientID;
                RelationObjectsUnitOfWork unitOfWork = session.GetSessionData<RelationObjectsUnitOfWork>(key);
                if (unitOfWork == null)
                {
                    // Created and stored on first use, so later reads under the same key find it.
                    unitOfWork = new RelationObjectsUnitOfWork();
                    session.SetSessionData(key, unitOfWork);
                }
                return unitOfWork;
            }
        }

        /// <summary>Unselects every row.</summary>
        public void Clear()
        {
            // Clears the selection and resets every Selected cell to the string "false", the form
            // that OnInitRow writes.
            SelectedRows.Clear();
            foreach (UltraGridRow row in Rows)
            {
                UltraGridCell cell = row.Cells.FromKey("Selected");
                if (cell != null)
                    cell.Value = "false";
            }
        }

        /// <summary>
        /// Condition on the referenced class: the records linked in the database without the removed
        /// ones, or the added ones.
        /// </summary>
        public string GetLinkedRecordsWhereClause()
        {
            SPSReaderAttribute attribute = Attribute;
            RelationObjectsUnitOfWork unitOfWork = TemporaryRelationObjects;
            // IDs of referenced records whose back-reference attribute points at this object. The
            // deleted-links text from the unit of work goes inside the subquery condition and the
            // added-links text after the subquery. Example for class Contract, attribute Owner:
            // "(ID IN SUBQUERY(Contract AS rc, rc.ID, rc.Owner.[Expression-ObjectID] =
            // '<id>'<deleted>)<added>)".
            string linked = string.Format("(ID IN SUBQUERY({0} AS rc, rc.ID, rc.{1}.[Expression-ObjectID] = '{2}'{3}){4})",
                attribute.ReferencedClassName, attribute.ReferencedAttributeName, DataObject.ObjectID,
                unitOfWork.GetDeletedASQLExpression(), unitOfWork.GetAddedASQLInExpression(attribute.ReferencedClassName));
            // WhereClause is placed in parentheses before the AND, so an OR inside it cannot widen
            // the link condition.
            return string.IsNullOrEmpty(WhereClause) ? linked : string.Format("({0}) AND {1}", WhereClause, linked);
        }

        private void BuildColumns()
        {
            if (_columnsBuilt)
                return;
            _columnsBuilt = true;
            // The columns come from a named layout, from all columns of the referenced class, or
            // else only ObjClassID is set.
            if (!string.IsNullOrEmpty(GridLayout))
                AddColumnsByGridLayout(GridLayout);
            else if (AutoGenerateClassColumns)
                AddColumnsOfClass(ReferencedClassID);
            else
                ObjClassID = ReferencedClassID;
            // An explicit expression always adds a display name column. With no expression, a
            // default one by class is added only when neither a layout nor generated columns fill
            // the grid.
            if (!string.IsNullOrEmpty(DisplayNameExpression))
                AddDisplayNameColumn(DisplayNameExpression, DisplayNameColumnHidden);
            else if (string.IsNullOrEmpty(GridLayout) && !AutoGenerateClassColumns)
                AddDisplayNameColumn(ReferencedClassID, DisplayNameColumnHidden);
        }

        protected override void OnLoadFragmentList(int pageSize, int fristFragmentOffset, string[] sortBaseColumns)
        {
            if (!IsValid)
                return;
            BuildColumns();
            string[] orderBy = sortBaseColumns;
            // The sort falls back to SortColumn, then DefaultOrderByAttribute, then ID, ascending.
            if (orderBy == null || orderBy.Length == 0)
                orderBy = new[] { SortColumn ?? DefaultOrderByAttribute ?? "ID", "ASC" };
            // Asks for one row more than a page to learn whether another page exists; print view
            // passes count 0 and offset 0. Example: pageSize 20 asks for 21 rows.
            int count = PrintView ? 0 : pageSize + 1;

            FragmentRequestBase request = new FragmentRequestBase(ReferencedClassID, ColumnSelectOption.TypeAndID, CalculateAdditionalColumns(), count, PrintView ? 0 : fristFragmentOffset, orderBy);
            request.Where = GetLinkedRecordsWhereClause();
            request.Load();

            DataTable table = request.DataSet.Tables[0];
            // Example: 21 rows back for pageSize 20 sets IsNextPage, and the 21st row is dropped
            // so only 20 are bound.
            IsNextPage = !PrintView && table.Rows.Count > pageSize;
            if (IsNextPage)
            {
                table.Rows.RemoveAt(table.Rows.Count - 1);
                // Commits the removal so the bound table carries no pending change.
                table.AcceptChanges();
            }
            DataSource = table;
            DataBindWithoutHirarchy();
            // Counts only the rows of this page, not all linked records.
            TotalRows = table.Rows.Count;
            // While a next page exists, short.MaxValue keeps the pager offering more; otherwise
            // the count is the current page number. Example: offset 40 and pageSize 20 give
            // 40/20+1 = 3. Math.Max avoids dividing by zero when pageSize is 0.
            DisplayLayout.Pager.PageCount = IsNextPage ? short.MaxValue : fristFragmentOffset / Math.Max(pageSize, 1) + 1;
            isFragmentListLoaded = true;
            Bands[0].Key = "Fragments";
        }

        protected override void OnInitRow(RowEventArgs e)
        {
            base.OnInitRow(e);
            if (e.Row.DataKey != null)
                e.Row.Key = e.Row.DataKey.ToString();
            UltraGridCell selected = e.Row.Cells.FromKey("Selected");
            if (selected != null)
                selected.Value = SelectedRows.Contains(e.Row.Cells.FromKey("ID").Value) ? "true" : "false";
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!IsValid)
                return;
            // Binding at load means GridInitialized handlers and the later postback events see the
            // rows.
            ReloadFragmentList();
            if (GridInitialized != null)
                GridInitialized(this);
        }

        protected override void OnPreRender(EventArgs e)
        {
            if (IsValid)
            {
                // Bound again so that links changed by this request's events show up in the
                // rendered rows.
                ReloadFragmentList();
                // Read-only locks only the Selected column against edits.
                Columns.FromKey("Selected").AllowUpdate = ReadOnly ? AllowUpdate.No : AllowUpdate.Yes;
                // A double click calls the client function FragmentGrid_OnRowDblClick.
                if (AllowNavigation)
                    DisplayLayout.ClientSideEvents.DblClickHandler = "FragmentGrid_OnRowDblClick";
                if (EnableWhereExcludeExpression && Page != null)
                {
                    SPSReaderAttribute attribute = Attribute;
                    RelationObjectsUnitOfWork unitOfWork = TemporaryRelationObjects;
                    // The linked-records subquery negated, with GetAddedASQLExpression in place of
                    // the In variant, so the browse dialog leaves out records that are linked once
                    // the pending changes count.
                    string exclude = string.Format("ID NOT IN SUBQUERY({0} AS rc, rc.ID, rc.{1}.[Expression-ObjectID] = '{2}'{3}){4}",
                        attribute.ReferencedClassName, attribute.ReferencedAttributeName, DataObject.ObjectID,
                        unitOfWork.GetDeletedASQLExpression(), unitOfWork.GetAddedASQLExpression(attribute.ReferencedClassName));
                    // Registered once per grid under a ClientID key; double quotes are escaped for
                    // the script's string literal.
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsObjectGridWhereExclude_" + ClientID,
                        string.Format("<script>var {0}_WhereExcludeExpression = \"{1}\";</script>", ClientScriptID, exclude.Replace("\"", "\\\"")));
                }
            }
            // The base pre-render runs after the reload and the column and event settings.
            base.OnPreRender(e);
        }
    }
}
