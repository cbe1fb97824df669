<%@ Control Language="C#" Inherits="talnerex.Portal.UI.GridTemplates.AnnouncementItemTemplate" CodeBehind="AnnouncementItemTemplate.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:PortalButton id="DetailsButton" runat="server" />
<table><tr><td id="buttonsContainer" runat="server"></td></tr></table>
<table id="mainTable" runat="server"></table>
