<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.PersonalData" CodeBehind="PersonalData.aspx.cs" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
</asp:Content>
