<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.Workplace" CodeBehind="Workplace.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="ChangesList" Src="~/Portal/Pages/Support/UserControls/ChangesList.ascx" %>
<%@ Register TagPrefix="uc" TagName="HardwaresList" Src="~/Portal/Pages/Workplace/UserControls/HardwaresList.ascx" %>
<%@ Register TagPrefix="uc" TagName="LightSearchPanel" Src="~/Portal/UserControls/LightSearchPanel.ascx" %>
<%@ Register TagPrefix="uc" TagName="OrdersList" Src="~/Portal/Pages/Workplace/UserControls/OrdersList.ascx" %>
<%@ Register TagPrefix="uc" TagName="RateDialog" Src="~/Portal/UserControls/RateDialog.ascx" %>
<%@ Register TagPrefix="uc" TagName="ServiceBookingsList" Src="~/Portal/Pages/Workplace/UserControls/ServiceBookingsList.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:RateDialog id="rateDialog" runat="server" />
  <table><tr><td id="searchPanelCell" runat="server"></td></tr></table>
  <uc:LightSearchPanel id="lightSearchPanel" runat="server" />
  <table><tr><td id="quickStartCell" runat="server"></td></tr></table>
  <div id="latestOrdersDiv" runat="server"></div>
  <uc:OrdersList id="ordersList" runat="server" />
  <div id="latestServicesDiv" runat="server"></div>
  <uc:ServiceBookingsList id="serviceBookingsList" runat="server" />
  <div id="hardwaresDiv" runat="server"></div>
  <uc:HardwaresList id="hardwaresList" runat="server" />
  <div id="latestChangeRequestsDiv" runat="server"></div>
  <uc:ChangesList id="changeApprovalsList" runat="server" />
  <c1:Panel id="workplacePanel" runat="server" />
  <c1:QuickStart id="myActivities" runat="server" />
</asp:Content>
