<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.ComputerOrganizationalInfo" CodeBehind="ComputerOrganizationalInfo.ascx.cs" %>
<table id="MainTable" runat="server"></table>
