<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.OrdersFilters" CodeBehind="OrdersFilters.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:Panel id="ordersFiltersPanel" runat="server" />
<c1:PortalDropDown id="status" runat="server" />
<c1:PortalDropDown id="type" runat="server" />
<c1:PortalButton id="buttonSearch" runat="server" />
<c2:TextBoxLink id="requestor" runat="server" />
<c2:TextBoxLink id="recipient" runat="server" />
<c2:TextBoxLink id="costCenter" runat="server" />
<asp:TextBox id="orderID" runat="server" />
<table id="mainTable" runat="server"></table>
