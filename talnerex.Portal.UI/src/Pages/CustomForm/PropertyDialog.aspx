<%@ Page Language="C#" Inherits="talnerex.Portal.UI.Pages.CustomForm.PropertyDialog" CodeBehind="PropertyDialog.aspx.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
