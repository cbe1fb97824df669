<%@ Control Language="C#" Inherits="talnerex.Portal.UI.GridTemplates.ChangeApprovalItemTemplate" CodeBehind="ChangeApprovalItemTemplate.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<table id="MainTable" runat="server"></table>
<table><tr><td id="ButtonsContainerControl" runat="server"></td></tr></table>
<c1:PortalButton id="DetailsButton" runat="server" />
<c1:PortalButton id="btnDecline" runat="server" />
<c1:PortalButton id="btnApprove" runat="server" />
<table><tr><td id="firstColumn" runat="server"></td></tr></table>
