<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.BookingDetailsInfo" CodeBehind="BookingDetailsInfo.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="BookingSummary" Src="~/Portal/Pages/Workplace/UserControls/BookingSummary.ascx" %>
<%@ Register TagPrefix="uc" TagName="OrderProgress" Src="~/Portal/Pages/Workplace/UserControls/OrderProgress.ascx" %>
<%@ Register TagPrefix="uc" TagName="ServiceDetailsItems" Src="~/Portal/Pages/Catalog/ServiceDetailsItems.ascx" %>
<%@ Register TagPrefix="uc" TagName="OrderAdditionalInformation" Src="~/Portal/Pages/Workplace/UserControls/OrderAdditionalInformation.ascx" %>
<%@ Register TagPrefix="uc" TagName="ReturnServicesPopups" Src="~/Portal/Pages/Workplace/UserControls/ReturnServicesPopups.ascx" %>
<uc:ReturnServicesPopups id="returnServicesPopups" runat="server" />
<c1:Panel id="pnlBookingSummary" runat="server" />
<uc:BookingSummary id="bookingSummary" runat="server" />
<c1:Panel id="pnlBookingProgressPanel" runat="server" />
<uc:OrderProgress id="bookingProgress" runat="server" />
<c1:Panel id="pnlServiceDetails" runat="server" />
<uc:ServiceDetailsItems id="serviceDetailsItems" runat="server" />
<c1:Panel id="pnlServiceAdditionalInformation" runat="server" />
<uc:OrderAdditionalInformation id="serviceAdditionalInformation" runat="server" />
