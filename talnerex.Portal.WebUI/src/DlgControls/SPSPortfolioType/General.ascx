<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.SPSPortfolioType.General" CodeBehind="SPSPortfolioTypeBaseDialog.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:SpsTextBoxLink id="SPSPortfolioClassbaseCurrency" runat="server" />
<c1:SpsTextBox id="SPSPortfolioClassbaseName" runat="server" />
