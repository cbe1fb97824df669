<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs.DialogContent" CodeBehind="DialogContent.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.MsgExchange" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:MsgIframe id="ContentContainer" runat="server" />
