/*
 * Sets up a hidden comments popup with cancel and submit buttons, a mandatory-comment
 * confirmation, and an attachment list whose upload link is bound to a storage folder. The popup
 * and confirmation texts come from the resource IDs in the public properties, so those properties
 * must be set before OnLoad on the first request. RegisterScripts creates the client popup object,
 * which links the popup, the comments editor and the attachment list by their IDs.
 */
using System;
using System.Web.UI.HtmlControls;
using talnerex.Portal.Client.Common;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Controls;
using talnerex.Portal.UI.Utility;
using talnerex.SPS.WebUI.Resources;


namespace talnerex.Portal.UI.UserControls {
    public class RequestComments : BaseUserControl {
        protected Popup RequestCommentsPopup;
        protected Confirmation CommentsIsMandatoryConfirmation;
        protected ContentEditableDiv commentsDiv;
        protected HtmlAnchor UploadAttachmentLink;
        protected AttachmentsList AttachmentList;
        protected UploadAttachment UploadAttachment;

        public override HtmlTable MainTableControl {
            get {
                return null; // Not visible
            }
        }

        public string Description {
            // The description is empty when no resource ID is set; otherwise it is looked up
            // through GetPageString.
            get { return !string.IsNullOrEmpty(DescriptionResourceID) ? GetPageString(DescriptionResourceID) : string.Empty; }
        }

        #region Public Properties

        public string SubmitButtonTextResourceID { get; set; }
        public string DescriptionResourceID { get; set; }
        public string ErrorMessageTitleResourceID { get; set; }
        public string ErrorMessageResourceID { get; set; }

        #endregion

        protected override void OnLoad(EventArgs e) {
            InitControls();
            InitAttachments();
            base.OnLoad(e);
        }

        private void InitControls() {
            // Buttons and texts are configured only on the first request, not on postbacks.
            if(IsPostBack) return;
            RequestCommentsPopup.HeaderTextResourceID = "Confirm.Header";
            var cancelBtn = new PopupButton {
                TextResourceID = "Button.Cancel",
                Tag = "cancel"
            };
            RequestCommentsPopup.Buttons.Add(cancelBtn);

            var okBtn = new PopupButton {
                TextResourceID = SubmitButtonTextResourceID,
                Tag = "ok",
                OnClientClick = "OnRequestCommentsHandler"
            };

            RequestCommentsPopup.Buttons.Add(okBtn);

            CommentsIsMandatoryConfirmation.HeaderTextResourceID = ErrorMessageTitleResourceID;
            CommentsIsMandatoryConfirmation.MessageResourceID = ErrorMessageResourceID;
            // With no message resource, the confirmation falls back to the bare message "{0}".
            if(string.IsNullOrEmpty(ErrorMessageResourceID)) CommentsIsMandatoryConfirmation.Message = "{0}";
        }

        private void InitAttachments() {
            // The attachment list and the upload script receive the same folder name, so both
            // refer to one storage folder.
            var folder = DataHelper.GetTempDbStorageFolderName();
            AttachmentList.Folder = folder;
            // The href is emptied so that the onclick script handles the click.
            UploadAttachmentLink.Attributes["href"] = string.Empty;
            UploadAttachmentLink.Attributes["onclick"] = SupportHelper.GetTicketUploadAttachmentScript(folder, AttachmentList.ID, ID);
        }

        protected override void RegisterScripts() {
            base.RegisterScripts();
            PageHelper.RegisterClientScriptInclude(Page, ResolveUrl("~/Portal/UserControls/RequestComments.js"));
            // The placeholders are filled as follows. {0} is the control ID and {2} is the popup
            // ID, and both name the same client object. {1} is the popup client ID, {3} is the
            // HTML-encoded default header, {4} is the comments div ID and {5} is the attachment
            // list ID.
            var initScript = string.Format("var {0} = {2} = new talnerex.RequestCommentsPopup('{1}',"
                                             + "'{4}'); {0}.DefaultHeaderText = '{3}';"
                                             + "{0}.AttachmentID = '{5}';",
                                           ID, RequestCommentsPopup.ClientID, RequestCommentsPopup.ID, Server.HtmlEncode(GRM.GetString(typeof(Popup), "Confirm.Header")), commentsDiv.ID, AttachmentList.ID);

            PageHelper.RegisterStartupJS(Page, "RequestCommentsStartupJS", initScript);
        }
    }
}
