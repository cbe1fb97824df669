<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.Wizards.DetectMissingServiceBookings.FirstPage" CodeBehind="FirstPage.ascx.cs" %>
