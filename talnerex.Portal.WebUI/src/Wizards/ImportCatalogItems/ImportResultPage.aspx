<%@ Page Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.ImportCatalogItems.ImportResultPage" CodeBehind="ImportResultPage.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
