<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Search.SearchArea" CodeBehind="SearchArea.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Menues" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.DatePicker" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:BasePopupMenu id="attributePopupMenu" runat="server" />
<c1:BasePopupMenu id="ComparerPopupMenu" runat="server" />
<div id="linkSpan" runat="server"></div>
<asp:RadioButtonList id="rblUseOrOperator" runat="server" />
<asp:LinkButton id="RunSearch" runat="server" />
<table id="tableSearchArea" runat="server"></table>
<c2:DatePicker id="DateControl" runat="server" />
