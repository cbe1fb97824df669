<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.MobileDeviceOrganizationalInfo" CodeBehind="MobileDeviceOrganizationalInfo.ascx.cs" %>
<table id="MainTable" runat="server"></table>
