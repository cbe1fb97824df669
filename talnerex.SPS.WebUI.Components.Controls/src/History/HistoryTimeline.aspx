<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.History.HistoryTimeline" CodeBehind="HistoryTimeline.ascx.cs" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
