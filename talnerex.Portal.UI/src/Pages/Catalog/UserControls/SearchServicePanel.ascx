<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Catalog.UserControls.SearchServicePanel" CodeBehind="SearchServicePanel.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="uc" TagName="CombineSearchTypes" Src="~/Portal/UserControls/CombineSearchTypes.ascx" %>
<c1:Panel id="searchPanel" runat="server" />
<c1:Confirmation id="SearchServiceNoTermsConfirmation" runat="server" />
<asp:TextBox id="searchTerms" runat="server" />
<c1:PortalButton id="buttonQuickSearch" runat="server" />
<asp:TextBox id="searchTermsExpert" runat="server" />
<c1:PortalButton id="buttonExpertSearch" runat="server" />
<c1:PortalDropDown id="selectServiceType" runat="server" />
<input type="radio" id="radioServicesAndCombinedServices" runat="server" />
<input type="radio" id="radioCombinedServices" runat="server" />
<input type="radio" id="radioServices" runat="server" />
<uc:CombineSearchTypes id="ExpertSearchTermCombineType" runat="server" />
<table id="quickSearchTable" runat="server"></table>
<table id="expertSearchTable" runat="server"></table>
<table id="mainTable" runat="server"></table>
<c2:MultiTreeViewTextBoxLink id="MultiTreeViewTextBoxLinkCategory" runat="server" />
<c1:SearchPanel id="divQuickSearch" runat="server" />
<c1:SearchPanel id="divExpertSearch" runat="server" />
