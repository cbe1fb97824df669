<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.ChangeProgress" CodeBehind="ChangeProgress.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c4" Namespace="Valnonex.Web.UI.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<table id="mainTable" runat="server"></table>
<c4:ProgressChain id="ChangeProgressChain" runat="server" />
<c1:PortalButton id="btnBack" runat="server" />
<div id="buttonsContainer" runat="server"></div>
