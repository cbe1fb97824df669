<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Catalog.ServiceDetailsPreview" CodeBehind="ServiceDetailsPreview.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="ServiceDetailsItems" Src="~/Portal/Pages/Catalog/ServiceDetailsItems.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:ServiceDetailsItems id="serviceDetailsItems" runat="server" />
</asp:Content>
