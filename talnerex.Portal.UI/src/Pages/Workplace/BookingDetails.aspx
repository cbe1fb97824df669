<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.BookingDetails" CodeBehind="BookingDetails.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="BookingDetailsInfo" Src="~/Portal/Pages/Workplace/UserControls/BookingDetailsInfo.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:BookingDetailsInfo id="bookingDetailsInfo" runat="server" />
</asp:Content>
