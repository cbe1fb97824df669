<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Reports.ReportViewContainer" CodeBehind="ReportViewContainer.cs" %>
<%@ Register TagPrefix="c1" Namespace="Microsoft.Reporting.WebForms" Assembly="Microsoft.Reporting.WebForms" %>
<c1:ReportViewer id="ReportViewerControl" runat="server" />
<table><tr id="ReportHeader" runat="server"><td></td></tr></table>
<table><tr><td id="NavTitle" runat="server"></td></tr></table>
<asp:HiddenField id="DatePickers" runat="server" />
