<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.SPSPortfolioType.Notes" CodeBehind="SPSPortfolioTypeBaseDialog.cs" %>
