/*
 * Shows the objects linked to a bound object through one relation attribute as a list of items,
 * with a lookup button that opens a browse dialog in the browser and a way to remove each item.
 * The list, the pending added and removed relation IDs and the exclusion filter are kept in the
 * session container, under keys built from the client ID and the object session ID, so they
 * survive postbacks and client script can find them by key. On load the control resolves the
 * referenced class and applies removals posted in a hidden field; building the child controls then
 * rebuilds the exclusion filter and reloads the related rows into items. Additions arrive as an
 * ADDREFS postback whose payload is read from global data, and single removals arrive as a client
 * callback; in bound mode both change the data object, while in non-bound mode they change only
 * the pending relation store. Pre-render emits the script file and the per-control JavaScript
 * variables that the dialog reads.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Ajax;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.SessionManager;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Resources;
using ResHelper = talnerex.SPS.WebUI.Resources.ResHelper;
namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// Implements both event interfaces: postbacks carry additions from the browse dialog, and
    /// client callbacks carry removals of single items.
    /// </summary>
    [Serializable]
    public class SpsMultiTextBoxLink : CompositeControl, IPostBackEventHandler, ICallbackEventHandler, ISPSControl, ISPSAttributeControl
    {
        /// <summary>
        /// Resource helper for this type, used for the browse dialog title in pre-render and the
        /// error prefix in GetCallbackResult.
        /// </summary>
        private static readonly ResHelper _res = GRM.GetHelper(typeof(SpsMultiTextBoxLink));

        private Collection<SpsMultiTextBoxLinkItem> _items;
        private string _objectAttributeName;
        private string _objectClassName;
        private string _objectTypeName;
        private string _allowedTypes;

        /// <summary>
        /// Set in OnLoad from the bound attribute's referenced class and read in OnPreRender to
        /// pick the class display name.
        /// </summary>
        private string _columnsLayoutTemplateName;
        private Guid _referencedClassID;
        /// <summary>
        /// Holds the callback argument between RaiseCallbackEvent and GetCallbackResult, which run
        /// in that order within one callback request.
        /// </summary>
        private string _callbackArgument;

        /// <summary>
        /// Client function the lookup button calls when OnLookupButtonClick has no value in
        /// ViewState.
        /// </summary>
        protected string DefaultOnLookupButtonClick = "BrowseForMultiValueBoxObject";
        private string _onLookupButtonClickViewStateKey = "OnLookupButtonClick";

        /// <summary>
        /// When false, ReloadWhereExcludeExpression leaves the stored exclusion filter as an empty
        /// string.
        /// </summary>
        private bool _enableWhereExcludeExpression = true;

        #region Constructors

        public SpsMultiTextBoxLink()
        {
            // Stores true in ViewState so the New button is offered unless the page sets this to
            // false; without it the getter would convert a missing entry (null) to false.
            EnableCreateNewObject = true;
        }

        #endregion Constructors

        #region Properties

        [Browsable(true)]
        [Category(("SPS Data Source"))]
        [Description(("The object type within the SPS database that is to be bound to the control."))]
        public string SpsType
        {
            get { return _objectTypeName; }
            set { _objectTypeName = value; }
        }

        [Browsable(true)]
        [Category(("SPS Data Source"))]
        [Description(("The object class that contains the attribute to be bound to the control."))]
        public string SpsClass
        {
            get { return _objectClassName; }
            set { _objectClassName = value; }
        }

        [Browsable(true)]
        [Category(("SPS Data Source"))]
        [Description(("The attribute to be bound to the control."))]
        public string SpsAttribute
        {
            get { return _objectAttributeName; }
            set { _objectAttributeName = value; }
        }

        [Browsable(true)]
        [Category(("Appearance"))]
        [Description(("Hide Column of DisplayName."))]
        [DefaultValue(("false"))]
        public bool DisplayNameColumnHidden
        {
            // A missing entry converts to false, so the column shows unless this is set.
            get { return Convert.ToBoolean(ViewState["DisplayNameColumnHidden"]); }
            set { ViewState["DisplayNameColumnHidden"] = value; }
        }

        [Browsable(true)]
        [Category(("Appearance"))]
        [Description(("Width of DisplayName Column."))]
        [DefaultValue(("200px"))]
        public string DisplayNameColumnWidth
        {
            // Falls back to 200px when nothing is stored.
            get { return (ViewState["DisplayNameColumnWidth"] ?? "200px") as string; }
            set { ViewState["DisplayNameColumnWidth"] = value; }
        }

        [Browsable(true)]
        [Category(("Appearance"))]
        [Description(("Button image url"))]
        public string ButtonImageUrl
        {
            get { return ViewState["ButtonImageUrl"] as string; }
            set { ViewState["ButtonImageUrl"] = value; }
        }

        [Browsable(true)]
        [Category(("Appearance"))]
        [Description(("Button image width"))]
        public string ButtonImageWidth
        {
            get { return ViewState["ButtonImageWidth"] as string; }
            set { ViewState["ButtonImageWidth"] = value; }
        }

        public string OnLookupButtonClick
        {
            get
            {
                // Uses the stored function name when present, otherwise the default browse
                // function.
                return ((ViewState[_onLookupButtonClickViewStateKey] != null)
                            ? ((string)(ViewState[_onLookupButtonClickViewStateKey]))
                            : DefaultOnLookupButtonClick);
            }
            set { ViewState[_onLookupButtonClickViewStateKey] = value; }
        }

        public Collection<MultiLinkItem> SelectedObjects
        {
            get
            {
                // When nothing is stored yet, the setter stores a new empty collection and the
                // assignment's value is returned, so the getter hands back a stored collection
                // rather than null.
                return SessionManager.GetSessionData<Collection<MultiLinkItem>>(
                    WhereExcludeExpressionUnique + "selectedItems")
                       ?? (SelectedObjects = new Collection<MultiLinkItem>());
            }
            set { SessionManager.SetSessionData(WhereExcludeExpressionUnique + "selectedItems", value); }
        }

        public RelationObjectsUnitOfWork TemporaryRelationObjects
        {
            get
            {
                // Same lazy pattern: a new store is created on first access and the result of
                // SetSessionData is returned as that store; it collects the relation IDs added or
                // removed but not yet saved.
                return SessionManager.GetSessionData<RelationObjectsUnitOfWork>(
                    WhereExcludeExpressionUnique + "RelationObjectsUnitOfWork")
                       ?? SessionManager.SetSessionData(
                           WhereExcludeExpressionUnique + "RelationObjectsUnitOfWork", new RelationObjectsUnitOfWork());
            }
            set { SessionManager.SetSessionData(WhereExcludeExpressionUnique + "RelationObjectsUnitOfWork", value); }
        }

        private string
            WhereExcludeExpressionUnique
        {
            // Key that also prefixes the selected items and pending relations entries; for example
            // ClientID "ctl00_Links" with ObjectSessionID "S1" gives
            // "WhereExcludeExpression_ctl00xLinksS1".
            get { return "WhereExcludeExpression_" + ClientID.Replace("_", "x") + SessionManager.ObjectSessionID; }
        }

        [Browsable(true)]
        [DefaultValue(true)]
        public bool EnableWhereExcludeExpression
        {
            get { return _enableWhereExcludeExpression; }
            set { _enableWhereExcludeExpression = value; }
        }

        [DefaultValue(null)]
        private string WhereExcludeExpression
        {
            // The filter text sits under the unique key itself; the client receives only the key,
            // through the WhereExcludeExpressionID variable.
            get { return SessionManager.GetSessionData<string>(WhereExcludeExpressionUnique); }
            set { SessionManager.SetSessionData(WhereExcludeExpressionUnique, value); }
        }

        [Browsable(true)]
        [Category(("SPS Data Source"))]
        [Description(
            ("Filter criteria for the data to be displayed. Example 1: Only display relations of a specific type UsedInTypeSpsRessourceTypePrinter != null. Example 2: Only accounts not locked out. Locked = 0"))
        ]
        public string WhereClause
        {
            // Keyed by the server ID and empty when unset; applied when loading related rows in
            // bound mode and sent to the client with double quotes escaped.
            get { return (ViewState[WhereClauseUnique] ?? string.Empty) as string; }
            set { ViewState[WhereClauseUnique] = value; }
        }

        [Browsable(true)]
        [Category(("Appearance"))]
        [Description(("The 'New' button is shown for creating a new object by BrowseObject"))]
        [DefaultValue(("true"))]
        public bool EnableCreateNewObject
        {
            get { return Convert.ToBoolean(ViewState["EnableCreateNewObject"]); }
            set { ViewState["EnableCreateNewObject"] = value; }
        }

        [Browsable(true)]
        [Category(("Display"))]
        [Description(("The name of the layout template that should be loaded when the control is browsing data."))
        ]
        public string ColumnsLayoutTemplateName
        {
            get { return _columnsLayoutTemplateName; }
            set { _columnsLayoutTemplateName = value; }
        }

        private string AllowedTypesUnique
        {
            // Session or ViewState key holding the allowed type IDs; the client receives this key
            // rather than the list.
            get { return "AllowedTypes_" + ID; }
        }

        public ISessionDataContainer SessionManager
        {
            // Resolved on each access; AvailableTypes and BrowseWhereClause fall back to ViewState
            // when it returns null.
            get { return SPSSessionDataContainerHelper.GetContainer(this); }
        }

        private System.Collections.Generic.List<Guid> AvailableTypes
        {
            get
            {
                if (SessionManager == null)
                {
                    // Without a session container, the list lives in ViewState and is created
                    // there on first read.
                    object avalilableTypes = ViewState[AllowedTypesUnique];
                    if (avalilableTypes == null)
                        avalilableTypes = ViewState[AllowedTypesUnique] = new System.Collections.Generic.List<Guid>();
                    return (System.Collections.Generic.List<Guid>)avalilableTypes;
                }
                // With a session container, an empty list is stored on first read and returned.
                return SessionManager.GetSessionData<System.Collections.Generic.List<Guid>>(AllowedTypesUnique) ??
                       SessionManager.SetSessionData(AllowedTypesUnique, new System.Collections.Generic.List<Guid>());
            }
        }

        [Browsable(true)]
        [Category(("Display"))]
        [Description(("Array of available types separated ','"))]
        public string AllowedTypes
        {
            get { return _allowedTypes; }
            set
            {
                // A null or empty value is ignored, leaving the previous list and text in place.
                if (string.IsNullOrEmpty(value))
                    return;
                // Clearing first makes the list reflect only this value; for example "TypeA,TypeB"
                // yields two type IDs if both names resolve.
                AvailableTypes.Clear();
                _allowedTypes = value;
                string[] allowedTypesList = value.Split(',');
                foreach (string typesName in allowedTypesList)
                {
                    try
                    {
                        // A name that fails to resolve is traced and skipped, and the remaining
                        // names are still added.
                        AvailableTypes.Add(SPSDataEngineSchemaReader.TypeGetIDFromName(typesName));
                    }
                    catch (Exception E)
                    {
                        Trace.WriteLine(E.ToString());
                    }
                }
            }
        }

        [Browsable(true)]
        [Category(("SPS Data Source"))]
        [Description(
            ("Filter criteria for the data to be displayed in Browse window when are chosen new record. Example 1: Only display relations of a specific type UsedInTypeSpsRessourceTypePrinter <> null. Example 2: Only accounts not locked out. Locked = 0"))
        ]
        public string BrowseWhereClause
        {
            get
            {
                if (SessionManager == null)
                {
                    // Without a session container the value comes from ViewState and may be null.
                    return ViewState[BrowseWhereClauseUnique] as string; 
                }
                // With a session container an empty string is stored on first read, so this branch
                // does not return null.
                return SessionManager.GetSessionData<string>(BrowseWhereClauseUnique) ??
                       SessionManager.SetSessionData(BrowseWhereClauseUnique, string.Empty);
            }
            set
            {
                if (SessionManager != null)
                {
                    SessionManager.SetSessionData(BrowseWhereClauseUnique, value);
                }
                else
                {
                    ViewState[BrowseWhereClauseUnique] = value;
                }
            }
        }

        private string BrowseWhereClauseUnique
        {
            get { return "BrowseWhereClause_" + ID; }
        }

        private string
            WhereClauseUnique
        {
            get { return "WhereClause_" + ID; }
        }

        [Browsable(true)]
        [Category(("Display"))]
        [Description(("Set QuickFilter tabulator ID."))]
        public string QuickFilterTabId
        {
            // When unset, the boxed Guid.Empty fails the string cast, so the getter returns null,
            // which the pre-render script writes as an empty string.
            get { return (ViewState["_quickFilterTabId"] ?? Guid.Empty) as string; }
            set { ViewState["_quickFilterTabId"] = value; }
        }

        [Browsable(true)]
        [Description(("Function to be called when an item is deleted"))]
        public string OnItemDeletedEvent
        {
            // Script text returned to the client as the callback result after an item is removed.
            get { return ViewState["OnItemDeletedEvent"] as string; }
            set { ViewState["OnItemDeletedEvent"] = value; }
        }

        #region Items

        /// <summary>
        /// Created lazily; LoadReferencedObjects clears it and refills it in step with
        /// SelectedObjects.
        /// </summary>
        public Collection<SpsMultiTextBoxLinkItem> Items
        {
            get
            {
                if (_items == null)
                    _items = new Collection<SpsMultiTextBoxLinkItem>();
                return _items;
            }
        }

        #endregion Items

        public int ItemsCount
        {
            get { return _items.Count; }
        }

        public ISPSBoundControlsContainer Container
        {
            // The container is looked up on each access; DataObject is the object whose relations
            // are read and changed.
            get { return (SPSBoundControlsContainerHelper.GetContainer(this)); }
        }

        public SPSObject DataObject
        {
            get { return Container.SpsObject; }
        }

        #endregion Properties

        /// <remarks>
        /// Rien à voir avec les "filtres de sous-total".
        /// But: ne pas pouvoir sélectionner la même relation 2 fois.
        /// </remarks>
        public void ReloadWhereExcludeExpression()
        {
            // Filtre des sous-totaux sert a prevenir de choisir la meme relation 2 fois

            WhereExcludeExpression = string.Empty;

            // The filter is reset to empty first, so a disabled flag leaves no stale value. It
            // excludes rows of the referenced class whose back attribute already points to this
            // object, adjusted by the pending deleted and added expressions, so a relation cannot
            // be picked twice.
            if(_enableWhereExcludeExpression)
            {
                // Lire attributes de la class
                SPSReaderAttributeCollection attributes = SPSDataEngineSchemaReader.ClassAttributeCollection(SpsClass);

                // Lire attribute
                SPSReaderAttribute attribute = attributes[SpsAttribute];

                if (attribute == null)
                {
                    // Thrown when SpsAttribute is not an attribute of SpsClass.
                    throw new Exception(("Attribute specified in DisplayAttribute not found in referenced class."));
                }

                // For example, referenced class Rel, referenced attribute Owner and object ID X
                // give "ID NOT IN SUBQUERY(Rel as rc, rc.ID, rc.Owner.[Expression-ObjectID] = 'X'
                // ...)" followed by the pending expressions.
                WhereExcludeExpression = string.Format(
                    "ID NOT IN SUBQUERY({0} as rc, rc.ID, rc.{1}.[Expression-ObjectID] = '{2}' {3}) {4}",
                    attribute.ReferencedClassName,
                    attribute.ReferencedAttributeName,
                    DataObject.ObjectID,
                    TemporaryRelationObjects.GetDeletedASQLExpression(),
                    TemporaryRelationObjects.GetAddedASQLExpression(attribute.ReferencedClassName)
                    );
            }
        }

        public bool IsNonBoundMode
        {
            // Defaults to false; when true the data object is never touched, and relations exist
            // only in TemporaryRelationObjects.
            get { return (bool)(ViewState["IsNonBoundMode"] ?? false); }
            set { ViewState["IsNonBoundMode"] = value; }
        }

        private void AddRefs(string eventArg)
        {
            // The argument is "ADDREFS" followed by a global data key; for example "ADDREFSk1"
            // yields key "k1", whose stored text is a serialized table of selected object IDs.
            var addedRelationsParam = eventArg.Replace("ADDREFS", "");
            var added = new GuidToSelectedObjectInfoHashtable();
            added.DeserializeFromString(talnerex.SPS.Utility.SessionManager.GlobalDataManager.GetData<String>(addedRelationsParam));
            // The payload is cleared right after it is read and before the read-only check, so a
            // read-only control still consumes it.
            talnerex.SPS.Utility.SessionManager.GlobalDataManager.ClearData(addedRelationsParam);
            if (ReadOnly)
            {
                return;
            }
            try
            {
                foreach (Guid relObjectId in added.Keys)
                {
                    // In bound mode each ID becomes a relation on the data object; in both modes
                    // it is registered as new in the pending store.
                    if(!IsNonBoundMode)
                    {
                        DataObject.AddRef(SpsClass, SpsAttribute, relObjectId);
                    }
                    // Non-bound loading and the exclusion filter both read the IDs registered
                    // here.
                    TemporaryRelationObjects.RegisterNew(relObjectId);
                }
            }
            catch
            {
                // On any failure an alert is registered; IDs handled before the failure stay
                // added.
                Page.ClientScript.RegisterClientScriptBlock(
                    GetType(),
                    "SPSObjectMultiValueBoxAddRefsAlert",
                    "<script>alert(\"" +
                    GRM.GetString("Error.Cannot.Add.New.References") + "\");</script>");
            }
        }

        private void RemoveRefs(string eventArg)
        {
            if (ReadOnly)
            {
                return;
            }

            // Accepts a comma-separated list with an optional trailing comma; for example "g1,g2,"
            // gives two IDs, and the callback passes a single ID.
            string[] removeItems = eventArg.TrimEnd(',').Split(',');

            try
            {
                foreach (string item in removeItems)
                {
                    // A malformed ID throws into the catch below, and IDs removed before it stay
                    // removed.
                    Guid removeId = new Guid(item);
                    if (!IsNonBoundMode)
                    {
                        DataObject.RemoveRef(SpsClass, SpsAttribute, removeId);
                    }
                    TemporaryRelationObjects.RegisterRemoved(removeId);
                }
                
                // Rebuilding the filter lets removed relations be picked again in the browse
                // dialog.
                ReloadWhereExcludeExpression();
            }
            catch (Exception ex)
            {
                // Uses the same script key as AddRefs, so a page registers at most one of these
                // alerts per request; the message includes the exception text.
                Page.ClientScript.RegisterClientScriptBlock(
                    GetType(),
                    "SPSObjectMultiValueBoxAddRefsAlert",
                    "<script>alert(\"" +
                    GRM.GetString("Error.Cannot.Remove.References") + ": " + ex.Message + "\");</script>");
            }
        }

        protected virtual void CreateControl()
        {
            // The filter and the items are refreshed before the markup is built, so the list
            // reflects the latest adds and removals.
            ReloadWhereExcludeExpression();
            this.LoadReferencedObjects();

            #region Create Tree
            // Panel with one item control per entry in SelectedObjects.
            var myTreeView = new Panel();
            myTreeView.Attributes.Add("class", "MultiTextBoxLink");
            myTreeView.Attributes.Add("contenteditable", "false");
            foreach (MultiLinkItem item in SelectedObjects)
            {
                myTreeView.Controls.Add(new SpsMultiTextBoxLinkItem(item)
                                            {
                                                IsDblClickEnabled = IsDblClickEnabled
                                            });
            }
            #endregion Create Tree
                
            var treeCell = new TableCell();
            treeCell.Attributes.Add("class", "MultiTreeViewCell");
            treeCell.Controls.Add(myTreeView);

            var myRow = new TableRow();
            myRow.Attributes.Add("class", "alignLeft");
            myRow.Cells.Add(treeCell);

            var myTable = new Table();
            myTable.Attributes.Add("class", "MultiLinkView");
            myTable.CellPadding = 0;
            myTable.CellSpacing = 0;

            // Read-only controls get no lookup button, so nothing can be added.
            if (!ReadOnly)
            {
                var myButton = new HtmlButton { ID = "btnSelect" };
                myButton.Attributes.Add("class", "defaultSubmitInput");
                myButton.InnerHtml = ("...");
                // For example, the default gives
                // BrowseForMultiValueBoxObject('ctl00_Links','ctl00$Links'); passing the unique ID
                // lets the dialog post back ADDREFS to this control.
                myButton.Attributes.Add("onclick", String.Format("{0}('{1}','{2}');", OnLookupButtonClick, ClientID, UniqueID));

                var buttonCell = new TableCell();
                buttonCell.CssClass = "lookupButtonCell";
                buttonCell.Controls.Add(myButton);
                myRow.Cells.Add(buttonCell);
                // When an image URL is set, the image takes over: it gets the button's onclick
                // only while Enabled, and the button is hidden.
                if (!string.IsNullOrEmpty(ButtonImageUrl))
                {
                    var myImage = new Image();
                    myImage.ID = "LinkButtonImage";
                    myImage.Style.Add("margin-left", "5px");
                    
                    var myImageCell = new TableCell();

                    myImage.ImageUrl = ButtonImageUrl;
                    
                    if (Enabled)
                    {
                        myImage.Attributes.Add("onclick", myButton.Attributes["onclick"]);
                    }

                    myImageCell.Controls.Add(myImage);

                    myButton.Style.Add("display", "none");

                    myRow.Cells.Add(myImageCell);
                }
            }

            myTable.Rows.Add(myRow);

            Controls.Add(myTable);
        }

        public void LoadReferencedObjects()
        {
            // Both lists are cleared and then filled from the same rows, so they stay in step.
            Items.Clear();
            SelectedObjects.Clear();

            DataRowCollection rows;

            if (!IsNonBoundMode)
            {
                // Any existing level-1 fragment for this class and attribute is removed so that
                // Add creates a fresh one.
                if (DataObject.Related.Contains(SpsClass, SpsAttribute, 1))
                {
                    DataObject.Related.Remove(SpsClass, SpsAttribute, 1);
                }

                FragmentRequestRelated metainfo = DataObject.Related.Add(SpsClass, SpsAttribute, 1);


                // Look for string to be displayed
                string display = SPSDataEngineSchemaReader.ClassGetMetaInfo(metainfo.ClassID, "DisplayExpression");
                // With no display expression the column is selected as null.
                if (string.IsNullOrEmpty(display))
                {
                    display = "null";
                }
                // Rows are filtered by WhereClause and ordered by ID ascending.
                metainfo.Load(ColumnSelectOption.Explicit, display + " as DisplayExpression", WhereClause, 0, 0, new[] { "ID", "ASC" });
                rows = metainfo.DataTable.Rows;

                // Remove attribute since it will otherwise screw up for functions implemented as sub-selects.
                DataObject.Related.Remove(SpsClass, SpsAttribute, 1);
            }
            else
            {
                // Non-bound mode queries the other side of the relation: the first end that is not
                // this class and attribute, compared without case; for example ends Account.Groups
                // and Group.Members with SpsClass Account and SpsAttribute Groups select Group.
                ObjectRelation relation = SPSDataEngineSchemaReader.ObjectClasses[SpsClass].AttributeTable[SpsAttribute].ImplementedRelation;
                string classToSelectFrom = new ObjectAttribute[] { relation.RightAttribute, relation.LeftAttribute }
                    .Where(attr => 0 != String.Compare(attr.BelongsToSchemaObjectClass.Name, SpsClass, StringComparison.InvariantCultureIgnoreCase) ||
                                   0 != String.Compare(attr.Name, SpsAttribute, StringComparison.InvariantCultureIgnoreCase))
                    .Select(attr => attr.BelongsToSchemaObjectClass.Name).FirstOrDefault();
                string dispExpr = SPSDataEngineSchemaReader.ClassGetMetaInfo(classToSelectFrom, "DisplayExpression");
                if (string.IsNullOrEmpty(dispExpr))
                {
                    // Without a display expression a literal 'N/A' is shown.
                    dispExpr = "'N/A'";
                }
                FragmentRequestBase srcdata = new FragmentRequestBase(classToSelectFrom, ColumnSelectOption.Explicit, dispExpr + " as DisplayExpression");
                // With no pending new IDs, "1=2" returns no rows; otherwise an IN list of those
                // IDs is used.
                srcdata.Where = TemporaryRelationObjects.New.Length == 0 ? "1=2" : BuildInCondition("ID", TemporaryRelationObjects.New);
                srcdata.Load();
                rows = srcdata.DataSet.Tables[0].Rows;
            }

            // Each row must supply ID, DisplayExpression, Expression-ObjectID and
            // Expression-TypeID columns; ReadOnly is passed to every item.
            foreach (DataRow row in rows)
            {
                var myItem = new MultiLinkItem((Guid)row["ID"], Convert.ToString(row["DisplayExpression"]), ClientID, (Guid)row["Expression-ObjectID"], (Guid)row["Expression-TypeID"], ReadOnly);
                SelectedObjects.Add(myItem);
                Items.Add(new SpsMultiTextBoxLinkItem(myItem));
            }
        }

        /// <summary>
        /// Builds a SQL IN condition from supplied array of Guids
        /// </summary>
        /// <param name="fieldName">The field to be IN</param>
        /// <param name="values">Array of values in the IN list.</param>
        /// <returns>Complete IN condition</returns>
        public static string BuildInCondition(string fieldName, Guid[] values)
        {
            // For example, "ID" with two GUIDs a and b gives "ID IN ('a','b')"; an empty array
            // gives "ID IN ()", which is why the caller substitutes "1=2".
            bool firstpart = false;

            StringBuilder selectionList = new StringBuilder();

            selectionList.Append(fieldName);
            selectionList.Append(" IN (");

            foreach (Guid val in values)
            {
                if (firstpart)
                {
                    selectionList.Append(",");
                }

                selectionList.Append("'");
                selectionList.Append(val);
                selectionList.Append("'");

                firstpart = true;
            }
            selectionList.Append(")");

            return selectionList.ToString();
        }

        /// <summary>
        /// Reads the hidden field that pre-render registers empty and client script fills with IDs
        /// to remove; called from OnLoad.
        /// </summary>
        public void RemoveUnnecessaryRefs()
        {
            // Remove relation from object
            if (!string.IsNullOrEmpty(Page.Request["hidItemsToRemove_" + ClientID]))
            {
                // Remove refs from it
                RemoveRefs(Page.Request["hidItemsToRemove_" + ClientID]);
            }
        }

        // Event handlers

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Required state is updated only when the validator accepts the control.
            if (IsValid)
            {
                SPSBoundControlsHelper.UpdateRequiredState(this, null);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Defines StartRemoveRefCallBack, which the client script uses to remove single items.
            RegisterClientCallbackEventRemoveRefs();

            ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/SpsMultiTextBoxLink.js", true,
                new[] { "_resGridBrowseTitle" }, new[] { _res.GetAsmString("BrowseObject.Title") });

            // Starts the client side once the document is ready.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "initControl_" + ClientID,
                $@"<script>$(document).ready(function () {{initMultiTextBoxLink(""{ClientID}"")}});</script>");

            Guid clientClassId = SPSDataEngineSchemaReader.ClassGetIDFromName(_objectClassName);

            // Fails the render when the bound attribute is missing from the class.
            if (!SPSDataEngineSchemaReader.ClassAttributeCollection(clientClassId).Contains(_objectAttributeName))
                throw new Exception("The attribute was not found.");

            Guid objectClassId = SPSDataEngineSchemaReader.ClassAttributeCollection(clientClassId)[_objectAttributeName].ReferencedClassID;
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsMultiObjectVariable_" + ClientID,
                $@"<script lang=""jscript"">var {ClientID}_ObjectClassID = ""{objectClassId}"";</script>");

            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsMultiFltrVariable_" + ClientID,
                $@"<script lang=""jscript"">var {ClientID}_QuickFltrTabulatorID = ""{QuickFilterTabId}"";</script>");

            // Double quotes are escaped so the clause fits inside the JavaScript string literal.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsMultiBrowseWhereVariable_" + ClientID,
                $@"<script lang=""jscript"">var {ClientID}_BrowseWhereClause = ""{BrowseWhereClause.Replace("\"", "\\\"")}"";</script>");

            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsMultiAllowedTypesVariable_" + ClientID,
                $@"<script lang=""jscript"">var {ClientID}_AllowedTypesID = ""{AllowedTypesUnique}"";</script>");

            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsMultiColumnsLayoutTemplateVariable_" + ClientID,
                $@"<script lang=""jscript"">var {ClientID}_ColumnsLayoutTemplateName = ""{ColumnsLayoutTemplateName}"";</script>");

            // Uses the referenced class's culture text, falls back to its name, and stays empty
            // when no class was resolved; the result is JavaScript-encoded.
            string classCultureInfo = string.Empty;
            if (_referencedClassID != Guid.Empty)
            {
                classCultureInfo = SPSDataEngineSchemaReader.ClassGetCultureInfo(_referencedClassID);
                if (string.IsNullOrEmpty(classCultureInfo)) classCultureInfo = SPSDataEngineSchemaReader.ClassGetNameFromID(this._referencedClassID);
            }
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsMultiDisplClassNameVariable_" + ClientID,
                $@"<script lang=""jscript"">var {ClientID}_DisplClassName = ""{
                    HtmlEncoder.JavaScriptStringEncode((!string.IsNullOrEmpty(classCultureInfo)
                                ? classCultureInfo
                                : string.Empty), false)}"";</script>");

            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsMultiEnableCreateNewObjectVariable_" + ClientID,
                $@"<script lang=""jscript"">var {ClientID}_EnableCreateNewObject = ""{
                    Convert.ToString(EnableCreateNewObject)}"";</script>");

            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsMultiObjectSessionIDVariable_" + ClientID,
                $@"<script lang=""jscript"">var {ClientID}_ObjectSessionID = ""{SessionManager.ObjectSessionID}"";</script>");


            // Sends the session key, not the filter text; the dialog uses the key to find the
            // exclusion filter.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsMultiWhereExcludeVariable_" + ClientID,
                $@"<script lang=""jscript"">var {ClientID}_WhereExcludeExpressionID = ""{
                    WhereExcludeExpressionUnique}"";</script>");

            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SpsMultiWhereVariable_" + ClientID,
                $@"<script lang=""jscript"">var {ClientID}_WhereClause = ""{
                    WhereClause.Replace("\"", "\\\"")}"";</script>");

            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "DisplayNameColumnHidden_" + ClientID,
                $@"<script lang=""jscript"">var {ClientID}_DisplayNameColumnHidden = ""{
                    Convert.ToString(DisplayNameColumnHidden)}"";</script>");

            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "DisplayNameColumnWidth_" + ClientID,
                $@"<script lang=""jscript"">var {ClientID}_DisplayNameColumnWidth = ""{
                    DisplayNameColumnWidth}"";</script>");

            // Registered empty on each render; the client fills it with comma-separated IDs, which
            // OnLoad consumes on the next postback.
            Page.ClientScript.RegisterHiddenField("hidItemsToRemove_" + ClientID, string.Empty);
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // Children are rebuilt from scratch, and their view state is discarded because it
            // would not match the new tree.
            Controls.Clear();
            CreateControl();
            ClearChildViewState();
        }

        // Events

        #region Implementation of IPostBackEventHandler

        public virtual void RaisePostBackEvent(string eventArg)
        {
            // Only ADDREFS arguments are handled; any other postback argument is ignored.
            if(eventArg.StartsWith("ADDREFS"))
            {
                AddRefs(eventArg);
            }
        }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            // The security check can make the control read-only but never clears ReadOnly; it runs
            // before base.OnLoad.
            ReadOnly |= SPSBoundControlsContainerHelper.GetContainer(this).CheckSecurity(this);
            base.OnLoad(e);

            Ajax.Utility.RegisterTypeForAjax(typeof(AjaxServices), Page);

            // Save referenced types ID
            _referencedClassID = SPSDataEngineSchemaReader.ClassAttributeCollection(
                SPSDataEngineSchemaReader.ClassGetIDFromName(_objectClassName))[_objectAttributeName].ReferencedClassID;

            // Removals posted from the client are applied during load.
            RemoveUnnecessaryRefs();
        }

        protected void RegisterClientCallbackEventRemoveRefs()
        {
            ClientScriptManager cs = Page.ClientScript;

            // Builds an asynchronous callback that sends RefId as the argument, with the client ID
            // as context, to the named success and error handlers.
            string callback = cs.GetCallbackEventReference(
                this,
                "RefId",
                "RemoveRefCallBack",
                $@"""{ClientID}""",
                "RemoveRefCallBackError",
                true);

            // Wraps the callback in StartRemoveRefCallBack(RefId) for client script to call.
            cs.RegisterClientScriptBlock(
                GetType(),
                "RunCallback",
                $@"function StartRemoveRefCallBack(RefId){{{callback};}}",
                true);
        }

        #region Implementation of ICallbackEventHandler

        public void RaiseCallbackEvent(string eventArgument)
        {
            _callbackArgument = eventArgument;
        }

        public string GetCallbackResult()
        {
            string onItemDeleted = OnItemDeletedEvent ?? string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(_callbackArgument))
                {
                    // A malformed argument parses to Guid.Empty and removes nothing; a valid ID
                    // goes through RemoveRefs.
                    Guid removeId = ConvertHelper.ParseGuid(_callbackArgument, Guid.Empty);
                    if (removeId != Guid.Empty)
                    {
                        RemoveRefs(_callbackArgument);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString(), "ERROR");
                // On an exception the client gets an alert script instead of the item-deleted
                // handler.
                onItemDeleted = $@"alert({BaseWebForm.PrepareScriptString(_res.GetTypeString("Error") + ex.Message, true)});";
            }

            return onItemDeleted;
        }

        #endregion

        #region ISPSBoundControl Members

        public bool ReadOnly
        {
            // Defaults to false; set by OnLoad security checks and by RefreshControl.
            get { return (bool)(ViewState["_ReadOnly"] ?? false); }
            set { ViewState["_ReadOnly"] = value; }
        }

        public virtual void RefreshControl()
        {
            // Callbacks skip the refresh.
            if (Page.IsCallback) return;

            if (!IsValid)
            {
                // An invalid control is made read-only, which hides the lookup button on the next
                // build.
                ReadOnly = true;
            }
        }

        public bool IsValid
        {
            // Asks the validator on each access.
            get { return SPSObjectBoundValidator.IsValid(this); }
        }

        public bool IsDblClickEnabled
        {
            // Defaults to true and is passed to each item control.
            get { return (bool) (ViewState["_IsDblClickEnable"] ?? true); }
            set { ViewState["_IsDblClickEnable"] = value; }
        }

        #endregion
    }
}
