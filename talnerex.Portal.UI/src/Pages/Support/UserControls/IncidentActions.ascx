<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.IncidentActions" CodeBehind="IncidentActions.ascx.cs" %>
