<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.OrderSummary" CodeBehind="OrderSummary.ascx.cs" %>
<%@ Register TagPrefix="uc" TagName="ApproveDeclineOrderPopups" Src="~/Portal/Pages/Workplace/ApproveDeclineOrderPopups.ascx" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<uc:ApproveDeclineOrderPopups id="approveDeclineOrderPopups" runat="server" />
<div id="recipient" runat="server"></div>
<div id="requestor" runat="server"></div>
<div id="costCenter" runat="server"></div>
<div id="submitted" runat="server"></div>
<div id="status" runat="server"></div>
<div id="orderType" runat="server"></div>
<div id="buttonContainer" runat="server"></div>
<c1:PortalButton id="btnBack" runat="server" />
<c1:PortalButton id="btnApprove" runat="server" />
<c1:PortalButton id="btnDecline" runat="server" />
<table id="mainTable" runat="server"></table>
<table><tr id="delegationRow" runat="server"><td></td></tr></table>
<div id="approvalStepSpan" runat="server"></div>
<div id="delegationSpan" runat="server"></div>
<table><tr id="DeclineCommentsSpacerTopRow" runat="server"><td></td></tr></table>
<table><tr id="DeclineCommentsTitleRow" runat="server"><td></td></tr></table>
<table><tr id="DeclineCommentsReasonRow" runat="server"><td></td></tr></table>
<table><tr><td id="DeclineCommentsTitleCell" runat="server"></td></tr></table>
<table><tr><td id="DeclineCommentsReasonCell" runat="server"></td></tr></table>
<asp:Literal id="DeclineCommentsReasonCellText" runat="server" />
