// ReSharper disable RedundantUsingDirective

namespace talnerex.Portal.UI.Pages.Homepage.UserControls
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    using talnerex.Portal.UI.Controls;
    using Panel = talnerex.Portal.UI.Controls.Panel;
    using talnerex.Portal.UI.Components;
    using talnerex.Portal.UI.Utility;
    using talnerex.Portal.Client.Common;
    using talnerex.Portal.Common.Components;
    using talnerex.Portal.Common.Utility;
    using talnerex.SPS.WebUI.Components.Controls.Util;

    using Valnonex.BizLogic.Common.UserProfile;

    using Microsoft.JScript;

    using talnerex.SPS.Alerting.BizLogic;
    using talnerex.SPS.Contracts.Alerting;
    using talnerex.SPS.DataLayer;
    using talnerex.SPS.Security;
    using talnerex.SPS.Utility;
    using talnerex.SPS.Utility.GlobalConfiguration;
    using talnerex.SPS.WebUI.Resources;

    /// <summary>
    /// Edits the signed-in user's own record: personal and contact fields, address, delegation to a
    /// proxy user, mail language, photo and display currency. InitControls runs in OnLoad and
    /// FillControls in OnPreRender; both fill controls only on the first request. SaveData runs on
    /// submit and writes the form values back to the user object. The data row comes from BindData,
    /// restricted by GetWhereExpression to the current user and extended with address columns by
    /// GetAdditionalColumns.
    /// </summary>
    public class PersonalData : DataBoundUserControl
    {
        protected PersonalDataActions personalDataActions;
        protected Panel personalDataPanel;
        protected PersonalDataCommon personalDataCommon;
        protected Panel delegationPanel;
        protected PersonalDataDelegation personalDataDelegation;
        protected Panel contactInfoPanel;
        protected PersonalDataContactInfo personalDataContactInfo;
        protected HtmlGenericControl buttonsContainer;
        protected PortalButton buttonCancel;
        protected PortalButton buttonSubmit;


        /// <summary>
        /// Gets SPS class ID the ObjectClassId.
        /// </summary>
        protected override Guid ObjectClassId
        {
            // The class ID is looked up by name on every access; nothing is cached.
            get
            {
                return SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase");
            }
        }


        /// <summary>
        /// Returns the html-element of this control.
        /// </summary>
        public override HtmlTable MainTableControl
        {
            get
            {
                return null;
            }
        }


        /// <summary>
        /// Gets data row.
        /// </summary>
        protected DataRow DataRow
        {
            get
            {
                return _dataRow;
            }
        }


        /// <summary>
        /// Read from the global configuration on each access. When true, the personal, contact and
        /// address fields are disabled and are not saved. Delegation, mail language, photo and
        /// currency are still saved.
        /// </summary>
        public bool DisabledMode
        {
            get
            {
                return !GlobalConfigurationProvider.Instance.ServiceCatalogConfiguration.ShowSaveUserDataButton;
            }
        }


        /// <summary>
        /// Gets SPS ID of current user object identity.
        /// </summary>
        protected Guid CurrentUserObjectID
        {
            // The object ID is used to load and save the user object and in the where expression;
            // the user profile calls use the identity's UserFragmentID instead.
            get { return SpsPrincipal.Current.InteractivePrincipal.Identity.UserObjectID; }
        }


        /// <summary>
        /// Returns the html-element which can be used to place additional buttons autormatically within page.
        /// </summary>
        public override Control ButtonsContainer
        {
            get { return buttonsContainer; }
        }


        /// <summary>
        /// Occurs when the server control is initialized.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // The handlers are attached on every request, so the button click events are raised on
            // postback.
            buttonSubmit.Click += ButtonSubmitClick;
            buttonCancel.Click += ButtonCancelClick;
            base.OnInit(e);
        }


        /// <summary>
        /// Occurs when the server control is loaded into the Page object.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // InitControls fills the dropdown items. It must run before FillControls in
            // OnPreRender, which selects values that must already be among those items.
            base.OnLoad(e);
            InitControls();
        }


        /// <summary>
        /// Occurs before the server control is rendered.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // FillControls reads _dataRow, which is set only when BindData receives a table with
            // at least one row.
            base.OnPreRender(e);
            FillControls();
        }


        /// <summary>
        /// Protected function for getting string resource.
        /// </summary>
        /// <param name="resourceKey">Resource Key</param>
        /// <returns>Returns a string that represents key of a resource</returns>
        public static string GetStringResource(string resourceKey)
        {
            return GRM.GetString(typeof(PersonalData), resourceKey);

        }


        /// <summary>
        /// Submit button click event handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">EventArgs object.</param>
        private void ButtonSubmitClick(object sender, EventArgs e)
        {
            SaveData();
        }


        /// <summary>
        /// Cancel button click event handler.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">EventArgs object.</param>
        private void ButtonCancelClick(object sender, EventArgs e)
        {
            // Passing true ends the response right after the redirect, so no later page processing
            // runs for this request.
            Response.Redirect(HomePageHelper.DefaultPortalPage, true);
        }
        

        /// <summary>
        /// Saves data from given form values.
        /// </summary>
        private void SaveData()
        {
            // The user object is loaded fresh by type and object ID, and the form values are
            // written into its class rows. It then passes through OnDataSubmitting and
            // SubmitDataValidate before Update is called. If the object is null or empty, nothing
            // is saved.
            Guid objectType = SPSDataEngineSchemaReader.TypeGetIDFromName("SPSUserType");

            SPSObject user = ObjectRequest.GetSPSObject(objectType, CurrentUserObjectID);

            if (user != null && !user.IsEmpty)
            {
                DataRow commonData = user["SPSUserClassBase"];

                // Values come from EncodeLanguage as "ID_LanguageName_CultureName"; only the part
                // before the first underscore, the language ID, is used when saving.
                string mailLanguageEncoded = personalDataCommon.LanguageDropDown.SelectedValue;

                string[] mailLanguageParts = mailLanguageEncoded.Split('_');

                Guid mailLanguageID = ConvertHelper.ParseGuid(mailLanguageParts[0]); 

                // This mirrors InitControls: fields disabled there are also skipped here, so their
                // stored values stay as they were.
                if (!DisabledMode)
                {
                    if (commonData != null)
                    {
                        int salutation;
                        // The salutation is written only when the selected value parses as an
                        // integer; otherwise the stored value is kept.
                        if (int.TryParse(personalDataCommon.SalutationDropDown.SelectedValue, out salutation))
                        {
                            commonData["Salutation"] = salutation;
                        }

                        commonData["LetterSalutation"] = personalDataCommon.LetterSalutationTextBox.Text.Trim();
                        commonData["FirstName"] = personalDataCommon.FirstNameTextBox.Text.Trim();
                        commonData["MiddleInitial"] = personalDataCommon.MinitialTextBox.Text.Trim();
                        commonData["LastName"] = personalDataCommon.LastNameTextBox.Text.Trim();
                        commonData["Position"] = personalDataCommon.PositionTextBox.Text.Trim();
                        commonData["MailAddress"] = personalDataCommon.EmailTextBox.Text.Trim();
                        commonData["BusinessPhone"] = personalDataContactInfo.BusinessPhoneTextBox.Text.Trim();
                        commonData["MobilePhone"] = personalDataContactInfo.MobilePhoneTextBox.Text.Trim();
                        commonData["Fax"] = personalDataContactInfo.FaxTextBox.Text.Trim();
                        commonData["PrivatePhone"] = personalDataContactInfo.PrivatPhoneTextBox.Text.Trim();
                        commonData["Pager"] = personalDataContactInfo.PagerTextBox.Text.Trim();
                        commonData["IPPhone"] = personalDataContactInfo.IpPhoneTextBox.Text.Trim();
                    }

                    // If the user has no address row, the address fields are not saved and no
                    // error is raised.
                    DataRow addressData = user["SPSAddressClassBase"];

                    if (addressData != null)
                    {
                        addressData["Street"] = personalDataContactInfo.StreetTextBox.Text.Trim();
                        addressData["Zip"] = personalDataContactInfo.ZipCodeTextBox.Text.Trim();
                        addressData["City"] = personalDataContactInfo.CityTextBox.Text.Trim();
                        addressData["POBox"] = personalDataContactInfo.PoBoxTextBox.Text.Trim();
                        addressData["POBoxZip"] = personalDataContactInfo.ZipCodePoBoxTextBox.Text.Trim();
                        addressData["Country"] = personalDataContactInfo.CountryTextBox.Text.Trim();
                        addressData["FederalState"] = personalDataContactInfo.FederalStateTextBox.Text.Trim();
                    }
                }
                
                // Delegation settings are written whether or not DisabledMode is set.
                if (commonData != null)
                {
                    var delegationStartDate = personalDataDelegation.DelegationStartDate.SelectedDate;
                    var delegationEndDate = personalDataDelegation.DelegationEndDate.SelectedDate;


                    // Guid.Empty means no delegate is chosen, so the stored proxy is cleared with
                    // DBNull.
                    if (personalDataDelegation.DelegatedUserTextBoxLink.ReferencedFragmentID != Guid.Empty)
                    {
                        commonData["ProxyPerson"] = personalDataDelegation.DelegatedUserTextBoxLink.ReferencedFragmentID;
                    }
                    else
                    {
                        commonData["ProxyPerson"] = DBNull.Value;
                    }

                    if (delegationStartDate.HasValue)
                    {
                        commonData["DelegationStartDate"] = delegationStartDate.Value;
                    }
                    else
                    {
                        commonData["DelegationStartDate"] = DBNull.Value;
                    }

                    if (delegationEndDate.HasValue)
                    {
                        commonData["DelegationEndDate"] = delegationEndDate.Value;
                    }
                    else
                    {
                        commonData["DelegationEndDate"] = DBNull.Value;
                    }

                    // Every save sets the mail content type to Unformatted, whatever it held
                    // before.
                    commonData["MailContentType"] = MailContentType.Unformatted;

                    // Copies ProxyPerson only when today lies inside the delegation window, with a
                    // missing date counting as an open end. Let T be local midnight today
                    // converted to UTC. A start of T passes and a start of T plus one day fails.
                    // An end of T passes because it is later than T minus one day, while an end of
                    // T minus one day fails. If ProxyPerson was cleared, the result is DBNull
                    // either way.
                    commonData["ActualProxyPerson"] =
                        (!delegationStartDate.HasValue || delegationStartDate.Value <= DateTime.Today.ToUniversalTime()) &&
                        (!delegationEndDate.HasValue || delegationEndDate.Value > DateTime.Today.ToUniversalTime().AddDays(-1))
                            ? commonData["ProxyPerson"]
                            : DBNull.Value;
                }


                // The hook runs before validation, so it can change the user object. If validation
                // fails, nothing is updated and the language, photo and currency changes below are
                // not applied.
                OnDataSubmitting(user);

                if (SubmitDataValidate(user))
                {
                    user.Update();
                    
                    // Runs only after user.Update, so the mail language is stored only for a
                    // validated save.
                    SetUserMailPreferredLanguageAndFormat(mailLanguageID);

                    string userPhoto = personalDataCommon.UserPhotoImageSelector.PhotoPath;

                    if (SessionHelper.CurrentUserPhoto != userPhoto)
                    {
                        var imageFileRegex = new Regex(FileUploadHelper.ImageFileRegEx, RegexOptions.IgnoreCase | RegexOptions.Singleline);

                        // The new photo is stored in the session only if three conditions hold.
                        // Its path must start with "Uploads/ContactPhotos" (ignoring case). It
                        // must contain neither ".\" nor "./". It must match the image-file
                        // pattern. Otherwise the session keeps the previous photo.
                        if (userPhoto.StartsWith("Uploads/ContactPhotos", StringComparison.CurrentCultureIgnoreCase) &&
                            (userPhoto.IndexOf(@".\") == -1 && userPhoto.IndexOf("./") == -1) &&
                            imageFileRegex.IsMatch(userPhoto))
                        {
                            SessionHelper.CurrentUserPhoto = userPhoto;
                        }
                    }

                    // An empty selection leaves the session currency unchanged.
                    if (!string.IsNullOrEmpty(personalDataCommon.CurrenciesDropDown.SelectedValue))
                    {
                        Currency currency = CurrencyHelper.GetActiveCurrencyByCode(personalDataCommon.CurrenciesDropDown.SelectedValue, false);


                        SessionHelper.CurrentUserCurrency = currency; 


                        
                    }

                    // This hook is called only after validation passed and Update ran.
                    OnDataSubmitted(user);
                    
                }
            }
        }

        /// <summary>
        /// Sets user mail preferred language and format.
        /// </summary>
        private void SetUserMailPreferredLanguageAndFormat(Guid mailLanguageID)
        {
            // The profile is looked up by fragment ID. It is saved, and alerts are invalidated for
            // the user's object ID, only when the language actually changed, so resubmitting the
            // same language writes nothing.
            var currentUserID = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

            var userProfile = UserProfileManager.Instance.GetUserProfile(currentUserID);

            if (userProfile.MailLanguageID != mailLanguageID
                )
            {
                userProfile.MailLanguageID = mailLanguageID;

                userProfile.Save();

                Alert.InvalidateUser(SpsIdentity.Current.UserObjectID);
            }
        }

        /// <summary>
        /// Fills the controls with data.
        /// </summary>
        private void FillControls()
        {
            // Values are filled only on the first request; on postbacks the controls keep the
            // posted values, so the user's edits are not overwritten.
            if (!IsPostBack)
            {
                personalDataCommon.SalutationDropDown.SelectedValue = GetValue<int>("Salutation").ToString();
                personalDataCommon.LetterSalutationTextBox.Text = GetValue("LetterSalutation");
                personalDataCommon.FirstNameTextBox.Text = GetValue("FirstName");
                personalDataCommon.MinitialTextBox.Text = GetValue("Middleinitial");
                personalDataCommon.LastNameTextBox.Text = GetValue("LastName");
                personalDataCommon.PositionTextBox.Text = GetValue("Position");
                personalDataCommon.EmailTextBox.Text = GetValue("MailAddress");

                // The currency comes from the session rather than from the data row, and it must
                // be one of the active currencies added in InitCurrenciesDropDown.
                personalDataCommon.CurrenciesDropDown.SelectedValue = SessionHelper.CurrentUserCurrency.CurrencyCode;

                personalDataDelegation.DelegatedUserTextBoxLink.ReferencedFragmentID = GetValue<Guid>("ProxyPerson");

                var delegationStartDate = GetValue<DateTime>("DelegationStartDate");
                // A value equal to DateTime.MinValue leaves the picker unset, so an empty date
                // stays empty.
                if (delegationStartDate != DateTime.MinValue)
                {
                    personalDataDelegation.DelegationStartDate.SelectedDate = delegationStartDate;
                }

                var delegationEndDate = GetValue<DateTime>("DelegationEndDate");
                if (delegationEndDate != DateTime.MinValue)
                {
                    personalDataDelegation.DelegationEndDate.SelectedDate = delegationEndDate;
                }

                personalDataContactInfo.BusinessPhoneTextBox.Text = GetValue("BusinessPhone");
                personalDataContactInfo.MobilePhoneTextBox.Text = GetValue("MobilePhone");
                personalDataContactInfo.FaxTextBox.Text = GetValue("Fax");
                personalDataContactInfo.PrivatPhoneTextBox.Text = GetValue("PrivatePhone");
                personalDataContactInfo.PagerTextBox.Text = GetValue("Pager");
                personalDataContactInfo.IpPhoneTextBox.Text = GetValue("IPPhone");
                // The address columns are the aliases defined in GetAdditionalColumns.
                personalDataContactInfo.StreetTextBox.Text = GetValue("Street");
                personalDataContactInfo.ZipCodeTextBox.Text = GetValue("Zip");
                personalDataContactInfo.CountryTextBox.Text = GetValue("Country");
                personalDataContactInfo.CityTextBox.Text = GetValue("City");
                personalDataContactInfo.PoBoxTextBox.Text = GetValue("POBox");
                personalDataContactInfo.ZipCodePoBoxTextBox.Text = GetValue("POBoxZip");
                personalDataContactInfo.FederalStateTextBox.Text = GetValue("FederalState");
            }
        }


        /// <summary>
        /// Initializes controls.
        /// </summary>
        private void InitControls()
        {
            // The profile is loaded on the first request, before InitMailLanguageDropDown reads it
            // during this same call.
            if (!IsPostBack)
            {
                Guid userIdentityFragmentId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

                UserProfileManager.Instance.LoadUserProfile(userIdentityFragmentId); 
            }

            // These are called on every request, but each one fills its list only on the first
            // request.
            InitSalutationDropDown();
            InitCurrenciesDropDown();
            InitMailLanguageDropDown();

            // Set on every request, from the same DisabledMode check that SaveData uses.
            bool allow = !DisabledMode;

            personalDataCommon.SalutationDropDown.Enabled = allow;
            personalDataCommon.LetterSalutationTextBox.Enabled = allow;
            personalDataCommon.FirstNameTextBox.Enabled = allow;
            personalDataCommon.MinitialTextBox.Enabled = allow;
            personalDataCommon.LastNameTextBox.Enabled = allow;
            personalDataCommon.PositionTextBox.Enabled = allow;
            personalDataCommon.EmailTextBox.Enabled = allow;
            
            personalDataContactInfo.BusinessPhoneTextBox.Enabled = allow;
            personalDataContactInfo.MobilePhoneTextBox.Enabled = allow;
            personalDataContactInfo.FaxTextBox.Enabled = allow;
            personalDataContactInfo.PrivatPhoneTextBox.Enabled = allow;
            personalDataContactInfo.PagerTextBox.Enabled = allow;
            personalDataContactInfo.IpPhoneTextBox.Enabled = allow;
            personalDataContactInfo.StreetTextBox.Enabled = allow;
            personalDataContactInfo.ZipCodeTextBox.Enabled = allow;
            personalDataContactInfo.CityTextBox.Enabled = allow;
            personalDataContactInfo.PoBoxTextBox.Enabled = allow;
            personalDataContactInfo.ZipCodePoBoxTextBox.Enabled = allow;
            personalDataContactInfo.CountryTextBox.Enabled = allow;
            personalDataContactInfo.FederalStateTextBox.Enabled = allow;

            // The submit click first calls the client-side ValidateForm, which has to exist in the
            // page's script.
            buttonSubmit.OnClientClick = "ValidateForm()";

            // Each chained assignment gives both cells the same visibility, so exactly one pair is
            // shown: the editable-mode texts or the disabled-mode texts.
            personalDataCommon.PersonalDataTextCell.Visible = personalDataContactInfo.ContactInfoTextCell.Visible = !DisabledMode;
            personalDataCommon.PersonalDataDisabledTextCell.Visible = personalDataContactInfo.ContactInfoDisabledTextCell.Visible = DisabledMode;

            // Inactive and current user cannot be selected as delegated user

            personalDataDelegation.DelegatedUserTextBoxLink.WhereClause = string.Format(
                    "T(SPSCommonClassBase).State = 2023 AND ID <> '{0}'",
                    SessionHelper.CurrentUserID
            ); 
        }


        /// <summary>
        /// Initializes salutation drop down.
        /// </summary>
        private void InitSalutationDropDown()
        {
            if (!IsPostBack)
            {
                personalDataCommon.SalutationDropDown.Items.Clear();

                PickupHelper.FillDropDownListFromPickupClassWithoutConditions(personalDataCommon.SalutationDropDown, "SPSUserPickupSalutation");
            }
        }


        /// <summary>
        /// Initializes currencies drop down.
        /// </summary>
        private void InitCurrenciesDropDown()
        {
            if (!IsPostBack)
            {
                personalDataCommon.CurrenciesDropDown.Items.Clear();

                // Currencies are sorted by code and shown as "CODE (Name)"; the code is the item
                // value, which is what SaveData and FillControls use.
                var currencyItems = CurrencyHelper.ActiveCurrencies.OrderBy(currency => currency.CurrencyCode).Select(

                    currency => new ListItem(

                        string.Format("{0} ({1})", currency.CurrencyCode, currency.CurrencyName),
                        currency.CurrencyCode)

                        );

                personalDataCommon.CurrenciesDropDown.Items.AddRange(currencyItems.ToArray());
            }

            
        }

        /// <summary>
        /// Initializes mail language drop down.
        /// </summary>
        private void InitMailLanguageDropDown()
        {
            if (!IsPostBack)
            {
                personalDataCommon.LanguageDropDown.Items.Clear();

                var userIdentityFragmentId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;

                var userProfile = UserProfileManager.Instance.GetUserProfile(userIdentityFragmentId);
                
                var supportedMailLanguages = GlobalConfigurationProvider.Instance.GlobalConfiguration.CultureConfiguration.MailSupportedLanguages;

                // Each item value is the full encoded language string. The profile's language is
                // then selected by encoding it the same way, so all three parts must match a
                // supported language.
                var languageItems = supportedMailLanguages.Select(
                    
                    language => new ListItem(

                        language.Name,
                        EncodeLanguage(language))

                    );

                personalDataCommon.LanguageDropDown.Items.AddRange(languageItems.ToArray());

                personalDataCommon.LanguageDropDown.SelectedValue = EncodeLanguage(userProfile.MailLanguage); 
            }
        }


        /// <summary>
        /// The parts are joined with underscores; SaveData splits on '_' and uses only the first
        /// part, the ID.
        /// </summary>
        private string EncodeLanguage(Valnonex.Contracts.Platform.Globalization.LanguageInfo language)
        {
            return string.Format("{0}_{1}_{2}", language.ID, language.Language.Name, language.Culture.Name);
        }

        /// <summary>
        /// Aliasing the address fields to plain names lets GetValue("Street") and the other address
        /// lookups find them in the bound row.
        /// </summary>
        protected override string GetAdditionalColumns()
        {
            return @"T(SPSAddressClassBase).Country as Country,
                    T(SPSAddressClassBase).Street as Street,
                    T(SPSAddressClassBase).Zip as Zip,
                    T(SPSAddressClassBase).City as City,
                    T(SPSAddressClassBase).POBox as POBox,
                    T(SPSAddressClassBase).POBoxZip as POBoxZip,
                    T(SPSAddressClassBase).FederalState as FederalState";
        }

        protected override string GetWhereExpression()
        {
            // Limits the bound data to the current user's own object.
            return string.Format("[Expression-ObjectID] = '{0}'", CurrentUserObjectID);
        }

        protected override void BindData(DataTable data)
        {
            // Only the first row is kept. With a null or empty table, _dataRow is not changed, so
            // it stays null until a row is bound.
            if (data != null && data.Rows.Count > 0)
            {
        
                _dataRow = data.Rows[0];
            }
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            string firstName = GetPageString("Label.FirstName");
            string lastName = GetPageString("Label.LastName");
            string eMail = GetPageString("Label.Email");
            // The labels are joined with "<br/>", escaped with JScript's escape, and decoded in
            // the browser by unescape. This way quotes or non-ASCII characters cannot break the
            // single-quoted JavaScript literal.
            string mandatoryFieldsList = string.Join("<br/>", new []{firstName, lastName, eMail}); 

            PageHelper.RegisterClientScriptInclude(Page, "~/Portal/Pages/Homepage/UserControls/PersonalData.js");
            // Publishes the client IDs as global variables for the included script; the
            // delegated-user lookup provides ClientControlID rather than ClientID.
            string startupJS = string.Format(
                @"var firstNameControlID = '{0}'; var lastNameControlID = '{1}';
                    var emailControlID = '{2}'; var mandatoryFieldsList = unescape('{3}'); 
                    var delegationStartDatePickerClientId = '{4}';
                    var delegationEndDatePickerClientId = '{5}';
                    var delegationUserTextBoxLinkClientId = '{6}';",
                    personalDataCommon.FirstNameTextBox.ClientID, personalDataCommon.LastNameTextBox.ClientID, 
                    personalDataCommon.EmailTextBox.ClientID, GlobalObject.escape(mandatoryFieldsList),
                    personalDataDelegation.DelegationStartDate.ClientID, 
                    personalDataDelegation.DelegationEndDate.ClientID,
                    personalDataDelegation.DelegatedUserTextBoxLink.ClientControlID);
            PageHelper.RegisterStartupJS(Page, "PersonalDataStartupJS", startupJS);
        }


        /// <summary>
        /// Returns an object representing the value of current datarow in selected table column.
        /// </summary>
        /// <param name="columnName">Column Name</param>
        /// <returns>Returns an object containing value from current data row and selected column</returns>
        private string GetValue(string columnName)
        {
            return GetValue<string>(columnName);
        }


        /// <summary>
        /// Gets Column value in typed manner.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="columnName">Column name</param>
        /// <returns>Return tabel cell value.</returns>
        private T GetValue<T>(string columnName)
        {
            // Both overloads read the current row through DataHelper.GetRowValue; the string
            // overload simply calls this one with T set to string.
            return DataHelper.GetRowValue<T>(DataRow, columnName);
        }


        /// <summary>
        /// Stays null until BindData receives a table that has at least one row.
        /// </summary>
        private DataRow _dataRow = null;

    }
}
