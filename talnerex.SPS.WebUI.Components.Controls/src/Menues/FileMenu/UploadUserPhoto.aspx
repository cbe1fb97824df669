<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Menues.FileMenu.UploadUserPhoto" CodeBehind="UploadUserPhoto.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="Valnonex.Web.UI.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <c1:RegularExpressionValidator id="UploadValidator" runat="server" ControlToValidate="PathChooser" />
  <asp:FileUpload id="PathChooser" runat="server" />
  <asp:Button id="btnUpload" runat="server" />
  <asp:Button id="btnCancel" runat="server" />
</form>
</body>
</html>
