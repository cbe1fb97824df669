<%@ Page Language="C#" Inherits="talnerex.Portal.UI.UserControls.UserPhotoUploadForm" CodeBehind="UserPhotoUploadForm.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="Valnonex.Web.UI.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <asp:FileUpload id="File" runat="server" />
  <asp:TextBox id="Comment" runat="server" />
  <c1:RegularExpressionValidator id="UploadValidator" runat="server" ControlToValidate="File" />
</form>
</body>
</html>
