<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.Announcements" CodeBehind="Announcements.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="LightSearchPanel" Src="~/Portal/UserControls/LightSearchPanel.ascx" %>
<%@ Register TagPrefix="uc" TagName="AnnouncementsList" Src="~/Portal/Pages/Support/UserControls/AnnouncementsList.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:LightSearchPanel id="lightSearchPanel" runat="server" />
  <uc:AnnouncementsList id="announcementsList" runat="server" />
</asp:Content>
