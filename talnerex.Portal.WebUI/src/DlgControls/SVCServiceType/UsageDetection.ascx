<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.SVCServiceType.UsageDetection" CodeBehind="UsageDetection.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<asp:RadioButton id="rbDefaultDetection" runat="server" GroupName="Detection" />
<asp:RadioButton id="rbCustomDetectionRule" runat="server" GroupName="Detection" />
<c1:SpsTextBox id="SPSArticleClassBaseASQLFilterStatement" runat="server" />
<c1:SpsTextBox id="SPSArticleClassBaseASQLInstanceStatement" runat="server" />
<c1:SpsTextBox id="SPSArticleClassBaseASQLTargetStatement" runat="server" />
<c1:SpsTextBox id="SPSArticleClassBaseASQLBookingConsumerStatement" runat="server" />
<c1:SpsTextBox id="SPSArticleClassBaseASQLCustomCommentStatement" runat="server" />
<c1:SpsTextBox id="SPSArticleClassBaseASQLCustomPriceStatement" runat="server" />
<c1:SpsCheckBox id="SPSArticleClassBaseAutoCreateUninstallationBookings" runat="server" />
<c1:SpsCheckBox id="SPSArticleClassBaseCoverageDetectionIgnoreUninstallationCharge" runat="server" />
<c1:SpsCheckBox id="SPSArticleClassBaseNotifyServiceRecipientsUninstallation" runat="server" />
<c1:SpsCheckBox id="SPSArticleClassBaseNotifyCostCenterDeciderUninstallation" runat="server" />
