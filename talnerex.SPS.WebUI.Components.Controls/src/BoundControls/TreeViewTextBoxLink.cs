/*
 * A server control that shows a chain of tree nodes as clickable items, or only the last node in
 * non-Broadcrump modes, and keeps that chain in view state as two parallel lists: SPSFragmentIDs
 * and SPSDisplaysText. It trades the chain with the browser through a hidden field named ClientID
 * + "_Hidden". OnPreRender writes the field from GetFragments, and OnLoad parses the posted value
 * back through PrepareFragments and GetTreeViewTems. OnLoad then makes the last id the current
 * SpsFragmentID and raises FragmentReferencedChanged when that id changes. CreateChildControls
 * builds the rendered table through CreateControl, and OnPreRender copies the settings into HTML
 * attributes and registers the client scripts. Assigning an id outside the chain clears both lists
 * and flags a rebuild, which the first of OnLoad or CreateChildControls performs.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls.FilterControls;
using talnerex.SPS.WebUI.Components.Logic;
using SC = System.Collections.Generic;
using SR = talnerex.SPS.WebUI.Resources;
using System.Xml.Serialization;
using System.Xml;
using System.Text;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
        /// <summary>
        /// With ChildrenAsProperties set, nested elements in the markup set properties of the
        /// control instead of being parsed as child controls.
        /// </summary>
        [ParseChildren(ChildrenAsProperties = true)]
        public class TreeViewTextBoxLink : CompositeControl
        {
            #region Fields

            /// <summary>
            /// The three CSS info objects are plain fields, not view state, so a value assigned in
            /// code has to be assigned again on every request.
            /// </summary>
            private TreeViewTextBoxLinkCSSClassInfo _CSSClassInfo = new TreeViewTextBoxLinkCSSClassInfo();
            private TreeViewTextBoxLinkItemCSSClassInfo _itemCSSClassInfo = new TreeViewTextBoxLinkItemCSSClassInfo();
            private FilterGridCSSClassInfo _filterGridCSSClasses = new FilterGridCSSClassInfo();
            /// <summary>
            /// These defaults are used by the matching properties when their view-state entry is
            /// missing or null.
            /// </summary>
            protected string DefaultOnLookupButtonClick = "BrowseForTreeDataObjects";
            protected string DefaultOnTreeViewTextBoxLinkClick = "TreeViewTextBoxLinkOnClick";
            protected string DefaultTreeViewTextBoxLinkInitScript = "TreeViewTextBoxLinkInit";
            /// <summary>
            /// These are the view-state keys for TreeBuilderFullTypeName, OnLookupButtonClick,
            /// OnTreeViewTextBoxLinkClick and TreeViewTextBoxLinkInitScript.
            /// </summary>
            private string _treeBuilderFullTypeNameViewStateKey = "TreeBuilderFullTypeName";
            private string _onLookupButtonClickViewStateKey = "OnLookupButtonClick";
            private string _onTreeViewTextBoxLinkClick = "OnTreeViewTextBoxLinkClick";
            private string _treeViewTextBoxLinkInitScriptViewStateKey = "TreeViewTextBoxLinkInitScript";
            /// <summary>
            /// CreateChildControls fills this with the id:text string from GetRefreshCollection,
            /// and OnPreRender emits it as the prevRefreshCollection attribute.
            /// </summary>
            private string _prevRefreshCollection = string.Empty;
            /// <summary>
            /// This field and the ones below are kept in memory only, so they last for one request
            /// unless set again from markup or code.
            /// </summary>
            private bool _allowNavigation = true;
            private string _referenceChangedEvent;
            protected static readonly log4net.ILog Log = LoggerManager.GetLogger();
            private long _delayInterval = 1000;
            private static readonly SR.ResHelper _res = SR.GRM.GetHelper(typeof (TreeViewTextBoxLink));
            private bool _autoPostBack;
            private string _selectionColor = "#ffe09c";
            /// <summary>
            /// The SpsFragmentID setter raises this flag when the new id is not in the chain. The
            /// first of OnLoad or CreateChildControls that sees it rebuilds the chain and clears
            /// the flag, so the rebuild runs once per request.
            /// </summary>
            private bool _prepareTreeViewSequence;
            /// <summary>
            /// Each match is one id:text entry. The first alternative takes a 36-character run of
            /// hex digits and dashes and lazily stops before the next comma that is followed by
            /// another such run. The second alternative takes the last id, its colon and the rest
            /// of the string. Commas inside a text therefore survive unless an id-shaped run
            /// follows them. For example, "A:x,y,B:z", where A and B are GUIDs, gives "A:x,y" and
            /// "B:z".
            /// </summary>
            private static readonly Regex _treeViewItemsPattern = new Regex("([a-fA-F0-9-]{36}).*?(?=((,[a-fA-F0-9-]{36})+))|([a-fA-F0-9-]{36}:.*?)$", RegexOptions.IgnoreCase);
            /// <summary>
            /// OnFragmentReferencedChanged raises this event from OnLoad when the posted chain ends
            /// on a different id.
            /// </summary>
            public event FragmentReferencedChangedHandler FragmentReferencedChanged;

            #endregion
            public override bool EnableTheming
            {
                // The getter returns true whatever the base setter stored.
                get { return true; }   
            }
            #region Public properties

            public TreeViewTextBoxLinkCSSClassInfo CSSClasses
            {
                get { return _CSSClassInfo; }
                set { _CSSClassInfo = value; }
            }

            public TreeViewTextBoxLinkItemCSSClassInfo ItemCSSClassInfo
            {
                get { return _itemCSSClassInfo; }
                set { _itemCSSClassInfo = value; }
            }
            public FilterGridCSSClassInfo FilterGridCSSClasses
            {
                get { return _filterGridCSSClasses; }
                set { _filterGridCSSClasses = value; }
            }

            /// <summary>
            /// Поле, содержащее имя типа, реализующего интерфейс <see cref="ITreeBuilder">SPS.Components.Controls.BoundControls.ITreeBuilder</see>
            /// </summary>
            public string TreeBuilderFullTypeName
            {
                // Returns an empty string rather than null when the value is unset. OnPreRender
                // emits it as the TreeBuilderFullTypeName attribute.
                get { return ViewState[_treeBuilderFullTypeNameViewStateKey] != null ? (string)ViewState[_treeBuilderFullTypeNameViewStateKey] : string.Empty; }
                set { ViewState[_treeBuilderFullTypeNameViewStateKey] = value; }
            }

            /// <summary>
            /// Показывает/скрывает кнопку, открывающую список для просмотра и выбора.
            /// </summary>
            public bool ShowLookupButton
            {
                get
                {
                    // Defaults to true when the value has never been set.
                    if (ViewState["_ShowLookupButton"] != null) return (bool)ViewState["_ShowLookupButton"];
                    return true;
                }
                set { ViewState["_ShowLookupButton"] = value; }
            }

            /// <summary>
            /// Имя js-функции, которая будет обработывать onclick event кнопки, открывающей список для просмотра и редактирования.
            /// </summary>
            public string OnLookupButtonClick
            {
                // CreateControl renders this as name('clientId', event) in the onclick of the
                // "..." lookup button.
                get { return ViewState[_onLookupButtonClickViewStateKey] != null ? (string)ViewState[_onLookupButtonClickViewStateKey] : DefaultOnLookupButtonClick; }
                set { ViewState[_onLookupButtonClickViewStateKey] = value; }
            }

            /// <summary>
            /// Имя js-функции, которая будет обработывать onclick event TreeViewTextBoxLink
            /// </summary>
            public string OnTreeViewTextBoxLinkClick
            {
                // CreateControl renders this as the onfocus handler of the items container, and
                // only when the control is editable.
                get { return ViewState[_onTreeViewTextBoxLinkClick] != null ? (string)ViewState[_onTreeViewTextBoxLinkClick] : DefaultOnTreeViewTextBoxLinkClick; }
                set { ViewState[_onTreeViewTextBoxLinkClick] = value; }
            }

            public string TreeViewTextBoxLinkInitScript
            {
                // Assigning null restores the default name. An empty string stops OnPreRender from
                // registering the startup script.
                get { return ViewState[_treeViewTextBoxLinkInitScriptViewStateKey] != null ? (string)ViewState[_treeViewTextBoxLinkInitScriptViewStateKey] : DefaultTreeViewTextBoxLinkInitScript; }
                set { ViewState[_treeViewTextBoxLinkInitScriptViewStateKey] = value; }
            }

            [Browsable(true)]
            [Category("Appearance")]
            [Description("Gets or sets the filter mode.")]
            [DefaultValue("")]
            public FilterMode FilterMode
            {
                get
                {
                    // Defaults to FilterMode.List when the value is unset.
                    return (FilterMode)(ViewState["_FilterMode"] ?? FilterMode.List);
                }
                set
                {
                    ViewState["_FilterMode"] = value;
                }
            }

            public string ReferenceChangedEvent
            {
                get { return _referenceChangedEvent; }
                set { _referenceChangedEvent = value; }
            }

            public bool AllowNavigation
            {
                get { return _allowNavigation; }
                set { _allowNavigation = value; }
            }

            public TreeViewDisplayMode DisplayMode
            {
                // Defaults to Broadcrump, which renders the whole chain. Other modes render only
                // the last node, and Standard also ignores the chain and uses SpsFragmentID alone.
                get { return (TreeViewDisplayMode)(ViewState["_DisplayMode"] ?? TreeViewDisplayMode.Broadcrump); }
                set { ViewState["_DisplayMode"] = value; }
            }

            #region Behavior Properties

            /// <summary>
            /// gets or sets a value indicating whether the control automatically initiates a postback if the reference has changed.
            /// </summary>
            [Browsable(true)]
            [Category("SPS Bahvior")]
            [Description("Automatically initiates a postback if the reference has changed.")]
            public bool AutoPostBack
            {
                get { return _autoPostBack; }
                set { _autoPostBack = value; }
            }

            /// <summary>
            /// Get/Set the time delay in miliseconds before the popup list will appeart.
            /// </summary>
            [Browsable(true)]
            [Category("SPS Bahavior")]
            [Description("Get/Set the time delay in miliseconds before the popup list will appear.")]
            public long DelayTimerInterval
            {
                get { return _delayInterval; }
                set { _delayInterval = value; }
            }

            public string SelectionColor
            {
                get { return _selectionColor; }
                set { _selectionColor = value; }
            }

            #endregion

            /// <summary>
            /// Gets or sets ReadOnly.
            /// </summary>
            public bool ReadOnly
            {
                // ReadOnly is only the inverse of Enabled, so it is stored wherever Enabled is
                // stored.
                get { return !Enabled; }
                set { Enabled = !value; }
            }

            /// <summary>
            /// Gets or sets SpsFragmentID.
            /// </summary>
            public Guid SpsFragmentID
            {
                get
                {
                    // The stored value is parsed with Guid.Empty passed as the fallback.
                    return ConvertHelper.ParseGuid(ViewState["_SPSFragmentID"], Guid.Empty);
                }
                set
                {
                    // The value is stored before the chain is adjusted, so the trimming below sees
                    // the new id already in place.
                    ViewState["_SPSFragmentID"] = value;

                    // When the id is already in the chain, the entries after it are trimmed. For
                    // example, with [A,B,C], setting B gives [A,B]. Setting D instead clears both
                    // lists and flags a rebuild.
                    if (SPSFragmentIDs.Contains(value))
                        DeleteSequnceEnd(value);
                    else
                    {
                        SPSFragmentIDs.Clear();
                        SPSDisplaysText.Clear();
                        _prepareTreeViewSequence = true;
                    }
                }
            }

            /// <summary>
            /// Получить или установить коллекцию объектов-представлений текущей последовательности записей, организованной на дереве
            /// </summary>
            public SC.List<Guid> SPSFragmentIDs
            {
                get
                {
                    // When the entry is missing, a new empty list is stored first. The returned
                    // list is the stored object itself, so Add, Remove and Clear on it change view
                    // state directly. Index i here must stay paired with index i in
                    // SPSDisplaysText.
                    object listObj = ViewState["_SPSFragmentIDs"];
                    if (listObj == null)
                        listObj = this.SPSFragmentIDs = new SC.List<Guid>();

                    return (SC.List<Guid>)listObj;
                }
                set { ViewState["_SPSFragmentIDs"] = value; }
            }

            /// <summary>
            /// Получить или установить описания узлов, связанных с объектами-представлениями текущей последовательности записей, организованной на дереве
            /// </summary>
            public SC.List<string> SPSDisplaysText
            {
                get
                {
                    // The lazy creation works as in SPSFragmentIDs. Callers must keep this list
                    // the same length and order as the ids, because GetFragments, DeleteSequnceEnd
                    // and CreateControl index both lists with the same index.
                    object listObj = ViewState["_SPSDisplaysText"];
                    if (listObj == null)
                        listObj = this.SPSDisplaysText = new SC.List<string>();

                    return (SC.List<string>)listObj;
                }
                set { ViewState["_SPSDisplaysText"] = value; }
            }

            public string SpsClass
            {
                get 
                {
                    if (ViewState["_spsClass"] == null)
                    {
                        new ArgumentException("SpsClass");
                    }
                    // Returns null when the key is unset or holds a value that is not a string.
                    return ViewState["_spsClass"] as string;
                }
                set { ViewState["_spsClass"] = value; }
            }

            public string SpsClassStruct
            {
                get 
                {
                    if (ViewState["_SpsClassStruct"] == null)
                    {
                        new ArgumentException("SpsClassStruct");
                    }
                    return ViewState["_SpsClassStruct"] as string;
                }
                set { ViewState["_SpsClassStruct"] = value; }
            }

            public string NodeNameExpression
            {
                get 
                {
                    if (ViewState["_nodeNameExpression"] == null)
                    {
                        new ArgumentException("NodeNameExpression");
                    }
                    return ViewState["_nodeNameExpression"] as string;
                }
                set { ViewState["_nodeNameExpression"] = value; }
            }

            public string ParentNameExpression
            {
                get 
                {
                    if (ViewState["_parentNameExpression"] == null)
                    {
                        new ArgumentException("ParentNameExpression");
                    }
                    return ViewState["_parentNameExpression"] as string;
                }
                set { ViewState["_parentNameExpression"] = value; }
            }

            public string FilterExpression
            {
                get 
                {
                    if (ViewState["_filterExpression"] == null)
                    {
                        new ArgumentException("FilterExpression");
                    }
                    return ViewState["_filterExpression"] as string;
                }
                set { ViewState["_filterExpression"] = value; }
            }

            public string NodeFilterExpression
            {
                // Returns null when unset, and OnPreRender then writes that null into the
                // NodeFilterExpression attribute.
                get { return ViewState["_nodeFilterExpression"] as string; }
                set { ViewState["_nodeFilterExpression"] = value; }
            }

            /// <summary>
            /// Freeze Root node 
            /// </summary>
            public bool FreezeRootNode
            {
                // Defaults to false. When true, CreateControl renders the first breadcrumb item
                // read-only even if the control is editable.
                get { return ViewState["FreezeRootNode"] != null ? (bool)ViewState["FreezeRootNode"] : false; }
                set { ViewState["FreezeRootNode"] = value; }
            }

            public string RecursiveWhereExpression
            {
                get { return ViewState["RecursiveWhereExpression"] as string; }
                set { ViewState["RecursiveWhereExpression"] = value; }
            }

            #endregion

            #region Private methods

            /// <summary>
            /// Создаёт значения refreshCollection, исходя из переданных данных.
            /// Это значения, которые будут сохранены в коллекции Attributes объекта управления, в атрибуте refreshCollection.
            /// </summary>
            /// <param name="fragmentIDs">collection of fragment identifiers</param>
            /// <param name="displaysText">collcetion of responding display string</param>
            /// <returns></returns>
            private string GetRefreshCollection(SC.List<Guid> fragmentIDs, SC.List<string> displaysText)
            {
                // In Broadcrump mode, each id is joined to its text by a colon and the pairs are
                // separated by commas, with an empty text when displaysText is shorter. For
                // example, ids [A,B] with texts ["Root"] give "A:Root,B:". Unlike GetFragments,
                // this method does not encode the text.
                StringBuilder sb = new StringBuilder();
                if (DisplayMode == TreeViewDisplayMode.Broadcrump)
                {
                    for (int i = 0; i < fragmentIDs.Count; i++)
                    {
                        sb.AppendFormat("{0}:{1}", fragmentIDs[i], displaysText.Count > i ? displaysText[i] : string.Empty);

                        if (i < fragmentIDs.Count - 1)
                            sb.Append(',');
                    }
                }
                else
                {
                    // In non-Broadcrump modes an empty list gives last = -1, and indexing
                    // fragmentIDs then throws. Callers must pass at least one id. The text is the
                    // last entry of displaysText, as in CreateControl.
                    int last = fragmentIDs.Count - 1;
                    sb.AppendFormat("{0}:{1}", fragmentIDs[last], displaysText.Count > 0 ? displaysText[displaysText.Count - 1] : string.Empty);
                }

                return sb.ToString();
            }

            private void DeleteSequnceEnd(Guid fragmentID)
            {
                // Walks back from the end and removes entries from both lists until the last id
                // equals fragmentID. For example, [A,B,C] trimmed to A removes C, then B, and
                // stops. If the id is absent, both lists end up empty. SPSDisplaysText must be at
                // least as long as SPSFragmentIDs, or RemoveAt throws.
                int Count = SPSFragmentIDs.Count;
                if (Count < 1) return;

                // index and Count go down together, so index - 1 always points at the current last
                // entry.
                int index = Count;
                while (Count > 0)
                {
                    if (SPSFragmentIDs[index - 1] == fragmentID)
                    {
                        return;
                    }
                    SPSFragmentIDs.RemoveAt(index - 1);
                    SPSDisplaysText.RemoveAt(index - 1);
                    index--;
                    Count--;
                }
            }

            private string GetFragments()
            {
                // Builds the value of the hidden field in the form id:text,id:text. Empty lists
                // give an empty string, and OnLoad skips parsing an empty posted value.
                string fragment = string.Empty;
                if (SPSFragmentIDs.Count > 0)
                {
                    for (int i = 0; i < SPSFragmentIDs.Count; i++)
                    {
                        // The text goes through HtmlEncoder.UrlEncode, and PrepareFragments
                        // URL-decodes it when the field is posted back.
                        string displayText = HtmlEncoder.UrlEncode(SPSDisplaysText[i]);
                        string s = i == 0 ? string.Empty : ",";
                        fragment += s + SPSFragmentIDs[i].ToString() + ":" + displayText;
                    }
                }

                return fragment;
            }

            #region Events

            /// <summary>
            /// Raises the event with the new id only when at least one handler is attached.
            /// Subclasses can override this method to react before or instead of the handlers.
            /// </summary>
            protected virtual void OnFragmentReferencedChanged(Guid fragmentReferencedID)
            {
                if (FragmentReferencedChanged != null)
                    FragmentReferencedChanged(this, fragmentReferencedID);
            }

            #endregion
            #endregion

            #region Methods

            private string SerializeControlInfo()
            {
                // Builds the same settings object as CreateChildControls, but without Height.
                // OnPreRender emits the serialized result as the ControlInfo attribute.
                TreeViewTextBoxLinkInfo info = new TreeViewTextBoxLinkInfo(DisplayMode, ReadOnly, SpsClassStruct, ShowLookupButton, CSSClasses, FilterGridCSSClasses, ItemCSSClassInfo, 
                                                                            SelectionColor, ClientID, NodeNameExpression, ParentNameExpression, NodeFilterExpression, FilterMode, OnLookupButtonClick, RecursiveWhereExpression);
                
                info.AllowNavigation = AllowNavigation;
                info.FreezeRootNode = FreezeRootNode;
                info.OnTreeViewTextBoxLinkClick = OnTreeViewTextBoxLinkClick;

                return SerializeHelper.Serialize<TreeViewTextBoxLinkInfo>(info);
            }
            public static string SerializeCssInfoClass(object info)
            {
                // Produces TypeName(prop:value,prop:value); with property names in lowercase, in
                // the order reflection returns them. For the default
                // TreeViewTextBoxLinkCSSClassInfo, that gives pairs such as
                // maintablecssclassinfo:treelinkView. For DeserializeCssInfoClass to read the
                // string back, no value may contain ':', ',', '(' or ')'.
                StringBuilder sb = new StringBuilder();
                Type t = info.GetType();
                sb.Append(t.Name + "(");
                PropertyInfo[] p = t.GetProperties();
                for (int i = 0; i < p.Length; i ++)
                {
                    sb.AppendFormat("{0}:{1}", p[i].Name.ToLower(), p[i].GetValue(info,null));
                    if (i < p.Length - 1)
                    { sb.Append(','); }
                }
                sb.Append(");");
                return sb.ToString();
            }
            
            public static object DeserializeCssInfoClass(string info, Type CssInfoClassType)
            {
                // The pattern matches the type name followed by a bracketed list of name:value
                // pairs. Only the first match is used, and the method returns null when there is
                // no match.
                string input = string.Format(@"{0}[(](([^:,()]+:[^:,()]+,)*[^:,()]+:[^:,()]+)+[)]", CssInfoClassType.Name);
                Regex r = new Regex(input);
                StringBuilder sb;
                if (r.Matches(info).Count > 0)
                    sb = new StringBuilder(r.Matches(info)[0].ToString());
                else
                {
                    return null;
                }
                // Only the number of pairs matters here: it selects a public constructor with
                // exactly that many string parameters. If no such constructor exists,
                // GetConstructor returns null and the call to GetParameters throws.
                string[] propertylist = sb.ToString().Split(new char[] {',' });
                Type[] typelist = new Type[propertylist.Length];
                ConstructorInfo cons;
                ParameterInfo[] param ;
                object[] value ;
                for (int i = 0; i < propertylist.Length; i++)
                {  typelist[i] = typeof(string);}
                // Strips the type name and the brackets, so only the pairs are left to search.
                sb.Replace(CssInfoClassType.Name, string.Empty).Replace("(", string.Empty).Replace(")", string.Empty);
                cons = CssInfoClassType.GetConstructor(typelist);
                param = cons.GetParameters();
                value = new object[param.Length];
                for (int i = 0; i < param.Length; i ++)
                {
                    // Each constructor parameter is filled from the pair whose name equals the
                    // parameter name in lowercase, so parameter names must match property names
                    // ignoring case. A missing pair makes the [0] index throw.
                    Regex parameterRegex = new Regex(string.Format(@"{0}:[^:,()]+", param[i].Name.ToLower()));
                    string parameterText = parameterRegex.Matches(sb.ToString())[0].ToString();
                    // The value is the part after the first colon, passed as a string.
                    value[i] = parameterText.Split(new char[] { ':' })[1];
                }
                return cons.Invoke(value);
            }
            
            protected override void CreateChildControls()
            {
                // Clearing first keeps repeated calls from adding a second table.
                Controls.Clear();


                Guid[] fragmentIDs;
                // Standard mode renders only SpsFragmentID. CreateControl still takes its text
                // from the last entry of SPSDisplaysText.
                if (DisplayMode == TreeViewDisplayMode.Standard)
                {
                    fragmentIDs = new Guid[] { SpsFragmentID };
                }
                else
                {
                    // This runs a rebuild still pending from a SpsFragmentID assignment made after
                    // OnLoad. Clearing the flag keeps it from running again in the same request.
                    if (_prepareTreeViewSequence)
                    {
                        TreeViewTextBoxLinkDataHelper.PrepareTreeViewSequence(SpsFragmentID, SPSFragmentIDs, SPSDisplaysText, NodeNameExpression, ParentNameExpression, SpsClassStruct, NodeFilterExpression, RecursiveWhereExpression);
                        _prepareTreeViewSequence = false;
                    }

                    fragmentIDs = SPSFragmentIDs.ToArray();
                }

                TreeViewTextBoxLinkInfo info = new TreeViewTextBoxLinkInfo(DisplayMode, ReadOnly, SpsClassStruct, ShowLookupButton, CSSClasses, FilterGridCSSClasses, ItemCSSClassInfo,
                                                                            SelectionColor, ClientID, NodeNameExpression, ParentNameExpression, NodeFilterExpression, FilterMode, OnLookupButtonClick, RecursiveWhereExpression);

                info.FreezeRootNode = FreezeRootNode;
                // Height is copied only when it is set, and CreateControl then applies it to the
                // container.
                if (!Height.IsEmpty) info.Height = Height.ToString();
                
                info.AllowNavigation = AllowNavigation;
                info.OnTreeViewTextBoxLinkClick = this.OnTreeViewTextBoxLinkClick;
                info.ReadOnly = ReadOnly;

                // Both the table and the refresh string are built from copies of the id array, so
                // later changes to SPSFragmentIDs do not affect them.
                Controls.Add(CreateControl(new SC.List<Guid>(fragmentIDs), SPSDisplaysText, info));

                _prevRefreshCollection = GetRefreshCollection(new SC.List<Guid>(fragmentIDs), SPSDisplaysText);
            }

            protected override void OnInit(EventArgs e)
            {
                base.OnInit(e);

                // This runs on every request, so any BackColor set in markup is replaced with
                // white.
                BackColor = Color.White;
            }

            protected override void OnLoad(EventArgs e)
            {
                // A rebuild flagged during earlier stages runs here, before the posted hidden
                // field is read. When that field has a value, PrepareFragments replaces whatever
                // the rebuild produced.
                if (_prepareTreeViewSequence)
                {
                    TreeViewTextBoxLinkDataHelper.PrepareTreeViewSequence(SpsFragmentID, SPSFragmentIDs, SPSDisplaysText, NodeNameExpression, ParentNameExpression, SpsClassStruct, NodeFilterExpression, RecursiveWhereExpression);
                    _prepareTreeViewSequence = false;
                }


                // This reads the same field name that OnPreRender registers, so the chain
                // round-trips through the browser.
                if (!string.IsNullOrEmpty(Page.Request[ClientID + "_Hidden"]))
                {
                    Guid lastSpsFragmentID = SpsFragmentID;
                    PrepareFragments(Page.Request[ClientID + "_Hidden"], SPSFragmentIDs, SPSDisplaysText);
                    if (SPSFragmentIDs.Count > 0)
                    {
                        // Assigning the last id of the chain leaves the chain unchanged, because
                        // the setter finds that id at the end. When the parsed chain is empty,
                        // assigning Guid.Empty clears both lists and flags a rebuild for
                        // CreateChildControls.
                        SpsFragmentID = SPSFragmentIDs[SPSFragmentIDs.Count - 1];
                    }
                    else
                    {
                        SpsFragmentID = Guid.Empty;
                    }

                    // The event fires only when the final id differs from the id held before
                    // parsing.
                    if (SpsFragmentID != lastSpsFragmentID)
                    {
                        OnFragmentReferencedChanged(SpsFragmentID);
                    }
                }

                // The base call raises the Load event after the chain is updated, so Load handlers
                // see the new SpsFragmentID.
                base.OnLoad(e);
            }

            protected override void OnPreRender(EventArgs e)
            {
                Ajax.Utility.RegisterTypeForAjax(typeof(AjaxServices), Page);

				// Attributes.Add replaces an existing key, just as the indexer does.
				Attributes.Add("prevRefreshCollection", _prevRefreshCollection);
                Attributes["SpsClass"] = SpsClass;
                Attributes["SpsClassStruct"] = SpsClassStruct;
                Attributes["NodeNameExpression"] = NodeNameExpression;
                Attributes["ParentNameExpression"] = ParentNameExpression;
                Attributes["FilterExpression"] = FilterExpression;
                Attributes["NodeFilterExpression"] = NodeFilterExpression;
                Attributes["DisplayMode"] = DisplayMode.ToString();
                Attributes["ReadOnly"] = ReadOnly.ToString();
                // The value is lowercased so the rendered attribute reads true or false.
                Attributes["AutoPostBack"] = AutoPostBack.ToString().ToLower();
                Attributes["DelayTimerInterval"] = DelayTimerInterval.ToString();
                Attributes["SelectionColor"] = SelectionColor;
                Attributes["FilterMode"] = FilterMode.ToString();
                Attributes.Add("ItemCssClassError", ItemCSSClassInfo.ErrorCssClass);
                Attributes.Add("ItemCssClass", ItemCSSClassInfo.CssClass);
                Attributes.Add("ControlInfo", SerializeControlInfo());
                Attributes.Add("ReferencedID", SpsFragmentID.ToString());                
                // Overwrites the ReadOnly attribute set above, so the rendered value is the
                // lowercase form.
                Attributes.Add("ReadOnly", ReadOnly.ToString().ToLower());
                Attributes.Add("TreeBuilderFullTypeName", TreeBuilderFullTypeName);
                if (!string.IsNullOrEmpty(ReferenceChangedEvent))
                {
                    // The handler name becomes a call that passes the control's element. For
                    // example, "onRefChanged" renders as
                    // onRefChanged(document.getElementById('clientId'));.
                    Attributes.Add("ReferenceChangedEvent", ReferenceChangedEvent + "(document.getElementById('" + ClientID + "'));");
                }
                else
                    Attributes.Add("ReferenceChangedEvent", string.Empty);

                ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/TreeViewTextBoxLinkObject.js", false);
                ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/PopupPositionHelper.js", false);
                ScriptHelper.RegisterScriptFile(Page, "/SPS/Controls/BoundControls/TreeViewTextBoxLink.js", true, new string[0], new string[0]);

                // The field carries the chain as comma-separated id:encodedText pairs, and OnLoad
                // reads it back on postback.
                Page.ClientScript.RegisterHiddenField(ClientID + "_Hidden", GetFragments());
                if (!string.IsNullOrEmpty(TreeViewTextBoxLinkInitScript))
                {
                    // The key includes ClientID so that each instance registers its own script.
                    // The init function is bound to both the readystatechange "complete" state and
                    // DOMContentLoaded, so it can be called more than once. The doubled braces are
                    // literal braces for string.Format.
                    Page.ClientScript.RegisterStartupScript(typeof(TreeViewTextBoxLink),
                        "TreeViewTextBoxLinkInit" + ClientID,
                        string.Format(
                        @"addEvent(document, 'readystatechange',function(){{ if (document.readyState == ""complete"") {{{0}('{1}');}}}});
    					addEvent(window, 'DOMContentLoaded',function(){{ {0}('{1}');}});", TreeViewTextBoxLinkInitScript, ClientID), true);
                }

                base.OnPreRender(e);
            }

            public override void RenderEndTag(HtmlTextWriter writer)
            {
                base.RenderEndTag(writer);

                // The script is written after the end tag, so the element already exists when
                // getElementById runs.
                writer.Write(
                    "<script>SPS.Controls_TreeViewTextBoxLink.RegisterReadOnlyFunction(document.getElementById('{0}'));</script>", ClientID);
            }

            /// <summary>
            /// Create control
            /// </summary>
            /// <param name="fragmentIDs">коллекция идентификаторов объектов-представлений, полученных из текущей последовательности записей</param>
            /// <param name="displaysText">коллекция описаний узлов, связанных с объектами-представлениями. порядок должен совпадать с порядком во входной коллекции fragmentIDs</param>
            /// <param name="info">helper object for having all info for control</param>
            /// <returns>object of type <see cref="Table"/></returns>
            public Table CreateControl(SC.List<Guid> fragmentIDs, SC.List<string> displaysText, TreeViewTextBoxLinkInfo info)
            {

                Panel container = new Panel();
                // The container's id is the ClientID followed by _ContainerDiv.
                container.Attributes.Add("id", info.LinkControlInfo.ClientID + "_ContainerDiv");
                container.Attributes.Add("class", "TreeViewTextBoxLink");
                if (!string.IsNullOrEmpty(info.Height))
                {
                    container.Height = new Unit(info.Height);
                }

                TableRow inner = new TableRow();
                inner.Attributes.Add("class", "alignLeft");
                
                // No items are added when the list is empty or its first id is Guid.Empty, but the
                // table and the lookup button are still built.
                if (fragmentIDs != null && fragmentIDs.Count > 0 && fragmentIDs[0] != Guid.Empty)
                {
                    if (info.DisplayMode == TreeViewDisplayMode.Broadcrump)
                    {
                        for (int i = 0; i < fragmentIDs.Count; i++)
                        {
                            TreeViewTextBoxLinkItem item =null;
                            if (i == 0)
                            {
                                // The first item gets its own constructor overload. Each item's
                                // index is the number of items already in the container, which
                                // matches its position in the chain. Both overloads index
                                // displaysText with i, so displaysText must be at least as long as
                                // fragmentIDs.
                                item = new TreeViewTextBoxLinkItem(displaysText[i], fragmentIDs[i], false, info.ReferencedClassName, info.ItemCSSClassInfo, info.LinkControlInfo.ClientID, container.Controls.Count);
                                item.ReadOnly = info.ReadOnly;
                                // This reads the control's own FreezeRootNode rather than
                                // info.FreezeRootNode, and it forces only the root item read-only.
                                if (FreezeRootNode)
                                {
                                    item.ReadOnly = FreezeRootNode;
                                }
                            }
                            else
                            {
                                item = new TreeViewTextBoxLinkItem(displaysText[i], fragmentIDs[i], info.ReferencedClassName, info.ItemCSSClassInfo, info.LinkControlInfo.ClientID, container.Controls.Count);
                                item.ReadOnly = info.ReadOnly;
                            }
                            item.AllowNavigation = info.AllowNavigation;

                            container.Controls.Add(item);
                        }
                    }
                    else
                    {
                        // Non-Broadcrump modes render only the last node, and its text is taken
                        // from the last entry of displaysText.
                        TreeViewTextBoxLinkItem item = new TreeViewTextBoxLinkItem(displaysText[displaysText.Count - 1], fragmentIDs[fragmentIDs.Count - 1], false, info.ReferencedClassName, info.ItemCSSClassInfo, info.LinkControlInfo.ClientID, container.Controls.Count);
                        item.ReadOnly = info.ReadOnly;
                        item.AllowNavigation = info.AllowNavigation;

                        container.Controls.Add(item);
                    }
                }

                if (!info.LinkControlInfo.ReadOnly)
                {
                    // tabindex 0 makes the div focusable, so the onfocus handler below can fire.
                    container.Attributes.Add("tabindex", "0");
                    if (!string.IsNullOrEmpty(info.OnTreeViewTextBoxLinkClick))
                    {
                        container.Attributes.Add("onfocus", string.Format("{0}('{1}');", info.OnTreeViewTextBoxLinkClick, info.LinkControlInfo.ClientID));
                    }
                }

                TableCell itemsPanelCell = new TableCell();
                itemsPanelCell.Attributes.Add("class", "treelinkView");
                itemsPanelCell.ID = "ItemsPanelContainer";
                itemsPanelCell.Controls.Add(container);
                inner.Cells.Add(itemsPanelCell);

                // The lookup button appears only when the control is editable and ShowLookupButton
                // is true.
                if (!info.LinkControlInfo.ReadOnly && info.LinkControlInfo.ShowLookupButton)
                {
                    HtmlButton btnSelect = new HtmlButton();
                    btnSelect.ID = "btnSelect";
                    btnSelect.Attributes.Add("class", info.CSSClasses.LookupButtonCssClass);
                    btnSelect.InnerHtml = "...";
                    btnSelect.Attributes.Add("onclick", string.Format("{0}('{1}', event);", info.OnLookupButtonClick, info.LinkControlInfo.ClientID));

                    TableCell btnSelectCell = new TableCell();
                    btnSelectCell.Attributes.Add("class", "treeViewLookupButtonCell");
                    btnSelectCell.Controls.Add(btnSelect);

                    // The button's ClientID is recorded on the container as the btnSelect
                    // attribute.
                    container.Attributes.Add("btnSelect", btnSelect.ClientID);
                    inner.Cells.Add(btnSelectCell);
                }

                Table main = new Table();
                main.CellPadding = 0;
                main.CellSpacing = 0;
                // The table's CSS class comes from MainTableCSSClassInfo, which defaults to
                // treelinkView.
                main.Attributes.Add("class", info.CSSClasses.MainTableCSSClassInfo);
                main.Rows.Add(inner);

                return main;
            }

            public static void PrepareFragments(string value, SC.List<Guid> fragmentIDs, SC.List<string> displaysText)
            {
                Log.Debug(value);

                // Both lists are cleared first, so the parsed result replaces their contents
                // instead of adding to them.
                fragmentIDs.Clear();
                displaysText.Clear();

                if (!string.IsNullOrEmpty(value))
                {
                    string[] items = GetTreeViewTems(value);
                    foreach (string item in items)
                    {
                        if (string.IsNullOrEmpty(item))
                        {
                            continue;
                        }

                        // The id is the text before the first colon. An entry with no colon is
                        // treated as an id with nothing after it.
                        int firstSPSFragmentIDTextBoxLinkSeparatorIndex = item.IndexOf(":");
                        string id = firstSPSFragmentIDTextBoxLinkSeparatorIndex != -1 ? item.Substring(0, firstSPSFragmentIDTextBoxLinkSeparatorIndex) : item;
                        string text = HttpUtility.UrlDecode(item.Replace(id + (firstSPSFragmentIDTextBoxLinkSeparatorIndex != -1 ? ":" : ""), string.Empty));

                        // Entries with an empty id or text are skipped, as are ids that do not
                        // parse to a non-empty Guid. Both lists are added to together, so they
                        // stay aligned. For example, "A:Root" adds A and "Root".
                        if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(text))
                        {
                            Guid fragmentID = ConvertHelper.ParseGuid(id, Guid.Empty);
                            if (fragmentID == Guid.Empty)
                            {
                                continue;
                            }

                            fragmentIDs.Add(fragmentID);
                            displaysText.Add(text);
                        }
                    }
                }
            }

            public static string[] GetTreeViewTems(string value)
            {
                // Returns the matched id:text segments in order, or an empty array when nothing
                // matches.
                MatchCollection rgxMatches = _treeViewItemsPattern.Matches(value);
                if (rgxMatches.Count > 0)
                {
                    string[] values = new string[rgxMatches.Count];
                    int index = 0;
                    foreach (Match match in rgxMatches)
                        values[index++] = match.Value;

                    return values;
                }

                return new string[0];
            }
            #endregion    
        }

    /// <summary>
    /// Holds two CSS class names with defaults. Serializable and the XML attributes let the object
    /// be written by the binary and XML serializers.
    /// </summary>
    [Serializable]
    [XmlRoot("TreeViewTextBoxLinkCSSClassInfo")]
    public class TreeViewTextBoxLinkCSSClassInfo
    {
        private string _lookupButtonCssClass = "defaultSubmitInput";
        private string _mainTableCSSClassInfo = "treelinkView";

        [XmlAttribute("LookupButtonCssClass")]
        public string LookupButtonCssClass
        {
            get { return _lookupButtonCssClass; }
            set { _lookupButtonCssClass = value; }
        }

        [XmlAttribute("MainTableCSSClassInfo")]
        public string MainTableCSSClassInfo
        {
            get { return _mainTableCSSClassInfo; }
            set { _mainTableCSSClassInfo = value; }
        }
        public TreeViewTextBoxLinkCSSClassInfo()
        {
        }

        /// <summary>
        /// Null or empty arguments keep the defaults. The parameter names equal the property names
        /// ignoring case, which DeserializeCssInfoClass relies on.
        /// </summary>
        public TreeViewTextBoxLinkCSSClassInfo(string mainTableCSSClassInfo, string lookupButtonCssClass)
        {
            if (!string.IsNullOrEmpty(mainTableCSSClassInfo))
                _mainTableCSSClassInfo = mainTableCSSClassInfo;
            if (!string.IsNullOrEmpty(lookupButtonCssClass))
                _lookupButtonCssClass = lookupButtonCssClass;
        }
    }
}
