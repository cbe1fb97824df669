<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.ComputerHardwareSpecification" CodeBehind="ComputerHardwareSpecification.ascx.cs" %>
<table id="MainTable" runat="server"></table>
