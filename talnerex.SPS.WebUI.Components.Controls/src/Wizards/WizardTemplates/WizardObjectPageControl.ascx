<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Wizards.WizardTemplates.WizardObjectPageControl" CodeBehind="WizardObjectPageControl.cs" %>
