<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.ChangeForm" CodeBehind="ChangeForm.cs" %>
<%@ Register TagPrefix="uc" TagName="UploadAttachment" Src="~/Portal/UserControls/UploadAttachment.ascx" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<table id="MainTable" runat="server">
  <tr><td><c1:PortalTextBox id="txtSubject" runat="server" /></td></tr>
  <tr><td><c2:TextBoxLink id="tblUser" runat="server" /></td></tr>
  <tr><td><c2:SpsMultiTextBoxLink id="SPSAffectedUser" runat="server" /></td></tr>
  <tr><td><c2:TextBoxLink id="tblAsset" runat="server" /></td></tr>
  <tr id="ServiceLabelRow" runat="server"><td></td></tr>
  <tr id="ServiceRow" runat="server"><td><c2:TextBoxLink id="tblService" runat="server" /></td></tr>
  <tr><td><c1:ContentEditableDiv id="contentEditableDiv" runat="server" /></td></tr>
  <tr><td><c1:AttachmentsList id="attachmentsList" runat="server" /><a id="UploadAttachmentLink" runat="server"></a></td></tr>
</table>
<uc:UploadAttachment id="uploadAttachment" runat="server" />
<div id="buttonsContainer" runat="server"><c1:PortalButton id="btnSubmit" runat="server" /></div>
