<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.Orders" CodeBehind="Orders.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="ApproveDeclineOrderPopups" Src="~/Portal/Pages/Workplace/ApproveDeclineOrderPopups.ascx" %>
<%@ Register TagPrefix="uc" TagName="OrdersFilters" Src="~/Portal/Pages/Workplace/UserControls/OrdersFilters.ascx" %>
<%@ Register TagPrefix="uc" TagName="OrdersList" Src="~/Portal/Pages/Workplace/UserControls/OrdersList.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:ApproveDeclineOrderPopups id="approveDeclineOrderPopups" runat="server" />
  <uc:OrdersFilters id="ordersFilters" runat="server" />
  <c1:Panel id="ordersPanel" runat="server" />
  <uc:OrdersList id="ordersList" runat="server" />
</asp:Content>
