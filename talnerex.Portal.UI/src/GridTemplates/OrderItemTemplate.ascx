<%@ Control Language="C#" Inherits="talnerex.Portal.UI.GridTemplates.OrderItemTemplate" CodeBehind="OrderItemTemplate.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:PortalButton id="ApproveButton" runat="server" />
<c1:PortalButton id="DeclineButton" runat="server" />
<c1:PortalButton id="WithdrawButton" runat="server" />
<c1:PortalButton id="OrderDetailsButton" runat="server" />
<c1:PortalButton id="AcceptButton" runat="server" />
<c1:PortalButton id="ReorderButton" runat="server" />
<asp:Image id="orderImage" runat="server" />
<table><tr><td id="approvalTaskInfoSection" runat="server"></td></tr></table>
<asp:Image id="approvalStepImage" runat="server" />
<table><tr><td id="approvalStepNameContainer" runat="server"></td></tr></table>
<asp:Image id="proxyPersonImage" runat="server" />
<table><tr><td id="proxyPersonNameContainer" runat="server"></td></tr></table>
<table><tr><td id="buttonsContainer" runat="server"></td></tr></table>
<table><tr><td id="firstColumn" runat="server"></td></tr></table>
<table id="mainTable" runat="server"></table>
