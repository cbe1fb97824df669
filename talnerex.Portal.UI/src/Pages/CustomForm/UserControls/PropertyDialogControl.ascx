<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.CustomForm.UserControls.PropertyDialogControl" CodeBehind="PropertyDialogControl.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="PropertyDialogPopup" Src="~/Portal/UserControls/PropertyDialogPopup.ascx" %>
<c1:PortalButton id="btnCancel" runat="server" />
<c1:PortalButton id="btnDelete" runat="server" />
<c1:PortalButton id="btnSave" runat="server" />
<iframe id="DlgContent" runat="server"></iframe>
<table><tr><td id="DlgContentContainer" runat="server"></td></tr></table>
<table id="customForm" runat="server"></table>
<table><tr><td id="DlgContentDescription" runat="server"></td></tr></table>
<uc:PropertyDialogPopup id="PropertyDialogDetailsPopup" runat="server" />
<table id="mainTable" runat="server"></table>
<table><tr><td id="buttonsCell" runat="server"></td></tr></table>
<c1:TabStrip id="PropertyDialogTabs" runat="server" />
