/*
 * Renders a search-criteria panel as a grid of condition rows, each with an attribute label, a
 * comparer symbol and a keyword editor, and emits the JavaScript globals that its client script
 * reads. SearchFields defines the criteria that can be chosen. On a postback, OnLoad can pick a
 * new default criterion from a hidden "Key:Value;..." string. Page_Load then rebuilds one
 * condition row from the default criterion and fills the attribute and comparer popup menus when
 * they are empty. Script literals built with the attribute menu are cached in ViewState, and
 * OnPreRender builds the HTML rows from conditionRows and registers every script block. The AND/OR
 * choice lives in a radio list and is mirrored to ViewState.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.ComponentModel;

using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.DataLayer.Schema;
using System.Data.SqlClient;
using System.Data;
using talnerex.SPS.Contracts;
using talnerex.SPS.WebUI.Components.Logic;
using talnerex.SPS.WebUI.Components.Logic.UserProfile;
using Valnonex.Web.UI.Controls;
using log4net;
using Infragistics.WebUI.UltraWebGrid;
using talnerex.SPS.WebUI.Components.Controls.Search;

namespace talnerex.Portal.WebUI.Controls
{
    /// <summary>
    /// Klasa za customer search area      
    /// 
    /// </summary>
    public class CustomSearchArea : BaseUserControl
    {
        #region Constanta

        /// <summary>
        /// Every default criterion in SearchFields gets this tag, and it is copied to each
        /// condition row. It becomes the first '#'-separated field of the row's hidden Attribute
        /// input.
        /// </summary>
        internal const string KeywordCriteriaKey = "$SearchKeyword$";
        /// <summary>
        /// These are the values stored in LogicalConcatenationOperator. The radio list itself uses
        /// "0" for AND and "1" for OR, and the setters and the change handler translate between the
        /// two forms.
        /// </summary>
        protected const string AND = "And";
        /// <summary>
        /// OnPreRender sends this to the client as the global "delimiter"; nothing in this class
        /// splits on it.
        /// </summary>
        protected const char DELIMITER = '|';
        protected const string OR = "Or";

        #endregion Constanta

        /// <summary>
        /// Holds one item per SearchFields entry plus a trailing separator. Its ClientID with
        /// underscores removed keys the client lookup literals and the SearchAreaMenuId global.
        /// </summary>
        protected talnerex.SPS.WebUI.Components.Controls.Menues.BasePopupMenu attributePopupMenu;
        /// <summary>
        /// Holds the eight comparison operators. Its Visible flag follows ShowComparerPanel, and
        /// Page_Load applies it again on every request.
        /// </summary>
        protected talnerex.SPS.WebUI.Components.Controls.Menues.BasePopupMenu ComparerPopupMenu;
        protected HtmlGenericControl linkSpan;
        /// <summary>
        /// AND/OR selector. Page_Load adds the items "AND"="0" and "OR"="1" only while the list is
        /// empty.
        /// </summary>
        protected RadioButtonList rblUseOrOperator;
        public LinkButton RunSearch;
        protected HtmlTable tableSearchArea;
        /// <summary>
        /// A single shared date picker. Its ClientID is exported so that date keyword inputs can
        /// open it through ShowDatePicker.
        /// </summary>
        protected talnerex.SPS.WebUI.Components.Controls.DatePicker.DatePicker DateControl;
        /// <summary>
        /// A single shared reference picker. OnLoad points it at the initial or restored class and
        /// fragment, and its ClientID is exported as the TextBoxLink global.
        /// </summary>
        protected talnerex.SPS.WebUI.Components.Controls.BoundControls.TextBoxLink UserTextBoxLink;
        /// <summary>
        /// OnLoad reads the posted value straight from Request as a ';'-separated list of Key:Value
        /// pairs.
        /// </summary>
        protected HiddenField HFRestoreId;

        public bool UseKeyGridLayout = true;

        /// <summary>
        /// PrepareConditions rebuilds this from scratch on every Page_Load, and
        /// AddConditionRowDouble reads it in OnPreRender. It is not persisted between requests.
        /// </summary>
        List<SearchAreaConditionRow> conditionRows = new List<SearchAreaConditionRow>();
        /// <summary>
        /// Kolekcija od SearchAreaConditionRow
        /// </summary>
        public List<SearchAreaConditionRow> Conditions { get { return conditionRows; } }

        /// <summary>
        /// Property za krieriumot za prebaruvanje (dali da se prikazuva additional pnelot - default psoctojnoto ponasanje)
        /// </summary>
        private bool _showAdditionalConditionPanel = true;
        /// <summary>
        /// A plain field rather than ViewState, so a value set on one request does not carry over
        /// to the next.
        /// </summary>
        public bool ShowAdditionalConditionPanel { get { return _showAdditionalConditionPanel; } set { _showAdditionalConditionPanel = value; } }

        /// <summary>
        /// Property za krieriumot za prebaruvanje (dali da se prikazuva comparerPanel - default psoctojnoto ponasanje)
        /// </summary>
        private bool _showComparerPanel = true;
        public bool ShowComparerPanel
        {
            get
            {
                return _showComparerPanel;
            }
            set
            {
                // The menu is updated at once. Page_Load also applies the stored flag again, so a
                // value set before Load still holds there.
                ComparerPopupMenu.Visible = value;
                _showComparerPanel = value;
            }
        }
        /// <summary>
        /// Property za kritheriumot za prebaruvanje (momentalen broj na kriteriumi)
        /// </summary>
        public int CriteriasCount { get { return conditionRows.Count; } }

        /// <summary>
        /// GridControl ParentType
        /// </summary>
        public Type ParentType { set; get; }

        /// <summary>
        /// Dali da se upotrebuva OR ili AND logical operator
        /// </summary>
        public bool UseOrOperator
        {
            get
            {
                // Any selected value other than "0" counts as OR. An empty SelectedValue, as
                // before Page_Load adds the items, therefore also reads as true.
                return (rblUseOrOperator.SelectedValue != "0");
            }
            set
            {
                // Keeps the ViewState string and the radio selection in step. The change handler
                // does the same when the user changes the selection.
                LogicalConcatenationOperator = value ? OR : AND;
                rblUseOrOperator.SelectedValue = (value ? "1" : "0");
            }
        }

        /// <summary>
        /// ShowOrAndOperatorCriteria true ako uste na pocetok da se prikaze Or And
        /// </summary>
        public bool ShowOrAndOperatorCriteria
        {
            get
            {
                return (rblUseOrOperator.Style["display"] == "display");
            }
            set
            {
                // Writes the CSS display value directly. "none" hides the radio list on the
                // client, but the list stays in the form.
                rblUseOrOperator.Style["display"] = (value ? "display" : "none");
            }
        }

        public bool UseAddNewConditionRow
        {
            get
            {
                // The ViewState key is this control's ClientID, so each instance on a page keeps
                // its own flag. A missing entry defaults to true and is written back.
                if (ViewState[this.ClientID] == null)
                    ViewState[this.ClientID] = true;

                return System.Convert.ToBoolean(ViewState[this.ClientID]);
            }
            set
            {
                ViewState[this.ClientID] = value;
                // Also toggles the client-side link span. PrepareConditions sets this to true on
                // every Page_Load, so the span is shown unless something hides it later.
                linkSpan.Style["display"] = (value ? "display" : "none");
            }
        }

        /// <summary>
        /// String vrednost za logicka konkatencija (AND / OR)
        /// </summary>
        protected string LogicalConcatenationOperator
        {
            get
            {
                // An empty string means no operator has been chosen yet; Page_Load replaces it
                // with AND.
                if (this.ViewState["LogicalConcatenationOperator"] != null)
                    return (string)this.ViewState["LogicalConcatenationOperator"];
                else
                    return string.Empty;
            }
            set { this.ViewState["LogicalConcatenationOperator"] = value; }
        }

        #region Popup Items Types

        private string AttrTypeItemsArrayScript
        {
            // Holds the "var arrAttrTypeItemsInfo = {...};" literal built by
            // LoadAttributePopupMenu. It is kept in ViewState because that method runs only while
            // the attribute menu is empty, yet OnPreRender emits the script on every request.
            get { return (string)(this.ViewState["AttrTypeItemsArrayScript"] ?? string.Empty); }
            set { this.ViewState["AttrTypeItemsArrayScript"] = value; }
        }

        private string PopupItemsArrayScript
        {
            get
            {
                // Same lifecycle as AttrTypeItemsArrayScript, but holds the arrPopupItemsInfo
                // literal.
                if (this.ViewState["PopupItemsArrayScript"] != null)
                    return (string)this.ViewState["PopupItemsArrayScript"];
                else
                    return string.Empty;
            }
            set { this.ViewState["PopupItemsArrayScript"] = value; }
        }

        private string PickupItemsArrayScript
        {
            get
            {
                // Same lifecycle again, holding the arrPickupItemsInfo literal, whose values are
                // always false.
                if (this.ViewState["PickupItemsArrayScript"] != null)
                    return (string)this.ViewState["PickupItemsArrayScript"];
                else
                    return string.Empty;
            }
            set { this.ViewState["PickupItemsArrayScript"] = value; }
        }

        #endregion 

        #region Public Properties

        /// <summary>
        /// Property se koristi za da se odredi pri pocetnata sostojba dali treba da se
        /// prikazuva samo textbox za globalen search.
        /// </summary>
        [Description("Show only keyword textbox")]
        public bool ShowOnlyKeywordTextbox
        {
            get
            {
                // A missing ViewState entry reads as false.
                if (ViewState["ShowOnlyKeywordTextbox"] == null) return false;
                else return (bool)ViewState["ShowOnlyKeywordTextbox"];
            }
            set { ViewState["ShowOnlyKeywordTextbox"] = value; }
        }

        [Description("Show only keyword textbox")]
        public string KeywordDefaultValue
        {
            get
            {
                // A missing ViewState entry reads as an empty string.
                if (ViewState["KeywordDefaultValue"] == null) return string.Empty;
                else return (string)ViewState["KeywordDefaultValue"];
            }
            set { ViewState["KeywordDefaultValue"] = value; }
        }
        #endregion

        private List<SearchCreteria> _searchFields;
        public List<SearchCreteria> SearchFields
        {
            get
            {
                // Builds a default list of four reference criteria on first read and caches it for
                // the life of this control instance. Display strings come from GetResourceString,
                // so ParentType must be set before the first read to affect them. All four share
                // KeywordCriteriaKey, the reference type and the Equal comparer. The first, with
                // resource key "User", is the only default and the only non-removable one.
                // GetSearchingRows depends on at least one entry having IsDefault set.
                return _searchFields ?? (_searchFields = new List<SearchCreteria>
                                                           {                                                                   
                                                               new SearchCreteria
                                                               {
                                                                   // Class is matched against InitialClassName and
                                                                   // against the restored "Class" key in OnLoad, so
                                                                   // renaming it changes which criterion those paths
                                                                   // select.
                                                                   Class = "SPSUserClassBase",
                                                                   Type = "SPSUserType",
                                                                   AttributeDisplayString = GetResourceString("User"),
                                                                   AttributeType = AttributeType.reference,
                                                                   ComparerSign = ComparerOperation.Equal, 
                                                                   IsRemovable = false,
                                                                   AttributeTag = KeywordCriteriaKey,
                                                                   IsDefault = true,
                                                                   TextBoxData = new TextBoxLinkData(){ObjectTypeID = new Guid("46c86c68-42ae-4089-8398-6e4140fe8658"),
                                                                   ClassID = new Guid("7c9df8f2-d564-47ca-8fd9-92fcbed7b58b"),
                                                                   RefObjectID = Guid.Empty,
                                                                   RefFragmentID = Guid.Empty,
                                                                   DisplayText = String.Empty,
                                                                   DisplayExpression = "LastName + ISNULL(#, # + FirstName,##)"
                                                                   }
                                                               },
                                                               new SearchCreteria
                                                               {
                                                                   Class = "SPSSecurityClassRole",
                                                                   Type = "SPSSecurityTypeRole",
                                                                   AttributeDisplayString = GetResourceString("Role"),
                                                                   AttributeType = AttributeType.reference,
                                                                   ComparerSign = ComparerOperation.Equal, 
                                                                   IsRemovable = true,
                                                                   AttributeTag = KeywordCriteriaKey,
                                                                   IsDefault = false, 
                                                                   TextBoxData = new TextBoxLinkData(){ObjectTypeID = new Guid("F64D3D1D-E2AB-4A43-A453-52CAFF9B0CCD"),
                                                                   ClassID = new Guid("06D53CCD-F41E-46D4-9D77-A157F43C04F6"),
                                                                   RefObjectID = Guid.Empty,
                                                                   RefFragmentID = Guid.Empty,
                                                                   DisplayText = String.Empty,
                                                                   DisplayExpression = "Name"
                                                                   }
                                                               },
                                                                new SearchCreteria
                                                                {
                                                                    Type = "SPSLocationType",
                                                                    Class = "SPSLocationClassBase",
                                                                    AttributeDisplayString = GetResourceString("Location"),
                                                                    AttributeType = AttributeType.reference,
                                                                    ComparerSign = ComparerOperation.Equal, 
                                                                    IsRemovable = true,
                                                                    AttributeTag = KeywordCriteriaKey,
                                                                    IsDefault = false, 
                                                                    TextBoxData = new TextBoxLinkData(){ObjectTypeID = new Guid("5D8BC342-8E64-485F-B066-D4885B38FD15"),
                                                                   ClassID = new Guid("5FE2ADC7-6C93-49E6-97DB-2144B23959A2"),
                                                                   RefObjectID = Guid.Empty,
                                                                   RefFragmentID = Guid.Empty,
                                                                   DisplayText = String.Empty,
                                                                   DisplayExpression = "Name"
                                                                   }
                                                               },
                                                                new SearchCreteria
                                                                {
                                                                   Type = "SPSOrgUnitType",
                                                                   Class = "SPSOrgUnitClassBase", 
                                                                   AttributeDisplayString = GetResourceString("OrgUnit"),
                                                                   AttributeType = AttributeType.reference,
                                                                   ComparerSign = ComparerOperation.Equal, 
                                                                   IsRemovable = true,
                                                                   AttributeTag = KeywordCriteriaKey,
                                                                   IsDefault = false, 
                                                                   TextBoxData = new TextBoxLinkData(){ObjectTypeID = new Guid("616BC344-E2B4-408A-BF24-C2F7BDA72745"),
                                                                   ClassID = new Guid("3BFC6153-8FD2-4652-BB96-C684370912A1"),
                                                                   RefObjectID = Guid.Empty,
                                                                   RefFragmentID = Guid.Empty,
                                                                   DisplayText = String.Empty,
                                                                   DisplayExpression = "Name"
                                                                   }
                                                               },
                                                           });
            }
            set
            {
                // Assigning a list replaces the defaults completely. Each item still needs a
                // non-null Class and TextBoxData, because OnLoad, LoadAttributePopupMenu and
                // GetObject dereference them. At least one item must also be default for
                // GetSearchingRows.
                _searchFields = value;
            }
        }

        /// <summary>
        /// Used with InitialClassName only on the first, non-postback load, and only when both are
        /// set.
        /// </summary>
        public Guid InitialFragmentId { get; set; }
        public string InitialClassName { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            if (!IsPostBack)
            {
                // If either value is missing, the default criterion stays as defined in
                // SearchFields.
                if (!InitialFragmentId.Equals(Guid.Empty) && !string.IsNullOrEmpty(InitialClassName))
                {
                    UserTextBoxLink.ReferencedClassName = InitialClassName;
                    UserTextBoxLink.ReferencedFragmentID = InitialFragmentId;
                    // Only a criterion whose Class equals InitialClassName exactly stays default.
                    // If none matches, no criterion is default and the First call in
                    // GetSearchingRows throws InvalidOperationException.
                    SearchFields.ForEach(cr => cr.IsDefault = (cr.Class.Equals(InitialClassName)));
                }
            }
            else
            {

                // The restore path runs only when the hidden field posted a non-empty value, for
                // example "Class:SPSSecurityClassRole;DisplayText:Admins".
                if (!string.IsNullOrEmpty(Request[HFRestoreId.UniqueID]))
                {
                    string classname = string.Empty; string navigtionValue = string.Empty;
                    Guid fragmentID = Guid.Empty;
                    string[] commands = Request[HFRestoreId.UniqueID].Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string cmd in commands)
                    {
                        // Each entry is split on ':' and only the first two pieces are used. A
                        // value that itself contains ':' keeps only the part before it. An entry
                        // with no ':' has no second piece, and the index read throws.
                        string key = cmd.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                        // Keys other than Class, RefFragmentID and DisplayText are ignored. A
                        // RefFragmentID value that is not a valid Guid makes the Guid constructor
                        // throw.
                        string value = cmd.Split(new string[] { ":" }, StringSplitOptions.None)[1];
                        if (key.Equals("Class")) classname = value;
                        if (key.Equals("RefFragmentID")) fragmentID = new Guid(value);
                        if (key.Equals("DisplayText")) navigtionValue = value;
                    }

                    // Marks as default only the criterion whose Class equals the restored class.
                    // If none matches, First on the next line throws InvalidOperationException.
                    SearchFields.ForEach(cr => cr.IsDefault = (cr.Class.Equals(classname)));
                    SearchCreteria criteria = SearchFields.First(cr => cr.IsDefault);
                    if (criteria != null)
                    {
                        // The restored fragment and text go into the criterion's TextBoxData,
                        // which GetObject later serialises into prop_map. The shared
                        // UserTextBoxLink is then pointed at the same class and fragment.
                        criteria.TextBoxData.RefFragmentID = fragmentID;
                        criteria.TextBoxData.DisplayText = navigtionValue;
                        UserTextBoxLink.ReferencedClassName = classname;
                        UserTextBoxLink.ReferencedFragmentID = fragmentID;
                    }
                }
            }
            // Called after the default criterion is settled, so Load handlers, including the row
            // building in Page_Load, see the initial or restored choice.
            base.OnLoad(e);
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            #region OR / AND Control uselection
            // An empty list means the items were never added. On postbacks with view state the
            // items are already present, so this block, including the localized button text, runs
            // only once.
            if (rblUseOrOperator.Items.Count == 0)
            {
                ListItem andItem = new ListItem("AND", "0");
                rblUseOrOperator.Items.Add(andItem);
                ListItem orItem = new ListItem("OR", "1");
                rblUseOrOperator.Items.Add(orItem);

                // AND is selected at first, which matches the AND default given to
                // LogicalConcatenationOperator below.
                rblUseOrOperator.Items[0].Selected = true;

                RunSearch.Text = GetResourceString("Search");
            }
            #endregion

            // Names of client-side functions the date picker calls; the page's script has to
            // define them.
            DateControl.OnClientDateChanged = "DatePickerOnDateChanged";
            DateControl.OnClientKeyPress = "DatePickerOnKeyPress";

            // Applies the flag stored through ShowComparerPanel again on every request.
            ComparerPopupMenu.Visible = ShowComparerPanel;

            if (string.IsNullOrEmpty(LogicalConcatenationOperator)) 
                LogicalConcatenationOperator = AND;
            // Runs on every load, postbacks included, because conditionRows is not persisted.
            PrepareConditions();
        }

        /// <summary>
        ///  Prepare controls and grids with data
        /// </summary>
        private void PrepareConditions()
        {
            // Clearing first keeps a second call in the same request from adding a duplicate row.
            conditionRows.Clear();
            // Adds exactly one row, built from the first criterion that has IsDefault set.
            GetSearchingRows(SearchFields);
            UseAddNewConditionRow = true;

            // Each menu is filled only when it is empty. When the attribute menu already holds
            // items, the script literals cached in ViewState by the earlier fill are used instead.
            if (attributePopupMenu.Items.Count == 0) LoadAttributePopupMenu();
            if (ComparerPopupMenu.Items.Count == 0) LoadComparerPopupMenu();
        }

        private string GetObject()
        {
            // Every string value goes through JavaScriptStringEncode because it sits inside single
            // quotes. Guids need no encoding, and IsDefault is written as a bare true or false.
            // For the role criterion the entry reads { 'Type': 'SPSSecurityTypeRole', 'Class':
            // 'SPSSecurityClassRole', ..., 'IsDefault': false, 'DisplayExpression':'Name'}.
            var propertyMapEntries = SearchFields.Select(item => string.Format("{{ 'Type': '{0}',  'Class': '{1}', 'ObjectTypeID': '{2}',  'ClassID': '{3}', 'RefObjectID': '{4}',  'RefFragmentID': '{5}',  'DisplayText': '{6}', 'IsDefault': {7}, 'DisplayExpression':'{8}'}}", HttpUtility.JavaScriptStringEncode(item.Type), HttpUtility.JavaScriptStringEncode(item.Class), item.TextBoxData.ObjectTypeID, item.TextBoxData.ClassID, item.TextBoxData.RefObjectID, item.TextBoxData.RefFragmentID, HttpUtility.JavaScriptStringEncode(item.TextBoxData.DisplayText), (item.IsDefault ? "true" : "false"), HttpUtility.JavaScriptStringEncode(item.TextBoxData.DisplayExpression)));
            // The entries are joined with commas into one global array declaration, which
            // OnPreRender registers under the fixed key "prop_map".
            return String.Format("var prop_map = [{0}];", String.Join(",", propertyMapEntries));
        }

        /// <summary>
        /// Adds the eight operators in this fixed display order. Each item's tag is the numeric
        /// ComparerOperation value as a string, and its text is the symbol image HTML from
        /// GetComparerSign.
        /// </summary>
        private void LoadComparerPopupMenu()
        {
            AddMenuItemToComparerMenu(((int)ComparerOperation.Less).ToString(), GetComparerSign(ComparerOperation.Less));
            AddMenuItemToComparerMenu(((int)ComparerOperation.LessEqual).ToString(), GetComparerSign(ComparerOperation.LessEqual));
            AddMenuItemToComparerMenu(((int)ComparerOperation.Equal).ToString(), GetComparerSign(ComparerOperation.Equal));
            AddMenuItemToComparerMenu(((int)ComparerOperation.MoreEqual).ToString(), GetComparerSign(ComparerOperation.MoreEqual));
            AddMenuItemToComparerMenu(((int)ComparerOperation.More).ToString(), GetComparerSign(ComparerOperation.More));
            AddMenuItemToComparerMenu(((int)ComparerOperation.NotEqual).ToString(), GetComparerSign(ComparerOperation.NotEqual));
            AddMenuItemToComparerMenu(((int)ComparerOperation.NotLike).ToString(), GetComparerSign(ComparerOperation.NotLike));
            AddMenuItemToComparerMenu(((int)ComparerOperation.Like).ToString(), GetComparerSign(ComparerOperation.Like));

        }

        /// <summary>
        /// Walks SearchFields once. For each criterion it adds a menu item and extends three
        /// parallel JavaScript object literals keyed by that item's identifier, then appends a
        /// separator. It appends rather than replaces, which is why PrepareConditions calls it only
        /// when the menu is empty.
        /// </summary>
        protected void LoadAttributePopupMenu()
        {
            // Controls comma placement: the first entry gets no leading comma, and each later
            // entry gets one in all three literals.
            bool isFirst = true;

            string strPopupItemsArrayScript = "var arrPopupItemsInfo = {";
            string strPickupItemsArrayScript = "var arrPickupItemsInfo = {";
            string strAttrTypeArrayScript = "var arrAttrTypeItemsInfo = {";

            foreach (SearchCreteria elem in SearchFields)
            {
                string className = elem.Class;
                // A leading '=' is removed before the class name becomes the menu item's tag and
                // its fallback text.
                if (className.StartsWith("="))
                {
                    className = className.Substring(1);
                }

                var menuItem = AddMenuItemToAttributesMenu(className, elem.AttributeDisplayString);

                if (isFirst) isFirst = false;
                else
                {
                    strPopupItemsArrayScript += ",";
                    strPickupItemsArrayScript += ",";
                    strAttrTypeArrayScript += ",";
                }

                strPopupItemsArrayScript += "\"";
                // The key is the menu ClientID with underscores removed, followed by the item's id
                // string. OnPreRender exports the same underscore-free menu id. With two criteria
                // the finished literal is var arrPopupItemsInfo =
                // {"<menu><id1>":false,"<menu><id2>":false};
                strPopupItemsArrayScript += attributePopupMenu.ClientID.Replace("_", "");
                strPopupItemsArrayScript += menuItem.GetIdString();
                strPopupItemsArrayScript += "\":";
                strPopupItemsArrayScript += "false";

                strPickupItemsArrayScript += "\"";
                strPickupItemsArrayScript += attributePopupMenu.ClientID.Replace("_", "");
                strPickupItemsArrayScript += menuItem.GetIdString();
                strPickupItemsArrayScript += "\":";

                strAttrTypeArrayScript += "\"";
                strAttrTypeArrayScript += attributePopupMenu.ClientID.Replace("_", "");
                strAttrTypeArrayScript += menuItem.GetIdString();
                strAttrTypeArrayScript += "\":";
                // Writes the numeric AttributeType value, with Unknown written as 0.
                strAttrTypeArrayScript += (int)elem.AttributeType != (int)AttributeType.Unknown ? ((int)elem.AttributeType).ToString() : "0";

                // The pickup flag is always false here. bool.ToString().ToLower() turns it into
                // the JavaScript literal "false".
                bool fillattribute = false;
                strPickupItemsArrayScript += fillattribute.ToString().ToLower();
            }

            // The closing brace and semicolon make each string a complete var statement. With an
            // empty SearchFields the result is "var ... = {};".
            strAttrTypeArrayScript += "};";
            strPopupItemsArrayScript += "};";
            strPickupItemsArrayScript += "};";

            // Cached in ViewState so that OnPreRender can emit these literals on later requests
            // where this method does not run.
            AttrTypeItemsArrayScript = strAttrTypeArrayScript;
            PopupItemsArrayScript = strPopupItemsArrayScript;
            PickupItemsArrayScript = strPickupItemsArrayScript;


            // The separator is appended after all criterion items, so it is the last entry in the
            // menu.
            AddMenuSeparator();

        }

        /// <summary>
        /// Metoda za dodavanje na nov item vo PopupMenu 
        /// </summary>              
        /// <returns>Item</returns>
        protected Infragistics.WebUI.UltraWebNavigator.Item AddMenuItemToAttributesMenu(string attributeInternalName, string attributeDisplayName)
        {
            // The display name is shown when present; if it is null or empty, the internal name is
            // shown instead.
            Infragistics.WebUI.UltraWebNavigator.Item menuItem = new Infragistics.WebUI.UltraWebNavigator.Item(
                (string.IsNullOrEmpty(attributeDisplayName) ? attributeInternalName : attributeDisplayName));
            attributePopupMenu.Items.Add(menuItem);

            // Single quotes in the tag become '^', so the tag itself contains no single quote.
            menuItem.Tag = attributeInternalName.Replace('\'', '^');

            return menuItem;
        }

        /// <summary>
        /// Metoda za dodavanje na nov item vo Comparer PopupMenu 
        /// </summary>
        /// <param name="tag">vrednosta ke bide postaveno kako jsObject</param>
        /// <param name="name">za prikaz na itemot vo PopupMenu</param>
        /// <returns>Item</returns>
        private Infragistics.WebUI.UltraWebNavigator.Item AddMenuItemToComparerMenu(string tag, string name)
        {
            Infragistics.WebUI.UltraWebNavigator.Item menuItem =
                new Infragistics.WebUI.UltraWebNavigator.Item();

            // The text is the image HTML from GetComparerSign, and the CssClass groups comparer
            // items for styling.
            menuItem.Text = name;
            menuItem.CssClass = "ComparerSearchItems";
            menuItem.Tag = tag;

            ComparerPopupMenu.Items.Add(menuItem);

            return menuItem;
        }


        /// <summary>
        /// Metoda za dodavanje na separator vo PopupMenu 
        /// </summary>        
        /// <returns>Item</returns>
        protected Infragistics.WebUI.UltraWebNavigator.Item AddMenuSeparator()
        {
            Infragistics.WebUI.UltraWebNavigator.Item separatorItem =
                new Infragistics.WebUI.UltraWebNavigator.Item();

            // Separator items are given no text or tag.
            separatorItem.Separator = true;
            attributePopupMenu.Items.Add(separatorItem);

            return separatorItem;
        }
        /// <summary>
        /// Maps an operator to an img tag. An operator not listed in the switch keeps the initial
        /// Equal.png. The same HTML serves as the comparer menu item text and as each row's
        /// comparer cell, with a site-absolute path under /SPS/Images/Math/.
        /// </summary>
        private string GetComparerSign(ComparerOperation sign)
        {
            string imageName = "Equal.png";

            switch (sign)
            {
                case ComparerOperation.Less: imageName = "Less.png"; break;
                case ComparerOperation.LessEqual: imageName = "LessEqual.png"; break;
                case ComparerOperation.Equal: imageName = "Equal.png"; break;
                case ComparerOperation.More: imageName = "More.png"; break;
                case ComparerOperation.MoreEqual: imageName = "MoreEqual.png"; break;
                case ComparerOperation.NotEqual: imageName = "NotEqual.png"; break;
                case ComparerOperation.NotLike: imageName = "NotLike.png"; break;
                case ComparerOperation.Like: imageName = "Like.png"; break;

            }

            return string.Format("<img width='14px' height='12px' name='compareSymbolImage' src='/SPS/Images/Math/{0}' />", imageName);
        }

        /// <summary>
        /// Turns the first default criterion into one SearchAreaConditionRow and appends it to
        /// conditionRows. First throws InvalidOperationException when no criterion is default. Only
        /// the fields below are copied; IsChangeable, IsBoolean, IsPickup and SearchBoxWidth keep
        /// the row's own initial values.
        /// </summary>
        private int GetSearchingRows(IEnumerable<SearchCreteria> collection)
        {
            SearchCreteria criteria = collection.First(c => c.IsDefault);
            SearchAreaConditionRow newRow = new SearchAreaConditionRow();

            newRow.AttributeTag = criteria.AttributeTag;
            newRow.AttributeDisplayString = criteria.AttributeDisplayString;
            newRow.IsRemovable = criteria.IsRemovable;
            newRow.ComparerSign = criteria.ComparerSign;
            newRow.AttributeType = criteria.AttributeType;
            // AttributeValue is later HtmlEncoded into the keyword input's VALUE, or compared with
            // "0", "1" and "" for boolean rows.
            newRow.AttributeValue = criteria.AttributeValue;

            conditionRows.Add(newRow);

            int id = 0;

            id++;
            return id;
        }

        protected override void OnInit(EventArgs e)
        {
            // Registers the profile type for Ajax during Init. The search service type is
            // registered later, in OnPreRender, together with the page.
            Ajax.Utility.RegisterTypeForAjax(typeof(AjaxUserProfile));


            // The handler is attached before base.OnInit. On a postback where the selection
            // changed, the list raises SelectedIndexChanged after Load, so the ViewState operator
            // then reflects the user's choice.
            rblUseOrOperator.SelectedIndexChanged += new EventHandler(rblUseOrOperator_SelectedIndexChanged);
            base.OnInit(e);
        }

        /// <summary>
        /// Event za setiranje na LogicalConcatenationOperator kako AND / OR po Indeksot
        /// na radioButton listata
        /// </summary>
        private void rblUseOrOperator_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any value other than "1" maps to AND.
            LogicalConcatenationOperator = rblUseOrOperator.SelectedValue == "1" ? OR : AND;
        }

        protected override void OnPreRender(EventArgs e)
        {
            Ajax.Utility.RegisterTypeForAjax(typeof(SearchAreaService), this.Page);
            // defaultControl names the keyword input of row 0, which createElementAttributesTable
            // gives the ID "<ClientID>_Row0Keyword". Keys that include ClientID register once per
            // control instance, because RegisterClientScriptBlock skips a repeated type and key
            // pair.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), string.Format("defaultControl_{0}", ClientID),
                string.Format("<script>var defaultControl = '{0}_Row{1}Keyword';</script>", ClientID, 0));
            Page.ClientScript.RegisterClientScriptBlock(GetType(), string.Format("defaultClientID_{0}", ClientID),
                string.Format("<script>var defaultclientid = '{0}';</script>", ClientID));

            RegisterScriptFile(ResolveUrl("~/ServiceCatalog/Controls/CustomSearchArea.js"), false);
            // Rows are added to tableSearchArea here, after every Load-phase change to
            // conditionRows and before base.OnPreRender, so they are part of the rendered table.
            AddConditionRowDouble();

            base.OnPreRender(e);

            // The attribute and comparer menu ids are exported in the same underscore-free form
            // that LoadAttributePopupMenu uses for its literal keys.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), string.Format("SearchAreaMenuIDVariable_{0}", ClientID),
                string.Format("<script>var {0}_SearchAreaMenuId = '{1}';</script>", ClientID, attributePopupMenu.ClientID.Replace("_", "")));
            Page.ClientScript.RegisterClientScriptBlock(GetType(), string.Format("SearchAreaComparerMenuIDVariable_{0}", ClientID),
                string.Format("<script>var {0}_ComparerMenuId = '{1}';</script>", ClientID, ComparerPopupMenu.ClientID.Replace("_", "")));
            // This variable is named after the attribute menu and holds the control's ClientID,
            // the reverse of the mapping above it.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), string.Format("SearchAreaPopUpIDVariable_{0}", ClientID),
                string.Format("<script>var {0}_ReferSearchArea = '{1}';</script>", attributePopupMenu.ClientID.Replace("_", ""), ClientID));
            Page.ClientScript.RegisterClientScriptBlock(GetType(), string.Format("DateControl_{0}", ClientID),
                string.Format("<script>var {0}_DateControl = '{1}';</script>", ClientID, DateControl.ClientID));
            Page.ClientScript.RegisterClientScriptBlock(GetType(), string.Format("TextBoxLink_{0}", ClientID),
                string.Format("<script>var {0}_TextBoxLink = '{1}';</script>", ClientID, UserTextBoxLink.ClientID));

            // Same reverse mapping as above, from the comparer menu back to this control's
            // ClientID.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), string.Format("SearchAreaComparerPopUpIDVariable_{0}", ClientID),
                string.Format("<script>var {0}_ReferComparer = '{1}';</script>", ComparerPopupMenu.ClientID.Replace("_", ""), ClientID));

            Page.ClientScript.RegisterClientScriptBlock(GetType(), string.Format("SearchAreaANDORVariable_{0}", ClientID),
                string.Format("<script>var {0}_ANDOR = '{1}';</script>", ClientID, rblUseOrOperator.ClientID));

            // These blocks use fixed keys, so when several instances share a page only the first
            // registration of each is emitted.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "AttributesDelimiter",
                                                        string.Format("<script>var delimiter = '{0}';</script>", DELIMITER));

            Page.ClientScript.RegisterClientScriptBlock(GetType(), "SearchButtom",
                                                       string.Format("<script>var g_searchButton = '{0}';</script>", RunSearch.ClientID));

            // Fixed strings here, whereas the boolean select in createElementAttributesTable takes
            // its option text from GetPageString.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "AttributesSelectTrue",
                                                        string.Format("<script>var localizeTrue = '{0}';</script>", "TRUE"));

            Page.ClientScript.RegisterClientScriptBlock(GetType(), "AttributesSelectFalse",
                                                        string.Format("<script>var localizeFalse = '{0}';</script>", "FALSE"));

            // Built now rather than cached, so it reflects any IsDefault or TextBoxData changes
            // made in OnLoad.
            var mapObject = GetObject();
            if (!string.IsNullOrEmpty(mapObject))
            {
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "prop_map",
                string.Format("<script>{0}</script>", mapObject));
            }

            // The three literals come from ViewState, so they are still available on postbacks
            // even though LoadAttributePopupMenu ran only on the first fill.
            if (!string.IsNullOrEmpty(PopupItemsArrayScript))
            {
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "SearchAreaItem_Assoc",
                    string.Format("<script>{0}</script>", PopupItemsArrayScript));
            }

            if (!string.IsNullOrEmpty(AttrTypeItemsArrayScript))
            {
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "SearchAreaItem_AttrTypeAssoc",
                    string.Format("<script>{0}</script>", AttrTypeItemsArrayScript));
            }

            if (!string.IsNullOrEmpty(PickupItemsArrayScript))
            {
                Page.ClientScript.RegisterClientScriptBlock(GetType(), "SearchAreaItem_PickupAssoc",
                    string.Format("<script>{0};</script>", PickupItemsArrayScript));
            }

            // Per-instance client state, an empty keyword collection object and a dirty flag set
            // to false, is emitted again on every render.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), string.Format("SearchAreaCollectionVariable_{0}", ClientID),
                string.Format("<script>var {0}_SearchAreaKeywordCollection = {{}};</script>", ClientID));

            Page.ClientScript.RegisterClientScriptBlock(GetType(), string.Format("SearchAreaIsDirtyVariable_{0}", ClientID),
                string.Format("<script>var {0}_IsDirtySearchArea = false;</script>", ClientID));

            RegisterScriptFile("/SPS/Workspaces/md5Crypt.js", true);
        }

        /// <summary>
        /// Lays the condition rows out two per table row. With three rows, the first starts row A,
        /// the second joins it and, with counter now 2, A is appended. The third starts row B,
        /// leaving counter at 3, so after the loop B gets a filler cell and is appended.
        /// </summary>
        void AddConditionRowDouble()
        {
            int counter = 0;

            // This starter row is replaced when counter is 0. It is used only if conditionRows is
            // empty, and then nothing is added to the table.
            HtmlTableRow row = new HtmlTableRow();
            foreach (SearchAreaConditionRow searchRow in conditionRows)
            {
                HtmlTableCell cell = new HtmlTableCell();

                if (counter % 2 == 0)
                {
                    row = new HtmlTableRow();
                }
                row.Attributes["Style"] = "Display:";
                row.Height = "20px";
                row.VAlign = "center";
                // The ID comes from the table's current row count, so earlier rows shift the
                // numbering. The second cell of a pair sets the same ID again.
                row.ID = "row" + tableSearchArea.Rows.Count.ToString();

                // The post-increment passes the zero-based condition index used in every element
                // ID of that condition, then advances the counter tested below.
                cell.Controls.Add(createElementAttributesTable(searchRow, counter++));
                cell.NoWrap = false;
                cell.Attributes.Add("width", "80%");
                row.Cells.Add(cell);

                if (counter % 2 == 0)
                    tableSearchArea.Rows.Add(row);
            }

            // An odd count leaves the last row half full; a styled empty cell fills its second
            // column before the row is appended.
            if (counter % 2 != 0)
            {
                HtmlTableCell cell = new HtmlTableCell();
                cell.Attributes["class"] = "SearchAreaSecondaryKeywordCell";
                cell.NoWrap = false;
                row.Cells.Add(cell);
                tableSearchArea.Rows.Add(row);
            }
        }

        /// <summary>
        /// Builds one condition as a fixed-layout table with three cells: the attribute label with
        /// a hidden descriptor input, the comparer symbol, and the keyword editor. Client IDs
        /// follow the pattern "&lt;ClientID&gt;_Row&lt;indx&gt;...", so scripts can find each part
        /// of condition n by its index.
        /// </summary>
        private HtmlTable createElementAttributesTable(SearchAreaConditionRow conditionRow, int indx)
        {
            //Stob za naslov na oblasta
            HtmlTable attributeTable = new HtmlTable();
            HtmlTableRow attributeRow = new HtmlTableRow();
            int i = indx;

            attributeTable.Style.Add("width", "100%");
            attributeTable.Style.Add("TABLE-LAYOUT", "fixed");

            //Label-ata za Search AttributesTreeControl
            HtmlGenericControl label = new HtmlGenericControl("DIV");
            label.Attributes.Add("name", "SearchAreaLabelKeywordDiv");
            label.Attributes.Add("class", "SearchAreaLabelKeywordDiv");
            label.Attributes.Add("onclick", "TdOnClick(event)");
            label.Attributes.Add("onmouseover", "TdOnmouseover(event)");
            label.Attributes.Add("onmouseout", "TdOnmouseout(event)");
            // Colons are removed from the display string because the label adds its own ":&nbsp;".
            label.InnerHtml = string.Format("{0}:&nbsp;", conditionRow.AttributeDisplayString.Replace(":", ""));

            StringBuilder sb = new StringBuilder();
            HtmlTextWriter htw = new HtmlTextWriter(new StringWriter(sb));
            // The label is rendered to a string so that it can sit ahead of the hidden input in
            // the same InnerHtml.
            label.RenderControl(htw);

            HtmlTableCell attributeCell = new HtmlTableCell();
            // The hidden value joins nine fields with '#', in this order: tag, display text,
            // IsRemovable, IsChangeable, SearchBoxWidth, IsBoolean, numeric comparer, IsPickup and
            // numeric attribute type. Booleans appear in .NET's "True"/"False" form, so the
            // default row's value begins "$SearchKeyword$#<display>#False#".
            attributeCell.InnerHtml = string.Format("{11}<INPUT TYPE=HIDDEN NAME=\"{1}_Row{2}Attribute\" ID=\"{1}_Row{2}Attribute\" VALUE=\"{3}#{0}#{4}#{5}#{6}#{7}#{8}#{9}#{10}\"/>",
                conditionRow.AttributeDisplayString.Replace(":", ""),
                ClientID,
                i,
                conditionRow.AttributeTag,
                conditionRow.IsRemovable,
                conditionRow.IsChangeable,
                conditionRow.SearchBoxWidth,
                conditionRow.IsBoolean,
                (int)conditionRow.ComparerSign,
                conditionRow.IsPickup,
                (int)conditionRow.AttributeType,
                sb);
            attributeCell.NoWrap = true;
            HtmlTableCell tdAttrbuteCtrl = attributeCell;

            // Only changeable rows get click and hover handlers on the label cell.
            if (conditionRow.IsChangeable)
            {
                tdAttrbuteCtrl.Attributes.Add("Class", "SearchKeywordDefault");
                tdAttrbuteCtrl.Attributes.Add("OnClick", "TdOnClick(event)");
                tdAttrbuteCtrl.Attributes.Add("OnMouseover", "TdOnmouseover(event)");
                tdAttrbuteCtrl.Attributes.Add("OnMouseout", "TdOnmouseout(event)");
            }

            tdAttrbuteCtrl.Attributes.Add("IsBoolean", conditionRow.IsBoolean ? "true" : "false");
            tdAttrbuteCtrl.Attributes.Add("IsPickup", conditionRow.IsPickup ? "true" : "false");

            // Records the zero-based condition index on the cell, for the shared client handlers
            // to read.
            tdAttrbuteCtrl.Attributes.Add("ConditionIndex", i.ToString());

            tdAttrbuteCtrl.ID = "attributeTd" + i.ToString();
            tdAttrbuteCtrl.Attributes["class"] = "SearchAreaLabelKeywordCell";

            attributeRow.Cells.Add(tdAttrbuteCtrl);

            HtmlTableCell tdComparerCtrl = new HtmlTableCell();

            tdComparerCtrl.NoWrap = true;
            tdComparerCtrl.Attributes.Add("Class", "SearchKeywordDefault");

            tdComparerCtrl.Attributes.Add("OnClick", "TdComparerOnClick(event)");

            tdComparerCtrl.Attributes.Add("OnMouseover", "TdOnmouseover(event)");
            tdComparerCtrl.Attributes.Add("OnMouseout", "TdOnmouseout(event)");
            tdComparerCtrl.Attributes.Add("align", "center");

            tdComparerCtrl.Attributes.Add("ConditionIndex", i.ToString());

            tdComparerCtrl.ID = "attributeComparerTd" + i.ToString();

            tdComparerCtrl.Style.Add("border-style", "solid");
            tdComparerCtrl.Style.Add("border-color", "gray");
            tdComparerCtrl.Style.Add("color", "gray");
            tdComparerCtrl.Style.Add("border-width", "0");

            // Shows the row's current operator with the same image HTML that the comparer menu
            // items use.
            tdComparerCtrl.InnerHtml = GetComparerSign(conditionRow.ComparerSign);

            attributeRow.Cells.Add(tdComparerCtrl);

            HtmlTableCell tdkeyWordCtrl = new HtmlTableCell();
            // The container ID follows the same <ClientID>_Row<i> scheme; the keyword input inside
            // it gets the Keyword suffix instead.
            tdkeyWordCtrl.Attributes.Add("id", string.Format("{0}_Row{1}Container", ClientID, i));

            // IsBoolean is checked before AttributeType, so a boolean row gets the select whatever
            // its type.
            if (conditionRow.IsBoolean)
            {
                // The options are empty, "0" (FALSE) and "1" (TRUE). The row's AttributeValue
                // decides which one is SELECTED, and any other value leaves none marked.
                string selectHtml = string.Format(@"<SELECT spanTableCssClass='SPSDropDownGreySpanTable' onkeydown=""checkExprForSearch(this,event);"" NAME=""{0}_Row{1}Keyword"" ID=""{0}_Row{1}Keyword""  style=""width:100%;height:100%;border-style:none;border-width:0px;""><OPTION VALUE="""" {4}></OPTION><OPTION VALUE=""0"" {2}>{5}</OPTION><OPTION VALUE=""1"" {3}>{6}</OPTION></SELECT>",
                        ClientID,
                        i,
                        conditionRow.AttributeValue == "0" ? "SELECTED" : "",
                        conditionRow.AttributeValue == "1" ? "SELECTED" : "",
                        conditionRow.AttributeValue == "" ? "SELECTED" : "",
                        GetPageString("FALSE"),
                        GetPageString("TRUE"));

                tdkeyWordCtrl.InnerHtml = selectHtml;
                tdkeyWordCtrl.Attributes["class"] += " SearchAreaKeywordCellBoolean";
            }
            else if (conditionRow.AttributeType == AttributeType.date)
            {
                // Date keywords open the shared date picker on click or focus. The value is
                // HtmlEncoded before it goes into the VALUE attribute.
                tdkeyWordCtrl.InnerHtml = string.Format(@"<INPUT  onclick=""ShowDatePicker(this,'{0}','{0}_Row{1}Keyword');"" onfocus=""ShowDatePicker(this,'{0}','{0}_Row{1}Keyword');"" TYPE=""TEXT"" NAME=""{0}_Row{1}Keyword"" ID=""{0}_Row{1}Keyword""  VALUE=""{2}"" class=""{3}"" onkeydown=""checkExprForSearch(this,event);""/>", ClientID, i, Server.HtmlEncode(conditionRow.AttributeValue), "SearchAreaKeywordTextBox");

                tdkeyWordCtrl.Attributes["class"] += " SearchAreaKeywordCellDefault";
            }
            else if (conditionRow.AttributeType == AttributeType.reference)
            {
                // Reference keywords, the type every default SearchFields entry has, open the
                // shared TextBoxLink picker instead.
                tdkeyWordCtrl.InnerHtml = string.Format(@"<INPUT  onclick=""ShowTextBoxLink(this,'{0}','{0}_Row{1}Keyword');"" onfocus=""ShowTextBoxLink(this,'{0}','{0}_Row{1}Keyword');"" TYPE=""TEXT"" NAME=""{0}_Row{1}Keyword"" ID=""{0}_Row{1}Keyword""  VALUE=""{2}"" class=""{3}"" onkeydown=""checkExprForSearch(this,event);""/>", ClientID, i, Server.HtmlEncode(conditionRow.AttributeValue), "SearchAreaKeywordTextBox");

                tdkeyWordCtrl.Attributes["class"] += " SearchAreaKeywordCellDefault";
            }
            else
            {
                // Any other type gets a plain text box with the same checkExprForSearch key
                // handler.
                tdkeyWordCtrl.InnerHtml = string.Format(@"<INPUT  TYPE=""TEXT"" NAME=""{0}_Row{1}Keyword"" ID=""{0}_Row{1}Keyword""  VALUE=""{2}"" class=""{3}"" onkeydown=""checkExprForSearch(this,event);""/>", ClientID, i, Server.HtmlEncode(conditionRow.AttributeValue), "SearchAreaKeywordTextBox");

                tdkeyWordCtrl.Attributes["class"] += " SearchAreaKeywordCellDefault";
            }

            // Each append adds a leading space, giving for example " SearchAreaKeywordCellDefault
            // SearchAreaKeywordCellGeneral".
            tdkeyWordCtrl.Attributes["class"] += " SearchAreaKeywordCellGeneral";
            attributeRow.VAlign = "center";
            attributeRow.Cells.Add(tdkeyWordCtrl);
            attributeTable.Rows.Add(attributeRow);

            return attributeTable;
        }

        /// <summary>
        /// ParentType -> Lokalizacija za GridControlot
        /// </summary>
        public string GetResourceString(string id)
        {
            // When ParentType is set, its assembly and full name select the resource file;
            // otherwise this control's runtime type is used. SearchFields calls this while
            // building its defaults, so ParentType must be set before SearchFields is first read
            // to affect those labels.
            var assemblyType = GetType();
            if (ParentType != null)
                assemblyType = ParentType;
            string resourceFile = assemblyType.FullName;
            System.Reflection.Assembly resourceAssembly = assemblyType.Assembly;
            return talnerex.SPS.WebUI.Resources.GRM.GetString(resourceAssembly, resourceFile, id);
        }
    }
}
