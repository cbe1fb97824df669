<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.ManageMobile" CodeBehind="ManageMobile.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:Popup id="ManageMobilePopup" runat="server" />
<table><tr><td id="MobileDeviceNameCell" runat="server"></td></tr></table>
<c1:PortalDropDown id="ActivityDropDown" runat="server" />
<table><tr id="ActivityNotesRow" runat="server"><td></td></tr></table>
<table><tr id="ActivitySendMessageTextRow" runat="server"><td></td></tr></table>
<table><tr><td id="NotesCell" runat="server"></td></tr></table>
<asp:TextBox id="ActivitySendMessageContentTextBox" runat="server" />
<table id="mainTable" runat="server"></table>
