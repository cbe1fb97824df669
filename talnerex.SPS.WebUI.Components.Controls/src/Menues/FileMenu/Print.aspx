<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Menues.FileMenu.Print" CodeBehind="Print.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="Valnonex.Web.UI.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<!DOCTYPE html>
<html>
<head id="Head" runat="server"><title></title></head>
<body onload="if (window.printPreviewSrc) document.getElementById('printPreview').src = printPreviewSrc;">
<form id="form1" runat="server">
  <c1:ObjectDetails id="ObjectDetails" runat="server" />
  <iframe id="printPreview" width="100%" height="600" frameborder="0"></iframe>
</form>
</body>
</html>
