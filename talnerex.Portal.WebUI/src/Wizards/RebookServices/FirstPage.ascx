<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.RebookServices.FirstPage" CodeBehind="FirstPage.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:TextBoxLink id="CostCenterTextBoxLink" runat="server" />
<c1:TextBoxLink id="ConsumerTextBoxLink" runat="server" />
