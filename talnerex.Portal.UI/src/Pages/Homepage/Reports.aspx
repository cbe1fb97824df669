<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.Reports" CodeBehind="Reports.aspx.cs" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <asp:PlaceHolder id="MainPlaceHolder" runat="server" />
</asp:Content>
