<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Menues.FileMenu.New" CodeBehind="New.aspx.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <div id="contentItemsList" runat="server"></div>
  <table id="detailsTable" runat="server"></table>
</form>
</body>
</html>
