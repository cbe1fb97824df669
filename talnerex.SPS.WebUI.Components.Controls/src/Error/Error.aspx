<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Error.ErrorPage" CodeBehind="ErrorPage.cs" %>
<%@ Register TagPrefix="uc" TagName="ErrorBox" Src="ErrorBox.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Error</title></head>
<body>
<form id="Form1" runat="server">
<uc:ErrorBox id="ErrorBox1" runat="server" />
</form>
</body>
</html>
