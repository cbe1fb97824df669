<%@ Page Language="C#" Inherits="talnerex.Portal.UI.SecurePages.StartWarning" CodeBehind="StartWarning.aspx.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Portal</title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
