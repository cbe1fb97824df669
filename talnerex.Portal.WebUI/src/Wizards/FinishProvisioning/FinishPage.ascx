<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.FinishProvisioning.FinishPage" CodeBehind="FinishPage.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:ObjectLink id="OrdersLink" runat="server" />
<c1:ObjectLink id="BookingsLink" runat="server" />
