<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Forms.Quickstart" CodeBehind="Quickstart.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Quickstart" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <c1:QuickStartTable id="QuickStartTable1" runat="server" />
  <table><tr><td id="ShortDescription" runat="server"></td></tr></table>
  <table><tr id="HorizontalDivider" runat="server"><td></td></tr></table>
  <table><tr id="Logo" runat="server"><td></td></tr></table>
  <table><tr><td id="ContentColumn" runat="server"></td></tr></table>
  <a id="HelpLink" runat="server"></a>
  <img id="HelpIcon" runat="server" alt="" />
</form>
</body>
</html>
