<%@ Control Language="C#" Inherits="talnerex.Portal.WebUI.DlgControls.ServiceCommon.Notes" CodeBehind="Notes.cs" %>
