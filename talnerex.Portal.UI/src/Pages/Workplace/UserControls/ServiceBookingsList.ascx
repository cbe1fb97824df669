<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.ServiceBookingsList" CodeBehind="ServiceBookingsList.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="ReturnServicesPopups" Src="~/Portal/Pages/Workplace/UserControls/ReturnServicesPopups.ascx" %>
<c1:PagedDataList id="servicesBookingItems" runat="server" />
<uc:ReturnServicesPopups id="returnServicesPopups" runat="server" />
<table id="mainTable" runat="server"></table>
