<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Forms.AttachmentDownload" CodeBehind="AttachmentDownload.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
