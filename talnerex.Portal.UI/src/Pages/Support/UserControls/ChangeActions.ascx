<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Support.UserControls.ChangeActions" CodeBehind="ChangeActions.ascx.cs" %>
