<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.SPSPortfolioType.Audience" CodeBehind="SPSPortfolioTypeBaseDialog.cs" %>
