<%@ Page Language="C#" Inherits="talnerex.Portal.UI.Pages.CustomForm.StaticContentContainer" CodeBehind="StaticContentContainer.aspx.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
