<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.UserControls.PersonalDataActions" CodeBehind="PersonalDataActions.ascx.cs" %>
