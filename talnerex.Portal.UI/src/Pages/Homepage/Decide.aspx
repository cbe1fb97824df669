<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.Decide" CodeBehind="Decide.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="ChangeApprovalsList" Src="~/Portal/Pages/Homepage/UserControls/ChangeApprovalsList.ascx" %>
<%@ Register TagPrefix="uc" TagName="DecideOrdersList" Src="~/Portal/Pages/Homepage/UserControls/DecideOrdersList.ascx" %>
<%@ Register TagPrefix="uc" TagName="LightSearchPanel" Src="~/Portal/UserControls/LightSearchPanel.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <table><tr><td id="searchPanelCell" runat="server"></td></tr></table>
  <uc:LightSearchPanel id="lightSearchPanel" runat="server" />
  <table><tr><td id="quickStartCell" runat="server"></td></tr></table>
  <c1:QuickStart id="myActivities" runat="server" />
  <c1:Panel id="decidePanel" runat="server" />
  <div id="serviceApprovalsDiv" runat="server"></div>
  <uc:DecideOrdersList id="ordersList" runat="server" />
  <div id="changeApprovalsDiv" runat="server"></div>
  <uc:ChangeApprovalsList id="changeApprovalsListControl" runat="server" />
</asp:Content>
