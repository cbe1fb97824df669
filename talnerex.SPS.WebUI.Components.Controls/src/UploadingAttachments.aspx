<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.UploadingAttachments" CodeBehind="UploadingAttachments.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <input type="hidden" id="ResultUrl" runat="server" />
  <input type="hidden" id="HiddenContainer" runat="server" />
  <input type="hidden" id="TypeID" runat="server" />
  <input type="hidden" id="ObjectID" runat="server" />
  <input type="hidden" id="FileName" runat="server" />
</form>
</body>
</html>
