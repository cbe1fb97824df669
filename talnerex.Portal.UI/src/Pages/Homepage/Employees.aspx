<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.Employees" CodeBehind="Employees.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="SearchResultList" Src="~/Portal/Pages/Homepage/UserControls/SearchResultList.ascx" %>
<%@ Register TagPrefix="uc" TagName="PersonsSearchPanel" Src="~/Portal/Pages/Homepage/UserControls/PersonsSearchPanel.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:SearchResultList id="personsList" runat="server" />
  <uc:PersonsSearchPanel id="personsSearchPanel" runat="server" />
</asp:Content>
