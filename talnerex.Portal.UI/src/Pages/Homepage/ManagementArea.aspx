<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.ManagementArea" CodeBehind="ManagementArea.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="LightSearchPanel" Src="~/Portal/UserControls/LightSearchPanel.ascx" %>
<%@ Register TagPrefix="uc" TagName="OrdersList" Src="~/Portal/Pages/Workplace/UserControls/OrdersList.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <div id="latestOrdersDiv" runat="server"></div>
  <div id="highestOrdersDiv" runat="server"></div>
  <uc:OrdersList id="latestOrdersList" runat="server" />
  <uc:OrdersList id="highestOrdersList" runat="server" />
  <c1:Panel id="managementAreaPanel" runat="server" />
  <uc:LightSearchPanel id="lightSearchPanel" runat="server" />
  <c1:QuickStart id="activitiesOverview" runat="server" />
</asp:Content>
