<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Wizards.WizardBoundControlsContainerBase" CodeBehind="BaseWizardUserControl.cs" %>
