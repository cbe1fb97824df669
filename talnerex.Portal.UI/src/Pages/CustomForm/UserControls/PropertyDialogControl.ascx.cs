/*
 * Hosts a property dialog. On the first request it builds a tab strip from the tabs defined for
 * the TypeID type, sizes the content cell and points the DlgContent iframe at the content URL for
 * the requested object. Query values supply the type, object and tabulator ids, the create/edit
 * action and an encoded search URL. Every request registers AjaxPropertyDialog for client calls,
 * and RegisterScripts hands the iframe id and the return URL to PropertyDialog.js.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using talnerex.SPS.BizLayer.Common.ObjectDialogs;
using talnerex.SPS.DataLayer;
using talnerex.SPS.WebUI.Components.Controls.Dialogs;
using talnerex.Portal.UI.Utility;
using ConvertHelper = talnerex.SPS.Utility.ConvertHelper;
using talnerex.SPS.Utility;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.UserControls;

namespace talnerex.Portal.UI.Pages.CustomForm.UserControls
{
    public partial class PropertyDialogControl : BaseUserControl
    {
        public override System.Web.UI.HtmlControls.HtmlTable MainTableControl
        {
            get { return this.mainTable; }
        }

        /// <summary>
        /// Kept in ViewState so it survives postbacks. The first read returns true, and OnLoad sets
        /// it to false once the dialog is built.
        /// </summary>
        private bool IsPageFirstLoad
        {
            get
            {
                if (ViewState["IsPageFirstLoad"] == null)
                {
                    ViewState["IsPageFirstLoad"] = true;
                }

                return (bool)ViewState["IsPageFirstLoad"]; 
            }
            set { ViewState["IsPageFirstLoad"] = value; }
        }

        public override Control ButtonsContainer
        {
            get { return this.buttonsCell; }
        }

        public String BackUrl
        {
            get
            {
                BasePage basePage = this.Page as BasePage;

                return (basePage != null) ? basePage.BackUrl : String.Empty;
            }
        }

        public Guid TabulatorId
        {
            get { return ConvertHelper.ParseGuid(this.Page.Request.QueryString["TabulatorID"], Guid.Empty); }
        }

        public Guid TypeId
        {
            get { return ConvertHelper.ParseGuid(this.Page.Request.QueryString["TypeID"]); }
        }

        public Guid ObjectId
        {
            get { return ConvertHelper.ParseGuid(this.Page.Request.QueryString["ObjectID"], Guid.Empty); }
        }

        public FormAction Action
        {
            // Request["Action"] is compared case-insensitively, so "create" also gives Create. A
            // missing or any other value gives Edit.
            get { return String.Compare(this.Page.Request["Action"], "Create", true) == 0 ? FormAction.Create : FormAction.Edit; }
        }

        public String SearchPageUrl
        {
            get
            {
                string url = ConvertHelper.ParseString(this.Page.Request.QueryString["SearchPageUrl"], null);
                if (!String.IsNullOrEmpty(url))
                {
                    // The value is URL-token encoded, which is Base64 with URL-safe characters,
                    // and is decoded back to UTF-8 text. A null or empty value is returned
                    // unchanged.
                    return System.Text.Encoding.UTF8.GetString(HttpServerUtility.UrlTokenDecode(url));
                }
                return url;
            }
        }

        private void InitTabStrip(List<DialogTabInfo> tabs, String currentContentControlUrl)
        {
            this.PropertyDialogTabs.Items.Clear();

            foreach (var dialogTabInfo in tabs)
            {
                // A tab is active when its ControlUrl matches the first control URL, and that URL
                // also serves as the tab's key. With exactly one tab the whole strip is hidden.
                var isActive = currentContentControlUrl == dialogTabInfo.ControlUrl;
                var itemTab = new TabStripItem(dialogTabInfo.Name, isActive);
                itemTab.Key = dialogTabInfo.ControlUrl;
                this.PropertyDialogTabs.Items.Add(itemTab);
            }

            if (tabs.Count == 1)
            {
                this.PropertyDialogTabs.Visible = false;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            if (this.IsPageFirstLoad)
            {
                Dictionary<Int32, List<DialogTabInfo>> groups;
                var tabs = ObjectDialogTabsHelper.GetTabs(this.TypeId, out groups);
                var firstControlUrl = ObjectDialogTabsHelper.GetFirstControlUrl(groups);

                this.IsPageFirstLoad = false;
                this.InitTabStrip(tabs, firstControlUrl);
                DlgContentContainer.Attributes.CssStyle.Add(HtmlTextWriterStyle.Height, this.Height.ToString());
                this.btnDelete.Visible = Action == FormAction.Edit;
                this.btnDelete.Visible = false;

                // The content height passed is Height - 10, which is 515 against the 525 set on
                // the container cell. Read-only is false and the service id is empty.
                DlgContent.Attributes["src"] = PropertyDialogHelper.GetContentUrl(this.TypeId, this.ObjectId, false, Guid.Empty, Height - 10);
            }


            // This runs on every request, postbacks included, so client script can call
            // AjaxPropertyDialog after a postback too.
            Ajax.Utility.RegisterTypeForAjax(typeof(AjaxPropertyDialog), Page);
            base.OnLoad(e);
        }

        private int Height
        {
            get { return 525; }
        }

        protected override void RegisterScripts()
        {
            // The ?? operator only falls back on null, so BackUrl is used only when no
            // SearchPageUrl is given. BackUrl is empty when the page is not a BasePage.
            String searchUrl = SearchPageUrl ?? this.BackUrl;
            base.RegisterScripts();
            PageHelper.RegisterClientScriptInclude(this.Page, this.ResolveUrl("~/Portal/Pages/CustomForm/PropertyDialog.js"));

            // The URL is escaped and then encoded for a single-quoted literal, and unescape
            // restores it in the browser. This way quotes or line breaks in it cannot end the
            // string early.
            string startupScript = String.Format("var DlgContentID = '{0}'; var SearchUrl = unescape('{1}');",
                DlgContent.ClientID,
                HtmlEncoder.JavaScriptStringEncode(Microsoft.JScript.GlobalObject.escape(searchUrl), false));
            PageHelper.RegisterStartupJS(this.Page, "FillPropertyDialogVariables", startupScript);
        }
    }
}
