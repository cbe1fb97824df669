<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.ServiceCommon.Portfolios" CodeBehind="Portfolios.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.Toolbars" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c3" Namespace="Valnonex.Web.UI.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c2:BasicToolbar id="ActionToolbar" runat="server" />
<c3:ActionTaskItem id="AddToCatalogTaskItem" runat="server" />
<table id="SPSPortfolioClassbaseContainer" runat="server"><tr><td><c1:FragmentGridStandardQuery id="SPSPortfolioClassbase" runat="server" /></td></tr></table>
