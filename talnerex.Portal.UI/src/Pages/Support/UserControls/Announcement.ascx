<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.Announcement" CodeBehind="Announcement.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="FrameDescription" Src="~/Portal/UserControls/FrameDescription.ascx" %>
<c1:PortalButton id="BackBtn" runat="server" />
<asp:Image id="announcementImage" runat="server" />
<table><tr><td id="buttonsContainer" runat="server"></td></tr></table>
<table id="mainTable" runat="server"></table>
<uc:FrameDescription id="frameMessage" runat="server" />
