<%@ Page Language="C#" Inherits="talnerex.Portal.WebUI.Report.Container" CodeBehind="Container.aspx.cs" %>
<%@ Register TagPrefix="uc" TagName="ReportViewContainer" Src="~/Controls/Reports/ReportViewContainer.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
  <uc:ReportViewContainer id="ReportViewContainer" runat="server" />
</form>
</body>
</html>
