<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.Incident" CodeBehind="Incident.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c4" Namespace="Valnonex.Web.UI.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="uc" TagName="FrameDescription" Src="~/Portal/UserControls/FrameDescription.ascx" %>
<c1:AttachmentsList id="attachmentsList" runat="server" />
<table><tr id="closedIncidentOnlySection" runat="server"><td></td></tr></table>
<div id="kbArticlesContainer" runat="server"></div>
<div id="buttonsContainer" runat="server"></div>
<table><tr id="kbArticlesRow" runat="server"><td></td></tr></table>
<table><tr id="attachmentsSection" runat="server"><td></td></tr></table>
<c1:PortalButton id="btnBack" runat="server" />
<c1:PortalButton id="btnRate" runat="server" />
<c1:PortalButton id="btnWithdraw" runat="server" />
<c1:PortalButton id="btnReopen" runat="server" />
<c1:PortalButton id="btnAddComment" runat="server" />
<c1:PortalButton id="btnAddAttachment" runat="server" />
<table id="mainTable" runat="server"></table>
<table><tr><td id="DescriptionCell" runat="server"></td></tr></table>
<uc:FrameDescription id="FrameDescription" runat="server" />
<uc:FrameDescription id="FrameSolution" runat="server" />
<table><tr id="JournalSection" runat="server"><td></td></tr></table>
<table><tr id="DuplicateButtonsRow" runat="server"><td></td></tr></table>
<c4:JournalDataSource id="JournalItemsDataSource" runat="server" IsPortalMode="true" />
<c4:JournalEntryList id="JournalItems" runat="server" DataSourceID="JournalItemsDataSource" />
