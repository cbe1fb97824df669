<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.WithdrawOrderPopups" CodeBehind="WithdrawOrderPopups.cs" %>
