<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Attachments.AttachmentEdit" CodeBehind="AttachmentEdit.aspx.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="Form1" runat="server">
  <input type="text" id="AttachmentDescription" runat="server" />
  <asp:Button id="OKBtn" runat="server" />
  <asp:Button id="CancelBtn" runat="server" />
</form>
</body>
</html>
