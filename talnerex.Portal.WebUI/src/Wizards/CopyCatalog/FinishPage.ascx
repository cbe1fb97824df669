<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.CopyCatalog.FinishPage" CodeBehind="FinishPage.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<asp:RadioButtonList id="CustomPricesOptionsRadioButtonList" runat="server" />
<asp:CheckBox id="CopyAudienceRestrictionsCheckBox" runat="server" />
<asp:Label id="ExchangeRateLabel" runat="server" />
<c1:TextBoxLink id="OldCurrencyTextBoxLink" runat="server" />
<c1:TextBoxLink id="NewCurrencyTextBoxLink" runat="server" />
