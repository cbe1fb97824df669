<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.MobileDeviceGeneralInfo" CodeBehind="MobileDeviceGeneralInfo.cs" %>
<table id="MainTable" runat="server"></table>
<asp:Image id="MobileDeviceImage" runat="server" />
<table><tr><td id="enrolledCell" runat="server"></td></tr></table>
<table><tr><td id="compromisedCell" runat="server"></td></tr></table>
<table><tr id="InvNumberLiabilityTableRow" runat="server"><td></td></tr></table>
<table><tr id="LocationPathManagementTypeTableRow" runat="server"><td></td></tr></table>
<table><tr><td id="UUIDLabelTableCell" runat="server"></td></tr></table>
<table><tr><td id="UUIDValueTableCell" runat="server"></td></tr></table>
<table><tr id="LastSeenLastScanTableRow" runat="server"><td></td></tr></table>
<table><tr id="LastImportTableRow" runat="server"><td></td></tr></table>
<table><tr id="EnrolledIsCompromisedTableRow" runat="server"><td></td></tr></table>
