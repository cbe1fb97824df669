<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.Accounting.FinishPage" CodeBehind="FinishPage.cs" %>
<div id="amountBookings" runat="server"></div>
<div id="accountedState" runat="server"></div>
