/*
 * Shows and edits the fragment rows of one multi-fragment class that belong to the bound
 * container's object. OnLoadFragmentList picks the source of the rows. While the object is stored
 * and unchanged, an ASQL request loads its fragments, filtered by WhereClause and the object's ID.
 * Once ReloadGridFromObject is set, or for a new object, the rows come from the object's own
 * DataTable through a DataView filtered by DisplayWhereClause. Deleted rows and edited cells are
 * written into that table and set ReloadGridFromObject, so later loads show the changed rows.
 * Settings live in ViewState so they survive postbacks, and OnPreRender reloads the list and
 * registers one exclude script per relation column.
 */
using System;
using System.Data;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// Grid of the fragments of the multi-fragment class SpsClass that the container's object holds.
    /// It shows them as stored (WhereClause, ASQL) until the dialog changes the object; from then on
    /// (ReloadGridFromObject) it shows the object's own rows (DisplayWhereClause, a row filter). Edits and
    /// deletions in the grid go into the object.
    /// </summary>
    public class SpsMultiFragmentGrid : FragmentGrid
    {
        /// <summary>
        /// Held only in this field, not in ViewState, so its entries last for the current request;
        /// OnPreRender reads one entry per relation column.
        /// </summary>
        private readonly ColumnOptionsCollection _columnOptions = new ColumnOptionsCollection();
        /// <summary>
        /// Keeps BuildColumns to a single run per control instance, since OnLoadFragmentList can
        /// run on every reload.
        /// </summary>
        private bool _columnsBuilt;

        /// <summary>Raised after the rows are bound again.</summary>
        public event EventHandler Reloaded;

        public SpsMultiFragmentGrid()
        {
            // Rows are keyed by their ID column; OnInitRow copies this key to the row, and the
            // delete and update handlers pass it to Rows.Find on the object's table, which needs
            // that table to have a primary key.
            Bands.FromKey("Fragments").DataKeyField = "ID";
            // Paging is off because every matching row is bound at once and TotalRows is the full
            // count.
            DisplayLayout.Pager.AllowPaging = false;
        }

        public string SpsClass
        {
            get { return (ViewState["SpsClass"] as string) ?? string.Empty; }
            set { ViewState["SpsClass"] = value; }
        }

        public Guid spsClassID
        {
            // Empty when no class is set, which skips the lookup; otherwise the schema reader
            // resolves the name on every read.
            get { return SpsClass.Length == 0 ? Guid.Empty : SPSDataEngineSchemaReader.ClassGetIDFromName(SpsClass); }
        }

        public string GridLayout
        {
            get { return ViewState["GridLayout"] as string; }
            set { ViewState["GridLayout"] = value; }
        }

        /// <summary>ASQL condition on the stored fragments.</summary>
        public string WhereClause
        {
            get { return ViewState["WhereClause"] as string; }
            set { ViewState["WhereClause"] = value; }
        }

        /// <summary>Row filter on the object's fragments.</summary>
        public string DisplayWhereClause
        {
            get { return ViewState["DisplayWhereClause"] as string; }
            set { ViewState["DisplayWhereClause"] = value; }
        }

        public bool ReadOnly
        {
            // An unset value reads as false.
            get { return ViewState["ReadOnly"] is bool && (bool)ViewState["ReadOnly"]; }
            set { ViewState["ReadOnly"] = value; }
        }

        public SpsMultiFragmentGridRelationEditMode RelationEditMode
        {
            // Falls back to SameClass, the enum's only value, when nothing is stored.
            get { return ViewState["RelationEditMode"] is SpsMultiFragmentGridRelationEditMode ? (SpsMultiFragmentGridRelationEditMode)ViewState["RelationEditMode"] : SpsMultiFragmentGridRelationEditMode.SameClass; }
            set { ViewState["RelationEditMode"] = value; }
        }

        /// <summary>Options of the relation columns: which objects the browse dialog offers for a cell.</summary>
        public ColumnOptionsCollection ColumnOptions
        {
            get { return _columnOptions; }
        }

        /// <summary>Show the object's own rows (set once the dialog has changed them); kept for the dialog's requests.</summary>
        public bool ReloadGridFromObject
        {
            // Defaults to false, so an existing object that is freshly loaded shows its stored
            // fragments.
            get { return ViewState["ReloadGridFromObject"] is bool && (bool)ViewState["ReloadGridFromObject"]; }
            set { ViewState["ReloadGridFromObject"] = value; }
        }

        public SPSObject DataObject
        {
            get
            {
                // Null outside a bound container; the load and edit handlers then do nothing.
                ISPSBoundControlsContainer container = SPSBoundControlsContainerHelper.GetContainer(this);
                return container == null ? null : container.SpsObject;
            }
        }

        public ISessionDataContainer SessionManager
        {
            get { return SPSSessionDataContainerHelper.GetContainer(this); }
        }

        private DataTable ObjectTable
        {
            // Table named after SpsClass in the object's data set, or null if the object holds
            // none; it dereferences DataObject, so callers check that for null first.
            get { return DataObject.ObjectDataSet.Tables[SpsClass]; }
        }

        private void BuildColumns()
        {
            if (_columnsBuilt)
                return;
            _columnsBuilt = true;
            // A named grid layout wins; otherwise the columns come from the class itself.
            if (!string.IsNullOrEmpty(GridLayout))
                AddColumnsByGridLayout(GridLayout);
            else
                AddColumnsOfClass(spsClassID);
        }

        /// <summary>
        /// pageSize and fristFragmentOffset go unused, since both branches load every matching row.
        /// </summary>
        protected override void OnLoadFragmentList(int pageSize, int fristFragmentOffset, string[] sortBaseColumns)
        {
            SPSObject dataObject = DataObject;
            if (dataObject == null || SpsClass.Length == 0)
                return;
            BuildColumns();
            // A new object has nothing stored yet, so its own rows are the only source.
            if (ReloadGridFromObject || dataObject.IsNew)
            {
                DataTable table = ObjectTable;
                // With no table the view is empty; otherwise only current rows pass, so rows
                // marked deleted drop out. Example: after one of three rows is deleted, view.Count
                // and TotalRows are 2.
                DataView view = table == null ? new DataView() : new DataView(table, DisplayWhereClause, null, DataViewRowState.CurrentRows);
                DataSource = view;
                TotalRows = view.Count;
            }
            else
            {
                // Example: with WhereClause "A = 1" the request condition becomes "(A = 1) AND
                // [Expression-ObjectID] = '<object id>'".
                string where = string.Format("[Expression-ObjectID] = '{0}'", dataObject.ObjectID);
                if (!string.IsNullOrEmpty(WhereClause))
                    where = string.Format("({0}) AND {1}", WhereClause, where);
                // Sort columns from the caller win; otherwise DefaultOrderByAttribute, or ID,
                // ascending, given as a column-and-direction pair.
                string[] orderBy = sortBaseColumns != null && sortBaseColumns.Length > 0 ? sortBaseColumns : new[] { DefaultOrderByAttribute ?? "ID", "ASC" };
                FragmentRequestBase request = new FragmentRequestBase(spsClassID, ColumnSelectOption.TypeAndID, CalculateAdditionalColumns(), 0, 0, orderBy);
                request.Where = where;
                request.Load();
                DataSource = request.DataSet.Tables[0];
                TotalRows = request.DataSet.Tables[0].Rows.Count;
            }
            DataBindWithoutHirarchy();
            isFragmentListLoaded = true;
            // Restores the band key "Fragments" that the constructor looked the band up by.
            Bands[0].Key = "Fragments";
            // Raised after every bind, when DataSource and TotalRows already hold the new rows.
            if (Reloaded != null)
                Reloaded(this, EventArgs.Empty);
        }

        protected override void OnInitRow(RowEventArgs e)
        {
            base.OnInitRow(e);
            // The row key becomes the fragment ID as a string, matching the DataKeyField set in
            // the constructor.
            if (e.Row.DataKey != null)
                e.Row.Key = e.Row.DataKey.ToString();
        }

        /// <summary>A deleted row leaves the object unless a handler cancels it.</summary>
        protected override void OnDeleteRowBatch(RowEventArgs e)
        {
            base.OnDeleteRowBatch(e);
            // Nothing leaves the object if a base handler cancelled, if the grid is read-only, or
            // if there is no object or class table.
            if (e.Cancel || ReadOnly || DataObject == null || ObjectTable == null)
                return;
            // A key with no matching row is skipped, but ReloadGridFromObject is still set.
            DataRow row = ObjectTable.Rows.Find(e.Row.DataKey);
            if (row != null)
                row.Delete();
            // From now on the grid shows the object's rows, so the deletion stays visible on later
            // loads.
            ReloadGridFromObject = true;
        }

        /// <summary>An edited cell of one of the class's own attributes is written into the object's fragment.</summary>
        protected override void OnUpdateCellBatch(CellEventArgs e)
        {
            base.OnUpdateCellBatch(e);
            UltraGridColumn column = e.Cell.Column;
            // Only columns that map to a column of the object's table are written; layout columns
            // with no BaseColumnName, or with a name the table lacks, are ignored.
            if (e.Cancel || ReadOnly || DataObject == null || ObjectTable == null || column == null || string.IsNullOrEmpty(column.BaseColumnName)
                || !ObjectTable.Columns.Contains(column.BaseColumnName))
                return;
            DataRow row = ObjectTable.Rows.Find(e.Cell.Row.DataKey);
            if (row == null)
                return;
            DataColumn target = ObjectTable.Columns[column.BaseColumnName];
            object value = e.Cell.Value;
            // Null, or an empty string for a non-string column, becomes DBNull. Guid columns parse
            // the value's text and other columns go through Convert.ChangeType. Example: "" for an
            // int column stores DBNull and "42" stores 42; a malformed Guid text throws
            // FormatException.
            row[target] = value == null || (value is string && ((string)value).Length == 0 && target.DataType != typeof(string))
                ? DBNull.Value
                : target.DataType == typeof(Guid) ? new Guid(value.ToString()) : Convert.ChangeType(value, target.DataType);
            ReloadGridFromObject = true;
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Reloads before rendering, after this postback's handlers, so rows changed by the
            // batch handlers are the ones rendered.
            ReloadFragmentList();
            // Read-only also blocks cell edits in the browser, on top of the ReadOnly checks in
            // the batch handlers.
            if (ReadOnly)
                DisplayLayout.AllowUpdateDefault = AllowUpdate.No;
            SPSObject dataObject = DataObject;
            if (dataObject != null && Page != null)
            {
                // the browse dialog of a relation column offers the objects its column options allow
                foreach (ColumnOptions options in ColumnOptions)
                {
                    // An option naming a column that is not an attribute of SpsClass is skipped.
                    SPSReaderAttribute attribute = SPSDataEngineSchemaReader.ClassGetReaderAttribute(SpsClass, options.ColumnName);
                    if (attribute == null)
                        continue;
                    WhereExcludeBuilder builder = new WhereExcludeBuilder(dataObject.ObjectID, attribute, options);
                    builder.BuildExcludeExpression();
                    // One variable per column, named
                    // <ClientScriptID>_<column>_WhereExcludeExpression, registered under a key
                    // holding ClientID and column. Double quotes are escaped so the expression
                    // fits the script's string literal.
                    Page.ClientScript.RegisterClientScriptBlock(GetType(), "MultiFragmentGridWhereExclude_" + ClientID + "_" + options.ColumnName,
                        string.Format("<script>var {0}_{1}_WhereExcludeExpression = \"{2}\";</script>", ClientScriptID, options.ColumnName, builder.WhereExcludeExpression.Replace("\"", "\\\"")));
                }
            }
            // The base pre-render runs last, after the reload and the layout change.
            base.OnPreRender(e);
        }
    }
}
