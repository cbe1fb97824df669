<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Search.SearchMenuGenerator" CodeBehind="SearchMenuGenerator.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Menues" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="Form1" runat="server">
  <c1:BasicMenu id="menuClassAttributes" runat="server" />
  <asp:Button id="buttonLoadMenu" runat="server" />
  <input type="hidden" id="hInputObjectClass" runat="server" />
</form>
</body>
</html>
