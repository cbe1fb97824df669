<%@ Page MasterPageFile="~/Portal/MasterPage.master" Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.AnnouncementDetails" CodeBehind="AnnouncementDetails.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="Announcement" Src="~/Portal/Pages/Support/UserControls/Announcement.ascx" %>
<asp:Content ContentPlaceHolderID="placeHolderContent" runat="server">
  <uc:Announcement id="announcement" runat="server" />
</asp:Content>
