<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.SPSSelfServiceOrderItemType.Approvals" CodeBehind="Approvals.ascx.cs" %>
