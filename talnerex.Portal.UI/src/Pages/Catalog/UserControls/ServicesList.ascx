<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Catalog.UserControls.ServicesList" CodeBehind="ServicesList.ascx.cs" %>
<%@ Register TagPrefix="uc" TagName="CatalogPopups" Src="~/Portal/Pages/Catalog/UserControls/CatalogPopups.ascx" %>
<uc:CatalogPopups id="catalogPopups" runat="server" />
<asp:ObjectDataSource id="servicesDataSource" runat="server" />
<asp:PlaceHolder id="headerContainer" runat="server" />
<asp:GridView id="servicesGridView" runat="server" />
<asp:PlaceHolder id="footerContainer" runat="server" />
<table><tr id="TotalPurchaseAndOneTimeCostsTr" runat="server"><td></td></tr></table>
<table><tr id="TotalInstallationCostsTr" runat="server"><td></td></tr></table>
<table><tr id="TotalRecurringCostsInOneYearTr" runat="server"><td></td></tr></table>
<table><tr id="MonthlyRecurringCostsTr" runat="server"><td></td></tr></table>
<table><tr id="QuarterlyRecurringCostsTr" runat="server"><td></td></tr></table>
<table><tr id="SemiAnnualRecurringCostsTr" runat="server"><td></td></tr></table>
<table><tr id="AnnualRecurringCostsTr" runat="server"><td></td></tr></table>
<table><tr id="BottomListSpacerTr" runat="server"><td></td></tr></table>
<table><tr id="TotalCostsRow" runat="server"><td></td></tr></table>
<table><tr id="TotalCostsRowBottomSpacer" runat="server"><td></td></tr></table>
<table><tr id="AdditionalCostsPlaceHolder" runat="server"><td></td></tr></table>
<table><tr id="spacerRowBeforeTotals" runat="server"><td></td></tr></table>
<table id="mainTable" runat="server"></table>
<table><tr><td id="HeaderSpacer" runat="server"></td></tr></table>
