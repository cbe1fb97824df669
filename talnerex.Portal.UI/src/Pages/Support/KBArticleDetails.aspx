<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.KBArticleDetails" CodeBehind="KBArticleDetails.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="KBArticle" Src="~/Portal/Pages/Support/UserControls/KBArticle.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:KBArticle id="kbArticle" runat="server" />
</asp:Content>
