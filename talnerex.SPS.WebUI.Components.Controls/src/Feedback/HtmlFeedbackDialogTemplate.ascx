<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.FeedbackLegacyDialogTemplate" CodeBehind="../FeedbackLegacyDialogTemplate.cs" %>
<%@ Register TagPrefix="c1" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
<div id="DescriptionContainer" runat="server"></div>
<c1:RadSliderItem id="RatingVeryBad" runat="server" />
<c1:RadSliderItem id="RatingBad" runat="server" />
<c1:RadSliderItem id="RatingAverage" runat="server" />
<c1:RadSliderItem id="RatingGood" runat="server" />
<c1:RadSliderItem id="RatingVeryGood" runat="server" />
<c1:RadSlider id="RatingSlider" runat="server" />
