<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Catalog.UserControls.ChangeRecipient" CodeBehind="ChangeRecipient.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c2:TextBoxLink id="user" runat="server" />
<c2:TextBoxLink id="costCenter" runat="server" />
<c2:TextBoxLink id="tblPortfolio" runat="server" />
<c1:Confirmation id="ChangeRecipientConfirmation" runat="server" />
<c1:Panel id="Panel" runat="server" />
<table><tr><td id="portfolioContainer" runat="server"></td></tr></table>
<table><tr><td id="CostCenterContainer" runat="server"></td></tr></table>
<table><tr><td id="buttonsContainer" runat="server"></td></tr></table>
<table id="mainTable" runat="server"></table>
