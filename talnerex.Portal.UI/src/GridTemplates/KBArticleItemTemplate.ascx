<%@ Control Language="C#" Inherits="talnerex.Portal.UI.GridTemplates.KBArticleItemTemplate" CodeBehind="KBArticleItemTemplate.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<table id="mainTable" runat="server"><tr><td>
  <asp:Image id="kbArticleImage" runat="server" />
  <div id="labelDiv" runat="server"></div>
  <c2:Rating id="rateControl" runat="server" ReadOnly="true" />
</td><td id="buttonsContainer" runat="server">
  <c1:PortalButton id="DetailsButton" runat="server" />
  <c1:PortalButton id="RateButton" runat="server" />
</td></tr></table>
