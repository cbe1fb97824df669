/*
 * Provides a people search panel with a name box, alphabet links whose chosen letter is kept in a
 * hidden field, and one checkbox each for employees, business contacts and business partners. On
 * search, the panel builds a dictionary that maps each checked contact type to a where clause and
 * stores it in ViewState; WhereComplexClause generates and stores it when nothing is there yet.
 * Each clause ORs LIKE tests for the typed text on the type's visible attributes and optional
 * display fields, then ANDs a prefix test on the display fields when a letter is chosen. Checkbox
 * availability comes from SearchManager visibility, and client script receives the button ID, the
 * hidden field ID and the localized "All" text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.BizLayer;
using talnerex.SPS.BizLayer.Common;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility.GlobalConfiguration;
using Valnonex.Contracts.Platform.Data.AddressBook;

namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
   
    public class PersonsSearchPanel : BaseSearchControl
    {
        #region Controls

        protected talnerex.Portal.UI.Controls.Panel personsSearchPanel;
        protected System.Web.UI.HtmlControls.HtmlTable mainTable;
        protected System.Web.UI.WebControls.TextBox nameInput;
        protected talnerex.Portal.UI.Controls.PortalButton buttonSearch;
        protected System.Web.UI.WebControls.CheckBox chbEmployees;
        protected System.Web.UI.WebControls.CheckBox chbBusContacts;
        protected System.Web.UI.WebControls.CheckBox chbBusPartners;
        protected System.Web.UI.WebControls.Repeater AlphabetID;
        protected System.Web.UI.WebControls.HiddenField hfRepeaterLinks;

        #endregion

        #region Properties

        public bool UseGlobalColumnStorage { get; set; }
        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl { get { return mainTable; } }
        /// <summary>
        /// Reads the dictionary from ViewState, so the one built at search click is reused on later
        /// requests. When nothing is stored yet, it is generated from the current checkbox and
        /// input state and cached.
        /// </summary>
        public Dictionary<ContactType, string> WhereComplexClause
        {
            get
            {
                if (ViewState["WhereComplexClause"] == null)
                    ViewState["WhereComplexClause"] = GenerateComplexWhereExpression();

                return (Dictionary<ContactType, string>)ViewState["WhereComplexClause"];
            }
        }

        private Dictionary<ContactType, string> _whereDictionary = null;
        public Dictionary<ContactType, string> WhereDictionary
        {
            // Created on first read, so callers never get null. GenerateComplexWhereExpression
            // adds into this same instance.
            get { return _whereDictionary ?? (_whereDictionary = new Dictionary<ContactType, string>()); }
            set { _whereDictionary = value; }
        }

        public string PersonsWhere
        {
            get
            {
                // Returns an empty clause when neither text nor a letter is given, so employees
                // are not restricted.
                if (string.IsNullOrEmpty(InputStringforSearch) && string.IsNullOrEmpty(InputAlhpabetLetter))
                    return string.Empty;

                string className = SearchManager.GetClassName(ContactType.Employee);
                List<string> portalEmployeeFields = SearchManager.GetVisibleAttributesByEntryType(ContactType.Employee, ContactAttributeType.ClassProperty, UseGlobalColumnStorage);

                var portalSettings = SearchManager.GetPortalSettingsParamByEntryType(ContactType.Employee, false);

                var optionalFields = GetOptionalFields(className, portalEmployeeFields, portalSettings);

                // Visible class-property attributes act as required fields and portal settings
                // give the optional fields. Both are combined with the escaped input and the
                // letter.
                return GetWhereStringForSearch(className, portalEmployeeFields, InputStringforSearch, InputAlhpabetLetter, optionalFields);
            }
        }

        /// <summary>
        /// Built the same way as PersonsWhere, but for business contacts.
        /// </summary>
        public string BusinessContactsWhere
        {
            get
            {
                if (string.IsNullOrEmpty(InputStringforSearch) && string.IsNullOrEmpty(InputAlhpabetLetter))
                    return string.Empty;

                string className = SearchManager.GetClassName(ContactType.BusinessContact);
                List<string> portalEmployeeFields = SearchManager.GetVisibleAttributesByEntryType(ContactType.BusinessContact, ContactAttributeType.ClassProperty, UseGlobalColumnStorage);

                var portalSettings = SearchManager.GetPortalSettingsParamByEntryType(ContactType.BusinessContact, false);

                var optionalFields = GetOptionalFields(className, portalEmployeeFields, portalSettings);

                return GetWhereStringForSearch(className, portalEmployeeFields, InputStringforSearch, InputAlhpabetLetter, optionalFields);
            }
        }

        /// <summary>
        /// Built the same way as PersonsWhere, but for business partners.
        /// </summary>
        public string BusinessPartnersWhere
        {
            get
            {
                if (string.IsNullOrEmpty(InputStringforSearch) && string.IsNullOrEmpty(InputAlhpabetLetter))
                    return string.Empty;

                string className = SearchManager.GetClassName(ContactType.BusinessPartner);
                List<string> portalEmployeeFields = SearchManager.GetVisibleAttributesByEntryType(ContactType.BusinessPartner, ContactAttributeType.ClassProperty, UseGlobalColumnStorage);

                var portalSettings = SearchManager.GetPortalSettingsParamByEntryType(ContactType.BusinessPartner, false);

                var optionalFields = GetOptionalFields(className, portalEmployeeFields, portalSettings);

                return GetWhereStringForSearch(className, portalEmployeeFields, InputStringforSearch, InputAlhpabetLetter, optionalFields);
            }
        }

        /// <summary>
        /// The display expression always comes first. Each settings attribute is then added, unless
        /// it already appears among the visible fields or has no column display expression.
        /// Attribute names are read as Class.Property. One on the main class contributes its
        /// display expression as is; any other becomes a cross-class reference. For example,
        /// mainClass "Employee" and attribute "Department.Head" with display expression "Name" give
        /// "T(Department).Head[Name]".
        /// </summary>
        private IEnumerable<string> GetOptionalFields(string mainClass, ICollection<string> portalEmployeeFields, ContactSettings portalSettings)
        {
            var optionalFields = new List<string> { portalSettings.DisplayExpression };

            foreach (var attribute in portalSettings.Attributes)
            {
                if (portalEmployeeFields.Contains(attribute.Name) || string.IsNullOrWhiteSpace(attribute.ColumnDisplayExpression)) continue;

                var className = attribute.Name.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

                optionalFields.Add(className[0].Equals(mainClass)
                    ? attribute.ColumnDisplayExpression
                    : "T(" + className[0] + ")." + className[1] + "[" + attribute.ColumnDisplayExpression + "]");
            }
          

            return optionalFields;
        }
        #endregion


        #region Methods

        protected override void OnInit(EventArgs e)
        {
            buttonSearch.Click += ButtonSearchClick;
            InitControls();

            base.OnInit(e);
        }

        /// <summary>
        /// Enabled state is recomputed on every request from type visibility. On the first request,
        /// every enabled type starts checked and the hidden letter field holds the localized "All"
        /// text. On postback, a disabled box is forced unchecked so its type is never added to the
        /// where dictionary.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            chbEmployees.Enabled = SearchManager.GetVisibilityForEntryType(ContactType.Employee);
            chbBusContacts.Enabled = SearchManager.GetVisibilityForEntryType(ContactType.BusinessContact);
            chbBusPartners.Enabled = SearchManager.GetVisibilityForEntryType(ContactType.BusinessPartner);
            
            if (!IsPostBack)
            {
                chbEmployees.Checked = chbEmployees.Enabled;
                chbBusContacts.Checked = chbBusContacts.Enabled;
                chbBusPartners.Checked = chbBusPartners.Enabled;
                hfRepeaterLinks.Value = GetPageString("All");
            }
            else
            {
                if (!chbEmployees.Enabled) chbEmployees.Checked = false;
                if (!chbBusContacts.Enabled) chbBusContacts.Checked = false;
                if (!chbBusPartners.Enabled) chbBusPartners.Checked = false;
            }

            base.OnLoad(e);
        }

        /// <summary>
        /// Rebuilds the clauses from the posted checkboxes and inputs and overwrites the cached
        /// value, so a new search replaces the one stored earlier.
        /// </summary>
        protected void ButtonSearchClick(object sender, EventArgs e)
        {
            ViewState["WhereComplexClause"] = GenerateComplexWhereExpression();
        }

        /// <summary>
        /// Only checked types get an entry. Each value comes from the matching where property and
        /// is an empty string when no text or letter was given.
        /// </summary>
        protected Dictionary<ContactType, string> GenerateComplexWhereExpression()
        {
            if (chbEmployees.Checked) WhereDictionary.Add(ContactType.Employee, PersonsWhere);
            if (chbBusContacts.Checked) WhereDictionary.Add(ContactType.BusinessContact, BusinessContactsWhere);
            if (chbBusPartners.Checked) WhereDictionary.Add(ContactType.BusinessPartner, BusinessPartnersWhere);

            return WhereDictionary;
        }

        /// <summary>
        /// Single quotes are doubled and trailing spaces trimmed so the text can sit inside the
        /// quoted LIKE literals. An empty box yields an empty string.
        /// </summary>
        private string InputStringforSearch
        {
            get
            {
                string inputText = string.Empty;
                if (!string.IsNullOrEmpty(nameInput.Text))
                    inputText = nameInput.Text.Replace("'", "''").TrimEnd();

                return inputText;
            }
        }

        /// <summary>
        /// The hidden field holds the chosen letter or the localized "All" text. "All" is compared
        /// case-insensitively in the current culture and means no letter, so it becomes an empty
        /// string.
        /// </summary>
        private string InputAlhpabetLetter
        {
            get
            {
                string hiddenValue = string.Empty;
                if (!string.IsNullOrEmpty(hfRepeaterLinks.Value))
                    hiddenValue = hfRepeaterLinks.Value.Replace("'", "''").TrimEnd();

                if (hiddenValue.Equals(GetPageString("All"), StringComparison.CurrentCultureIgnoreCase))
                    hiddenValue = string.Empty;
                return hiddenValue;
            }
        }

        /// <summary>
        /// For a text search, each required field Class.Property becomes a LIKE '%text%' test: a
        /// bare property on the main class, or T(Class).Property otherwise. The same test follows
        /// on each optional field, and all tests are joined with OR. For example, mainClass
        /// "Employee", required ["Employee.LastName", "Site.Name"], optional ["DisplayName"] and
        /// text "ann" give "LastName like '%ann%' OR T(Site).Name like '%ann%' OR DisplayName like
        /// '%ann%'".
        /// </summary>
        private string GetWhereStringForSearch(string mainClass, IEnumerable<string> requiredFields, string request, string letter, IEnumerable<string> optionalFields)
        {
            List<string> whereParts = new List<string>();

            string wherebyInput = string.Empty;

            if (!string.IsNullOrEmpty(request))
            {
                foreach (var requiredField in requiredFields)
                {
                    var requiredClassName = requiredField.Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries);
                    if (requiredClassName[0].Equals(mainClass))
                        whereParts.Add(string.Format("{0} like '%{1}%'", requiredClassName[1], request));
                    else whereParts.Add(string.Format("T({0}).{1} like '%{2}%'", requiredClassName[0], requiredClassName[1], request));
                }

                whereParts.AddRange(optionalFields.Select(optionalField => string.Format("{0} like '%{1}%'", optionalField, request)));
            }

            wherebyInput = string.Join(" OR ", whereParts);

            // A letter adds a prefix test on the optional fields only. These tests are ORed inside
            // their own parentheses and ANDed after the parenthesised text part when there is one.
            // With letter "B" and no text the result is "(DisplayName like 'B%')"; with neither
            // text nor letter it is empty.
            if (!string.IsNullOrEmpty(letter))
            {
                wherebyInput = (whereParts.Count > 0 ? string.Format("({0}) AND ", wherebyInput) : "")
                               + "(" + string.Join(" OR ", optionalFields.Select(optionalField => string.Format("{0} like '{1}%'", optionalField, letter))) + ")";
            }

            return wherebyInput;
        }

        /// <summary>
        /// The alphabet repeater is bound only on the first request, not on postbacks.
        /// </summary>
        private void InitControls()
        {
            if (!IsPostBack)
            {
                InitAlphabetDataSource();
            }
        }

        private void InitAlphabetDataSource()
        {
            // The localized Alphabet string is split into characters, giving one repeater item per
            // character.
            string alphabet = GetPageString("Alphabet");
            AlphabetID.DataSource = alphabet.ToCharArray(); 
            AlphabetID.DataBind();
        }

        /// <summary>
        /// The startup script exposes the search button ID, the hidden field ID and the localized
        /// "All" title as global variables. The panel's script file is then included.
        /// </summary>
        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            string initParams = string.Format("var personsSearchButtonClientID = '{0}'; var hiddenControlID = '{1}';var strAllTitle = '{2}';",
                buttonSearch.ClientID, hfRepeaterLinks.ClientID, 
                                                      GetPageString("All"));
            PageHelper.RegisterStartupJS(Page, "PersonsSearchPanelStartupJS", initParams);

            string script = ResolveUrl("~/Portal/Pages/Homepage/UserControls/PersonsSearchPanel.js");

            PageHelper.RegisterClientScriptInclude(Page, script);
        }

        /// <summary>
        /// Returns null because this panel supplies its filters per contact type through
        /// WhereComplexClause rather than as one expression.
        /// </summary>
        protected override string GenerateWhereExpression()
        {
            return null;
        }
        #endregion
    }
}
