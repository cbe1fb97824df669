<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.PersonalData" CodeBehind="PersonalData.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="PersonalData" Src="~/Portal/Pages/Homepage/UserControls/PersonalData.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:PersonalData id="personalData" runat="server" />
</asp:Content>
