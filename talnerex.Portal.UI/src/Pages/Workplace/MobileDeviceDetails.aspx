<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.MobileDeviceDetails" CodeBehind="MobileDeviceDetails.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="MobileDeviceInfo" Src="~/Portal/Pages/Workplace/UserControls/MobileDeviceInfo.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:MobileDeviceInfo id="MobileDeviceInfoControl" runat="server" />
</asp:Content>
