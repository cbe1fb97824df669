/*
 * Backs the tab settings dialog, which stores per-user autorefresh options and an optional custom
 * grid layout for a search tab in a user-profile entry keyed by the tab. The tab id, the user
 * fragment id and the id of a pending custom layout copy are kept in session, so the page
 * lifecycle and the static Ajax methods share them. The client calls CreateGridlayoutCopy to clone
 * the tab's base layout, or to build one from the class's attributes, and the new fragment id is
 * kept in session. OK writes the checkboxes, the rate and any pending layout id into the profile.
 * Cancel deletes the copy unless the profile already had a custom layout.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Valnonex.BizLogic.Common.UserProfile;
using Valnonex.Web.UI.Controls.UserProfile;
using talnerex.SPS.BizLayer;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Security;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.WebUI.Components.Forms;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Controls.Menues.TabSettings
{
    public class TabSettingsPage : BaseWebForm
    {
        #region private constants

        private const string GridLayoutBase = "SPSContentClassGridLayoutBase";
        private const string GridLayoutBase_ID = "ID";
        private const string GridLayoutBase_IsDefaultKeyword = "IsDefaultKeyword";
        private const string GridLayoutBase_Name = "Name";
        private const string GridLayoutBase_ClassSchemaID = "ClassSchemaID";
        private const string GridLayoutBase_IsDefault = "IsDefault";
        private const string GridLayoutBase_LastUpdate = "LastUpdate";
        private const string GridLayoutBase_ClassSchemaName = "ClassSchemaName";

        private const string GridLayoutColumn = "SPSContentClassGridLayoutColumn";
        private const string GridLayoutColumn_ID = "ID";
        private const string GridLayoutColumn_InternalColumnName = "InternalColumnName";
        private const string GridLayoutColumn_DisplayColumnName = "DisplayColumnName";
        private const string GridLayoutColumn_ColumnPosition = "ColumnPosition";
        private const string GridLayoutColumn_ColumnWidth = "ColumnWidth";
        private const string GridLayoutColumn_Sorting = "Sorting";
        private const string GridLayoutColumn_IsKeyword = "IsKeyword";

        /// <summary>
        /// These static ids are resolved once, when the type is first initialized, through the
        /// schema reader.
        /// </summary>
        private static readonly Guid _actionClassID = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActionClassBase");

        private static readonly Guid _gridlayoutClassID =
            SPSDataEngineSchemaReader.ClassGetIDFromName(GridLayoutBase);

        private static readonly Guid _gridlayoutTypeID =
            SPSDataEngineSchemaReader.TypeGetIDFromName(GridLayout_Type);

        /// <summary>
        /// Because this is a const, the _gridlayoutTypeID initializer above can use it regardless
        /// of field order.
        /// </summary>
        public const string GridLayout_Type = "SPSContentTypeGridLayoutEx";

        /// <summary>
        /// A static property, but its value lives in the current HTTP session, so it is per user
        /// and needs HttpContext.Current with a session; the Ajax methods ask for read-write
        /// session access for this reason.
        /// </summary>
        private static Guid _customColumnSettingId
        {
            get { return GetSessionGuid("TabSettingsPage.CustomColumnSettingId"); }
            set { System.Web.HttpContext.Current.Session["TabSettingsPage.CustomColumnSettingId"] = value; }
        }

        private static Guid _tabId
        {
            get { return GetSessionGuid("TabSettingsPage.TabId"); }
            set { System.Web.HttpContext.Current.Session["TabSettingsPage.TabId"] = value; }
        }

        private static Guid _userFragmentId
        {
            get { return GetSessionGuid("TabSettingsPage.UserFragmentId"); }
            set { System.Web.HttpContext.Current.Session["TabSettingsPage.UserFragmentId"] = value; }
        }

        /// <summary>
        /// Returns Guid.Empty when the key is missing or holds something other than a Guid.
        /// </summary>
        private static Guid GetSessionGuid(string key)
        {
            object value = System.Web.HttpContext.Current.Session[key];
            return value is Guid ? (Guid)value : Guid.Empty;
        }
        #endregion

        #region protected  

        protected System.Web.UI.HtmlControls.HtmlInputButton CancelBtn;
        protected System.Web.UI.HtmlControls.HtmlInputButton OkBtn;

        protected System.Web.UI.HtmlControls.HtmlTableCell tdHeader1;
        protected System.Web.UI.HtmlControls.HtmlTableCell tdHeader2;

        protected System.Web.UI.HtmlControls.HtmlControl spanIntervalText;
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected System.Web.UI.HtmlControls.HtmlTableRow CreateTd;
        protected System.Web.UI.WebControls.LinkButton CreateCustomGlLink;
        protected System.Web.UI.HtmlControls.HtmlTableRow EditTd;   
        protected System.Web.UI.WebControls.CheckBox UseCustomGl;
        protected System.Web.UI.WebControls.LinkButton OpenCustomGlLink;
        protected System.Web.UI.WebControls.CheckBox Autorefresh;
        protected System.Web.UI.WebControls.TextBox Rate;
        protected System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator1;

        #endregion protected

        #region protected properties

        /// <summary>
        /// Kept in ViewState because the OK and Cancel handlers run before OnPreRender on a
        /// postback and rely on the key rendered by the previous request.
        /// </summary>
        protected String AutorefreshKey
        {
            get { return ViewState["AutorefreshKey"] as string; }
            set { ViewState["AutorefreshKey"] = value; }
        }

        #endregion protected properties

        #region protected methods

        override protected void OnInit(EventArgs e)
        {
            // Registers the static [AjaxMethod] members so that client script can call
            // CreateGridlayoutCopy and RemoveGridlayoutCopy.
            Ajax.Utility.RegisterTypeForAjax(typeof(TabSettingsPage));
            base.OnInit(e);
        }

        override protected  void OnLoad(EventArgs e)
        {  
            base.OnLoad(e);
            if (!IsPostBack)
            {
                Guid tabId = ConvertHelper.ParseGuid(Request["TabID"], Guid.Empty);

                // On a fresh open, session state left by another tab or another user is treated as
                // stale, and its pending layout id is dropped. For example, a session with tab A
                // opened for TabID B resets it. Both ids are overwritten further down.
                if ((_tabId != Guid.Empty && _tabId != tabId) || (_userFragmentId != Guid.Empty && _userFragmentId != SpsPrincipal.Current.Identity.UserFragmentID))
                {
                    _customColumnSettingId = Guid.Empty;
                    _userFragmentId = Guid.Empty;
                }

                CancelBtn.Value = GetPageString("CancelBtn.Text");
                OkBtn.Value = GetPageString("OkBtn.Text");
                tdHeader1.InnerText = String.Format(GetPageString("DialogTitle.Text"));
                // The subtitle uses the tab's name, or the raw GUID text when the tab record is
                // not found.
                tdHeader2.InnerText = GetPageString("DialogSubTitle.Text", GetTabulatorName(tabId));
            }
            // Attached on every request, postbacks included, since ServerClick events fire only
            // for handlers attached before event handling.
            OkBtn.ServerClick += OkBtn_ServerClick;
            CancelBtn.ServerClick += CancelBtn_ServerClick;
            _tabId = ConvertHelper.ParseGuid(Request["TabID"], Guid.Empty);
            _userFragmentId = SpsPrincipal.Current.Identity.UserFragmentID;
        }

        override protected void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Builds the profile key as "<BaseSearchPage.AutorefreshKey>_<TabID>", which gives
            // each tab its own stored settings.
            AutorefreshKey = String.Format("{0}_{1}", BaseSearchPage.AutorefreshKey, Request["TabID"]);

            Guid customColumnSettingId = Guid.Empty;
            bool activateCustomGridlayout = false;

            if (UserProfileManager.Instance.ContainsKey(AutorefreshKey))
            {
                TabulatorUserProfile userProfile = UserProfileManager.Instance.GetProperty<TabulatorUserProfile>(AutorefreshKey);
                Autorefresh.Checked = userProfile.Autorefresh;
                Rate.Text = userProfile.Rate.ToString();

                customColumnSettingId = userProfile.CustomColumnSettingId;
                activateCustomGridlayout = userProfile.ActivateCustomGridlayout;
            }

            // A pending id already in session wins over the stored one, so a copy created but not
            // yet confirmed with OK stays shown after a postback.
            if (_customColumnSettingId == Guid.Empty && customColumnSettingId != Guid.Empty)
            {
                _customColumnSettingId = customColumnSettingId;
            }

            // glCustomId is the object id mapped from the pending fragment id, not the fragment id
            // itself; it is Guid.Empty when nothing is pending or the lookup fails. The TabID is
            // JavaScript-string-encoded before it goes into the script.
            ClientScript.RegisterClientScriptBlock(GetType(), "TabSettingsPageVariables",
                String.Format("<script> var glTypeId = '{0}'; var glCustomId = '{1}'; var searchTabId = '{2}'; </script>",
                _gridlayoutTypeID, GetColumnSettingObjectIdByFragmentId(_customColumnSettingId), System.Web.HttpUtility.JavaScriptStringEncode(Request["TabID"])));

            if (_customColumnSettingId != Guid.Empty)
            {
                string customColumnSettingName = GetColumnSettingNameById(_customColumnSettingId);
                // An empty name means the layout could not be read, for example because it was
                // deleted; the create section is then shown and the session id is cleared.
                if (customColumnSettingName != String.Empty)
                {
                    CreateTd.Visible = false;
                    EditTd.Visible = true;
                    UseCustomGl.Checked = activateCustomGridlayout;
                    OpenCustomGlLink.Text = customColumnSettingName;
                }
                else
                {
                    ShowCreateSection();

                    _customColumnSettingId = Guid.Empty;
                }
            }
            else
            {
                ShowCreateSection();
            }

            // Rate is editable only when Autorefresh is checked and tab autorefresh is enabled
            // globally.
            Rate.Enabled = Autorefresh.Checked && (GlobalConfigurationProvider.Instance.GlobalConfiguration.EnableTabsAutoRefresh && Autorefresh.Checked);
            Autorefresh.Enabled = GlobalConfigurationProvider.Instance.GlobalConfiguration.EnableTabsAutoRefresh;
        }

        private void CancelBtn_ServerClick(object sender, EventArgs e)
        {
            // The pending copy is deleted only when the saved profile has no custom layout id; in
            // either case the session id is cleared.
            if (_customColumnSettingId != Guid.Empty)
            {
                TabulatorUserProfile userProfile = GetUserProfile();
                if (userProfile.CustomColumnSettingId == Guid.Empty)
                {
                    RemoveGridlayoutCopy();
                }
                _customColumnSettingId = Guid.Empty;
            }
        }

        private void OkBtn_ServerClick(object sender, EventArgs e)
        {
            // Starts from the stored profile, or a new one, so fields not set here keep their
            // values; a rate that does not parse, such as "abc", is saved as 0.
            TabulatorUserProfile userProfile = GetUserProfile();
            userProfile.Autorefresh = Autorefresh.Checked;
            userProfile.Rate = ConvertHelper.ParseInt(Rate.Text, 0);
            userProfile.ActivateCustomGridlayout = UseCustomGl.Checked;
            // Without a pending copy, the profile keeps the custom layout id it already had.
            if (_customColumnSettingId != Guid.Empty)
            {
                userProfile.CustomColumnSettingId = _customColumnSettingId;
                _customColumnSettingId = Guid.Empty;
            }
            UserProfileManager.Instance.SetProperty(AutorefreshKey, userProfile);
            // Closes the dialog window on the client after the profile is saved.
            Response.Write("<script>window.close();</script>");
            Response.Flush();
        }

        #endregion protected methods

        #region private methods

        private void ShowCreateSection()
        {
            CreateTd.Visible = true;
            EditTd.Visible = false;

            CreateCustomGlLink.Text = GetPageString("CreateCustomGl");
            UseCustomGl.Checked = false;
        }

        private TabulatorUserProfile GetUserProfile()
        {
            TabulatorUserProfile userProfile = new TabulatorUserProfile();

            if (UserProfileManager.Instance.ContainsKey(AutorefreshKey))
            {
                userProfile = UserProfileManager.Instance.GetProperty<TabulatorUserProfile>(AutorefreshKey);
            }
            return userProfile;
        }

        private string GetTabulatorName(Guid tabulatorId)
        {
            // Reads the tab record from the action class by object id and uses its "Name" column,
            // through the GridLayoutBase_Name constant.
            DataTable tabulatorBaseData = FragmentRequestBase.SimpleLoad(_actionClassID, "ID, Name, Description", string.Format("[Expression-ObjectID] = '{0}'", tabulatorId));
            return tabulatorBaseData.Rows.Count > 0 ? ConvertHelper.ParseString(tabulatorBaseData.Rows[0][GridLayoutBase_Name]) : tabulatorId.ToString();
        }

        private static Guid GetSearchPageBaseGridLayout(Guid tabId)
        {
            // Returns the object id of the grid layout the search tab points to, or Guid.Empty
            // when no tab row is found.
            DataTable data = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSContentClassSearchTab"), "GridLayout.[Expression-ObjectID] as ObjId", string.Format("[Expression-ObjectID] = '{0}'", tabId));           
            return data.Rows.Count > 0 ? ConvertHelper.ParseGuid(data.Rows[0]["ObjId"], Guid.Empty) : Guid.Empty;
        }

        private string GetColumnSettingNameById(Guid columnSettingId)
        {
            // For Guid.Empty it returns "" without a read; an unreadable value also gives "",
            // which OnPreRender treats as "layout missing".
            return columnSettingId != Guid.Empty ? ConvertHelper.ParseString(ClassReader.GetValue(_gridlayoutClassID, columnSettingId, GridLayoutBase_Name), string.Empty) : string.Empty;
        }

        private static Guid GetColumnSettingObjectIdByFragmentId(Guid columnSettingId)
        {
            Guid columnSettingObjectId = ConvertHelper.ParseGuid(ClassReader.GetValue(_gridlayoutClassID, columnSettingId, "[Expression-ObjectID]"), Guid.Empty);
            return columnSettingObjectId;
        }

        private static string GetCustomGridLayoutName(Guid classId)
        {
            string className = SPSDataEngineSchemaReader.ClassGetNameFromID(classId);
            Guid userInfoObjectId = SpsPrincipal.Current.Identity.UserFragmentID;
            // For example, a class named "Foo" gives "Ud_Foo_<user fragment GUID>", so each user
            // gets one name per class.
            return string.Format("Ud_{0}_{1}", className, userInfoObjectId);
        }

        #endregion private methods

        #region public ajax methods

        /// <summary>
        /// function that create copy of base column setting
        /// </summary>
        /// <param name="tabId">TabGuiD</param>
        /// <returns>guid of created gridlayout</returns>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static string CreateGridlayoutCopy(string tabId)
        {
            // The code treats an empty ObjectID on the loaded object as "tab has no base layout"
            // and then builds a layout from the tab's class attributes.
            SPSObject spsObject = ObjectRequest.GetSPSObject(_gridlayoutTypeID, GetSearchPageBaseGridLayout(ConvertHelper.ParseGuid(tabId)));
            SPSObject copyObject;
            if (spsObject.ObjectID == Guid.Empty)
            {
                copyObject = BuildDefaultGridLayout(ConvertHelper.ParseGuid(tabId));
            }
            else
            {
                copyObject = spsObject.CreateCopy(false);
                // The copy is renamed after the base layout's class schema and the current user.
                copyObject[GridLayoutBase][GridLayoutBase_Name] = GetCustomGridLayoutName(ConvertHelper.ParseGuid(spsObject[GridLayoutBase][GridLayoutBase_ClassSchemaID]));
            }
            copyObject[GridLayoutBase][GridLayoutBase_IsDefault] = 0;
            copyObject[GridLayoutBase]["GridlayoutOwner"] = SpsPrincipal.Current.Identity.UserFragmentID;
            copyObject["SPSCommonClassBase"]["Category"] = 3;
            try
            {
                // A security failure is rethrown with the localized "AccessError" message; the
                // security exception's own inner exception is kept as the inner exception.
                copyObject.Update();
            }
            catch (SPSSecurityException ex)
            {
                throw new Exception(GRM.GetString(typeof(TabSettingsPage), "AccessError"), ex.InnerException);
            }

            // The session keeps the layout row's ID (the fragment id), while the client gets the
            // ObjectID; GetColumnSettingObjectIdByFragmentId maps the first back to the second.
            _customColumnSettingId = ConvertHelper.ParseGuid(copyObject[GridLayoutBase][GridLayoutBase_ID], Guid.Empty);
            Guid copyObjectId = copyObject.ObjectID;
            return copyObjectId.ToString();
        }

        /// <summary>
        /// Removes COPY of column settings for current tab and user
        /// </summary>
        [Ajax.AjaxMethod(Ajax.HttpSessionStateRequirement.ReadWrite)]
        public static int RemoveGridlayoutCopy()
        {
            // Does nothing when no copy is pending, and returns 1 in every case.
            if (_customColumnSettingId != Guid.Empty)
            {
                Guid customColumnSettingObjectId = GetColumnSettingObjectIdByFragmentId(_customColumnSettingId);
                SPSObject spsObject = ObjectRequest.GetSPSObject(_gridlayoutTypeID, customColumnSettingObjectId);
                if (spsObject != null)
                {
                    // The session id is cleared only after a successful delete; if the object is
                    // null, the id stays set.
                    spsObject.Delete();
                    _customColumnSettingId = Guid.Empty;
                }
            }
            return 1;
        }
        #endregion public ajax methods

        #region private static methods
        private static SPSObject BuildDefaultGridLayout(Guid tabId)
        {
            SPSObject newGridLayoutObject;
            DataTable tabData = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSContentClassSearchTab"), "ObjectClassID as ObjectClassID", string.Format("[Expression-ObjectID] = '{0}'", tabId));

            // When the tab is not found, a bare grid layout object with a new sequential GUID is
            // returned, without name, class or columns.
            if (tabData.Rows.Count < 1)
            {
                Guid guidSqlComparer = SequentialGuid.NewSqlGuid();
                return ObjectRequest.CreateObject(SPSDataEngineSchemaReader.TypeGetIDFromName(GridLayout_Type), guidSqlComparer);
            }

            Guid schemaClassId = ConvertHelper.ParseGuid(tabData.Rows[0]["ObjectClassID"], Guid.Empty);
            string schemaClassName = SPSDataEngineSchemaReader.ClassGetNameFromID(schemaClassId);
            Guid guidSqlComparerNew = SequentialGuid.NewSqlGuid();
            Guid rowGuidSqlComparer = SequentialGuid.NewSqlGuid();
            newGridLayoutObject = ObjectRequest.CreateObject(SPSDataEngineSchemaReader.TypeGetIDFromName(GridLayout_Type), guidSqlComparerNew);
            // Constraints are switched off while the base row and the column fragments are filled
            // in field by field.
            newGridLayoutObject.ObjectDataSet.EnforceConstraints = false;
            newGridLayoutObject[GridLayoutBase][GridLayoutBase_ID] = rowGuidSqlComparer;
            newGridLayoutObject[GridLayoutBase][GridLayoutBase_Name] = GetCustomGridLayoutName(schemaClassId);
            newGridLayoutObject[GridLayoutBase][GridLayoutBase_ClassSchemaID] = schemaClassId;
            newGridLayoutObject[GridLayoutBase][GridLayoutBase_LastUpdate] = DateTime.UtcNow;
            newGridLayoutObject[GridLayoutBase][GridLayoutBase_ClassSchemaName] = schemaClassName;
            newGridLayoutObject[GridLayoutColumn].Delete();
            int counter = 0;

            // Skips ID, TimeStamp, internal and method-pointer attributes. Each remaining
            // attribute becomes a 100px column at positions 1, 2, 3 and so on, and the first one
            // gets Sorting = 1. For example, ID, Name, TimeStamp and Status give Name at position
            // 1 (sorted) and Status at position 2.
            foreach (SPSReaderAttribute attributeReader in SPSDataEngineSchemaReader.ClassAttributeCollection(schemaClassName))
            {
                if (attributeReader.Name == GridLayoutBase_ID || attributeReader.Name == "TimeStamp" ||
                    attributeReader.IsInternal ||
                    attributeReader.AttributeValueType == AttributeType.MethodPointer) continue;
                DataRow column = ObjectBroker.CreateFragment(newGridLayoutObject, GridLayoutColumn);
                column[GridLayoutColumn_InternalColumnName] = attributeReader.Name;
                column[GridLayoutColumn_DisplayColumnName] = attributeReader.CultureInfo();
                column[GridLayoutColumn_ColumnPosition] = ++counter;
                column[GridLayoutColumn_ColumnWidth] = "100px";
                if (counter == 1)
                {
                    column[GridLayoutColumn_Sorting] = 1;
                }
                newGridLayoutObject.AddFragment(GridLayoutColumn, column);
            }
            return newGridLayoutObject;
        }
        #endregion private static methods
    }
}
