<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.BusinessPartners" CodeBehind="BusinessPartners.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="SearchResultList" Src="~/Portal/Pages/Homepage/UserControls/SearchResultList.ascx" %>
<%@ Register TagPrefix="uc" TagName="PersonsSearchPanel" Src="~/Portal/Pages/Homepage/UserControls/PersonsSearchPanel.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:SearchResultList id="bPartnerList" runat="server" />
  <uc:PersonsSearchPanel id="bPartnerSearchPanel" runat="server" />
</asp:Content>
