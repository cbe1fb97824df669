<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Toolbars.MainToolbar" CodeBehind="MainToolbar.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Toolbars" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:BasicToolbar id="MainToolBar" runat="server" />
