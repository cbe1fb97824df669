<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.Changes" CodeBehind="Changes.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="ChangesList" Src="~/Portal/Pages/Support/UserControls/ChangesList.ascx" %>
<%@ Register TagPrefix="uc" TagName="ChangesSearchPanel" Src="~/Portal/Pages/Support/UserControls/ChangesSearchPanel.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:ChangesList id="ChangesListControl" runat="server" />
  <uc:ChangesSearchPanel id="ChangesSearchPanelControl" runat="server" />
</asp:Content>
