<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Forms.DeletingProgressBar" CodeBehind="DeletingProgressBar.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <table><tr><td id="CompletedBar" runat="server"></td></tr></table>
  <table><tr><td id="RemainedBar" runat="server"></td></tr></table>
  <table><tr><td id="PercentageContainer" runat="server"></td></tr></table>
  <input type="button" id="BtnCancel" runat="server" />
</form>
</body>
</html>
