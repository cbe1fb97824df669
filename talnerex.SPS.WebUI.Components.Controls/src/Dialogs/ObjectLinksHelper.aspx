<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.ObjectLinksHelper" CodeBehind="ObjectLinksHelper.aspx.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
