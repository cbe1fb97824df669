<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.ChangeCatalogRanking.FinishPage" CodeBehind="FinishPage.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Toolbars" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.Grids" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:BasicToolbar id="ItemsToolbar" runat="server" />
<c2:BasicGrid id="Catalogs" runat="server" />
