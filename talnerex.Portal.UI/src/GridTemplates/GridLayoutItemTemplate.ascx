<%@ Control Language="C#" Inherits="talnerex.Portal.UI.GridTemplates.GridLayoutItemTemplate" CodeBehind="GridLayoutItemTemplate.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<asp:Image id="ciImage" runat="server" />
<c1:PortalButton id="buttonDetails" runat="server" />
<table><tr><td id="checkBoxCell" runat="server"></td></tr></table>
<table><tr><td id="buttonsContainer" runat="server"></td></tr></table>
<table id="mainTable" runat="server"></table>
<table id="attrsTable" runat="server"></table>
<table><tr><td id="firstColumn" runat="server"></td></tr></table>
