<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.BrowseObjects.BrowseObj" CodeBehind="BrowseObj.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="DlgControlBar" Src="~/Controls/Dialogs/DlgControlBar.ascx" %>
<%@ Register TagPrefix="uc" TagName="SearchPanel" Src="~/Controls/Search/SearchPanel.ascx" %>
<%@ Register TagPrefix="uc" TagName="MainToolbar" Src="~/Controls/Toolbars/MainToolbar.ascx" %>
<%@ Register TagPrefix="uc" TagName="BrowseObjSelect" Src="~/Controls/BrowseObjects/BrowseObjSelect.ascx" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Menues" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <uc:SearchPanel id="searchPanel" runat="server" />
  <uc:MainToolbar id="tlbNewObject" runat="server" />
  <c1:NewPopupMenu id="newPopupMenu" runat="server" />
  <uc:BrowseObjSelect id="BrowseSelect" runat="server" />
  <asp:Button id="Select" runat="server" />
  <asp:Button id="Remove" runat="server" />
  <uc:DlgControlBar id="stdDlgControlBar" runat="server" />
  <input type="hidden" id="ProcessConfirmation" runat="server" />
</form>
</body>
</html>
