/*
 * Wraps a popup for browsing objects, with Cancel, Remove and Select buttons whose clicks call
 * client functions. It also registers the script that creates the client-side popup object and
 * gives it the URL of the browse page.
 */
using System;
using System.Web.UI.HtmlControls;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.UserControls
{
    public class PortalBrowseObject : BaseUserControl
    {
        protected Popup PortalBrowseObjectPopup;

        public bool DropShadow
        {
            get { return PortalBrowseObjectPopup.DropShadow; }
            set { PortalBrowseObjectPopup.DropShadow = value; }
        }
        public bool AddHeaderPadding
        {
            get { return PortalBrowseObjectPopup.AddHeaderPadding; }
            set { PortalBrowseObjectPopup.AddHeaderPadding = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            // The buttons are added only on the first request. On a postback they are not added
            // again.
            if (!this.IsPostBack)
            {
                PortalBrowseObjectPopup.HeaderText = GetPageString("Header");

                PopupButton btnCancel = new PopupButton();
                btnCancel.TextResourceID = "Button.Cancel";
                btnCancel.Tag = "cancel";
                btnCancel.OnClientClick = "BrowseObjectCancel";
                PortalBrowseObjectPopup.Buttons.Add(btnCancel);

				// Each button's Tag names its action, and OnClientClick names the client function
				// that handles it.
				PopupButton btnRemove = new PopupButton();
				btnRemove.TextResourceID = "Button.Remove";
				btnRemove.Tag = "remove";
				btnRemove.OnClientClick = "BrowseObjectRemove";
				PortalBrowseObjectPopup.Buttons.Add(btnRemove);

                PopupButton btnSelect = new PopupButton();
                btnSelect.TextResourceID = "Button.Select";
                btnSelect.Tag = "select";
                btnSelect.OnClientClick = "BrowseObjectSelect";
                PortalBrowseObjectPopup.Buttons.Add(btnSelect);
            }

            base.OnLoad(e);
        }

        protected override void RegisterScripts()
        {
            base.RegisterScripts();

            PageHelper.RegisterClientScriptInclude(this.Page, 
                this.ResolveUrl("~/Portal/UserControls/PortalBrowseObject.js"));

            // The chained assignment stores one client popup object under two script names: this
            // control's ID and the popup's server ID. The popup is built from the popup's client
            // ID.
            String startupScript = String.Format(@" var {0} = {2} = new talnerex.PortalBrowseObjectPopup('{1}'); var portalBrowseObjectPageUrl = '{3}';",
                this.ID, this.PortalBrowseObjectPopup.ClientID, this.PortalBrowseObjectPopup.ID,this.ResolveUrl("~/Portal/SecurePages/PortalBrowseObjectPage.aspx"));

            PageHelper.RegisterStartupJS(this.Page, "PortalBrowseObjectPopupStartupJS", startupScript);

            // ContextHelper is registered so the client script can call its Ajax methods.
            Ajax.Utility.RegisterTypeForAjax(typeof(ContextHelper), this.Page);
        }

        public override HtmlTable MainTableControl
        {
            get { return (null); }
        }
    }
}
