<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Search.StructureTreeNodeEditDlg" CodeBehind="StructureTreeNodeEditDlg.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="DlgControlBar" Src="~/Controls/Dialogs/DlgControlBar.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <uc:DlgControlBar id="stdDlgControlBar" runat="server" />
  <input type="hidden" id="ProcessConfirmation" runat="server" />
</form>
</body>
</html>
