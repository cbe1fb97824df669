using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Menues;
using talnerex.SPS.WebUI.Components.Controls.Toolbars;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Resources;
using System.Text;
using Infragistics.WebUI.UltraWebGrid;

namespace talnerex.SPS.WebUI.Components.Controls.Search
{
    /// <summary>
    /// Control to provide use the grid with his searchpanel from the toolbar.
    /// It includes also the Search Panel (Basic and Advanced Search)
    /// </summary>
    public class SearchPanelGrid 
        : BaseUserControl
    {
        #region Protected Fields

        protected SearchPanel searchPanel;
        #endregion


        #region Protected

        protected MainToolbar tlbNewObject;
        protected NewPopupMenu newPopupMenu;

        public Controls.BoundControls.FragmentGridStandardQuery resultGrid;

        #endregion


        #region Public Properties

        public event EventHandler SearchRunEvent;

        /// <summary>
        /// Provides the access to the Create New popup menu.
        /// </summary>
        public bool EnableCreateNewObject
        {
            get { return tlbNewObject.EnableCreateNewObject; }
            set { tlbNewObject.EnableCreateNewObject = value; } 
        }
       
        /// <summary>
        /// Returns or defines if the grid should be reloaded.
        /// </summary>
        protected bool ReloadGridView { get { return (ViewState["ReloadGrid"] != null && (bool) ViewState["ReloadGrid"]); } set { ViewState["ReloadGrid"] = value;} }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Init event, hooks up the load handler.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            Load += Page_Load;
        }

        private void Page_Load(object sender, EventArgs e)
        {
            // The handler is attached on every load because event subscriptions do not survive
            // postbacks.
            searchPanel.SearchRunEvent += RunSearch_Click;
        }

        /// <summary>
        /// Method to run search.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RunSearch_Click(object sender, EventArgs e)
        {
            // A search run forces the grid to reload in OnPreRender.
            ReloadGridView = true;
            if (SearchRunEvent != null)
                SearchRunEvent(sender, e);
        }

        #endregion

        #region Control Properties

        /// <summary>
        /// Gets or sets the use or operator flag.
        /// </summary>
        public bool UseOrOperator { get { return searchPanel.UseOrOperator; } set { searchPanel.UseOrOperator = value; } }

