<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Wizards.WizardPageGeneral" CodeBehind="WizardPageGeneral.cs" %>
