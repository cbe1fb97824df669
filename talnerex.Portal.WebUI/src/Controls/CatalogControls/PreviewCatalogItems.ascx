<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Controls.CatalogControls.PreviewCatalogItems" CodeBehind="PreviewCatalogItems.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="LayerView" Src="~/ServiceCatalog/Controls/LayerControl/LayerView.ascx" %>
<uc:LayerView id="LayerID" runat="server" />
