<%@ Page Language="c#" Inherits="talnerex.Portal.WebUI.Wizards.ExportCatalogItems.FinishPage" CodeBehind="FinishPage.aspx.cs" %>
