<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.ApproveDeclineOrderPopups" CodeBehind="ApproveDeclineOrderPopups.cs" %>
