<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Pipes.BlobPipe" CodeBehind="BlobPipe.aspx.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body><form id="form1" runat="server"><asp:FileUpload id="BlobFile" runat="server" /><asp:Button id="UploadButton" runat="server" Text="OK" OnClick="UploadButton_Click" /></form></body>
</html>
