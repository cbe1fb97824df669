<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.MobileDeviceInfo" CodeBehind="MobileDeviceInfo.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="MobileDeviceGeneralInfo" Src="~/Portal/Pages/Workplace/UserControls/MobileDeviceGeneralInfo.ascx" %>
<%@ Register TagPrefix="uc" TagName="MobileDeviceOrganizationalInfo" Src="~/Portal/Pages/Workplace/UserControls/MobileDeviceOrganizationalInfo.ascx" %>
<%@ Register TagPrefix="uc" TagName="MobileDeviceInstalledApplications" Src="~/Portal/Pages/Workplace/UserControls/MobileDeviceInstalledApplications.ascx" %>
<%@ Register TagPrefix="uc" TagName="MobileDeviceProfiles" Src="~/Portal/Pages/Workplace/UserControls/MobileDeviceProfiles.ascx" %>
<table id="MainTable" runat="server"></table>
<c1:Panel id="MobileDeviceGeneralInfoPanel" runat="server" />
<uc:MobileDeviceGeneralInfo id="MobileDeviceGeneralInfoControl" runat="server" />
<uc:MobileDeviceOrganizationalInfo id="MobileDeviceOrganizationalInfoControl" runat="server" />
<uc:MobileDeviceInstalledApplications id="MobileDeviceInstalledApplicationsControl" runat="server" />
<uc:MobileDeviceProfiles id="MobileDeviceProfilesControl" runat="server" />
<table><tr><td id="ButtonsContainerCell" runat="server"></td></tr></table>
<c1:PortalButton id="ButtonIncident" runat="server" />
<c1:PortalButton id="BackButtonControl" runat="server" />
<c1:PortalButton id="ButtonManageMobile" runat="server" />
<c1:Panel id="MobileDeviceProfilesPanel" runat="server" />
