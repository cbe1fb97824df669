<%@ Control Language="C#" Inherits="talnerex.Portal.UI.Pages.Workplace.UserControls.MobileDeviceActions" CodeBehind="MobileDeviceActions.cs" %>
