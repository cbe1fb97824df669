<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.Services" CodeBehind="Services.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="ServiceBookingsList" Src="~/Portal/Pages/Workplace/UserControls/ServiceBookingsList.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:ServiceBookingsList id="serviceBookingsList" runat="server" />
</asp:Content>
