/*
 * Provides a delete-confirmation page and reusable web controls for the portal. DeleteObjects
 * looks up articles whose additional installation, uninstallation or repair service is one of the
 * services being deleted, then shows either those blocking articles or the usual affected-object
 * tables, and trims its selection on confirm. SPSDropDown fills its items from a concrete class
 * query or a pickup table, keeping its settings in ViewState. ListViewTree renders hierarchical
 * data by nesting copies of itself in placeholders. PortalSearchPanelGrid selects, or lists
 * unselected, rows across every page by rerunning the grid's combined filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using talnerex.SPS.Utility;
using talnerex.SPS.Config;
using talnerex.SPS.Licensing;

using talnerex.Portal.Client;
using talnerex.Portal.Common;
using talnerex.Portal.Common.DataContracts;

using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.BizLayer.Client.Tasks;
using talnerex.SPS.BizLayer.Client.Tasks.Contexts;

using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Components.Controls.Search;
using talnerex.SPS.WebUI.Components.Controls.Grids;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.WebUI.Objects;
using Infragistics.WebUI.WebDataInput;

namespace talnerex.Portal.WebUI.Controls
{
    /// <summary>
    /// Internal object to store search parameter information
    /// </summary>
    public class SearchCreteria
    {
        public string AttributeTag { get; set; }
        public string Type { get; set; }
        public string Class { get; set; }
        public string AttributeDisplayString { get; set; }
        public bool IsRemovable { get; set; }
        public ComparerOperation ComparerSign { get; set; }
        public AttributeType AttributeType { get; set; }
        public string AttributeValue { get; set; }
        public string ReferencedClassname { get; set; }
        public bool IsDefault { get; set; }
        public TextBoxLinkData TextBoxData { get; set; }
    }

    /// <summary>
    /// Class to store the Link related records in TextBox cache
    /// </summary>
    public class TextBoxLinkData
    {
        public Guid ObjectTypeID { get; set; }
        public Guid ClassID { get; set; }
        public Guid RefObjectID { get; set; }
        public Guid RefFragmentID { get; set; }
        public string DisplayText { get; set; }
        public string DisplayExpression { get; set; }
    }

    /// <summary>
    /// This page controls the deletion of objects from the system.
    /// </summary>
    public class DeleteObjects : BaseDeleteActionForm
    {
        /// <summary>
        /// Used both as the class queried in GetRelatedObjects and as the name of the result table
        /// read back from the DataSet.
        /// </summary>
        private const string ArticleClassName = "SPSArticleClassBase";

        #region controls

        protected Panel PanelObjectsWithoutRelations;
        protected Panel PanelObjectsWithRelations;

        protected Panel PanelButtonsWithoutRelations;
        protected Panel PanelButtonsWithRelations;

        protected HtmlTable SelectedObjectsTable;
        protected HtmlTable RelatedObjectsTable;

        #endregion controls

        /// <summary>
        /// Key holds the distinct selected objects that some article references; Value holds the
        /// referencing article IDs grouped by article type ID. A default KeyValuePair has a null
        /// Key, and the getter treats that as not loaded yet.
        /// </summary>
        private KeyValuePair<List<Guid>, DataObjectRelationBuilder.GroupedObjectsList> _relatedObjects;

        public KeyValuePair<List<Guid>, DataObjectRelationBuilder.GroupedObjectsList> RelatedObjects
        {
            get
            {
                // The getter loads lazily. It uses a ViewState copy when one exists and otherwise
                // runs the article query. It never writes to ViewState itself; only assigning
                // through the setter stores the value there.
                if (_relatedObjects.Key == null)
                {
                    object viewState = ViewState["DeleteObjectsRelatedObjects"];
                    if (viewState == null)
                    {
                        _relatedObjects = GetRelatedObjects();
                    }
                    else
                    {
                        _relatedObjects = (KeyValuePair<List<Guid>, DataObjectRelationBuilder.GroupedObjectsList>)viewState;
                    }
                }
                return _relatedObjects;
            }
            set
            {
                _relatedObjects = value;
                ViewState["DeleteObjectsRelatedObjects"] = value;
            }
        }

        /// <summary>
        /// 设置关系.
        /// </summary>
        /// <param name="builder"></param>
        protected override void SetDataObjectsRelations(DataObjectRelationBuilder builder)
        {
            // Pairs each of the four service-like type IDs with the Service attribute path, first
            // on the booking class and then on the common class base.
            builder.AddObjectRelation(PortalConsts.ServiceTypeID, "T(SVCServiceBookingClassBase).Service");
            builder.AddObjectRelation(PortalConsts.ServiceSetTypeID, "T(SVCServiceBookingClassBase).Service");
            builder.AddObjectRelation(PortalConsts.ServiceBundleTypeID, "T(SVCServiceBookingClassBase).Service");
            builder.AddObjectRelation(PortalConsts.ConfigurationGroupTypeID, "T(SVCServiceBookingClassBase).Service");

            builder.AddObjectRelation(PortalConsts.ServiceTypeID, "T(SPSCommonClassBase).Service");
            builder.AddObjectRelation(PortalConsts.ServiceSetTypeID, "T(SPSCommonClassBase).Service");
            builder.AddObjectRelation(PortalConsts.ServiceBundleTypeID, "T(SPSCommonClassBase).Service");
            builder.AddObjectRelation(PortalConsts.ConfigurationGroupTypeID, "T(SPSCommonClassBase).Service");

            // Fragment relations take a class ID, so the class IDs are resolved from their names.
            // Only plain services are paired with the article group's Article attribute.
            Guid shoppingCartId = SPSDataEngineSchemaReader.ClassGetIDFromName("SVCShoppingCartClassItem");
            builder.AddFragmentRelation(PortalConsts.ServiceTypeID, shoppingCartId, "Service");
            builder.AddFragmentRelation(PortalConsts.ServiceSetTypeID, shoppingCartId, "Service");
            builder.AddFragmentRelation(PortalConsts.ServiceBundleTypeID, shoppingCartId, "Service");
            builder.AddFragmentRelation(PortalConsts.ConfigurationGroupTypeID, shoppingCartId, "Service");

            Guid SPSArticleGroupClassArticleClassId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSArticleGroupClassArticle");

            builder.AddFragmentRelation(PortalConsts.ServiceTypeID, SPSArticleGroupClassArticleClassId, "Article");

            // Bookings are related to other bookings through their parent, child and installation
            // booking attributes.
            builder.AddObjectRelation(PortalConsts.ServiceBookingTypeID, "T(SVCServiceBookingClassBase).ParentBooking");
            builder.AddObjectRelation(PortalConsts.ServiceBookingTypeID, "T(SVCServiceBookingClassBase).ServiceBookings");
            builder.AddObjectRelation(PortalConsts.ServiceBookingTypeID, "T(SVCServiceBookingClassBase).InstallationBooking");
        }

        /// <summary>
        /// 关联对象提示.
        /// </summary>
        /// <param name="list"></param>
        protected override void RenderAffectedObjects(DataObjectRelationBuilder.GroupedObjectsList list)
        {
            // When any selected object is referenced by an article, the no-relations panel and
            // buttons are hidden and only the article message is built; the list argument is not
            // used in that branch. Otherwise the relations panel is hidden, and the tables show
            // the selected objects grouped by type and the affected objects passed in.
            if (RelatedObjects.Key.Count > 0)
            {
                PanelObjectsWithoutRelations.Visible = false;
                PanelButtonsWithoutRelations.Visible = false;

                BuildArticleRelatedObjects(RelatedObjects.Value);
            }
            else
            {
                PanelObjectsWithRelations.Visible = false;
                PanelButtonsWithRelations.Visible = false;

                BuildRelatedObjectsTable(SelectedObjectsTable, DataObjectRelationBuilder.GroupObjectsByType(SelectedTypes, SelectedObjects));
                BuildRelatedObjectsTable(RelatedObjectsTable, list);
            }
        }

        /// <summary>
        /// Inserts controls with AddAt at increasing indexes from zero, so they come ahead of any
        /// markup already in the panel. The order is: intro label, one link for the blocked
        /// selected objects, a second label, one link per referencing article type, and a closing
        /// label.
        /// </summary>
        private void BuildArticleRelatedObjects(DataObjectRelationBuilder.GroupedObjectsList relatedObjects)
        {
            int itemIndex = 0;
            Label label = new Label();
            label.Text = GetPageString("RelatedObjectsInformationMessage1Part");
            PanelObjectsWithRelations.Controls.AddAt(itemIndex++, label);

            ObjectLink objectLink = new ObjectLink();
            // Only selected objects found in RelatedObjects.Key go into the single link. Its text
            // is reassigned on each match, so it ends up with the type name of the last match.
            // Example: with services A and B selected and only B referenced, the link holds B and
            // shows B's type name.
            for (int i = 0; i < SelectedObjects.Length; i++)
            {
                Guid selectedObjectId = SelectedObjects[i];
                Guid selectedTypeId = SelectedTypes[i];
                if (!RelatedObjects.Key.Contains(selectedObjectId)) continue;
                objectLink.SelectedObjects.Add(selectedObjectId, selectedTypeId);
                objectLink.Text = SPSDataEngineSchemaReader.TypeGetCultureInfo(selectedTypeId);
            }
            PanelObjectsWithRelations.Controls.AddAt(itemIndex++, objectLink);

            label = new Label();
            // The "<br />" fills the page string's format placeholder, so the resource text
            // decides where the line break appears.
            label.Text = string.Format(GetPageString("RelatedObjectsInformationMessage2Part"), "<br />");
            PanelObjectsWithRelations.Controls.AddAt(itemIndex++, label);

            // Each entry maps an article type ID to its article object IDs. Each becomes one link
            // to all of those articles, with its text prefixed by a line break.
            foreach (KeyValuePair<Guid, List<Guid>> item in relatedObjects)
            {
                objectLink = new ObjectLink();
                objectLink.SelectedObjects.Add(item.Value, item.Key);
                objectLink.Text = string.Format("{0}{1}", "<br />", SPSDataEngineSchemaReader.TypeGetCultureInfo(item.Key));
                PanelObjectsWithRelations.Controls.AddAt(itemIndex++, objectLink);
            }

            label = new Label();
            label.Text = string.Format(GetPageString("RelatedObjectsInformationMessage3Part"), "<br />");
            PanelObjectsWithRelations.Controls.AddAt(itemIndex++, label);
        }

        /// <summary>
        /// Queries the article class for every article whose additional installation,
        /// uninstallation or repair service is among the selected objects. Key gets the selected
        /// service IDs actually referenced, without duplicates; Value gets the article IDs grouped
        /// by type. With nothing selected, empty lists are returned without a query.
        /// </summary>
        private KeyValuePair<List<Guid>, DataObjectRelationBuilder.GroupedObjectsList> GetRelatedObjects()
        {
            KeyValuePair<List<Guid>, DataObjectRelationBuilder.GroupedObjectsList> deleteObjectsList = new KeyValuePair<List<Guid>, DataObjectRelationBuilder.GroupedObjectsList>(new List<System.Guid>(), new DataObjectRelationBuilder.GroupedObjectsList());

            if (SelectedObjects.Length == 0)
            {
                return deleteObjectsList;
            }

            List<Guid> selectedObjectList = new List<Guid>(SelectedObjects);
            // Builds a literal IN list of quoted GUIDs. For IDs g1 and g2 the loop yields "( 'g1',
            // 'g2' )": the last pass closes the parenthesis instead of adding a comma. The same
            // list is reused for all three conditions in the where clause.
            string where = "( ";
            for (int i = 0; i < SelectedObjects.Length; i++)
            {
                Guid selectedObjectId = SelectedObjects[i];
                where += string.Format("'{0}'", selectedObjectId);
                if (i == SelectedObjects.Length - 1)
                {
                    where += " )";
                }
                else
                {
                    where += ", ";
                }
            }

            // The select list aliases the type, object and three service-link IDs as TypeID,
            // ObjectID, AIS, AUS and ARS; the row loop reads the columns by these aliases.
            FragmentRequestBase request = new FragmentRequestBase(ArticleClassName,
              ColumnSelectOption.AddMandatoryColumns, string.Format("{0}, {1}, {2}, {3}, {4}", "T(SPSCommonClassBase).TypeID as TypeID", "[Expression-ObjectID] as ObjectID", "AdditionalInstallationService.[Expression-ObjectID] as AIS", "AdditionalUninstallationService.[Expression-ObjectID] as AUS", "AdditionalRepairService.[Expression-ObjectID] as ARS"));
            request.Where = string.Format("AdditionalInstallationService.[Expression-ObjectID] IN {0} OR AdditionalUninstallationService.[Expression-ObjectID] IN {0} OR AdditionalRepairService.[Expression-ObjectID] IN {0}", where);
            request.SuppressSecurityColumns = true;
            request.SuppressTypeIDHelperColumn = true;
            request.Load();

            DataRowCollection rows = request.DataSet.Tables[ArticleClassName].Rows;

            foreach (DataRow row in rows)
            {
                Guid typeID = (Guid)row["TypeID"];
                Guid objectId = (Guid)row["ObjectID"];
                Guid serviceId = Guid.Empty;
                // Every non-null one of AIS, AUS, ARS is checked, so a selected service is added
                // to Key whichever of the article's links points at it.
                foreach (string column in new string[] { "AIS", "AUS", "ARS" })
                {
                    // An article may link only some of the three services, so DBNull links are
                    // skipped. A linked service that was not selected is never added, even when
                    // another link on the same row matched.
                    if (row[column] == DBNull.Value) continue;
                    serviceId = (Guid)row[column];

                    // The Contains check keeps Key free of duplicates, so ButtonOk_Click can
                    // compare its Count with SelectedObjects.Length to see whether every selection
                    // is blocked.
                    if (!deleteObjectsList.Key.Contains(serviceId) && selectedObjectList.Contains(serviceId))
                    {
                        deleteObjectsList.Key.Add(serviceId);
                    }
                }

                // Groups articles by their type: the first article of a type creates the list for
                // that type, and later ones append to it.
                if (deleteObjectsList.Value.ContainsKey(typeID))
                {
                    (deleteObjectsList.Value[typeID]).Add(objectId);
                }
                else
                {
                    List<Guid> articleIdList = new List<Guid>();
                    articleIdList.Add(objectId);
                    deleteObjectsList.Value.Add(typeID, articleIdList);
                }
            }

            return deleteObjectsList;
        }
        /// <summary>
        /// Used for the no-relations path; deletion itself is left to the base form's Delete.
        /// </summary>
        protected void DeleteButton_Click(object sender, EventArgs e)
        {
            Delete();
        }

        protected void ButtonOk_Click(object sender, EventArgs e)
        {
            // If every selected object is referenced by an article, nothing is left to delete. The
            // context is released and the window closes itself through script.
            if (RelatedObjects.Key.Count == SelectedObjects.Length)
            {
                ReleaseContext();
                Response.Write("<script language='javascript'> { self.close() }</script>");
            }
            else
            {
                // Rebuilds the object and type arrays side by side, skipping blocked objects, so
                // index i still pairs an object with its type. The context is updated and the page
                // redirects to its own URL to run again on the reduced selection.
                List<Guid> selectedObject = new List<Guid>();
                List<Guid> selectedType = new List<Guid>();
                for (int i = 0; i < SelectedObjects.Length; i++)
                {
                    Guid selectedObjectId = SelectedObjects[i];
                    if (RelatedObjects.Key.Contains(selectedObjectId)) continue;
                    selectedObject.Add(selectedObjectId);
                    selectedType.Add(SelectedTypes[i]);
                }
                GenericContext context = GetContext();
                context.SelectedObjects = selectedObject.ToArray();
                context.SelectedTypes = selectedType.ToArray();

                Response.Redirect(Request.RawUrl);
            }
        }

        /// <summary>
        /// Returning false while any selected object is blocked keeps the context available, so
        /// ButtonOk_Click can still read and rewrite its selection through GetContext.
        /// </summary>
        protected override bool ShouldReleaseContextOnLoad()
        {
            if (RelatedObjects.Key.Count > 0) return false;
            return true;
        }

        /// <summary>
        /// Distinct order IDs of the bookings in the current deletion; cleared and refilled on each
        /// OnDeleting call.
        /// </summary>
        private readonly List<Guid> _bookingOrders = new List<Guid>();

        /// <summary>
        /// Before calling the base deletion, collects the service bookings among the items and
        /// loads their Order references in one IN query. Each non-empty order ID is recorded once.
        /// Null input or input with no bookings skips the query but still clears the list and calls
        /// base.
        /// </summary>
        protected override void OnDeleting(ObjectInfo[] itemsToRemove)
        {
            _bookingOrders.Clear();
            if (itemsToRemove!=null) {
                List<Guid> listBookingObjectIDs = new List<Guid>();
                foreach (BaseDeleteActionForm.ObjectInfo currentItem in itemsToRemove) {
                    if (currentItem.TypeId == PortalConsts.ServiceBookingTypeID) {
                        listBookingObjectIDs.Add(currentItem.ObjectId);
                    }
                }
                if (listBookingObjectIDs.Count > 0) {
                    FragmentRequestBase request = new FragmentRequestBase(PortalConsts.ServiceBookingClassBaseID, ColumnSelectOption.AddMandatoryColumns, "Order.[Expression-ObjectId] as BookingOrder");
                    request.Where = AsqlHelper.BuildInCondition("[Expression-ObjectId]", listBookingObjectIDs.ToArray());
                    request.Load();
                    foreach (DataRow row in request.DataSet.Tables[0].Rows) {
                        // Rows that yield Guid.Empty, the default passed to ParseGuid, are
                        // skipped, as are orders already collected.
                        Guid currentOrderGuid = ConvertHelper.ParseGuid(row["BookingOrder"], Guid.Empty);
                        if (currentOrderGuid != Guid.Empty && !_bookingOrders.Contains(currentOrderGuid)) {
                            _bookingOrders.Add(currentOrderGuid);
                        }
                    }
                }
            }
            base.OnDeleting(itemsToRemove);
        }
    }

    /// <summary>
    /// This Control loads the fragment list for the ObjectClassName of this control
    /// </summary>
    public class SPSDropDown : DropDownList
    {
        /// <summary>
        /// Gets or sets the DataClassName which will serve as datasource for the DropDownList
        /// </summary>
        /// <value>The name of the data class.</value>
        public string DataClassName
        {
            // Every setting of this control lives in ViewState, so it survives postbacks without
            // being set again.
            get
            {
                return (string)ViewState["DataClassName"];
            }
            set
            {
                // Throws InvalidOperationException for names the schema does not know, so a name
                // stored through this setter has passed ClassExists.
                if (!SPSDataEngineSchemaReader.ClassExists(value))
                {
                    throw new InvalidOperationException(String.Format(GRM.GetString(this.GetType(), "DataClassName.Error1"), value));
                }
                ViewState["DataClassName"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the DataValueAttribute.
        /// </summary>
        /// <value>The data value attribute.</value>
        public string DataValueAttribute
        {
            get
            {
                return (string)ViewState["DataValueAttribute"];
            }
            set
            {
                ViewState["DataValueAttribute"] = value;
            }
        }

        /// <summary>
        /// Gets a boolean with information whether SelectedValue is non empty value
        /// </summary>
        /// <value>The has selected fragment.</value>
        public bool HasSelectedFragment
        {
            get
            {
                // Both an empty value and the Guid.Empty string count as no selection; the latter
                // is the value LoadItems gives the choose item.
                return (!String.IsNullOrEmpty(SelectedValue) && SelectedValue != Guid.Empty.ToString());
            }
        }

        /// <summary>
        /// Gets the id of the selected fragment
        /// </summary>
        /// <value>The selected fragment ID.</value>
        public Guid SelectedFragmentID
        {
            get
            {
                // Parses the selected value as a GUID only when there is a selection; otherwise
                // returns Guid.Empty.
                return HasSelectedFragment ? new Guid(this.SelectedValue) : Guid.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the data where clause.
        /// </summary>
        /// <value>The data where clause.</value>
        public string DataWhereClause
        {
            get
            {
                return (string)ViewState["DataWhereClause"];
            }
            set
            {
                ViewState["DataWhereClause"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the data display expression.
        /// </summary>
        /// <value>The data display expression.</value>
        public string DataDisplayExpression
        {
            get
            {
                return (string)ViewState["DataDisplayExpression"];
            }
            set
            {
                ViewState["DataDisplayExpression"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the choose item text.
        /// </summary>
        /// <value>The choose item text.</value>
        public string ChooseItemText
        {
            get
            {
                return (string)ViewState["ChooseItemText"];
            }
            set
            {
                ViewState["ChooseItemText"] = value;
            }
        }

        /// <summary>
        /// Gets the class id of the selected ObjectClass
        /// </summary>
        private Guid DataClassId
        {
            get
            {
                // Throws when no class name was set, so LoadItems cannot run before DataClassName
                // is assigned.
                if (DataClassName != null)
                {
                    return SPSDataEngineSchemaReader.ClassGetIDFromName(DataClassName);
                }
                else
                {
                    throw new InvalidOperationException(GRM.GetString(this.GetType(), "dataClassID.Error1"));
                }
            }
        }

        #region public methods

        /// <summary>
        /// This method loads the items from the provided DataClass and binds the values to the DropDowList
        /// </summary>
        public void LoadItems()
        {
            // Clearing first means repeated LoadItems calls rebuild the list instead of appending
            // duplicates.
            Items.Clear();

            // if a choose item text is provided add an empty item
            if (ChooseItemText != null)
            {
                // The choose item carries the Guid.Empty string, which HasSelectedFragment treats
                // as no selection.
                Items.Add(new ListItem(ChooseItemText, Guid.Empty.ToString()));
            }

            if (String.IsNullOrEmpty(DataDisplayExpression))
            {
                // A missing display expression is filled from the class metadata and written back
                // to ViewState, so later loads reuse it.
                DataDisplayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo(DataClassId, "DisplayExpression");
            }

            talnerex.SPS.DataLayer.Schema.ObjectClassType classType = SPSDataEngineSchemaReader.ClassType(DataClassId);

            // if the user selected a concrete class
            if (classType == ObjectClassType.Concrete)
            {
                // Concrete classes are queried with the display expression aliased and sorted
                // ascending; the value column defaults to "ID". Example: a DataDisplayExpression
                // of "Name" is selected as "Name AS Expr_DisplayExpression", and each row's
                // Expr_DisplayExpression text becomes the item text.
                string[] orderParam = new string[2] { "Expr_DisplayExpression", "ASC" };
                if (String.IsNullOrEmpty(DataValueAttribute))
                {
                    DataValueAttribute = "ID";
                }

                SPSFragmentList list = ObjectBroker.GetQueryFragmentList(DataClassId, DataWhereClause, DataDisplayExpression + " AS Expr_DisplayExpression", 0, 0, orderParam);
                foreach (DataRow row in list.FragmentListDataSet.Tables[0].Rows)
                {
                    Items.Add(new ListItem(row["Expr_DisplayExpression"].ToString(), row[DataValueAttribute].ToString()));
                }
            }
            else if (classType == ObjectClassType.Pickup)
            {
                // For pickups the value column defaults to "Value", and the display expression
                // must name a column of the pickup table, or InvalidOperationException is thrown.
                if (String.IsNullOrEmpty(DataValueAttribute))
                {
                    DataValueAttribute = "Value";
                }

                DataTable pickupDataTable = PickupBroker.Instance.GetPickupDataTable(DataClassName);

                if (!pickupDataTable.Columns.Contains(DataDisplayExpression))
                {
                    throw new InvalidOperationException(String.Format(GRM.GetString(this.GetType(), "ColumName.Error"), DataDisplayExpression));
                }

                string orderBy;
                // A "Position" column, when present, takes priority over alphabetical order.
                if (pickupDataTable.Columns.Contains("Position"))
                {
                    orderBy = "Position ASC";
                }
                else
                {
                    orderBy = DataDisplayExpression + " ASC";
                }

                // DataTable.Select returns every row for a null or empty filter. Here
                // DataWhereClause is a DataTable filter expression, not the query where clause
                // used for concrete classes. Class types other than concrete and pickup add
                // nothing beyond the choose item.
                IEnumerable dataRows = pickupDataTable.Select(DataWhereClause, orderBy);
                foreach (DataRow row in dataRows)
                {
                    Items.Add(new ListItem(row[DataDisplayExpression].ToString(), row[DataValueAttribute].ToString()));
                }
            }
        }
        #endregion public methods
    }
    /// <summary>
    /// This control is a tree like list view. It accepts a user control as layout and another user control as item. The logic is e that it creates nested instances of itself for each item that has children.
    /// </summary>
    public class ListViewTree : ListView
    {
        /// <summary>
        /// ViewState keys for the URL settings, and the container names passed to CustomTemplate.
        /// The item container name is later used to find the child placeholder.
        /// </summary>
        private String _itemTemplateUrlViewStateKey = "ItemTemplateUrl";
        private String _layoutTemplateUrlViewStateKey = "LayoutTemplateUrlViewStateKey";
        private String _childItemsPlaceHolderIDViewStateKey = "ChildItemsPlaceHolderIDViewStateKey";

        private string _layoutContainerName = "layoutContainer";
        private string _itemTemplateContainerName = "itemContainer";

        public ListViewTree()
            : base()
        {
        }

        public String ItemTemplateUrl
        {
            get
            {
                return (String)ViewState[_itemTemplateUrlViewStateKey];
            }
            set
            {
                ViewState[_itemTemplateUrlViewStateKey] = value;
            }
        }

        public String LayoutTemplateUrl
        {
            get
            {
                return (String)ViewState[_layoutTemplateUrlViewStateKey];
            }
            set
            {
                ViewState[_layoutTemplateUrlViewStateKey] = value;
            }
        }

        public String ChildItemsPlaceHolderID
        {
            get
            {
                return (String)ViewState[_childItemsPlaceHolderIDViewStateKey];
            }
            set
            {
                ViewState[_childItemsPlaceHolderIDViewStateKey] = value;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            // Templates are assigned before base initialization, from URLs that must already be
            // set when the control is initialized.
            InitTemplates();
            base.OnInit(e);
        }

        protected override void OnItemDataBound(ListViewItemEventArgs e)
        {
            // The base call raises ItemDataBound first, and the child list is built afterwards.
            base.OnItemDataBound(e);
            CreateNestedListViewForChildren(e);
        }

        private void CreateNestedListViewForChildren(ListViewItemEventArgs e)
        {

            // Only data items are handled. A data source that is not IHierarchicalEnumerable
            // throws, but only once a data item is bound.
            ListViewDataItem dataItem = e.Item as ListViewDataItem;

            if (dataItem != null)
            {
                IHierarchicalEnumerable hierarchicalEnumerable = this.DataSource as IHierarchicalEnumerable;

                if (hierarchicalEnumerable != null)
                {
                    IHierarchyData hData = hierarchicalEnumerable.GetHierarchyData(dataItem.DataItem);

                    // Nesting needs ChildItemsPlaceHolderID set and a PlaceHolder with that ID
                    // inside the "itemContainer" control; if either is missing, the children are
                    // skipped without an error.
                    if (hData != null && hData.HasChildren)
                    {                        
                        if (!String.IsNullOrEmpty(ChildItemsPlaceHolderID))
                        {
                            Control container = e.Item.FindControl(_itemTemplateContainerName);
                            PlaceHolder plcHolder = container != null ? container.FindControl(ChildItemsPlaceHolderID) as PlaceHolder : null;

                            if (plcHolder != null)
                            {
                                // The child is added to the placeholder before DataBind. ASP.NET
                                // then runs its Init on adding it, and that loads the templates
                                // from the copied URLs. The child's ItemDataBound is routed to
                                // this instance, so deeper levels use this instance's DataSource
                                // and ChildItemsPlaceHolderID, and this instance's handlers also
                                // see child items.
                                ListViewTree lv = new ListViewTree() { LayoutTemplateUrl = LayoutTemplateUrl, ItemTemplateUrl = ItemTemplateUrl };
                                plcHolder.Controls.Add(lv);
                                lv.ItemDataBound += ChildItemsListViewItemDataBound;
                                lv.DataSource = hData.GetChildren();
                                lv.DataBind();
                            }
                        }
                    }

                }
                else
                {
                    throw new Exception("DataSource must implement IHierarchicalEnumerable");
                }
            }
        }

        private void ChildItemsListViewItemDataBound(object sender, ListViewItemEventArgs e)
        {
            OnItemDataBound(e);
        }

        private void InitTemplates()
        {
            if (!String.IsNullOrEmpty(LayoutTemplateUrl))
            {
                LayoutTemplate = new Client.Common.CustomTemplate(LayoutTemplateUrl, _layoutContainerName);
                // The layout user control must contain a placeholder with the ID
                // "itemPlaceholder".
                ItemPlaceholderID = String.Format("{0}${1}", _layoutContainerName, "itemPlaceholder"); // There is a lot of magic here. All of this 2 lines are exactly because of the "magic". The syntax to reference an item placeholder in a custom ItemTemplate is to use "ContainerName$PlaceholderId"
            }

            if (!String.IsNullOrEmpty(ItemTemplateUrl))
            {
                // The "itemContainer" name given here is the one CreateNestedListViewForChildren
                // searches for the child placeholder.
                ItemTemplate = new Client.Common.CustomTemplate(ItemTemplateUrl, _itemTemplateContainerName);
            }
        }
    }

    /// <summary>
    /// This class extends basic searchpanelgrid 
    /// </summary>
    public class PortalSearchPanelGrid : SearchPanelGrid
    {
        /// <summary>
        /// Sets selectedrows. It takes all rows (even those not shown on current page from database(
        /// </summary>
        /// <param name="displayString"></param>
        public void SelectAllObjects(string displayString)
        {
            // Replaces the selection with every row that matches the grid's current filters,
            // loaded without paging, keyed by row ID. The title is taken only when the title
            // column came back.
            resultGrid.SelectedRows.Clear();

            FragmentRequestBase request = new FragmentRequestBase(ObjectClassID, ColumnSelectOption.AddMandatoryColumns | ColumnSelectOption.AddObjectTitleColumn, null);
            request.Where = GetFinalWhereClause();
            request.Load();

            foreach (DataRow row in request.DataSet.Tables[0].Rows)
            {
                resultGrid.SelectedRows.Add(row["ID"],new SelectedObjectInfo((Guid)row["ID"], (Guid)row["Expression-ObjectID"], (Guid)row["Expression-TypeID"], row.Table.Columns["Expression_ObjectTitle"] != null ? (string)row["Expression_ObjectTitle"] : null, null));
            }
        }

        /// <summary>
        /// Reruns the same unpaged query on every access and returns, keyed by ID, the rows whose
        /// ID is not in SelectedRows.
        /// </summary>
        public Hashtable UnselectedRows {
            get {
                Hashtable retVal = new Hashtable();
                FragmentRequestBase request = new FragmentRequestBase(ObjectClassID, ColumnSelectOption.AddMandatoryColumns | ColumnSelectOption.AddObjectTitleColumn, null);
                request.Where = GetFinalWhereClause();
                request.Load();
                foreach (DataRow row in request.DataSet.Tables[0].Rows) {
                    if (!resultGrid.SelectedRows.ContainsKey(row["ID"])) {
                        retVal.Add(row["ID"], new SelectedObjectInfo((Guid)row["ID"], (Guid)row["Expression-ObjectID"], (Guid)row["Expression-TypeID"], row.Table.Columns["Expression_ObjectTitle"] != null ? (string)row["Expression_ObjectTitle"] : null, null));
                    }
                }
                return retVal;
            }
        }
        /// <summary>
        /// Calls method above with the display expression of the class we search.
        /// </summary>
        public void SelectAllObjects()
        {
            // Uses the display expression from the metadata of the search panel's class.
            string displayString = talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.ClassGetMetaInfo(searchPanel.ObjectClassID, "DisplayExpression");
            SelectAllObjects(displayString);
        }

        /// <summary>
        /// Gets a where clause for limiting Grid Contents.
        /// </summary>
        /// <returns></returns>
        private string GetFinalWhereClause()
        {
            // Adds the toolbar's own condition as the third part of the combined clause.
            return GetFinalWhereClause(tlbNewObject.GetFinalWhereClause());
        }

        /// <summary>
        /// Gets a where clause for limiting Grid Contents using the specified condition
        /// </summary>
        /// <param name="checkingWhereClause">The checking where clause.</param>
        /// <returns></returns>
        private string GetFinalWhereClause(string checkingWhereClause)
        {
            // Wraps each non-empty part in parentheses, joins the parts with "and" and skips empty
            // ones. Example: "A", null and "C" give "(A) and (C)".
            StringBuilder where = new StringBuilder();
            String[] conditions = new String[3] { searchPanel.GetFinalWhereClause(), AdditionalExpression, checkingWhereClause };
            bool firstCondition = true;
            foreach (String condition in conditions)
            {
                if (!String.IsNullOrEmpty(condition))
                {
                    if (firstCondition)
                    {
                        where.Append(String.Format("({0})", condition));
                        firstCondition = false;
                    }
                    else
                        where.AppendFormat(" and ({0})", condition);
                }
            }
            // An empty combination skips validation and returns "". A clause that fails validation
            // raises a startup alert, and null is returned instead of the clause.
            try
            {
                if (where.ToString() != String.Empty)
                    talnerex.SPS.DataLayer.Query.WhereExpressionParser.Validate(ObjectClassID, where.ToString());
            }
            catch (Exception e)
            {
                RegisterStartupAlert(e);
                return null;
            }
            return where.ToString();
        }
    }
}
