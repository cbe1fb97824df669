<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.BrowseObjects.BrowseTreeDataObjects" CodeBehind="BrowseTreeDataObjects.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="uc" TagName="DlgControlBar" Src="~/Controls/Dialogs/DlgControlBar.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <asp:Button id="Select" runat="server" />
  <asp:Button id="Cancel" runat="server" />
  <asp:TextBox id="Keyword" runat="server" />
  <asp:Button id="Search" runat="server" />
  <table>
    <tr id="SearchPlaceholder" runat="server"><td></td></tr>
    <tr id="SelectAllRow" runat="server"><td><asp:CheckBox id="SelectAllCheckBox" runat="server" /></td></tr>
  </table>
  <div id="Container" runat="server"><c1:DynamicStructureTree id="StructureTree" runat="server" /></div>
  <uc:DlgControlBar id="stdDlgControlBar" runat="server" />
  <input type="hidden" id="ProcessConfirmation" runat="server" />
</form>
</body>
</html>
