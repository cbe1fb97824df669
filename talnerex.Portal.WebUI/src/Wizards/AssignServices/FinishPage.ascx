<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.AssignServices.FinishPage" CodeBehind="FinishPage.aspx.cs" %>
<asp:Label id="RecipientLbl" runat="server" />
<asp:Label id="CostCenterLbl" runat="server" />
<asp:PlaceHolder id="SummaryContentHeader" runat="server" />
<div id="SummaryContent" runat="server"></div>
<asp:PlaceHolder id="SummaryContentFooter" runat="server" />
<asp:CheckBox id="SkipApproval" runat="server" />
<table><tr id="HandlingIncidentRow" runat="server"><td id="HandlingIncidentLabelCell" runat="server"></td><td><asp:DropDownList id="IncidentHandlingDropDown" runat="server" /></td></tr></table>
