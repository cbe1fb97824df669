<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Catalog.UserControls.CatalogPopups" CodeBehind="CatalogPopups.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="FillCustomForm" Src="~/Portal/UserControls/FillCustomForm.ascx" %>
<%@ Register TagPrefix="uc" TagName="FillTechnicalTarget" Src="~/Portal/UserControls/FillTechnicalTarget.ascx" %>
<c1:Confirmation id="excludedServicesExistsInWorkplaceConfirmation" runat="server" />
<c1:Confirmation id="excludedServicesExistsInCartConfirmation" runat="server" />
<c1:Confirmation id="excludedEachOthersServicesConfirmation" runat="server" />
<c1:Confirmation id="requiredServicesExistsConfirmation" runat="server" />
<c1:Confirmation id="serviceSetRequiredServices" runat="server" />
<c1:Confirmation id="servicesAddedConfirmation" runat="server" />
<c1:Confirmation id="combinedServiceUpdatedConfirmation" runat="server" />
<uc:FillCustomForm id="customFormPopup" runat="server" />
<uc:FillTechnicalTarget id="technicalTargetPopup" runat="server" />
