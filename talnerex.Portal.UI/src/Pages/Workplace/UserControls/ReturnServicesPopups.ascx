<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.ReturnServicesPopups" CodeBehind="ReturnServicesPopups.ascx.cs" %>
