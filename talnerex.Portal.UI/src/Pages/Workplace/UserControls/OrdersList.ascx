<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.OrdersList" CodeBehind="OrdersList.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<%@ Register TagPrefix="uc" TagName="CatalogPopups" Src="~/Portal/Pages/Catalog/UserControls/CatalogPopups.ascx" %>
<%@ Register TagPrefix="uc" TagName="WithdrawOrderPopups" Src="~/Portal/Pages/Workplace/WithdrawOrderPopups.ascx" %>
<c1:Confirmation id="ApproveOrdersConfirmation" runat="server" />
<c1:Confirmation id="DeclineOrdersConfirmation" runat="server" />
<c1:Popup id="DeclineReasonPopup" runat="server" />
<c1:Confirmation id="DeclineReasonIsMandatoryConfirmation" runat="server" />
<c1:PagedDataList id="orderItems" runat="server" />
<uc:WithdrawOrderPopups id="withdrawOrderPopups" runat="server" />
<asp:Image id="orderImage" runat="server" />
<table><tr><td id="firstColumn" runat="server"></td></tr></table>
<uc:CatalogPopups id="catalogPopups" runat="server" />
