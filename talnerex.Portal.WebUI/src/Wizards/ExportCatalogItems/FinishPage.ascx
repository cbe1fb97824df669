<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.ExportCatalogItems.FinishPage" CodeBehind="FinishPage.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:ObjectLink id="ItemsObjectLink" runat="server" />
<c1:ObjectLink id="CatalogObjectLink" runat="server" />
