<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.BrowseObjects.BrowseDataObjects" CodeBehind="BrowseDataObjects.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Grids" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="uc" TagName="DlgControlBar" Src="~/Controls/Dialogs/DlgControlBar.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <asp:Button id="Select" runat="server" />
  <asp:Button id="Cancel" runat="server" />
  <c1:BasicGrid id="LookupGrid" runat="server" />
  <table><tr><td id="GridCell" runat="server"></td></tr></table>
  <asp:TextBox id="Keyword" runat="server" />
  <asp:Button id="Search" runat="server" />
  <table><tr id="SearchPlaceholder" runat="server"><td></td></tr></table>
  <asp:TextBox id="SelectedObjects" runat="server" />
  <uc:DlgControlBar id="stdDlgControlBar" runat="server" />
  <input type="hidden" id="ProcessConfirmation" runat="server" />
</form>
</body>
</html>
