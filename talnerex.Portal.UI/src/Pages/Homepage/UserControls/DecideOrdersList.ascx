<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.UserControls.DecideOrdersList" CodeBehind="DecideOrdersList.ascx.cs" %>
<%@ Register TagPrefix="uc" TagName="ApproveDeclineOrderPopups" Src="~/Portal/Pages/Workplace/ApproveDeclineOrderPopups.ascx" %>
<%@ Register TagPrefix="uc" TagName="OrdersList" Src="~/Portal/Pages/Workplace/UserControls/OrdersList.ascx" %>
<%@ Register TagPrefix="uc" TagName="RateDialog" Src="~/Portal/UserControls/RateDialog.ascx" %>
<uc:RateDialog id="rateDialog" runat="server" />
<uc:ApproveDeclineOrderPopups id="approveDeclineOrderPopups" runat="server" />
<uc:OrdersList id="ordersList" runat="server" />
