/*
 * Serves AJAX calls from the bound text-box link controls: it keeps per-object where clauses and
 * selections in a session container, runs fragment queries and returns rendered HTML or small
 * serializable result objects to the client. Where clauses reach the session through the Update
 * methods, and GetSearchQueryHtmlTable later reads the stored clause back and combines it with the
 * clause sent by the caller. Session access goes through GetSessionData and SetSessionData, which
 * check the key and the object session GUID first. The tree-view methods pass a comma-separated
 * list of "guid:expression" pairs back and forth. The refresh method returns it and the search
 * method reads its last pair to find the parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

using log4net;
using Ajax;

using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.SPS.WebUI.Components.Controls.FilterControls;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    /// <summary>
    /// Serializable result of a single-fragment lookup, sent to the client so a link control can
    /// show the chosen fragment's display text and identifiers.
    /// </summary>
    [Serializable]
    public class AjaxSpsFragmentHolder
    {
        private Guid _ReferencedFragmentID;
        public Guid ReferencedFragmentID
        {
            get { return _ReferencedFragmentID; }
            set { _ReferencedFragmentID = value; }
        }

        private Guid _ReferencedClassID;
        public Guid ReferencedClassID
        {
            get { return _ReferencedClassID; }
            set { _ReferencedClassID = value; }
        }

        private string _ReferencedClassName;
        public string ReferencedClassName
        {
            get { return _ReferencedClassName; }
            set { _ReferencedClassName = value; }
        }

        private Guid _ReferencedObjectID;
        public Guid ReferencedObjectID
        {
            get { return _ReferencedObjectID; }
            set { _ReferencedObjectID = value; }
        }

        private Guid _ReferencedObjectTypeID;
        public Guid ReferencedObjectTypeID
        {
            get { return _ReferencedObjectTypeID; }
            set { _ReferencedObjectTypeID = value; }
        }

        private string _DisplayExpression;
        public string DisplayExpression
        {
            get { return _DisplayExpression; }
            set { _DisplayExpression = value; }
        }

        private string _DisplayText;
        public string DisplayText
        {
            get { return _DisplayText; }
            set { _DisplayText = value; }
        }

        public AjaxSpsFragmentHolder()
        {
        }

        /// <summary>
        /// Runs the lookup at construction time: it queries the class for the row whose ID equals
        /// fragmentID and fills the fields from that row. A fragmentID that is not a GUID string
        /// makes new Guid throw before any query is run.
        /// </summary>
        public AjaxSpsFragmentHolder(string className, string fragmentID, string displayExpression)
        {
            // The field keeps the argument as passed, so it can stay empty even when the query
            // below uses the class's default display expression.
            _ReferencedClassName = className;
            _ReferencedFragmentID = new Guid(fragmentID);
            _DisplayExpression = displayExpression;

            string unionizedExpression = null;

            // Only the local parameter is replaced here, with the class's "DisplayExpression" meta
            // info, so the query always has an expression to select.
            if (string.IsNullOrEmpty(displayExpression))
                displayExpression =
                    SPSDataEngineSchemaReader.ClassGetMetaInfo(SPSDataEngineSchemaReader.ClassGetIDFromName(className),
                                                               "DisplayExpression");
            // The alias gives the computed display text a fixed column name, which is read back
            // from the result row below.
            unionizedExpression = displayExpression + " AS DisplayExpression"
                ;

            FragmentRequestList requestList = new FragmentRequestList();
            // Minimal column selection plus the aliased expression keeps the query to the columns
            // this holder needs.
            FragmentRequestBase base0 = new FragmentRequestBase(className, ColumnSelectOption.Minimal, unionizedExpression);
            base0.Where = string.Format("ID = '{0}'", fragmentID);
            requestList.Add(base0);
            requestList.Load();

            // Fields are filled only for a non-empty class name, a fragment ID that is not the
            // empty GUID, and exactly one result row. Zero rows or several rows take the else
            // branch.
            if (!string.IsNullOrEmpty(ReferencedClassName) && !string.IsNullOrEmpty(fragmentID) && fragmentID.Length > 0 && fragmentID != Guid.Empty.ToString() && requestList.ListDataSet.Tables.Count > 0 && requestList.ListDataSet.Tables[0].Rows != null && requestList.ListDataSet.Tables[0].Rows.Count == 1)
            {
                DataRow dr = requestList.ListDataSet.Tables[0].Rows[0];
                if (unionizedExpression != null)
                    _DisplayText = dr["DisplayExpression"].ToString();
                // Class name and class ID are taken from the request object after loading rather
                // than from the argument.
                _ReferencedClassName = base0.ClassName;
                _ReferencedClassID = base0.ClassID;
                // The object and type IDs are optional columns, and each is read only when the
                // result table contains it, otherwise Guid.Empty is used.
                if (dr.Table.Columns.Contains("Expression-ObjectID"))
                    _ReferencedObjectID = (Guid)dr["Expression-ObjectID"];
                else
                    _ReferencedObjectID = Guid.Empty;
                if (dr.Table.Columns.Contains("Expression-TypeID"))
                    _ReferencedObjectTypeID = (Guid)dr["Expression-TypeID"];
                else
                    _ReferencedObjectTypeID = Guid.Empty;
            }
            else
            {
                // On a failed lookup the IDs are reset and the display expression is cleared.
                // DisplayText stays unset and ReferencedFragmentID keeps the parsed argument.
                _ReferencedClassID = Guid.Empty;
                _ReferencedObjectTypeID = Guid.Empty;
                _ReferencedObjectID = Guid.Empty;
                _DisplayExpression = string.Empty;
            }
        }
    }

    /// <summary>
    /// Serializable payload for the search popup: the rendered HTML plus the selection index, item
    /// count and item and fragment lists that the client script reads.
    /// </summary>
    [Serializable]
    public class AjaxPopupObjectsMenu
    {
        private string _InnerHtml = string.Empty;
        public string InnerHtml
        {
            get { return _InnerHtml; }
        }
        
        private string _ControlID;
        public string ControlID
        {
            get { return _ControlID; }
            set { _ControlID = value; }
        }
        
        private int _ItemSelected;
        public int ItemSelected
        {
            get { return _ItemSelected; }
        }

        private int _ItemCount;
        public int ItemCount
        {
            get { return _ItemCount; }
        }

        private StringCollection _ItemCollection;
        public StringCollection ItemCollection
        {
            get { return _ItemCollection; }
        }

        private ArrayList _FragmentCollection;
        public ArrayList FragmentCollection
        {
            get { return _FragmentCollection; }
        }

        /// <summary>
        /// The initializer value is always overwritten by Init, so an instance made with the short
        /// constructor has width -1.
        /// </summary>
        private int _width = 100;
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        private FilterMode _filterMode;

        public FilterMode FilterMode
        {
            get { return _filterMode; }
            set { _filterMode = value; }
        }

        /// <summary>
        /// Short form for list popups, which fixes FilterMode.List and width -1.
        /// </summary>
        public AjaxPopupObjectsMenu(string innerHtml, int itemSelected, int itemCount, StringCollection itemCollection, ArrayList fragmentCollection, string ctlID)
        {
            Init(itemSelected, innerHtml, itemCount, itemCollection, fragmentCollection, ctlID, FilterMode.List, -1);
        }

        public AjaxPopupObjectsMenu(string innerHtml, int itemSelected, int itemCount, StringCollection itemCollection, ArrayList fragmentCollection, string ctlID, FilterMode filterMode, int width)
        {
            Init(itemSelected, innerHtml, itemCount, itemCollection, fragmentCollection, ctlID, filterMode, width);
        }

        /// <summary>
        /// Shared by both constructors, so that every field is assigned in one place.
        /// </summary>
        private void Init(int itemSelected, string innerHtml, int itemCount, StringCollection itemCollection, ArrayList fragmentCollection, string ctlID, FilterMode filterMode, int width)
        {
            _ItemSelected = itemSelected;
            _InnerHtml = innerHtml;
            _ItemCount = itemCount;
            _ItemCollection = itemCollection;
            _FragmentCollection = fragmentCollection;
            _ControlID = ctlID;
            _filterMode = filterMode;
            _width = width;
        }

    }

    public sealed class AjaxServices
    {
        /// <summary>
        /// Class-level logger, used by the tree-view search to log its inputs and errors.
        /// </summary>
        private static readonly ILog Log = LoggerManager.GetLogger();

#region Ajax-Services for Role-Dimensions control

        /// <summary>
        /// This Ajax-Services update the session data depends of the suiteable changed parameter's.
        /// The currently we have three parameter's to update: requltFormat, allowedTypes and whereClause.
        /// Result format included in the key name.
        /// </summary>
        /// <example>
        /// Caller - AjaxServices.UpdateRoleDimensionsWhereClause(_objectSessionId, SessionKeyGenerator.GenerateWhereClauseKey(ResultFormat), whereClause).
        /// This method is responsible to update the where clause defined through a parameter.
        /// </example>
        /// <returns>true - if the key and the session id are valid, false - otherwise</returns>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static bool UpdateRoleDimensionsWhereClause(string objectSessionId, string key, string whereClause)
        {
            // Rejects an empty key or an object session ID that does not match the GUID pattern,
            // so nothing reaches the session container with bad input.
            if (string.IsNullOrEmpty(key) || !IsGuidValid(objectSessionId))
            {
                return false;
            }

            // Unlike the TextBoxLink variant, this one replaces the stored clause instead of
            // combining it. A null or empty whereClause is accepted and stored as given, and the
            // method returns true whether or not a write took place.
            var sessionClause = GetSessionData<string>(objectSessionId, key);
            if (sessionClause != whereClause)
            {
                SetSessionData<string>(objectSessionId, key, whereClause);
            }

            return true;
        }

        #endregion

        #region Ajax-Services for bound control's

        /// <summary>
        /// This Ajax-Services update the session data depends of the suiteable changed parameter's.
        /// TextBoxLink control specific only. The rule for updating the where clause is it will
        /// be nested into each other via "and" function.
        /// </summary>
        /// <example>
        /// Caller - AjaxServices.UpdateTextBoxLinkWhereClause(_objectSessionId, whereClauseKey, whereClause).
        /// This method is responsible to update the where clause defined through a parameter.
        /// </example>
        /// <returns>true - if the key, the where clause and the session id are valid, false - otherwise</returns>
        [AjaxMethod(HttpSessionStateRequirement.ReadWrite)]
        public static bool UpdateTextBoxLinkWhereClause(string objectSessionId, string key, string whereClause)
        {
            // An empty where clause is refused here, so this method can add clauses but never
            // clear the stored one.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(whereClause) || !IsGuidValid(objectSessionId))
            {
                return false;
            }

            var sessionClause = GetSessionData<string>(objectSessionId, key);
            // The first clause for a key is stored as it is. Each later, different clause is
            // joined to the stored one with "and", e.g. stored "A" plus "B" becomes "(A) and (B)".
            // An identical clause leaves the session untouched.
            if (string.IsNullOrEmpty(sessionClause))
            {
                SetSessionData<string>(objectSessionId, key, whereClause);
            }
            else if (sessionClause != whereClause) 
            {
                SetSessionData<string>(objectSessionId, key, string.Format("({0}) and ({1})", sessionClause, whereClause));
            }

            return true;
        }

        /// <summary>
        /// This Ajax-Services builds the search result popup of the TextBoxLink control.
        /// TextBoxLink control specific only.
        /// </summary>
        /// <example>
        /// Caller - AjaxServices.GetSearchQueryHtmlTable(_controlInfo.ReferencedClassName, whereClause, _whereClauseExpressionUnique, _searchElementGuid, _txtSearchValue.Text, SelectedItemIndex, RequestedFragmentCount, selectedTypesSessionID).
        /// This method combines the where clause with the one stored in the session and uses the grid layout name from the XML descriptor.
        /// </example>
        /// <returns>the popup menu holding the rendered list or grid</returns>
        [AjaxMethod]
        public static AjaxPopupObjectsMenu GetSearchQueryHtmlTable(string className, string whereClause, string whereClauseExpressionUnique, string searchAttribute, string searchValue, int itemSelected, int requestedFragment, string xmlInfo, string allowedTypesSessionID)
        {
            try
            {
                // The incoming clause is checked against the class schema before it is used. A
                // failure throws, which is traced and rethrown by the catch below.
                if (!string.IsNullOrEmpty(whereClause))
                    WhereExpressionParser.Validate(SPSDataEngineSchemaReader.ClassGetIDFromName(className), whereClause);

                // All control settings (filter mode, session ID, grid layout, CSS classes, display
                // column options) come from the serialized control info sent with the request.
                var textBoxLinkInfo = SerializeHelper.Deserialize<TextBoxLinkInfo>(xmlInfo);
                var filterMode = textBoxLinkInfo.LinkControlInfo.FilterMode;
                
                var allowedTypes = new List<Guid>();
                // Allowed types are read only when both the session key and the control's object
                // session ID are present. GetSessionData can return null, which the check further
                // down allows for.
                if (!string.IsNullOrEmpty(allowedTypesSessionID) && !string.IsNullOrEmpty(textBoxLinkInfo.ObjectSessionID))
                {
                    allowedTypes = GetSessionData<List<Guid>>(textBoxLinkInfo.ObjectSessionID, allowedTypesSessionID);
                }

                // When a unique session key is given, the clause stored under it is ANDed with the
                // incoming clause, e.g. stored "A" with incoming "B" gives "((B) and (A))". If
                // nothing is stored, the allowed-type filter is used in its place.
                if (!string.IsNullOrEmpty(whereClauseExpressionUnique) && !string.IsNullOrEmpty(textBoxLinkInfo.ObjectSessionID))
                {
                    var origWhereClause = GetSessionData<string>(textBoxLinkInfo.ObjectSessionID, whereClauseExpressionUnique);
                    if (!string.IsNullOrEmpty(origWhereClause))
                    {
                        whereClause = UpdateWhereClause(origWhereClause, whereClause);
                    }
                    else
                    {
                        // Allowed types take effect only when no stored clause exists for the
                        // unique key.
                        if (allowedTypes != null && allowedTypes.Count > 0)
                        {
                            // Builds one OR chain with the newest type first, e.g. types T1 then
                            // T2 give "(UsedInTypeT2 IS NOT NULL) OR (UsedInTypeT1 IS NOT NULL) OR
                            // ". Each type name is resolved from its ID through the schema reader.
                            var expression = allowedTypes.Aggregate(string.Empty, (current, allowedType) => string.Format("(UsedInType{1} IS NOT NULL) OR {0}", current, SPSDataEngineSchemaReader.TypeGetNameFromID(allowedType)));
                            // Cuts the four trailing characters " OR " left by the last Aggregate
                            // step. The Count check above keeps this from running on an empty
                            // string.
                            expression = expression.Substring(0, expression.Length - 4);
                            whereClause = UpdateWhereClause(expression, whereClause);
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(whereClause))
                {
                    // Without a session context, the caller's clause is only wrapped in
                    // parentheses.
                    whereClause = string.Format("({0})", whereClause);
                }

                var textBoxLinkFilterGridCSSClassInfo = textBoxLinkInfo.LinkControlInfo.FilterGridCSSClasses;
                LinkInfo linkInfo =
                    new LinkInfo(
                        className,
                        whereClause,
                        searchAttribute,
                        searchValue,
                        itemSelected,
                        textBoxLinkInfo.LinkControlInfo.ClientID,
                        textBoxLinkInfo.LinkControlInfo.SelectionColor,
                        textBoxLinkInfo.FilterGridLayout,
                        requestedFragment,
                        textBoxLinkFilterGridCSSClassInfo,
                        textBoxLinkInfo.AutoGenerateDisplayNameColumn,
                        textBoxLinkInfo.DisplayNameColumnHidden,
                        textBoxLinkInfo.DisplayNameColumnWidth);

                // Any filter mode other than Grid falls back to the list view. Both views produce
                // the AjaxPopupObjectsMenu through Build.
                TextBoxLinkView linkCtl;
                if (filterMode == FilterMode.Grid)
                {
                    linkCtl = new TextBoxLinkGridView(linkInfo);
                }
                else
                {
                    linkCtl = new TextBoxLinkListView(linkInfo);
                }
                return linkCtl.Build();
            }
            catch (Exception ex)
            {
                // Logs the exception to trace output and rethrows it, so the AJAX caller still
                // receives the error.
                Trace.WriteLine(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Puts the caller's clause first and the added expression second inside one pair of outer
        /// parentheses. When the caller's clause is empty, it returns the added expression
        /// unchanged.
        /// </summary>
        private static string UpdateWhereClause(string newExpression, string whereClause)
        {
            if (!String.IsNullOrEmpty(whereClause))
            {
                return string.Format("(({0}) and ({1}))", whereClause, newExpression);
            }
            return string.Format("{0}", newExpression);
        }

        /// <summary>
        /// AJAX-enabled function returns the fragment holder used for fragment selection.
        /// </summary>
		[AjaxMethod]
        public static AjaxSpsFragmentHolder GetAjaxSpsFragment(string className, string fragmentId, string displayExpression)
        {
            // Uses the same class meta-info fallback as the holder, so the holder receives a
            // non-empty expression and stores it.
            if (string.IsNullOrEmpty(displayExpression))
                displayExpression =
                    SPSDataEngineSchemaReader.ClassGetMetaInfo(SPSDataEngineSchemaReader.ClassGetIDFromName(className),
                                                               "DisplayExpression");
            AjaxSpsFragmentHolder fragHolder = new AjaxSpsFragmentHolder(className, fragmentId, displayExpression);

            return fragHolder;
        }

        /// <summary>
        /// AJAX-enabled function returns the fragment id by class and ObjectID equivalent
        /// </summary>
        [AjaxMethod]
        public static string GetAjaxFragmentIdByObjectId(string className, string objectId)
        {
            FragmentRequestList requestList = new FragmentRequestList();
            FragmentRequestBase base0 = new FragmentRequestBase(className, ColumnSelectOption.Minimal,
                                                                string.Empty);
            // Single quotes are doubled before the value is placed in the quoted literal, and null
            // is treated as an empty string.
            base0.Where = string.Format("[Expression-ObjectID] = '{0}'", (objectId ?? string.Empty).Replace("'", "''"));
            requestList.Add(base0);
            requestList.Load();

            // A fragment ID is returned only for exactly one match. No match or several matches
            // return the empty GUID's string form.
            if (requestList.ListDataSet.Tables.Count > 0 && requestList.ListDataSet.Tables[0].Rows != null && requestList.ListDataSet.Tables[0].Rows.Count == 1)
            {
                return requestList.ListDataSet.Tables[0].Rows[0]["ID"].ToString();
            }
            Guid guid = Guid.Empty;
            return guid.ToString();
        }

        #region Methods for MultiTextBoxLink control

        [AjaxMethod]
        public static string RefreshMultiTextBoxLinkControl(string sessionKey, string key, string selectedKey, string keyID, string displayMember, string valueMember, string clientID)
        {
            if (!ConvertHelper.IsGuid(sessionKey))
                new Exception("Session Key is not Guid");

            // The session key is parsed with Guid.Empty as the fallback value, and the rest of the
            // arguments pass through unchanged.
            return CreateControl(ConvertHelper.ParseGuid(sessionKey, Guid.Empty), key, selectedKey, keyID, displayMember, valueMember, clientID);
        }

        private static string CreateControl(Guid sessionKey, string key, string selectedKey, string keyID, string displayMember, string valueMember, string clientID)
        {
            // Reads the selected rows stored under selectedKey for this session and has
            // MultiTextBoxLink build the table from them.
            Table tbl = MultiTextBoxLink.PrepareContent(SessionDataContainerHelper.GetSessionData<List<DataRow>>(sessionKey, selectedKey), sessionKey.ToString(), key, selectedKey, keyID, displayMember, valueMember, clientID,
                                                        false);

            StringBuilder sb = new StringBuilder();
            // The table is rendered into a string buffer, so the caller gets HTML markup rather
            // than a control.
            HtmlTextWriter writer = new HtmlTextWriter(new StringWriter(sb));
            tbl.RenderControl(writer);

            return sb.ToString();
        }

        [AjaxMethod]
        public static void RemoveMultiTextBoxLinkItem(string sessionKey, string selectedKey, string keyID, string value)
        {
            // new Guid throws on a malformed session key. The rows are changed in place on the
            // list returned by the session helper, with no set call afterwards.
            List<DataRow> selectedRows = SessionDataContainerHelper.GetSessionData<List<DataRow>>(new Guid(sessionKey), selectedKey);
            // Walks from the end, so a removal does not shift rows that have not been checked yet.
            // Every row whose keyID column equals the value is removed, not just the first.
            for (int i = selectedRows.Count; i > 0; i--)
            {
                if (selectedRows[i - 1][keyID].ToString() == value)
                {
                    selectedRows.Remove(selectedRows[i - 1]);
                }
            }
        }

        #endregion

        #region Methods for TreeViewTextBoxLink control

        /// <summary>
        /// This Ajax-Services update the TreeViewTextBoxLink view, dependent of how we have already build the tree structure and value in form.
        /// Two major cases is: Broadcrump  and standard.
        /// </summary>
        /// <param name="value">formatted the fragment expression like "fragmentID:expression value,fragmentID2:expression value2"</param>
        /// <param name="xmlControlInfo">serialized a control information inside xml formatted string</param>
        /// <returns>returns the object container with new updated html and refresh value</returns>
        [AjaxMethod]
        public static AjaxTreeViewFragmentHolder RefreshTreeViewTextBoxLinkControl(string value, string xmlControlInfo)
        {
            // Control settings such as display mode, client ID, freeze flag and expressions come
            // from the serialized control info.
            TreeViewTextBoxLinkInfo linkInfo = SerializeHelper.Deserialize<TreeViewTextBoxLinkInfo>(xmlControlInfo);
            if (string.IsNullOrEmpty(linkInfo.LinkControlInfo.ClientID))
                new Exception("ClientID is Empty!");

            TreeViewDisplayMode mode = linkInfo.DisplayMode;

            System.Collections.Generic.List<Guid> references = new List<Guid>();
            System.Collections.Generic.List<string> expressions = new List<string>();

            // The incoming pair list is sanitized before it is parsed, and this sanitized value is
            // also what comes back when no references remain.
            string safeValue = HtmlSanitizer.SanitizeHtml(value); // Sanitize the value!
            // Splits the value into two parallel lists, one of fragment GUIDs and one of
            // expressions, in order.
            TreeViewTextBoxLink.PrepareFragments(safeValue, references, expressions);

            // In breadcrumb mode a single reference is expanded: the lists are handed to the data
            // helper together with the control's parent, filter and recursive expressions, and the
            // lists it leaves behind are rendered.
            if (mode == TreeViewDisplayMode.Broadcrump && references.Count == 1)
            {
                //We have to unwrap fragment and re-build tree from root and to depth.
                Unwrap(references[0], references, expressions, linkInfo);
            }

            // In standard mode only the last pair is kept, e.g. "g1:A,g2:B" is reduced to g2 with
            // B.
            if (mode == TreeViewDisplayMode.Standard && references.Count > 0)
            {
                //we have to cut up to end.
                Guid lastRef = references[references.Count -1];
                string lastExp = expressions[expressions.Count - 1];
                references.Clear();
                expressions.Clear();
                references.Add(lastRef);
                expressions.Add(lastExp);
            }

            TreeViewTextBoxLink link = new TreeViewTextBoxLink();
            link.FreezeRootNode = linkInfo.FreezeRootNode;
            // The table is built from the unencoded expressions. URL encoding below applies only
            // to the returned value.
            Table tbl = link.CreateControl(references, expressions, linkInfo);
            StringBuilder sb = new StringBuilder();
            HtmlTextWriter writer = new HtmlTextWriter(new StringWriter(sb));
            tbl.RenderControl(writer);

            for (int i = 0; i < expressions.Count; i++)
            {
                // Encoding each expression keeps commas or colons inside an expression from
                // breaking the "guid:expression" format that is built next.
                expressions[i] = HtmlEncoder.UrlEncode(expressions[i]);
            }

            string refreshValue = String.Empty;
            for (int i = 0; i < references.Count; i++)
            {
                // Rebuilds the pair list in order, e.g. references g1, g2 with expressions A, B
                // give "g1:A,g2:B". The loop assumes both lists have the same length.
                refreshValue = refreshValue + references[i].ToString() + ":" + expressions[i] + (i < references.Count - 1 ? "," : "");
            }

            // With no references left, the sanitized input is returned as the value so the client
            // keeps its previous state.
            if (string.IsNullOrEmpty(refreshValue))
                return new AjaxTreeViewFragmentHolder(sb.ToString(), safeValue);
            
            return new AjaxTreeViewFragmentHolder(sb.ToString(), refreshValue);
        }

        /// <summary>
        /// The breadcrumb mode relies on the two lists being filled in place by the helper rather
        /// than returned.
        /// </summary>
        private static void Unwrap(Guid guid, System.Collections.Generic.List<Guid> ds, System.Collections.Generic.List<string> text, TreeViewTextBoxLinkInfo controlInfo)
        {
            TreeViewTextBoxLinkDataHelper.PrepareTreeViewSequence(guid,
                                                                  ds,
                                                                  text,
                                                                  controlInfo.DisplayExpression,
                                                                  controlInfo.ParentNameExpression,
                                                                  controlInfo.ReferencedClassName,
                                                                  controlInfo.NodeFilterExpression,
                                                                  controlInfo.RecursiveWhereExpression);
        }

        #region private methods

        /// <summary>
        /// Drops empty entries from the comma list, e.g. "a,,b," becomes "a,b".
        /// </summary>
        private static string ReformatCollectionString(string prevCollection)
        {
            return string.Join(",", prevCollection.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries));
        }

        #endregion

        /// <summary>
        /// This Ajax-Services returns the search result by TreeView searched partial value and the parent into where clause.
        /// The parent will be obtained from the previous refresh values, in formatted fragments values with expressions.
        /// </summary>
        /// <example>
        /// Caller - AjaxServices.GetTreeViewTextBoxLinkSearchResult(prevRefreshCollection, _txtSearchValue.Text, xmlInfoForTextBoxLink).
        /// This method is responsible to update the where clause with the stored parent defined through a parameter.
        /// </example>
        /// <param name="prevRefreshCollection">A string collection - "parentReference:Expression, childReference:Expression2, subChildReference:Expression3" </param>
        /// <param name="searchValue">Search Value</param>
        /// <param name="xmlInfo">Serialized control's information</param>
        /// <returns>The search result with the rendered html, the refresh values and the items count</returns>
        [AjaxMethod]
        public static TreeViewTextBoxLinkSearchResult GetTreeViewTextBoxLinkSearchResult(string prevRefreshCollection, string searchValue, string xmlInfo)
        {
            try
            {
                Log.DebugFormat("Collection : {0}, search value : {1}, info : {2}", prevRefreshCollection, searchValue,xmlInfo);
                var linkInfo = SerializeHelper.Deserialize<TreeViewTextBoxLinkInfo>(xmlInfo);
                var filterMode = linkInfo.LinkControlInfo.FilterMode;
                // Normalized before parsing, so stray or trailing commas do not produce empty
                // elements.
                prevRefreshCollection = ReformatCollectionString(prevRefreshCollection);

                string whereClause = string.Empty;
                var elements = string.IsNullOrEmpty(prevRefreshCollection) ? null : TreeViewTextBoxLink.GetTreeViewTems(prevRefreshCollection);
                
                // try to get parent from the prev prevRefreshCollection values
                string parent = string.Empty;
                // The parent is the GUID before the first ':' in the last element, e.g.
                // "g1:Root,g2:Child" gives Parent ='g2'. An empty GUID or no elements searches the
                // root level with "Parent is null". A malformed GUID throws and is logged and
                // rethrown below.
                if (!string.IsNullOrEmpty(prevRefreshCollection) 
                    && elements != null && elements.Length > 0 
                    && Guid.Empty != new Guid((parent = elements[elements.Length - 1]).Split(':')[0].Trim()))
                {
                    whereClause = string.Format("Parent ='{0}'", parent.Split(':')[0].Trim());
                }
                else
                {
                    whereClause = "Parent is null";
                }

                var textBoxLinkFilterGridCSSClassInfo = linkInfo.LinkControlInfo.FilterGridCSSClasses;
                // The search starts at item 0 with no grid layout and no requested fragment count,
                // and matches the search value against the display expression under the parent
                // clause.
                LinkInfo linkSearchParamInfo = 
                    new LinkInfo(
                        linkInfo.ReferencedClassName,
                        whereClause,
                        linkInfo.DisplayExpression,
                        searchValue,
                        0,
                        linkInfo.LinkControlInfo.ClientID,
                        linkInfo.LinkControlInfo.SelectionColor,
                        string.Empty,
                        0,
                        textBoxLinkFilterGridCSSClassInfo,
                        linkInfo.NodeFilterExpression);

                // List mode uses the list view, and every other mode falls through to the grid
                // view. Both return the search result with HTML, refresh values and count.
                if (filterMode == FilterMode.List)
                {
                    TreeViewTextBoxLinkListView linkCtl = new TreeViewTextBoxLinkListView(new TreeViewLinkInfo(linkSearchParamInfo));
                    return linkCtl.GetSearchResult();
                }
                TreeViewTextBoxLinkGridView grindCtrl = new TreeViewTextBoxLinkGridView(new TreeViewLinkInfo(linkSearchParamInfo));
                return grindCtrl.GetSearchResult();
            }
            catch (Exception ex)
            {
                // Only the exception message is logged before it is rethrown to the AJAX caller.
                Log.Error(ex.Message);
                throw;
            }
        }
        
        #endregion

        #endregion
        
        #region Methods for MultiValueBox

        /// <summary>
        /// Removes Items from the Session
        /// </summary>
        /// <param name="sessionId">
        /// The session Id.
        /// </param>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <param name="fragmentId">
        /// The fragment Id.
        /// </param>
        [AjaxMethod]
        public static void RemoveMultiValueItems(string sessionId, string key, string fragmentId)
        {
            // Unlike GetSessionData, this path does no validation, so a malformed session ID or
            // fragment ID throws FormatException.
            Collection<MultiLinkItem> items = GetSessionDataForMultiValueBox<Collection<MultiLinkItem>>(sessionId, key);
            MultiLinkItem removeItem = null;
            // Only the first item whose ObjectId matches is removed. With no match the collection
            // is written back unchanged.
            foreach(MultiLinkItem item in items)
            {
                if (item.ObjectId == new Guid(fragmentId))
                {
                    removeItem = item;
                    break;
                }
            }

            if (removeItem != null)
                items.Remove(removeItem);

            // The collection is stored again under the same key after the removal.
            SetSessionDataForMultiValueBox(sessionId, key,items);
        }

        /// <summary>
        /// Reads straight from the container and, unlike GetSessionData, does not check the key or
        /// the session ID first.
        /// </summary>
        private static T GetSessionDataForMultiValueBox<T>(string objectSessionID, string key)
        {
            return SessionDataContainerHelper.GetSessionData<T>(new Guid(objectSessionID), key);
        }

        /// <summary>
        /// Sets the Session-Objects into the bound object-session container based by given session key
        /// </summary>
        /// <param name="objectSessionID">Session-Id</param>
        /// <param name="key">Component internal session key or Global DataObjectSession key</param>
        /// <param name="sessionData">object stored into object-session container</param>
        /// <returns>previous stored object into object-session container, null - if there is not the same session key found</returns>
        /// <remarks> Used for MultiValue dialog  to Add Items to the SessionDataObject</remarks>
        private static T SetSessionDataForMultiValueBox<T>(string objectSessionID, string key, T sessionData)
        {
            return SessionDataContainerHelper.SetSessionData<T>(new Guid(objectSessionID), key, sessionData);
        }
        #endregion

        #region Neccessary Shared-Methods depends of AJAX implemention

        /// <summary>
        /// The private constructor prevents instances, since every service is a static method.
        /// </summary>
        private AjaxServices()
        {
        }

        /// <summary>
        /// Accepts the 8-4-4-4-12 hex form only. Null or empty input is rejected before the regex
        /// runs.
        /// </summary>
        private static bool IsGuidValid(string guid)
        {
            if (string.IsNullOrEmpty(guid)) return false;

            // matching a GUID, curly braces optional...
            const string pattern = @"^\{?[a-fA-F\d]{8}-([a-fA-F\d]{4}-){3}[a-fA-F\d]{12}\}?$";

            return Regex.IsMatch(guid, pattern);
        }

        /// <summary>
        /// Invalid input returns default(T) instead of throwing, so callers see null for reference
        /// types and have to allow for it.
        /// </summary>
        private static T GetSessionData<T>(string objectSessionId, string key)
        {
            if (string.IsNullOrEmpty(key) || !IsGuidValid(objectSessionId))
            {
                return default(T);
            }

            return SessionDataContainerHelper.GetSessionData<T>(new Guid(objectSessionId), key);
        }

        /// <summary>
        /// Returns default(T) and writes nothing when the key or session ID is invalid. Otherwise
        /// it returns whatever the session container's set call returns.
        /// </summary>
        public static T SetSessionData<T>(string objectSessionId, string key, T sessionData)
        {
            if (string.IsNullOrEmpty(key) || !IsGuidValid(objectSessionId))
            {
                return default(T);
            }

            return SessionDataContainerHelper.SetSessionData(new Guid(objectSessionId), key, sessionData);
        }
        #endregion

        #region private classes

        /// <summary>
        /// Return type of the tree-view refresh: Content carries the rendered table HTML and Value
        /// carries the pair list for the client to keep.
        /// </summary>
        [Serializable]
        public class AjaxTreeViewFragmentHolder
        {
            private string _content;
            public string Content
            {
                get { return _content; }
                set { _content = value; }
            }

            private string _value;
            public string Value
            {
                get { return _value; }
                set { _value = value; }
            }

            public AjaxTreeViewFragmentHolder(string content, string value)
            {
                _content = content;
                _value = value;
            }
        }

        /// <summary>
        /// Return type of the tree-view search: the rendered results, the refresh values for each
        /// row and the number of items found.
        /// </summary>
        [Serializable]
        public class TreeViewTextBoxLinkSearchResult
        {
            private string _innerHtml = string.Empty;
            public string InnerHtml
            {
                get { return _innerHtml; }
                set { _innerHtml = value; }
            }

            private int _itemsCount;
            public int ItemsCount
            {
                get { return _itemsCount; }
                set { _itemsCount = value; }
            }

            private StringCollection _refreshValuesCollection;
            public StringCollection RefreshValuesCollection
            {
                get { return _refreshValuesCollection; }
                set { _refreshValuesCollection = value; }
            }

            public TreeViewTextBoxLinkSearchResult(string innerHtml, StringCollection refreshValuesCollection, int itemsCount)
            {
                InnerHtml = innerHtml;
                RefreshValuesCollection = refreshValuesCollection;
                ItemsCount = itemsCount;
            }
        }
        #endregion
    }
}
