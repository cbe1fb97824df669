<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.ServiceCommon.Pricing" CodeBehind="Pricing.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:SpsDropDown id="SPSArticleClassBasePaymentCycle" runat="server" />
<c1:SPSCurrencyEditor id="SPSArticleClassBaseAmount" runat="server" />
