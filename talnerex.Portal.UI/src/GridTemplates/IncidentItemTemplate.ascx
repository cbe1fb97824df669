<%@ Control Language="C#" Inherits="talnerex.Portal.UI.GridTemplates.IncidentItemTemplate" CodeBehind="IncidentItemTemplate.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:PortalButton id="DetailsButton" runat="server" />
<c1:PortalButton id="WithdrawButton" runat="server" />
<c1:PortalButton id="ReopenButton" runat="server" />
<c1:PortalButton id="RateButton" runat="server" />
<c1:PortalButton id="AddCommentButton" runat="server" />
<c1:PortalButton id="AddAttachmentButton" runat="server" />
<table><tr><td id="buttonsContainer" runat="server"></td></tr></table>
<table id="mainTable" runat="server"></table>
