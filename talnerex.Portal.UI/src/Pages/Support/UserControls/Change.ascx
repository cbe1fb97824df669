<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.Change" CodeBehind="Change.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c4" Namespace="Valnonex.Web.UI.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="uc" TagName="FrameDescription" Src="~/Portal/UserControls/FrameDescription.ascx" %>
<table id="MainTable" runat="server">
  <tr><td id="DescriptionCell" runat="server"><uc:FrameDescription id="FrameDescription" runat="server" /></td></tr>
  <tr id="closedChangeOnlySection" runat="server"><td><uc:FrameDescription id="FrameSolution" runat="server" /></td></tr>
  <tr id="kbArticlesRow" runat="server"><td><div id="kbArticlesContainer" runat="server"></div></td></tr>
  <tr id="attachmentsSection" runat="server"><td><c1:AttachmentsList id="attachmentsList" runat="server" /></td></tr>
  <tr id="JournalSection" runat="server"><td>
    <c4:JournalDataSource id="JournalItemsDataSource" runat="server" />
    <c4:JournalEntryList id="JournalItems" runat="server" DataSourceID="JournalItemsDataSource" />
  </td></tr>
  <tr id="DuplicateButtonsRow" runat="server"><td></td></tr>
</table>
<div id="buttonsContainer" runat="server">
  <c1:PortalButton id="btnBack" runat="server" />
  <c1:PortalButton id="btnWithdraw" runat="server" />
  <c1:PortalButton id="btnEdit" runat="server" />
  <c1:PortalButton id="btnAddAttachments" runat="server" />
  <c1:PortalButton id="btnAddComment" runat="server" />
  <c1:PortalButton id="btnApprove" runat="server" />
  <c1:PortalButton id="btnDecline" runat="server" />
</div>
