<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.ListViewTreeTemplates.DecideBookingLayoutTemplate" CodeBehind="DecideBookingLayout.ascx.cs" %>
