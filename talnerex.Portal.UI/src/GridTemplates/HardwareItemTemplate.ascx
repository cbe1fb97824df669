<%@ Control Language="C#" Inherits="talnerex.Portal.UI.GridTemplates.HardwareItemTemplate" CodeBehind="HardwareItemTemplate.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<table id="mainTable" runat="server"><tr>
  <td><asp:Image id="hardwareImage" runat="server" /></td>
  <td id="titleCell" runat="server"></td>
  <td id="descriptionCell" runat="server"></td>
  <td><a id="mdmLink" runat="server"></a></td>
  <td id="buttonsContainer" runat="server"><c1:PortalButton id="DetailsButton" runat="server" TextResourceID="Details" /></td>
</tr></table>
