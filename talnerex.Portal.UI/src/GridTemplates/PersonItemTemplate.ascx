<%@ Control Language="C#" Inherits="talnerex.Portal.UI.GridTemplates.PersonItemTemplate" CodeBehind="PersonItemTemplate.cs" %>
<table id="mainTable" runat="server"><tr>
  <td><asp:Image id="personImage" runat="server" /></td>
  <td id="titleCell" runat="server"></td>
  <td id="descriptionCell" runat="server"></td>
  <td><a id="vCardLink" runat="server">vCard</a></td>
</tr></table>
