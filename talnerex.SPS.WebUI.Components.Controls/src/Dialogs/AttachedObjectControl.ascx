<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.AttachedObjectControl" CodeBehind="AttachedObjectControl.cs" %>
