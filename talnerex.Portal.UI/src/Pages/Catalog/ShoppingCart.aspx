<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Catalog.Checkout" CodeBehind="Checkout.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="OrderCheckout" Src="~/Portal/Pages/Catalog/UserControls/OrderCheckout.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:OrderCheckout id="orderCheckout" runat="server" />
</asp:Content>
