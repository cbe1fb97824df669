<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Catalog.UserControls.CatalogList" CodeBehind="CatalogList.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:PagedDataList id="catalogItems" runat="server" />
<table id="mainTable" runat="server"></table>
