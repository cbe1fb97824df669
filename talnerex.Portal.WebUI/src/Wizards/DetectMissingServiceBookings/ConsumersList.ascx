<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings.ConsumersList" CodeBehind="ConsumersList.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings" Assembly="talnerex.Portal.WebUI" %>
<c1:MissingBookingsGrid id="CustomersGrid" runat="server" />
