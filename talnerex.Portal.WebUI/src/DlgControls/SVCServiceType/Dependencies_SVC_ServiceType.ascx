<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.SVCServiceType.Dependencies" CodeBehind="Dependencies_SVC_ServiceType.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:SpsTextBox id="SPSArticleClassBaseAgreedAvailability" runat="server" />
