<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.MobileDeviceInstalledApplications" CodeBehind="MobileDeviceInstalledApplications.ascx.cs" %>
<table id="MainTable" runat="server"></table>
<table id="InstalledApplicationsTable" runat="server"></table>
