using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Infragistics.WebUI.UltraWebGrid;
using Infragistics.WebUI.UltraWebNavigator;
using Infragistics.WebUI.UltraWebToolbar;
using Infragistics.WebUI.WebDataInput;

using talnerex.SPS.WebUI.Components.Controls.BrowseObjects;
using talnerex.SPS.WebUI.Components.Controls.Toolbars;
using talnerex.SPS.WebUI.Components.Controls.Menues;
using talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs;
using talnerex.SPS.WebUI.Components.Controls.Search;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;

using talnerex.SPS.BizLayer.Client;

using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Query;

namespace talnerex.SPS.WebUI.Components.Controls.Search {
    /// <summary>
    /// This user control provides search functionality in combination with BrowseObjSelect.
    /// It uses the functionality of class "talnerex.SPS.WebUI.Components.Controls.Search.SearchPanel"
    /// and adds buttons for creating new objects to combine the functionality of search with
    /// selecting from a grid with the possibility to create objects.
    /// This control is used on page SearchAndSelectObjects.aspx and therefor on various other pages.
    /// </summary>
    public class SearchPanelSelect : talnerex.SPS.WebUI.Components.Controls.BaseUserControl {
        private readonly string EnableCreateNewObjectViewStateKey = "EnableCreateNewObject";

        protected SearchPanel searchPanel;
        protected talnerex.SPS.WebUI.Components.Controls.Toolbars.MainToolbar tlbNewObject;
        protected talnerex.SPS.WebUI.Components.Controls.Menues.NewPopupMenu newPopupMenu;
        protected talnerex.SPS.WebUI.Components.Controls.BrowseObjects.BrowseObjSelect browseSelect;

        /// <summary>
        /// Event which will be fired when user hits button "Start Search".
        /// This event is associated with system event SearchRun_Click on parent page.
        /// </summary>
        public event EventHandler SearchRunEvent;

        /// <summary>
        /// Gets/Sets whether grid should be reloaded on postback.
        /// </summary>
        protected bool ReloadGridView {
            get {
                // A missing ViewState entry counts as false.
                return ViewState["ReloadGrid"] != null && (bool)ViewState["ReloadGrid"];
            }
            set {
                ViewState["ReloadGrid"] = value;
            }
        }

        /// <summary>
        /// Gets the BrowseObjSelect object of the inner BrowseSelect object.
        /// </summary>
        public talnerex.SPS.WebUI.Components.Controls.BrowseObjects.BrowseObjSelect BrowseSelect {
            get {
                return browseSelect;
            }
        }

        /// <summary>
        /// Shadowing the internal search panel object.
        /// </summary>
        public SearchPanel SearchPanel {
            get {
                return searchPanel;
            }
        }

        /// <summary>
        /// Sets/Gets the object class ID based by the given grid layout base ID.
        /// </summary>
        public Guid GridLayoutID {
            get {
                return searchPanel.GridLayoutID;
            }
            set {
                searchPanel.GridLayoutID = value;
                if (value != Guid.Empty) {
                    // The class is derived only for a non-empty layout; with an empty one the
                    // current class is kept.
                    ObjectClassID = GridLayoutManager.GetClassIDByGridLayoutBaseID(value);
                }
                tlbNewObject.ClassID = ObjectClassID;
                // The toolbar filter is recomputed here because a class change also changes how
                // the clause is validated.
                tlbNewObject.AdditionalExpression = GetFinalWhereClause(string.Empty);
            }
        }

        /// <summary>
        /// Sets/Gets the object class ID of the current object class.
        /// </summary>
        public Guid ObjectClassID {
            get {
                return searchPanel.ObjectClassID;
            }
            set {
                searchPanel.ObjectClassID = value;
                tlbNewObject.ClassID = value;
                browseSelect.ObjectClassID = value;
                tlbNewObject.AdditionalExpression = GetFinalWhereClause(string.Empty);
            }
        }

        /// <summary>
        /// Sets/Gets the object class name of the current object class for the search panel.
        /// </summary>
        public string ObjectClassName {
            get {
                return searchPanel.ObjectClassName;
            }
            set {
                searchPanel.ObjectClassName = value;
            }
        }

