<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.AcceptDenyOrderPopups" CodeBehind="AcceptDenyOrderPopups.ascx.cs" %>
