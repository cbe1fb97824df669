<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Catalog.ServiceDetailsItems" CodeBehind="ServiceDetailsItems.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="uc" TagName="FrameDescription" Src="~/Portal/UserControls/FrameDescription.ascx" %>
<%@ Register TagPrefix="uc" TagName="CatalogPopups" Src="~/Portal/Pages/Catalog/UserControls/CatalogPopups.ascx" %>
<%@ Register TagPrefix="uc" TagName="ServiceSetDetails" Src="~/Portal/Pages/Catalog/ServiceSetDetails.ascx" %>
<uc:CatalogPopups id="catalogPopups" runat="server" />
<table id="serviceDetailsTable" runat="server"></table>
<table><tr><td id="ImageContainerCell" runat="server"><asp:Image id="serviceImage" runat="server" /></td></tr></table>
<uc:FrameDescription id="FrameSSPDescription" runat="server" />
<table><tr id="serviceTypeTr" runat="server"><td></td></tr></table>
<table><tr id="DeliveryTimeTr" runat="server"><td id="DeliveryTime" runat="server"></td></tr></table>
<div id="divRatings" runat="server"><div id="divAvgRate" runat="server"></div><div id="divRatingCount" runat="server"></div></div>
<c2:Rating id="rateControl" runat="server" />
<table><tr><td id="customFormNote" runat="server"></td></tr></table>
<uc:ServiceSetDetails id="serviceSetDetails" runat="server" />
<table><tr id="costsTopSpacerTr" runat="server"><td></td></tr></table>
<table id="costsTable" runat="server"></table>
<table><tr id="TotalPurchaseAndOneTimeCostsTr" runat="server"><td id="TotalPurchaseAndOneTimeCostsCell" runat="server"></td></tr></table>
<table><tr id="TotalInstallationCostsTr" runat="server"><td id="TotalInstallationCostsCell" runat="server"></td></tr></table>
<table><tr id="TotalRecurringCostsInOneYearTr" runat="server"><td id="TotalRecurringCostsInOneYearCell" runat="server"></td></tr></table>
<table><tr id="MonthlyRecurringCostsTr" runat="server"><td id="MonthlyRecurringCostsCell" runat="server"></td></tr></table>
<table><tr id="QuarterlyRecurringCostsTr" runat="server"><td id="QuarterlyRecurringCostsCell" runat="server"></td></tr></table>
<table><tr id="SemiAnnualRecurringCostsTr" runat="server"><td id="SemiAnnualRecurringCostsCell" runat="server"></td></tr></table>
<table><tr id="AnnualRecurringCostsTr" runat="server"><td id="AnnualRecurringCostsCell" runat="server"></td></tr></table>
<table><tr><td id="TotalCostsCell" runat="server"></td></tr></table>
<table><tr id="listSpacerTr" runat="server"><td></td></tr></table>
<table><tr id="excludingServicesTr" runat="server"><td><asp:DataList id="exclusionsList" runat="server"><ItemTemplate><div id="mainDiv" runat="server"></div></ItemTemplate></asp:DataList></td></tr></table>
<table><tr id="requiredServicesTr" runat="server"><td><asp:DataList id="requirementsList" runat="server"><ItemTemplate><div id="mainDiv" runat="server"></div></ItemTemplate></asp:DataList></td></tr></table>
<table><tr id="additionalServicesTr" runat="server"><td id="cellAdditionalInstallUninstall" runat="server"></td></tr></table>
<table><tr id="attachmentsPlaceHolder" runat="server"><td><c1:AttachmentsList id="attachmentsList" runat="server" /></td></tr></table>
<table><tr id="buttonsTr" runat="server"><td id="buttonsCell" runat="server"></td></tr></table>
<c1:PortalButton id="btnBack" runat="server" />
<c1:PortalButton id="btnAddToCart" runat="server" />
<c1:PortalButton id="btnUpdate" runat="server" />
<c1:PortalButton id="btnRemove" runat="server" />
