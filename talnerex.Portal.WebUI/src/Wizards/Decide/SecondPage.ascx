<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.Decide.SecondPage" CodeBehind="SecondPage.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Attachments" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<asp:TextBox id="Reason" runat="server" />
<c1:AttachmentList id="Attachments" runat="server" />
