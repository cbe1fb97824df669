<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.SecurePages.Search" CodeBehind="Search.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="GridLayoutSearchPanel" Src="~/Portal/UserControls/GridLayoutSearchPanel.ascx" %>
<%@ Register TagPrefix="uc" TagName="GridLayoutList" Src="~/Portal/UserControls/GridLayoutList.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:GridLayoutSearchPanel id="gridLayoutSearchPanel" runat="server" />
  <c1:Panel id="itemsPanel" runat="server">
    <uc:GridLayoutList id="itemsList" runat="server" />
  </c1:Panel>
</asp:Content>
