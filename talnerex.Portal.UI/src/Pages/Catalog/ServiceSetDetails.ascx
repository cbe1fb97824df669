<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Catalog.ServiceSetDetails" CodeBehind="ServiceSetDetails.ascx.cs" %>
<table id="serviceSetTable" runat="server"></table>
