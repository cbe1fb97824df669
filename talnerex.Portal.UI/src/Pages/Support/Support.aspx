<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.Support" CodeBehind="Support.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="IncidentsList" Src="~/Portal/Pages/Support/UserControls/IncidentsList.ascx" %>
<%@ Register TagPrefix="uc" TagName="LightSearchPanel" Src="~/Portal/UserControls/LightSearchPanel.ascx" %>
<%@ Register TagPrefix="uc" TagName="ReportNewIncident" Src="~/Portal/Pages/Support/UserControls/ReportNewIncident.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <table><tr id="annoucementsRow" runat="server"><td></td></tr></table>
  <asp:PlaceHolder id="quickStartPlaceHolder" runat="server" />
  <table><tr><td id="reportIncidentCell" runat="server"></td></tr></table>
  <uc:ReportNewIncident id="reportNewIncident" runat="server" />
  <table><tr><td id="kbSearchCell" runat="server"></td></tr></table>
  <uc:LightSearchPanel id="lightSearchPanel" runat="server" />
  <uc:IncidentsList id="incidentsList" runat="server" />
</asp:Content>
