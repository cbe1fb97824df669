<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.FinishApproval.CommentsPage" CodeBehind="CommentsPage.cs" %>
<asp:TextBox id="Reason" runat="server" />
