<%@ Control Language="C#" Inherits="talnerex.Portal.UI.GridTemplates.BookingItemTemplate" CodeBehind="BookingItemTemplate.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<table id="mainTable" runat="server"></table>
<table><tr><td id="firstColumn" runat="server"></td></tr></table>
<table><tr><td id="checkBoxCell" runat="server"></td></tr></table>
<asp:Image id="bookingImage" runat="server" />
<asp:Image id="isServiceSetLink" runat="server" />
<asp:Image id="requiredAnotherServicesLink" runat="server" />
<asp:Image id="uninstallationServiceLink" runat="server" />
<table><tr><td id="buttonsContainer" runat="server"></td></tr></table>
<c1:PortalButton id="buttonIncident" runat="server" />
<c1:PortalButton id="buttonRebook" runat="server" />
<c1:PortalButton id="buttonReturn" runat="server" />
<c1:PortalButton id="buttonDetails" runat="server" />
<c1:PortalButton id="buttonRepair" runat="server" />
<c1:PortalButton id="buttonRate" runat="server" />
