<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.RebookServices.FinishPage" CodeBehind="FinishPage.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<c1:ObjectLink id="BookingsLink" runat="server" />
<asp:CheckBox id="RequireApproveUninstallCheckBox" runat="server" />
<asp:CheckBox id="RequireApproveInstallCheckBox" runat="server" />
