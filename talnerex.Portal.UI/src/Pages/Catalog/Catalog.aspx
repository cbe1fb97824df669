<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Catalog.Catalog" CodeBehind="Catalog.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="CatalogList" Src="~/Portal/Pages/Catalog/UserControls/CatalogList.ascx" %>
<%@ Register TagPrefix="uc" TagName="CatalogPopups" Src="~/Portal/Pages/Catalog/UserControls/CatalogPopups.ascx" %>
<%@ Register TagPrefix="uc" TagName="ChangeRecipient" Src="~/Portal/Pages/Catalog/UserControls/ChangeRecipient.ascx" %>
<%@ Register TagPrefix="uc" TagName="SearchServicePanel" Src="~/Portal/Pages/Catalog/UserControls/SearchServicePanel.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:CatalogPopups id="catalogPopups" runat="server" />
  <uc:ChangeRecipient id="changeRecipientPanel" runat="server" />
  <uc:SearchServicePanel id="servicesSearchPanel" runat="server" />
  <c1:Panel id="CatalogListPanel" runat="server" />
  <uc:CatalogList id="catalogList" runat="server" />
</asp:Content>
