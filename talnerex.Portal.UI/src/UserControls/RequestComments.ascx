<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.RequestComments" CodeBehind="RequestComments.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="UploadAttachment" Src="~/Portal/UserControls/UploadAttachment.ascx" %>
<c1:Popup id="RequestCommentsPopup" runat="server" />
<c1:Confirmation id="CommentsIsMandatoryConfirmation" runat="server" />
<c1:ContentEditableDiv id="commentsDiv" runat="server" />
<a id="UploadAttachmentLink" runat="server"></a>
<c1:AttachmentsList id="AttachmentList" runat="server" />
<uc:UploadAttachment id="UploadAttachment" runat="server" />
