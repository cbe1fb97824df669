<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.UploadAttachment" CodeBehind="UploadAttachment.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:Popup id="uploadAttachmentPopup" runat="server" />
