/*
 * Builds a hidden upload popup with a cancel button and a submit button that calls the client
 * OnUploadSubmit handler, and includes the popup's client script.
 */
using System;
using System.Web.UI.HtmlControls;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;

namespace talnerex.Portal.UI.UserControls {
    public class UploadAttachment : BaseUserControl {
        protected Popup uploadAttachmentPopup;

        public override HtmlTable MainTableControl {
            get {
                return null; // Not visible
            }
        }
        protected override void OnInit(EventArgs e) {
            // Buttons are added during init and only on the first request, not on postbacks. The
            // cancel button gets the tag "cancel" and the submit button gets the tag "upload".
            if(!Page.IsPostBack) InitControls();
            base.OnInit(e);
        }

        private void InitControls() {
            var cancelBtn = new PopupButton();
            cancelBtn.TextResourceID = "Button.Cancel";
            cancelBtn.Tag = "cancel";

            var okBtn = new PopupButton();
            okBtn.TextResourceID = "Button.Submit";
            okBtn.OnClientClick = "OnUploadSubmit";
            okBtn.Tag = "upload";

            uploadAttachmentPopup.Buttons.Add(cancelBtn);
            uploadAttachmentPopup.Buttons.Add(okBtn);
        }

        protected override void RegisterScripts() {
            base.RegisterScripts();
            PageHelper.RegisterClientScriptInclude(Page, ResolveUrl("~/Portal/UserControls/UploadAttachment.js"));
        }
    }
}
