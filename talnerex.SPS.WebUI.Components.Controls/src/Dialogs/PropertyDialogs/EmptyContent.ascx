<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.PropertyDialogs.EmptyContent" CodeBehind="EmptyContent.ascx.cs" %>
