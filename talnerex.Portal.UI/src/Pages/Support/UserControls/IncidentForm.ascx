<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.IncidentForm" CodeBehind="IncidentForm.cs" %>
<%@ Register TagPrefix="uc" TagName="UploadAttachment" Src="~/Portal/UserControls/UploadAttachment.ascx" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<table id="tblMainTable" runat="server">
  <tr><td id="QuickCallLabelCell" runat="server"></td><td id="QuickCallCell" runat="server"><c2:TextBoxLink id="tblQuickCall" runat="server" /></td></tr>
  <tr><td id="SubjectLabelCell" runat="server"></td><td id="SubjectCell" runat="server"><c1:PortalTextBox id="txtSubject" runat="server" /></td></tr>
  <tr><td id="CategoryLabelCell" runat="server"></td><td id="CategoryCell" runat="server"><c2:TreeViewTextBoxLink id="TreeViewTextBoxLinkCategory" runat="server" /></td></tr>
  <tr><td id="UserLabelCell" runat="server"></td><td id="UserCell" runat="server"><c2:TextBoxLink id="tblUser" runat="server" /><c2:SpsMultiTextBoxLink id="SPSAffectedUser" runat="server" /></td></tr>
  <tr><td id="AssetLabelCell" runat="server"></td><td id="AssetCell" runat="server"><c2:TextBoxLink id="tblAsset" runat="server" /></td><td id="AssetShowCell" runat="server"><asp:CheckBox id="chkAllAssets" runat="server" /></td></tr>
  <tr id="ServiceLabelRow" runat="server"><td></td></tr>
  <tr id="ServiceRow" runat="server"><td><c2:TextBoxLink id="tblService" runat="server" /></td></tr>
  <tr><td id="ImpactLabelCell" runat="server"></td><td id="ImpactCell" runat="server"><c1:PortalDropDown id="drdImpact" runat="server" /></td></tr>
  <tr><td id="UrgencyLabelCell" runat="server"></td><td id="UrgencyCell" runat="server"><c1:PortalDropDown id="drdUrgency" runat="server" /></td></tr>
  <tr><td id="DescriptionLabelCell" runat="server"></td><td id="DescriptionCell" runat="server"><c1:ContentEditableDiv id="contentEditableDiv" runat="server" /></td></tr>
  <tr><td><c1:AttachmentsList id="attachmentsList" runat="server" /><a id="UploadAttachmentLink" runat="server"></a></td></tr>
</table>
<uc:UploadAttachment id="uploadAttachment" runat="server" />
<div id="buttonsContainer" runat="server"><c1:PortalButton id="btnSubmit" runat="server" /></div>
