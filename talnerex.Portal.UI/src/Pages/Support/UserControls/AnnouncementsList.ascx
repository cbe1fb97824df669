<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.AnnouncementsList" CodeBehind="AnnouncementsList.ascx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.UI.Controls" Assembly="talnerex.Portal.UI" %>
<c1:PagedDataList id="announcementsItemsList" runat="server" />
