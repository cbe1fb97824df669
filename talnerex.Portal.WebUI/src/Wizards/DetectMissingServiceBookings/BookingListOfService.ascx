<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings.ServiceBookingsList" CodeBehind="BookingListOfService.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings" Assembly="talnerex.Portal.WebUI" %>
<c1:MissingBookingsGrid id="BookingsGrid" runat="server" />
