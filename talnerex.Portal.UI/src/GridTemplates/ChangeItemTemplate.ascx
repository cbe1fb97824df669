<%@ Control Language="C#" Inherits="talnerex.Portal.UI.GridTemplates.ChangeItemTemplate" CodeBehind="ChangeItemTemplate.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<table id="MainTable" runat="server"></table>
<c1:PortalButton id="WithdrawButton" runat="server" />
<c1:PortalButton id="DetailsButton" runat="server" />
<c1:PortalButton id="btnAddAttachments" runat="server" />
<c1:PortalButton id="btnAddComment" runat="server" />
<table><tr><td id="ButtonsContainerControl" runat="server"></td></tr></table>
