<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.UserControls.OrdersOverviewSearchPanel" CodeBehind="OrdersOverviewSearchPanel.ascx.cs" %>
<%@ Register TagPrefix="c3" Namespace="talnerex.SPS.WebUI.Components.Controls.DatePicker" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:PortalButton id="buttonSearch" runat="server" />
<asp:DropDownList id="typeDropDown" runat="server" />
<asp:DropDownList id="statusDropDown" runat="server" />
<c2:TextBoxLink id="requestorTextBoxLink" runat="server" />
<c2:TextBoxLink id="recipientTextBoxLink" runat="server" />
<c2:TextBoxLink id="costCenterTextBoxLink" runat="server" />
<asp:TextBox id="orderIDInput" runat="server" />
<table id="mainTable" runat="server"></table>
<c3:DatePicker id="submittedAfterDate" runat="server" />
<c3:DatePicker id="submittedBeforeDate" runat="server" />
