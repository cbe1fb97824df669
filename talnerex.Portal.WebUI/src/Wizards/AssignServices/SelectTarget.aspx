<%@ Page Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.AssignServices.SelectTarget" CodeBehind="SelectTarget.aspx.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <c1:TextBoxLink id="AccountTBL" runat="server" />
  <c1:TextBoxLink id="ComputerTBL" runat="server" />
  <c1:TextBoxLink id="ServiceTBL" runat="server" />
  <c1:TextBoxLink id="MobileTBL" runat="server" />
  <table><tr id="AccountTitleRow" runat="server"><td></td></tr></table>
  <table><tr id="ComputerTitleRow" runat="server"><td></td></tr></table>
  <table><tr id="ServiceTitleRow" runat="server"><td></td></tr></table>
  <table><tr id="MobileTitleRow" runat="server"><td></td></tr></table>
  <table><tr id="AccountRow" runat="server"><td></td></tr></table>
  <table><tr id="ComputerRow" runat="server"><td></td></tr></table>
  <table><tr id="ServiceRow" runat="server"><td></td></tr></table>
  <table><tr id="MobileRow" runat="server"><td></td></tr></table>
  <table><tr id="CompSeparatorRow" runat="server"><td></td></tr></table>
  <table><tr id="ServiceSeparatorRow" runat="server"><td></td></tr></table>
  <table><tr id="MobileSeparatorRow" runat="server"><td></td></tr></table>
  <table><tr id="DisableIdenticalInstancesNoticeRow" runat="server"><td></td></tr></table>
  <div id="ColRadioColumn" runat="server"></div>
  <asp:RadioButton id="RadioButtonAccount" runat="server" />
  <asp:RadioButton id="RadioButtonComputer" runat="server" />
  <asp:RadioButton id="RadioButtonService" runat="server" />
  <asp:RadioButton id="RadioButtonMobile" runat="server" />
  <asp:CheckBox id="ShowAllComputers" runat="server" />
  <asp:CheckBox id="ShowAllAccounts" runat="server" />
  <asp:CheckBox id="ShowAllServices" runat="server" />
  <asp:CheckBox id="ShowAllMobileDevices" runat="server" />
  <table><tr id="UseSameTargetRow" runat="server"><td></td></tr></table>
</form>
</body>
</html>
