<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.LightSearchPanel" CodeBehind="LightSearchPanel.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="CombineSearchTypes" Src="~/Portal/UserControls/CombineSearchTypes.ascx" %>
<c1:Panel id="lightSearchPanel" runat="server" />
<c1:PortalButton id="buttonSearch" runat="server" />
<asp:TextBox id="searchTerms" runat="server" />
<table><tr><td id="textCell" runat="server"></td></tr></table>
<table><tr><td id="imageCell" runat="server"></td></tr></table>
<table><tr><td id="bottomCell" runat="server"></td></tr></table>
<table id="mainTable" runat="server"></table>
<uc:CombineSearchTypes id="SearchTermCombineType" runat="server" />
