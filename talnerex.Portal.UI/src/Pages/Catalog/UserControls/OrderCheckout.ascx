<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Catalog.UserControls.OrderCheckout" CodeBehind="OrderCheckout.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="ChangeRecipient" Src="~/Portal/Pages/Catalog/UserControls/ChangeRecipient.ascx" %>
<%@ Register TagPrefix="uc" TagName="OrderAdditionalInformation" Src="~/Portal/Pages/Workplace/UserControls/OrderAdditionalInformation.ascx" %>
<%@ Register TagPrefix="uc" TagName="OrderDeliveryInformation" Src="~/Portal/Pages/Workplace/UserControls/OrderDeliveryInformation.ascx" %>
<%@ Register TagPrefix="uc" TagName="ServicesList" Src="~/Portal/Pages/Catalog/UserControls/ServicesList.ascx" %>
<c1:Panel id="panelShoppingCart" runat="server" />
<uc:ServicesList id="servicesList" runat="server" />
<c1:Panel id="panelAdditionalInformation" runat="server" />
<uc:OrderAdditionalInformation id="orderAdditionalInformation" runat="server" />
<c1:Panel id="panelDeliveryInformation" runat="server" />
<uc:OrderDeliveryInformation id="orderDeliveryInformation" runat="server" />
<uc:ChangeRecipient id="changeRecipientControl" runat="server" />
