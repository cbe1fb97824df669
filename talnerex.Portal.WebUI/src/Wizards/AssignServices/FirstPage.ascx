<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.AssignServices.FirstPage" CodeBehind="FirstPage.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:TextBoxLink id="RecipientTextBoxLink" runat="server" />
<c1:TextBoxLink id="CostCenterTextBoxLink" runat="server" />
<asp:RadioButton id="PreferredPortfolio" runat="server" />
<asp:RadioButton id="UserPortfolio" runat="server" />
<asp:RadioButton id="AnyPortfolio" runat="server" />
