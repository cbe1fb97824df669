<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Forms.Scheduler" CodeBehind="Scheduler.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Menues" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.MsgExchange" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <asp:ScriptManager id="scriptManager" runat="server" />
  <c1:MsgSender id="MessageSender" runat="server" />
  <c1:NewPopupMenu id="newPopupMenu" runat="server" />
  <input type="hidden" id="FilterStructure" runat="server" />
  <c1:SpsCalendar id="calendar" runat="server" />
</form>
</body>
</html>
