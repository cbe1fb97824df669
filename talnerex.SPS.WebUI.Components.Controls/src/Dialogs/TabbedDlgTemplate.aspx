<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.TabbedDlgTemplate" CodeBehind="TabbedDlgTemplate.cs" %>
<%@ Register TagPrefix="c1" Namespace="Infragistics.WebUI.UltraWebTab" Assembly="Infragistics.WebUI" %>
<%@ Register TagPrefix="uc" TagName="DlgControlBar" Src="~/Controls/Dialogs/DlgControlBar.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <c1:UltraWebTab id="DlgTab" runat="server" />
  <div id="Content" runat="server"></div>
  <uc:DlgControlBar id="stdDlgControlBar" runat="server" />
  <input type="hidden" id="ProcessConfirmation" runat="server" />
</form>
</body>
</html>
