<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.ChangesSearchPanel" CodeBehind="ChangesSearchPanel.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="uc" TagName="CombineSearchTypes" Src="~/Portal/UserControls/CombineSearchTypes.ascx" %>
<c1:PortalButton id="buttonSearch" runat="server" />
<c1:PortalDropDown id="statesTypes" runat="server" />
<c1:PortalDropDown id="priorityTypes" runat="server" />
<asp:TextBox id="keywordInput" runat="server" />
<c2:TextBoxLink id="initiator" runat="server" />
<c2:TextBoxLink id="affectsUser" runat="server" />
<table id="mainTable" runat="server"></table>
<uc:CombineSearchTypes id="SearchTermCombineType" runat="server" />
