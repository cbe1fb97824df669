<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Homepage.UserControls.ApproveDeclineChangePopups" CodeBehind="ApproveDeclineChangePopups.ascx.cs" %>
