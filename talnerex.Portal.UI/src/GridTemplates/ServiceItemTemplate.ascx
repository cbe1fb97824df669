<%@ Control Language="C#" Inherits="talnerex.Portal.UI.GridTemplates.ServiceItemTemplate" CodeBehind="ServiceItemTemplate.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<table id="mainTable" runat="server"><tr>
  <td><asp:Image id="serviceImage" runat="server" /></td>
  <td id="titleCell" runat="server"></td>
  <td id="descriptionCell" runat="server"></td>
  <td id="priceCell" runat="server"></td>
  <td id="buttonsContainer" runat="server"><c1:PortalButton id="DetailsButton" runat="server" TextResourceID="Details" /></td>
</tr></table>
