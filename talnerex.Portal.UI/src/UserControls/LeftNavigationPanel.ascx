<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.LeftNavigationPanel" CodeBehind="LeftNavigationPanel.ascx.cs" %>
<table id="LeftPanelMainTable" runat="server">
  <tr><td><portal:SideNavigation id="SideNavigation" runat="server" /></td></tr>
</table>
