<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.IncidentDetails" CodeBehind="IncidentDetails.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="Incident" Src="~/Portal/Pages/Support/UserControls/Incident.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <c1:Panel id="incidentPanel" runat="server" />
  <uc:Incident id="incident" runat="server" />
</asp:Content>
