<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.IncidentsList" CodeBehind="IncidentsList.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:PagedDataList id="incidentItemsList" runat="server" />
<table id="mainTable" runat="server"></table>
