<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Wizards.WizardContainer" CodeBehind="WizardContainer.cs" %>
<%@ Register TagPrefix="c1" Namespace="talnerex.SPS.WebUI.Components.Controls.Feedback" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<%@ Register TagPrefix="uc" TagName="WizardControl" Src="~/Controls/Wizards/WizardControl.ascx" %>
<!DOCTYPE html>
<html>
<head id="TileHeader" runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <uc:WizardControl id="Wizard" runat="server" />
  <c1:HtmlFeedbackControl id="HtmlFeedbackControl" runat="server" />
</form>
</body>
</html>
