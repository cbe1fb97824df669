<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs.DialogContentContainerHolder" CodeBehind="DialogContentContainerHolder.cs" %>
<div id="Content" runat="server"></div>
