<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.ComputerNetworkInfo" CodeBehind="ComputerNetworkInfo.ascx.cs" %>
<table id="MainTable" runat="server"></table>
