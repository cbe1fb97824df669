<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Error.ErrorBox" CodeBehind="ErrorBox.ascx.cs" %>
<table class="ErrorBox">
  <tr><td id="Title" runat="server" class="ErrorTitle"></td></tr>
  <tr><td id="Source" runat="server"></td></tr>
  <tr><td id="Message" runat="server"></td></tr>
  <tr><td id="AlertDetailsButtonCell" runat="server"></td></tr>
  <tr><td id="AlertDetailsCell" runat="server"><textarea id="AlertDetails" runat="server" rows="12" cols="100" readonly="readonly"></textarea></td></tr>
</table>
