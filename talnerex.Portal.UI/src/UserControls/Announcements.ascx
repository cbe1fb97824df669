<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.Announcements" CodeBehind="Announcements.ascx.cs" %>
