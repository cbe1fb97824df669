<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.EditorAttachments" CodeBehind="EditorAttachments.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <asp:Repeater id="RepeaterAttachments" runat="server" />
</form>
</body>
</html>
