<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Wizards.WizardGeneral" CodeBehind="WizardGeneral.cs" %>
