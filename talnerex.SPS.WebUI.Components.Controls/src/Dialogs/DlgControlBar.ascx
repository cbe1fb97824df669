<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.DlgControlBar" CodeBehind="DlgControlBar.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Menues" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.Toolbars" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:BasicMenu id="MenuDlgControl" runat="server" />
<table><tr id="RowTitle" runat="server"><td></td></tr></table>
<div id="Title" runat="server"></div>
<c2:BasicToolbar id="ToolbarDlgControl" runat="server" />
<table><tr id="RowDlgControl" runat="server"><td></td></tr></table>
