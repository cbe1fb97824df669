<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.Decide.FirstPage" CodeBehind="FirstPage.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.Portal.WebUI.Controls" Assembly="talnerex.Portal.WebUI" %>
<c1:ListViewTree id="BookingsListViewTree" runat="server" LayoutTemplateUrl="~/ServiceCatalog/ListViewTreeTemplates/DecideBookingLayout.ascx" ItemTemplateUrl="~/ServiceCatalog/ListViewTreeTemplates/DecideBooking.ascx" />
<asp:HiddenField id="ApproveBookingsHidden" runat="server" />
<asp:HiddenField id="DeclineBookingsHidden" runat="server" />
<asp:Panel id="CommentsPanel" runat="server" />
