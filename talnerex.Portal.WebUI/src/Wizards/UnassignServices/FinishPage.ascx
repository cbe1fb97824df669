<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.UnassignServices.FinishPage" CodeBehind="FinishPage.cs" %>
<table>
<tr><td id="RecipientStringCell" runat="server"></td><td><asp:Label id="RecipientLbl" runat="server" /></td></tr>
<tr><td id="SummaryStringCell" runat="server"></td></tr>
<tr id="HandlingIncidentRow" runat="server"><td id="HandlingIncidentLabelCell" runat="server"></td><td><asp:DropDownList id="IncidentHandlingDropDown" runat="server" /></td></tr>
</table>
<asp:PlaceHolder id="SummaryContentHeader" runat="server" />
<div id="SummaryContent" runat="server"></div>
<asp:PlaceHolder id="SummaryContentFooter" runat="server" />
<asp:CheckBox id="SkipApproval" runat="server" />
