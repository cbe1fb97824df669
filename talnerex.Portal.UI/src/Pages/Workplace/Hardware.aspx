<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.Hardware" CodeBehind="Hardware.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="HardwaresFilters" Src="~/Portal/Pages/Workplace/UserControls/HardwaresFilters.ascx" %>
<%@ Register TagPrefix="uc" TagName="HardwaresList" Src="~/Portal/Pages/Workplace/UserControls/HardwaresList.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:HardwaresFilters id="hardwaresFilters" runat="server" />
  <uc:HardwaresList id="hardwaresList" runat="server" />
</asp:Content>
