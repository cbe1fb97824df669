<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.ServicesOverview" CodeBehind="ServicesOverview.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="ServiceBookingsList" Src="~/Portal/Pages/Workplace/UserControls/ServiceBookingsList.ascx" %>
<%@ Register TagPrefix="uc" TagName="ServicesOverviewSearchPanel" Src="~/Portal/Pages/Homepage/UserControls/ServicesOverviewSearchPanel.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:ServiceBookingsList id="serviceBookingsList" runat="server" />
  <uc:ServicesOverviewSearchPanel id="servicesOverviewSearchPanel" runat="server" />
</asp:Content>
