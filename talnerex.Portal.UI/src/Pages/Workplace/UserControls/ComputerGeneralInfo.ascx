<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.ComputerGeneralInfo" CodeBehind="ComputerGeneralInfo.ascx.cs" %>
<table id="MainTable" runat="server"></table>
<asp:Image id="ComputerImage" runat="server" />
