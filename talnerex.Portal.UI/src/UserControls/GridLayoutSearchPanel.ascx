<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.GridLayoutSearchPanel" CodeBehind="GridLayoutSearchPanel.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:Panel id="filtersPanel" runat="server">
  <table id="tableSearchCriteria" runat="server"></table>
  <asp:RadioButtonList id="rblUseOrOperator" runat="server" />
  <c1:PortalButton id="buttonSearch" runat="server" />
</c1:Panel>
<table id="mainTable" runat="server"></table>
