<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs.ContentNavigator" CodeBehind="ContentNavigator.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Trees" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:BaseTree id="ObjectTree" runat="server" />
<div id="TreeContainer" runat="server"></div>
