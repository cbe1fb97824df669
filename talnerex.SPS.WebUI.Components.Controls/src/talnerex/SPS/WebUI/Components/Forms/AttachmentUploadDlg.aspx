<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Forms.AttachmentUploadDlg" CodeBehind="AttachmentUploadDlg.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <asp:FileUpload id="File" runat="server" />
  <asp:TextBox id="Comment" runat="server" />
  <asp:Button id="Upload" runat="server" />
  <input type="button" id="Cancel" runat="server" />
</form>
</body>
</html>
