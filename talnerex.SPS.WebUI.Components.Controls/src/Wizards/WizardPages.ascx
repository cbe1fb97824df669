<%@ Control Language="C#" Inherits="talnerex.SPS.WebUI.Components.Controls.Wizards.WizardPages" CodeBehind="WizardPages.cs" %>
