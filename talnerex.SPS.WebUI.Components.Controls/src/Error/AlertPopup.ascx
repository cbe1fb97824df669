<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Error.AlertPopup" CodeBehind="AlertPopup.ascx.cs" %>
<img id="AlertIcon" runat="server" alt="" />
<table><tr><td id="AlertHeader" runat="server"></td></tr></table>
<table><tr><td id="AlertMessage" runat="server"></td></tr></table>
<table><tr><td id="ButtonCell" runat="server"></td></tr></table>
<textarea id="AlertDetails" runat="server"></textarea>
