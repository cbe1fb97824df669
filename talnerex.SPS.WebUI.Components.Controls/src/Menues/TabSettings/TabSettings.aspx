<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Menues.TabSettings.TabSettingsPage" CodeBehind="TabSettings.aspx.cs" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <input type="button" id="CancelBtn" runat="server" />
  <input type="button" id="OkBtn" runat="server" />
  <table><tr><td id="tdHeader1" runat="server"></td></tr></table>
  <table><tr><td id="tdHeader2" runat="server"></td></tr></table>
  <table><tr id="CreateTd" runat="server"><td></td></tr></table>
  <asp:LinkButton id="CreateCustomGlLink" runat="server" />
  <table><tr id="EditTd" runat="server"><td></td></tr></table>
  <asp:CheckBox id="UseCustomGl" runat="server" />
  <asp:LinkButton id="OpenCustomGlLink" runat="server" />
  <asp:CheckBox id="Autorefresh" runat="server" />
  <asp:TextBox id="Rate" runat="server" />
  <asp:RegularExpressionValidator id="RegularExpressionValidator1" runat="server" ControlToValidate="Rate" />
  <span id="spanIntervalText" runat="server"></span>
</form>
</body>
</html>
