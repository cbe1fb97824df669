<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.UserControls.ChangeApprovalsSearchPanel" CodeBehind="ChangeApprovalsSearchPanel.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:PortalButton id="buttonSearch" runat="server" />
<c1:PortalDropDown id="statesTypes" runat="server" />
<c1:PortalDropDown id="priorityTypes" runat="server" />
<asp:TextBox id="keywordInput" runat="server" />
<asp:TextBox id="changeIDInput" runat="server" />
<c2:TextBoxLink id="requester" runat="server" />
<c2:TextBoxLink id="recipient" runat="server" />
<c2:TextBoxLink id="costCenterTextBoxLink" runat="server" />
<table id="mainTable" runat="server"></table>
