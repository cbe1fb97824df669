<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.OrdersOverview" CodeBehind="OrdersOverview.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="OrdersOverviewSearchPanel" Src="~/Portal/Pages/Homepage/UserControls/OrdersOverviewSearchPanel.ascx" %>
<%@ Register TagPrefix="uc" TagName="DecideOrdersList" Src="~/Portal/Pages/Homepage/UserControls/DecideOrdersList.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:OrdersOverviewSearchPanel id="ordersOverviewSearchPanel" runat="server" />
  <uc:DecideOrdersList id="decideOrdersList" runat="server" />
</asp:Content>
