<%@ Page Language="C#" Inherits="talnerex.Portal.UI.Pages.CustomForm.ExternalContentContainer" CodeBehind="ExternalContentContainer.aspx.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <iframe id="Container" runat="server"></iframe>
</form>
</body>
</html>
