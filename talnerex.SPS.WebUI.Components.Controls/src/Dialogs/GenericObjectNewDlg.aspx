<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.GenericObjectNewDlg" CodeBehind="GenericObjectNewDlg.cs" %>
<%@ Register TagPrefix="uc" TagName="DlgControlBar" Src="~/Controls/Dialogs/DlgControlBar.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <asp:DropDownList id="AvailableTypes" runat="server" />
  <uc:DlgControlBar id="stdDlgControlBar" runat="server" />
  <input type="hidden" id="ProcessConfirmation" runat="server" />
</form>
</body>
</html>
