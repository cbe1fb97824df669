<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.SPSArticleCategoryType.Services" CodeBehind="Services.cs" %>
