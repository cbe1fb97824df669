<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.ImportCatalogItems.FinishPage" CodeBehind="FinishPage.cs" %>
<asp:LinkButton id="TemplateLinkButton" runat="server" />
<asp:TextBox id="FileTextBox" runat="server" />
