<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.ChangeCurrency.FinishPage" CodeBehind="FinishPage.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:TextBoxLink id="tblPortfolio" runat="server" />
<c1:TextBoxLink id="OldCurrency" runat="server" />
<c1:TextBoxLink id="NewCurrency" runat="server" />
<asp:RadioButton id="ChangeCurrency" runat="server" />
<asp:RadioButton id="ChangeAmount" runat="server" />
<asp:Label id="exchangeRateID" runat="server" />
