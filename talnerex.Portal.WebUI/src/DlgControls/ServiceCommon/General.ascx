<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.ServiceCommon.General" CodeBehind="General.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:SpsTextBoxLink id="SPSArticleClassBaseApprovalProcess1" runat="server" />
<c1:SpsMultiTextBoxLink id="SPSArticleClassBaseSLAs" runat="server" />
<c1:SpsDropDown id="SPSCommonClassBaseState" runat="server" />
<table id="cc_SPSArticleClassBaseServiceClassification" runat="server"></table>
