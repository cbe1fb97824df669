<%@ Page Language="C#" MasterPageFile="~/Portal/MasterPage.master" Inherits="talnerex.Portal.UI.SecurePages.HomepageQuickStart" CodeBehind="HomepageQuickStart.aspx.cs" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <asp:PlaceHolder id="mainPlaceHolder" runat="server" />
</asp:Content>
