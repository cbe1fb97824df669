<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.FillCustomForm" CodeBehind="FillCustomForm.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:Confirmation id="DiscardChangesConfirm" runat="server" />
<c1:Confirmation id="FillMandatoryFields" runat="server" />
<c1:Popup id="customFormPopup" runat="server" />
<table><tr><td id="customFormDescription" runat="server"></td></tr></table>
<table id="customForm" runat="server"></table>