        /// <summary>
        /// Gets or sets a new grid layoutID for the grid.
        /// </summary>
        public Guid GridLayoutID
        {
            get { return searchPanel.GridLayoutID; }
            set
            {
                searchPanel.GridLayoutID = value;
                if (value != Guid.Empty)
                {
                    // A layout belongs to one class, so setting a non-empty layout also switches
                    // the class; an empty layout keeps the current class.
                    ObjectClassID = GridLayoutManager.GetClassIDByGridLayoutBaseID(value);
                }

                // The toolbar needs the class and the combined filter without its own clause so
                // new objects match the current search.
                tlbNewObject.ClassID = ObjectClassID;
                // update where
                tlbNewObject.AdditionalExpression = GetFinalWhereClause(string.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a new objectclass ID for the grid.
        /// </summary>
        public Guid ObjectClassID
        {
            get { return searchPanel.ObjectClassID; }
            set
            {
                searchPanel.ObjectClassID = value;
                tlbNewObject.ClassID = ObjectClassID;
                tlbNewObject.AdditionalExpression = GetFinalWhereClause(string.Empty);
            }
        }

        /// <summary>
        /// Gets or sets a new objectclass name for the grid.
        /// </summary>
        public string ObjectClassName
        {
            get { return searchPanel.ObjectClassName; }
            set { searchPanel.ObjectClassName = value; }
        }

        /// <summary>
        /// Gets or sets the additional where clause.
        /// </summary>
        public string[] AdditionalWhereClause { get { return searchPanel.AdditionalWhereClause; } set { searchPanel.AdditionalWhereClause = value; } }

        /// <summary>
        /// Gets the entered conditions.
        /// </summary>
        public List<SearchAreaConditionRow> Conditions
        {
            get { return searchPanel.Conditions; }
        }

        #endregion

        #region Load Methods

        /// <summary>
        /// Loads the control by object classID.
        /// </summary>
        /// <param name="classID"></param>
        public void LoadByObjectClass(Guid classID)
        {
            // An empty class id cannot be resolved to a default layout or columns, so it is
            // rejected up front.
            if (classID == Guid.Empty)
            {
                throw new ArgumentNullException("ClassID", GetPageString("Error.ClassIDEmpty"));
            }

            // The class is set before the layout because setting the layout may derive the class
            // again from it.
            ObjectClassID = classID;

            GridLayoutID = GridLayoutManager.GetGridLayoutBaseIDDefaultByClassID(classID);

            // Columns are reset before adding so a previous class's columns are not kept.
            resultGrid.ResetColumns();
            resultGrid.AddColumnsOfClass(classID);
            ReloadGridView = true;
            IsControlLoaded = true;

        }

        /// <summary>
        /// Loads the control by object class name.
        /// </summary>
        /// <param name="className"></param>
        public void LoadByObjectClass(string className)
        {
            var classID = SPSDataEngineSchemaReader.ClassGetIDFromName(className);
            LoadByObjectClass(classID);
        }

        /// <summary>
        /// Loads the control by grid layout ID.
        /// </summary>
        /// <param name="gridLayoutID"></param>
        public void LoadByGridLayout(Guid gridLayoutID)
        {
            if (gridLayoutID == Guid.Empty)
            {
                throw new ArgumentNullException("gridLayoutID", GetPageString("Error.GridLayoutID"));
            }
            // Columns are reset before GridLayoutID is set, since that setter rebuilds the toolbar
            // filter but not the columns.
            resultGrid.ResetColumns();
            GridLayoutID = gridLayoutID;
            resultGrid.AddColumnsByGridLayout(gridLayoutID);

            ReloadGridView = true;
            IsControlLoaded = true;
        }

        /// <summary>
        /// Loads the control by grid layout name.
        /// </summary>
        /// <param name="gridLayoutName"></param>
        public void LoadByGridLayout(string gridLayoutName)
        {
            Guid gridLayoutID = GridLayoutManager.GetGridLayoutIDFromName(gridLayoutName);
            LoadByGridLayout(gridLayoutID);
        }

        #endregion

          /// <summary>
        /// Gets or sets the timestamp.
        /// When this property set, the controltype is loaded from this instance.
        /// </summary>
        public string TimeStamp { get { return searchPanel.TimeStamp; } set { searchPanel.TimeStamp = value; } }

        /// <summary>
        /// Gets or sets the unique bindingid.
        /// </summary>
        public Guid UniqueBindingId { get { return searchPanel.UniqueBindingId; } set { searchPanel.UniqueBindingId = value; } }

        /// <summary>
        /// Returns true when the control was loaded the first time.
        /// </summary>
        public bool IsControlLoaded { get { return (ViewState["IsControlLoaded"] != null && (bool)ViewState["IsControlLoaded"]); } private set {if (ViewState["IsControlLoaded"] == null || value) _firstLoad = true; ViewState["IsControlLoaded"] = value;} }

        protected override void OnPreRender(EventArgs e)
        {
            // The grid is rebuilt only after a search run, a load call or a changed toolbar where
            // clause; on other postbacks the existing rows are kept.
            if (ReloadGridView || tlbNewObject.IsWhereClauseChanged)
            {
                // The quick, state and id columns are added only after a load call, which resets
                // the columns, so reloads without a load call do not add them twice.
                if (_firstLoad)
                {
                    AddQuickColumn(resultGrid);
                    //Add hidden column for common state
                    AddStateHiddenColumn(resultGrid);

                    //Add hidden column for ObjectID
                    AddObjectIDHiddenColumn(resultGrid);
                }

                // A null where clause here means validation failed and an alert was already
                // registered.
                resultGrid.LoadFragmentList(ObjectClassID, null, GetFinalWhereClause());
                // Cleared after loading so the next postback does not query again unless something
                // sets it.
                ReloadGridView = false;
            }

            RegisterJScript();

            //Create New Context Menu Handler
            newPopupMenu.InitMenu(ObjectClassID, true, false);

            base.OnPreRender(e);
        }

        private FragmentRequestList LoadFragment(string className, string whereExpression)
        {
            FragmentRequestList requests = new FragmentRequestList();
            FragmentRequestBase fragReq = new FragmentRequestBase(className, ColumnSelectOption.All, "");
            if (!string.IsNullOrEmpty(whereExpression))
                fragReq.Where = whereExpression;
            requests.Add(fragReq);
            requests.Load();

            return requests;
        }

        /// <summary>
        /// Liefert oder setzt den additional Filter.
        /// </summary>
        public string AdditionalExpression
        {
            get { return ViewState["AdditionalExpression"] == null ? string.Empty : ViewState["AdditionalExpression"] as string; }
            set
            {
                ViewState["AdditionalExpression"] = value;
                // A changed filter always forces a grid reload.
                ReloadGridView = true;
            }
        }
        
        /// <summary>
        /// Gets the result where clause
        /// </summary>
        /// <returns></returns>
        private string GetFinalWhereClause()
        {
            return GetFinalWhereClause(tlbNewObject.GetFinalWhereClause());
        }

        /// <summary>
        /// Joins the search panel clause, AdditionalExpression and the given clause with "and",
        /// each wrapped in parentheses, skipping empty ones. For example "A" and "B" with an empty
        /// middle part give "(A) and (B)".
        /// </summary>
        private string GetFinalWhereClause(string checkingWhereClause)
        {
            StringBuilder where = new StringBuilder();

            var whereClauses = new[]
                               {
                                   //Where Clause From SearchPanel
                                   searchPanel.GetFinalWhereClause(), AdditionalExpression,
                                   //Where Clause From Quick Filter
                                   checkingWhereClause
                               };

            bool isFirst = true;
            foreach (var whereClause in whereClauses)
            {
                if (!string.IsNullOrEmpty(whereClause))
                {
                    if (isFirst)
                    {
                        where.Append(string.Format("({0})", whereClause));
                        isFirst = false;
                    }
                    else
                        where.AppendFormat(" and ({0})", whereClause);
                }
            }

            // Validation runs against the current ObjectClassID, so that must be set before the
            // clause is built.
            try
            {
                if (where.ToString() != string.Empty)
                    WhereExpressionParser.Validate(ObjectClassID, where.ToString());
            }
            catch (Exception ex)
            {
                // On an invalid clause the user gets an alert and the method returns null instead
                // of throwing, so callers must accept null.
                RegisterStartupAlert(ex);
                return null;
            }

            return where.ToString();
        }

        /// <summary>
        /// Add column states at hidden column. Need the sorting and filter of the states.
        /// </summary>
        /// <param name="grid"></param>
        private void AddStateHiddenColumn(FragmentGridStandardQuery grid)
        {
            string sort = string.Empty;
            //To show artikel state value "CommonState" else "T(SPSCommonClassBase).State.Value"
            string columnType = grid.IsInternalSchema ? "0": "T(SPSCommonClassBase).State.Value";
            UltraGridColumn commonStateCol = grid.AddColumnEx("CommonState", "CommonState", "0", false, columnType, ref sort,0, SortIndicator.None, System.Drawing.Color.Transparent, string.Empty);
            commonStateCol.BaseColumnName = "CommonState";
            commonStateCol.Hidden = true; 
        }

        private static readonly Guid _schemaObjectTypeClassId = new Guid("18402719-45bc-4190-88cf-fe949f4c181b");
        private static readonly Guid _schemaObjectClassId = new Guid("f6c6c74a-ab2a-4e47-9d0b-57242ef63bbd");
     
        /// <summary>
        /// Add column ObjectID at hidden column. Need the foreign key of the objects.
        /// </summary>
        /// <param name="grid"></param>
        private void AddObjectIDHiddenColumn(FragmentGrid grid)
        {
            ObjectClass objectClass = SPSDataEngineSchemaReader.ObjectClasses[grid.ObjectClassID];

            // The id column is added only when the class has no own Expression-ObjectID attribute
            // and the grid uses the internal schema or shows one of the two schema classes.
            if (objectClass.AttributeTable.Contains("Expression-ObjectID") || (!grid.IsInternalSchema && (grid.ObjectClassID != _schemaObjectTypeClassId && grid.ObjectClassID != _schemaObjectClassId)))
                return;

            //Safty: Insert Expression-ObjectID at the first key
            grid.Columns.Remove(grid.Columns.FromKey("Expression-ObjectID"));
            
            string sort = string.Empty;
            UltraGridColumn objIDCol = grid.AddColumnEx("[Expression-ObjectID]", "Expression-ObjectID", "0", true, "ID", ref sort,0, SortIndicator.None, System.Drawing.Color.Transparent, string.Empty, HorizontalAlign.NotSet, "System.String", false);
            objIDCol.BaseColumnName = "Expression-ObjectID";
            objIDCol.Hidden = true;
        }

        /// <summary>
        /// Add Quick Column for Filter
        /// </summary>
        /// <param name="grid"></param>
        private void AddQuickColumn(FragmentGridStandardQuery grid)
        {
            // Without a quick filter expression all parts stay empty and the filter clause is
            // built from empty values.
            string high = string.Empty, medium = string.Empty, low = string.Empty;
            string lowDesc = string.Empty, mediumDesc = string.Empty, highDesc = string.Empty;
            
            // Nehme den Where aus "QuickFilter" mit dem DisplayText "" und verpacke Ihn in die Expression um.
            // Die Expression entspricht in QuickFilter wird in der Form "Expression" ausgeben.
            if (tlbNewObject.QuickFilterExpression != null)
            {
                high = tlbNewObject.QuickFilterExpression.High;
                medium = tlbNewObject.QuickFilterExpression.Medium;
                low = tlbNewObject.QuickFilterExpression.Low;

                lowDesc = tlbNewObject.QuickFilterExpression.LowDescription ?? string.Empty;
                mediumDesc = tlbNewObject.QuickFilterExpression.MediumDescription ?? string.Empty;
                highDesc = tlbNewObject.QuickFilterExpression.HighDescription ?? string.Empty;
            }

            // Single quotes in the descriptions are replaced by backticks so they do not end the
            // quoted strings inside the SQL expression.
            string sqlFilter = BaseSearchPage.GetQuickFilterWhereClause(high, medium, low, 
                String.Format(GRM.GetString("QuickFilter.High.Medium.Low"), string.Format("{0} {3} {1} {3} {2}", highDesc, mediumDesc, lowDesc, GRM.GetString("QuickFilter.And")).Replace('\'', '`')),
                String.Format(GRM.GetString("QuickFilter.High.Medium"), string.Format("{0} {2} {1}", highDesc, mediumDesc, GRM.GetString("QuickFilter.And")).Replace('\'', '`')),
                String.Format(GRM.GetString("QuickFilter.High.Low"), string.Format("{0} {2} {1}", highDesc, lowDesc, GRM.GetString("QuickFilter.And")).Replace('\'', '`')),
                String.Format(GRM.GetString("QuickFilter.Medium.Low"),  string.Format("{0} {2} {1}", mediumDesc, lowDesc, GRM.GetString("QuickFilter.And")).Replace('\'', '`')),
                String.Format(GRM.GetString("QuickFilter.High"),  (highDesc).Replace('\'', '`')),
                String.Format(GRM.GetString("QuickFilter.Medium"),  (mediumDesc).Replace('\'', '`')),
                String.Format(GRM.GetString("QuickFilter.Low"),  (lowDesc).Replace('\'', '`')),
                GRM.GetString("QuickFilter.NoMatch"));

            string sort = string.Empty;
            string title =
                string.Format("<img src=\"/SPS/Images/column_header_flag.png\" title=\"{0}\" />",
                              GRM.GetString("Grid.QuickFilter.Status"));
            // When the built filter is just an empty literal, sorting on the column is disabled
            // because every row would have the same value.
            UltraGridColumn quickCol = grid.AddColumnEx( title, "QuickFilter", "43", false, sqlFilter, ref sort, 1, (sqlFilter == "''") ? SortIndicator.Disabled : SortIndicator.None, System.Drawing.Color.White, string.Empty);
            quickCol.BaseColumnName = "QuickFilter";
            quickCol.CellStyle.HorizontalAlign = HorizontalAlign.Center;
            quickCol.CellStyle.VerticalAlign = VerticalAlign.Middle;
            quickCol.Header.Style.HorizontalAlign = HorizontalAlign.Center;
        }

        private void RegisterJScript()
        {
            var script = Page.ClientScript;
            // Script keys include ClientID so several instances of this control on one page
            // register their own blocks.
            script.RegisterClientScriptBlock(GetType(), string.Format("ClassObjectID_{0}", ClientID), string.Format("<script>var objectClassID = '{0}';</script>", ObjectClassID));
            Page.ClientScript.RegisterClientScriptBlock(GetType(), string.Format("TotalRows_{0}", ClientID),
                                                        string.Format("<script>var totalRows = {0};</script>", resultGrid.TotalRows));

            Page.ClientScript.RegisterClientScriptBlock(GetType(), string.Format("RowsBefore_{0}", ClientID),
                                                        string.Format("var rowsbefore = {0};", resultGrid.DisplayLayout.Pager.PageSize * (resultGrid.DisplayLayout.Pager.CurrentPageIndex - 1)), true);

            resultGrid.DisplayLayout.ClientSideEvents.CellClickHandler = "OnSearchRowClick";
            resultGrid.DisplayLayout.ClientSideEvents.DblClickHandler = "OnSearchRowDblClick";

            // The row selector handler is set only for single selection grids.
            if (resultGrid.SingleSelection)
                resultGrid.DisplayLayout.ClientSideEvents.RowSelectorClickHandler = "OnSearchSelectorRowClick";
            RegisterScriptFile("/SPS/Controls/Search/SearchPanelGrid.js", false);
        }

        private bool _firstLoad = false;

    }
}
