<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.UserControls.ServicesOverviewSearchPanel" CodeBehind="ServicesOverviewSearchPanel.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="c3" Namespace="talnerex.SPS.WebUI.Components.Controls.DatePicker" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="uc" TagName="CombineSearchTypes" Src="~/Portal/UserControls/CombineSearchTypes.ascx" %>
<asp:TextBox id="searchTermsInput" runat="server" />
<uc:CombineSearchTypes id="SearchTermCombineType" runat="server" />
<c1:PortalDropDown id="typesDropDown" runat="server" />
<c1:PortalDropDown id="categoriesDropDown" runat="server" />
<c1:PortalDropDown id="paymentCyclesDropDown" runat="server" />
<c2:TextBoxLink id="costCenterTextBoxLink" runat="server" />
<c2:TextBoxLink id="recipientTextBoxLink" runat="server" />
<asp:TextBox id="runningCostsInput" runat="server" />
<c3:DatePicker id="provisionedAfterDate" runat="server" />
<c3:DatePicker id="provisionedBeforeDate" runat="server" />
<c1:PortalButton id="buttonSearch" runat="server" />
<table id="mainTable" runat="server"></table>
