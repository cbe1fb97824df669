/*
 * Loads a grid layout definition, turns each configured column into a select expression aliased
 * GridColumnN, and derives the list's sort order and the types the current user may create. OnInit
 * hooks header data binding. OnLoad then reads the layout, computes create permissions from the
 * tab's allowed types, and fills the create popup in that order, because the popup's drop-down
 * reads the permission dictionary. The overrides at the end hand the select expressions, the sort
 * order and the bound list to the ListUserControl base. When the header row binds, it is hidden or
 * labelled and its buttons are shown according to the computed permissions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using talnerex.Portal.Common;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.SPS.BizLayer.Client.Tabulators;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Utility;
using static talnerex.SPS.WebUI.Components.Logic.ContentGridColumnSorting;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Security;
using talnerex.Portal.UI.Controls;

namespace talnerex.Portal.UI.UserControls
{
    /// <summary>
    /// Shows the results of a saved grid layout and offers creation of new items of the types
    /// allowed on the current tab.
    /// </summary>
    public class GridLayoutList : ListUserControl
    {
        #region Private variables

        /// <summary>
        /// Comma-separated select expressions of the form "expression As GridColumnN", appended in
        /// column order by AddColumnsOfClass and handed out through GetAdditionalColumns.
        /// </summary>
        private string _additionalColumns = string.Empty;
        /// <summary>
        /// Flat pairs of column alias and direction, for example GridColumn0, ASC, GridColumn2,
        /// DESC. It stays null until AddColumnsOfClass runs and is passed as the OrderByArray in
        /// InitSelectParams.
        /// </summary>
        private string[] _sortArray = null;

        /// <summary>
        /// Holds one entry per configuration row that produced a display expression. The position
        /// in this list is the N in the GridColumnN alias of that column.
        /// </summary>
        private List<GridLayoutListColumn> _gridColumns = new List<GridLayoutListColumn>();

        /// <summary>
        /// Maps each type ID the user may create to the caption from TypeGetCultureInfo, which
        /// becomes the drop-down text. It is cleared and rebuilt by InitCreateDeletePermissions on
        /// every load.
        /// </summary>
        private Dictionary<Guid, string> _allowedTypesIdToCreate = new Dictionary<Guid, string>();
        private bool _deleteIsAllowed = false;
        private bool _createIsAllowed = false;

        #endregion Private variables

        #region Controls

        protected PortalDropDown ciTypesDropDown;
        protected HtmlTable mainTable;
        protected PagedDataList listItems;
        protected Popup SelectCITypeToCreatePopup;
        /// <summary>
        /// Filled lazily from the class schema in AddColumnsOfClass if nothing assigned it before.
        /// </summary>
        protected SPSReaderAttributeCollection SchemaAttributes;

        #endregion Controls

        #region Protected properties

        /// <summary>
        /// Returns Guid.Empty until LoadGridFromGridLayout has resolved the class of the layout.
        /// </summary>
        protected override Guid ObjectClassId
        {
            get
            {
                return _objectClassId;
            }
        }

        protected Guid _objectClassId;


        public List<GridLayoutListColumn> Columns
        {
            get
            {
                return _gridColumns;
            }
        }

        public string EmptyListMessage
        {
            get
            {
                return listItems.EmptyListMessage;
            }
            set
            {
                listItems.EmptyListMessage = value;
            }
        }

        /// <summary>
        /// Each of the three header properties returns an empty string when the layout has too few
        /// columns; with two columns, ThirdColumnHeader is empty.
        /// </summary>
        protected string FirstColumnHeader
        {
            get
            {
                if (Columns.Count > 0)
                {
                    return Columns[0].DisplayName;
                }
                else
                    return string.Empty;
            }
        }

        protected string SecondColumnHeader
        {
            get
            {
                if (Columns.Count > 1)
                {
                    return Columns[1].DisplayName;
                }
                else
                    return string.Empty;
            }
        }

        protected string ThirdColumnHeader
        {
            get
            {
                if (Columns.Count > 2)
                {
                    return Columns[2].DisplayName;
                }
                else
                    return string.Empty;
            }
        }

        protected override string DefaultRowTemplate
        {
            get
            {
                return "~/Portal/GridTemplates/GridLayoutItemTemplate.ascx";
            }
        }

        /// <summary>
        /// Falls back to Guid.Empty when the hosting page is not a BasePage. That empty value then
        /// reaches GetTabInfo and the create URLs unchanged.
        /// </summary>
        protected Guid TabulatorId
        {
            get
            {
                Guid tabId = Guid.Empty;
                if (this.Page is BasePage)
                {
                    tabId = (this.Page as BasePage).TabulatorId;
                }
                return tabId;
            }
        }

        #endregion Protected properties

        #region Public properties

        /// <summary>
        /// Kept in ViewState so the value survives postbacks. LoadGridFromGridLayout overwrites it
        /// with the latest version ID on each load, so later requests start from that version.
        /// </summary>
        public Guid GridLayoutID
        {
            get
            {
                object gridLayoutID = ViewState["GridLayoutID"];
                return (gridLayoutID is Guid) ? (Guid)gridLayoutID : Guid.Empty;
            }
            set
            {
                ViewState["GridLayoutID"] = value;
            }
        }

        public bool DeleteIsAllowed
        {
            get
            {
                return _deleteIsAllowed;
            }
            protected set
            {
                _deleteIsAllowed = value;
            }
        }

        public bool CreateIsAllowed
        {
            get
            {
                return _createIsAllowed;
            }
            protected set
            {
                _createIsAllowed = value;
            }
        }

        #endregion Public properties

        #region Protected functions

        protected override void OnInit(EventArgs e)
        {
            // The handler is attached before base.OnInit, so it is in place before any binding the
            // base may trigger.
            listItems.ItemDataBound += new DataListItemEventHandler(ListItemsDataBound);
            base.OnInit(e);
        }

        /// <summary>
        /// The order matters: the layout must set _objectClassId first, and the permissions must
        /// fill _allowedTypesIdToCreate before InitCreateItemPopup copies it into the drop-down.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            LoadGridFromGridLayout();
            InitCreateDeletePermissions();
            InitCreateItemPopup();
            base.OnLoad(e);
        }

        /// <summary>
        /// Keeps a tab type only when its DisableUINew meta value does not parse as true
        /// (unparsable values count as false) and the user has at least one allowed dimension for
        /// it. A type ID listed twice would make Dictionary.Add throw.
        /// </summary>
        private void InitCreateDeletePermissions()
        {
            _allowedTypesIdToCreate.Clear();
            if (_objectClassId != Guid.Empty)
            {
                List<Guid> allowedTypesIds = TabulatorManager.Instance.GetTabInfo(TabulatorId).AllowedTypes;
                if (allowedTypesIds != null)
                {
                    foreach (Guid stType in allowedTypesIds)
                    {
                        bool disableUINew = ConvertHelper.ParseBool(SPSDataEngineSchemaReader.TypeGetMetaInfo(stType, "DisableUINew"), false);
                        if (!disableUINew)
                        {
                            PermissionInfo permissions = PermissionInfo.GetAllowedDimensions(stType, CurrentUserID);
                            if (permissions.AllowedDimensions.Count > 0)
                            {
                                _allowedTypesIdToCreate.Add(stType, SPSDataEngineSchemaReader.TypeGetCultureInfo(stType));
                            }
                        }
                    }
                }
            }
            CreateIsAllowed = _allowedTypesIdToCreate.Count > 0;
            // Delete is never enabled here, so the delete button stays hidden and the checkbox
            // column gets zero width.
            DeleteIsAllowed = false;
        }

        /// <summary>
        /// Only the header item is customised; data rows are left to the row template.
        /// </summary>
        private void ListItemsDataBound(object sender, DataListItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Header)
            {
                InitHeaderRow(e, (PagedDataList)sender);
            }
        }

        private void InitHeaderRow(DataListItemEventArgs dataListEventArgs, PagedDataList dataList)
        {
            InitHeaderString(dataListEventArgs, dataList);
            InitHeaderButtons(dataListEventArgs);
            InitHeaderCheckboxColumn(dataListEventArgs);
        }

        /// <summary>
        /// The checkbox column is 25px wide when delete is allowed and 0px otherwise, which
        /// collapses it without removing the cell.
        /// </summary>
        private void InitHeaderCheckboxColumn(DataListItemEventArgs dataListEventArgs)
        {
            HtmlTableCell firstColumn = FindControl<HtmlTableCell>(dataListEventArgs.Item, "firstColumn");
            if (firstColumn != null)
            {
                firstColumn.Attributes.Add("style", string.Format("width:{0};", DeleteIsAllowed ? "25px" : "0px"));
            }
        }

        private void InitHeaderString(DataListItemEventArgs dataListEventArgs, PagedDataList dataList)
        {
            // An empty result hides the whole column header row. Otherwise the header text is
            // picked from the two permissions, and with neither permission the cell keeps its
            // markup text.
            if (dataList.DataSourceCount == 0)
            {
                HtmlTableRow columsHeaderRow = FindControl<HtmlTableRow>(dataListEventArgs.Item, "ColumnsHeaderRow");
                if (columsHeaderRow != null)
                {
                    columsHeaderRow.Visible = false;
                }
            }
            else
            {
                HtmlTableCell headerTextCell = FindControl<HtmlTableCell>(dataListEventArgs.Item, "HeaderTextCell");
                if (headerTextCell != null)
                {
                    string headerTextResourceId = string.Empty;
                    if (DeleteIsAllowed && CreateIsAllowed)
                    {
                        headerTextResourceId = "HeaderTextCreateDelete";
                    }
                    else if (DeleteIsAllowed)
                    {
                        headerTextResourceId = "HeaderTextDelete";
                    }
                    else if (CreateIsAllowed)
                    {
                        headerTextResourceId = "HeaderTextCreate";
                    }
                    if (!string.IsNullOrEmpty(headerTextResourceId))
                    {
                        headerTextCell.InnerHtml = GetPageString(headerTextResourceId);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing is changed unless both buttons exist in the header template. The create button
        /// gets priority 1 and delete gets 2, and both are passed to ButtonsHelper, which decides
        /// which one is coloured.
        /// </summary>
        private void InitHeaderButtons(DataListItemEventArgs dataListEventArgs)
        {
            PortalButton deleteButton = FindControl<PortalButton>(dataListEventArgs.Item, "DeleteButton");
            PortalButton createNewButton = FindControl<PortalButton>(dataListEventArgs.Item, "CreateNewButton");
            if (deleteButton != null && createNewButton != null)
            {
                deleteButton.Visible = DeleteIsAllowed;
                createNewButton.Visible = CreateIsAllowed;

                if (CreateIsAllowed)
                {
                    InitCreateNewItemButton(createNewButton);
                }

                Dictionary<PortalButton, int> buttonsPriorities = new Dictionary<PortalButton, int>();
                buttonsPriorities.Add(createNewButton, 1);
                buttonsPriorities.Add(deleteButton, 2);
                ButtonsHelper.ColorButtonWithHighestPriority(buttonsPriorities);
            }
        }

        /// <summary>
        /// Builds a Cancel button and a Proceed button for the popup. Proceed runs the client
        /// function OnSelectCITypeProceed, and the tags tell the two buttons apart.
        /// </summary>
        private void InitCreateItemPopup()
        {
            SelectCITypeToCreatePopup.HeaderText = GetPageString("CreateNewCIPopupHeader");
            PopupButton cancelPopupButton = new PopupButton();
            cancelPopupButton.TextResourceID = "Button.Cancel";
            cancelPopupButton.Tag = "cancel";

            PopupButton proceedPopupButton = new PopupButton();
            proceedPopupButton.TextResourceID = "Button.Proceed";
            proceedPopupButton.OnClientClick = "OnSelectCITypeProceed";
            proceedPopupButton.Tag = "proceed";

            SelectCITypeToCreatePopup.Buttons.Add(cancelPopupButton);
            SelectCITypeToCreatePopup.Buttons.Add(proceedPopupButton);

            InitCreateItemPopupDropDown();
        }

        /// <summary>
        /// Each item shows the type caption and carries the type GUID as its value. The client
        /// script finds this drop-down through the ciDropDowmId variable set in RegisterScripts.
        /// </summary>
        private void InitCreateItemPopupDropDown()
        {
            ciTypesDropDown.Items.Clear();
            if (_allowedTypesIdToCreate.Count > 0)
            {
                foreach (KeyValuePair<Guid, string> el in _allowedTypesIdToCreate)
                {
                    ListItem listItem = new ListItem(el.Value, el.Key.ToString());
                    ciTypesDropDown.Items.Add(listItem);
                }
            }
        }

        /// <summary>
        /// With exactly one creatable type, the button links straight to the property dialog for
        /// that type. With several, it runs a client script that offers the type choice.
        /// </summary>
        private void InitCreateNewItemButton(PortalButton createNewButton)
        {
            if (_allowedTypesIdToCreate.Count > 0 && createNewButton != null)
            {
                if (_allowedTypesIdToCreate.Count == 1)
                {
                    List<Guid> typesIdAsList = new List<Guid>(_allowedTypesIdToCreate.Keys);
                    createNewButton.NavigateUrl = GetCreateNewItemUrl(typesIdAsList[0]);
                }
                else
                {
                    createNewButton.OnClientClick = GetCreateNewItemScript();
                }
            }
        }

        private string GetCreateNewItemUrl(Guid typeId)
        {
            // The current path and query are UTF-8 encoded and passed through UrlTokenEncode,
            // which yields a URL-safe base64 token, so the dialog can get back to this page.
            string searchPageUrlEncoded = HttpServerUtility.UrlTokenEncode(Encoding.UTF8.GetBytes(this.Page.Request.Url.PathAndQuery));
            string propertyDialogUrl = this.ResolveUrl("~/Portal/Pages/CustomForm/PropertyDialog.aspx");
            return string.Format("{0}?TypeID={1}&Action=Create&TabulatorID={2}&SearchPageUrl={3}", propertyDialogUrl, typeId, TabulatorId, searchPageUrlEncoded);
        }

        /// <summary>
        /// For two type IDs g1 and g2 this builds CreateNewCI(['g1','g2']);. It returns an empty
        /// string when no type is allowed.
        /// </summary>
        private string GetCreateNewItemScript()
        {
            string result = string.Empty;
            if (_allowedTypesIdToCreate.Count > 0)
            {
                StringBuilder typeids = new StringBuilder();
                foreach (Guid typeId in _allowedTypesIdToCreate.Keys)
                {
                    if (typeids.Length > 0)
                    {
                        typeids.Append(",");
                    }

                    typeids.AppendFormat("'{0}'", typeId);
                }

                result = string.Format("CreateNewCI([{0}]);", typeids.ToString());
            }
            return result;
        }

        protected override void RegisterScripts()
        {
            string searchPageUrlEncoded = HttpServerUtility.UrlTokenEncode(Encoding.UTF8.GetBytes(this.Page.Request.Url.PathAndQuery));

            base.RegisterScripts();
            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/UserControls/GridLayoutList.js"));
            // Publishes the drop-down client ID and a dialog URL that has the tab ID and return
            // page filled in but, unlike GetCreateNewItemUrl, no TypeID.
            string script = string.Format("var ciDropDowmId = '{0}'; var createNewCIDialogUrl = '{1}';",
            ciTypesDropDown.ClientID,
            string.Format(this.ResolveUrl("~/Portal/Pages/CustomForm/PropertyDialog.aspx?Action=Create&TabulatorID={0}&SearchPageUrl={1}"), TabulatorId, searchPageUrlEncoded)
            );
            PageHelper.RegisterStartupJS(this.Page, "GridLayoutListPropertyDialogUrl", script);
        }

        #endregion Protected functions

        #region Public functions

        /// <summary>
        /// Index 3 gives GridColumn3; the same scheme names the data set columns built in
        /// AddColumnsOfClass.
        /// </summary>
        public static string GetColumnNameByIndex(int index)
        {
            return "GridColumn" + index.ToString();
        }

        #endregion Public functions

        #region Private functions

        /// <summary>
        /// Throws when no layout ID is set, when no latest version exists, or when the version maps
        /// to no class. Only the latest version's ID is used afterwards, both for the class lookup
        /// and for the columns.
        /// </summary>
        private void LoadGridFromGridLayout()
        {
            if (GridLayoutID == Guid.Empty)
            {
                throw new InvalidOperationException("GridLayout is not defined");
            }

            Guid? gridLayoutLastID = GridLayoutManager.GetLatestVersionGridLayoutByID(this.GridLayoutID);
            if(!gridLayoutLastID.HasValue || gridLayoutLastID.Value == Guid.Empty)
            {
                throw new InvalidOperationException("Cannot find the latest version for the grid laayout");
            }

            GridLayoutID = gridLayoutLastID.Value;


            _objectClassId = GridLayoutManager.GetClassIDByGridLayoutBaseID(this.GridLayoutID);
            if (_objectClassId == Guid.Empty)
            {
                throw new InvalidOperationException("Cannot get class bt grud layout ID" + this.GridLayoutID.ToString());
            }
            ContentGridColumnSorting columnInfos = GridLayoutManager.GetColumns(this._objectClassId, this.GridLayoutID);
            AddColumnsOfClass(columnInfos);
        }

        /// <summary>
        /// Throws when the layout has no column rows. Each row becomes a GridLayoutListColumn plus
        /// a matching select expression, and rows naming unknown attributes are skipped.
        /// </summary>
        protected void AddColumnsOfClass(ContentGridColumnSorting contentGridColumnSorting)
        {
            if (contentGridColumnSorting.ContentGridColumnPosition.Rows.Count == 0)
                throw new InvalidOperationException("No column defined fro the grid layout " + this.GridLayoutID.ToString());

            if (SchemaAttributes == null)
                SchemaAttributes = SPSDataEngineSchemaReader.ClassAttributeCollection(_objectClassId);

            List<string> sortArray = new List<string>();

            string firstSortColumn = null;

            for (int i = 0; i < contentGridColumnSorting.ContentGridColumnPosition.Rows.Count; i++)
            {
                ContentGridColumnPositionRow contentGridColumnPositionRow = (ContentGridColumnPositionRow)contentGridColumnSorting.ContentGridColumnPosition.Rows[i];

                string checkedInternalColumnName = GridLayoutManager.CheckBracketExpression(contentGridColumnPositionRow.InternalColumnName);

                string displayExpression = null;
                // The attribute lookup happens before the branch. For "=" expressions it is
                // usually null, so such columns get the _NULL data type unless a type is forced.
                SPSReaderAttribute schemaColumn = SchemaAttributes[checkedInternalColumnName];
                string relationDisplayExpression;
                // A leading "=" marks a free expression, and the "=" is stripped. If the
                // expression names a relation attribute that has a display expression, every
                // occurrence of that attribute's name is replaced by it: "=R" with display
                // expression X for R becomes "X".
                if (checkedInternalColumnName.StartsWith("="))
                {
                    SPSReaderAttribute raColumn = GridLayoutManager.GetSchemaAttributeRelation(_objectClassId, checkedInternalColumnName);
                    if (raColumn != null && GridLayoutManager.IsRelationAttribute(raColumn) && !string.IsNullOrEmpty(relationDisplayExpression = GridLayoutManager.GetRelationDisplayExpression(raColumn)))
                        displayExpression = checkedInternalColumnName.Substring(1).Replace(raColumn.Name, relationDisplayExpression);
                    else
                        displayExpression = checkedInternalColumnName.Substring(1);
                }
                else
                {
                    // An unknown attribute is only traced and skipped. No column is added, so the
                    // aliases stay contiguous.
                    if (schemaColumn == null)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("The internal column name '{0}' specified in column grid setup is no attribute of class '{1}'.", contentGridColumnPositionRow.InternalColumnName, _objectClassId), "Portal search page");
                        continue;
                    }

                    if (schemaColumn.AttributeValueType == AttributeType.Blob)
                    {
                        throw new Exception("Blob type is forbidden in grid layouts");
                    }

                    // Relation attributes show their display expression, and an empty one drops
                    // the column at the next check.
                    if (GridLayoutManager.IsRelationAttribute(schemaColumn))
                        displayExpression = GridLayoutManager.GetRelationDisplayExpression(schemaColumn);
                    else
                        displayExpression = schemaColumn.Name;
                }

                if (!string.IsNullOrEmpty(displayExpression))
                {
                    if (_additionalColumns.Length > 0)
                    {
                        _additionalColumns += ",";
                    }

                    // The alias comes from the current column count rather than the row index. If
                    // row 1 is skipped, row 2 becomes GridColumn1.
                    string columnName = GetColumnNameByIndex(_gridColumns.Count);
                    GridLayoutListColumn gridColumn = new GridLayoutListColumn();
                    gridColumn.DisplayName = contentGridColumnPositionRow.DisplayColumnName;
                    gridColumn.DataSetColumnName = columnName;
                    gridColumn.DataType = schemaColumn != null ? schemaColumn.AttributeValueType : AttributeType._NULL;
                    // A forced type from the configuration overrides the schema type for display.
                    if (!contentGridColumnPositionRow.IsForcedTypeNull())
                    {
                        gridColumn.DataType = (AttributeType)contentGridColumnPositionRow.ForcedType;
                    }
                    // Currency is detected from the schema type alone, as a decimal with scale 4
                    // and precision 15, so a forced type does not change it.
                    gridColumn.IsCurrencyDataType = schemaColumn != null && schemaColumn.AttributeValueType == AttributeType.Decimal && schemaColumn.Scale == 4 && schemaColumn.Precision == 15;
                    if (!contentGridColumnPositionRow.IsFormatNull())
                        gridColumn.FormatString =  contentGridColumnPositionRow.Format;
                    _gridColumns.Add(gridColumn);
                    _additionalColumns += string.Format("{0} As {1}", displayExpression, columnName);
                    // A Sorting value of 1 means ascending and any other non-zero value
                    // descending. Sort keys keep the order of the configuration rows.
                    if (contentGridColumnPositionRow.Sorting != 0)
                    {
                        sortArray.Add(columnName);
                        sortArray.Add(contentGridColumnPositionRow.Sorting == 1 ? "ASC" : "DESC");
                    }
                    if (i == 0)
                        firstSortColumn = columnName;
                }
            }

            // When no row asks for sorting, the list is sorted ascending by the column taken from
            // the first configuration row, if that row produced one.
            if (sortArray.Count == 0 && firstSortColumn != null)
            {
                sortArray.Add(firstSortColumn);
                sortArray.Add("ASC");
            }

            // If no row sorts and the first row was skipped, the array is empty.
            _sortArray = sortArray.ToArray();
        }

        #endregion Private functions

        public override HtmlTable MainTableControl
        {
            get
            {
                return mainTable;
            }
        }

        /// <summary>
        /// Always appends the TypeID alias. With no layout columns the result is just
        /// "T(SPSCommonClassBase).TypeID As TypeID".
        /// </summary>
        protected override string GetAdditionalColumns()
        {
            string result = _additionalColumns;
            if (!string.IsNullOrEmpty(result))
            {
                result += ",";
            }
            result += "T(SPSCommonClassBase).TypeID As TypeID";

            return result;
        }

        protected override void InitSelectParams(FragmentRequestParams selectParams)
        {
            // The sort order and caption-only column selection are set before the base call, so
            // the base sees them when it builds the request.
            selectParams.OrderByArray = _sortArray;
            selectParams.ColumnSelectionOption = talnerex.SPS.DataLayer.ColumnSelectOption.OnlyCaptions;
            base.InitSelectParams(selectParams);
        }

        protected override PagedDataList GetDataBoundControl()
        {
            return listItems;
        }
    }
}
