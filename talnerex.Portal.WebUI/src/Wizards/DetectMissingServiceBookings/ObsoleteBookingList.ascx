<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings.ObsoleteBookingList" CodeBehind="ObsoleteBookingList.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings" Assembly="talnerex.Portal.WebUI" %>
<c1:MissingBookingsGrid id="ObsoleteBookingsGrid" runat="server" />
