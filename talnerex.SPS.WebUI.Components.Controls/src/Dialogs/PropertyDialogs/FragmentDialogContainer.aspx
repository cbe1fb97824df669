<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs.FragmentDialogContainer" CodeBehind="FragmentDialogContainer.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="DialogHeader" Src="~/Controls/Dialogs/PropertyDialogs/DialogHeader.ascx" %>
<%@ Register TagPrefix="uc" TagName="DlgControlBar" Src="~/Controls/Dialogs/DlgControlBar.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <table><tr><td id="tdEditControl" runat="server"></td></tr></table>
  <uc:DialogHeader id="DialogHeader" runat="server" />
  <uc:DlgControlBar id="stdDlgControlBar" runat="server" />
  <input type="hidden" id="ProcessConfirmation" runat="server" />
</form>
</body>
</html>
