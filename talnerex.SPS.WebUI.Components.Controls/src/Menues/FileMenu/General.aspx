<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Menues.FileMenu.General" CodeBehind="General.ascx.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <div id="left" runat="server"></div>
</form>
</body>
</html>
