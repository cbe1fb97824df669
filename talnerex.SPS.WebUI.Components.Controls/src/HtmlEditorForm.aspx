<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.HtmlEditorForm" CodeBehind="HtmlEditorForm.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <c1:RichTextBox id="HtmlEditor" runat="server" />
  <table><tr><td id="ControlContainer" runat="server"></td></tr></table>
</form>
</body>
</html>
