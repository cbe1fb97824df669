<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.Accounting.StartPage" CodeBehind="StartPage.cs" %>
<asp:RadioButton id="rbBookingAccount" runat="server" />
<asp:RadioButton id="rbBookingNotAccount" runat="server" />
<asp:RadioButton id="rbBookingPending" runat="server" />
