<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.UnassignServices.FirstPage" CodeBehind="FirstPage.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<table><tr><td id="recipientStringCell" runat="server"></td><td><c1:TextBoxLink id="RecipientTextBoxLink" runat="server" /></td></tr></table>
