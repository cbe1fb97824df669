<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.KBArticle" CodeBehind="KBArticle.ascx.cs" %>
<%@ Register TagPrefix="uc" TagName="KBArticleActions" Src="~/Portal/Pages/Support/UserControls/KBArticleActions.ascx" %>
<%@ Register TagPrefix="uc" TagName="FrameDescription" Src="~/Portal/UserControls/FrameDescription.ascx" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<table><tr><td id="SolutionCell" runat="server"></td></tr></table>
<uc:FrameDescription id="FrameDescription" runat="server" />
<table id="mainTable" runat="server"></table>
<asp:Image id="kbArticleImage" runat="server" />
<table><tr id="relatedTopicsPlaceHolder" runat="server"><td></td></tr></table>
<table><tr><td id="relatedTopicsTr" runat="server"></td></tr></table>
<table><tr><td id="relatedArticlesContainer" runat="server"></td></tr></table>
<table><tr id="relatedServicesPlaceHolder" runat="server"><td></td></tr></table>
<table><tr><td id="relatedServicesTr" runat="server"></td></tr></table>
<table><tr><td id="relatedServicesContainer" runat="server"></td></tr></table>
<table><tr id="attachmentsPlaceHolder" runat="server"><td></td></tr></table>
<c1:AttachmentsList id="attachmentsList" runat="server" />
<c1:PortalButton id="ButtonBack" runat="server" />
<c1:PortalButton id="RateButton" runat="server" />
<uc:KBArticleActions id="kbArticleActions" runat="server" />
