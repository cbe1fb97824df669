<%@ WebHandler Language="C#" Class="talnerex.Portal.UI.VCardHandler" CodeBehind="VCardHandler.cs" %>
