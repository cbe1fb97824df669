<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.OrderDetails" CodeBehind="OrderDetailsInfo.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="OrderDetailsInfo" Src="~/Portal/Pages/Workplace/UserControls/OrderDetailsInfo.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:OrderDetailsInfo id="orderDetailsInfo" runat="server" />
</asp:Content>
