<%@ Page Language="C#" Inherits="talnerex.Portal.UI.SecurePages.BrowseTreeViewDataPage" CodeBehind="BrowseTreeViewDataPage.aspx.cs" %>
<%@ Register TagPrefix="c2" Namespace="talnerex.SPS.WebUI.Components.Controls.BoundControls" Assembly="talnerex.SPS.WebUI.Components.Controls" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Portal</title></head>
<body>
<form id="form1" runat="server">
  <c2:DynamicStructureTree id="StructureTree" runat="server" />
</form>
</body>
</html>
