<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.ChangeApprovals" CodeBehind="ChangeApprovals.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="ChangeApprovalsList" Src="~/Portal/Pages/Homepage/UserControls/ChangeApprovalsList.ascx" %>
<%@ Register TagPrefix="uc" TagName="ChangeApprovalsSearchPanel" Src="~/Portal/Pages/Homepage/UserControls/ChangeApprovalsSearchPanel.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:ChangeApprovalsList id="ChangesListControl" runat="server" />
  <uc:ChangeApprovalsSearchPanel id="ChangeApprovalsSearchPanelControl" runat="server" />
</asp:Content>
