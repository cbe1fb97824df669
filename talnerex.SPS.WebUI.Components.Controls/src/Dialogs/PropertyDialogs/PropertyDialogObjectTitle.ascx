<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs.PropertyDialogObjectTitle" CodeBehind="PropertyDialogObjectTitle.ascx.cs" %>
<img id="_dialogIcon" runat="server" alt="" />
<div id="_dialogTitle" runat="server"></div>
