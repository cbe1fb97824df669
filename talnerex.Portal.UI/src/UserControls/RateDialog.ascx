<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.RateDialog" CodeBehind="RateDialog.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:Popup id="rateDialogPopup" runat="server" />
<c1:PortalDropDown id="acceptanceTypes" runat="server" />
<table id="mainTable" runat="server"></table>
<table><tr><td id="textCell" runat="server"></td></tr></table>
<table><tr id="acceptanceTr" runat="server"><td></td></tr></table>
<table><tr><td id="acceptanceCell" runat="server"></td></tr></table>
<table><tr id="ratingRow" runat="server"><td><c2:Rating id="rating" runat="server" /></td></tr></table>
<table><tr><td id="satisfactionCell" runat="server"></td></tr></table>
<table><tr><td id="commentCell" runat="server"></td></tr></table>
<textarea id="comments" runat="server"></textarea>
