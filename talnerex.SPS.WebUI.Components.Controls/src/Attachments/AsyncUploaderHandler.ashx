<%@ WebHandler Language="C#" Class="talnerex.SPS.WebUI.Components.Controls.Attachments.AsyncUploaderHandler" CodeBehind="AsyncUploaderHandler.cs" %>