        /// <summary>
        /// Assignes an additional where clause to the search panel, which will effect the list of results.
        /// </summary>
        public string[] AdditionalWhereClause {
            get {
                return searchPanel.AdditionalWhereClause;
            }
            set {
                searchPanel.AdditionalWhereClause = value;
            }
        }

        /// <summary>
        /// Assignes an additional expression to the toolbar new object functionality,
        /// which will effect the menu of new objects.
        /// </summary>
        public string AdditionalExpression {
            get {
                return ViewState["AdditionalExpression"] == null ? string.Empty : ViewState["AdditionalExpression"] as string;
            }
            set {
                ViewState["AdditionalExpression"] = value;
                ReloadGridView = true;
            }
        }

        /// <summary>
        /// Set the visibility of create new object menu item.
        /// </summary>
        public bool EnableCreateNewObject {
            get {
                // Creating new objects is enabled until it is explicitly set to false.
                return ViewState[EnableCreateNewObjectViewStateKey] == null ||
                    (bool)ViewState[EnableCreateNewObjectViewStateKey];
            }
            set {
                ViewState[EnableCreateNewObjectViewStateKey] = value;
            }
        }

        /// <summary>
        /// Set allowed types for new object creation.
        /// </summary>
        public string AllowedTypes {
            set {
                if (string.IsNullOrEmpty(value))
                    return;

                List<Guid> allowedTypes = new List<Guid>();
                string[] arAllowedTypes = value.Split(',');
                // Type names that fail to resolve are skipped silently, so a list of only bad
                // names yields an empty allowed set.
                foreach (string type in arAllowedTypes) {
                    try {
                        allowedTypes.Add(talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.TypeGetIDFromName(type));
                    }
                    catch { 
                    }
                }

                newPopupMenu.AllowedTypes = allowedTypes.ToArray();
            }
        }

        #region event handling

        protected override void OnLoad(EventArgs e) {
            // Subscribing on every load is needed because event handlers are not kept across
            // postbacks.
            searchPanel.SearchRunEvent += new EventHandler(RunSearch_Click);
            tlbNewObject.HideCreateNewObject = !EnableCreateNewObject;

            // Check for created object by searching the querystring
            Page.ClientScript.RegisterHiddenField("ObjectCreated", string.Empty);
            string objectCreated = Request["ObjectCreated"];
            Guid selectedObjectId;
            // A created object is preselected in both the selection list and the grid, then the
            // grid is reloaded to show it.
            if (Guid.TryParse(objectCreated, out selectedObjectId) && selectedObjectId != Guid.Empty) {
                DisplayExpressionGetter displayExprGetter = new DisplayExpressionGetter(Guid.Empty, this.ObjectClassID, selectedObjectId, false);
                Guid objectTypeIDSelected, objectClassIDSelected;
                string displayExpression = displayExprGetter.GetDisplayExpression(out objectTypeIDSelected, out objectClassIDSelected);
                SelectedObjectInfo selObjInfo = new SelectedObjectInfo(objectClassIDSelected, selectedObjectId, objectTypeIDSelected, displayExpression, null);
                browseSelect.SelectedObjects.Add(objectClassIDSelected, selObjInfo);
                browseSelect.LookupGrid.SelectedRows.Add(objectClassIDSelected, selObjInfo);

                Refresh();
            }
            base.OnLoad(e);
        }

        private void RunSearch_Click(object sender, EventArgs e) {
            ReloadGridView = true;
            // call system event, so parent page knows about that
            if (SearchRunEvent != null) {
                SearchRunEvent(sender, e);
            }
            // search in BrowseObjSelect
            string clause = GetFinalWhereClause();
            // The stored filter is cleared so that the search clause replaces it rather than being
            // combined with it.
            browseSelect.WhereClause = string.Empty;
            browseSelect.SearchByASQL(clause);
        }

        #endregion event handling


        public bool IsControlLoaded {
            get {
                return ViewState["IsControlLoaded"] != null && (bool)ViewState["IsControlLoaded"];
            }
            private set {
                ViewState["IsControlLoaded"] = value;
            }
        }

