<%@ Page Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs.DialogContentContainer" CodeBehind="DialogContentContainer.cs" %>
<%@ Register TagPrefix="uc" TagName="DialogContentContainerHolder" Src="~/Controls/Dialogs/PropertyDialogs/DialogContentContainerHolder.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body><form id="form1" runat="server"><uc:DialogContentContainerHolder id="ContentHolder" runat="server" /></form></body>
</html>
