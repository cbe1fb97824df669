<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.OrderDetailsInfo" CodeBehind="OrderDetailsInfo.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="OrderAdditionalInformation" Src="~/Portal/Pages/Workplace/UserControls/OrderAdditionalInformation.ascx" %>
<%@ Register TagPrefix="uc" TagName="OrderDeliveryInformation" Src="~/Portal/Pages/Workplace/UserControls/OrderDeliveryInformation.ascx" %>
<%@ Register TagPrefix="uc" TagName="OrderProgress" Src="~/Portal/Pages/Workplace/UserControls/OrderProgress.ascx" %>
<%@ Register TagPrefix="uc" TagName="OrderSummary" Src="~/Portal/Pages/Workplace/OrderSummary.ascx" %>
<%@ Register TagPrefix="uc" TagName="ServicesList" Src="~/Portal/Pages/Catalog/UserControls/ServicesList.ascx" %>
<c1:PortalButton id="btnBack" runat="server" />
<c1:PortalButton id="btnApproveSelected" runat="server" />
<c1:Panel id="OrderHeaderPanel" runat="server" />
<uc:OrderSummary id="orderSummary" runat="server" />
<c1:Panel id="OrderProgressPanel" runat="server" />
<uc:OrderProgress id="orderProgress" runat="server" />
<c1:Panel id="ShoppingCartPanel" runat="server" />
<uc:ServicesList id="orderServicesList" runat="server" />
<c1:Panel id="AdditionalOrderInformation" runat="server" />
<uc:OrderAdditionalInformation id="orderAdditionalInformation" runat="server" />
<c1:Panel id="DeliveryInformationPanel" runat="server" />
<uc:OrderDeliveryInformation id="orderDeliveryInformation" runat="server" />
<c1:Confirmation id="OrderNotFoundError" runat="server" />
<c1:PortalChoiceButton id="btnChoiceMyAll" runat="server" />
