<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs.DialogHeader" CodeBehind="DialogHeader.ascx.cs" %>
<%@ Register TagPrefix="uc" TagName="DlgControlBar" Src="~/Controls/Dialogs/DlgControlBar.ascx" %>
<img id="_dialogIcon" runat="server" alt="" />
<div id="_dialogTitle" runat="server"></div>
<uc:DlgControlBar id="_dlgControlBar" runat="server" />
