<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.ServiceCommon.Requirements" CodeBehind="Requirements.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:SpsObjectGridEx id="SPSArticleClassBaseRequiredServices" runat="server" />
<c1:SpsObjectGridEx id="SPSArticleClassBaseExcludingServices" runat="server" />
