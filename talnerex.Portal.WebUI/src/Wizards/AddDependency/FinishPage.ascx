<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.AddDependency.FinishPage" CodeBehind="FinishPage.cs" %>
<a id="CurrentObjLink" runat="server"></a>
<a id="DependentObjLink" runat="server"></a>
<a id="BackupObjLink" runat="server"></a>
<table><tr id="BackupTitle" runat="server"><td></td></tr></table>
