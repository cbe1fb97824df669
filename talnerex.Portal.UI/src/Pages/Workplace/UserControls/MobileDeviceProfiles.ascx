<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.MobileDeviceProfiles" CodeBehind="MobileDeviceProfiles.ascx.cs" %>
<table id="MainTable" runat="server"></table>
<table id="ProfilesTable" runat="server"></table>
