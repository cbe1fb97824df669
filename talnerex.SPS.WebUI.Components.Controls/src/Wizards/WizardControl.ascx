<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Wizards.WizardControl" CodeBehind="WizardControl.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<asp:Button id="btnBack" runat="server" />
<asp:Button id="btnNext" runat="server" />
<asp:Button id="btnCancel" runat="server" />
<c1:SubmitButton id="btnFinish" runat="server" />
<table><tr><td id="tdUserControl" runat="server"></td></tr></table>
<table><tr><td id="tdHeader1" runat="server"></td></tr></table>
<table><tr><td id="tdHeader2" runat="server"></td></tr></table>
<table><tr><td id="tdError" runat="server"></td></tr></table>
<img id="imgTopIcon" runat="server" alt="" />
