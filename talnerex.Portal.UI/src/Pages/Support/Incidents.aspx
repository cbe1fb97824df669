<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.Incidents" CodeBehind="Incidents.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="IncidentsList" Src="~/Portal/Pages/Support/UserControls/IncidentsList.ascx" %>
<%@ Register TagPrefix="uc" TagName="IncidentsSearchPanel" Src="~/Portal/Pages/Support/UserControls/IncidentsSearchPanel.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:IncidentsList id="incidentsList" runat="server" />
  <uc:IncidentsSearchPanel id="incidentsSearchPanel" runat="server" />
</asp:Content>
