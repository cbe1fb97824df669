<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates.WizardDataPageControlWithContext" CodeBehind="WizardDataPageControlWithContext.cs" %>
