<%@ Page Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.ImportCatalogItems.ImportUploadFilePage" CodeBehind="ImportUploadFilePage.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <asp:Label id="FileUploadLabel" runat="server" />
  <asp:FileUpload id="FileUpload" runat="server" />
  <asp:Button id="btnOK" runat="server" />
  <asp:Button id="btnCancel" runat="server" />
</form>
</body>
</html>
