<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.SVCServiceType.RelatedItemsList" CodeBehind="ReletedItemsList_SVC_ServiceType.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.Toolbars" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<table id="HtmlTableContainer" runat="server"><tr><td><c2:BasicToolbar id="Toolbar" runat="server" /><c1:FragmentGridStandardQuery id="Grid" runat="server" /></td></tr></table>
