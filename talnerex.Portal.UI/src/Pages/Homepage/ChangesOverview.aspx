<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.ChangesOverview" CodeBehind="ChangesOverview.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="ChangesList" Src="~/Portal/Pages/Support/UserControls/ChangesList.ascx" %>
<%@ Register TagPrefix="uc" TagName="ChangeApprovalsSearchPanel" Src="~/Portal/Pages/Homepage/UserControls/ChangeApprovalsSearchPanel.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:ChangesList id="ChangesListControl" runat="server" />
  <uc:ChangeApprovalsSearchPanel id="ChangeApprovalsSearchPanelControl" runat="server" />
</asp:Content>
