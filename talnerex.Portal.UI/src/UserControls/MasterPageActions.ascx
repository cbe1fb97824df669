<%@ Control Language="C#" Inherits="talnerex.Portal.UI.UserControls.MasterPageActions" CodeBehind="MasterPageActions.ascx.cs" %>
