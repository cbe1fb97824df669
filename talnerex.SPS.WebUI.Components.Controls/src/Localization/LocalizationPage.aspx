<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Localization.LocalizationPage" CodeBehind="LocalizationPage.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <div id="languageSelectContainer" runat="server"></div>
  <asp:Repeater id="LanguageButtonRepeater" runat="server" />
  <div id="itemControl" runat="server"></div>
</form>
</body>
</html>
