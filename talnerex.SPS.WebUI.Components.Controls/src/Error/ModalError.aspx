<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Error.ModalError" CodeBehind="ModalError.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Error</title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
