<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.ListViewTreeTemplates.DecideBookingItemTemplate" CodeBehind="DecideBooking.ascx.cs" %>
