<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.PropertyDialogPopup" CodeBehind="PropertyDialogPopup.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:Popup id="PropertyDialogControlPopup" runat="server" />
<table><tr><td id="customFormDescription" runat="server"></td></tr></table>
<table id="customForm" runat="server"></table>