        /// <summary>
        /// Loads the required object class.
        /// </summary>
        /// <param name="classID">Object class ID.</param>
        public void LoadByObjectClass(Guid classID) {
            if (classID == Guid.Empty) {
                // An empty class is rejected before any control state is changed.
                throw new ArgumentNullException("classID", GetPageString("Error.ClassIDEmpty"));
            }
            ObjectClassID = classID;
            // Setting the default layout after the class replaces the class with the one derived
            // from that layout.
            GridLayoutID = GridLayoutManager.GetGridLayoutBaseIDDefaultByClassID(classID);
            browseSelect.LookupGrid.ResetColumns();
            browseSelect.LookupGrid.AddColumnsOfClass(classID);
            ReloadGridView = true;
            IsControlLoaded = true;
        }

        /// <summary>
        /// Loads the required object class.
        /// </summary>
        /// <param name="className">Object class name.</param>
        public void LoadByObjectClass(string className) {
            LoadByObjectClass(SPSDataEngineSchemaReader.ClassGetIDFromName(className));
        }

        /// <summary>
        /// Load by a given grid layout by grid ID.
        /// </summary>
        /// <param name="gridLayoutID"></param>
        public void LoadByGridLayout(Guid gridLayoutID) {
            if (gridLayoutID == Guid.Empty) {
                throw new ArgumentNullException("gridLayoutID", GetPageString("Error.GridLayoutID"));
            }
            // Columns are reset before the layout is set so that only the layout's columns remain.
            browseSelect.LookupGrid.ResetColumns();
            GridLayoutID = gridLayoutID;
            browseSelect.LookupGrid.AddColumnsByGridLayout(gridLayoutID);
            ReloadGridView = true;
            IsControlLoaded = true;
        }

        /// <summary>
        /// Load by a given grid layout by grid ID.
        /// </summary>
        /// <param name="gridLayoutName"></param>
        public void LoadByGridLayout(string gridLayoutName) {
            LoadByGridLayout(GridLayoutManager.GetGridLayoutIDFromName(gridLayoutName));
        }

        /// <summary>
        /// Force refershing of the browse object grid.
        /// </summary>
        public void Refresh() {
            browseSelect.ReloadGrid = true;
        }

        protected override void OnPreRender(EventArgs e) {
            // The filter is recomputed late so that changes made by events in this request are
            // included.
            if (ReloadGridView || tlbNewObject.IsWhereClauseChanged) {
                browseSelect.WhereClause = GetFinalWhereClause();
            }
            RegisterJScript();
            newPopupMenu.InitMenu(ObjectClassID, true, false);

            base.OnPreRender(e);
        }

        /// <summary>
        /// Get an clause containing the
        /// AdditionalWhereClause
        /// searchPanel.GetFinalWhereClause()
        /// and the additional expression of the search panel.
        /// </summary>
        /// <returns></returns>
        private string GetFinalWhereClause() {
            return GetFinalWhereClause(string.Empty);
        }

        /// <summary>
        /// Get an clause containing the
        /// AdditionalWhereClause
        /// searchPanel.GetFinalWhereClause()
        /// and the additional expression of the search panel.
        /// Also add another additional expression, which is not stored
        /// into the search panel.
        /// </summary>
        /// <returns></returns>
        private string GetFinalWhereClause(string checkingWhereClause) {
            StringBuilder resultClause = new StringBuilder();

            // Parts are joined in this order and empty parts are skipped. For example, "A", "" and
            // "C" give "(A) AND (C)".
            string[] checkingWhereClauses = { searchPanel.GetFinalWhereClause(), AdditionalExpression, checkingWhereClause };
            bool isFirst = true;

            foreach (string whereClause in checkingWhereClauses) {
                if (!string.IsNullOrEmpty(whereClause)) {
                    if (isFirst) {
                        resultClause.AppendFormat("({0})", whereClause);
                        isFirst = false;
                    }
                    else {
                        resultClause.AppendFormat(" AND ({0})", whereClause);
                    }
                }
            }

            // Validate where clause before applying
            try {
                if (resultClause.ToString() != string.Empty) {
                    WhereExpressionParser.Validate(ObjectClassID, resultClause.ToString());
                }
            }
            catch (Exception ex) {
                RegisterStartupAlert(ex);
                // An invalid clause shows an alert and returns null, which callers pass on as the
                // filter.
                return null;
            }
            return resultClause.ToString();
        }


        private void RegisterJScript() {
            RegisterScriptFile("/SPS/Controls/Search/SearchToolbarBase.js", true);
            RegisterScriptFile("/SPS/Controls/Search/SearchPanelSelect.js", false);
        }
    }
}
