<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.BrowseObjects.ModalBrowseCustomSection" CodeBehind="ModalBrowseCustomSection.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.MsgExchange" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <c1:MsgIframe id="DlgContent" runat="server" />
</form>
</body>
</html>
