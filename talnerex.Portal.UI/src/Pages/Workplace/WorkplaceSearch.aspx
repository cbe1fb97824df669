<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.WorkplaceSearch" CodeBehind="WorkplaceSearch.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="CatalogPopups" Src="~/Portal/Pages/Catalog/UserControls/CatalogPopups.ascx" %>
<%@ Register TagPrefix="uc" TagName="LightSearchPanel" Src="~/Portal/UserControls/LightSearchPanel.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <c1:MultiTemplatesGrid id="searchItems" runat="server" />
  <uc:CatalogPopups id="catalogPopups" runat="server" />
  <uc:LightSearchPanel id="lightSearchPanel" runat="server" />
</asp:Content>
