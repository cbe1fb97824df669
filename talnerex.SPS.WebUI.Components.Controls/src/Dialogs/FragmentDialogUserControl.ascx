<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Dialogs.FragmentDialogUserControl" CodeBehind="FragmentDialogUserControl.cs" %>
