<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.EditIncident" CodeBehind="EditIncident.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="IncidentForm" Src="~/Portal/Pages/Support/UserControls/IncidentForm.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <c1:Panel id="editIncidentPanel" runat="server" />
  <uc:IncidentForm id="incidentForm" runat="server" />
</asp:Content>
