<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.ServiceCommon.ServiceElements" CodeBehind="ServiceElements.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:SpsMultiFragmentGridEx id="SPSArticleGroupClassArticle" runat="server" />
