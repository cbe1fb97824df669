<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.BrowseTreeViewDataPopup" CodeBehind="BrowseTreeViewDataPopup.ascx.cs" %>
<portal:Popup id="PopupControl" runat="server">
  <table id="BrowseTreeViewDataMainTable" runat="server">
    <tr id="SelectAllRow" runat="server"><td><asp:CheckBox id="SelectAllCheckBox" runat="server" /></td></tr>
  </table>
</portal:Popup>
