<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.ReportNewIncident" CodeBehind="ReportNewIncident.ascx.cs" %>
<asp:BulletedList id="SupportActionsList" runat="server" />
<table id="mainTable" runat="server"></table>
<asp:Image id="getSupportImage" runat="server" />
