<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.KBArticlesAdvancedSearchPanel" CodeBehind="KBArticlesAdvancedSearchPanel.ascx.cs" %>
<%@ Register TagPrefix="uc" TagName="CombineSearchTypes" Src="~/Portal/UserControls/CombineSearchTypes.ascx" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<uc:CombineSearchTypes id="SearchTermCombineType" runat="server" />
<c1:PortalButton id="buttonSearch" runat="server" />
<c1:PortalDropDown id="typesDropDown" runat="server" />
<asp:TextBox id="searchTerms" runat="server" />
<asp:TextBox id="articleIDInput" runat="server" />
<table id="mainTable" runat="server"></table>
<asp:CheckBox id="ExcludeOldArticles" runat="server" />
