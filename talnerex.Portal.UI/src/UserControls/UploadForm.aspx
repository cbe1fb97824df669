<%@ Page Language="C#" Inherits="talnerex.Portal.UI.UserControls.UploadForm" CodeBehind="UploadForm.aspx.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <asp:FileUpload id="File" runat="server" />
  <asp:TextBox id="Comment" runat="server" />
</form>
</body>
</html>
