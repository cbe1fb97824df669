<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.KnowledgeBase" CodeBehind="KnowledgeBase.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="KBArticlesList" Src="~/Portal/Pages/Support/UserControls/KBArticlesList.ascx" %>
<%@ Register TagPrefix="uc" TagName="KBArticlesAdvancedSearchPanel" Src="~/Portal/Pages/Support/UserControls/KBArticlesAdvancedSearchPanel.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:KBArticlesList id="kbArticlesList" runat="server" />
  <uc:KBArticlesAdvancedSearchPanel id="kbArticlesAdvancedSearchPanel" runat="server" />
</asp:Content>
