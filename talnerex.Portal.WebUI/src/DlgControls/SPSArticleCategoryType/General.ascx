<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.SPSArticleCategoryType.General" CodeBehind="General.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:SpsTreeViewTextBoxLink id="SPSArticleCategoryClassBaseParent" runat="server" />
