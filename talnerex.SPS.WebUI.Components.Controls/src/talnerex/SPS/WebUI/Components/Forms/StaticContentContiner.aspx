<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Forms.StaticContentContiner" CodeBehind="StaticContentContiner.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form" runat="server">
</form>
</body>
</html>
