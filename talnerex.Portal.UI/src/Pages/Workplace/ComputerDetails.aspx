<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.ComputerDetails" CodeBehind="ComputerDetails.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="ComputerInfo" Src="~/Portal/Pages/Workplace/UserControls/ComputerInfo.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:ComputerInfo id="ComputerInfoControl" runat="server" />
</asp:Content>
