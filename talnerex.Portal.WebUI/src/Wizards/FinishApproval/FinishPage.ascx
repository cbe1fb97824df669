<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.FinishApproval.FinishPage" CodeBehind="FinishPage.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:ObjectLink id="OrdersLink" runat="server" />
<c1:ObjectLink id="BookingsLink" runat="server" />
<c1:ObjectLink id="ApprovalsLink" runat="server" />
<c1:ObjectLink id="WorkflowInstancesLink" runat="server" />
