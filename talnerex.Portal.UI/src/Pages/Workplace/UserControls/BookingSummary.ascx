<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.BookingSummary" CodeBehind="BookingSummary.ascx.cs" %>
<table id="bookingSummaryTable" runat="server"></table>
<span id="recipient" runat="server"></span>
<span id="requestor" runat="server"></span>
<span id="costCenter" runat="server"></span>
<span id="submitted" runat="server"></span>
<span id="order" runat="server"></span>
<span id="orderType" runat="server"></span>
<table><tr><td id="targetLabel" runat="server"></td></tr></table>
<span id="target" runat="server"></span>
<span id="instance" runat="server"></span>
<span id="approval" runat="server"></span>
<span id="provisioning" runat="server"></span>
<span id="acceptance" runat="server"></span>
<span id="accounting" runat="server"></span>
<table><tr id="declineCommentsSpacerRow" runat="server"><td></td></tr></table>
<table><tr id="declineCommentsTitleRow" runat="server"><td id="declineCommentsTitleCell" runat="server"></td></tr></table>
<table><tr id="declineCommentsReasonRow" runat="server"><td id="declineCommentsReasonCell" runat="server"></td></tr></table>
