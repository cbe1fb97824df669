<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.ComputerInfo" CodeBehind="ComputerInfo.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="ComputerGeneralInfo" Src="~/Portal/Pages/Workplace/UserControls/ComputerGeneralInfo.ascx" %>
<%@ Register TagPrefix="uc" TagName="ComputerOrganizationalInfo" Src="~/Portal/Pages/Workplace/UserControls/ComputerOrganizationalInfo.ascx" %>
<%@ Register TagPrefix="uc" TagName="ComputerNetworkInfo" Src="~/Portal/Pages/Workplace/UserControls/ComputerNetworkInfo.ascx" %>
<%@ Register TagPrefix="uc" TagName="ComputerHardwareSpecification" Src="~/Portal/Pages/Workplace/UserControls/ComputerHardwareSpecification.ascx" %>
<%@ Register TagPrefix="uc" TagName="ComputerInstalledApplications" Src="~/Portal/Pages/Workplace/UserControls/ComputerInstalledApplications.ascx" %>
<table id="MainTable" runat="server"></table>
<c1:Panel id="ComputerGeneralInfoPanel" runat="server" />
<uc:ComputerGeneralInfo id="GeneralInfoControl" runat="server" />
<uc:ComputerOrganizationalInfo id="OrganizationalInfoControl" runat="server" />
<uc:ComputerNetworkInfo id="ComputerNetworkInfoControl" runat="server" />
<uc:ComputerHardwareSpecification id="ComputerHardwareSpecificationControl" runat="server" />
<uc:ComputerInstalledApplications id="ComputerInstalledApplicationsControl" runat="server" />
<table><tr><td id="ButtonsContainerCell" runat="server"></td></tr></table>
<c1:PortalButton id="ButtonIncident" runat="server" />
<c1:PortalButton id="BackButtonControl" runat="server" />
