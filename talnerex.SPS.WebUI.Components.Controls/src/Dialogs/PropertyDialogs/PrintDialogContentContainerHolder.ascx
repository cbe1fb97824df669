<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs.PrintDialogContentContainerHolder" CodeBehind="PrintDialogContentContainerHolder.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Toolbars" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="uc" TagName="PropertyDialogObjectTitle" Src="~/Controls/Dialogs/PropertyDialogs/PropertyDialogObjectTitle.ascx" %>
<div id="Content" runat="server"></div>
<c1:BasicToolbar id="PrintToolbar" runat="server" />
<uc:PropertyDialogObjectTitle id="PropertyDialogObjectTitle" runat="server" />
