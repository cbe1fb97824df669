<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.OrderProgress" CodeBehind="OrderProgress.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c4" Namespace="Valnonex.Web.UI.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="uc" TagName="WithdrawOrderPopups" Src="~/Portal/Pages/Workplace/WithdrawOrderPopups.ascx" %>
<c4:ProgressChain id="OrderProgressChain" runat="server" />
<c1:PortalButton id="btnBack" runat="server" />
<c1:PortalButton id="btnRemind" runat="server" />
<c1:PortalButton id="btnWithdraw" runat="server" />
<c1:PortalButton id="buttonRepair" runat="server" />
<c1:PortalButton id="btnAccept" runat="server" />
<c1:PortalButton id="btnReorder" runat="server" />
<c1:PortalButton id="btnRate" runat="server" />
<uc:WithdrawOrderPopups id="withdrawOrderPopups" runat="server" />
<div id="buttonsContainer" runat="server"></div>
<c1:PortalButton id="btnReturn" runat="server" />
<table><tr><td id="InstrunctionaTextCell" runat="server"></td></tr></table>
<table><tr><td id="DescriptionCell" runat="server"></td></tr></table>
<table id="mainTable" runat="server"></table>
