<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Objects.DlgControls.SPSPortfolioType.CatalogItems" CodeBehind="CatalogItems.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:SpsMultiFragmentGridEx id="SVCPortfolioClassServiceItem" runat="server" />
