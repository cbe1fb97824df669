<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.CatalogPreview.FinishPage" CodeBehind="FinishPage.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.WebUI.Controls" Assembly="talnerex.Portal.WebUI" %>
<%@ Register TagPrefix="uc" TagName="PreviewCatalogItems" Src="~/ServiceCatalog/Controls/CatalogControls/PreviewCatalogItems.ascx" %>
<c1:CustomSearchArea id="searchArea" runat="server" />
<uc:PreviewCatalogItems id="PreviewItemsGrid" runat="server" />
<asp:CheckBox id="ExpandId" runat="server" />
